/*
 * Runs a two-phase ranged attack for a networked enemy unit. The server's FireBullet, accepted
 * only from Idle, sets the synced state to Attack and tells clients to play the attack animation
 * and draw five warning lines. The animation's fire event, FireAnimation, then spawns a
 * five-bullet spread on the server and switches to AttackNext. In that state the server's Update
 * drops delayed bullets from outside the arena onto the target and onto random nearby points, one
 * volley per timer tick, and returns to Idle after attackNextBulletCount ticks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;

public class Unit_BoneDemon : UnitAvatar
{
	public enum EState
	{
		Idle,
		Attack,
		AttackNext
	}

	[Header("Animation")]
	[SyncVar] public EState state;
	/// <summary>
	/// Writes must use this property rather than the field, because the Mirror setter marks dirty
	/// bit 1 so that clients receive the new value.
	/// </summary>
	public EState Networkstate { get => state; set => GeneratedSyncVarSetter(value, ref state, 1uL, null); }

	[Header("Bullet")]
	public GameObject bulletPrefab;
	public GameObject bulletFireFxPrefab;
	public Transform bulletSpawnPoint;

	private UnitAvatar target;

	[Header("Attack Next Bullet")]
	public GameObject attackNextBulletPrefab;
	public int attackNextBulletCount = 3;
	/// <summary>
	/// Counts the AttackNext volleys fired so far. It is reset to 0 when the phase ends, and a
	/// value of 0 marks the first volley, which also aims at the target.
	/// </summary>
	private int attackNextBulletCounter;
	private Timer attackNextBulletIntervalTimer = new Timer(0.4f);

	private Trigger fireBulletAnimationTrigger = new Trigger();
	/// <summary>
	/// Handed to all five spread bullets of one volley so that they share one list. It is cleared
	/// when an attack starts and on cancel.
	/// </summary>
	private List<CombatBehaviour> sharedTargets = new List<CombatBehaviour>();

	protected override void Update()
	{
		base.Update();

		if (isServer)
		{
			// On the server only, one volley fires each time the interval timer reports true
			// during AttackNext.
			if (state == EState.AttackNext &&
				attackNextBulletIntervalTimer.Update(Time.deltaTime))
			{
				// Only the first volley adds a shot aimed at the target's current position, and
				// only if a target is set.
				if (target != null && attackNextBulletCounter == 0)
				{
					StartCoroutine(RemoteFireBulletCoroutineOnServer(target.transform.position));
				}

				StartCoroutine(RemoteFireBulletCoroutineOnServer(this.transform.position + (Vector3)Random.insideUnitCircle * 6f));

				// With attackNextBulletCount = 3 and a target set, volleys fire on three ticks,
				// which gives four remote bullets before the state returns to Idle.
				if (++attackNextBulletCounter >= attackNextBulletCount)
				{
					Networkstate = EState.Idle;
					attackNextBulletCounter = 0;
				}
			}
		}
	}

	/// <summary>
	/// IDLE and MOVE switch on IsAvailableMoveByInput. Either one enters ATTACK when the fire
	/// trigger is set, and ATTACK leads back to IDLE through an always-true criterion.
	/// </summary>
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

	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();

		this.steeringSpeed = 1f;
	}

	[Server]
	public void FireBullet(UnitAvatar target)
	{
		// The call is ignored unless the state is Idle, so an Attack or AttackNext phase already
		// in progress cannot be restarted.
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

		// This is the angle from the spawn point toward the looked-at position. Warnings are drawn
		// 6 units long at 0, ±50 and ±120 degrees from it, the same directions that FireAnimation
		// fires in.
		float angle = BratavexUtility.GetAngle(CurrentLookingPosition, (Vector2)this.bulletSpawnPoint.position);
        Vector3 dir = BratavexUtility.GetVector3FromAngle(angle) * 6f;

		AOEWarningFactory.CreateAoe_RangeAttackLine(this.bulletSpawnPoint.position, 
			this.bulletSpawnPoint.position + dir, AOEWarningFactory.HostileWarningColor, 0.4f);

		Vector3 dir1 = BratavexUtility.GetVector3FromAngle(angle + 50f) * 6f;

		AOEWarningFactory.CreateAoe_RangeAttackLine(this.bulletSpawnPoint.position,
			this.bulletSpawnPoint.position + dir1, AOEWarningFactory.HostileWarningColor, 0.4f);

		Vector3 dir2 = BratavexUtility.GetVector3FromAngle(angle - 50f) * 6f;

		AOEWarningFactory.CreateAoe_RangeAttackLine(this.bulletSpawnPoint.position,
			this.bulletSpawnPoint.position + dir2, AOEWarningFactory.HostileWarningColor, 0.4f);
		
		Vector3 dir3 = BratavexUtility.GetVector3FromAngle(angle + 120f) * 6f;

		AOEWarningFactory.CreateAoe_RangeAttackLine(this.bulletSpawnPoint.position,
			this.bulletSpawnPoint.position + dir3, AOEWarningFactory.HostileWarningColor, 0.4f);
		
		Vector3 dir4 = BratavexUtility.GetVector3FromAngle(angle - 120f) * 6f;

		AOEWarningFactory.CreateAoe_RangeAttackLine(this.bulletSpawnPoint.position,
			this.bulletSpawnPoint.position + dir4, AOEWarningFactory.HostileWarningColor, 0.4f);
	}

	public void FireAnimation()
	{
		if (isServer)
		{
			// Entering AttackNext here starts Update's volley loop, so the volleys are timed from
			// this animation event rather than from FireBullet.
			Networkstate = EState.AttackNext;

			Vector3 targetPos = this.CurrentLookingPosition;

			// The first bullet flies to the looked-at point, and the other four aim at points 5
			// units out at ±50 and ±120 degrees.
			var metadata1 = Bullet.Pool.Spawn(bulletPrefab, bulletSpawnPoint.position, false, EDamageFromType.DirectAttack,
					"BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(), 0f,
					this.bulletSpawnPoint.position, targetPos,
					sharedTargets);

			float angle = BratavexUtility.GetAngle(CurrentLookingPosition, (Vector2)this.bulletSpawnPoint.position);
			Vector3 dir1 = BratavexUtility.GetVector3FromAngle(angle + 50f) * 5f;

			var metadata2 = Bullet.Pool.Spawn(bulletPrefab, bulletSpawnPoint.position, false, EDamageFromType.DirectAttack,
					"BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(), 0f,
					this.bulletSpawnPoint.position, this.bulletSpawnPoint.position + dir1,
					sharedTargets);

			Vector3 dir2 = BratavexUtility.GetVector3FromAngle(angle - 50f) * 5f;
			var metadata3 = Bullet.Pool.Spawn(bulletPrefab, bulletSpawnPoint.position, false, EDamageFromType.DirectAttack,
					"BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(), 0f,
					this.bulletSpawnPoint.position, this.bulletSpawnPoint.position + dir2,
					sharedTargets);

			Vector3 dir3 = BratavexUtility.GetVector3FromAngle(angle + 120f) * 5f;

			var metadata4 = Bullet.Pool.Spawn(bulletPrefab, bulletSpawnPoint.position, false, EDamageFromType.DirectAttack,
					"BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(), 0f,
					this.bulletSpawnPoint.position, this.bulletSpawnPoint.position + dir3,
					sharedTargets);

			Vector3 dir4 = BratavexUtility.GetVector3FromAngle(angle - 120f) * 5f;

			var metadata5 = Bullet.Pool.Spawn(bulletPrefab, bulletSpawnPoint.position, false, EDamageFromType.DirectAttack,
					"BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(), 0f,
					this.bulletSpawnPoint.position, this.bulletSpawnPoint.position + dir4,
					sharedTargets);
		}

		if (isClient)
		{
			GameCamera.Instance.targetTracker.CreateCameraShaking(bulletSpawnPoint.position, EShakeCameraType.Continous, new Vector2(0.2f, 0.2f), 0.2f, 1f);
			SpriteFx.Pool.Spawn(bulletFireFxPrefab, bulletSpawnPoint.position);
		}
	}

	public void EndAttackAnimation()
	{
		// This only lets the unit steer again. The synced state stays AttackNext until Update
		// finishes the volleys.
		this.steeringSpeed = 1f;
	}






	public IEnumerator RemoteFireBulletCoroutineOnServer(Vector3 targetPosition)
	{
		// The magnitude is 45 to 135 degrees with a random sign, so a roll of 90 with a negative
		// sign gives -90. Mathf.Sign returns 1 for 0, so the sign is never zero.
		float randomAngle = Random.Range(45f, 135f) * Mathf.Sign(Random.Range(-1f, 1f));

		RpcCreateRemoteFireWarning(targetPosition, randomAngle);

		// Clients get 0.2 seconds of warning before the bullet exists.
		yield return new WaitForSeconds(0.2f);

		Vector3 dir4 = BratavexUtility.GetVector3FromAngle(randomAngle) * 20f;

		// The bullet starts 20 units from the target point along randomAngle and travels to that
		// point.
		var metadata = Bullet.Pool.Spawn(attackNextBulletPrefab, targetPosition + dir4, false, EDamageFromType.DirectAttack,
					"BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(), 0f,
					targetPosition + dir4, targetPosition);
	}

	[ClientRpc]
	private void RpcCreateRemoteFireWarning(Vector3 targetPosition, float angle)
	{
		// Draws a 2.5 by 30 line at the same angle, centred half of a 30-unit offset away from the
		// target point.
		Vector3 dir4 = BratavexUtility.GetVector3FromAngle(angle) * 30f;

		AOEWarningFactory.CreateAoe_MeleeAttackLine(targetPosition - dir4 * 0.5f,
			new Vector2(2.5f, 30f), angle, 0.8f, 0.6f, 
			AOEWarningFactory.HostileWarningColor);
	}
}
