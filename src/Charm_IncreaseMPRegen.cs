/*
 * Raises the avatar's MPRegen custom stat by an amount taken per level from addMPRegenByLevel, and
 * supplies the "MPREGEN" tooltip keyword. The enable, disable and level-change hooks add, remove
 * and swap that amount. This keeps the stat's offset equal to the current level's entry, so
 * disabling removes exactly what was added.
 */
using UnityEngine;

public class Charm_IncreaseMPRegen : Charm_Basic
{
	public int[] addMPRegenByLevel = new int[] { };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueStr;
        if (showAllLevel == false) valueStr = addMPRegenByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else valueStr = addMPRegenByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + addMPRegenByLevel.SafeRandomAccess(maxLevel).ToString();
        return new Loc.KeywordValue[] { new Loc.KeywordValue("MPREGEN", valueStr, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, addMPRegenByLevel[idx]);
    }

	protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, -addMPRegenByLevel[idx]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int idxPrev = LevelToIdx(oldLevel);
		// The old level's amount is removed before the new one is added; for entries 2 and 4 the
		// stat moves by -2 and then +4, a net +2.
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, -addMPRegenByLevel[idxPrev]);
        int idxNext = LevelToIdx(newLevel);
        NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, addMPRegenByLevel[idxNext]);
    }
}
