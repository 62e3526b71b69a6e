// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): moves its content inside the viewport on scroll and drag; no inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        // How far the content can move on each axis (content larger than the view).
        private Vector2 Scrollable
        {
            get
            {
                if (m_Content == null) return Vector2.zero;
                Vector2 d = m_Content.rect.size - ViewRect.rect.size;
                return new Vector2(Mathf.Max(0f, d.x), Mathf.Max(0f, d.y));
            }
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
        }

        // 0 = left, 1 = right.
        public float horizontalNormalizedPosition
        {
            get { float s = Scrollable.x; return s <= 0f || m_Content == null ? 0f : Mathf.Clamp01(-m_Content.anchoredPosition.x / s); }
            set => SetNormalized(0, value);
        }

        // 0 = bottom, 1 = top.
        public float verticalNormalizedPosition
        {
            get { float s = Scrollable.y; return s <= 0f || m_Content == null ? 1f : Mathf.Clamp01(1f - m_Content.anchoredPosition.y / s); }
            set => SetNormalized(1, value);
        }

        private void SetNormalized(int axis, float value)
        {
            if (m_Content == null) return;
            float s = Scrollable[axis];
            Vector2 p = m_Content.anchoredPosition;
            p[axis] = axis == 0 ? -value * s : (1f - value) * s;
            SetContentPosition(p);
        }

        private void SetContentPosition(Vector2 p)
        {
            if (m_Content == null) return;
            // Elastic is clamped here exactly like Clamped, so the content never goes past its
            // bounds. In Unity, Elastic lets a drag pull the content beyond the bounds and then
            // springs it back according to elasticity.
            if (m_MovementType != MovementType.Unrestricted)
            {
                Vector2 s = Scrollable;
                p.x = Mathf.Clamp(p.x, -s.x, 0f);
                p.y = Mathf.Clamp(p.y, 0f, s.y);
            }
            if (!m_Horizontal) p.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) p.y = m_Content.anchoredPosition.y;
            if (p == m_Content.anchoredPosition) return;
            m_Content.anchoredPosition = p;
            // The event fires at once on each position change. Unity's ScrollRect sends
            // onValueChanged from LateUpdate, after the bounds have changed.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public void StopMovement() => velocity = Vector2.zero;

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
            if (m_Horizontal && !m_Vertical && Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
            SetContentPosition(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            // The raw screen delta is added with no conversion into the viewport's local space, as
            // Unity does, so canvas scale and camera are ignored here.
            SetContentPosition(m_Content.anchoredPosition + eventData.delta);
        }
    }
}
