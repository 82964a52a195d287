/// <summary>
/// Data of the synergy (combo effect) tooltip: an item category, the number of its items the
/// player holds and, when it is active, the combo effect instance. Context lists the effect of
/// every tier, the tiers not reached in grey.
/// </summary>
public class SynergyTooltipData : ITooltip
{
    public ItemCategoryEntity itemCategory;

    public int comboCount;

    /// <summary>
    /// The live combo effect; when null, the category's combo effect prefab describes the tiers.
    /// </summary>
    public ComboEffectBase comboEffectInstance;

    /// <summary>
    /// Whether the tooltip shows the item drop bonus of the category.
    /// </summary>
    public bool showDropBonus = true;

    public string Name => itemCategory ? itemCategory.Name : "";

    public string Context
    {
        get
        {
            ComboEffectBase combo = ComboEffect;
            return combo ? combo.BuildEffectText(combo.avatar, comboCount) : "";
        }
    }

    public ComboEffectBase ComboEffect
    {
        get
        {
            if (comboEffectInstance)
                return comboEffectInstance;

            if (itemCategory && itemCategory.comboEffectPrefab)
                return itemCategory.comboEffectPrefab.GetComponent<ComboEffectBase>();

            return null;
        }
    }
}
