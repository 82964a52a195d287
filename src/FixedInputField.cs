/*
 * InputField variant that, each LateUpdate and before each typed character, rebuilds m_Text from
 * the displayed text minus the span between caret and selection, when the two texts differ; Append
 * also enforces the character limit and corrects caret jumps.
 */
using UnityEngine;
using UnityEngine.UI;

public class FixedInputField : InputField
{
    public void Remove()
    {
        if (m_TextComponent == null)
            return;

        // Nothing is removed while the label already matches m_Text.
        if (m_TextComponent.text.Equals(m_Text))
            return;

        int min = Mathf.Min(m_CaretSelectPosition, m_CaretPosition);
        int max = Mathf.Max(m_CaretSelectPosition, m_CaretPosition);
        if (min == max)
            return;

        // The cut spans min through max inclusive: displayed "abcdef" with min 1 and max 3 becomes
        // "aef".
        int pre = max + 1;
        if (m_TextComponent.text.Length <= pre)
            pre = m_TextComponent.text.Length;

        m_Text = m_TextComponent.text.Substring(0, min) + m_TextComponent.text.Substring(pre, m_TextComponent.text.Length - pre);

        m_CaretSelectPosition = Mathf.Clamp(m_CaretSelectPosition, 0, min);
        m_CaretPosition = m_CaretSelectPosition;
        UpdateLabel();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        Remove();
    }

    protected override void Append(char input)
    {
        // A characterLimit of 0 or less means no limit.
        if (0 < characterLimit && characterLimit <= m_Text.Length)
            return;
        
        // Pending removal runs first so the insertion lands in the trimmed text.
        Remove();

        int start = m_CaretPosition;
        base.Append(input);
        int finish = m_CaretPosition;

        // When base.Append moves the caret by anything other than 0 or 1, the caret is corrected by the
        // difference, for example a jump of 3 gives diff -2.
        int diff = 1 - (finish - start);
        if (diff == 0 || finish == start)
            return;

        m_CaretSelectPosition = Mathf.Clamp(m_CaretSelectPosition + diff, 0, m_Text.Length);
        m_CaretPosition = m_CaretSelectPosition;
    }
}
