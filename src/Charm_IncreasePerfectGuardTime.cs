/*
 * Lengthens the perfect guard window by a time per level from addTimeByLevel, kept in the avatar's
 * additionalPerfectGuardTime field. Enabling adds the current level's time and disabling subtracts
 * it. A level change subtracts the old time before adding the new one.
 */
using UnityEngine;

public class Charm_IncreasePerfectGuardTime : Charm_Basic
{
	public float[] addTimeByLevel = new float[] { };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueStr;
        // Plain ToString is used here, so unlike the other stat charms no plus sign is printed.
        if (showAllLevel == false) valueStr = addTimeByLevel.SafeRandomAccess(LevelToIdx(level)).ToString(); 
        else valueStr = addTimeByLevel.SafeRandomAccess(0).ToString() + "→" + addTimeByLevel.SafeRandomAccess(maxLevel).ToString();
        return new Loc.KeywordValue[] { new Loc.KeywordValue("TIME", valueStr, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.additionalPerfectGuardTime += addTimeByLevel[idx];
    }

	protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        int idx = CurrentLevelToIdx();
		NetworkAvatar.additionalPerfectGuardTime -= addTimeByLevel[idx];
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int idxPrev = LevelToIdx(oldLevel);
		// With entries 0.1 and 0.2, moving up a level changes the field by -0.1 and then +0.2.
		NetworkAvatar.additionalPerfectGuardTime -= addTimeByLevel[idxPrev];
        int idxNext = LevelToIdx(newLevel);
		NetworkAvatar.additionalPerfectGuardTime += addTimeByLevel[idxNext];
    }
}
