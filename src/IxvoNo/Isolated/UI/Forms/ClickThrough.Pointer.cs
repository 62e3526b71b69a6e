/*
 * Passes the pointer input that reaches the background form on to the scene as document events,
 * and adds timing of its own. A press records its event data and time. Update sends one long tap
 * if the press is held without dragging, and that long tap swallows the click that follows. Two
 * clicks close together also send a double click.
 */
using IxvoNo.Data.Enums;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo.Isolated.UI.Forms
{
    /// <summary>
    /// the pointer on the space where no form is goes to the scene as document events: down, up, click, double click,
    /// long tap, drag and scroll
    /// </summary>
    public partial class ClickThrough : IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        /// <summary>
        /// These limits are in unscaled seconds, so Time.timeScale does not change them.
        /// </summary>
        private const float DoubleClickSeconds = 0.4f;
        private const float LongTapSeconds = 0.8f;

        /// <summary>
        /// This is non-null only between down and up, and Update reads it to time the long tap.
        /// </summary>
        private PointerEventData pressed;
        private float pressTime;
        private bool longTapSent;
        /// <summary>
        /// Starting at negative infinity means the first click can never complete a double click.
        /// </summary>
        private float lastClickTime = float.NegativeInfinity;

        public void OnPointerDown(PointerEventData eventData)
        {
            pressed = eventData;
            pressTime = Time.unscaledTime;
            // Resetting this on each press allows at most one long tap per press.
            longTapSent = false;
            Send(PointerEventTypes.Down, eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pressed = null;
            Send(PointerEventTypes.Up, eventData);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The click arrives after the up, and the up does not clear longTapSent, so releasing
            // a long tap sends neither Click nor DoubleClick.
            if (longTapSent)
                return;
            Send(PointerEventTypes.Click, eventData);
            // Example: clicks at 10.0 and 10.3 are 0.3 apart, which is at most 0.4, so the second
            // click also sends DoubleClick.
            if (Time.unscaledTime - lastClickTime <= DoubleClickSeconds)
            {
                // Resetting here makes a third quick click start a new pair instead of forming
                // another double click.
                lastClickTime = float.NegativeInfinity;
                Send(PointerEventTypes.DoubleClick, eventData);
            }
            else
                lastClickTime = Time.unscaledTime;
        }

        public void OnBeginDrag(PointerEventData eventData) => Send(PointerEventTypes.BeginDrag, eventData);
        public void OnDrag(PointerEventData eventData) => Send(PointerEventTypes.Drag, eventData);
        public void OnEndDrag(PointerEventData eventData) => Send(PointerEventTypes.EndDrag, eventData);
        public void OnScroll(PointerEventData eventData) => Send(PointerEventTypes.Scroll, eventData);

        private void Update()
        {
            // Example: a press at 5.0 that is not dragged gets its LongTap at the first Update at
            // or after 5.8.
            if (pressed != null && !longTapSent && !pressed.dragging && Time.unscaledTime - pressTime >= LongTapSeconds)
            {
                longTapSent = true;
                Send(PointerEventTypes.LongTap, pressed);
            }
        }

        private static void Send(PointerEventTypes type, PointerEventData eventData)
        {
            Core_old.InputSystem.HandleDocumentEvent(type, eventData);
        }
    }
}
