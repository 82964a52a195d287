/*
 * A stacking slow that turns into a freeze once it reaches its stack cap. Applying the status adds
 * a computed amount to the target's frostbiteMoveSpeedMultiplier and keeps that amount in applied,
 * so that removal can subtract exactly the same amount. While an attacker exists and the
 * FROSTBITEDAMAGE stat is positive, the server deals ice damage every frostDamageTimer tick and
 * sends an effect to clients.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class CharacterDebuff_Frostbite : CharacterDebuff
{
	public GameObject frostDamageFxPrefab;

	public float defaultFrostbiteMoveSpeed = -0.25f;

	public CharacterDebuff_Freeze freezeDebuffPrefab;

	private float applied;

	private Timer frostDamageTimer = new Timer(1f);

	public override string ID
	{
		get
		{
			return "FROSTBITE";
		}
	}

	public override int MaxStackCount
	{
		get
		{
			int num = 5;
			if ((bool)NetworkAttacker)
			{
				// FREEZETHRESHOLD lowers the cap, so a value of 2 makes the freeze trigger at 3
				// stacks.
				num -= NetworkAttacker.GetCustomStatUnsafe("FREEZETHRESHOLD");
			}
			return num;
		}
	}

	protected override void OnUpdate_Server()
	{
		base.OnUpdate_Server();
		if (NetworkAttacker == null)
		{
			return;
		}
		if (frostDamageTimer.Update(Time.deltaTime) && (bool)NetworkTarget && !NetworkTarget.IsDead)
		{
			int customStatUnsafe = NetworkAttacker.GetCustomStatUnsafe("FROSTBITEDAMAGE");
			if (customStatUnsafe <= 0)
			{
				return;
			}
			Vector3 v = (NetworkTarget.TopdownActor ? NetworkTarget.TopdownActor.Position_Center : NetworkTarget.transform.position);
			// FROSTBITEDAMAGE is a percent of IceDamage per stack. An IceDamage of 20 at 50
			// percent with 2 stacks deals 20 per tick.
			float dmg = (float)NetworkAttacker.GetCustomStat(ECustomStat.IceDamage) * ((float)customStatUnsafe / 100f) * CurrentStack;
			DamageInstance damage = DamageInstance.GetDamage(NetworkAttacker, "Debuff_Frostbite", v, uint.MaxValue, dmg, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero);
			damage.elementalType = EDamageElementalType.Ice;
			NetworkTarget.ApplyDamage(damage);
			RpcCreateFrostDamageFx(v);
		}
	}

	protected override void ApplyStatusInner()
	{
		base.ApplyStatusInner();
		float num = (base.CurrentStack - 1) * 0.1f;
		if (num < 0f)
		{
			num = 0f;
		}
		// Each stack after the first adds a further -0.1. With 3 stacks and Amplified 1, this
		// gives -0.25 - 0.2 = -0.45.
		applied = defaultFrostbiteMoveSpeed - num + -0.01f * (base.Amplified - 1f);
		NetworkTarget.frostbiteMoveSpeedMultiplier = NetworkTarget.frostbiteMoveSpeedMultiplier + applied;
	}

	protected override void RemoveStatusInner()
	{
		base.RemoveStatusInner();
		// The same stored amount is subtracted that was added, which keeps the shared multiplier
		// balanced with any other contributors.
		NetworkTarget.frostbiteMoveSpeedMultiplier = NetworkTarget.frostbiteMoveSpeedMultiplier - applied;
		applied = 0f;
	}

	[ClientRpc]
	public void RpcCreateFrostDamageFx(Vector3 position)
	{
		if ((bool)frostDamageFxPrefab)
		{
			SpriteFx.Pool.Spawn(frostDamageFxPrefab, position);
		}
	}

	public override void AddStack()
	{
		base.AddStack();
		Debug.Log($"Frostbite AddStack : {CurrentStack}");
		// At the cap, the freeze debuff is applied by the same attacker and this debuff asks to
		// end.
		if (CurrentStack >= MaxStackCount && (bool)NetworkTarget && (bool)NetworkAttacker)
		{
			Debug.Log("Frostbite -> Freeze");
			NetworkTarget.ApplyDebuff(freezeDebuffPrefab, NetworkAttacker);
			RequestEnd();
		}
	}

	public override List<(string key, string value)> ConvertValue()
	{
		List<(string, string)> list = base.ConvertValue();
		list.Add(("MOVE_SPEED", (Mathf.Abs(defaultFrostbiteMoveSpeed) * 100f).ToString("0.##")));
		return list;
	}
}
