// Stand-in for the game engine (UnityEngine.UI): a value between minValue and maxValue, set by code or by the pointer.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The value is clamped to [minValue, maxValue] and rounded when wholeNumbers; a change
    /// invokes onValueChanged (also when a new min, max or wholeNumbers moves it). A left press or
    /// drag sets the value from the pointer's x across the slider's rect (left = minValue).
    /// </summary>
    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_MinValue;
        [SerializeField]
        private float m_MaxValue = 1;
        [SerializeField]
        private bool m_WholeNumbers;
        [SerializeField]
        private float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set
            {
                if (m_MinValue == value)
                {
                    return;
                }
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                if (m_MaxValue == value)
                {
                    return;
                }
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                if (m_WholeNumbers == value)
                {
                    return;
                }
                m_WholeNumbers = value;
                Set(m_Value);
            }
        }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value);
        }

        private float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        private void Set(float input)
        {
            float v = ClampValue(input);
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            onValueChanged.Invoke(v);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            FromPointer(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            FromPointer(eventData);
        }

        private void FromPointer(PointerEventData eventData)
        {
            RectTransform rt = transform as RectTransform;
            if (!Accepts(eventData) || rt == null || rt.rect.width <= 0)
            {
                return;
            }
            float left = rt.position.x + rt.rect.xMin;
            value = m_MinValue + (m_MaxValue - m_MinValue) * Mathf.Clamp01((eventData.position.x - left) / rt.rect.width);
        }
    }
}
