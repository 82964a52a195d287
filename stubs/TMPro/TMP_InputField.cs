// Stand-in for TextMesh Pro (TMPro): TMP_InputField — the text (shown on its text component, cut to the character
// limit), onValueChanged on each change, focus, and onSubmit when a focused field is submitted.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected int m_CharacterLimit;
        // Not copied by Instantiate: a copy starts with no runtime listeners, as in Unity.
        [NonSerialized] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] private SubmitEvent m_OnSubmit = new SubmitEvent();

        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public bool isFocused { get; private set; }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Mathf.Max(0, value);
                text = m_Text;
            }
        }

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

                if (newText == m_Text)
                {
                    return;
                }

                m_Text = newText;
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = m_Text;
                }

                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Focuses the field for typing and selects it.</summary>
        public void ActivateInputField()
        {
            isFocused = true;
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            isFocused = false;
            base.OnDeselect(eventData);
        }

        /// <summary>Submitting a focused field ends the edit and reports the text; an unfocused one is focused.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            if (!isFocused)
            {
                ActivateInputField();
                return;
            }

            isFocused = false;
            m_OnSubmit.Invoke(m_Text);
        }
    }
}
