using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Burning: every tick the target takes fire damage of the attacker's FireDamage stat times
/// statDamagePercent, for each stack. Stacks build up to maxStackCount.
/// </summary>
public class CharacterDebuff_Burn : CharacterDebuff
{
	public string id = "BURN";

	[Header("Burn")]
	public Timer burnTickTimer = new Timer(0.5f);

	public string damageId = "Debuff_Burn";

	public int statDamagePercent = 20;

	public int maxStackCount = 5;

	public override string ID => id;

	public override int MaxStackCount => maxStackCount;

	protected override void OnUpdate_Server()
	{
		base.OnUpdate_Server();
		if (burnTickTimer.Update(Time.deltaTime) && NetworkTarget && !NetworkTarget.IsDead)
		{
			// Without an attacker each stack burns for 1.
			float damagePerStack = 1f;
			if (NetworkAttacker)
			{
				damagePerStack = Mathf.Max(1f, NetworkAttacker.GetCustomStat(ECustomStat.FireDamage) * statDamagePercent * 0.01f);
			}
			DamageInstance damageInstance = DamageInstance.GetDamage(NetworkAttacker, damageId, NetworkTarget.transform.position, uint.MaxValue, base.Amplified * damagePerStack * CurrentStack, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero, 0, 0f);
			damageInstance.elementalType = EDamageElementalType.Fire;
			NetworkTarget.ApplyDamage(damageInstance);
		}
	}

	public override List<(string key, string value)> ConvertValue()
	{
		List<(string, string)> list = base.ConvertValue();
		list.Add(("TIME", burnTickTimer.time.ToString("0.##")));
		list.Add(("DURATION", defaultDuration.ToString("0.##")));
		list.Add(("DAMAGE", statDamagePercent.ToString()));
		list.Add(("STACK", maxStackCount.ToString()));
		return list;
	}
}
