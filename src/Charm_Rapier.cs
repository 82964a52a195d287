/// <summary>
/// Grants a per-level bonus to basic attack damage and per-level penalties to special and dash
/// attack damage on the owning avatar. The three applied amounts are kept in fields so that
/// disabling or re-levelling removes exactly what was added. BuildKeywords formats the same tables
/// for the description text.
/// </summary>
public class Charm_Rapier : Charm_Basic
{
	/// <summary>
	/// Indexed by LevelToIdx. Special and dash use negative entries, so the charm trades those
	/// attacks for basic damage.
	/// </summary>
	public int[] basicDamageByLevel = new int[5] { 5, 10, 16, 24, 30 };

	public int[] specialDamageByLevel = new int[5] { -2, -4, -6, -8, -10 };

	public int[] dashDamageByLevel = new int[5] { -2, -4, -6, -8, -10 };

	/// <summary>
	/// Last amounts actually added to the avatar's stats, and 0 while disabled.
	/// </summary>
	private int bAdded;

	private int sAdded;

	private int dAdded;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value;
		if (!showAllLevel)
		{
			value = basicDamageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
		}
		else
		{
			// Whole-range mode shows the first entry and the entry at maxLevel, for example "5→30"
			// if maxLevel indexes the last slot.
			value = basicDamageByLevel.SafeRandomAccess(0).ToString() + "→" + basicDamageByLevel.SafeRandomAccess(maxLevel);
		}
		string value2;
		if (!showAllLevel)
		{
			value2 = specialDamageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
		}
		else
		{
			value2 = specialDamageByLevel.SafeRandomAccess(0).ToString() + "→" + specialDamageByLevel.SafeRandomAccess(maxLevel);
		}
		string value3;
		if (!showAllLevel)
		{
			value3 = dashDamageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
		}
		else
		{
			value3 = dashDamageByLevel.SafeRandomAccess(0).ToString() + "→" + dashDamageByLevel.SafeRandomAccess(maxLevel);
		}
		// The special penalty is always shown in red, at 0.4 alpha when a virtual level offset is
		// previewed. Basic and dash instead use the shared positive colour.
		UnityEngine.Color color = UnityEngine.Color.red;
		if (virtualLevelOffset != 0)
		{
			color = new UnityEngine.Color(1f, 0f, 0f, 0.4f);
		}
		return new Loc.KeywordValue[3]
		{
			new Loc.KeywordValue("BASIC", value, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("SPECIAL", value2, color),
			new Loc.KeywordValue("DASH", value3, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		// Each value is stored before it is applied so that OnDisabledEffect can subtract the same
		// number even if the level changes later.
		bAdded = basicDamageByLevel.SafeRandomAccess(CurrentLevelToIdx());
		NetworkAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, bAdded);
		sAdded = specialDamageByLevel.SafeRandomAccess(CurrentLevelToIdx());
		NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, sAdded);
		dAdded = dashDamageByLevel.SafeRandomAccess(CurrentLevelToIdx());
		NetworkAvatar.AddCustomStat(ECustomStat.DashAttackDamageBonus, dAdded);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, -bAdded);
		bAdded = 0;
		NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -sAdded);
		sAdded = 0;
		NetworkAvatar.AddCustomStat(ECustomStat.DashAttackDamageBonus, -dAdded);
		dAdded = 0;
	}

	/// <summary>
	/// Swaps old for new per stat. For example, from index 2 to 3 basic goes -16 then +24, a net
	/// +8, and special goes +6 then -8, a net -2.
	/// </summary>
	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, -bAdded);
		bAdded = basicDamageByLevel.SafeRandomAccess(LevelToIdx(newLevel));
		NetworkAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, bAdded);
		NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -sAdded);
		sAdded = specialDamageByLevel.SafeRandomAccess(LevelToIdx(newLevel));
		NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, sAdded);
		NetworkAvatar.AddCustomStat(ECustomStat.DashAttackDamageBonus, -dAdded);
		dAdded = dashDamageByLevel.SafeRandomAccess(LevelToIdx(newLevel));
		NetworkAvatar.AddCustomStat(ECustomStat.DashAttackDamageBonus, dAdded);
	}

	public override bool Weaved()
	{
		return true;
	}
}
