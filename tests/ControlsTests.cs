/*
 * Drives three uGUI controls directly, with no scene: a draggable button, a numeric input field
 * and a notification message. Each test builds a bare GameObject, adds the component and
 * configures it. It then feeds pointer events through ExecuteEvents, calls the component's methods
 * or steps PlayerLoop frames, records what comes back and destroys the objects at the end. The
 * class joins the player-loop collection, so its frame stepping takes turns with every other test
 * that drives the same static loop.
 */
using System.Collections.Generic;
using System.Diagnostics;
using IxvoNo.Data.Enums;
using IxvoNo.ExtendedComponents;
using IxvoNo.uGUIForms.Overrides;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// Membership in this collection makes xUnit run these tests one after another with the data
    /// tests, because PlayerLoop and EventSystem.current are shared static state.
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class ControlsTests
    {
        /// <summary>
        /// Every synthetic event is a left-button press at the given screen point. One instance is
        /// reused for the down, up and click of a gesture, so each handler sees the same pointer
        /// data.
        /// </summary>
        private static PointerEventData Pointer(float x, float y) =>
            new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = new Vector2(x, y) };

        [Fact]
        public void ButtonDraggableTurnsPointerEventsIntoClickDragAndLongTap()
        {
            // PointerEventData is built from EventSystem.current, so one is created only when no
            // earlier test has left one behind.
            if (EventSystem.current == null)
                new GameObject("EventSystem").AddComponent<EventSystem>();
            var go = new GameObject("ButtonDraggable", typeof(RectTransform));
            var button = go.AddComponent<ButtonDraggable>();
            var events = new List<PointerEventTypes>();
            button.onEvent = (type, data) => events.Add(type);
            // One frame is run before any event, so the component has gone through its start-up
            // before the first handler call.
            PlayerLoop.RunFrame();

            var press = Pointer(10, 10);
            ExecuteEvents.Execute(go, press, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, press, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, press, ExecuteEvents.pointerClickHandler);
            // A plain press reports exactly these three events in dispatch order, with nothing
            // added between them.
            Assert.Equal(new[] { PointerEventTypes.Down, PointerEventTypes.Up, PointerEventTypes.Click }, events);

            events.Clear();
            // Dragging must be switched on before the gesture starts. Without it the drag handlers
            // would not be expected to move the button.
            button.ButtonIsDraggable = true;
            var start = go.transform.position;
            var drag = Pointer(10, 10);
            ExecuteEvents.Execute(go, drag, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, drag, ExecuteEvents.beginDragHandler);
            drag.delta = new Vector2(30, 5);
            ExecuteEvents.Execute(go, drag, ExecuteEvents.dragHandler);
            // The drag moves the transform by the event delta. From a start position s, a delta of
            // (30, 5) lands at s + (30, 5, 0).
            Assert.Equal(start + new Vector3(30, 5, 0), go.transform.position);
            ExecuteEvents.Execute(go, drag, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, drag, ExecuteEvents.endDragHandler);
            // Ending the drag puts the button back where it started, so the position is compared
            // with the saved start and not with the dragged spot.
            Assert.Equal(start, go.transform.position);
            Assert.Equal(new[] { PointerEventTypes.Down, PointerEventTypes.BeginDrag, PointerEventTypes.Drag, PointerEventTypes.Up, PointerEventTypes.EndDrag }, events);

            events.Clear();
            ExecuteEvents.Execute(go, press, ExecuteEvents.pointerDownHandler);
            // The long tap fires only after the press has been held across frames. The loop steps
            // frames until it appears or three seconds pass, so a missing long tap fails the
            // assert below instead of hanging the run.
            var clock = Stopwatch.StartNew();
            while (!events.Contains(PointerEventTypes.LongTap) && clock.Elapsed.TotalSeconds < 3)
                PlayerLoop.RunFrame();
            ExecuteEvents.Execute(go, press, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, press, ExecuteEvents.pointerClickHandler);
            // The click sent after a long tap is not reported: the expected sequence ends with Up
            // and has no Click.
            Assert.Equal(new[] { PointerEventTypes.Down, PointerEventTypes.LongTap, PointerEventTypes.Up }, events);

            button.SetState(WidgetState.Deactivated);
            // Deactivating hides the control through a CanvasGroup alpha of 0. GetComponent finds
            // that group only if the button has added it.
            Assert.Equal(0f, go.GetComponent<CanvasGroup>().alpha);
            button.TrackScreenPosition(() => new Vector2(120, 45));
            // Tracking applies the delegate's point at once: the position equals (120, 45, 0)
            // without another frame being run.
            Assert.Equal(new Vector3(120, 45, 0), go.transform.position);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void NumericInputFieldParsesClampsAndKeepsItsValueOnBadInput()
        {
            var go = new GameObject("NumericInputField", typeof(RectTransform));
            var field = go.AddComponent<NumericInputField>();
            // The field is given a Text component to render into before any value is set.
            field.textComponent = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
            field.minValue = 0;
            field.maxValue = 10;
            var received = new List<float>();
            field.onEndEditAsNumeric.AddListener(received.Add);

            // SetValue formats 2.5 as "2.5" and does not raise onEndEditAsNumeric, because
            // `received` ends with three values from the four edits that follow.
            field.SetValue(2.5f);
            Assert.Equal("2.5", field.text);
            // Each entry is typed inside an activate/deactivate pair, so each ends an edit. "12,5"
            // ends above the maximum and is reported as 10, "-3" is raised to the minimum 0, "abc"
            // reports nothing and "7.25" is in range and reported as is.
            foreach (var typed in new[] { "12,5", "-3", "abc", "7.25" })
            {
                field.ActivateInputField();
                field.text = typed;
                field.DeactivateInputField();
            }
            Assert.Equal(new[] { 10f, 0f, 7.25f }, received);
            Assert.Equal("7.25", field.text);

            // An overridden display value changes only the shown text. Clearing it brings back the
            // last stored value, "7.25", and not the 3 that was overridden.
            field.OverrideDisplayValue(3);
            Assert.Equal("3", field.text);
            field.ClearOverridenDisplayValue();
            Assert.Equal("7.25", field.text);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void ANotificationResetWhileShownReleasesItsLockAndLeavesOnlyItsTemplate()
        {
            // The world supplies the frame running used by RunUntil, and disposing it tears that
            // down when the test ends.
            using var world = new DataWorld();
            var go = new GameObject("InfoMessage", typeof(RectTransform));
            // The object stays inactive while its fields are set, so the component wakes only
            // after its text and idle list are in place.
            go.SetActive(false);
            var message = go.AddComponent<IxvoNo.uGUIForms.Controls.InfoMessage>();
            message.text = new GameObject("text", typeof(RectTransform)).AddComponent<Text>();
            message.text.transform.SetParent(go.transform);
            message.disableListWhenIdle = new GameObject[0];
            bool locked = false;
            // The two delegates form a single-holder lock: the first returns true and takes the
            // lock only while it is free, and the second frees it.
            message.Initialize(() => !locked && (locked = true), () => locked = false);
            go.SetActive(true);

            // Two messages are queued. The first takes the lock once it is shown, and RunUntil
            // waits for that before the reset.
            message.Show("first");
            message.Show("second");
            world.RunUntil(() => locked);
            // Resetting while a message is shown must give the lock back. The wait is bounded by
            // 10, so a lock that is never released ends the wait rather than stalling.
            message.ResetControl();
            world.RunUntil(() => !locked, 10);
            // After the reset only the template Text remains, counting inactive children too. No
            // shown or queued copy is left behind.
            Assert.Single(go.GetComponentsInChildren<Text>(true));
            Object.DestroyImmediate(go);
            // The localization component reached through Core_old is destroyed with its
            // GameObject, so later tests start without it.
            Object.DestroyImmediate(((Component)IxvoNo.Core_old.GetLocalization()).gameObject);
        }
    }
}
