/*
 * A stacking damage-over-time debuff run on the server: each time the tick timer fires, it damages
 * a living target, scaled by stack count, amplification and the attacker's custom stats.
 */
using UnityEngine;

public class CharacterDebuff_Wound : CharacterDebuff
{
	public string id = "WOUND";

	[Header("Wound")]
	public Timer tickTimer = new Timer(1f);

	public string damageId = "Debuff_Wound";

	public Color color = new Color(0.72f, 0.44f, 0.82f, 1f);

	public float damage = 1f;

	public override string ID => id;

	public override int MaxStackCount
	{
		get
		{
			if ((bool)NetworkAttacker)
			{
				// With an attacker, the stack cap is four plus its WOUNDSTACK stat, so a stat of 2
				// allows 6 stacks.
				return 4 + NetworkAttacker.GetCustomStatUnsafe("WOUNDSTACK");
			}
			return base.MaxStackCount;
		}
	}

	protected override void OnUpdate_Server()
	{
		base.OnUpdate_Server();
		if (!tickTimer.Update(Time.deltaTime) || !NetworkTarget || NetworkTarget.IsDead)
		{
			return;
		}
		float num = damage;
		if ((bool)NetworkAttacker)
		{
			// WOUNDDAMAGE acts as a percentage bonus: damage 1 with a stat of 50 gives 1.5 per
			// stack.
			num += damage * NetworkAttacker.GetCustomStatUnsafe("WOUNDDAMAGE") / 100f;
		}
		DamageInstance damageInstance = DamageInstance.GetDamage(NetworkAttacker, damageId, NetworkTarget.transform.position, uint.MaxValue, Amplified * num * (float)CurrentStack, EDamageType.ElementalEffectDamage);
		damageInstance.SetCustomColor(true, color);
		NetworkTarget.ApplyDamage(damageInstance);
	}
}
