// Stand-in for the game engine (UnityEngine.UI): a scroll position (value) and handle size, both 0..1.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_Value;
        [SerializeField]
        private float m_Size = 0.2f;

        public ScrollEvent onValueChanged = new ScrollEvent();

        /// <summary>Clamped to 0..1; a change invokes onValueChanged.</summary>
        public float value
        {
            get => m_Value;
            set => Set(value);
        }

        public float size
        {
            get => m_Size;
            set => m_Size = Mathf.Clamp01(value);
        }

        private void Set(float input)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }
}
