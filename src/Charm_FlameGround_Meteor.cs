/*
 * Drops fire meteors on enemies on a repeating cycle. A cooldown runs first, then a search delay,
 * and then a level-based number of projectiles fall 0.2 s apart. Each projectile targets a random
 * hostile creature near the aim point, or a random spot around the avatar if none is found. Hits
 * apply a burn debuff. Starting any attack animation can queue a cooldown bonus from a custom
 * stat, which is applied the next time the cooldown is ticking. Nothing ticks while the avatar is
 * dead or out of battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using static Loc;
using UnityEngine;

public class Charm_FlameGround_Meteor : Charm_Basic
{
	public string damageId = "Charm_Meteor";
	public GameObject bulletPrefab;
	public int[] damagesByLevel = new int[]
	{
		20,
		40,
		60
	};
	public int[] countByLevel = new int[]
	{
		1,
		1,
		1,
		1,
		2
	};
	/// <summary>
	/// Wait between volleys. Its time is also shown as the TIME keyword.
	/// </summary>
	public Timer cooldownTimer = new Timer(7f);
	/// <summary>
	/// Extra delay after the cooldown ends before a volley fires. It ticks only while isAvailable
	/// is true.
	/// </summary>
	public Timer searchTimer = new Timer(0.75f);
	public bool isAvailable;
	public CharacterDebuff_Burn debuffPrefab;
	/// <summary>
	/// Pending bonus in tenths of a second, e.g. 5 is passed to AddTimer as 0.5. Each attack event
	/// overwrites it rather than summing.
	/// </summary>
	private int addCooldown;
	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		if (this.WeaponController)
		{
			this.WeaponController.OnBeginAttackAnimation += OnBeginAttackAnimation;
			this.WeaponController.OnBeginDashAttackAnimation += OnBeginDashAttackAnimation;
			this.WeaponController.OnBeginSpecialAttackAnimation += OnBeginSpecialAttackAnimation;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if (this.WeaponController)
		{
			this.WeaponController.OnBeginAttackAnimation -= OnBeginAttackAnimation;
			this.WeaponController.OnBeginDashAttackAnimation -= OnBeginDashAttackAnimation;
			this.WeaponController.OnBeginSpecialAttackAnimation -= OnBeginSpecialAttackAnimation;
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (NetworkAvatar.IsDead || !NetworkAvatar.IsInBattle)
		{
			return;
		}
		if (!isAvailable)
		{
			// The bonus is consumed only during the cooldown phase. A value set while available
			// waits for the next cooldown.
			if (addCooldown > 0)
			{
				Debug.Log("Add Cooldown: " + addCooldown);
				cooldownTimer.AddTimer((float)addCooldown / 10f);
				addCooldown = 0;
			}
			if (cooldownTimer.Update(Time.deltaTime))
			{
				isAvailable = true;
			}
		}
		else if (searchTimer.Update(Time.deltaTime))
		{
			// Availability clears before firing, so the next cycle starts with the cooldown.
			isAvailable = false;
			Meteor(countByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
		}
	}

	public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string item;
		if (!showAllLevel)
		{
			item = damagesByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			item = damagesByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp) + "→" + damagesByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
		}
		string item2;
		if (!showAllLevel)
		{
			item2 = countByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			item2 = countByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp) + "→" + countByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
		}
		return new KeywordValue[]
		{
			new KeywordValue("TIME", cooldownTimer.time.ToString("0.#")),
			new KeywordValue("DAMAGE", item, GetPositiveColor(virtualLevelOffset)),
			new KeywordValue("COUNT", item2, GetPositiveColor(virtualLevelOffset))
		};
	}

	private List<UnitAvatar> SearchTarget(Vector3 aimPosition)
	{
		List<UnitAvatar> list = new List<UnitAvatar>();
		foreach (UnitAvatar allCreature in CombatManager.Instance.AllCreatures)
		{
			// A candidate must be alive, not the avatar itself, targetable, no higher than 5 on
			// the Y axis, active, of a hostile faction, and within 8 units of the aim point.
			if ((bool)allCreature && !allCreature.IsDead && !(allCreature == NetworkAvatar) && !allCreature.canBeTarget.IsFalse() && !(allCreature.TopdownActor.YPos > 5f) && allCreature.gameObject.activeSelf && CombatManager.ContainsAttackableFaction(allCreature.GetHostileFactionLayers(), NetworkAvatar.faction) && !(Vector3.Distance(allCreature.transform.position, aimPosition) > 8f))
			{
				list.Add(allCreature);
			}
		}
		return list;
	}

	private void Meteor(int fireCount)
	{
		StartCoroutine(MeteorCoroutine(fireCount));
	}

	private IEnumerator MeteorCoroutine(int fireCount)
	{
		for (int i = 0; i < fireCount; i++)
		{
			// Targets are searched again for each meteor, using the aim position at that moment.
			List<UnitAvatar> list = SearchTarget(this.WeaponController.aimedPositionClientside);
			Vector2 vector;
			if (list.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, list.Count);
				vector = list[index].transform.position;
				list.RemoveAt(index);
			}
			else
			{
				// With no target, the meteor lands at a random point up to 4 units from the
				// avatar.
				vector = NetworkAvatar.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 4f;
			}
			// A random horizontal offset of 2 or -2 is added to the landing point for the spawn
			// call below.
			float num = (float)((UnityEngine.Random.Range(0, 2) == 0) ? 2 : (-2));
			// Damage is the FireDamage stat scaled by the level percentage, e.g. FireDamage 50 at
			// level index 1 gives 50 * 40 / 100 = 20.
			float value = NetworkAvatar.GetCustomStat(ECustomStat.FireDamage) * ((float)damagesByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f);
			Bullet.Pool.Spawn(bulletPrefab, vector, isClient: true, EDamageFromType.None, damageId, value, 25, 3f, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(), 4.5f, vector + new Vector2(num, 0f), vector, null, HandleAttack, 0f, EDamageElementalType.Fire, sendReportToServer: true);
			yield return new WaitForSeconds(0.2f);
		}
	}

	private void HandleAttack(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase _)
	{
		// Only unit hits get the burn debuff, and hits marked ignoreDebuff skip it.
		if (behaviour is UnitAvatar unitAvatar && !instance.ignoreDebuff)
		{
			unitAvatar.ApplyDebuff(debuffPrefab, NetworkAvatar);
		}
	}

	private void OnBeginSpecialAttackAnimation(int obj)
	{
		if ((bool)NetworkAvatar && !NetworkAvatar.IsDead)
		{
			// The three animation handlers share this logic. A zero or negative stat leaves any
			// pending bonus untouched.
			int customStatUnsafe = NetworkAvatar.GetCustomStatUnsafe("REDSNAKEEYEATKCOOLDOWNBONUS");
			if (customStatUnsafe > 0)
			{
				addCooldown = customStatUnsafe;
			}
		}
	}

	private void OnBeginDashAttackAnimation()
	{
		if ((bool)NetworkAvatar && !NetworkAvatar.IsDead)
		{
			int customStatUnsafe = NetworkAvatar.GetCustomStatUnsafe("REDSNAKEEYEATKCOOLDOWNBONUS");
			if (customStatUnsafe > 0)
			{
				addCooldown = customStatUnsafe;
			}
		}
	}

	private void OnBeginAttackAnimation(int obj)
	{
		if ((bool)NetworkAvatar && !NetworkAvatar.IsDead)
		{
			int customStatUnsafe = NetworkAvatar.GetCustomStatUnsafe("REDSNAKEEYEATKCOOLDOWNBONUS");
			if (customStatUnsafe > 0)
			{
				addCooldown = customStatUnsafe;
			}
		}
	}
}
