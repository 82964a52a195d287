// Stand-in for the Unity UI package (UnityEngine.UI): the legacy InputField — text, caret and character limit;
// typed characters go in at the caret and the label shows the text.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;

        protected int m_CaretPosition;
        protected int m_CaretSelectPosition;

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Mathf.Max(0, value); }
        }

        protected virtual void LateUpdate() { }

        /// <summary>Replaces the selection (or inserts at the caret) with the character, within the limit.</summary>
        protected virtual void Append(char input)
        {
            int min = Mathf.Min(m_CaretPosition, m_CaretSelectPosition);
            int max = Mathf.Max(m_CaretPosition, m_CaretSelectPosition);
            min = Mathf.Clamp(min, 0, m_Text.Length);
            max = Mathf.Clamp(max, 0, m_Text.Length);
            string kept = m_Text.Remove(min, max - min);
            if (m_CharacterLimit > 0 && kept.Length >= m_CharacterLimit)
            {
                return;
            }

            m_Text = kept.Insert(min, input.ToString());
            m_CaretPosition = m_CaretSelectPosition = min + 1;
            UpdateLabel();
        }

        /// <summary>Shows the text on the text component.</summary>
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
        }
    }
}
