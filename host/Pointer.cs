/*
 * Acts as one left mouse button on objects the caller names, not on objects found by raycasting.
 * Down opens a press and keeps its PointerEventData in a field, Drag and Up reuse it, and Up
 * clears it, so one press spans several calls; Drag or Up with no open press first calls Down at
 * the same point, and a second Down first releases the open press. Hover is tracked apart from the
 * press, so enter and exit events fire only when the object under the pointer changes, Scroll
 * included. HostInput is set alongside, so polled mouse state agrees with the events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo.Host
{
    // The mouse: sends pointer events through ExecuteEvents, as Unity's input module does, and keeps Input's mouse state.
    public sealed class Pointer
    {
        /// <summary>
        /// Non-null exactly while a press is open.
        /// </summary>
        private PointerEventData data;
        /// <summary>
        /// Kept after Up so the next command can send pointer-exit to it.
        /// </summary>
        private GameObject hover;

        private PointerEventData NewData(Vector2 position)
        {
            // pointerId -1 is the id Unity's standalone input module gives the left mouse button.
            return new PointerEventData(EventSystem.current)
            {
                pointerId = -1,
                button = PointerEventData.InputButton.Left,
                position = position,
                pressPosition = position
            };
        }

        private void MoveOver(PointerEventData eventData, GameObject target)
        {
            eventData.pointerEnter = target;
            // pointerEnter is updated on the event data even when the hovered object has not
            // changed.
            if (hover == target) return;
            if (hover != null) ExecuteEvents.ExecuteHierarchy(hover, eventData, ExecuteEvents.pointerExitHandler);
            hover = target;
            EventSystem.PointerOverObject = target;
            if (target != null) ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerEnterHandler);
        }

        public void Down(GameObject target, Vector2 position)
        {
            // Two "down" lines in a row release the first press over the new target at the new
            // point before pressing again.
            if (data != null) Up(target, position);
            data = NewData(position);
            HostInput.SetMousePosition(position);
            HostInput.SetMouseButton(0, true);
            MoveOver(data, target);
            data.eligibleForClick = true;
            data.clickTime = Time.unscaledTime;
            data.clickCount = 1;
            data.rawPointerPress = target;
            data.pointerPressRaycast = new RaycastResult { gameObject = target, screenPosition = position };
            data.pointerCurrentRaycast = data.pointerPressRaycast;
            var pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            // The object that handled pointer-down, or else the click handler above the target, so
            // an object with only IPointerClickHandler can still be clicked.
            data.pointerPress = pressed ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            // Found once, at the press; a later Drag over another object still drags this one.
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        }

        public void Drag(GameObject over, Vector2 position)
        {
            if (data == null) Down(over, position);
            // Measured from the last position: moving from (100, 100) to (130, 90) gives a delta
            // of (30, -10). When Drag had to call Down first, the delta is zero.
            data.delta = position - data.position;
            data.position = position;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = over, screenPosition = position };
            HostInput.SetMousePosition(position);
            MoveOver(data, over);
            if (data.pointerDrag == null) return;
            // Any Drag call starts the drag, with no distance threshold, even a zero move;
            // starting a drag also rules out the click on release.
            if (!data.dragging)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
                data.eligibleForClick = false;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        public void Up(GameObject over, Vector2 position)
        {
            if (data == null) Down(over, position);
            data.delta = position - data.position;
            data.position = position;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = over, screenPosition = position };
            HostInput.SetMousePosition(position);
            HostInput.SetMouseButton(0, false);
            if (data.pointerPress != null) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = over != null ? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) : null;
            // A click needs the release over an object with the same click handler that was
            // pressed and no drag; down on Ok and up on Cancel gives neither click nor drop, since
            // no drag began.
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            else if (data.dragging && over != null)
                ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
            // The drag ends after click or drop, then the press is cleared and hover moves to
            // where the button was released.
            if (data.dragging && data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            data.pointerDrag = null;
            data.pointerPress = null;
            data.rawPointerPress = null;
            MoveOver(data, over);
            data = null;
        }

        public void Click(GameObject target, Vector2 position)
        {
            Down(target, position);
            // Same point and same call, so no drag can start and eligibleForClick is still true
            // when Up checks it.
            Up(target, position);
        }

        /// <summary>
        /// Uses its own event data and leaves any open press alone; only a vertical delta is sent.
        /// ExecuteHierarchy walks up from target to the first object that handles scroll.
        /// </summary>
        public void Scroll(GameObject target, Vector2 position, float delta)
        {
            var scroll = NewData(position);
            scroll.scrollDelta = new Vector2(0f, delta);
            MoveOver(scroll, target);
            HostInput.SetMousePosition(position);
            HostInput.Scroll(new Vector2(0f, delta));
            ExecuteEvents.ExecuteHierarchy(target, scroll, ExecuteEvents.scrollHandler);
        }
    }
}
