/*
 * A single-stack poison that damages its living target on every poisonTickTimer tick, scaled by
 * the attacker's POISONDAMAGE percent and by Amplified. While its status is active it also raises
 * the attacker's own POISONDEBUFFDAMAGEBONUS stat by debuffResistDecrease. The same value is
 * removed when the status is removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterDebuff_Poison : CharacterDebuff
{
	public const int DefaultStackCount = 1;

	public string id = "POISON";

	[Header("Poison")]
	public Timer poisonTickTimer = new Timer(1f);

	public string damageId = "Debuff_Poison";

	public Color color = new Color(0.72f, 0.44f, 0.82f, 1f);

	public float damage = 1f;

	[Header("DebuffResist")]
	public int debuffResistDecrease = 10;

	public override string ID
	{
		get
		{
			return id;
		}
	}

	public override int MaxStackCount
	{
		get
		{
			return 1;
		}
	}

	protected override void OnUpdate_Server()
	{
		base.OnUpdate_Server();
		if (poisonTickTimer.Update(Time.deltaTime) && (bool)NetworkTarget && !NetworkTarget.IsDead)
		{
			float num = damage;
			if ((bool)NetworkAttacker)
			{
				// POISONDAMAGE is a percent bonus on the base damage, so a damage of 1 with a stat
				// of 50 gives 1.5 before Amplified and stacks are applied.
				num += damage * (float)NetworkAttacker.GetCustomStatUnsafe("POISONDAMAGE") / 100f;
			}
			DamageInstance damageInstance = DamageInstance.GetDamage(NetworkAttacker, damageId, NetworkTarget.transform.position, uint.MaxValue, base.Amplified * num * CurrentStack, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero);
			damageInstance.SetCustomColor(true, color);
			NetworkTarget.ApplyDamage(damageInstance);
		}
	}

	protected override void ApplyStatusInner()
	{
		base.ApplyStatusInner();
		if ((bool)NetworkAttacker)
		{
			// The bonus goes onto the attacker rather than the target. debuffResistDecrease must
			// not change while the status is active, or the add and the removal will not match.
			NetworkAttacker.AddCustomStatUnsafe("POISONDEBUFFDAMAGEBONUS", debuffResistDecrease);
		}
	}

	protected override void RemoveStatusInner()
	{
		base.RemoveStatusInner();
		if ((bool)NetworkAttacker)
		{
			NetworkAttacker.AddCustomStatUnsafe("POISONDEBUFFDAMAGEBONUS", -debuffResistDecrease);
		}
	}

	public override List<(string key, string value)> ConvertValue()
	{
		List<(string, string)> list = base.ConvertValue();
		list.Add(("TIME", poisonTickTimer.time.ToString("0.##")));
		list.Add(("DURATION", defaultDuration.ToString("0.##")));
		list.Add(("DAMAGE", damage.ToString("0.##")));
		// The stack shown is a literal 1, which matches MaxStackCount.
		list.Add(("STACK", 1.ToString()));
		list.Add(("RESIST", debuffResistDecrease.ToString()));
		return list;
	}
}
