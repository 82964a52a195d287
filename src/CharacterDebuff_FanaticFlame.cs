/*
 * Burns the target with a fixed 1 damage, which has no attacker, each time flameActiveTimer fires.
 * The burn happens only on the server and only while the target is alive. Each hit is mirrored to
 * clients as a sprite effect. Adding a stack deals one immediate hit and restarts the tick
 * interval, and the HUD shows the tick progress together with a count of remaining ticks.
 */
using Mirror;
using UnityEngine;

public class CharacterDebuff_FanaticFlame : CharacterBuff
{
	public const float DefaultFlameDamage = 1f;

	public GameObject damageFxPrefab;

	[Header("Fanatic Flame")]
	public Timer flameActiveTimer = new Timer(0.8f);

	public override string ID
	{
		get
		{
			return "FANATIC_FLAME";
		}
	}

	protected override void OnUpdate_Server()
	{
		// The remaining count is total ticks minus ticks already passed. With BuffDuration 4 and
		// time 0.8, the total is 5. With BuffTimerRatio 0.5, floor(2 / 0.8) is 2, so 3 is shown.
		NetworkTarget.SetEffectHUDValue(GetBuffHUDID(), $"{flameActiveTimer.Ratio}/{Mathf.RoundToInt(base.BuffDuration / flameActiveTimer.time) - Mathf.FloorToInt(base.BuffDuration * base.BuffTimerRatio / flameActiveTimer.time)}");
		if (!NetworkTarget.IsDead && flameActiveTimer.Update(Time.deltaTime))
		{
			NetworkTarget.ApplyDamage(DamageInstance.GetDamage(null, "Debuff_FanaticFlame", NetworkTarget.transform.position, uint.MaxValue, 1f, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero));
			RpcFlameFx();
		}
	}

	[Server]
	public override void AddStack(UnitAvatar caster)
	{
		if (!NetworkTarget.IsDead)
		{
			NetworkTarget.ApplyDamage(DamageInstance.GetDamage(null, "Debuff_FanaticFlame", NetworkTarget.transform.position, uint.MaxValue, 1f, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero));
			RpcFlameFx();
		}
		// Resetting the ratio means the next periodic hit comes a full interval after the
		// immediate one.
		flameActiveTimer.Ratio = 0f;
		base.AddStack(caster);
	}

	[ClientRpc]
	private void RpcFlameFx()
	{
		if ((bool)damageFxPrefab && (bool)NetworkTarget.TopdownActor)
		{
			SpriteFx spriteFx = SpriteFx.Pool.Spawn(damageFxPrefab, NetworkTarget.TopdownActor.body.transform.position);
			spriteFx.SetBodyYPos(NetworkTarget.TopdownActor.CenterYPos);
		}
	}
}
