/*
 * A hovering eye monster whose server logic runs a melee dash that chains into a ranged shot,
 * while each client animates its pupil and shows attack warnings. Server-only entry points
 * (Attack, AttackRange, FireBulletAnimation, EndAttackAnimation) change state and push
 * CurrentAction and attackPhase to clients through ClientRpc setters. Update reads that state each
 * frame to drive timers, movement, hovering and firing. The animation transitions read the same
 * CurrentAction, attackPhase and attackDir values, so the visual sequence follows the networked
 * state. The melee flow runs from Attack through a wind-up delay, the dash and an end timer into
 * AttackRange, whose Fire phase Update turns into a bullet.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_SpikeEye : UnitAvatar
{
	public Unit_SpikeEye.ECurrentAction CurrentAction { get; private set; }

	protected override void Start()
	{
		base.Start();
		// Captures the pupil's authored height so later offsets are added to it rather than
		// accumulating.
		this.pupilBaseHeight = this.pupilObject.transform.localPosition.y;
		this.isFlapping = true;
	}

	protected override void Update()
	{
		base.Update();
		// The range warning line is re-aimed from the unit's current position each frame; once it
		// is no longer spawned the reference is dropped so this stops touching it.
		if (this.rangeAttackWarningInstance)
		{
			if (this.rangeAttackWarningInstance.IsSpawned)
			{
				Vector3 warningVector = (Vector3)this.CurrentLookingPosition - base.transform.position;
				// Line length is the distance to the look position clamped to 3..5, e.g. a target
				// 1 unit away gives a 3-unit line and one 8 units away a 5-unit line.
				this.rangeAttackWarningInstance.SetFromTo(base.transform.position, base.transform.position + warningVector.normalized * Mathf.Clamp(warningVector.magnitude, 3f, 5f));
			}
			else
			{
				this.rangeAttackWarningInstance = null;
			}
		}
		Vector3 vector = CurrentLookingPosition - (Vector2)base.transform.position;
		Vector3 normalized = vector.normalized;
		// The pupil is hidden while not flapping (after a heavy hit) and during the ranged attack,
		// and shown again only when both conditions have cleared.
		if (!this.isFlapping && this.pupilObject.activeSelf)
		{
			this.pupilObject.SetActive(false);
		}
		if (this.CurrentAction == Unit_SpikeEye.ECurrentAction.AttackRange)
		{
			if (this.pupilObject.activeSelf)
			{
				this.pupilObject.SetActive(false);
			}
		}
		else if (!this.pupilObject.activeSelf && this.isFlapping)
		{
			this.pupilObject.SetActive(true);
		}
		if (this.IsInBattle)
		{
			// The pupil slides up to 0.125 toward the look position, scaled by distance up to 3: a
			// target 1.5 away gives 0.0625. The vertical part is then halved and the horizontal
			// part flipped by facing direction.
			Vector3 vector2 = normalized * 0.125f * (Mathf.Clamp(vector.magnitude, 0f, 3f) / 3f);
			vector2.y *= 0.5f;
			vector2.x *= (float)this.TopdownRigidbody.Direction;
			this.pupilObject.transform.localPosition = new Vector3(0f, this.pupilBaseHeight) + vector2;
		}
		else
		{
			this.pupilObject.transform.localPosition = new Vector3(0f, this.pupilBaseHeight);
		}
		// isMeleeAttackMoving is a SyncVar, so clients also spawn the trail silhouettes, one per
		// 0.2 s timer tick, while only the server moves the body.
		if (this.isMeleeAttackMoving)
		{
			if (this.meleeAttackTrailFxTimer.Update(Time.deltaTime))
			{
				SilhouetteFx.Pool.Spawn(this.TopdownActor.bodyRenderer.transform.position).SetSprite(this.TopdownActor.bodyRenderer.sprite, Color.white, base.transform.localScale, 0.4f);
			}
			if (base.isServer)
			{
				// meleeAttackDirection has length 3, so with the default speed of 15 the dash
				// covers 45 units per second.
				this.TopdownRigidbody.RequestMove(this.meleeAttackMovementSpeed * Time.deltaTime * this.meleeAttackDirection);
			}
		}
		if (base.isServer)
		{
			if (this.isFlapping)
			{
				// While airborne the external force decays toward zero by the rigidbody's drag
				// each frame.
				if (!this.TopdownRigidbody.IsGrounded)
				{
					this.TopdownRigidbody.SetExternalForce(Vector2.MoveTowards(this.TopdownRigidbody.ExternalForce, Vector2.zero, this.TopdownRigidbody.ExternalForceDrag * Time.deltaTime), false);
				}
				float yPosition = this.TopdownRigidbody.YPosition;
				float num = this.targetHeight - yPosition;
				// Vertical velocity is set to the remaining height gap with gravity disabled, so
				// the unit eases toward targetHeight: at height 0.1 with the default 0.3 it rises
				// at 0.2. A knocked-down eye instead falls under gravity scale 1.
				this.TopdownRigidbody.SetGravityVelocityAndScale(num, 0f);
			}
			else
			{
				this.TopdownRigidbody.SetGravityScale(1f);
			}
			if (this.CurrentAction == Unit_SpikeEye.ECurrentAction.Attack)
			{
				// Melee proceeds only while the phase is None or Fire. The first stage waits for
				// the wind-up delay, then starts the dash and spawns the melee hit, keeping the
				// spawned projectile in swing so it can be despawned later.
				if (this.attackPhase == EMonsterAttackPhase.None || this.attackPhase == EMonsterAttackPhase.Fire)
				{
					if (!this.isMeleeAttackMoving)
					{
						if (this.meleeAttackDelay.Update(Time.deltaTime))
						{
							this.RpcSetAttackPhase(EMonsterAttackPhase.Ready);
							this.isMeleeAttackMoving = true;
							this.meleeFireData.CreateAttack(EDamageFromType.DirectAttack, this.RequestStandardDamage(), "BasicAttack", false, this, base.transform.position, this.CurrentLookingPosition, 0.3f, delegate(int idx, ProjectileBase obj)
							{
								this.swing = obj;
							}, null, 1f, null, false, 0f, 1f, 0);
						}
						return;
					}
					// After the end timer the melee hit is removed and the dash stops, then
					// AttackRange starts the ranged stage.
					if (this.meleeAttackEndTimer.Update(Time.deltaTime))
					{
						if (this.swing)
						{
							this.swing.Despawn();
							this.swing = null;
						}
						this.isMeleeAttackMoving = false;
						this.AttackRange();
					}
					return;
				}
			}
			else if (this.CurrentAction == Unit_SpikeEye.ECurrentAction.AttackRange && this.attackPhase == EMonsterAttackPhase.Fire)
			{
				// Reached once FireBulletAnimation has set Fire; sending EndOfAttack to clients
				// lets the FIRING states advance to ENDATTACK.
				this.RpcSetAttackPhase(EMonsterAttackPhase.EndOfAttack);
				this.RpcCreateAttackFx(normalized);
				// The bullet starts 0.5 along the look direction at height targetHeight + 0.4375,
				// matching the muzzle effect from RpcCreateAttackFx.
				this.fireData.CreateAttack(EDamageFromType.DirectAttack, this.RequestStandardDamage(), "BasicAttack", false, this, base.transform.position + normalized * 0.5f, this.CurrentLookingPosition, this.targetHeight + 0.4375f, null, null, 1f, null, false, 0f, 1f, 0);
			}
		}
	}

	[ClientRpc]
	public void RpcCreateAttackFx(Vector3 lookDir)
	{
		// Offset and body height use the same 0.5 and 0.4375 as the server's bullet so the flash
		// lines up with it.
		SpriteFx.Pool.Spawn(this.attackFxPrefab, base.transform.position + lookDir * 0.5f, null).SetBodyYPos(this.TopdownActor.YPos + 0.4375f);
	}

	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		// Cancelling clears the melee warning and, on the server, the melee hit and networked
		// state, then restores the aiming that Attack turned off.
		this.EndAttackAnimation();
		this.lookAtAimedDir = true;
	}

	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();
		// Runs on each client: removes any range warning and resets action and phase locally
		// without waiting for the setter RPCs.
		if (this.rangeAttackWarningInstance != null)
		{
			this.rangeAttackWarningInstance.Despawn();
			this.rangeAttackWarningInstance = null;
		}
		this.CurrentAction = Unit_SpikeEye.ECurrentAction.None;
		this.attackPhase = EMonsterAttackPhase.None;
	}

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> list = base.SetAnimationTransition();
		// Ranged attack animations branch on attackDir from GetCurrentAimedDir: 0 picks ATTACK, 2
		// ATTACK_SIDE, 1 ATTACK_UPPER; each FIRING state waits for EndOfAttack.
		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => this.CurrentAction == Unit_SpikeEye.ECurrentAction.AttackRange && this.attackDir == 0), false));
		list.Add(new FSMTransitionMetadata("ATTACK", "FIRING", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("FIRING", "ENDATTACK", new FSMTransitionCriteria(() => this.attackPhase == EMonsterAttackPhase.EndOfAttack), false));
		list.Add(new FSMTransitionMetadata("ENDATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK_SIDE", new FSMTransitionCriteria(() => this.CurrentAction == Unit_SpikeEye.ECurrentAction.AttackRange && this.attackDir == 2), false));
		list.Add(new FSMTransitionMetadata("ATTACK_SIDE", "FIRING_SIDE", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("FIRING_SIDE", "ENDATTACK_SIDE", new FSMTransitionCriteria(() => this.attackPhase == EMonsterAttackPhase.EndOfAttack), false));
		list.Add(new FSMTransitionMetadata("ENDATTACK_SIDE", "IDLE", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK_UPPER", new FSMTransitionCriteria(() => this.CurrentAction == Unit_SpikeEye.ECurrentAction.AttackRange && this.attackDir == 1), false));
		list.Add(new FSMTransitionMetadata("ATTACK_UPPER", "FIRING_UPPER", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("FIRING_UPPER", "ENDATTACK_UPPER", new FSMTransitionCriteria(() => this.attackPhase == EMonsterAttackPhase.EndOfAttack), false));
		list.Add(new FSMTransitionMetadata("ENDATTACK_UPPER", "IDLE", new FSMTransitionCriteria(() => true), true));
		// The melee animation loops until CurrentAction leaves Attack, either when
		// RpcStartAttackRange switches it to AttackRange or when the attack ends.
		list.Add(new FSMTransitionMetadata("IDLE", "MELEE", new FSMTransitionCriteria(() => this.CurrentAction == Unit_SpikeEye.ECurrentAction.Attack), false));
		list.Add(new FSMTransitionMetadata("MELEE", "MELEE_LOOP", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("MELEE_LOOP", "MELEE_STOP", new FSMTransitionCriteria(() => this.CurrentAction != Unit_SpikeEye.ECurrentAction.Attack), false));
		list.Add(new FSMTransitionMetadata("MELEE_STOP", "IDLE", new FSMTransitionCriteria(() => true), true));
		return list;
	}

	public int GetCurrentAimedDir()
	{
		Vector3 normalized = (CurrentLookingPosition - (Vector2)base.transform.position).normalized;
		// Buckets the absolute angle of the look direction: above 140 returns 0, below 40 returns
		// 1, and anything from 40 to 140 (e.g. 90) returns 2.
		if (140f < Mathf.Abs(BratavexUtility.GetAngleFromVector(normalized)))
		{
			return 0;
		}
		if (40f > Mathf.Abs(BratavexUtility.GetAngleFromVector(normalized)))
		{
			return 1;
		}
		return 2;
	}

	public override void OnStartHitFeedback(int hitLevel)
	{
		base.OnStartHitFeedback(hitLevel);
		// Only hits above level 1 stop flapping, which drops the eye under gravity and hides the
		// pupil until OnStopHitFeedback.
		if (hitLevel > 1)
		{
			this.isFlapping = false;
		}
	}

	public override void OnStopHitFeedback()
	{
		base.OnStopHitFeedback();
		this.isFlapping = true;
	}

	public void AttackRange()
	{
		// Server-only and valid only as the follow-up to a melee Attack; it re-aims at
		// AimedPosition before clients compute attackDir from the look position.
		if (!base.isServer)
		{
			return;
		}
		if (this.CurrentAction != Unit_SpikeEye.ECurrentAction.Attack)
		{
			return;
		}
		this.lookAtAimedDir = true;
		this.ForceAimToPosition(this.AimedPosition);
		this.RpcSetAttackPhase(EMonsterAttackPhase.Ready);
		this.RpcStartAttackRange();
	}

	[ClientRpc]
	public void RpcStartAttackRange()
	{
		this.CurrentAction = Unit_SpikeEye.ECurrentAction.AttackRange;
		this.attackDir = this.GetCurrentAimedDir();
		// The warning is shown when there is no CombatManager or it allows warnings for this unit;
		// it lasts attackWarningTime.
		if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			Vector3 vector = (Vector3)this.CurrentLookingPosition - base.transform.position;
			this.rangeAttackWarningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(base.transform.position, base.transform.position + vector.normalized * Mathf.Clamp(vector.magnitude, 3f, 5f), AOEWarningFactory.HostileWarningColor, this.attackWarningTime);
		}
	}

	public void FireBulletAnimation()
	{
		if (!base.isServer)
		{
			return;
		}
		// Update's server branch waits for Fire before it spawns the bullet.
		this.RpcSetAttackPhase(EMonsterAttackPhase.Fire);
	}

	public void Attack()
	{
		if (!base.isServer)
		{
			return;
		}
		// Ignored unless the unit is idle, so a call during either stage has no effect.
		if (this.CurrentAction != Unit_SpikeEye.ECurrentAction.None)
		{
			return;
		}
		this.lookAtAimedDir = false;
		this.CanMove = false;
		this.attackPhase = EMonsterAttackPhase.Ready;
		// Both melee timers are zeroed so the wind-up and dash durations count from this call.
		this.meleeAttackDelay.Ratio = 0f;
		this.meleeAttackEndTimer.Ratio = 0f;
		// The unit vector to the look position scaled by 3; it drives the dash and also sizes and
		// orients the melee warning.
		this.meleeAttackDirection = (CurrentLookingPosition - (Vector2)base.transform.position).normalized * 3f;
		this.RpcCreateAttackWarning(this.meleeAttackDirection);
		this.RpcSetCurrentAction(Unit_SpikeEye.ECurrentAction.Attack);
	}

	[ClientRpc]
	private void RpcCreateAttackWarning(Vector2 attackDir)
	{
		// Any earlier melee warning is despawned before a new one is created, so this unit holds a
		// single warning reference.
		if (this.attackWarningObject)
		{
			if (this.attackWarningObject.IsSpawned)
			{
				this.attackWarningObject.Despawn();
			}
			this.attackWarningObject = null;
		}
		if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			// The warning's length covers the dash plus half the hit's height, and its width is
			// the hit's width: with defaults that is 15 * 1 plus half the projectile height. It
			// lasts meleeAttackDelay.time, the wind-up.
			Vector2 vector = new Vector2(0f, this.meleeAttackMovementSpeed * this.meleeAttackWarningSize);
			float angleFromVector = BratavexUtility.GetAngleFromVector(attackDir);
			Vector2 projectileSize = this.meleeFireData.GetProjectileSize(angleFromVector);
			vector.x += projectileSize.x;
			vector.y += projectileSize.y * 0.5f;
			this.attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(base.transform.position, vector, angleFromVector, this.meleeAttackDelay.time, 0.5f, AOEWarningFactory.HostileWarningColor);
		}
	}

	public void EndAttackAnimation()
	{
		// The movement lock and the melee warning are released on every copy; the remaining steps
		// run only on the server.
		this.CanMove = true;
		if (this.attackWarningObject)
		{
			if (this.attackWarningObject.IsSpawned)
			{
				this.attackWarningObject.Despawn();
			}
			this.attackWarningObject = null;
		}
		if (!base.isServer)
		{
			return;
		}
		if (this.swing != null)
		{
			this.swing.Despawn();
			this.swing = null;
		}
		this.isMeleeAttackMoving = false;
		this.RpcSetCurrentAction(Unit_SpikeEye.ECurrentAction.None);
		this.RpcSetAttackPhase(EMonsterAttackPhase.None);
		// -1 matches none of the ranged FSM branches (0, 1, 2).
		this.attackDir = -1;
	}

	[ClientRpc]
	public void RpcSetAttackPhase(EMonsterAttackPhase value)
	{
		this.attackPhase = value;
	}

	[ClientRpc]
	public void RpcSetCurrentAction(Unit_SpikeEye.ECurrentAction value)
	{
		this.CurrentAction = value;
	}

	public GameObject attackFxPrefab;

	/// <summary>
	/// Overwritten in Start with the pupil's actual local height.
	/// </summary>
	private float pupilBaseHeight = 0.53125f;

	[Header("Flapping")]
	public float targetHeight = 0.3f;

	[Header("Pupil")]
	public GameObject pupilObject;

	private bool isFlapping;

	[Header("Bullet")]
	public NewWeaponFireData fireData;

	[Header("Melee")]
	public NewWeaponFireData meleeFireData;

	public float meleeAttackMovementSpeed = 15f;

	public Timer meleeAttackDelay = new Timer(1.5f);

	public Timer meleeAttackEndTimer = new Timer(1f);

	public Timer meleeAttackTrailFxTimer = new Timer(0.2f);

	/// <summary>
	/// Set by Attack to length 3 toward the look position at attack start.
	/// </summary>
	private Vector3 meleeAttackDirection = Vector2.zero;

	/// <summary>
	/// Melee hit spawned at dash start; despawned when the dash ends or the attack is cancelled.
	/// </summary>
	private ProjectileBase swing;

	private UI_AOEWarning_MeleeAttackLine attackWarningObject;

	[SyncVar]
	public bool isMeleeAttackMoving;

	[Header("공격 경고 시간")]
	public float attackWarningTime = 0.5f;

	/// <summary>
	/// -1 means no ranged direction has been chosen; otherwise it holds 0, 1 or 2 from
	/// GetCurrentAimedDir.
	/// </summary>
	private int attackDir = -1;

	public float meleeAttackWarningSize = 1f;

	private UI_AOEWarning_RangeAttackLine rangeAttackWarningInstance;

	/// <summary>
	/// None is idle, Attack covers the melee wind-up and dash, and AttackRange covers the follow-up
	/// shot.
	/// </summary>
	public enum ECurrentAction
	{
		None,
		Attack,
		AttackRange
	}
}
