/*
 * Dagger weapon whose dash attack becomes a fury sub-action, chosen by a level that rises with the
 * avatar's move-speed bonus. While active, it keeps a world-space sub bar that follows the avatar.
 * Once an Immersion buff is passed in through SetBuff, each fury dash counts toward furyCount and
 * the buff is destroyed at that count. ResetFuryCounter starts the count again.
 */
using System.Collections.Generic;
using UnityEngine;

public class Weapon_Dagger : WeaponBasic
{
	[Header("Dagger")]
	public List<WeaponSkillSubAction> furySubActionPrefabs = new List<WeaponSkillSubAction>();

	public CharacterBuff_Immersion buffPrefab;

	private CharacterBuff_Immersion curBuff;

	public int furyCount = 1;

	/// <summary>
	/// Counts the fury dashes done under the current buff. The bar shows furyCount minus this
	/// value.
	/// </summary>
	private int furyCounter;

	public UI_SubBar_Dagger daggerBarPrefab;

	private UI_SubBar_Dagger daggerBar;

	[SerializeField]
	private int furyDefaultLevel;

	protected virtual void Update()
	{
		if (daggerBar != null)
		{
			daggerBar.transform.position = Avatar.transform.position;
			UpdateSubBar();
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		if (daggerBar == null)
		{
			daggerBar = Object.Instantiate(daggerBarPrefab, Avatar.transform.position, Quaternion.identity, UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.World).transform);
			UpdateSubBar();
		}
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		if (daggerBar != null)
		{
			Object.Destroy(daggerBar.gameObject);
			daggerBar = null;
		}
	}

	protected override void OnDashAttack()
	{
		// The level is furyDefaultLevel plus one for each full 0.2 of move-speed multiplier above
		// 1. Example: a multiplier of 1.45 adds (int)(0.45 / 0.2) = 2, so a default of 0 gives
		// level 2 and prefab index 1.
		int num = furyDefaultLevel;
		float num2 = Mathf.Clamp(Avatar.moveSpeedMultiplier, 1f, 999f) - 1f;
		if (num2 > Mathf.Epsilon)
		{
			int num3 = (int)(num2 / 0.2f);
			num += num3;
		}
		// Level 0 or an empty prefab list falls back to the normal dash attack. Levels above the
		// list size use the last prefab.
		if (num == 0 || furySubActionPrefabs.Count == 0)
		{
			base.OnDashAttack();
			return;
		}
		if (num > furySubActionPrefabs.Count)
		{
			num = furySubActionPrefabs.Count;
		}
		WeaponSkillSubAction weaponSkillSubAction = Object.Instantiate(furySubActionPrefabs[num - 1], base.transform);
		if ((bool)weaponSkillSubAction)
		{
			Owner.DoWeaponSubAction(weaponSkillSubAction);
			if (curBuff != null)
			{
				furyCounter++;
				// The equality test destroys the buff exactly on the furyCount-th dash. Later
				// dashes only raise the counter until it is reset.
				if (furyCounter == furyCount)
				{
					curBuff.Destroy();
				}
			}
		}
	}

	public void ResetFuryCounter()
	{
		furyCounter = 0;
	}

	public void SetBuff(CharacterBuff_Immersion buff)
	{
		curBuff = buff;
	}

	private void UpdateSubBar()
	{
		// Uses the same level formula as OnDashAttack so the bar matches the sub-action a dash
		// would pick. Change both together.
		int num = furyDefaultLevel;
		float num2 = Mathf.Clamp(Avatar.moveSpeedMultiplier, 1f, 999f) - 1f;
		if (num2 > Mathf.Epsilon)
		{
			int num3 = (int)(num2 / 0.2f);
			num += num3;
		}
		daggerBar.UpdateValue(num, (curBuff == null) ? 0 : (furyCount - furyCounter), (curBuff == null) ? 1f : curBuff.BuffTimerRatio);
	}
}
