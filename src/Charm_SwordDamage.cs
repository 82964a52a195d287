/// <summary>
/// Formats a per-level DAMAGE keyword for the charm's text and tracks the weapon it is tied to; the
/// record is cleared when the charm is disabled and replaced whenever a weapon is activated.
/// </summary>
public class Charm_SwordDamage : Charm_Basic
{
	public int[] damageByLevel = new int[0];
	
	private WeaponSimple applied;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string keyword;

		if (!showAllLevel)
		{
			// Signed format: 5 shows as +5, zero as +0, and negatives keep their minus sign.
			keyword = damageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			keyword = damageByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + damageByLevel.SafeRandomAccess(maxLevel).ToString();
		}

		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("DAMAGE", keyword, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();

		Remove();
	}

	protected override void OnWeaponActivated(WeaponSimple weapon)
	{
		base.OnWeaponActivated(weapon);

		Remove();
		Apply(weapon);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		
		if (applied)
		{
			damageByLevel.SafeRandomAccess(LevelToIdx(oldLevel));
			damageByLevel.SafeRandomAccess(LevelToIdx(newLevel));
		}
	}

	private void Apply(WeaponSimple weapon)
	{
		if (!weapon)
		{
			return;
		}

		// A weapon is recorded only when none is held, which is why OnWeaponActivated calls Remove
		// first.
		if (!applied)
		{
			applied = weapon;
			damageByLevel.SafeRandomAccess(CurrentLevelToIdx());
		}
	}

	private void Remove()
	{
		if (applied)
		{
			damageByLevel.SafeRandomAccess(CurrentLevelToIdx());
			applied = null;
		}
	}
}
