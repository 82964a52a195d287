/*
 * Raises the maximum guard power of every sub-shield by a per-level amount from addShieldByLevel.
 * Enabling adds it to the shields already in subShieldList and subscribes to the avatar's add and
 * remove events, so later shields get it and departing ones lose it; disabling reverses both. A
 * level change takes the old amount off each shield and then adds the new one.
 */
using UnityEngine;

public class Charm_IncreaseShieldDurability : Charm_Basic
{
	public int[] addShieldByLevel = new int[] { };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueStr;
        if (showAllLevel == false) valueStr = addShieldByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else valueStr = addShieldByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + addShieldByLevel.SafeRandomAccess(maxLevel).ToString();
        return new Loc.KeywordValue[] { new Loc.KeywordValue("SHIELD", valueStr, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        int idx = CurrentLevelToIdx();
        NetworkAvatar.OnAddSubShield += OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield += OnRemoveSubShield;

        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            // Shields are changed directly; unlike the defense range charm, no custom stat is
            // touched.
            subShield.maxGuardPower += addShieldByLevel[idx];
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        int idx = CurrentLevelToIdx();
        NetworkAvatar.OnAddSubShield -= OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield -= OnRemoveSubShield;
        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            subShield.maxGuardPower -= addShieldByLevel[idx];
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        int idxPrev = LevelToIdx(oldLevel);
        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            // With entries 10 and 20, a shield at 100 goes to 110 on enable, then to 100 and 120
            // when the level rises.
            subShield.maxGuardPower -= addShieldByLevel[idxPrev];
        }

        int idxNext = LevelToIdx(newLevel);
        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            subShield.maxGuardPower += addShieldByLevel[idxNext];
        }
    }

    void OnAddSubShield(UnitSubShield shield)
    {
        int idx = CurrentLevelToIdx();
        shield.maxGuardPower += addShieldByLevel[idx];
    }

    void OnRemoveSubShield(UnitSubShield shield)
    {
        int idx = CurrentLevelToIdx();
        // Takes off the current level's amount, which matches what this shield received, since its
        // bonus was kept in step with every level change.
        shield.maxGuardPower -= addShieldByLevel[idx];
    }
}
