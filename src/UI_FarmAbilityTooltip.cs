/*
 * Fills a tooltip from AbilityTooltip data after the base open. It looks the ability up by id,
 * colours the star images and lights one per tier reached, then sets the icon, effect text, exp
 * count and bar, and toggles a demo notice. Any other data type leaves only the base tooltip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_FarmAbilityTooltip : UI_BaseTooltip
{
    public Image[] tiers = new Image[0];

    public TextMeshProUGUI effectText;
    public Image iconImage;

    public TextMeshProUGUI expTargetText;
    public Image expBarImage;

    public RectTransform demoMsgScreen;

    public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
    {
        base.Open(target, attached, offset, data);

        AbilityTooltip abilityTooltip;
        if (data is AbilityTooltip)
        {
            abilityTooltip = (AbilityTooltip)data;
        }
        else
        {
            return;
        }
        FarmAbility prefab = FarmAbilityDatabase.FindAbilityPrefab(abilityTooltip.id);
        int tier = abilityTooltip.tier;

        // 테두리
        foreach (Image image in tiers)
        {
            image.color = prefab.starColor;
            image.gameObject.SetActive(false);
        }

        // Images 0 through tier are lit, so tier 2 shows three images and tier -1 shows none.
        for (int i = 0; i < tiers.Length; i++)
        {
            if (i <= tier)
            {
                tiers[i].gameObject.SetActive(true);
            }
        }

        // 기타
        iconImage.sprite = prefab.icon;
        effectText.text = prefab.GetEffect(tier);
        int currentExp = abilityTooltip.currentExp;
        int maxExp = abilityTooltip.maxExp;

        expTargetText.text = "(" + currentExp + " / " + maxExp + ")";
        // With 30 of 120 exp the bar fills to 0.25; the float cast keeps integer division from
        // flooring the value to 0.
        expBarImage.fillAmount = (float)currentExp / maxExp;

        // The demo notice shows when there is no ScreenFader or its DemoBuild flag is set.
        demoMsgScreen.gameObject.SetActive(ScreenFader.Instance == null || ScreenFader.Instance.DemoBuild);
    }
}
