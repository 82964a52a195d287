/*
 * Widens the shield guard angle by a per-level amount from addRangeByLevel, in two places. The
 * avatar's GuardAngleBonus custom stat gets the raw number, and each sub-shield's
 * defenseRangeAngleMultiplier gets it as a fraction. While enabled, it listens to OnAddSubShield
 * and OnRemoveSubShield so shields that come and go later gain and lose the bonus too. Level
 * changes take the old amount off everything before applying the new one.
 */
using UnityEngine;

public class Charm_IncreaseShieldDefenseRange : Charm_Basic
{
	public int[] addRangeByLevel = new int[] { };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueStr;
        if (showAllLevel == false) valueStr = addRangeByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else valueStr = addRangeByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + addRangeByLevel.SafeRandomAccess(maxLevel).ToString();
        return new Loc.KeywordValue[] { new Loc.KeywordValue("RANGE", valueStr, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        int idx = CurrentLevelToIdx();
        NetworkAvatar.AddCustomStat(ECustomStat.GuardAngleBonus, addRangeByLevel[idx]);
        NetworkAvatar.OnAddSubShield += OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield += OnRemoveSubShield;

        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            // The integer is divided by 100f, so an entry of 20 adds 0.2 to the multiplier;
            // integer division by 100 would give 0.
            subShield.defenseRangeAngleMultiplier += addRangeByLevel[idx] / 100f;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        int idx = CurrentLevelToIdx();
        NetworkAvatar.AddCustomStat(ECustomStat.GuardAngleBonus, -addRangeByLevel[idx]);
        // Unsubscribing before the loop keeps shields added afterward from receiving a bonus that
        // would no longer be taken back.
        NetworkAvatar.OnAddSubShield -= OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield -= OnRemoveSubShield;

        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            subShield.defenseRangeAngleMultiplier -= addRangeByLevel[idx] / 100f;
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        int idxPrev = LevelToIdx(oldLevel);
        NetworkAvatar.AddCustomStat(ECustomStat.GuardAngleBonus, -addRangeByLevel[idxPrev]);
        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            subShield.defenseRangeAngleMultiplier -= addRangeByLevel[idxPrev] / 100f;
        }

        int idxNext = LevelToIdx(newLevel);
        NetworkAvatar.AddCustomStat(ECustomStat.GuardAngleBonus, addRangeByLevel[idxNext]);
        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            subShield.defenseRangeAngleMultiplier += addRangeByLevel[idxNext] / 100f;
        }
    }

    void OnAddSubShield(UnitSubShield shield)
    {
        int idx = CurrentLevelToIdx();
        shield.defenseRangeAngleMultiplier += addRangeByLevel[idx] / 100f;
    }

    void OnRemoveSubShield(UnitSubShield shield)
    {
        int idx = CurrentLevelToIdx();
        // Uses the current level, which matches what OnAddSubShield or the level-change loop gave
        // this shield.
        shield.defenseRangeAngleMultiplier -= addRangeByLevel[idx] / 100f;
    }
}
