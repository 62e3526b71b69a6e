/*
 * Artboard is an editor form for the banner elements of a multi-banner product, built on
 * ImageEditor. Initialize records an undo point and wires two corner buttons: the upper-left one
 * closes and keeps the edits, and the lower-left one jumps back to the recorded state and then
 * closes. SetContent loads one banner's elements and stores a closure that writes the edited state
 * back to that banner and to a static cache. It also hooks the banner's activators so that picking
 * another banner reloads the editor. Copy, paste and delete commands are handled here, and every
 * other command goes to the base class.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Timers;
using UnityExtensions.Extensions;
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Products;
using IxvoNo.Root;
using IxvoNo.SceneControllers;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using static BelnoMex.Core;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Image = IxvoNo.DTS.Image;


namespace IxvoNo.uGUIForms
{
    [ResourcesPath("UI/Forms/Artboard")]
    public class Artboard : ImageEditor
    {
        public RectTransform rightPanel;
        public Text headerText;
        private Action<Canvas> onCanvasNeedsCamera;
        private ToggleFocusOnSelectedProducts onNeedCameraRotateToArtboard;
        private RevisionData stateForUndo;
        private Action saveElementsToBanner;
        /// <summary>
        /// Shared by all Artboard instances and overwritten each time the save closure runs. A
        /// banner that has no elements of its own is seeded from it.
        /// </summary>
        private static List<ArtboardElement> lastEditedArtboardCache;

        public override Data.Enums.UILayers myUILayer => Data.Enums.UILayers.Windows;
        
        /// <summary>
        /// The returned promise is already resolved. The save callback passed to the base reads
        /// saveElementsToBanner only when it is invoked, so it writes to whichever banner and index
        /// the latest SetContent chose. SetContent must therefore run before any save.
        /// </summary>
        public IPromise Initialize(Action onClose, ToggleFocusOnSelectedProducts toggleFocusOnSelectedProducts, Action<Action<Guid, Texture2D>> onUploadImageRequest, Action<Canvas> onCanvasNeedsCamera)
        {
            this.onCanvasNeedsCamera = onCanvasNeedsCamera;
            onNeedCameraRotateToArtboard = toggleFocusOnSelectedProducts;
            // The state is captured here, before any edit, so that the lower-left button can
            // restore it.
            UndoHistory.RememberState();
            stateForUndo = SceneController.GetCurrent();
            
            Initialize(Anchor.UpperLeft, callbacks =>
                {
                    // Passing null detaches the activator callbacks from the current banner and
                    // clears its active artboard before the close callbacks run.
                    EnableActivators(null);
                    onClose.Invoke();
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                Anchor.LowerLeft, callbacks =>
                {
                    // Discards every edit made since Initialize by jumping back to the state
                    // recorded there.
                    UndoHistory.JumpToCustomState(stateForUndo);
                    EnableActivators(null);
                    onClose.Invoke();
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                allowElementRotation: false, onUploadImageRequest, () => saveElementsToBanner.Invoke());
            return new Deferred().Resolve();
        }

        public IPromise SetHeader(LocalizationKey header)
        {
            Localize(headerText, header);
            return new Deferred().Resolve();
        }

        public IPromise SetHeader(string header)
        {
            SetCustomText(headerText, header);
            return new Deferred().Resolve();
        }

        protected internal override void HandleCommand(InputConfig.Command command)
        {
            switch (command)
            {
                case InputConfig.Command.DuplicateAndEdit:
                    HandleCommandCopyToClipboard();
                    break;
                case InputConfig.Command.PasteAndEdit:
                    HandleCommandPasteFromClipboard();
                    break;
                case InputConfig.Command.DeleteSelection:
                    HandleCommandDelete();
                    break;
                default:
                    base.HandleCommand(command);
                    break;
            }
        }

        /// <summary>
        /// An empty or null selection clears the clipboard, so a later paste cannot insert an older
        /// copy.
        /// </summary>
        private void HandleCommandCopyToClipboard()
        {
            var selectedElements = GetSelectedElements();
            if (selectedElements != null && selectedElements.Count > 0)
            {
                Root.Root.Clipboard.Set(new ClipboardContent(selectedElements));       
            }
            else
            {
                Root.Root.Clipboard.Clear();
            }
        }

        /// <summary>
        /// Pasted elements are added directly. A pasted texture first gets a new Image record,
        /// which is posted to the image data, and is then added by that record's id. Any other
        /// content type, or an empty clipboard, does nothing.
        /// </summary>
        private void HandleCommandPasteFromClipboard()
        {
            if (Root.Root.Clipboard.TryGet<ClipboardContent>(out var content))
            {
                switch (content.type)
                {
                    case ClipboardContent.Type.ArtboardElements:
                        AddElements(content.artboardElements, true);
                        break;
                    case ClipboardContent.Type.Image:
                        var image = Image.Create(content.texture);
                        Root.Root.Data.Images.Post(image);
                        AddTexture(image.id, content.texture);
                        break;
                }
            }
        }

        public IPromise SetContent(ProductControllerOptionBannerMulti banner)
        {
            // The helper picks which banner of the pack to open first.
            return SetContent(banner, SceneControllers.Helpers.GetBestBannerIndex(banner));
        }

        private IPromise SetContent(ProductControllerOptionBannerMulti banner, int bannerIndex)
        {
            var promise = new Deferred();
            // Null details count as an empty list. For example, opening a blank banner right after
            // editing one with three elements starts the editor with copies of those three.
            var bannerElements = banner.GetDetails(bannerIndex) ?? new List<ArtboardElement>();
            if (bannerElements.Count == 0 && lastEditedArtboardCache != null && lastEditedArtboardCache.Count > 0)
            {
                bannerElements.AddRange(lastEditedArtboardCache);
            }
            var bannerArtboardSize = banner.GetArtboardSize(bannerIndex);
            
            // Captures this banner and index, so a save always goes to the artboard that was
            // loaded last, and it also refreshes the shared cache.
            saveElementsToBanner = () =>
            {
                var currentState = GetCurrentState();
                banner.SetDetails(bannerIndex, currentState, false);
                lastEditedArtboardCache = currentState;
            };

            EnableActivators(banner);
            banner.SetActiveArtboard(bannerIndex);
            // The x offset is minus half the right panel's width, converted to screen scale. A
            // 400-unit panel at scale factor 1.5 gives -300, which keeps the banner centred in the
            // area left of the panel.
            onNeedCameraRotateToArtboard.Invoke(true, new Vector2(-rightPanel.sizeDelta.x * 0.5f * Canvas.scaleFactor, 0),
                banner.GetBannerCenter(bannerIndex), banner.GetBannerRotation(bannerIndex));
            // https://forum.unity.com/threads/why-is-sharedmaterial-removeallkeywords-not-working.506844/#post-4015693
            Timers.WaitOneFrame().Done(() =>
            {
                // Content is applied one frame later, and the returned promise resolves only then,
                // so callers that wait on it see the filled editor.
                SetContent(bannerArtboardSize, bannerElements);
                promise.Resolve();
            });
            return promise;
        }

        /// <summary>
        /// Does nothing when asked for the banner that already has activators. Otherwise it
        /// detaches the previous banner first. A non-null pack gets a callback that reloads the
        /// editor at the clicked index, plus the canvas-camera callback. Null only detaches.
        /// </summary>
        private void EnableActivators(ProductControllerOptionBannerMulti bannerPack)
        {
            if (bannerWithActivators == bannerPack)
            {
                return;
            }

            if (bannerWithActivators != null)
            {
                bannerWithActivators.SetBannerActivatorCallback(null, null);
                bannerWithActivators.SetActiveArtboard(null);
                bannerWithActivators = null;
            }

            if (bannerPack)
            {
                bannerWithActivators = bannerPack;
                bannerWithActivators.SetBannerActivatorCallback(bannerIndex =>
                {
                    SetContent(bannerPack, bannerIndex);
                }, onCanvasNeedsCamera);
            }
        }

        /// <summary>
        /// The banner whose activator callbacks currently point at this form, or null when none do.
        /// </summary>
        private ProductControllerOptionBannerMulti bannerWithActivators;
        
        public override void Show(Action onComplete = null)
        {
            base.Show(onComplete);
            // After the base show, the right panel slides to anchored position zero.
            ShowRightPanel(rightPanel);
        }

        public override void Hide(Action onComplete = null, bool instant = false)
        {
            base.Hide(onComplete, instant);
            // The right panel slides out by its own width, at once when instant is true.
            HideRightPanel(rightPanel, instant);
        }
    }
}
