/*
 * A melee monster that keeps a guard raised and lowers it only when it attacks. The server runs
 * each attack in phases. StartAttack arms it and syncs attackDir, and RpcAttack plays the
 * animation trigger and an optional warning line on clients. BeginFireAnimation spawns the swing
 * projectile, EndFireAnimation destroys it, and EndAttackAnimation gives movement back. Each step
 * checks the phase or flag left by the step before it, so calls made out of that order do nothing.
 * Cancelling drops the guard and restores the saved steering speed, and the server's Update raises
 * the guard again once guardUpTimer completes.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_LizardSkeleton : UnitAvatar
{
	public Transform attackPoint;
	public NewWeaponFireData fireData;

	public bool IsAttacking { get; private set; }

	private Timer firingIntervalTimer = new Timer(0.02f);

	private Trigger attackAnimationTrigger = new Trigger();
	/// <summary>
	/// Holds the projectile handed back through the fireData.CreateAttack callback, so
	/// EndFireAnimation can destroy it early; it is null between swings.
	/// </summary>
	private ProjectileBase currentSwing;

	[SyncVar]
	public Vector3 attackDir = Vector3.zero;
	/// <summary>
	/// Assigning through this property goes through Mirror's setter with dirty bit 1, so clients
	/// receive the new direction; writing attackDir directly bypasses that.
	/// </summary>
	public Vector3 NetworkattackDir { get => attackDir; set => GeneratedSyncVarSetter(value, ref attackDir, 1uL, null); }

	/// <summary>
	/// Client-side handle to the warning line. Update clears it once the line despawns on its own,
	/// so a later cancel does not despawn it a second time.
	/// </summary>
	private UI_AOEWarning_MeleeAttackLine attackWarningObject;

	/// <summary>
	/// Keeps the inspector steering speed that Start captures before replacing it with
	/// guardSteeringSpeed; the unit uses it again while the guard is down.
	/// </summary>
	private float savedSteeringSpeed = 1f;

	[Header("LizardSkeleton")]
	public float guardSteeringSpeed = 0.3f;
	public Timer guardUpTimer = new Timer(1f);

	[Header("공격 경고")]
	public bool showAttackWarning = true;
	public float attackWarningTime = 0.5f;

	protected override void Start()
	{
		base.Start();
		savedSteeringSpeed = steeringSpeed;
		steeringSpeed = guardSteeringSpeed;

		// Subscribed here and removed in OnDestroy, so the handler never outlives the unit.
		OnDie += HandleDie;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		OnDie -= HandleDie;
	}

	/// <summary>
	/// Guard state is changed only on the server, so only the server drops the guard on death.
	/// </summary>
	void HandleDie(DamageInstance instance)
	{
		if (isServer)
			InactivateGuard();
	}

	protected override void Update()
	{
		base.Update();

		if(attackWarningObject && !attackWarningObject.IsSpawned)
		{
			attackWarningObject = null;
		}

		if (isServer)
		{
			// The guard regrows only while it is usable, no attack is running and it is currently
			// down. guardUpTimer advances only under these conditions, so time spent attacking
			// does not count toward it.
			if(IsAvailableGuard && !IsAttacking && !isGuardEnabled)
			{
				if (guardUpTimer.Update(Time.deltaTime))
				{
					// Puts back the slow guarded steering that CancelCurrentAction had swapped for
					// savedSteeringSpeed.
					steeringSpeed = guardSteeringSpeed;
					ActivateGuard(190.0f, true);
				}
			}
		}
	}

	public override void OnStartServer()
	{
		base.OnStartServer();

		stopGuardOnCancelAction = false;

		AddCustomStat(ECustomStat.GuardAngleBonus, -50);
		ActivateGuard(190.0f, true);
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();

		if(fireData && attackPoint)
			fireData.DrawGizmos(attackPoint.position);
	}

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> transList = base.SetAnimationTransition();

		// Each state has a plain and an _UPPER variant, and _UPPER is chosen when the unit's y is
		// below the looked-at y. For example, a unit at y = 1 looking at y = 3 moves to
		// IDLE_UPPER, and it returns to IDLE once it reaches y = 3 or higher.
		transList.Add(new FSMTransitionMetadata("IDLE_UPPER", "IDLE", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y; })));
		transList.Add(new FSMTransitionMetadata("IDLE", "IDLE_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y; })));

		transList.Add(new FSMTransitionMetadata("MOVE_UPPER", "MOVE", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y; })));
		transList.Add(new FSMTransitionMetadata("MOVE", "MOVE_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y; })));

		transList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y && IsAvailableMoveByInput; })));
		transList.Add(new FSMTransitionMetadata("IDLE", "MOVE_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y && IsAvailableMoveByInput; })));
		transList.Add(new FSMTransitionMetadata("IDLE_UPPER", "MOVE", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y && IsAvailableMoveByInput; })));
		transList.Add(new FSMTransitionMetadata("IDLE_UPPER", "MOVE_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y && IsAvailableMoveByInput; })));

		transList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y && !IsAvailableMoveByInput; })));
		transList.Add(new FSMTransitionMetadata("MOVE", "IDLE_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y && !IsAvailableMoveByInput; })));
		transList.Add(new FSMTransitionMetadata("MOVE_UPPER", "IDLE", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y && !IsAvailableMoveByInput; })));
		transList.Add(new FSMTransitionMetadata("MOVE_UPPER", "IDLE_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y && !IsAvailableMoveByInput; })));

		// Any idle or move state enters an attack state while attackAnimationTrigger, set in
		// RpcAttack, reports triggered; the same height rule picks the variant.
		transList.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y && attackAnimationTrigger.IsTriggered(); })));
		transList.Add(new FSMTransitionMetadata("MOVE", "ATTACK_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y && attackAnimationTrigger.IsTriggered(); })));
		transList.Add(new FSMTransitionMetadata("MOVE_UPPER", "ATTACK", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y && attackAnimationTrigger.IsTriggered(); })));
		transList.Add(new FSMTransitionMetadata("MOVE_UPPER", "ATTACK_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y && attackAnimationTrigger.IsTriggered(); })));

		transList.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y && attackAnimationTrigger.IsTriggered(); })));
		transList.Add(new FSMTransitionMetadata("IDLE", "ATTACK_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y && attackAnimationTrigger.IsTriggered(); })));
		transList.Add(new FSMTransitionMetadata("IDLE_UPPER", "ATTACK", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y && attackAnimationTrigger.IsTriggered(); })));
		transList.Add(new FSMTransitionMetadata("IDLE_UPPER", "ATTACK_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y && attackAnimationTrigger.IsTriggered(); })));

		// Only the transitions out of the attack states pass true as their last argument.
		transList.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y; }), true));
		transList.Add(new FSMTransitionMetadata("ATTACK", "IDLE_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y; }), true));
		transList.Add(new FSMTransitionMetadata("ATTACK_UPPER", "IDLE", new FSMTransitionCriteria(() => { return transform.position.y >= CurrentLookingPosition.y; }), true));
		transList.Add(new FSMTransitionMetadata("ATTACK_UPPER", "IDLE_UPPER", new FSMTransitionCriteria(() => { return transform.position.y < CurrentLookingPosition.y; }), true));

		return transList;
	}

	/// <summary>
	/// Order matters here. EndFireAnimation must run while the phase is still Fire so it can
	/// destroy the live swing. EndAttackAnimation sets guard steering, which the later assignment
	/// replaces with savedSteeringSpeed.
	/// </summary>
	public override void CancelCurrentAction()
	{
		EndFireAnimation();
		EndAttackAnimation();
		base.CancelCurrentAction();

		// Restarts the guard-up countdown, so Update raises the guard a full interval after the
		// cancel.
		guardUpTimer.Ratio = 0f;
		steeringSpeed = savedSteeringSpeed;

		InactivateGuard();
	}

	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();

		// Only clients that ran RpcAttack create a warning, so each peer removes its own copy.
		if(attackWarningObject)
		{
			attackWarningObject.Despawn();
			attackWarningObject = null;
		}
	}

	public void StartAttack()
	{
		if (isServer == false)
			return;

		// A second call during an attack is ignored, so attackDir and the warning are not replaced
		// in the middle of a swing.
		if (IsAttacking == false)
		{
			// Only y is set, to the dash distance; x starts at zero and RpcAttack widens both axes
			// on clients.
			Vector2 attackArea = new Vector2(0f, fireData.CalculateAttackDashDistance());

			IsAttacking = true;
			attackPhase = EMonsterAttackPhase.Ready;
			CanMove = false;
			// Example: the unit is at (0,0) looking at (3,4) with a dash distance of 2, so the
			// normalized direction (0.6,0.8) times 2 gives an attackDir of (1.2,1.6).
			NetworkattackDir = (CurrentLookingPosition - (Vector2)transform.position).normalized * attackArea.y;

			RpcAttack(attackArea);
		}
	}

	[ClientRpc]
	public void RpcAttack(Vector2 attackArea)
	{
		// Zero steering stops turning for the whole attack; EndAttackAnimation on the server sets
		// guard steering again.
		steeringSpeed = 0;

		attackAnimationTrigger.SetValue(true);

		if (showAttackWarning)
		{
			// With no CombatManager the warning always shows; otherwise CombatManager decides
			// whether this unit's warning is visible.
			if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
			{
				float angle = BratavexUtility.GetAngleFromVector(attackDir);
				Vector2 offset = fireData.GetProjectileSize(angle);

				// Example: a dash of 2 and a projectile size of (1,1.5) give a warning area of (1,
				// 2 + 0.75) = (1, 2.75).
				attackArea.x += offset.x;
				attackArea.y += offset.y * 0.5f;

				attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(attackPoint.position, attackArea, angle, attackWarningTime);
			}
		}
	}

	public void EndAttackAnimation()
	{
		if (isServer == false)
			return;

		if (IsAttacking)
		{
			IsAttacking = false;
			attackPhase = EMonsterAttackPhase.None;
			CanMove = true;

			steeringSpeed = guardSteeringSpeed;
		}
	}

	public void BeginFireAnimation()
	{
		if (isServer == false)
			return;

		// Only an armed attack in the Ready phase fires, so each StartAttack creates at most one
		// swing.
		if (attackPhase == EMonsterAttackPhase.Ready)
		{
			attackPhase = EMonsterAttackPhase.Fire;
			firingIntervalTimer.SetTimer(0);

			// The swing aims from attackPoint toward attackPoint plus attackDir, which is the
			// whole dash vector, and the callback stores the spawned projectile in currentSwing.
			fireData.CreateAttack(
				EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
				attackPoint.position, attackPoint.position + attackDir,
				0, (idx, obj) => { currentSwing = obj; });
		}
	}

	public void EndFireAnimation()
	{
		if (isServer == false)
			return;

		if (attackPhase == EMonsterAttackPhase.Fire)
		{
			// IsAttacking stays set here; EndAttackAnimation finishes the attack and restores
			// movement.
			attackPhase = EMonsterAttackPhase.EndOfAttack;

			if(currentSwing)
			{
				currentSwing.DestroySelf(false);
				currentSwing = null;
			}
		}
	}
}
