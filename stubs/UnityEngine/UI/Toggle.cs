// Stand-in for the game engine (UnityEngine.UI): an on/off switch; a left click flips it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting a different value invokes onValueChanged with it.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set => Set(value);
        }

        private void Set(bool value)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Accepts(eventData))
            {
                isOn = !isOn;
            }
        }
    }
}
