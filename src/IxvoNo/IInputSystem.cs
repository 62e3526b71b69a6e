/*
 * Input source that raises pointer events with Unity event data and accepts document pointer
 * events to handle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo
{
	public interface IInputSystem : Destroyable
	{
		event System.Action<Data.Enums.PointerEventTypes, PointerEventData> OnPointerEvent;

		void HandleDocumentEvent(Data.Enums.PointerEventTypes eventType, PointerEventData eventData);
	}
}
