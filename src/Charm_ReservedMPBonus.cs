/*
 * Raises the avatar's reserved MP by a fixed mpReserve and grants a per-level magic damage bonus
 * while enabled. Enabling and disabling apply and reverse both changes. Level changes swap the old
 * bonus for the new one, so the amount removed on disable matches the current level.
 */
using UnityEngine;

public class Charm_ReservedMPBonus : Charm_Basic
{
	public int[] damageByLevel = new int[3] { 5, 12, 20 };

	public int mpReserve = 20;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value;
		if (!showAllLevel)
		{
			value = damageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
		}
		else
		{
			value = damageByLevel.SafeRandomAccess(0).ToString() + "→" + damageByLevel.SafeRandomAccess(maxLevel);
		}
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("RES", mpReserve.ToString()),
			new Loc.KeywordValue("PERCENT", value, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		UnitAvatar networkAvatar = NetworkAvatar;
		// Assigned through NetworkreservedMp rather than the field, so the change goes through
		// that property.
		networkAvatar.NetworkreservedMp = networkAvatar.reservedMp + mpReserve;
		NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, damageByLevel.SafeRandomAccess(CurrentLevelToIdx()));
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		UnitAvatar networkAvatar = NetworkAvatar;
		networkAvatar.NetworkreservedMp = networkAvatar.reservedMp - mpReserve;
		// Subtracts the current level's value. This relies on OnUpdatedLevel having kept the
		// applied bonus in step, for example 12 replaced by 20 when moving from index 1 to 2.
		NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -damageByLevel.SafeRandomAccess(CurrentLevelToIdx()));
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -damageByLevel.SafeRandomAccess(LevelToIdx(oldLevel)));
		NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, damageByLevel.SafeRandomAccess(LevelToIdx(newLevel)));
	}

	public override bool Weaved()
	{
		return true;
	}
}
