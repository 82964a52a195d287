/*
 * Moves damage bonus from weapon attacks to magic while the charm is active. The level's bonus is
 * subtracted from WeaponDamageBonus and added to MagicDamageBonus. Disabling and level changes
 * apply the exact inverse of what was applied before, which keeps both stats balanced.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_ChangeATKDMGToAPDMG : Charm_Basic
{
    /// <summary>
    /// Empty by default, so it must be filled with one entry per level. The effect methods index it
    /// directly.
    /// </summary>
    public int[] bonusByLevel = new int[] { };

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string percent;

        if (!showAllLevel)
            percent = bonusByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else
            percent = bonusByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + bonusByLevel.SafeRandomAccess(maxLevel).ToString();

        return new KeywordValue[]
        {
            new KeywordValue("PERCENT", percent, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        int levelIdx = CurrentLevelToIdx();

        // With a bonus of 20, weapon damage bonus goes down by 20 and magic damage bonus goes up
        // by 20.
        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, -bonusByLevel[levelIdx]);
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, bonusByLevel[levelIdx]);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        int levelIdx = CurrentLevelToIdx();

        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, bonusByLevel[levelIdx]);
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -bonusByLevel[levelIdx]);
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        int oldLevelIdx = LevelToIdx(oldLevel);
        // The old level is undone first, then the new one is applied. Going from 20 to 30 nets
        // weapon -10 and magic +10.
        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, bonusByLevel[oldLevelIdx]);
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -bonusByLevel[oldLevelIdx]);

        int newLevelLevelIdx = LevelToIdx(newLevel);
        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, -bonusByLevel[newLevelLevelIdx]);
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, bonusByLevel[newLevelLevelIdx]);
    }
}
