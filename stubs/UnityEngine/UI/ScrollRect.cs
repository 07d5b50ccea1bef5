// Stand-in for Unity's ScrollRect: moves its content inside its viewport (by code, by the wheel), clamped when asked.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        private Vector2 m_Velocity;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        /// <summary>Speed of the content left by a drag; nothing drags here, so it only holds what is set.</summary>
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        /// <summary>0 shows the bottom of the content, 1 the top; content no taller than the view is at 1 when its top is in view.</summary>
        public float verticalNormalizedPosition
        {
            get => GetNormalized(1);
            set => SetNormalized(1, value);
        }

        /// <summary>The wheel moves the content by scrollDelta times scrollSensitivity (up shows what is above).</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0f;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0f;
            }
            MoveContent(delta * m_ScrollSensitivity);
            if (m_MovementType == MovementType.Clamped) Clamp();
        }

        /// <summary>Clamped content is kept inside the view every frame, as Unity does after layout changes.</summary>
        private void LateUpdate()
        {
            if (m_Content != null && m_MovementType == MovementType.Clamped) Clamp();
        }

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : OwnRect;

        /// <summary>The content's rectangle in the view's local space.</summary>
        private Rect ContentInView()
        {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            RectTransform view = ViewRect;
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 c in corners)
            {
                Vector3 p = view.InverseTransformPoint(c);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private float GetNormalized(int axis)
        {
            if (m_Content == null) return 0f;
            Rect view = ViewRect.rect;
            Rect content = ContentInView();
            float excess = content.size[axis] - view.size[axis];
            if (excess <= 0f) return view.min[axis] > content.min[axis] + 0.001f ? 1f : 0f;
            return (view.min[axis] - content.min[axis]) / excess;
        }

        private void SetNormalized(int axis, float value)
        {
            if (m_Content == null) return;
            Rect view = ViewRect.rect;
            Rect content = ContentInView();
            float excess = content.size[axis] - view.size[axis];
            float newMin = view.min[axis] - value * excess;
            Vector2 delta = Vector2.zero;
            delta[axis] = newMin - content.min[axis];
            if (Mathf.Abs(delta[axis]) > 0.001f) MoveContent(delta);
        }

        /// <summary>Moves the content by a vector of the view's space.</summary>
        private void MoveContent(Vector2 deltaInView)
        {
            Vector3 world = ViewRect.TransformVector(new Vector3(deltaInView.x, deltaInView.y, 0f));
            Transform parent = m_Content.parent;
            Vector3 local = parent != null ? parent.InverseTransformVector(world) : world;
            m_Content.localPosition += local;
        }

        /// <summary>Moves the content back so that it covers the view (or, when smaller, stays inside it) on the axes that scroll.</summary>
        private void Clamp()
        {
            Rect view = ViewRect.rect;
            Rect content = ContentInView();
            Vector2 offset = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical) continue;
                float cMin = content.min[axis], cMax = content.max[axis];
                float vMin = view.min[axis], vMax = view.max[axis];
                if (cMax - cMin < vMax - vMin)
                {
                    // Smaller content keeps its place by its pivot, as if it were as large as the view.
                    float pivot = m_Content.pivot[axis];
                    float grow = (vMax - vMin) - (cMax - cMin);
                    cMin -= grow * pivot;
                    cMax += grow * (1f - pivot);
                }
                if (cMax < vMax) offset[axis] = vMax - cMax;
                else if (cMin > vMin) offset[axis] = vMin - cMin;
            }
            if (offset.sqrMagnitude > 1e-6f) MoveContent(offset);
        }
    }
}
