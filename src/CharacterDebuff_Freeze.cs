/*
 * A freeze debuff that, when its status is applied on the server, deals ice damage once and tries
 * to stun the target for the buff's duration. It may also pass the attacker's FREEZECLOUD stat to
 * an enabled DARKCLOUD combo effect. Clients create a small, medium or large freeze effect sized
 * to the target. They discard that effect at once if the synced stunApplied flag shows the stun
 * did not take. The effect object is also destroyed along with this component.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class CharacterDebuff_Freeze : CharacterDebuff
{
	public FreezeFx freezeFxSPrefab;

	public FreezeFx freezeFxMPrefab;

	public FreezeFx freezeFxLPrefab;

	public float damageMultiplier = 2f;

	private FreezeFx freezeFx;

	[SyncVar]
	private bool stunApplied;

	public override string ID
	{
		get
		{
			return "FREEZE";
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if ((bool)freezeFx)
		{
			freezeFx.Destroy();
		}
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		Debug.Log("Freeze : OnStartClient");
		if ((bool)NetworkTarget && (bool)NetworkTarget.TopdownActor)
		{
			float num = NetworkTarget.TopdownActor.size.x * NetworkTarget.TopdownActor.size.y;
			int num2 = 1;
			// The area of the actor picks the effect size. For example, 1.2 × 1.5 = 1.8 is at
			// least 1.5 but under 2.25, so the medium prefab is used.
			if (num >= 2.25f)
			{
				num2 = 3;
			}
			else if (num >= 1.5f)
			{
				num2 = 2;
			}
			switch (num2)
			{
			case 2:
				freezeFx = Object.Instantiate(freezeFxMPrefab, base.transform.position, Quaternion.identity);
				break;
			case 3:
				freezeFx = Object.Instantiate(freezeFxLPrefab, base.transform.position, Quaternion.identity);
				break;
			default:
				freezeFx = Object.Instantiate(freezeFxSPrefab, base.transform.position, Quaternion.identity);
				break;
			}
			freezeFx.SetDefaultOffset(NetworkTarget.TopdownActor);
			if (!stunApplied)
			{
				freezeFx.Destroy();
			}
		}
		Debug.Log("Freeze : OnStartClient End : ");
	}

	protected override void OnUpdate_Server()
	{
		base.OnUpdate_Server();
	}

	protected override void ApplyStatusInner()
	{
		base.ApplyStatusInner();
		Debug.Log("Freeze : Apply Status");
		if ((bool)NetworkAttacker)
		{
			float num = (float)NetworkAttacker.GetCustomStat(ECustomStat.IceDamage) * damageMultiplier * CurrentStack;
			int num2 = NetworkAttacker.GetCustomStatUnsafe("FREEZEDAMAGE");
			// FREEZEDAMAGE is a percent bonus. An IceDamage of 10 with multiplier 2 and one stack
			// gives 20, and a FREEZEDAMAGE of 50 raises that to 30.
			num += num * (float)num2 / 100f;
			DamageInstance damage = DamageInstance.GetDamage(NetworkAttacker, "Debuff_Freeze", NetworkTarget.transform.position, uint.MaxValue, num, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero);
			damage.elementalType = EDamageElementalType.Ice;
			NetworkTarget.ApplyDamage(damage);
			// The flag is only set when StartStun reports success.
			if (NetworkTarget.StartStun(base.BuffDuration))
			{
				stunApplied = true;
			}
			int customStatUnsafe = NetworkAttacker.GetCustomStatUnsafe("FREEZECLOUD");
			if ((bool)NetworkAttacker.Inventory)
			{
				ComboEffectBase comboEffectBase = NetworkAttacker.Inventory.FindComboEffect("DARKCLOUD");
				if (comboEffectBase != null && comboEffectBase.isEnabled)
				{
					(comboEffectBase as ComboEffect_DarkCloud)?.FreezeCloudHeal(customStatUnsafe);
				}
			}
		}
	}

	protected override void RemoveStatusInner()
	{
		base.RemoveStatusInner();
	}

	public override List<(string key, string value)> ConvertValue()
	{
		List<(string, string)> list = base.ConvertValue();
		// A multiplier of 2 is shown as 200.
		list.Add(("DAMAGE", (damageMultiplier * 100f).ToString("0.##")));
		return list;
	}
}
