/*
 * A stacking lightning debuff whose damage is settled in lumps rather than per tick. The server
 * grows addDamageTimer while the debuff lives. Any pending damage is paid through Attack when the
 * duration is refreshed and again when the debuff is destroyed. Added stacks and failed adds at
 * the stack cap can also roll the attacker's luck stat for an extra single-stack hit. Effect
 * requests made before network spawn is finalized are held in two fields and sent from
 * OnSpawnFinalized.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class CharacterDebuff_Electric : CharacterDebuff
{
	public string damageId = "Debuff_Electric";

	public GameObject damageFxPrefab;

	public int statDamagePercent = 100;

	public Timer addDamageTimer = new Timer(0.999f);

	private bool attackFxRequestedBeforeSpawn;

	private Vector3 attackFxRequestedBeforeSpawnPosition = Vector3.zero;

	public FMODUnity.EventReference chimDamageEvent;

	public override string ID
	{
		get
		{
			return "ELECTRIC";
		}
	}

	public override int MaxStackCount
	{
		get
		{
			if ((bool)NetworkAttacker)
			{
				// The cap is 2 plus the attacker's ELECTRICSTACK stat, so a stat of 1 allows 3
				// stacks.
				return 2 + NetworkAttacker.GetCustomStatUnsafe("ELECTRICSTACK");
			}
			return base.MaxStackCount;
		}
	}

	protected override void OnUpdate_Server()
	{
		base.OnUpdate_Server();
		addDamageTimer.AddTimerNoLimit(Time.deltaTime);
	}

	protected override void DestroyInner()
	{
		float damageRatio = addDamageTimer.GetTimer() / addDamageTimer.time;
		Attack(NetworkTarget, CurrentStack, damageRatio);
		base.DestroyInner();
	}

	[ClientRpc]
	private void RpcChimFx(uint ownerNetId, Vector2 pos)
	{
		SpriteFx spriteFx = SpriteFx.Pool.Spawn(damageFxPrefab, pos, null);
		if ((bool)GameCamera.Instance && (bool)GameCamera.Instance.Observer)
		{
			// A value of 1 is passed only when the local observer is the attacker, which lets the
			// effect show differently for that player.
			int transparent = ((GameCamera.Instance.Observer.netId != ownerNetId) ? 0 : 1);
			spriteFx.SetTransparentOnMultiplayer(true, transparent);
		}
		if (!chimDamageEvent.IsNull)
		{
			FMODUnity.RuntimeManager.PlayOneShot(chimDamageEvent, pos);
		}
	}

	protected override void InitializeInner(UnitAvatar caster, UnitAvatar target, float amplified, float defaultDuration, float durationBonusPercent)
	{
		base.InitializeInner(caster, target, amplified, defaultDuration, durationBonusPercent);
		// The timer length is set just under the full duration, so a debuff that runs its whole
		// duration gives a ratio of at least 1.
		addDamageTimer.time = defaultDuration - 0.001f;
	}

	public override void RefreshDurationTimer(float defaultDuration, float bonusPercent)
	{
		float damageRatio = addDamageTimer.GetTimer() / addDamageTimer.time;
		// The damage earned so far is paid out before the refresh resets the timer to 0. Without
		// this step, the time accrued before the refresh would deal nothing.
		Attack(NetworkTarget, CurrentStack, damageRatio);
		base.RefreshDurationTimer(defaultDuration, bonusPercent);
		addDamageTimer.time = defaultDuration - 0.001f;
		addDamageTimer.SetTimer(0f);
	}

	private void Attack(UnitAvatar target, int stack, float damageRatio)
	{
		if ((bool)target && !target.IsDead)
		{
			float num = 1f;
			if ((bool)NetworkAttacker)
			{
				// As an example, a LightningDamage of 10 at 100 percent gives 10. A ratio of 0.5
				// makes that 5, an ELECTRICDAMAGE of 2 makes 7, three stacks make 21, and the
				// total is then multiplied by Amplified.
				num = (float)NetworkAttacker.GetCustomStat(ECustomStat.LightningDamage) * (float)statDamagePercent * 0.01f;
			}
			float num2 = num * damageRatio;
			if ((bool)NetworkAttacker)
			{
				num2 += (float)NetworkAttacker.GetCustomStatUnsafe("ELECTRICDAMAGE");
			}
			num2 *= (float)stack;
			Debug.Log($"Attack: {num2}, Stack: {stack}, Damage Ratio: {damageRatio}, Amplified: {base.Amplified}");
			DamageInstance damage = DamageInstance.GetDamage(NetworkAttacker, damageId, target.transform.position, uint.MaxValue, base.Amplified * num2, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero);
			damage.elementalType = EDamageElementalType.Lightning;
			target.ApplyDamage(damage);
			Vector3 vector = target.transform.position + new Vector3(0f, target.TopdownActor.size.y * 0.5f);
			// An RPC cannot go out before spawn is finalized, so the position is stored instead.
			// Only the most recent request before spawn is kept.
			if (!IsSpawnFinalized)
			{
				attackFxRequestedBeforeSpawnPosition = vector;
				attackFxRequestedBeforeSpawn = true;
			}
			else if ((bool)NetworkAttacker)
			{
				RpcChimFx(NetworkAttacker.netId, vector);
			}
		}
	}

	protected override void OnSpawnFinalized()
	{
		base.OnSpawnFinalized();
		if (attackFxRequestedBeforeSpawn)
		{
			if ((bool)NetworkAttacker)
			{
				RpcChimFx(NetworkAttacker.netId, attackFxRequestedBeforeSpawnPosition);
			}
			attackFxRequestedBeforeSpawn = false;
		}
	}

	protected override void AddStackInner()
	{
		base.AddStackInner();
		CheckLuck();
	}

	protected override void AddStackFailedByMaxStackCount()
	{
		base.AddStackFailedByMaxStackCount();
		CheckLuck();
	}

	private void CheckLuck()
	{
		if ((bool)NetworkAttacker && (bool)NetworkTarget)
		{
			int customStatUnsafe = NetworkAttacker.GetCustomStatUnsafe("ELECTRICLUCK");
			// Random.Range with ints returns 0 to 99. A stat of 25 therefore succeeds 25 percent
			// of the time, and a stat of 100 or more always succeeds.
			if (customStatUnsafe > 0 && Random.Range(0, 100) < customStatUnsafe)
			{
				float damageRatio = base.BuffDuration / defaultDuration;
				Attack(NetworkTarget, 1, damageRatio);
			}
		}
	}

	protected override float GetAdditionalDuration(UnitAvatar attacker)
	{
		if ((bool)attacker)
		{
			// Each point of ELECTRICQUICKNESS shortens the duration by 0.1, so 5 points give -0.5.
			return (float)(-attacker.GetCustomStatUnsafe("ELECTRICQUICKNESS")) / 10f;
		}
		return 0f;
	}

	public override List<(string key, string value)> ConvertValue()
	{
		List<(string, string)> list = base.ConvertValue();
		list.Add(("DAMAGE", statDamagePercent.ToString()));
		return list;
	}
}
