/*
 * Editor for placing image decals on an artboard. Each ArtboardElement becomes a Decal scaled to
 * fit the available area. Subclasses call SetContent to replace every decal and AddTexture to add
 * an uploaded image. The add button asks the host for an upload, and the delete button and the two
 * lock toggles act on the selected decal. Handles, toggle states, button states and sibling order
 * are recomputed in UpdateSelectionAndPositions after changes, and onElementsChanged tells the
 * host. Decals on the watermark or artboard layer can be selected but not deleted or moved to
 * another layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;
using IxvoNo.DTS;
using UnityEngine.UI;
using IxvoNo.Data;
using IxvoNo.Common.LogHelper;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Products;
using IxvoNo.Common.Serialization;
using IxvoNo.Common;
using System.Linq;
using IxvoNo.Configuration;
using IxvoNo.DTS.Exceptions;
using IxvoNo.SceneControllers;
using IxvoNo.Root;

namespace IxvoNo.uGUIForms
{
    public abstract class ImageEditor : Base
    {
        /// <summary>
        /// Assigned on the prefab. Initialize wires addButton, deleteButton and both toggles, and
        /// UpdateSelectionAndPositions reads them, so they must be set before it runs.
        /// </summary>
        public Button addButton, deleteButton;
        public Toggle lockTop, lockBottom;
        public RectTransform workArea, transparentUnmaskedArea, opaqueMaskedArea;
        public RectTransform baseTexture;

        private Controls.Accept acceptButton;
        private Controls.Cancel cancelButton;
        private bool allowElementRotation;

        /// <summary>
        /// Decals in draw order. UpdateSelectionAndPositions sorts them by their elements'
        /// comparison and mirrors that order in the hierarchy.
        /// </summary>
        private List<Decal> instantiatedElements = new List<Decal>();
        private Decal selectedElement = null;
        private Action onElementsChanged;
        /// <summary>
        /// Artboard-to-UI scale, at most 1. SetContent sets it, and it only affects decals created
        /// afterwards.
        /// </summary>
        private float uiEditorScale = 1;
        /// <summary>
        /// How far the viewable area's centre lies from the full image's centre; passed to each new
        /// decal.
        /// </summary>
        private Vector2 positionOffset = Vector2.zero;

        public Button AcceptButton { get { return acceptButton.button; } }


        public void Initialize(Anchor acceptAnchor, Action<ButtonProcessResultCallbacks> onAccept, Anchor cancelAnchor, Action<ButtonProcessResultCallbacks> onCancel,
            bool allowElementRotation, Action<Action<Guid, Texture2D>> onUploadImageRequest, Action onElementsChanged)
        {
            this.onElementsChanged = onElementsChanged;
            this.allowElementRotation = allowElementRotation;

            acceptButton = this.AddRoundButton<Controls.Accept>(acceptAnchor, 1.0f);
            // Both buttons are disabled before the handler runs, so no second press of either can
            // start another action.
            acceptButton.Initialize(callbacks => DisableButtonsAndReturn(() => onAccept(callbacks)));
            cancelButton = this.AddRoundButton<Controls.Cancel>(cancelAnchor, 1.0f);
            cancelButton.Initialize(callbacks => DisableButtonsAndReturn(() => onCancel(callbacks)));

            addButton.onClick.AddListener(() => HandleUploadImage(onUploadImageRequest));
            deleteButton.onClick.AddListener(DeleteSelectedElement);

            UpdateSelectionAndPositions();
            // Clearing the toggles' listeners first keeps repeated Initialize calls from stacking
            // handlers.
            lockBottom.onValueChanged.RemoveAllListeners();
            lockBottom.onValueChanged.AddListener(newValue => ChangeLayer(newValue, IxvoNo.DTS.Products.ArtboardElement.Layer.bottom));
            lockTop.onValueChanged.RemoveAllListeners();
            lockTop.onValueChanged.AddListener(newValue => ChangeLayer(newValue, IxvoNo.DTS.Products.ArtboardElement.Layer.top));
        }

        private void DeleteSelectedElement()
        {
            if (selectedElement != null)
            {
                if (selectedElement.BaseImageElement.layer != IxvoNo.DTS.Products.ArtboardElement.Layer.watermark && selectedElement.BaseImageElement.layer != IxvoNo.DTS.Products.ArtboardElement.Layer.artboard)
                {
                    instantiatedElements.Remove(selectedElement);
                    // onElementsChanged runs before the decal is destroyed.
                    onElementsChanged();
                    selectedElement.Destroy();
                    selectedElement = null;
                    UpdateSelectionAndPositions();
                }
            }
        }

        public List<IxvoNo.DTS.Products.ArtboardElement> GetCurrentState()
        {
            return instantiatedElements.ConvertAll(x => x.BaseImageElement);
        }

        /// <summary>
        /// With no selection this returns every element, the same as GetCurrentState; otherwise it
        /// returns a one-item list.
        /// </summary>
        public List<IxvoNo.DTS.Products.ArtboardElement> GetSelectedElements()
        {
            if (selectedElement == null)
            {
                return instantiatedElements.ConvertAll(x => x.BaseImageElement);    //Workaround
            }

            var artboardElements = new List<IxvoNo.DTS.Products.ArtboardElement>();
            artboardElements.Add(selectedElement.BaseImageElement);
            return artboardElements;
        }

        private void HandleUploadImage(Action<Action<Guid, Texture2D>> onUploadImageRequest)
        {
            onUploadImageRequest((localUploadedTextureID, texture) =>
            {
                AddTexture(localUploadedTextureID, texture);
            });
        }

        /// <summary>
        /// The upload callback can arrive after the editor is destroyed, so it returns early then.
        /// </summary>
        protected void AddTexture(Guid localUploadedTextureID, Texture2D texture)
        {
            if (!this)
                return;

            var newBaseImageElement = SceneControllers.Helpers.ToArtboardElement(localUploadedTextureID, texture);
            var addedElement = AddImage(newBaseImageElement, onElementsChanged, texture);
            SelectElement(addedElement);
        }

        /// <summary>
        /// Turning a toggle on moves the selected decal to top or bottom and first demotes every
        /// other decal on that layer to image. Example: with A on top and B selected, switching
        /// lockTop on leaves B on top and A on image. Switching it off sets the selection to image.
        /// </summary>
        private void ChangeLayer(bool setGoalLayer, IxvoNo.DTS.Products.ArtboardElement.Layer goalLayer)
        {
            if (selectedElement != null)
            {
                if (selectedElement.BaseImageElement.layer != IxvoNo.DTS.Products.ArtboardElement.Layer.watermark && selectedElement.BaseImageElement.layer != IxvoNo.DTS.Products.ArtboardElement.Layer.artboard)
                {
                    instantiatedElements.FindAll(x => x.BaseImageElement.layer == goalLayer)
                        .ForEach(x => x.SetLayer(IxvoNo.DTS.Products.ArtboardElement.Layer.image));
                    selectedElement.SetLayer(setGoalLayer ? goalLayer : IxvoNo.DTS.Products.ArtboardElement.Layer.image);
                    onElementsChanged();
                }
            }
            // Runs even without a selection, which resets both toggles to off.
            UpdateSelectionAndPositions();
        }

        private void DisableButtonsAndReturn(Action onDone)
        {
            acceptButton.button.interactable = false;
            cancelButton.button.interactable = false;
            onDone();
        }

        protected void SetContent(Vector2Int textureSize, List<ArtboardElement> elements)
        {
            var artboardSize = new ArtboardSize
            {
                FullImageResolution = textureSize,
                ViewableArea = new RectInt(Vector2Int.zero, textureSize)
            };
            SetContent(artboardSize, elements);
        }

        protected void SetContent(ArtboardSize artboardSize, List<ArtboardElement> elements)
        {
            var editableArea = artboardSize.ViewableArea;
            var desiredAreaSize = editableArea.size;
            var allowedAreaSize = baseTexture.parent.GetComponent<RectTransform>().rect;
            // Fits the viewable area inside the parent without ever enlarging it. Example:
            // 2000×1000 in a 500×500 parent gives min(1, 0.25, 0.5) = 0.25, so the base is
            // 500×250.
            uiEditorScale = Mathf.Min(1f, allowedAreaSize.width / desiredAreaSize.x, allowedAreaSize.height / desiredAreaSize.y);
            baseTexture.sizeDelta = Vector2Int.RoundToInt((Vector2)desiredAreaSize * uiEditorScale);

            // Example: a 1000×1000 image viewed from x 200 to 1000 has its centre at (600, 500).
            // Subtracting (500, 500) gives an offset of (100, 0).
            positionOffset = artboardSize.ViewableArea.center - 0.5f * (Vector2)artboardSize.FullImageResolution;

            // Every existing decal is destroyed before the new ones are built, so content is
            // replaced rather than merged.
            instantiatedElements.ForEach(x => x.Destroy());
            instantiatedElements.Clear();

            AddElements(elements, false);
        }

        /// <summary>
        /// Appends one decal per element. With selectLastElement, the last one is selected, which
        /// also brings it to the top. onElementsChanged fires at the end even for an empty list.
        /// </summary>
        public void AddElements(List<ArtboardElement> elements, bool selectLastElement)
        {
            Decal lastElement = null;

            foreach (var element in elements)
            {
                lastElement = AddImage(element, onElementsChanged);
            }

            if (selectLastElement && lastElement != null)
            {
                SelectElement(lastElement);
            }

            onElementsChanged();
        }

        private Decal AddImage(ArtboardElement imageElement, Action onElementChanged, Texture2D texture = null)
        {
            var element = Instantiate(GetControlPrefab<Decal>());
            // Clicking selects the decal. In Continuous input mode it also adds another decal
            // built from the selected element.
            Action onClick = () =>
            {
                SelectElement(element);

                if (Root.Root.InputManager.GetMode(InputConfig.Mode.Continuous).Value)
                {
                    AddElements(GetSelectedElements(), false);
                }
            };
            element.Initialize(Canvas, uiEditorScale, positionOffset, onClick, allowElementRotation, imageElement, onElementChanged, workArea, transparentUnmaskedArea, opaqueMaskedArea);
            element.SetHandlesState(false);
            instantiatedElements.Add(element);

            // A decal without a texture stays hidden until the image is fetched by textureId. It
            // is shown again whether or not the fetch succeeds.
            if (texture == null)
            {
                element.gameObject.SetActive(false);
                Root.Root.Data.Images.Get(imageElement.textureId)
                    .Done(img =>
                    {
                        // The fetch may finish after the decal is destroyed, so both callbacks
                        // check it first.
                        if (element)
                        {
                            element.SetTexture(img.texture);
                        }
                    })
                    .Always(() => {
                        if (element) {
                            element.gameObject.SetActive(true);
                        }
                    });
            }
            else
            {
                element.SetTexture(texture);
            }

            return element;
        }

        private void SelectElement(Decal element)
        {
            selectedElement = element;
            BringSelectedElementOnTopOfOthers();
            UpdateSelectionAndPositions();
            onElementsChanged();
        }

        protected void HandleCommandDelete()
        {
            DeleteSelectedElement();
        }

        /// <summary>
        /// Gives the selected decal an orderInLayer one above the highest among the others.
        /// Example: others at 2 and 5 give 6; with no others it gets 1.
        /// </summary>
        private void BringSelectedElementOnTopOfOthers()
        {
            int maxExistingOrder = 0;
            instantiatedElements.FindAll(x => x != selectedElement)
                .ForEach(x => maxExistingOrder = Mathf.Max(maxExistingOrder, x.BaseImageElement.orderInLayer));
            selectedElement.SetOrderInLayer(maxExistingOrder + 1);
        }

        private void UpdateSelectionAndPositions()
        {
            // Also reached from callbacks such as ChangeLayer, which may run after the editor is
            // destroyed.
            if (!this) {
                return;
            }

        //Resetting some stuff
        if (instantiatedElements.Count > 0)
            {
                // Only the selected decal shows its handles.
                instantiatedElements.ForEach(x => x.SetHandlesState(x == selectedElement));
            }

            if (instantiatedElements.Count > 0 && selectedElement != null)
            {
                // SetIsOnWithoutNotify keeps the toggles from calling ChangeLayer again while
                // their display is synced.
                lockBottom.SetIsOnWithoutNotify(selectedElement.BaseImageElement.layer == IxvoNo.DTS.Products.ArtboardElement.Layer.bottom);
                lockTop.SetIsOnWithoutNotify(selectedElement.BaseImageElement.layer == IxvoNo.DTS.Products.ArtboardElement.Layer.top);
            }
            else
            {
                lockBottom.SetIsOnWithoutNotify(false);
                lockTop.SetIsOnWithoutNotify(false);
            }

            bool enabled = instantiatedElements.Count > 0 && selectedElement != null && selectedElement.BaseImageElement.layer != IxvoNo.DTS.Products.ArtboardElement.Layer.watermark && selectedElement.BaseImageElement.layer != IxvoNo.DTS.Products.ArtboardElement.Layer.artboard;
            lockBottom.interactable = enabled;
            lockTop.interactable = enabled;
            deleteButton.interactable = enabled;

            // Sorting and then moving each decal to last sibling makes the hierarchy order match
            // draw order. The selected decal's handles are moved last so they sit above every
            // decal.
            instantiatedElements.Sort((a, b) => a.BaseImageElement.CompareTo(b.BaseImageElement));
            instantiatedElements.ForEach(x => x.SetAsLastSibling());
            if (selectedElement != null)
            {
                selectedElement.SetAsLastSiblingHandles();
            }
        }
    }
}
