// Stand-in for UnityEngine.RectTransform (Unity engine): a Transform placed by anchors, pivot, anchoredPosition and sizeDelta inside its parent's rect.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition = Vector2.zero;
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        private RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; hasChanged = true; } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; hasChanged = true; } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; hasChanged = true; } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; hasChanged = true; } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; hasChanged = true; } }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
            set { m_AnchoredPosition = value; m_LocalPosition.z = value.z; }
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        // The rect in local space: size from sizeDelta and the parent's size between the anchors, origin at -pivot * size.
        public Rect rect
        {
            get
            {
                Vector2 size;
                var canvas = RootCanvas();
                if (canvas != null)
                {
                    float s = canvas.scaleFactor <= 0f ? 1f : canvas.scaleFactor;
                    size = new Vector2(Screen.width / s, Screen.height / s);
                }
                else size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentRect().size);
                return new Rect(-Vector2.Scale(m_Pivot, size), size);
            }
        }

        private Rect ParentRect() => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        // A screen-space canvas at the root of the UI fills the screen.
        private Canvas RootCanvas()
        {
            if (m_Parent is RectTransform || m_GameObject is null) return null;
            var c = m_GameObject.GetComponent<Canvas>();
            return c != null && c.renderMode != RenderMode.WorldSpace ? c : null;
        }

        internal override Vector3 GetLocalPosition()
        {
            if (RootCanvas() != null) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Rect pr = ParentRect();
            Vector2 anchorRef = pr.min + Vector2.Scale(pr.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot));
            Vector2 p = anchorRef + m_AnchoredPosition;
            return new Vector3(p.x, p.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Rect pr = ParentRect();
            Vector2 anchorRef = pr.min + Vector2.Scale(pr.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot));
            m_AnchoredPosition = new Vector2(value.x, value.y) - anchorRef;
            m_LocalPosition = new Vector3(0f, 0f, value.z);
        }

        internal override void CopyTransformFrom(Transform other)
        {
            base.CopyTransformFrom(other);
            SetLocalPosition(other.m_LocalPosition);
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            // A null or short array throws here; Unity logs an error and returns without writing.
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            sd[i] = size - ParentRect().size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchorValue = end ? 1f : 0f;
            // Anchors, size and position are written straight to the fields, bypassing the
            // setters, so hasChanged is not set here as it would be in Unity.
            Vector2 a = m_AnchorMin; a[axis] = anchorValue; m_AnchorMin = a;
            a = m_AnchorMax; a[axis] = anchorValue; m_AnchorMax = a;
            Vector2 sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            Vector2 ap = m_AnchoredPosition;
            ap[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            m_AnchoredPosition = ap;
        }

        /// <summary>
        /// Empty in this stub, where rect is worked out afresh on each read; Unity forces the
        /// pending rect recalculation.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
