/*
 * Runs a lobbed cannon attack for a networked enemy unit. The server's FireBullet, accepted only
 * from Idle, sets the synced state to Attack and tells clients to play the attack animation. The
 * animation's fire event picks a jittered landing point on the server and sends it to every
 * client, and each client draws an ellipse warning and drops a projectile there after 0.1 seconds.
 * Explode deals damage on the server within an ellipse around a point and plays effects on
 * clients. EndAttackAnimation returns the state to Idle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;

public class Unit_CannonDemon : UnitAvatar
{
	public enum EState
	{
		Idle,
		Attack
	}

	[Header("Animation")]
	[SyncVar] public EState state;
	public EState Networkstate { get => state; set => GeneratedSyncVarSetter(value, ref state, 1uL, null); }

	[Header("Attack")]
	public GameObject bulletPrefab;
	public GameObject upProjectilePrefab;
	public GameObject downProjectilePrefab;
	public GameObject attackFxPrefab;
	public Transform bulletFirePosition;
	private UnitAvatar target;
	public EventReference fireSoundEvent;

	[Header("Explosion")]
	public GameObject explosionFxPrefab;
	public EventReference explosionSoundEvent;
	public float explosionRadius = 1.5f;

	private Trigger fireBulletAnimationTrigger = new Trigger();
	private List<CombatBehaviour> sharedTargets = new List<CombatBehaviour>();

	/// <summary>
	/// A reused hit buffer for Explode's box cast, sized for 10 bodies.
	/// </summary>
	private TopdownRigidbody[] results = new TopdownRigidbody[10];

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> list = base.SetAnimationTransition();

		list.Add(new FSMTransitionMetadata("IDLE", "MOVE",
			new FSMTransitionCriteria(() => IsAvailableMoveByInput)));

		list.Add(new FSMTransitionMetadata("MOVE", "IDLE",
			new FSMTransitionCriteria(() => !IsAvailableMoveByInput)));

		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK",
			new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered)));

		list.Add(new FSMTransitionMetadata("MOVE", "ATTACK",
			new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered)));

		list.Add(new FSMTransitionMetadata("ATTACK", "IDLE",
			new FSMTransitionCriteria(() => true),
			true));

		return list;
	}

	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();

		Networkstate = EState.Idle;
		sharedTargets.Clear();
	}

	[Server]
	public void FireBullet(UnitAvatar target)
	{
		if (state != EState.Idle) return;

		this.target = target;
		this.Networkstate = EState.Attack;
		sharedTargets.Clear();
		RpcFireBullet();
	}

	[ClientRpc]
	public void RpcFireBullet()
	{
		fireBulletAnimationTrigger.SetValue(true);
		steeringSpeed = 0f;
	}

	public void FireAnimation()
	{
		if (isClient)
		{
			SpriteFx.Pool.Spawn(attackFxPrefab, bulletFirePosition.position);

			// This is a local visual only: each client instantiates its own rising shell instead
			// of spawning one over the network.
			Instantiate(upProjectilePrefab, (Vector2)bulletFirePosition.position + Random.insideUnitCircle * 0.27f,
				Quaternion.identity);
		}

		if(isServer)
		{
			// Aims near the looked-at point, or near the target when one is set. insideUnitSphere
			// * 4 offsets the point by up to 4 units, z included.
			Vector3 targetPos = (Vector3)CurrentLookingPosition + Random.insideUnitSphere * 4f;

			if(target != null)
			{
				targetPos = target.transform.position + Random.insideUnitSphere * 4f;
			}

			RpcFireBullet(targetPos);
		}
	}

	public void EndAttackAnimation()
	{
		// Only the server resets the state, which lets FireBullet be accepted again.
		if(isServer)
        {
			Networkstate = EState.Idle;
		}
	}

	[ClientRpc]
	private void RpcFireBullet(Vector3 targetPosition)
	{
		StartCoroutine(FireBulletCoroutineOnClient(targetPosition));
	}

	private IEnumerator FireBulletCoroutineOnClient(Vector3 targetPosition)
	{
		Vector3 firePosition = bulletFirePosition.position;
		AOEWarningFactory.CreateAoe_Ellipse(bulletFirePosition.position, targetPosition,
			AOEWarningFactory.HostileWarningColor, 1.5f, 1f);

		if(!fireSoundEvent.IsNull)
        {
			RuntimeManager.PlayOneShot(fireSoundEvent, firePosition);
		}

		yield return new WaitForSeconds(0.1f);

		// Each client creates its own falling projectile and gives it a reference to this unit.
		GameObject go = Instantiate(downProjectilePrefab,
			targetPosition,
			Quaternion.identity);

		if (go.TryGetComponent(out CannonDemonProjectile instance))
		{
			instance.cannonDemon = this;
		}
	}

	public void Explode(Vector3 position)
	{
		if (isServer)
		{
			// The square of side 2r gathers candidates, and the ellipse test below keeps those
			// within r in x and r/2 in y. With r = 1.5, an offset of (1, 0.5) gives 0.44 + 0.44 =
			// 0.89 ≤ 1, so that body is hit.
			int cnt = TopdownSpatialHash.BoxCastNonAlloc(position,
				new Vector2(explosionRadius * 2f, explosionRadius * 2f), results);

			for (int i = 0; i < cnt; i++)
			{
				// Null slots and bodies without a CombatBehaviour are skipped.
				if (results[i] && results[i].TryGetComponent(out CombatBehaviour cb))
				{
					Vector3 targetPosition = cb.transform.position;

					if (Mathf.Pow((targetPosition.x - position.x) / explosionRadius, 2) +
					Mathf.Pow((targetPosition.y - position.y) / (explosionRadius * 0.5f), 2) <= 1)
					{
						Vector3 dir = (targetPosition - position);

						cb.ApplyDamage(DamageInstance.GetDamage(this, "BasicAttack", position,
							GetHostileFactionLayers(), RequestStandardDamage(),
							EDamageType.Projectile, EDamageFromType.DirectAttack, dir, 25, 0.5f));
					}
				}
			}
		}

		if(isClient)
        {
			GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, new Vector2(0f, 0.1f), 0.15f, 1f);
			SpriteFx.Pool.Spawn(explosionFxPrefab, position);

			if (!explosionSoundEvent.IsNull)
			{
				RuntimeManager.PlayOneShot(explosionSoundEvent, position);
			}
		}
	}
}
