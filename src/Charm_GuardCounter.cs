/*
 * Guard counter charm: each successful guard, by the avatar or by any of its sub-shields, queues a
 * counter-attack whose damage is physical damage times the level's ratio. OnUpdate ticks each
 * queued entry's own short delay and, once it runs out, fires it through guardCounterFireData and
 * drops it from the list. Sub-shield handlers are attached to shields present at enable time and
 * to shields added later, and are removed again on shield removal or disable.
 */
using System.Collections.Generic;
using UnityEngine;

public class Charm_GuardCounter : Charm_Basic
{
	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string str;
		if (!showAllLevel)
		{
			// Ratios are stored as fractions and shown as percents: 1.5 displays as 150.
			str = (this.damageRatioByLevel.SafeRandomAccess(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp) * 100f).ToString();
		}
		else
		{
			str = (this.damageRatioByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp) * 100f).ToString() + "→" + (this.damageRatioByLevel.SafeRandomAccess(this.maxLevel, ArrayExtensions.ERandomAccessType.Clamp) * 100f).ToString();
		}
		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("DAMAGERATIO", str, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		bool hasPending = this.guardCounterDataList.Count > 0;
		if (hasPending)
		{
			// The index is stepped back after each removal so the next entry, shifted into this
			// slot, is not skipped.
			for (int i = 0; i < this.guardCounterDataList.Count; i++)
			{
				bool delayElapsed = this.guardCounterDataList[i].delay.Update(Time.deltaTime);
				if (delayElapsed)
				{
					Charm_GuardCounter.GuardCounterData guardCounterData = this.guardCounterDataList[i];
					bool hasFireData = this.guardCounterFireData != null;
					// Without fire data the entry is still removed, so the queue empties either
					// way.
					if (hasFireData)
					{
						this.guardCounterFireData.CreateAttack(EDamageFromType.None, guardCounterData.damage, this.damageId, true, this.NetworkAvatar, guardCounterData.startPosition, guardCounterData.aimedPosition, guardCounterData.height, null, null, 1f, null, false, 0f, 1f, 0);
					}
					this.guardCounterDataList.Remove(this.guardCounterDataList[i--]);
				}
			}
		}
	}

	protected override void OnWeaponActivated(WeaponSimple weapon)
	{
		base.OnWeaponActivated(weapon);
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		this.NetworkAvatar.OnGuardSucceeded += this.OnGuardSucceeded;
		this.NetworkAvatar.OnAddSubShield += this.OnAddSubShield;
		this.NetworkAvatar.OnRemoveSubShield += this.OnRemoveSubShield;
		foreach (UnitSubShield unitSubShield in this.NetworkAvatar.subShieldList)
		{
			unitSubShield.OnGuardSucceeded += this.OnGuardSucceeded_SubShield;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		this.NetworkAvatar.OnGuardSucceeded -= this.OnGuardSucceeded;
		this.NetworkAvatar.OnAddSubShield -= this.OnAddSubShield;
		this.NetworkAvatar.OnRemoveSubShield -= this.OnRemoveSubShield;
		foreach (UnitSubShield unitSubShield in this.NetworkAvatar.subShieldList)
		{
			unitSubShield.OnGuardSucceeded -= this.OnGuardSucceeded_SubShield;
		}
	}

	private void OnGuardSucceeded(DamageInstance damage, bool perfectGuard)
	{
		int idx = this.CurrentLevelToIdx();
		Vector2 avatarPosition = this.NetworkAvatar.transform.position;
		// Fires toward where the avatar is looking: with look direction (3, 4), normalized (0.6,
		// 0.8), the shot starts 0.25 ahead at +(0.15, 0.2) and aims 3 units further, at +(1.8,
		// 2.4).
		Vector2 lookDirection = this.NetworkAvatar.CurrentLookingPosition - avatarPosition;
		Vector2 origin = new Vector2(avatarPosition.x, avatarPosition.y);
		float centerYPos = this.NetworkAvatar.TopdownActor.CenterYPos;
		Charm_GuardCounter.GuardCounterData guardCounterData = new Charm_GuardCounter.GuardCounterData();
		// Indexes the ratio table directly, so the table needs an entry for every reachable level
		// index.
		guardCounterData.damage = this.NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage) * this.damageRatioByLevel[idx];
		guardCounterData.height = centerYPos;
		Vector2 startPosition = origin + lookDirection.normalized * 0.25f;
		guardCounterData.startPosition = startPosition;
		guardCounterData.aimedPosition = startPosition + lookDirection.normalized * 3f;
		this.guardCounterDataList.Add(guardCounterData);
	}

	private void OnGuardSucceeded_SubShield(DamageInstance damage, UnitSubShield shield)
	{
		int idx = this.CurrentLevelToIdx();
		Vector3 shieldPosition = shield.transform.position;
		Vector2 origin = new Vector2(shieldPosition.x, shieldPosition.y);
		float centerYPos = this.NetworkAvatar.TopdownActor.CenterYPos;
		Charm_GuardCounter.GuardCounterData guardCounterData = new Charm_GuardCounter.GuardCounterData();
		guardCounterData.damage = this.NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage) * this.damageRatioByLevel[idx];
		guardCounterData.height = centerYPos;
		// Sub-shield counters start at the shield and follow its DefenseDirection rather than the
		// avatar's look direction, but keep the avatar's body height.
		Vector2 startPosition = origin + shield.DefenseDirection * 0.25f;
		guardCounterData.startPosition = startPosition;
		guardCounterData.aimedPosition = startPosition + shield.DefenseDirection * 3f;
		this.guardCounterDataList.Add(guardCounterData);
	}

	private void OnAddSubShield(UnitSubShield shield)
	{
		shield.OnGuardSucceeded += this.OnGuardSucceeded_SubShield;
	}

	private void OnRemoveSubShield(UnitSubShield shield)
	{
		shield.OnGuardSucceeded -= this.OnGuardSucceeded_SubShield;
	}

	[Header("Guard Counter")]
	public string damageId = "Charm_GuardCounter";

	public float[] damageRatioByLevel = new float[0];

	public NewWeaponFireData guardCounterFireData;

	private List<Charm_GuardCounter.GuardCounterData> guardCounterDataList = new List<Charm_GuardCounter.GuardCounterData>();

	private class GuardCounterData
	{
		/// <summary>
		/// Each entry carries its own 0.025 s timer, so several guards in a row fire in the order
		/// they were queued.
		/// </summary>
		public Timer delay = new Timer(0.025f);

		public float damage;

		public float height;

		public Vector2 startPosition;

		public Vector2 aimedPosition;
	}
}
