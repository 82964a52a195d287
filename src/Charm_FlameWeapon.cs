/*
 * Puts a flame particle effect on the active weapon's blade. Each special-attack swing creates a
 * patch of flame ground at the avatar, with a radius set by level. When a weapon is activated, the
 * effect moves from the old weapon to the new one. Disabling the charm unsubscribes from swings
 * and removes the effect.
 */
using System;
using Cysharp.Threading.Tasks;
using static Loc;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class Charm_FlameWeapon : Charm_StatusInstance
{
	/// <summary>
	/// Flame ground radius per level index, also shown as the CELL keyword.
	/// </summary>
	public float[] radiusByLevel = new float[]
	{
		0.2f,
		0.4f,
		0.5f,
		0.7f
	};
	public GameObject weaponFxPrefab;
	private ParticleSystem weaponFxObject;
	/// <summary>
	/// Weapon currently carrying the effect. It guards against adding a second effect and marks
	/// what Remove must destroy.
	/// </summary>
	private WeaponSimple applied;
	public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string item;
		if (!showAllLevel)
		{
			item = radiusByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			item = radiusByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + radiusByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
		}
		return new KeywordValue[]
		{
			new KeywordValue("CELL", item)
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		if ((bool)this.WeaponController)
		{
			this.WeaponController.OnSpecialAttackSwing += CreateFlame;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if ((bool)this.WeaponController)
		{
			this.WeaponController.OnSpecialAttackSwing -= CreateFlame;
		}
		Remove();
	}

	protected override void OnWeaponActivated(WeaponSimple weapon)
	{
		base.OnWeaponActivated(weapon);
		// Removal comes first so the applied guard in Apply lets the new weapon get the effect.
		Remove();
		Apply(weapon);
	}

	private void Apply(WeaponSimple weapon)
	{
		if (!weapon)
		{
			return;
		}
		if (!applied)
		{
			applied = weapon;
			NewWeaponBody mainWeaponBody = weapon.mainWeaponBody;
			GameObject gameObject = UnityEngine.Object.Instantiate(weaponFxPrefab, mainWeaponBody.bladeArea.transform);
			weaponFxObject = gameObject.GetComponent<ParticleSystem>();
			weaponFxObject.transform.localPosition = Vector3.zero;
			weaponFxObject.transform.localRotation = Quaternion.identity;
			ParticleSystem.ShapeModule shapeModule = weaponFxObject.shape;
			// The particle emitter shape is matched to the blade area's size and offset, so flames
			// cover the blade.
			shapeModule.scale = mainWeaponBody.bladeArea.size;
			shapeModule.position = mainWeaponBody.bladeArea.offset;
		}
	}

	private void Remove()
	{
		if ((bool)applied)
		{
			applied = null;
			UnityEngine.Object.Destroy(weaponFxObject.gameObject);
			weaponFxObject = null;
		}
	}

	private void CreateFlame(int swing)
	{
		// Swings do nothing if the avatar has no flame ground component.
		if ((bool)NetworkAvatar.NetworkflameGround)
		{
			NetworkAvatar.NetworkflameGround.CreateFlameGround(NetworkAvatar.transform.position, radiusByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
		}
	}
}
