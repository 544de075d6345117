// Stand-in for the game engine (UnityEngine.UI): an editable text field (focus, typed text, end of editing).
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// text: setting a different value (filtered by contentType) updates textComponent and
    /// invokes onValueChanged. ActivateInputField (or a left press) focuses the field at once;
    /// DeactivateInputField, or disabling the field, ends editing and invokes onEndEdit with the
    /// text. The host types into a field as: ActivateInputField, a frame, text = ..., DeactivateInputField.
    /// </summary>
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Name,
            EmailAddress,
            Password,
            Custom,
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private string m_Text = "";
        [SerializeField]
        private ContentType m_ContentType;
        [NonSerialized]
        private bool m_Focused;

        /// <summary>The label that shows the text (optional).</summary>
        public Text textComponent;
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set => SetText(value);
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set => m_ContentType = value;
        }

        public bool isFocused => m_Focused;

        private void SetText(string value)
        {
            value = Filter(value ?? "");
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            if (textComponent != null)
            {
                textComponent.text = m_Text;
            }
            onValueChanged.Invoke(m_Text);
        }

        /// <summary>Keeps the characters the content type allows.</summary>
        private string Filter(string input)
        {
            if (m_ContentType != ContentType.IntegerNumber && m_ContentType != ContentType.DecimalNumber)
            {
                return input;
            }
            StringBuilder sb = new StringBuilder();
            bool dot = false;
            foreach (char ch in input)
            {
                if (ch >= '0' && ch <= '9')
                {
                    sb.Append(ch);
                }
                else if (ch == '-' && sb.Length == 0)
                {
                    sb.Append(ch);
                }
                else if (ch == '.' && !dot && m_ContentType == ContentType.DecimalNumber)
                {
                    dot = true;
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        public void ActivateInputField()
        {
            if (IsActive())
            {
                m_Focused = true;
            }
        }

        public void DeactivateInputField()
        {
            if (!m_Focused)
            {
                return;
            }
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (Accepts(eventData))
            {
                ActivateInputField();
            }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
