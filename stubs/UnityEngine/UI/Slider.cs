// Stand-in for Unity's Slider: a value between a minimum and a maximum, set by code or by pressing/dragging along it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect
        {
            get => m_FillRect;
            set { m_FillRect = value; UpdateVisuals(); }
        }

        public RectTransform handleRect
        {
            get => m_HandleRect;
            set { m_HandleRect = value; UpdateVisuals(); }
        }

        public float minValue
        {
            get => m_MinValue;
            set { m_MinValue = value; Set(m_Value, true); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>
        /// Unity's Slider keeps the offset between the pointer and a pressed handle, so grabbing
        /// the handle does not make it jump; this stub moves the value straight to the pointer on
        /// every press and drag, even on the handle.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) => FollowPointer(eventData);

        public virtual void OnDrag(PointerEventData eventData) => FollowPointer(eventData);

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            bool changed = m_Value != v;
            m_Value = v;
            UpdateVisuals();
            if (changed && notify) m_OnValueChanged.Invoke(v);
        }

        private int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;

        private bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        /// <summary>Pressing or dragging with the left button puts the value where the pointer is along the slider.</summary>
        private void FollowPointer(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            RectTransform area = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : null) as RectTransform ?? OwnRect;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            Rect r = area.rect;
            float size = Axis == 0 ? r.width : r.height;
            if (size <= 0f) return;
            float t = Mathf.Clamp01(((Axis == 0 ? local.x - r.xMin : local.y - r.yMin)) / size);
            normalizedValue = Reversed ? 1f - t : t;
        }

        /// <summary>The fill runs from the start to the value and the handle sits at the value, as anchors along the slider.</summary>
        private void UpdateVisuals()
        {
            float n = normalizedValue;
            int axis = Axis;
            if (m_FillRect != null)
            {
                Vector2 min = m_FillRect.anchorMin, max = m_FillRect.anchorMax;
                if (Reversed) { min[axis] = 1f - n; max[axis] = 1f; }
                else { min[axis] = 0f; max[axis] = n; }
                m_FillRect.anchorMin = min;
                m_FillRect.anchorMax = max;
            }
            if (m_HandleRect != null)
            {
                Vector2 min = m_HandleRect.anchorMin, max = m_HandleRect.anchorMax;
                min[axis] = max[axis] = Reversed ? 1f - n : n;
                m_HandleRect.anchorMin = min;
                m_HandleRect.anchorMax = max;
            }
        }
    }
}
