// Stand-in for TMPro.TMP_InputField (TextMesh Pro): an editable text field. Changing text raises onValueChanged;
// focus comes with ActivateInputField or selection and goes with DeactivateInputField or deselection; the label
// shows the text (masked for passwords) and the placeholder shows while it is empty. Typing is done by the host or
// tests through Engine.TypeText.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Password
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        private bool _focused;

        /// <summary>The field's text, cut to the character limit (0 = no limit); a change raises onValueChanged.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
                {
                    newText = newText.Substring(0, m_CharacterLimit);
                }
                if (m_Text == newText)
                {
                    return;
                }
                m_Text = newText;
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        /// <summary>How the text is shown; the label keeps its look until it is next updated.</summary>
        public ContentType contentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; }
        }

        public bool isFocused => _focused;

        public OnChangeEvent onValueChanged => m_OnValueChanged;

        /// <summary>Gives the field the keyboard focus (and selects it when an EventSystem is there).</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            Select();
            _focused = true;
        }

        public void DeactivateInputField()
        {
            _focused = false;
        }

        /// <summary>Shows the current text in the label (or the placeholder when empty).</summary>
        public void ForceLabelUpdate()
        {
            UpdateLabel();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                _focused = true;
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            _focused = false;
            base.OnDisable();
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_ContentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }
    }
}
