using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tooltip of an item category's synergy (<see cref="SynergyTooltipData"/>): its icon and name,
/// the count held, the effect of every tier and, when asked, the item drop bonus of the category.
/// </summary>
public class UI_SynergyTooltip : UI_BaseTooltip
{
    public Image categoryIcon;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI comboCountText;
    public TextMeshProUGUI defaultEffectText;
    public TextMeshProUGUI effectText;
    public TextMeshProUGUI dropBonusText;

    public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
    {
        base.Open(target, attached, offset, data);

        SynergyTooltipData synergy = data as SynergyTooltipData;
        if (synergy == null)
            return;

        if (categoryIcon)
            categoryIcon.sprite = synergy.itemCategory ? synergy.itemCategory.categoryIcon : null;

        titleText.text = synergy.Name;

        // 999 stands for "every tier": the count is not shown then.
        if (comboCountText)
        {
            comboCountText.text = synergy.comboCount.ToString();
            comboCountText.gameObject.SetActive(synergy.comboCount != 999);
        }

        ComboEffectBase combo = synergy.ComboEffect;
        if (defaultEffectText)
        {
            defaultEffectText.text = combo ? combo.GetDefaultEffectString() : "";
            defaultEffectText.gameObject.SetActive(defaultEffectText.text != "");
        }

        effectText.text = synergy.Context;
        effectText.gameObject.SetActive(effectText.text != "");

        if (dropBonusText)
        {
            int bonus = 0;
            if (synergy.showDropBonus && combo && combo.avatar && combo.avatar.Inventory != null && synergy.itemCategory)
            {
                foreach (GridInventory.ItemDropBonusData b in combo.avatar.Inventory.itemDropBonus)
                {
                    if (b.categoryName == synergy.itemCategory.id)
                        bonus += b.weight;
                }
            }

            dropBonusText.text = "+" + bonus;
            dropBonusText.gameObject.SetActive(bonus > 0);
        }
    }
}
