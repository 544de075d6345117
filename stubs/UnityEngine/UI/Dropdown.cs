// Stand-in for the game engine (UnityEngine.UI): a choice among options; a left click opens the list.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// value: a different value is clamped to the options and invokes onValueChanged (nothing
    /// happens while there are no options). Show() only marks the list open (IsExpanded); the
    /// host picks an option by setting value, then Hide().
    /// </summary>
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField]
        private int m_Value;
        [NonSerialized]
        private bool m_Expanded;

        /// <summary>Shows the chosen option's text (optional).</summary>
        public Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        /// <summary>Stand-in: the list is open (Show() called, not yet hidden).</summary>
        public bool IsExpanded => m_Expanded;

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
            }
        }

        public void Show()
        {
            if (IsActive())
            {
                m_Expanded = true;
            }
        }

        public void Hide()
        {
            m_Expanded = false;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Accepts(eventData))
            {
                Show();
            }
        }

        protected override void OnDisable()
        {
            m_Expanded = false;
            base.OnDisable();
        }
    }
}
