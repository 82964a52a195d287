/*
 * Active skill that recalls every flame sword of the FLAMESWORD combo, then goes on a level-based
 * cooldown. Casting clears the chance flag and fixes the cooldown length for that use. The client
 * update ticks the timer until the chance returns, and the ratio method reports the progress for
 * display.
 */
using System;
using Cysharp.Threading.Tasks;
using static Loc;
using UnityEngine;

public class Charm_FlameSwordFall : Charm_Active
{
	[Header("Flag")]
	public float[] cooldownTimeByLevel = new float[]
	{
		15f,
		13f,
		11f,
		9f,
		7f
	};
	private float currentCooldownTime;
	private float currentCooldownTimer;
	/// <summary>
	/// True when the skill can be cast. It is cleared on a successful cast and restored once the
	/// timer reaches currentCooldownTime.
	/// </summary>
	private bool chance = true;
	protected override void Update_Client()
	{
		base.Update_Client();
		if (!chance)
		{
			currentCooldownTimer += Time.deltaTime;
			if (currentCooldownTimer >= currentCooldownTime)
			{
				chance = true;
				currentCooldownTimer = 0f;
			}
		}
	}

	public override float GetCooldownTime(out bool changeByLevel, int level, int virtualLevelOffset)
	{
		changeByLevel = true;
		return cooldownTimeByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp);
	}

	public override float GetCooldownRatio()
	{
		if (!chance)
		{
			// Counts down from 1 to 0, e.g. 3.25 s into a 13 s cooldown gives 0.75.
			return 1f - currentCooldownTimer / currentCooldownTime;
		}
		return 0f;
	}

	public override void FireCasting(Vector3 aimedPosition, UnitAvatar aimedTarget)
	{
		if (!chance)
		{
			return;
		}
		try
		{
			// A dead or missing avatar returns before the chance is spent.
			if (!NetworkAvatar || NetworkAvatar.IsDead)
			{
				return;
			}
			// A disabled effect shows the common failure message and also keeps the chance.
			if (!IsEffectEnabled)
			{
				UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc._(string.Format("SystemMessage_UseSkill{0}", ECanUseSkillResult.Failed_Common)), 2.5f);
				return;
			}
			// The cooldown starts even if no flame sword combo is found below.
			chance = false;
			// The length is fixed at cast time, so a level change mid-cooldown does not alter it.
			currentCooldownTime = cooldownTimeByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
			currentCooldownTimer = 0f;
			if ((bool)NetworkAvatar && (bool)NetworkAvatar.Inventory)
			{
				ComboEffectBase comboEffectBase = NetworkAvatar.Inventory.FindComboEffect("FLAMESWORD");
				if (comboEffectBase != null && comboEffectBase.isEnabled && comboEffectBase is ComboEffect_FlameSword comboEffect_FlameSword)
				{
					comboEffect_FlameSword.ReturnAllSwordClientside();
				}
			}
		}
		catch (Exception exception)
		{
			Debug.LogError(exception);
		}
	}
}
