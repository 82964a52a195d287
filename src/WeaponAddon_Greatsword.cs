/*
 * These greatsword addons change the parent weapon in two ways. Some set feature flags on a
 * WeaponSimple_GreatSword, and some add custom stats to the owner's unitAvatar. Each disable
 * applies the negation of what its enable added, so enable and disable must alternate for the stat
 * totals to return to where they started. BasicAttackFaster hooks the server-side attack start
 * event and ramps attack speed on chosen swing indices, removing the ramp when its reset timer
 * fires in Update. FireNeedleBullet listens to the avatar's OnAttackUnit event and spawns pooled
 * needle bullets at the victim on qualifying critical hits.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Trades special-attack damage for basic-attack damage: +25 basic and -50 special by default, with
/// the sweep timer doubled when the parent is a greatsword.
/// </summary>
public class WeaponAddonGreatsword_BasicAttack : WeaponAddon
{
	public int basicAttackDamage = 25;
	public int specialAttackDamage = -50;

	/// <summary>
	/// Remembers how much was added to sweepTimer.time, so disable can remove exactly that amount.
	/// </summary>
	private float added;

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		bool flag = weaponSimple_GreatSword != null;
		if (flag)
		{
			// Doubles the sweep timer. For example, a time of 1.0 stores added = 1.0 and the time
			// becomes 2.0, and disable subtracts the 1.0 back out.
			added = weaponSimple_GreatSword.sweepTimer.time;
			weaponSimple_GreatSword.sweepTimer.time += added;
		}
		// The stat changes sit outside the type check, so they apply to any parent weapon, not
		// only greatswords.
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, this.basicAttackDamage);
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, this.specialAttackDamage);
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		bool flag = weaponSimple_GreatSword != null;
		if (flag)
		{
			weaponSimple_GreatSword.sweepTimer.time -= added;
			added = 0f;
		}
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, -this.basicAttackDamage);
		// Negating the -50 special bonus gives +50, which cancels the enable's -50.
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -this.specialAttackDamage);
	}
}
public class WeaponAddonGreatsword_BasicAttackFaster : WeaponAddon
{
	public int addSpeedPerAttack = 5;

	public int maxAddableAttackSpeed = 50;

	public Timer attackSpeedResetTimer = new Timer(1.2f);

	/// <summary>
	/// Only these swing indices passed to AddAttackSpeed build up the ramp; other indices are
	/// ignored.
	/// </summary>
	public int[] targetSwing = new int[2] { 3, 4 };

	/// <summary>
	/// The amount currently applied to the avatar's AttackSpeed stat. Keeping it lets the whole
	/// ramp be removed in one call.
	/// </summary>
	public int addedAttackSpeed;

	private void Update()
	{
		// Runs only on the server while a ramp is held. Once the reset timer's Update returns
		// true, the entire accumulated bonus is removed and the count drops to zero.
		if (base.isServer && addedAttackSpeed > 0 && attackSpeedResetTimer.Update(Time.deltaTime))
		{
			base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, -addedAttackSpeed);
			addedAttackSpeed = 0;
		}
	}

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		base.parent.OnStartAttackServerside += AddAttackSpeed;
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		base.parent.OnStartAttackServerside -= AddAttackSpeed;
		// Removes any ramp still applied, so the stat is not left raised after the addon turns
		// off.
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, -addedAttackSpeed);
		addedAttackSpeed = 0;
	}

	private void AddAttackSpeed(int idx)
	{
		if (targetSwing.Contains(idx))
		{
			// Each qualifying swing calls SetTimer(0f) on the reset timer, which is what keeps the
			// ramp alive through a chain of swings.
			attackSpeedResetTimer.SetTimer(0f);
			// The old amount is removed before the new one is applied, so the net stat change
			// always equals addedAttackSpeed. At 45, it removes 45 and applies 50. At 50, the next
			// swing computes 55, clamps it to 50 and applies 50 again.
			base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, -addedAttackSpeed);
			addedAttackSpeed += addSpeedPerAttack;
			bool flag = addedAttackSpeed > maxAddableAttackSpeed;
			if (flag)
			{
				addedAttackSpeed = maxAddableAttackSpeed;
			}
			base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, addedAttackSpeed);
		}
	}
}
public class WeaponAddonGreatsword_DoubleWhirlwind : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.doubleWhirlwind = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.doubleWhirlwind = false;
		}
	}
}
public class WeaponAddonGreatsword_FireNeedleBullet : WeaponAddon
{
	[Header("Fire Needle Bullet")]
	public GameObject needleBulletPrefab;

	public int needleBulletCount = 3;

	public float needleBulletDamageRatio = 0.2f;

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		base.parent.Networkowner.unitAvatar.OnAttackUnit += HandleAttackUnit;
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		base.parent.Networkowner.unitAvatar.OnAttackUnit -= HandleAttackUnit;
	}

	private void HandleAttackUnit(UnitAvatar target, DamageInstance instance)
	{
		bool flag = target == null;
		if (!flag)
		{
			// Only critical or execution hits from direct attacks with no damageObject trigger
			// needles.
			bool flag2 = instance.IsCriticalOrExecutionAttack && instance.fromType == EDamageFromType.DirectAttack && instance.damageObject == null;
			if (flag2)
			{
				UnitAvatar unitAvatar = base.parent.Networkowner.unitAvatar;
				Vector3 position = target.transform.position;
				// Extra bullets equal (criticalDamageRate - 50) / 20, truncated. A rate of 100
				// gives 2.5, so 2 extra and 5 total with the default count of 3. A rate of 20
				// gives -1.5, truncated to -1 and clamped to 0.
				int num = (int)((float)(instance.criticalDamageRate - 50) / 20f);
				bool flag3 = num < 0;
				if (flag3)
				{
					num = 0;
				}
				Debug.Log($"bonus : {num}");
				for (int i = 0; i < needleBulletCount + num; i++)
				{
					// The normalized 2D direction becomes a Vector3 with z = 0.
					Vector3 vector = Random.insideUnitCircle.normalized;
					// Damage is derived as follows: base = PhysicalDamage × 0.2, and the bonus
					// percent is WeaponDamageBonus + BasicAttackDamageBonus, floored at -100. The
					// bonus part is computed before FinalWeaponDamage scales the base, so the
					// bonus is not scaled. For example, physical 100 gives a base of 20; bonus 50
					// gives 10; final 10% makes the base 22; the total is 32.
					float num2 = unitAvatar.GetCustomStat(ECustomStat.PhysicalDamage) * needleBulletDamageRatio;
					float num3 = unitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) + unitAvatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus);
					bool flag4 = num3 < -100f;
					if (flag4)
					{
						num3 = -100f;
					}
					float num4 = num2 * num3 / 100f;
					num2 += num2 * (unitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100f);
					// Each bullet spawns at the victim's position with the computed damage and the
					// owner avatar as source. The last positions passed are this addon's position
					// and a point 5 units away along the random direction.
					Bullet.Pool.Spawn(needleBulletPrefab, position, true, EDamageFromType.None, "Weapon_Spike", num2 + num4, 0, 0f, unitAvatar, unitAvatar.GetHostileFactionLayers(EDamageFromType.None), 0.3f, base.transform.position, base.transform.position + vector * 5f, null, null, 0f, EDamageElementalType.Physical, true);
				}
			}
		}
	}
}
public class WeaponAddonGreatsword_LongCharge : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.longCharge = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.longCharge = false;
		}
	}
}
public class WeaponAddonGreatsword_OutsideBonus : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.outsideBonus = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.outsideBonus = false;
		}
	}
}
/// <summary>
/// Sets quickSweep and adds +30 special-attack damage. The stat change applies even if the parent
/// is not a greatsword.
/// </summary>
public class WeaponAddonGreatsword_Quick : WeaponAddon
{
	public int specialAttackDamage = 30;

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.quickSweep = true;
		}
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, specialAttackDamage);
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.quickSweep = false;
		}
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -specialAttackDamage);
	}
}
/// <summary>
/// Sets rapidWhirlwind and adds +50 special-attack speed, undone with the same amount on disable.
/// </summary>
public class WeaponAddonGreatsword_RapidWhirlwind : WeaponAddon
{
	public int specialAttackSpeed = 50;

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.rapidWhirlwind = true;
		}
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackSpeed, specialAttackSpeed);
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.rapidWhirlwind = false;
		}
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackSpeed, -specialAttackSpeed);
	}
}
/// <summary>
/// Combines a flag with two stat bonuses, +20 special damage and +50 special speed, each reversed
/// on disable.
/// </summary>
public class WeaponAddonGreatsword_SuperQuick : WeaponAddon
{
	public int specialAttackDamage = 20;

	public int specialAttackSpeed = 50;

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.superQuickSweep = true;
		}
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, specialAttackDamage);
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackSpeed, specialAttackSpeed);
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.superQuickSweep = false;
		}
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -specialAttackDamage);
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackSpeed, -specialAttackSpeed);
	}
}
public class WeaponAddonGreatsword_TripleCombo : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.tripleCombo = true;
		}
		// The literal 10 here must match the -10 in disable, or the basic-attack bonus drifts.
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, 10);
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_GreatSword weaponSimple_GreatSword = base.parent as WeaponSimple_GreatSword;
		if (weaponSimple_GreatSword != null)
		{
			weaponSimple_GreatSword.tripleCombo = false;
		}
		base.parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, -10);
	}
}
