/*
 * A selectable button that reports pointer activity through onEvent. A press held for longTapTime
 * seconds of unscaled time without dragging emits one LongTap, and no click is sent after a long
 * tap or during a drag. With ButtonIsDraggable set, the button follows the pointer while dragged
 * and returns to its start position when the drag ends. TrackScreenPosition instead pins the
 * button to a given screen position every frame.
 */
using System;
using IxvoNo.Data.Enums;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Overrides
{
	public class ButtonDraggable : Selectable, IPointerClickHandler, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		public Action<PointerEventTypes, PointerEventData> onEvent = (t, d) => { };

		public float longTapTime = 0.8f;

		public bool ButtonIsDraggable { get; set; }

		private Func<Vector2> screenPositionGetter;
		private CanvasGroup canvasGroup;
		private PointerEventData pressedData;
		private float pressTime;
		private bool longTapSent;
		private bool dragging;
		private Vector2? positionBeforeDrag;

		private void Emit(PointerEventTypes type, PointerEventData data)
		{
			if (onEvent != null)
				onEvent(type, data);
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			if (!IsInteractable()) return;
			pressedData = eventData;
			pressTime = Time.unscaledTime;
			// Cleared on each press so the next long tap can fire.
			longTapSent = false;
			Emit(PointerEventTypes.Down, eventData);
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);
			if (pressedData == null) return;
			pressedData = null;
			Emit(PointerEventTypes.Up, eventData);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!IsInteractable() || longTapSent || dragging) return;
			Emit(PointerEventTypes.Click, eventData);
		}

		public void OnInitializePotentialDrag(PointerEventData eventData)
		{
			// With the drag threshold off, any pointer movement begins a drag.
			eventData.useDragThreshold = false;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (!IsInteractable()) return;
			dragging = true;
			var rectTransform = transform as RectTransform;
			// The start position is kept only for a draggable button, so only that button is
			// snapped back in OnEndDrag.
			if (ButtonIsDraggable && rectTransform != null)
				positionBeforeDrag = rectTransform.position;
			Emit(PointerEventTypes.BeginDrag, eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!dragging) return;
			// Moves by the pointer's screen delta only when no tracked position is set, since
			// LateUpdate would overwrite the position anyway.
			if (ButtonIsDraggable && screenPositionGetter == null)
				transform.position += (Vector3)eventData.delta;
			Emit(PointerEventTypes.Drag, eventData);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (!dragging) return;
			dragging = false;
			if (positionBeforeDrag.HasValue)
			{
				transform.position = positionBeforeDrag.Value;
				positionBeforeDrag = null;
			}
			Emit(PointerEventTypes.EndDrag, eventData);
		}

		public void OnScroll(PointerEventData eventData)
		{
			Emit(PointerEventTypes.Scroll, eventData);
		}

		public void TrackScreenPosition(Func<Vector2> getter)
		{
			screenPositionGetter = getter;
			// Applies the position at once instead of waiting for the next LateUpdate; a null
			// getter stops tracking.
			LateUpdate();
		}

		public void SetState(WidgetState state)
		{
			if (!canvasGroup)
				canvasGroup = GetComponent<CanvasGroup>();
			if (!canvasGroup)
				canvasGroup = gameObject.AddComponent<CanvasGroup>();

			// Normal and Pressed are fully visible, every other state is transparent, and only
			// Deactivated stops raycasts.
			canvasGroup.alpha = state == WidgetState.Normal || state == WidgetState.Pressed ? 1f : 0f;
			canvasGroup.blocksRaycasts = state != WidgetState.Deactivated;
		}

		private void Update()
		{
			if (pressedData != null && !longTapSent && !dragging && Time.unscaledTime - pressTime >= longTapTime)
			{
				longTapSent = true;
				Emit(PointerEventTypes.LongTap, pressedData);
			}
		}

		private void LateUpdate()
		{
			if (screenPositionGetter != null)
			{
				Vector2 screenPosition = screenPositionGetter();
				transform.position = new Vector3(screenPosition.x, screenPosition.y, transform.position.z);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Dropping the press and the drag on disable keeps a pending long tap from firing
			// after the button is enabled again.
			pressedData = null;
			dragging = false;
		}
	}
}
