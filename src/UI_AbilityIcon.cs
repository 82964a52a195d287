using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Icon of an equipped farm ability in the stats panel; selecting it opens the farm ability
/// tooltip (tier, effect and exp towards the next tier) at tooltipParent.
/// </summary>
public class UI_AbilityIcon : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    public Image iconImage;

    /// <summary>
    /// Where the tooltip is placed.
    /// </summary>
    public RectTransform tooltipParent;

    private FarmAbility ability;
    private int tier;

    public bool Showing { get; set; }

    public UI_BaseTooltip LastTooltip { get; set; }

    private void OnDisable()
    {
        Showing = false;
    }

    public void Initialize(FarmAbilityController controller, FarmAbility ability, int tier)
    {
        this.ability = ability;
        this.tier = tier;
        if (iconImage)
            iconImage.sprite = ability ? ability.icon : null;
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!ability)
            return;

        // The exp is the one saved for the ability; the goal is the next tier's, or the last one
        // once every tier is reached.
        int exp = SaveManager.Current != null ? SaveManager.Current.GetInt($"FarmAbility{ability.id}Exp", 0) : 0;
        int[] table = ability.expByTier;
        int maxExp = table.Length == 0 ? 0 : table[Mathf.Clamp(tier, 0, table.Length - 1)];

        AbilityTooltip data = new AbilityTooltip
        {
            id = ability.id,
            tier = tier,
            currentExp = Mathf.Min(exp, maxExp),
            maxExp = maxExp,
        };

        UI_FarmAbilityTooltip tooltip = UIManager.Instance.GetElement<UI_FarmAbilityTooltip>();
        tooltip.Open(this, (RectTransform)transform, default, data);
        if (tooltipParent)
            tooltip.AttachToUITarget(tooltipParent);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }
}
