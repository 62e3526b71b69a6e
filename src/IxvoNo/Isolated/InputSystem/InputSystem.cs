using System;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Data.Enums;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo.Isolated.InputSystem
{
    [ResourcesPath("Common/InputSystem")]
    public class InputSystem : MonoBehaviour, IInputSystem, Destroyable
    {
        /// <summary>
        /// The empty delegate lets OnPointerEvent be raised with no listener attached.
        /// </summary>
        public event Action<PointerEventTypes, PointerEventData> OnPointerEvent = delegate { };

        /// <summary>
        /// Unity's bool conversion of a destroyed object is false, so this turns false once the
        /// object is destroyed.
        /// </summary>
        public bool IsAlive =>
            this;

        public void HandleDocumentEvent(PointerEventTypes eventType, PointerEventData eventData)
        {
            // Passes the pointer events from ClickThrough on to every listener.
            OnPointerEvent(eventType, eventData);
        }
    }
}
