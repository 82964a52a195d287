/*
 * Each addon sets one feature flag on its parent weapon when enabled and clears it when disabled,
 * but only if the parent is a WeaponSimple_Dagger. For any other parent the cast yields null and
 * the addon changes nothing. The base enable or disable runs before the flag changes. PassFury
 * also adds its specialAttackDamage to a running bonus total on the dagger and removes it again on
 * disable. The flags are plain bools, not counts, so disabling clears a flag outright.
 */
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_CritFury : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		// The `as` cast returns null rather than throwing when the parent is not a dagger, so this
		// addon is harmless on other weapon types.
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.critFury = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			// The flag is set to false unconditionally, not restored to its value before enable.
			weaponSimple_Dagger.critFury = false;
		}
	}
}
public class WeaponAddonDagger_DoubleFury : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.doubleFury = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.doubleFury = false;
		}
	}
}
/// <summary>
/// Derives from WeaponAddonCommon_StatusUnsafe, so that class's enable and disable logic runs
/// before the easyParry flag changes.
/// </summary>
public class WeaponAddonDagger_EasyParry : WeaponAddonCommon_StatusUnsafe
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.easyParry = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.easyParry = false;
		}
	}
}
public class WeaponAddonDagger_EnhancedDashAttack : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.enhancedDashAttack = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.enhancedDashAttack = false;
		}
	}
}
/// <summary>
/// Like EasyParry, inherits the StatusUnsafe base behaviour and layers the evadeFury flag on top of
/// it.
/// </summary>
public class WeaponAddonDagger_EvadeFury : WeaponAddonCommon_StatusUnsafe
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.evadeFury = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.evadeFury = false;
		}
	}
}
/// <summary>
/// Both overrides only forward to the base class, so this addon sets no dagger field of its own.
/// </summary>
public class WeaponAddonDagger_NewBasicAttack : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
	}
}
public class WeaponAddonDagger_ParryHeal : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.healParry = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.healParry = false;
		}
	}
}
public class WeaponAddonDagger_PassFury : WeaponAddon
{
	/// <summary>
	/// The amount added to passFuryDamageBonus on enable and subtracted on disable. Changing it
	/// while enabled leaves a residue, e.g. add 20 and then subtract 30.
	/// </summary>
	public int specialAttackDamage = 20;

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		bool flag = weaponSimple_Dagger != null;
		if (flag)
		{
			weaponSimple_Dagger.passFury = true;
			// The bonus is accumulated rather than assigned, so other contributors to
			// passFuryDamageBonus are kept. With a starting value of 0, enable gives 20 and
			// disable returns it to 0.
			weaponSimple_Dagger.passFuryDamageBonus = weaponSimple_Dagger.passFuryDamageBonus + specialAttackDamage;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		bool flag = weaponSimple_Dagger != null;
		if (flag)
		{
			// passFury is cleared here even if other contributions to passFuryDamageBonus remain.
			weaponSimple_Dagger.passFury = false;
			weaponSimple_Dagger.passFuryDamageBonus = weaponSimple_Dagger.passFuryDamageBonus - specialAttackDamage;
		}
	}
}
public class WeaponAddonDagger_WideParry : WeaponAddon
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.wideParry = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Dagger weaponSimple_Dagger = base.parent as WeaponSimple_Dagger;
		if (weaponSimple_Dagger != null)
		{
			weaponSimple_Dagger.wideParry = false;
		}
	}
}
