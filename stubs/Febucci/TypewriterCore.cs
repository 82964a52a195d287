// Stand-in for Text Animator for Unity (Febucci.UI.Core): TypewriterCore — when the text of the TMP_Text on its
// object changes, it reveals the characters one after another over the engine's frames (maxVisibleCharacters).
using TMPro;
using UnityEngine;

namespace Febucci.UI.Core
{
    public class TypewriterCore : MonoBehaviour
    {
        // Seconds a character waits before it shows, at speed 1.
        [SerializeField] private float waitForNormalChars = 0.03f;

        private TMP_Text m_Text;
        private string m_ShownSource;
        private int m_Visible;
        private int m_Total;
        private float m_Timer;
        private float m_Speed = 1f;

        /// <summary>True while characters of the current text are still to be revealed.</summary>
        public bool isShowingText
        {
            get
            {
                CheckTextChanged();
                return m_Visible < m_Total;
            }
        }

        /// <summary>Multiplies the reveal speed (2 shows twice as fast).</summary>
        public void SetTypewriterSpeed(float value)
        {
            m_Speed = Mathf.Max(0.001f, value);
        }

        private void CheckTextChanged()
        {
            if (m_Text == null)
            {
                m_Text = GetComponent<TMP_Text>();
                if (m_Text == null)
                {
                    return;
                }
            }

            if (m_Text.text == m_ShownSource)
            {
                return;
            }

            m_ShownSource = m_Text.text;
            m_Total = m_Text.textInfo.characterCount;
            m_Visible = 0;
            m_Timer = 0f;
            m_Text.maxVisibleCharacters = 0;
        }

        private void Update()
        {
            CheckTextChanged();
            if (m_Text == null || m_Visible >= m_Total)
            {
                return;
            }

            m_Timer += Time.deltaTime * m_Speed;
            while (m_Visible < m_Total && m_Timer >= waitForNormalChars)
            {
                m_Timer -= waitForNormalChars;
                m_Visible++;
            }

            m_Text.maxVisibleCharacters = m_Visible;
        }
    }
}
