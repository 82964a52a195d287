/*
 * These katana addons mostly set mode fields on a WeaponSimple_Katana and reset them to fixed
 * defaults on disable. GainDarkCloudOnLastAttack attaches a hit callback to final-combo melee
 * collisions and, at most once per frame, adds clouds to an enabled DARKCLOUD combo effect.
 * Nastrond drives a ChargingCharm. Special-attack animation 9999 opens a 0.8 s window, and a basic
 * attack animation inside that window activates the charm. Each charm fire starts a coroutine that
 * spawns networked ice explosions 0.35 s apart at the nearest hostile unit or at a random nearby
 * point, with the visual FX sent to clients by RPC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class WeaponAddonKatana_DefaultSheath : WeaponAddonCommon_StatusUnsafe
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Katana weaponSimple_Katana = base.parent as WeaponSimple_Katana;
		if (weaponSimple_Katana != null)
		{
			// Disable resets to move set 0 and unsheathed, not to whatever the values were before
			// enable.
			weaponSimple_Katana.attackMoveSet = 1;
			weaponSimple_Katana.NetworkisBladeSheathed = true;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Katana weaponSimple_Katana = base.parent as WeaponSimple_Katana;
		if (weaponSimple_Katana != null)
		{
			weaponSimple_Katana.attackMoveSet = 0;
			weaponSimple_Katana.NetworkisBladeSheathed = false;
		}
	}
}
/// <summary>
/// Inherits the additional-elemental-damage base behaviour and also switches the sheath action to
/// Deflecting; disable sets it back to Sheath.
/// </summary>
public class WeaponAddonKatana_Deflecting : WeaponAddonCommon_AdditionalElementalDamage
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Katana weaponSimple_Katana = base.parent as WeaponSimple_Katana;
		if (weaponSimple_Katana != null)
		{
			weaponSimple_Katana.sheathActionType = WeaponSimple_Katana.ESheathActionType.Deflecting;
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Katana weaponSimple_Katana = base.parent as WeaponSimple_Katana;
		if (weaponSimple_Katana != null)
		{
			weaponSimple_Katana.sheathActionType = WeaponSimple_Katana.ESheathActionType.Sheath;
		}
	}
}
public class WeaponAddonKatana_GainDarkCloudOnLastAttack : WeaponAddonCommon_StatusUnsafe
{
	public int gainDarkCloudCount = 3;
	/// <summary>
	/// Set by the first hit and cleared in LateUpdate, so several hits in one frame grant clouds
	/// only once.
	/// </summary>
	private bool isInCooldown;
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		parent.Networkowner.OnSwingCreated += OnSwingCreated;
	}
	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		parent.Networkowner.OnSwingCreated -= OnSwingCreated;
	}
	private void LateUpdate()
	{
		if (isInCooldown)
		{
			isInCooldown = false;
		}
	}
	/// <summary>
	/// Only final-combo swings that are MeleeCollision objects receive the OnAttack callback; other
	/// projectiles are ignored.
	/// </summary>
	private void OnSwingCreated(bool isFinalCombo, ProjectileBase projectile)
	{
		if (isFinalCombo)
		{
			MeleeCollision meleeCollision = projectile as MeleeCollision;
			if (meleeCollision != null)
			{
				meleeCollision.AddAttackEvent(OnAttack);
			}
		}
	}
	private void OnAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		if (isInCooldown)
		{
			return;
		}
		isInCooldown = true;
		if ((bool)parent.Networkowner.unitAvatar.Inventory)
		{
			// Clouds are added only if the inventory holds a DARKCLOUD combo effect that is
			// enabled and is a ComboEffect_DarkCloud. Otherwise the hit still uses up this frame's
			// cooldown.
			ComboEffectBase comboEffectBase = parent.Networkowner.unitAvatar.Inventory.FindComboEffect("DARKCLOUD");
			if (comboEffectBase != null && comboEffectBase.isEnabled)
			{
				ComboEffect_DarkCloud comboEffect_DarkCloud = comboEffectBase as ComboEffect_DarkCloud;
				if (comboEffect_DarkCloud != null)
				{
					comboEffect_DarkCloud.AddCloud(gainDarkCloudCount);
				}
			}
		}
	}
}
public class WeaponAddonKatana_Nastrond : WeaponAddonCommon_StatusUnsafe
{
	[Header("Charging Charm")]
	public ChargingCharm chargingCharm;
	[Header("Damage")]
	public string damageId = "Weapon_Nastrond";
	public float defaultDamage = 10f;
	public float damagePercent = 100f;
	public GameObject attackPrefab;
	[Header("Explosion FX")]
	public GameObject explosionFxPrefab;
	[Header("Buffer")]
	private float bufferTimer;
	/// <summary>
	/// A static buffer shared by all instances. OverlapBoxNonAlloc fills at most 25 entries, and
	/// any further colliders in the box are not seen.
	/// </summary>
	private static Collider2D[] cachedSearchHits = new Collider2D[25];
	private void Update()
	{
		// Counts the activation window down and holds it at zero.
		bufferTimer -= Time.deltaTime;
		if (bufferTimer <= 0f)
		{
			bufferTimer = 0f;
		}
	}
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		chargingCharm.SetAvatar(parent.Networkowner.unitAvatar);
		chargingCharm.EnableEffect();
		chargingCharm.OnFire += OnFire;
		parent.Networkowner.OnBeginSpecialAttackAnimation += OnBeginSpecialAttackAnimation;
		parent.Networkowner.OnBeginAttackAnimation += OnBeginAttackAnimation;
	}
	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		chargingCharm.DisableEffect();
		chargingCharm.OnFire -= OnFire;
		parent.Networkowner.OnBeginSpecialAttackAnimation -= OnBeginSpecialAttackAnimation;
		parent.Networkowner.OnBeginAttackAnimation -= OnBeginAttackAnimation;
	}
	private void OnBeginSpecialAttackAnimation(int obj)
	{
		// Only special-attack animation index 9999 opens the window.
		if (obj == 9999)
		{
			bufferTimer = 0.8f;
		}
	}
	private void OnBeginAttackAnimation(int obj)
	{
		// A basic attack animation that starts within 0.8 s after that special animation activates
		// the charm.
		if (bufferTimer > 0f)
		{
			chargingCharm.ActivateChargingCharm(1f);
		}
	}
	private void OnFire(int count, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
	{
		StartCoroutine(Activate(count, damageMultiplier, mpBonus, mpDamage_MaxMP));
	}
	private IEnumerator Activate(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
	{
		int i = 0;
		while (i < fireCount)
		{
			// The owner is rechecked on each shot because the coroutine spans waits. A missing
			// parent skips that shot, but the loop still waits and continues.
			if ((bool)parent && (bool)parent.Networkowner)
			{
				UnitAvatar unitAvatar = SearchTarget(parent.Networkowner.unitAvatar);
				// With no target found, the explosion lands at a random point within 4 units of
				// the owner.
				Vector2 vector = ((!unitAvatar) ? (parent.Networkowner.transform.position + (Vector3)Random.insideUnitCircle * 4f) : unitAvatar.transform.position);
				// Damage is 10 + IceDamage × damagePercent/100, then raised by the
				// FROSTRELICDAMAGE percent, multiplied by the charm's multipliers, plus flat MP
				// damage. For example, 10 + 50 = 60; with 20%, 72; × 1.5 = 108; × 1 = 108; + 5 =
				// 113.
				float num = defaultDamage + parent.Networkowner.unitAvatar.GetCustomStat(ECustomStat.IceDamage) * (damagePercent / 100f);
				num += num * parent.Networkowner.unitAvatar.GetCustomStatUnsafe("FROSTRELICDAMAGE") / 100f;
				num *= damageMultiplier;
				num *= mpBonus;
				num += mpDamage_MaxMP;
				// Every field is configured before NetworkServer.Spawn, so the explosion is
				// complete when it is spawned.
				GameObject gameObject = Object.Instantiate(attackPrefab, vector, Quaternion.identity);
				WideAreaExplosion component = gameObject.GetComponent<WideAreaExplosion>();
				component.damageId = damageId;
				component.damageElementalType = EDamageElementalType.Ice;
				component.Networkowner = parent.Networkowner.unitAvatar;
				component.attackFaction = parent.Networkowner.unitAvatar.GetHostileFactionLayers(EDamageFromType.None);
				component.damage = num;
				component.Networksize = new Vector2(6f, 4f);
				component.NetworkonTransparentOnMultiplayer = true;
				NetworkServer.Spawn(gameObject);
				RpcCreateExplosionFx(vector);
			}
			yield return new WaitForSeconds(0.35f);
			int num2 = i + 1;
			i = num2;
		}
	}
	[ClientRpc]
	public void RpcCreateExplosionFx(Vector2 position)
	{
		// The FX is pooled, and the transparency call receives 1 when the owner avatar is owned
		// locally, otherwise 0.
		SpriteFx.Pool.Spawn(explosionFxPrefab, position, null).SetTransparentOnMultiplayer(value: true, parent.Networkowner.unitAvatar.isOwned ? 1 : 0);
	}
	/// <summary>
	/// Searches an 18×18 box centred on the avatar and returns the closest living, targetable unit
	/// other than the avatar itself, or null if there is none.
	/// </summary>
	private UnitAvatar SearchTarget(UnitAvatar avatar)
	{
		Vector2 vector = new Vector2(18f, 18f);
		int num = Physics2D.OverlapBoxNonAlloc(avatar.transform.position, vector, 0f, cachedSearchHits, CombatManager.Topdown1FLayerMask);
		UnitAvatar unitAvatar = null;
		for (int i = 0; i < num; i++)
		{
			Hitbox hitbox = cachedSearchHits[i].transform.GetComponent<Hitbox>();
			if (!(hitbox == null))
			{
				CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour(0);
				if ((bool)combatBehaviour)
				{
					UnitAvatar unitAvatar2 = combatBehaviour as UnitAvatar;
					// ContainsAttackableFaction is given the candidate's hostile layers and the
					// searching avatar's faction.
					if ((bool)unitAvatar2 && !unitAvatar2.IsDead && !(unitAvatar2 == avatar) && !unitAvatar2.canBeTarget.IsFalse() && CombatManager.ContainsAttackableFaction(unitAvatar2.GetHostileFactionLayers(EDamageFromType.None), avatar.faction))
					{
						if (!unitAvatar)
						{
							unitAvatar = unitAvatar2;
							continue;
						}
						// The best distance is recomputed for each candidate. A tie keeps the
						// earlier unit.
						float num2 = Vector3.Distance(unitAvatar.transform.position, avatar.transform.position);
						float num3 = Vector3.Distance(unitAvatar2.transform.position, avatar.transform.position);
						if (num3 < num2)
						{
							unitAvatar = unitAvatar2;
						}
					}
				}
			}
		}
		return unitAvatar;
	}
}
/// <summary>
/// Unlike the others here, it derives from WeaponAddonCommon_Status. It toggles useQuickDraw on
/// katana parents only.
/// </summary>
public class WeaponAddonKatana_QuickDraw : WeaponAddonCommon_Status
{
	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		WeaponSimple_Katana weaponSimple_Katana = base.parent as WeaponSimple_Katana;
		if (weaponSimple_Katana != null)
		{
			weaponSimple_Katana.useQuickDraw = true;
		}
	}
	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		WeaponSimple_Katana weaponSimple_Katana = base.parent as WeaponSimple_Katana;
		if (weaponSimple_Katana != null)
		{
			weaponSimple_Katana.useQuickDraw = false;
		}
	}
}
