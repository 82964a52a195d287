/*
 * A networked artillery unit that lobs timed shells. The server accepts an attack only while idle,
 * stores the target, stops steering and tells clients to set the attack animation trigger.
 * Animation callbacks then show effects, fire the shell and finally return the unit to idle. For
 * each shell the server picks a jittered landing point and sends it with a per-shot seed, so every
 * client spawns the same projectile and a ground warning. Explode takes an impact position: the
 * server damages units inside an ellipse and clients play the shake, effects and sound. Live
 * projectiles and warnings are kept in lists so death can remove them.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Unit_Howitzer : UnitAvatar
{
	public enum EState
	{
		Idle,
		Attack
	}

	[SyncVar]
	public EState state;

	[Header("Attack")]
	public HowitzerProjectile projectilePrefab;

	public Transform bulletFirePosition;

	public GameObject attackReadyFxPrefab;

	public GameObject attackFxPrefab;

	[Header("Howitzer")]
	private Trigger fireBulletAnimationTrigger = new Trigger();

	public float bulletMoveTime = 1.5f;

	public float targetPositionError = 1.5f;

	private UnitAvatar target;

	private List<UI_AOEWarning> aoeWarnings = new List<UI_AOEWarning>();

	private List<HowitzerProjectile> projectiles = new List<HowitzerProjectile>();

	[Header("Explosion")]
	public GameObject explosionFxPrefab;

	public GameObject miniExplosionFxPrefab;

	public EventReference explosionSoundEvent;

	public EventReference miniExplosionSoundEvent;

	public float explosionRadius = 1.5f;

	public float miniExplosionRadius = 0.75f;

	public float miniExplosionDamageRatio = 0.5f;

	/// <summary>
	/// Reused hit buffer for Explode, so one blast damages at most 10 candidates.
	/// </summary>
	private TopdownRigidbody[] results = new TopdownRigidbody[10];

	private int fireBulletCount;

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> list = base.SetAnimationTransition();
		list.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
		list.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput)));
		// Entering ATTACK from IDLE or MOVE depends on the trigger set by RpcAttack;
		// OnRpcCancelCurrentAction clears it so a cancelled attack does not start.
		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered)));
		list.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered)));
		list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));
		return list;
	}

	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		// Resetting to Idle lets Attack accept a new order.
		state = EState.Idle;
		target = null;
	}

	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();
		fireBulletAnimationTrigger.SetValue(value: false);
	}

	protected override void DieClientside()
	{
		base.DieClientside();
		foreach (HowitzerProjectile projectile in projectiles)
		{
			if (projectile != null)
			{
				UnityEngine.Object.Destroy(projectile.gameObject);
			}
		}
		projectiles.Clear();
		foreach (UI_AOEWarning aoeWarning in aoeWarnings)
		{
			if (aoeWarning != null)
			{
				aoeWarning.Despawn();
			}
		}
		aoeWarnings.Clear();
	}

	[Server]
	public void Attack(UnitAvatar target)
	{
		// An order arriving during an attack is dropped until EndAttackAnimation or
		// CancelCurrentAction resets the state.
		if (state == EState.Idle)
		{
			state = EState.Attack;
			this.target = target;
			// Steering stops while firing; EndAttackAnimation sets it back to 1.
			steeringSpeed = 0f;
			RpcAttack();
		}
	}

	[ClientRpc]
	public void RpcAttack()
	{
		fireBulletAnimationTrigger.SetValue(value: true);
	}

	public void CreateFireReadyFx()
	{
		Vector3 pos = new Vector3(bulletFirePosition.position.x, base.transform.position.y, 0f);
		SpriteFx spriteFx = SpriteFx.Pool.Spawn(attackReadyFxPrefab, pos);
		spriteFx.SetBodyYPos(bulletFirePosition.localPosition.y);
		spriteFx.Direction = TopdownRigidbody.Direction;
	}

	public void FireAnimation()
	{
		Vector3 vector = new Vector3(bulletFirePosition.position.x, base.transform.position.y, 0f);
		if (base.isClient)
		{
			SpriteFx spriteFx = SpriteFx.Pool.Spawn(attackFxPrefab, vector);
			spriteFx.SetBodyYPos(bulletFirePosition.localPosition.y);
			spriteFx.Direction = TopdownRigidbody.Direction;
		}
		if (base.isServer)
		{
			// Without a target the shell aims at the looking position; either way the point is
			// moved by up to targetPositionError in any direction.
			Vector3 targetPosition = (Vector3)CurrentLookingPosition + UnityEngine.Random.insideUnitSphere * targetPositionError;
			if (target != null)
			{
				targetPosition = target.transform.position + UnityEngine.Random.insideUnitSphere * targetPositionError;
			}
			FireBullet(vector, targetPosition, bulletMoveTime, bulletFirePosition.localPosition.y);
		}
	}

	public void EndAttackAnimation()
	{
		if (base.isServer)
		{
			state = EState.Idle;
			target = null;
			steeringSpeed = 1f;
		}
	}

	public void FireBullet(Vector3 FirePosition, Vector3 targetPosition, float moveTime, float startHeight, bool isMiniBullet = false)
	{
		if (base.isServer)
		{
			// The counter makes each shot's seed differ while every client gets the same one, e.g.
			// RandomID 40 yields 40, 41, 42 for three shots.
			int randomSeed = RandomID + fireBulletCount;
			RpcFireBullet(FirePosition, targetPosition, moveTime, startHeight, isMiniBullet, randomSeed);
			fireBulletCount++;
		}
	}

	[ClientRpc]
	private void RpcFireBullet(Vector3 FirePosition, Vector3 targetPosition, float moveTime, float startHeight, bool isMiniBullet, int randomSeed)
	{
		// The warning lasts 0.2 seconds less than the flight, so with the default 1.5 it shows for
		// 1.3 seconds; its radius matches the explosion Explode will use.
		UI_AOEWarning item = AOEWarningFactory.CreateAoe_Ellipse(base.transform.position + FirePosition, targetPosition, AOEWarningFactory.HostileWarningColor, isMiniBullet ? miniExplosionRadius : explosionRadius, moveTime - 0.2f);
		aoeWarnings.Add(item);
		if (UnityEngine.Object.Instantiate(projectilePrefab, FirePosition, Quaternion.identity).TryGetComponent<HowitzerProjectile>(out var component))
		{
			component.Initialize(this, targetPosition, moveTime, startHeight, !isMiniBullet, isMiniBullet);
			component.SetRandomSeed(randomSeed);
			projectiles.Add(component);
		}
	}

	public void RemoveProjectile(HowitzerProjectile projectile)
	{
		if (projectiles.Contains(projectile))
		{
			projectiles.Remove(projectile);
		}
	}

	public void Explode(Vector3 position, bool isMiniExplosion = false)
	{
		if (base.isServer)
		{
			// The box of side 2r is only a coarse pass; the ellipse test below picks the actual
			// victims.
			float num = (isMiniExplosion ? miniExplosionRadius : explosionRadius);
			Vector2 area = new Vector2(num * 2f, num * 2f);
			int num2 = TopdownSpatialHash.BoxCastNonAlloc(position, area, results);
			for (int i = 0; i < num2; i++)
			{
				if (!results[i] || !results[i].TryGetComponent<CombatBehaviour>(out var component))
				{
					continue;
				}
				Vector3 position2 = component.transform.position;
				// The ellipse is half as tall as it is wide. With radius 1.5, a unit 1.0 right and
				// 0.5 up scores 0.444 + 0.444 = 0.889, which is within 1, so it is hit.
				if (!(Mathf.Pow((position2.x - position.x) / num, 2f) + Mathf.Pow((position2.y - position.y) / (num * 0.5f), 2f) > 1f))
				{
					// The offset from the blast centre to the victim is passed to the damage as
					// its direction.
					Vector3 vector = position2 - position;
					component.ApplyDamage(DamageInstance.GetDamage(this, "BasicAttack", position, GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage(), EDamageType.Projectile, EDamageFromType.DirectAttack, vector, 25, 0.5f));
				}
			}
		}
		// A dedicated server stops here; a host runs both the damage and the effects.
		if (!base.isClient)
		{
			return;
		}
		GameCamera.Instance.targetTracker.CreateCameraShaking(base.transform.position, EShakeCameraType.Impact, new Vector2(0f, 0.1f), 0.15f, 1f);
		SpriteFx.Pool.Spawn(isMiniExplosion ? miniExplosionFxPrefab : explosionFxPrefab, position);
		if (isMiniExplosion)
		{
			// Sound plays only when an event is assigned for that explosion size.
			if (!miniExplosionSoundEvent.IsNull)
			{
				RuntimeManager.PlayOneShot(miniExplosionSoundEvent, position);
			}
		}
		else if (!explosionSoundEvent.IsNull)
		{
			RuntimeManager.PlayOneShot(explosionSoundEvent, position);
		}
	}
}
