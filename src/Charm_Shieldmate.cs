/*
 * Charm that adds a per-level amount to the owner's SPECIALATTACKCOSTREDUCTION custom stat while
 * its effect is enabled. It swaps the amount when the level changes and subtracts it on disable.
 */
using UnityEngine;

public class Charm_Shieldmate : Charm_StatusInstance
{
    public int[] sweepCostReductionByLevel = { 20, 40, 60 };

    public LocalizedString maxLevelEffectString = new LocalizedString();

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;

        if (!showAllLevel)
        {

            // At max level the tooltip shows the localized effect text instead of a number.
            if (level == maxLevel)
            {
                value = maxLevelEffectString.ToString();
            }
            else
            {
                // The format prints positive values with a leading minus sign, so 20 shows as
                // -20%.
                value = sweepCostReductionByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("-0;+#") + "%";
            }
        }
        else
        {
            // The all-levels text runs from the first entry to the max-level effect text, not to a
            // number.
            value = sweepCostReductionByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("-0;+#") + "%→" + maxLevelEffectString.ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("COST", value, GetPositiveColor(virtualLevelOffset)),
        };
    }
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        int idx = CurrentLevelToIdx();
        NetworkAvatar.AddCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION", sweepCostReductionByLevel.SafeRandomAccess(idx, ArrayExtensions.ERandomAccessType.Clamp));
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        int idx = CurrentLevelToIdx();
        NetworkAvatar.AddCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION", -sweepCostReductionByLevel.SafeRandomAccess(idx, ArrayExtensions.ERandomAccessType.Clamp));
    }
    /// <summary>
    /// Removes the old level's amount before adding the new one, so the stat holds exactly one
    /// entry's worth. OnDisabledEffect later subtracts the current level's amount to match.
    /// </summary>
    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        NetworkAvatar.AddCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION", -sweepCostReductionByLevel.SafeRandomAccess(LevelToIdx(oldLevel), ArrayExtensions.ERandomAccessType.Clamp));
        NetworkAvatar.AddCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION", sweepCostReductionByLevel.SafeRandomAccess(LevelToIdx(newLevel), ArrayExtensions.ERandomAccessType.Clamp));
    }
}
