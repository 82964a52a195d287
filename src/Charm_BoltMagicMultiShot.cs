/*
 * For every inventory charm holding a bolt magic, raises that charm's extra cost by a per-level
 * percentage and, when it creates a bolt skill, makes the skill fire three shots at a per-level
 * damage ratio. On each refresh while enabled it undoes all earlier hookups and rescans the
 * inventory grid; disabling undoes them as well. The list of hooked charms is the shared state
 * that lets Clear and level changes reverse exactly what was added.
 */
using UnityEngine;
using System.Collections.Generic;

public class Charm_BoltMagicMultiShot : Charm_Basic
{
    /// <summary>
    /// Extra cost percent per level index, added to each hooked charm's AdditionalCost.
    /// </summary>
    public int[] additionalCostPercent = { 50, 60, 70};
    /// <summary>
    /// Ratio passed to SetMultiShot; the tooltip shows one minus it, so 0.66 appears as a 34%
    /// reduction.
    /// </summary>
    public float[] multiShotDamageRatioByLevel = new float[3] { 0.5f, 0.66f, 0.75f };

    /// <summary>
    /// Charms that currently carry this charm's added cost and OnCreateMagic subscription.
    /// </summary>
    private List<IMagicCharm> appliedMagicCharms = new();

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string costStr = "";
        if(showAllLevel == false)
        {
            costStr =  additionalCostPercent.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString() + "%";
        }
        else
        {
            costStr = additionalCostPercent.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp) + "→" +
                additionalCostPercent.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp) +  "%";
        }

        string damageStr = "";
        if (showAllLevel == false)
        {
            // The "#.#%" format multiplies by 100, so 1 - 0.5 displays as "50%".
            damageStr = (1 - multiShotDamageRatioByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#%");
        }
        else
        {
            damageStr = (1- multiShotDamageRatioByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#%") + "→" +
               (1- multiShotDamageRatioByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#%");
        }

        Loc.KeywordValue[] values = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("COST", costStr, GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("DAMAGERATIO", damageStr, GetPositiveColor(virtualLevelOffset))
        };

        return values;
    }

    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();

        if (IsEffectEnabled)
        {
            // Clearing first keeps a charm that is already hooked from being subscribed or charged
            // twice by the rescan.
            Clear();
            CheckInventory();
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        Clear();
    }

    private void CheckInventory()
    {
        int rank = CurrentLevelToIdx();

        for (sbyte i = 0; i < NetworkAvatar.Inventory.Width; i++)
        {
            for (sbyte j = 0; j < NetworkAvatar.Inventory.Height; j++)
            {
                var charmInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(i, j));
                if (charmInstance == null || charmInstance.Charm == null)
                    continue;

                // A charm qualifies only if it has an IMagicCharm whose contained magic prefab has
                // an ActiveSkill of type ActiveSkill_Bolt.
                if (charmInstance.Charm.TryGetComponent(out IMagicCharm iMagicCharm) && iMagicCharm.ContainedMagic
                    && iMagicCharm.ContainedMagic.magicPrefab && iMagicCharm.ContainedMagic.magicPrefab.GetComponent<ActiveSkill>() is ActiveSkill_Bolt)
                {
                    iMagicCharm.OnCreateMagic += OnCreateMagic;
                    iMagicCharm.AdditionalCost += additionalCostPercent.SafeRandomAccess(rank, ArrayExtensions.ERandomAccessType.Clamp);
                    appliedMagicCharms.Add(iMagicCharm);
                }
            }
        }
    }

    private void Clear()
    {
        // Subtracts the current level's cost; this matches what was added because OnUpdatedLevel
        // keeps the added amount in step with the level.
        int rank = CurrentLevelToIdx();

        foreach (var item in appliedMagicCharms)
        {
            item.AdditionalCost -= additionalCostPercent.SafeRandomAccess(rank, ArrayExtensions.ERandomAccessType.Clamp);

            item.OnCreateMagic -= OnCreateMagic;
        }

        appliedMagicCharms.Clear();
    }
    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        // Swaps the old level's cost for the new one, e.g. index 0 to 1 moves each hooked charm
        // from +50 to +60.
        foreach (var item in appliedMagicCharms)
        {
            var oldRank = LevelToIdx(oldLevel);
            item.AdditionalCost -= additionalCostPercent.SafeRandomAccess(oldRank, ArrayExtensions.ERandomAccessType.Clamp);

            var newRank = LevelToIdx(newLevel);
            item.AdditionalCost += additionalCostPercent.SafeRandomAccess(newRank, ArrayExtensions.ERandomAccessType.Clamp);
        }
    }

    private void OnCreateMagic(IMagicCharm charm, ActiveSkill skill)
    {
        // Only Charm_Magic senders creating an ActiveSkill_Bolt get the three-shot setup.
        if(charm is Charm_Magic)
        {
            if (skill is ActiveSkill_Bolt)
            {
                var boltSkill = skill as ActiveSkill_Bolt;
                boltSkill.SetMultiShot(3, multiShotDamageRatioByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
            }
        }
    }
}
