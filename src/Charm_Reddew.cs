/*
 * Adds a splash hit to the avatar's critical or execution attacks. A 0.5 s cooldown gates it, and
 * the damage scales with the avatar's strongest elemental damage stat. OnEnabledEffect hooks
 * SummonDueFromVictim to OnAttackUnit. The handler spends the chance flag, sends RpcCreateFx so
 * clients spawn the effect at the victim, picks an element with GetHighestDamageElementalType and
 * damages every server-side combat target inside an ellipse around the victim. OnUpdate re-arms
 * the flag once the cooldown timer reports completion.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;

public class Charm_Reddew : Charm_StatusInstance
{
	public string damageId = "Charm_RedDew";

	public float[] damagePercentByLevel = new float[0];

	public float attackRadius = 2f;

	/// <summary>
	/// Starts counting only while chance is false, as checked in OnUpdate.
	/// </summary>
	public Timer coolDownTimer = new Timer(0.5f);

	public GameObject fxPrefab;

	/// <summary>
	/// True while a splash may fire. SummonDueFromVictim clears it and OnUpdate restores it.
	/// </summary>
	private bool chance = true;

	/// <summary>
	/// Reused hit buffer, so at most 12 colliders are considered per splash.
	/// </summary>
	private RaycastHit2D[] allocatedHits = new RaycastHit2D[12];

	private void OnDrawGizmos()
	{
		Gizmos.color = UnityEngine.Color.red;
		GizmosExtensions.DrawEllipse(base.transform.position, attackRadius);
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value;
		if (!showAllLevel)
		{
			value = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
		}
		else
		{
			value = damagePercentByLevel.SafeRandomAccess(0).ToString() + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel);
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("PERCENT", value, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (!chance && coolDownTimer.Update(Time.deltaTime))
		{
			chance = true;
		}
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnAttackUnit += SummonDueFromVictim;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnAttackUnit -= SummonDueFromVictim;
	}

	public void SummonDueFromVictim(UnitAvatar unit, DamageInstance damage)
	{
		// The damageId check stops the splash's own damage from triggering another splash through
		// OnAttackUnit.
		if (NetworkAvatar.IsDead || !damage.IsCriticalOrExecutionAttack || !chance || damage.id == damageId)
		{
			return;
		}
		chance = false;
		Vector2 vector = unit.transform.position;
		RpcCreateFx(vector);
		ECustomStat highestDamageElementalType = GetHighestDamageElementalType();
		// Damage is the chosen stat times the level percent over 100. For example, FireDamage 40
		// at 50 gives 20.
		float num = (float)NetworkAvatar.GetCustomStat(highestDamageElementalType) * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f;
		// A zero direction and zero distance turn the cast into an overlap test of the circle at
		// the victim.
		int num3 = Physics2D.CircleCastNonAlloc(vector, attackRadius, Vector2.zero, allocatedHits, 0f, CombatManager.Topdown1FLayerMask);
		for (int i = 0; i < num3; i++)
		{
			Vector2 vector2 = vector - (Vector2)allocatedHits[i].transform.position;
			// Doubling the vertical offset makes the real area an ellipse half as tall as it is
			// wide. With radius 2, a target 1.2 above is rejected (2.4 > 2), while one 1.2 to the
			// side is hit.
			vector2.y *= 2f;
			if (vector2.magnitude > attackRadius)
			{
				continue;
			}
			Hitbox component = allocatedHits[i].transform.GetComponent<Hitbox>();
			if ((bool)component)
			{
				CombatBehaviour combatBehaviour = component.GetCombatBehaviour(EHitregType.Server);
				if ((bool)combatBehaviour)
				{
					DamageInstance damageInstance = DamageInstance.GetDamage(NetworkAvatar, damageId, allocatedHits[i].point, NetworkAvatar.GetHostileFactionLayers(), num, EDamageType.Projectile, EDamageFromType.None, (Vector2)((Component)combatBehaviour).transform.position - vector);
					// A hugely negative crit chance keeps the splash from ever being critical.
					damageInstance.criticalChancePercent = -999999f;
					// Maps the chosen stat to its matching element. Any stat other than the four
					// checked falls back to Physical.
					damageInstance.elementalType = (EDamageElementalType)((highestDamageElementalType != ECustomStat.IceDamage) ? ((highestDamageElementalType != ECustomStat.PhysicalDamage) ? ((highestDamageElementalType != ECustomStat.FireDamage) ? ((highestDamageElementalType == ECustomStat.LightningDamage) ? EDamageElementalType.Lightning : EDamageElementalType.Physical) : EDamageElementalType.Fire) : EDamageElementalType.Physical) : EDamageElementalType.Ice);
					combatBehaviour.ApplyDamage(damageInstance);
				}
			}
		}
	}

	[ClientRpc]
	private void RpcCreateFx(Vector2 position)
	{
		NetworkWriterPooled networkWriterPooled = NetworkWriterPool.Get();
		networkWriterPooled.WriteVector2(position);
		SendRPCInternal("System.Void Charm_Reddew::RpcCreateFx(UnityEngine.Vector2)", 1639902819, networkWriterPooled, 0, true);
		NetworkWriterPool.Return(networkWriterPooled);
	}

	public ECustomStat GetHighestDamageElementalType()
	{
		int customStat = NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage);
		int customStat2 = NetworkAvatar.GetCustomStat(ECustomStat.FireDamage);
		int customStat3 = NetworkAvatar.GetCustomStat(ECustomStat.IceDamage);
		int customStat4 = NetworkAvatar.GetCustomStat(ECustomStat.LightningDamage);
		// The list below collects every stat equal to the maximum, so it is never empty, and ties
		// are broken uniformly. For example, Physical 10, Fire 10, Ice 5 and Lightning 0 gives
		// Physical or Fire at 50% each.
		int num = Mathf.Max(customStat, customStat2, customStat3, customStat4);
		List<ECustomStat> list = new List<ECustomStat>();
		if (num == customStat)
		{
			list.Add(ECustomStat.PhysicalDamage);
		}
		if (num == customStat2)
		{
			list.Add(ECustomStat.FireDamage);
		}
		if (num == customStat3)
		{
			list.Add(ECustomStat.IceDamage);
		}
		if (num == customStat4)
		{
			list.Add(ECustomStat.LightningDamage);
		}
		int index = new System.Random().Next(0, list.Count);
		return list[index];
	}

	public override bool Weaved()
	{
		return true;
	}

	protected void UserCode_RpcCreateFx__Vector2(Vector2 position)
	{
		// Runs on clients only, at the position serialized by RpcCreateFx.
		SpriteFx.Pool.Spawn(fxPrefab, position);
	}

	protected static void InvokeUserCode_RpcCreateFx__Vector2(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcCreateFx called on server.");
		}
		else
		{
			((Charm_Reddew)obj).UserCode_RpcCreateFx__Vector2(reader.ReadVector2());
		}
	}

	static Charm_Reddew()
	{
		// Routes the named RPC to the invoker, which reads the Vector2 back in the order it was
		// written.
		RemoteProcedureCalls.RegisterRpc(typeof(Charm_Reddew), "System.Void Charm_Reddew::RpcCreateFx(UnityEngine.Vector2)", InvokeUserCode_RpcCreateFx__Vector2);
	}
}
