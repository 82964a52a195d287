/*
 * Raises the avatar's maximum MP by an amount taken per level from addMPByLevel, and supplies the
 * tooltip text for it. Enabling adds the current level's amount and disabling subtracts it. A
 * level change subtracts the old amount before adding the new one, so the avatar carries exactly
 * one level's bonus at a time.
 */
using UnityEngine;

public class Charm_IncreaseMP : Charm_Basic
{
	public int[] addMPByLevel = new int[] { };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueStr;
        // Format "+0;-#" prints a sign, so 5 shows as "+5" and -3 as "-3".
        if (showAllLevel == false) valueStr = addMPByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else valueStr = addMPByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + addMPByLevel.SafeRandomAccess(maxLevel).ToString();
        return new Loc.KeywordValue[] { new Loc.KeywordValue("MP", valueStr, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddMaxMp(addMPByLevel[idx]);
    }

	protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        int idx = CurrentLevelToIdx();
		NetworkAvatar.AddMaxMp(-addMPByLevel[idx]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int idxPrev = LevelToIdx(oldLevel);
		NetworkAvatar.AddMaxMp(-addMPByLevel[idxPrev]);
        int idxNext = LevelToIdx(newLevel);
        NetworkAvatar.AddMaxMp(addMPByLevel[idxNext]);
    }
}
