/*
 * Decal editing control for an artboard image element. rectTransform holds the real geometry. The
 * opaque image goes under a masked root, the transparent image under an unmasked root, and the
 * handles container under the work area; all three copy that geometry. Pointer callbacks on the
 * body button, eight edge and corner handles and an optional rotation handle start a move, resize
 * or rotate task in currentHandleTask, one at a time. Each drag step changes the rect.
 * SendUpdatedDataBack then syncs the followers, writes the element back in element units and
 * raises onElementChanged.
 */
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Products;
using IxvoNo.ExtendedComponents;
using IxvoNo.Root;
using IxvoNo.uGUIForms.Overrides;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls
{
    public class Decal : Base
    {
        public ButtonDraggable button;
        public GameObject selectionIndicator;

        public RawImage opaqueImage;
        public RectTransform opaqueImageTransform;

        public RawImage transparentImage;
        public RectTransform transparentImageTransform;

        /// <summary>
        /// rectTransform is the source geometry; the two images and handlesContainer only copy its
        /// anchored position, size and rotation.
        /// </summary>
        public RectTransform rectTransform;
        public RectTransform handlesContainer;
        public ButtonDraggable rotationHandle;
        public ButtonDraggable handleR;
        public ButtonDraggable handleL;
        public ButtonDraggable handleT;
        public ButtonDraggable handleB;
        public ButtonDraggable handleTR;
        public ButtonDraggable handleTL;
        public ButtonDraggable handleBR;
        public ButtonDraggable handleBL;

        public ArtboardElement BaseImageElement { get { return baseImageElement; } }
        private ArtboardElement baseImageElement;

        /// <summary>
        /// Its scaleFactor is handed to each gesture task to turn screen pixels into canvas units.
        /// </summary>
        private Canvas canvas;
        /// <summary>
        /// uiEditorScale and positionOffset map element units to anchored position as (position -
        /// offset) * scale; SendUpdatedDataBack maps back the other way.
        /// </summary>
        private float uiEditorScale;
        private Vector2 positionOffset;

        /// <summary>
        /// The single gesture in progress, shared by the body, edge, corner and rotation callbacks.
        /// It is null when idle, set on pointer Down and cleared on Up.
        /// </summary>
        private HandleTask currentHandleTask;

        /// <summary>
        /// Base of the three gestures: holds the rect being edited and the pointer IDs it started
        /// with, and runs a subclass drag step followed by the sync callback.
        /// </summary>
        private abstract class HandleTask
        {
            protected RectTransform elementTransform;
            protected float canvasScale;
            private int[] pointerIDsToHandle;
            private Action synchronizeRenderDecal;

            protected abstract void HandleDrag_int(PointerEventData eData);

            public HandleTask(RectTransform elementTransform, float canvasScale, int[] pointerIDsToHandle, Action synchronizeRenderDecal)
            {
                this.elementTransform = elementTransform;
                this.canvasScale = canvasScale;
                this.pointerIDsToHandle = pointerIDsToHandle;
                this.synchronizeRenderDecal = synchronizeRenderDecal;
            }

            public void HandleDrag(PointerEventData data)
            {
                // Drag events from pointers the task did not start with, such as a third finger,
                // are ignored, and the sync callback runs at most once per event.
                for (int i = 0; i < pointerIDsToHandle.Length; i++)
                {
                    if (pointerIDsToHandle[i] == data.pointerId)
                    {
                        HandleDrag_int(data);
                        synchronizeRenderDecal();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the element by how far the pointer has swung around the element's screen center
        /// since Down, always relative to the rotation at Down rather than adding per event.
        /// </summary>
        private class HandleTask_Rotate : HandleTask
        {
            private Vector2 elementScreenCenter;

            private Quaternion initElementRotation;
            private float initUserPointerAngle;

            public HandleTask_Rotate(RectTransform elementTransform, float canvasScale, PointerEventData eData, Action synchronizeRenderDecal)
                    : base(elementTransform, canvasScale, new int[] { eData.pointerId }, synchronizeRenderDecal)
            {
                // The normalized screen rect center times the screen size gives the center in
                // pixels, the same space as pointer positions.
                elementScreenCenter = Vector2.Scale(elementTransform.GetScreenRectNormalized().center, new Vector2(Screen.width, Screen.height));

                initElementRotation = elementTransform.rotation;
                initUserPointerAngle = GetAngle(eData);
            }

            protected override void HandleDrag_int(PointerEventData eData)
            {
                // Example: Down straight above center gives 0°, dragging to straight right gives
                // 90°, so the element turns 90° about Vector3.back from its start. Crossing
                // directly below center flips between +180 and -180, which AngleAxis treats as the
                // same orientation.
                float elementAngle = GetAngle(eData) - initUserPointerAngle;
                elementTransform.rotation = initElementRotation * Quaternion.AngleAxis(elementAngle, Vector3.back);
            }

            private float GetAngle(PointerEventData data)
            {
                Vector2 pointerDirection = data.position - elementScreenCenter;
                // Unsigned angle from screen up to the pointer, signed by the pointer's x offset:
                // positive right of center, negative left, within -180..180; Mathf.Sign gives 1
                // for zero.
                return Vector2.Angle(Vector2.up, pointerDirection) * Mathf.Sign(pointerDirection.x);
            }
        }

        /// <summary>
        /// Moves the element by the pointer's total offset since Down, computed each time from the
        /// start values so nothing accumulates between events.
        /// </summary>
        private class HandleTask_Move : HandleTask
        {
            private Vector2 initElementPosition;
            private Vector2 initUserPointerPosition;

            /// <summary>
            /// Kept so the body button can pair this first pointer with a second finger and switch
            /// to a two-finger resize.
            /// </summary>
            public PointerEventData initPointerData;

            public HandleTask_Move(RectTransform elementTransform, float canvasScale, PointerEventData eData, Action synchronizeRenderDecal)
                    : base(elementTransform, canvasScale, new int[] { eData.pointerId }, synchronizeRenderDecal)
            {
                initElementPosition = elementTransform.anchoredPosition;
                initUserPointerPosition = eData.position;
                initPointerData = eData;
            }

            protected override void HandleDrag_int(PointerEventData eData)
            {
                Vector2 pointerDeltaPosition = eData.position - initUserPointerPosition;

                // With the axis-lock input mode on, only the larger component of the offset is
                // kept and a tie keeps y. Example: offset (30, 10) becomes (30, 0).
                if (Root.Root.InputManager.GetMode(InputConfig.Mode.KeepVerticalOrHorizontalUpdate).Value)
                {
                    if (Mathf.Abs(pointerDeltaPosition.x) > Mathf.Abs(pointerDeltaPosition.y))
                    {
                        pointerDeltaPosition.y = 0;
                    }
                    else
                    {
                        pointerDeltaPosition.x = 0;
                    }
                }
                // Dividing by the canvas scale factor converts pixels to canvas units; with factor
                // 2 the (30, 0) offset moves the element 15 units.
                elementTransform.anchoredPosition = initElementPosition + pointerDeltaPosition / canvasScale;
            }
        }

        /// <summary>
        /// Scales the element by the distance between two pointers, measured along their initial
        /// direction. One local point stays fixed: the fingers' midpoint, or for handles an anchor
        /// opposite the handle.
        /// </summary>
        private class HandleTask_Resize : HandleTask
        {
            private Vector2 initElementSize;
            private Vector2 initElementPosition;

            private Vector2 resizeMask;//XY mask of which axis needs resize.
            private float initUserPointerScale;//Initial pointer scale between its two fingertips/touchs.
            private Vector2 initUserPointerDirection;//Initial direction of its pointer in between their 2 fingertips/touchs.
            private int pointerID1;//First pointer ID.
            private int pointerID2;//Second pointer ID.
            private Dictionary<int, Vector2> pointerPositions;//ID-position pair of pointers.
            private Vector2 elementResizeCenter;//Element center used as the pivot during resizing.

            public HandleTask_Resize(RectTransform elementTransform, float canvasScale, PointerEventData eData1, PointerEventData eData2, bool handlerResize, Vector2 resizeMask, Action synchronizeRenderDecal)
                    : base(elementTransform, canvasScale, new int[] { eData1.pointerId, eData2.pointerId }, synchronizeRenderDecal)
            {
                initElementSize = elementTransform.sizeDelta;
                initElementPosition = elementTransform.anchoredPosition;

                this.resizeMask = resizeMask;

                initUserPointerDirection = (eData2.position - eData1.position).normalized;
                // Projecting the start offset on its own direction gives the initial distance.
                // Later offsets use this same direction, so the ratio reaches zero or below once
                // the pointers pass each other, and the clamp then limits it.
                initUserPointerScale = Vector2.Dot(eData2.position - eData1.position, initUserPointerDirection);

                pointerID1 = eData1.pointerId;
                pointerID2 = eData2.pointerId;

                // Latest position of each pointer; a drag event updates only its own pointer, and
                // the other keeps its last value.
                pointerPositions = new Dictionary<int, Vector2>();
                pointerPositions.Add(pointerID1, eData1.position);
                pointerPositions.Add(pointerID2, eData2.position);

                // handlerResize makes the first pointer itself (t = 0) the fixed point, otherwise
                // the midpoint; it is stored in the rect's local space relative to its pivot.
                Vector2 centerScreenPos = Vector2.Lerp(eData1.position, eData2.position, handlerResize ? 0 : 0.5f);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(elementTransform, centerScreenPos, null, out elementResizeCenter);
            }

            protected override void HandleDrag_int(PointerEventData eData)
            {
                pointerPositions[eData.pointerId] = eData.position;

                //Calculate new image size.
                float newUserPointerScale = Vector2.Dot(pointerPositions[pointerID2] - pointerPositions[pointerID1], initUserPointerDirection);

                Vector2 newElementSize = Vector2.zero;
                Vector2 newElementPosition = Vector2.zero;

                for (int i = 0; i < 2; i++)
                {
                    // Handle corners and the two-finger resize set both mask components to 1, so
                    // both axes share one factor and keep the aspect ratio until a clamp applies.
                    float scaleFactor = Mathf.Lerp(1, (newUserPointerScale / initUserPointerScale), resizeMask[i]);//If resizeMask[i] is 0, scaleFactor would be 1. If it's 1, it would be newUserPointerScale / initUserPointerScale.

                    // Each axis is clamped to the editor's min and max sprite sizes from Defaults.
                    newElementSize[i] = Mathf.Clamp(initElementSize[i] * scaleFactor, Defaults.ImageEditorSpriteSizeMin[i], Defaults.ImageEditorSpriteSizeMax[i]);

                    // Offset that keeps the fixed point in place while the rect stretches about
                    // its pivot. Example: a point at local x = -50 in a 100-wide rect would drift
                    // to -75 at width 150; -50 × (1 - 1.5) = 25 brings it back to -50.
                    newElementPosition[i] = elementResizeCenter[i] * (1 - newElementSize[i] / initElementSize[i]);
                }

                //Assign new image size.
                elementTransform.sizeDelta = newElementSize;
                // The offset is in the element's own axes, so it is rotated by the element's
                // rotation before adding to the start position in the parent.
                elementTransform.anchoredPosition = initElementPosition + (Vector2)(elementTransform.rotation * newElementPosition);
            }
        }

        /// <summary>
        /// Places the decal and its followers, loads the geometry from baseImageElement and wires
        /// every pointer callback; onElementChanged fires once here and after each drag step.
        /// </summary>
        public void Initialize(Canvas canvas, float uiEditorScale, Vector2 positionOffset, Action onElementClick, bool allowRotation, ArtboardElement baseImageElement, System.Action onElementChanged,
            RectTransform workArea, RectTransform transparentUnmaskedRoot, RectTransform opaqueMaskedRoot)
        {
            // The decal rect and handles go under workArea, the opaque image under the masked root
            // and the transparent one under the unmasked root.
            rectTransform.SetParent(workArea);
            rectTransform.localScale = Vector3.one;
            rectTransform.localPosition = Vector3.zero;

            opaqueImageTransform.SetParent(opaqueMaskedRoot);
            // Anchors are copied from the decal rect so that one anchored position puts all four
            // transforms in the same place.
            opaqueImageTransform.anchorMax = rectTransform.anchorMax;
            opaqueImageTransform.anchorMin = rectTransform.anchorMin;

            transparentImageTransform.SetParent(transparentUnmaskedRoot);
            transparentImageTransform.anchorMax = rectTransform.anchorMax;
            transparentImageTransform.anchorMin = rectTransform.anchorMin;

            handlesContainer.SetParent(workArea);
            handlesContainer.anchorMax = rectTransform.anchorMax;
            handlesContainer.anchorMin = rectTransform.anchorMin;

            this.canvas = canvas;
            this.uiEditorScale = uiEditorScale;
            this.positionOffset = positionOffset;
            this.baseImageElement = baseImageElement;

            // Element units to canvas units. Example: position (10, 20), offset (5, 5), scale 4
            // give anchored (20, 60), and SendUpdatedDataBack reverses this to (10, 20).
            rectTransform.anchoredPosition = (baseImageElement.position - positionOffset) * uiEditorScale;
            rectTransform.sizeDelta = baseImageElement.size * uiEditorScale;
            // Rotation about forward is the inverse of RotationAngleFromQuaternion, so the stored
            // angle survives the round trip.
            rectTransform.rotation = Quaternion.AngleAxis(baseImageElement.rotation, Vector3.forward);
            // Syncs the followers to the newly set rect and reports the element once before any
            // gesture.
            SendUpdatedDataBack(onElementChanged);

            // On the body, a first Down starts a move and reports a click. A Down from another
            // pointer during that move replaces it with a uniform two-finger resize about the
            // fingers' midpoint.
            button.onEvent = new Action<PointerEventTypes, PointerEventData>
                ((eType, eData)=>
                {
                    if (currentHandleTask == null)
                    {
                        if (eType == PointerEventTypes.Down)
                        {
                            currentHandleTask = new HandleTask_Move(rectTransform, canvas.scaleFactor, eData, () => SendUpdatedDataBack(onElementChanged));
                            onElementClick();
                        }
                    }

                    // Runs right after the block above in the same call, but a move just created
                    // holds this same pointer, so one Down never becomes a resize.
                    if (currentHandleTask is HandleTask_Move)
                    {
                        if (eType == PointerEventTypes.Down)
                        {
                            PointerEventData firstPointerData = (currentHandleTask as HandleTask_Move).initPointerData;

                            if (firstPointerData.pointerId != eData.pointerId)//Different pointer.
                            {
                                currentHandleTask = new HandleTask_Resize(rectTransform, canvas.scaleFactor, firstPointerData, eData, false, Vector2.one, () => SendUpdatedDataBack(onElementChanged));
                            }
                        }
                    }

                    if (currentHandleTask is HandleTask_Move || currentHandleTask is HandleTask_Resize)
                    {
                        if (eType == PointerEventTypes.Drag)
                            currentHandleTask.HandleDrag(eData);
                    }

                    // An Up from any pointer ends a move or resize, even while the other finger of
                    // a resize is still down.
                    if (currentHandleTask is HandleTask_Move || currentHandleTask is HandleTask_Resize)
                    {
                        if (eType == PointerEventTypes.Up)
                            currentHandleTask = null;
                    }
                });

            // Each handle gets the normalized position in the rect of the point that stays fixed,
            // plus the axes it resizes. Edge handles fix the opposite edge's midpoint and resize
            // one axis; corner handles fix the opposite corner and resize both.
            SetHandleHandler(handleR, new Vector2(0, 0.5f), new Vector2(1, 0), onElementChanged);
            SetHandleHandler(handleL, new Vector2(1, 0.5f), new Vector2(1, 0), onElementChanged);
            SetHandleHandler(handleT, new Vector2(0.5f, 0), new Vector2(0, 1), onElementChanged);
            SetHandleHandler(handleB, new Vector2(0.5f, 1), new Vector2(0, 1), onElementChanged);
            SetHandleHandler(handleTR, new Vector2(0, 0), new Vector2(1, 1), onElementChanged);
            SetHandleHandler(handleTL, new Vector2(1, 0), new Vector2(1, 1), onElementChanged);
            SetHandleHandler(handleBR, new Vector2(0, 1), new Vector2(1, 1), onElementChanged);
            SetHandleHandler(handleBL, new Vector2(1, 1), new Vector2(1, 1), onElementChanged);

            // Once destroyed, Unity's null check on selectionIndicator is false, so
            // SetHandlesState skips it.
            Destroy(selectionIndicator);

            // Without rotation the handle object is destroyed, which is why ResetControl and
            // SetHandlesState test it before use.
            if (allowRotation)
            {
                rotationHandle.onEvent = new Action<PointerEventTypes, PointerEventData>
                        ((eType, eData) =>
                        {
                            // A rotation only begins when no other gesture is running on this
                            // decal.
                            if (currentHandleTask == null)
                            {
                                if (eType == PointerEventTypes.Down)
                                {
                                    currentHandleTask = new HandleTask_Rotate(rectTransform, canvas.scaleFactor, eData, () => SendUpdatedDataBack(onElementChanged));
                                }
                            }

                            if (currentHandleTask is HandleTask_Rotate)
                            {
                                if (eType == PointerEventTypes.Drag)
                                    currentHandleTask.HandleDrag(eData);
                            }

                            if (currentHandleTask is HandleTask_Rotate)
                            {
                                if (eType == PointerEventTypes.Up)
                                    currentHandleTask = null;
                            }
                        });
            }
            else
            {
                Destroy(rotationHandle.gameObject);
            }
        }

        /// <summary>
        /// Replaces every callback with a no-op, dropping the closures that hold onElementClick and
        /// onElementChanged.
        /// </summary>
        public override void ResetControl()
        {
            button.onEvent = (eType, eData) => { };

            if (rotationHandle)
                rotationHandle.onEvent = (eType, eData) => { };

            handleR.onEvent = (eType, eData) => { };
            handleL.onEvent = (eType, eData) => { };
            handleT.onEvent = (eType, eData) => { };
            handleB.onEvent = (eType, eData) => { };

            handleTR.onEvent = (eType, eData) => { };
            handleTL.onEvent = (eType, eData) => { };
            handleBR.onEvent = (eType, eData) => { };
            handleBL.onEvent = (eType, eData) => { };
        }

        /// <summary>
        /// Starts a one-finger resize: a made-up pointer at the fixed point acts as the first
        /// finger, and the real pointer on the handle is the second.
        /// </summary>
        private void SetHandleHandler(ButtonDraggable handle, Vector2 localResizeCenterPosition, Vector2 resizeMask, Action onElementChanged)
        {
            handle.onEvent = new Action<PointerEventTypes, PointerEventData>
                ((eType, eData) =>
                {
                    if (currentHandleTask == null)
                    {
                        if (eType == PointerEventTypes.Down)
                        {
                            Rect normalizedScreenRect = rectTransform.GetScreenRectNormalized();
                            Vector2 centerScreenPos = Vector2.Scale(normalizedScreenRect.center, new Vector2(Screen.width, Screen.height));
                            // 2 × p - 1 maps the normalized position to -1..1, and half the rect
                            // size times that gives the fixed point's offset from center, in
                            // pixels. Example: handleR's (0, 0.5) gives (-1, 0), the left edge
                            // midpoint.
                            Vector2 opposingCornerScreenPos = Vector2.Scale(normalizedScreenRect.center + Vector2.Scale(normalizedScreenRect.size * 0.5f, 2.0f * localResizeCenterPosition - Vector2.one), new Vector2(Screen.width, Screen.height)) - centerScreenPos;
                            // The offset is rotated by the element rotation to land on the turned
                            // rect. The made-up pointer's position only changes if a drag arrives
                            // with its fixed negative ID, so it stays at the fixed point.
                            PointerEventData cornerFakePointerData = new PointerEventData(null) { pointerId = -(123456789), position = centerScreenPos + (Vector2)(rectTransform.rotation * opposingCornerScreenPos) };

                            // handlerResize true makes the made-up pointer, not the midpoint, the
                            // point that stays in place.
                            currentHandleTask = new HandleTask_Resize(rectTransform, canvas.scaleFactor, cornerFakePointerData, eData, true, resizeMask, () => SendUpdatedDataBack(onElementChanged));
                        }
                    }

                    if (currentHandleTask is HandleTask_Resize)
                    {
                        if (eType == PointerEventTypes.Drag)
                            currentHandleTask.HandleDrag(eData);
                    }

                    if (currentHandleTask is HandleTask_Resize)
                    {
                        if (eType == PointerEventTypes.Up)
                            currentHandleTask = null;
                    }
                });
        }

        public void SetParent(Transform parent) { transform.SetParent(parent); }
        /// <summary>
        /// Each object is tested before use because the rotation handle and indicator may already
        /// have been destroyed.
        /// </summary>
        public void SetHandlesState(bool selected)
        {
            if (handlesContainer)
                handlesContainer.gameObject.SetActive(selected);

            if (rotationHandle)
                rotationHandle.gameObject.SetActive(selected);

            if (selectionIndicator)
                selectionIndicator.SetActive(selected);
        }

        /// <summary>
        /// Copies the rect's anchored position, size and rotation onto both images and the handles,
        /// writes them back to the element in element units, then reports the change.
        /// </summary>
        private void SendUpdatedDataBack(Action onElementChanged)
        {
            opaqueImageTransform.anchoredPosition = rectTransform.anchoredPosition;
            opaqueImageTransform.sizeDelta = rectTransform.sizeDelta;
            opaqueImageTransform.rotation = rectTransform.rotation;

            transparentImageTransform.anchoredPosition = rectTransform.anchoredPosition;
            transparentImageTransform.sizeDelta = rectTransform.sizeDelta;
            transparentImageTransform.rotation = rectTransform.rotation;

            handlesContainer.anchoredPosition = rectTransform.anchoredPosition;
            handlesContainer.sizeDelta = rectTransform.sizeDelta;
            handlesContainer.rotation = rectTransform.rotation;

            baseImageElement.position = rectTransform.anchoredPosition / uiEditorScale + positionOffset;
            baseImageElement.size = rectTransform.sizeDelta / uiEditorScale;
            baseImageElement.rotation = RotationAngleFromQuaternion(rectTransform.rotation);

            onElementChanged();
        }

        /// <summary>
        /// Angle of the rotated up vector from world up, signed by its negated x, so a turn about
        /// forward comes back positive. Example: 30° about forward turns up into (-0.5, 0.866),
        /// giving +30.
        /// </summary>
        private float RotationAngleFromQuaternion(Quaternion q)
        {
            Vector3 upRot = q * Vector3.up;
            return Vector3.Angle(Vector3.up, upRot) * Mathf.Sign(-upRot.x);
        }

        public void SetTexture(Texture texture)
        {
            opaqueImage.SetTexture(texture);
            transparentImage.SetTexture(texture);
        }

        /// <summary>
        /// The images and handles container were reparented in Initialize and are no longer
        /// children of this object, so each is destroyed explicitly.
        /// </summary>
        public void Destroy()
        {
            Destroy(opaqueImageTransform.gameObject);
            Destroy(transparentImageTransform.gameObject);
            Destroy(handlesContainer.gameObject);
            Destroy(gameObject);
        }

        /// <summary>
        /// Brings the decal and both its images to the front within their own parents; the handles
        /// are raised separately by SetAsLastSiblingHandles.
        /// </summary>
        public void SetAsLastSibling()
        {
            rectTransform.SetAsLastSibling();

            opaqueImageTransform.SetAsLastSibling();
            transparentImageTransform.SetAsLastSibling();
        }

        public void SetAsLastSiblingHandles() { handlesContainer.SetAsLastSibling(); }

        /// <summary>
        /// These setters only change the element data; the transforms' sibling order is left as is.
        /// </summary>
        public void SetLayer(ArtboardElement.Layer layer) { baseImageElement.layer = layer; }
        public void SetOrderInLayer(int orderInLayer) { baseImageElement.orderInLayer = orderInLayer; }

        /// <summary>
        /// This control has no main text label.
        /// </summary>
        protected override Text MainTextLabel => null;

    }
}
