/*
 * Adds a per-level AdditionalCoolTime bonus to each magic charm in the owner's inventory whose
 * skill carries MagicTag. Every bonus applied is recorded in appliedMagicCharms so Clear can take
 * it back. A refresh while enabled clears and rescans, and disabling clears. A level change swaps
 * the old level's bonus for the new one on each recorded charm.
 */
using System.Collections.Generic;
using UnityEngine;

public class Charm_MagicCoolDownBonusByTag : Charm_Basic
{
    public string MagicTag = "BOLT";
    public float[] coolDownBonusByLevel = new float[0];
    /// <summary>
    /// One entry per bonus applied. A charm whose tags list MagicTag twice appears twice and is
    /// undone twice.
    /// </summary>
    private List<IMagicCharm> appliedMagicCharms = new List<IMagicCharm>();

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string percentString;
        if (!showAllLevel)
        {
            int levelIdx = LevelToIdx(level);
            var value = coolDownBonusByLevel.SafeRandomAccess(levelIdx);
            percentString = value.ToString("+0;-#");
        }
        else
        {
            percentString = coolDownBonusByLevel.SafeRandomAccess(0).ToString("+0;-#")
                            + "→" + coolDownBonusByLevel.SafeRandomAccess(maxLevel).ToString();
        }

        return new[] {
            new Loc.KeywordValue("PERCENT", percentString, GetPositiveColor(virtualLevelOffset)),
        };
    }

    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();

        if (IsEffectEnabled)
        {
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
        var levelIdx = CurrentLevelToIdx();
        for (sbyte x = 0; x < NetworkAvatar.Inventory.Width; x++)
            for (sbyte y = 0; y < NetworkAvatar.Inventory.Height; y++)
            {
                var item = NetworkAvatar.Inventory.FindItem(new ItemPosition(x, y));
                if (item == null || !item.Charm || !item.Charm.TryGetComponent<Charm_Magic>(out var magicCharm))
                    continue;

                // Tags are stored as one string split on '/'; for example, "BOLT/FIRE" matches the
                // default tag.
                var skillTags = magicCharm.ContainedMagic.tags.Split('/');
                if (skillTags.Length == 0)
                    return;


                foreach (var tag in skillTags)
                {
                    if (tag != MagicTag || !item.Charm.TryGetComponent<IMagicCharm>(out var _magicCharm))
                        continue;

                    // coolDownBonusByLevel is indexed directly here and in Clear and
                    // OnUpdatedLevel, so it needs an entry for every level index the charm
                    // reaches.
                    _magicCharm.AdditionalCoolTime += coolDownBonusByLevel[levelIdx];
                    appliedMagicCharms.Add(_magicCharm);
                }
            }
    }

    private void Clear()
    {
        // Subtracting the current level's value undoes exactly what was added, because
        // OnUpdatedLevel keeps the applied amount in step with the level.
        var levelIdx = CurrentLevelToIdx();
        foreach (var magicCharm in appliedMagicCharms)
            magicCharm.AdditionalCoolTime -= coolDownBonusByLevel[levelIdx];

        appliedMagicCharms.Clear();
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        foreach (var magicCharm in appliedMagicCharms)
        {
            var oldLevelIdx = LevelToIdx(oldLevel);
            magicCharm.AdditionalCoolTime -= coolDownBonusByLevel[oldLevelIdx];

            var newLevelIdx = LevelToIdx(newLevel);
            magicCharm.AdditionalCoolTime += coolDownBonusByLevel[newLevelIdx];
        }
    }
}
