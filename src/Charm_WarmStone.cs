/*
 * Keeps a critical-damage bonus on the avatar while the effect is enabled: it adds the level's
 * value on enable and subtracts the same value on disable. On a level change it swaps the old
 * level's value for the new one, so the net contribution stays equal to the current level's entry.
 * Enable and disable calls must pair up, or the stat drifts.
 */
using UnityEngine;

public class Charm_WarmStone : Charm_Basic
{
	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, this.criticalDamageByLevel[this.CurrentLevelToIdx()]);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, -this.criticalDamageByLevel[this.CurrentLevelToIdx()]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		// Example: a change from index 0 to 2 subtracts 5 and then adds 15, for a net of +15.
		NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, -this.criticalDamageByLevel[this.LevelToIdx(oldLevel)]);
		NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, this.criticalDamageByLevel[this.LevelToIdx(newLevel)]);
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (showAllLevel)
		{
			// In the "+0;-#" format, 10 shows as "+10" and zero as "+0"; only the first number of
			// the range gets a sign.
			text = this.criticalDamageByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + this.criticalDamageByLevel.SafeRandomAccess(base.maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			text = this.criticalDamageByLevel.SafeRandomAccess(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("CRITICAL_DAMAGE", text, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	public int[] criticalDamageByLevel = new int[]
	{
		5,
		10,
		15,
		20
	};
}
