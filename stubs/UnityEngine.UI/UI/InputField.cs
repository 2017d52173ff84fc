// Stand-in for UnityEngine.UI.InputField (uGUI package): an editable text. Setting text applies the content type's
// character rules (as Unity does for IntegerNumber, DecimalNumber, Pin and Alphanumeric) and invokes onValueChanged
// when it changes; the host's typing (HostInput.Type) sets the text and then invokes onEndEdit, as pressing Enter does.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        // Whether Enter ends the edit or adds a new line; the host types one line at a time, so nothing reads it.
        public enum LineType
        {
            SingleLine,
            MultiLineNewline
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class EndEditEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private ContentType m_ContentType = ContentType.Standard;
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private EndEditEvent m_OnEndEdit = new EndEditEvent();
        private bool m_Focused;
        private int m_AnchorPosition;
        private int m_FocusPosition;

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = Validate(value ?? "");
                if (v == m_Text)
                {
                    return;
                }
                m_Text = v;
                m_AnchorPosition = Math.Min(m_AnchorPosition, m_Text.Length);
                m_FocusPosition = Math.Min(m_FocusPosition, m_Text.Length);
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                text = m_Text;
            }
        }

        public LineType lineType { get; set; }

        // The Text that shows what is typed; nothing is drawn here.
        public Text textComponent { get; set; }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public EndEditEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public int selectionAnchorPosition
        {
            get { return m_AnchorPosition; }
            set { m_AnchorPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public int selectionFocusPosition
        {
            get { return m_FocusPosition; }
            set { m_FocusPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        // Focuses the field with all its text selected, as Unity does on activation.
        public void ActivateInputField()
        {
            // Focus and selection take effect at once here, while Unity defers the activation to
            // the field's next update.
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (!m_Focused)
            {
                m_Focused = true;
                m_AnchorPosition = 0;
                m_FocusPosition = m_Text.Length;
            }
            EventSystem system = EventSystem.current;
            if (system != null && system.currentSelectedGameObject != gameObject)
            {
                system.SetSelectedGameObject(gameObject);
            }
        }

        // What the user's typing does: the new text, then the end of the edit.
        internal void EndEdit(string typed)
        {
            text = typed;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        private string Validate(string value)
        {
            if (m_ContentType != ContentType.IntegerNumber && m_ContentType != ContentType.DecimalNumber
                && m_ContentType != ContentType.Pin && m_ContentType != ContentType.Alphanumeric)
            {
                return value;
            }
            StringBuilder kept = new StringBuilder();
            foreach (char c in value)
            {
                bool ok;
                switch (m_ContentType)
                {
                    case ContentType.IntegerNumber:
                        ok = char.IsDigit(c) || (c == '-' && kept.Length == 0);
                        break;
                    case ContentType.DecimalNumber:
                        ok = char.IsDigit(c) || (c == '-' && kept.Length == 0) || ((c == '.' || c == ',') && kept.ToString().IndexOfAny(new[] { '.', ',' }) < 0);
                        break;
                    case ContentType.Pin:
                        ok = char.IsDigit(c);
                        break;
                    default:
                        // Any Unicode letter or digit passes here, while Unity's Alphanumeric
                        // keeps only ASCII A to Z, a to z and 0 to 9.
                        ok = char.IsLetterOrDigit(c);
                        break;
                }
                if (ok)
                {
                    kept.Append(c);
                }
            }
            return kept.ToString();
        }
    }
}
