/*
 * A debuff that hits its target with one burst of elemental damage when it is destroyed. The
 * server grows addDamageTimer every update while the debuff lives. DestroyInner turns that elapsed
 * time into the damage, applies it, and tells clients to play the hit effect and sound.
 */
using Mirror;
using UnityEngine;

public class CharacterDebuff_ChimDamage : CharacterDebuff
{
	public const float DefaultChimDamage = 20f;

	public string damageId = "Debuff_Chim";

	public GameObject damageFxPrefab;

	public FMODUnity.EventReference chimDamageEvent;

	public Timer addDamageTimer = new Timer(0.999f);

	public string bonusDamageId = "CHIMDAMAGEBONUS";

	public override string ID
	{
		get
		{
			return "CHIM_DAMAGE";
		}
	}

	protected override void OnUpdate_Server()
	{
		base.OnUpdate_Server();
		addDamageTimer.AddTimerNoLimit(Time.deltaTime);
	}

	protected override void DestroyInner()
	{
		// The base of 20 is scaled by the fraction of addDamageTimer.time that has elapsed. For
		// example, 0.5 elapsed out of 0.999 gives about 10.01, and the attacker's bonus stat is
		// then added on top.
		float num = 20f * (addDamageTimer.GetTimer() / addDamageTimer.time);
		if ((bool)NetworkAttacker && !string.IsNullOrEmpty(bonusDamageId))
		{
			num += (float)NetworkAttacker.GetCustomStatUnsafe(bonusDamageId);
		}
		if ((bool)NetworkTarget)
		{
			DamageInstance damage = DamageInstance.GetDamage(NetworkAttacker, damageId, NetworkTarget.transform.position, uint.MaxValue, num, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero);
			damage.SetElementalTypeToNormal(true, new Color32(174, 252, 210, byte.MaxValue));
			NetworkTarget.ApplyDamage(damage);
			if ((bool)loopFxObject)
			{
				// The client effect only plays when a loop effect object exists, because its
				// position is the only source of where to show it.
				RpcChimFx(loopFxObject.transform.position);
			}
		}
		base.DestroyInner();
	}

	[ClientRpc]
	private void RpcChimFx(Vector2 pos)
	{
		SpriteFx.Pool.Spawn(damageFxPrefab, pos, null);
		if (!chimDamageEvent.IsNull)
		{
			FMODUnity.RuntimeManager.PlayOneShot(chimDamageEvent, pos);
		}
	}
}
