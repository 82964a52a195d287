/*
 * Fills the skill tooltip from an active-skill payload after the base tooltip opens, showing the
 * name, the icon, the effect text and an optional header/value pair.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_SkillTooltip : UI_BaseTooltip
{
    public Image iconImage;

    public TextMeshProUGUI titleText;

    public TextMeshProUGUI activeEffectText;

    public TextMeshProUGUI activeEffectHeaderText;

    public TextMeshProUGUI activeEffectValueText;

    public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
    {
        base.Open(target, attached, offset, data);
        // Other tooltip data types get only the base opening, and these fields keep whatever they
        // showed before.
        if (data is ActiveSkillTooltipInstance activeSkillTooltipInstance)
        {
            titleText.text = activeSkillTooltipInstance.active.GetNameString();
            iconImage.sprite = activeSkillTooltipInstance.active.GetIcon();
            // The icon is sized to the sprite's native rect, and a null sprite keeps the last
            // size.
            if ((bool)iconImage.sprite)
            {
                iconImage.rectTransform.sizeDelta = iconImage.sprite.rect.size;
            }
            activeEffectText.text = activeSkillTooltipInstance.active.GetEffectString();
            string effectHeaderString = activeSkillTooltipInstance.active.GetEffectHeaderString();
            // An empty or null header hides the header and value texts together, so a value never
            // shows without its header.
            if (!string.IsNullOrEmpty(effectHeaderString))
            {
                activeEffectHeaderText.text = effectHeaderString;
                activeEffectValueText.text = activeSkillTooltipInstance.active.GetEffectValueString();
                activeEffectHeaderText.gameObject.SetActive(value: true);
                activeEffectValueText.gameObject.SetActive(value: true);
            }
            else
            {
                activeEffectHeaderText.text = "";
                activeEffectValueText.text = "";
                activeEffectHeaderText.gameObject.SetActive(value: false);
                activeEffectValueText.gameObject.SetActive(value: false);
            }
        }
    }
}
