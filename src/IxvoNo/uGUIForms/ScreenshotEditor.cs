/*
 * Sets up the screenshot editor on top of the base image editor, where the user places drawings
 * over the screenshot area. Done saves those drawings as the user's artboard metadata and passes
 * the caller camera shot settings that use them as the overlay. After base initialization, the
 * editor loads the team logo, falling back to the brand logo if that fails. It then loads the
 * saved artboard, makes sure the logo is on it, and hands the content to the editor two frames
 * later. The returned promise resolves once the logo step finishes. An optional grid-lines toggle
 * restores and saves its state per user, and the ToggleControls command fades the controls in and
 * out.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Configuration;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Utility;
using IxvoNo.DataTransfer;
using IxvoNo.DTS.Products;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.UI.Controls;
using UnityEngine;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms
{
    [ResourcesPath("UI/Forms/ScreenshotEditor")]
    public class ScreenshotEditor : ImageEditor
    {
        /// <summary>
        /// Length of the controls' alpha fade, in seconds.
        /// </summary>
        [SerializeField] private float showHideAnimationDuration = 0.3f;
        public Material TexturesMixerMaterial;

        [SerializeField]
        private CanvasGroup showHideAnimator;

        /// <summary>
        /// Starts true, so the first AnimateShowHide fades the controls in to alpha 1.
        /// </summary>
        private bool controlsVisible = true;

        public override UILayers myUILayer
        {
            get { return UILayers.Windows; }
        }

        public Common.Promises.IPromise Initialize(Vector2 teamLogoScreenSize, Action<ButtonProcessResultCallbacks> onCancel,
            Action<Action<Guid, Texture2D>> onUploadImageRequest,
            Action<DTS.CameraShotSettings, ButtonProcessResultCallbacks> onScreenshotDataReady)
        {
            Common.Promises.Deferred deferred = new Common.Promises.Deferred();
            
            Vector2Int renderTextureSize = Root.Root.CameraController.GetScreenshotResolution();
            
            // Filled by the last callback given to the base Initialize; onDone reads whatever that
            // callback last stored.
            List<ArtboardElement> userDrawings = null;

            Action<ButtonProcessResultCallbacks> onDone = (callbacks) =>
            {
                ArtboardState artboardState = new ArtboardState(userDrawings);
                Common.Serialization.GuidSerializable myId = Root.Root.Profile.CurrentUserInfo.Value.id;
                Root.Root.Data.Users.SetMetaData(myId, UserMetaDataKey.ScreenshotEditorArtboardState, artboardState);

                Rect screenshotUiRect = baseTexture.GetScreenRectNormalized();
                // Padding in normalized screen units: a screenshot rect from y 0.1 to 0.85 gives
                // 0.15 at the top and 0.1 at the bottom.
                float paddingTopNormalized = 1f - screenshotUiRect.yMax;
                float paddingBottomNormalized = screenshotUiRect.yMin;
            
                onScreenshotDataReady(new DTS.CameraShotSettings{projectionType = CameraShotType.CalculatedByBoundingBox,
                    paddingTopNormalized = paddingTopNormalized, paddingBottomNormalized = paddingBottomNormalized, overlay = userDrawings, setUIScreenshotMode = true}, callbacks);
            };

            Initialize(Anchor.UpperRight, onDone, Anchor.LowerRight, onCancel, true, onUploadImageRequest, () =>
            {
                userDrawings = GetCurrentState(); 
            });

            //добавление картинок после инициализации
            Vector2 teamLogoSize = teamLogoScreenSize * Mathf.Sqrt((float) (renderTextureSize.x * renderTextureSize.y) / (Screen.width * Screen.height));
            // The logo size is the screen size scaled by the square root of the area ratio; a
            // 3840x2160 render on a 1920x1080 screen gives a ratio of 4, so the logo doubles. The
            // position is relative to the render centre and puts the logo's centre one offset d
            // inside the upper-left corner; for a 1920x1080 render and a 200x100 logo, x = 100 + d
            // - 960 and y = -(50 + d) + 540.
            Vector2 teamLogoAnchoredPosition = new Vector2(
                teamLogoSize.x * 0.5f + Data.Defaults.ScreenshotTeamLogoOffsetFromCorner - renderTextureSize.x * 0.5f,
                -(teamLogoSize.y * 0.5f + Data.Defaults.ScreenshotTeamLogoOffsetFromCorner) + renderTextureSize.y * 0.5f);

            // Replaced by the cached brand logo's id if loading the team logo fails; Always then
            // reads the final value.
            Common.Serialization.GuidSerializable teamLogoId = Root.Root.Profile.CurrentTeamInfo.Value.logoId;
            Root.Root.Profile.GetCurrentTeamLogo()
                .Fail(ex =>
                {
                    var brandLogoImage =
                        Image.Create(Root.Root.ClientConfig.brandLogoTexture);
                    Root.Root.Data.Images.CacheLocal(brandLogoImage);
                    teamLogoId = brandLogoImage.id;
                })
                .Always(() =>
                {
                    // An empty id means no logo is added; the deferred resolves on both the
                    // success and the failure path.
                    AddTeamLogoAndStart(teamLogoId == Guid.Empty ? (Guid?)null : teamLogoId, renderTextureSize, teamLogoAnchoredPosition, teamLogoSize);
                    deferred.Resolve();
                });
            
            // The configuration decides whether the grid-lines toggle exists at all.
            if (Root.Root.ClientConfig.screenshotConfig.showGridLinesToggleOnScreenshotScreen)
            {
                Common.Serialization.GuidSerializable myId = Root.Root.Profile.CurrentUserInfo.Value.id;
                Action<string> onShowGridLinesToggleState =
                        showGridLinesToggleStateJson => {
                            // Applies the stored state to the scene, then creates the toggle with
                            // the same value; a failed load passes null to this handler.
                            bool showGridLinesToggleState = ((BooleanForJson)showGridLinesToggleStateJson).GetValue();
                            FindObjectOfType<SceneController>().SetManualGridVisibleModeForScreenshot(showGridLinesToggleState);
                            ToggleIxvoNo.CreateFloat(showHideAnimator.transform, Anchor.LowerLeft).Initialize(DTS.Localization.LocalizationKey.GridLines,
                                showGridLinesToggleState,
                                isOn =>
                                {
                                    // Each change is saved as user metadata and applied to the
                                    // scene at once.
                                    BooleanForJson boolForJson = new BooleanForJson(isOn);
                                    Root.Root.Data.Users.SetMetaData(myId, UserMetaDataKey.ScreenshotShowGridLinesToggleState, boolForJson);
                                    FindObjectOfType<SceneController>().SetManualGridVisibleModeForScreenshot(isOn);
                                });
                        };
                Root.Root.Data.Users.GetMetaData(myId, UserMetaDataKey.ScreenshotShowGridLinesToggleState)
                    .Done(onShowGridLinesToggleState).Fail(ex => onShowGridLinesToggleState(null));
            }

            gameObject.AddComponent<CloseWindowOnDisconnect>().Init();
            
            AnimateShowHide();
            
            return deferred;
        }

        private void AddTeamLogoAndStart(Guid? teamLogoID, Vector2Int renderTextureSize, Vector2 teamLogoAnchoredPosition, Vector2 teamLogoSize)
        {
            Common.Serialization.GuidSerializable myId = Root.Root.Profile.CurrentUserInfo.Value.id;
            Action<string> onArtboardState =
                    artboardStateJson => {
                        ArtboardState artboardState = artboardStateJson;
                        List<ArtboardElement> elements = artboardState.GetElements();
                        elements.ForEach(x =>
                        {
                            // The lambda reassigns RightOfTop to Bottom before the team logo is
                            // placed on RightOfTop below.
                            if (x.layer == ArtboardElement.Layer.RightOfTop)
                            {
                                x.layer = ArtboardElement.Layer.Bottom;
                            }
                        });
                        if (teamLogoID.HasValue)
                        {
                            // Looks for a saved element that already shows this logo texture; -1
                            // means there is none.
                            int index = elements.FindIndex(x => x.textureId == teamLogoID.Value);
                            if (index == -1) //Если нет, создаем заново
                            {
                                // A new logo gets the computed centre-relative position and size,
                                // with no rotation.
                                ArtboardElement teamLogo = new ArtboardElement
                                {
                                    position = teamLogoAnchoredPosition,
                                    layer = ArtboardElement.Layer.RightOfTop,
                                    rotation = 0,
                                    size = teamLogoSize,
                                    textureId = teamLogoID.Value,
                                };
                                elements.Add(teamLogo);
                            }
                            else //Если есть, устанавливаем на нужное место
                            {
                                // The element is read, changed and written back, so the layer
                                // change reaches the list even if ArtboardElement is a value type.
                                ArtboardElement teamLogo = elements[index];
                                teamLogo.layer = ArtboardElement.Layer.RightOfTop;
                                elements[index] = teamLogo;
                            }
                        }

                        // SetContent runs two frames later, and only if the form has not been
                        // destroyed by then.
                        Common.Timers.Timers.WaitOneFrame()
                            .Done(
                                () =>
                                {
                                    Common.Timers.Timers.WaitOneFrame()
                                        .Done(
                                            () => {
                                                if (this != null)
                                                {
                                                    SetContent(renderTextureSize, elements);
                                                }
                                            }
                                        );
                                }
                            );
                    };
            // A failed metadata load runs the same handler with null in place of stored JSON.
            Root.Root.Data.Users.GetMetaData(myId, UserMetaDataKey.ScreenshotEditorArtboardState)
                .Done(onArtboardState).Fail(ex => onArtboardState(null));
        }


        protected internal override void HandleCommand(InputConfig.Command command)
        {
            if (command == InputConfig.Command.ToggleControls)
            {
                // ToggleControls is handled here; every other command goes to the base editor.
                controlsVisible = !controlsVisible;
                AnimateShowHide();
                return;
            }

            base.HandleCommand(command);
        }

        private void AnimateShowHide()
        {
            var targetAlpha = (controlsVisible ? 1 : 0);
            Core_old.GetValueAnimator().AnimateAlpha(showHideAnimator, null, targetAlpha, showHideAnimationDuration);
        }
    }
}
