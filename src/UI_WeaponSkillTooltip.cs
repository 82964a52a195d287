/*
 * Fills one weapon-skill row with an icon, a name, a keyword-converted description and a command
 * sequence built from the skill's commandFormula. The formula is split on '&'. Tokens R and L
 * become right- and left-click glyphs, any other token becomes a text label, and pool elements
 * left over from earlier calls are hidden.
 */
using Myevan;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UI_WeaponSkillTooltip : MonoBehaviour
{
    public Image iconImage;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI contextText;
    
    [Header("Command")]
    public TextMeshProUGUI[] commandTexts = new TextMeshProUGUI[] { };
    public UI_ControllerGlyphImage[] commandGlyphs = new UI_ControllerGlyphImage[] { };
    public InputActionReference lClickAction;
    public InputActionReference rClickAction;

    public void Open(MicroActionInformation weaponSkill)
    {
        iconImage.sprite = weaponSkill.icon;
        iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
        nameText.text = weaponSkill.name.ToString();
        
        contextText.text = KeywordDatabase.Convert(weaponSkill.description.ToString());
        // Example: the formula Hold&R puts Hold in text 0 and gives glyph 0 the right-click
        // action.
        var commands = weaponSkill.commandFormula.ToString().Split("&");
        var textIndex = 0;
        var glyphIndex = 0;
        foreach (var command in commands)
        {
            if (command == "R")
            {
                commandGlyphs.SafeRandomAccess(glyphIndex).input = rClickAction;
                commandGlyphs.SafeRandomAccess(glyphIndex).gameObject.SetActive(true);
                // Moving each used element to the end keeps siblings in formula order when texts
                // and glyphs share a parent.
                commandGlyphs.SafeRandomAccess(glyphIndex).transform.SetAsLastSibling();
                glyphIndex++;
            }
            else if( command == "L")
            {
                commandGlyphs.SafeRandomAccess(glyphIndex).input = lClickAction;
                commandGlyphs.SafeRandomAccess(glyphIndex).gameObject.SetActive(true);
                commandGlyphs.SafeRandomAccess(glyphIndex).transform.SetAsLastSibling();
                glyphIndex++;
            }
            else
            {
                commandTexts.SafeRandomAccess(textIndex).gameObject.SetActive(true);
                commandTexts.SafeRandomAccess(textIndex).text = command;
                commandTexts.SafeRandomAccess(textIndex).transform.SetAsLastSibling();
                textIndex++;
            }
        }

        // Hides pool entries left unused by this formula, including ones shown by an earlier call.
        for (int i = textIndex; i < commandTexts.Length; i++)
        {
            commandTexts.SafeRandomAccess(i).gameObject.SetActive(false);
        }

        for (int i = glyphIndex; i < commandGlyphs.Length; i++)
        {
            commandGlyphs.SafeRandomAccess(i).gameObject.SetActive(false);
        }
    }
}
