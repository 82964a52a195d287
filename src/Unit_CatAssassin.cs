/*
 * Drives a cat enemy's leap attack. The server launches the unit toward its look position with
 * reduced gravity and counts its time in the air. Near the end of the leap it triggers a shuriken
 * volley. Timing flows through attackPhase and jumpTimer in Update, and ClientRpcs copy IsJumping
 * and the attack trigger to clients so the animation state machine can move from JUMP to ATTACK.
 * BeginAttackAnimation kicks the unit back and BeginFireAnimation spawns the fan of projectiles.
 * Landing or cancelling restores the saved gravity scale, resets the phase and gives movement
 * back.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_CatAssassin : UnitAvatar
{
	public WeaponShoulder shoulder;
	public Transform       attackPoint;

	public NewWeaponFireData fireData;
	public int               shurikenCount = 4;

	/// <summary>
	/// Set on every client by RpcFireShurikenAnimation and read by the JUMP to ATTACK transition.
	/// </summary>
	private Trigger attackAnimationTrigger = new Trigger();

	private readonly List<CombatBehaviour> hit = new List<CombatBehaviour>();
	/// <summary>
	/// A 3-unit vector toward the look position, set in BeginAttackAnimation and drawn as a gizmo.
	/// </summary>
	private          Vector3               attackDir = Vector3.zero;

	public  float   jumpTime              = 2.0f;
	public  float   jumpMaxDistance       = 5.0f;
	public  float   jumpAttackGravityScale = 0.5f;
	/// <summary>
	/// Horizontal drift applied on each airborne frame. Example: a target 4 units away gives a
	/// distance of 3, and with jumpTime 2 a speed of 1.5 per second.
	/// </summary>
	private Vector3 moveVelocityWhenJumping = Vector3.zero;
	public  bool    IsAttackingServerside { get; private set; }

	public bool IsJumping { get; private set; }

	private bool  isJumpAttackChance;
	private float jumpTimer;
	/// <summary>
	/// Captured in Awake so that landing or cancelling can undo the reduced jump gravity.
	/// </summary>
	private float saveGravityScale;

	[Header("공격 경고")]
	private UI_AOEWarning_RangeAttackLine warningInstance;

	protected override void Awake()
	{
		base.Awake();
		saveGravityScale = TopdownRigidbody.gravityScale;
	}

	protected override void Update()
	{
		base.Update();
		if (shoulder)
		{
			float angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
			shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
		}

		if (warningInstance)
		{
			if (warningInstance.IsSpawned)
			{
				Vector3 dir = (Vector3)CurrentLookingPosition - transform.position;
				warningInstance.SetFromTo(transform.position, transform.position + dir.normalized * 2);
			}
			else
			{
				warningInstance = null;
			}
		}

		if (isServer)
		{
			// 점프하고 있는 동안 Timer가 증가함 (서버에서만)
			if (IsJumping)
			{
				jumpTimer += Time.deltaTime;

				// With jumpTime 2 the phase becomes Ready after 0.3 seconds and the shuriken
				// animation is triggered at 1.5 seconds. This happens once, because
				// isJumpAttackChance is cleared.
				if (attackPhase == EMonsterAttackPhase.None)
				{
					if (jumpTimer >= jumpTime * 0.15f)
					{
						attackPhase = EMonsterAttackPhase.Ready;
					}
				}
				else
				{
					if (isJumpAttackChance && jumpTimer >= jumpTime * 0.75f)
					{
						isJumpAttackChance = false;
						RpcFireShurikenAnimation();
					}
				}

				if (!TopdownRigidbody.IsGrounded)
				{
					// Only the side with transform authority applies the horizontal drift.
					if(transformAuthority)
					{
						TopdownRigidbody.RequestMove(moveVelocityWhenJumping * Time.deltaTime);
					}
				}
				else
				{
					// Landing ends the leap: it clears IsJumping on clients, restores gravity,
					// resets the phase so a later leap can fire again, and returns movement.
					RpcSetJump(false);
					TopdownRigidbody.SetGravityScale(saveGravityScale);
					attackPhase = EMonsterAttackPhase.None;

					if (IsAttackingServerside)
					{
						IsAttackingServerside = false;
						CanMove = true;
					}
				}
			}
		}
	}

	[ClientRpc]
	public void RpcFireShurikenAnimation()
	{
		attackAnimationTrigger.SetValue(true);
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		if (fireData && attackPoint)
		{
			fireData.DrawGizmos(attackPoint.position);
		}

		GizmosExtensions.DrawArrowLine(attackPoint.position, attackPoint.position + attackDir);
	}

	/// <summary>
	/// IDLE or MOVE go to JUMP while IsJumping, then to ATTACK when the shuriken trigger fires,
	/// then back to IDLE on landing.
	/// </summary>
	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		var transitions = base.SetAnimationTransition();
		transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
		transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => IsAvailableMoveByInput == false)));

		transitions.Add(new FSMTransitionMetadata("MOVE", "JUMP", new FSMTransitionCriteria(() => IsJumping)));
		transitions.Add(new FSMTransitionMetadata("IDLE", "JUMP", new FSMTransitionCriteria(() => IsJumping)));

		transitions.Add(new FSMTransitionMetadata("JUMP", "ATTACK", new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered())));
		transitions.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => TopdownRigidbody.IsGrounded), true));
		return transitions;
	}

	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		// Restores full steering, which JumpAttack lowers to 0.2 and BeginAttackAnimation sets to
		// 0.
		steeringSpeed = 1;
		if (IsAttackingServerside)
		{
			IsAttackingServerside = false;
			CanMove               = true;
		}
	}

	[ClientRpc]
	public void RpcSetJump(bool value)
	{
		IsJumping = value;
	}

	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();
		// Runs on clients and the server; on the server an active jump is also ended and gravity
		// is restored.
		if (warningInstance != null)
		{
			warningInstance.Despawn();
			warningInstance = null;
		}

		if (isServer)
		{
			if (IsJumping)
			{
				RpcSetJump(false);
				TopdownRigidbody.SetGravityScale(saveGravityScale);
			}
		}

		EndFireAnimation();
		attackPhase = EMonsterAttackPhase.None;
	}

	/// <summary>
	/// Ignored while an attack is already running. The jump distance is the look distance minus 1,
	/// clamped to the range 0 to jumpMaxDistance.
	/// </summary>
	public void JumpAttack()
	{
		if (!IsAttackingServerside)
		{
			IsAttackingServerside = true;
			CanMove               = false;
			steeringSpeed         = 0.2f;
			Vector2 delta  = CurrentLookingPosition - (Vector2)transform.position;
			float   jumpDistance = delta.magnitude - 1;
			if (jumpDistance <= 0)
			{
				jumpDistance = 0;
			}

			if (jumpDistance >= jumpMaxDistance)
			{
				jumpDistance = jumpMaxDistance;
			}

			moveVelocityWhenJumping = delta.normalized * (jumpDistance / jumpTime);


			isJumpAttackChance = true;
			jumpTimer          = 0f;

			// The upward speed is the scaled gravity times half of jumpTime, so under that
			// constant gravity the unit comes back down after about jumpTime.
			float launchSpeed = -(TopdownRigidbody.Gravity * jumpAttackGravityScale) * jumpTime * 0.5f;
			TopdownRigidbody.SetGravityVelocityAndScale(-launchSpeed, jumpAttackGravityScale);

			RpcSetJump(true);
			RpcStartJump(delta);
		}
	}

	[ClientRpc]
	private void RpcStartJump(Vector2 delta)
	{
		if (warningInstance != null)
		{
			warningInstance.Despawn();
			warningInstance = null;
		}

		// 보이는 자에게만 경고가 표시됩니다
		if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(
				transform.position,
				transform.position + (Vector3)delta.normalized * 2,
				AOEWarningFactory.HostileWarningColor,
				jumpTime * 0.75f);
		}
	}

	public void BeginAttackAnimation()
	{
		if (!isServer)
		{
			return;
		}

		// Only the server adjusts the leap here.
		attackDir       = (Vector3)((CurrentLookingPosition - (Vector2)transform.position).normalized * 3);
		steeringSpeed   = 0;

		// Gives a fresh upward kick of 0.4 of the scaled gravity. The drift is reversed at 65%
		// speed, so 1.5 forward becomes 0.975 backward.
		float kickSpeed = -(TopdownRigidbody.Gravity * TopdownRigidbody.gravityScale) * 0.4f;
		TopdownRigidbody.SetGravityVelocity(-kickSpeed);

		moveVelocityWhenJumping *= -0.65f;
	}

	public void BeginFireAnimation()
	{
		// Fires only when the phase is None or Ready; a phase of Fire or EndOfAttack skips the
		// throw. EndFireAnimation moves Fire to EndOfAttack.
		if (attackPhase == EMonsterAttackPhase.None || attackPhase == EMonsterAttackPhase.Ready)
		{
			// Landing and cancelling reset the phase to None.
			attackPhase = EMonsterAttackPhase.Fire;
			if (isServer)
			{
				hit.Clear();

				// The fan is centred on the angle of the reversed look direction.
				float angle = BratavexUtility.GetAngleFromVector(-(CurrentLookingPosition - (Vector2)transform.position).normalized);
				if (fireData != null)
				{
					// Spawn points are spread over 120 degrees. With 4 shurikens the step is 40,
					// which gives offsets of -60, -20, 20 and 60. Each shot is aimed at the look
					// position.
					float spreadAngle = 120f / (shurikenCount - 1);
					for (int i = 0; i < shurikenCount; i++)
					{
						fireData.CreateAttack(EDamageFromType.DirectAttack,
							RequestStandardDamage(), "BasicAttack", false, this,
							transform.position + BratavexUtility.GetVector3FromAngle(angle + -60 + spreadAngle * i),
							CurrentLookingPosition, TopdownActor.YPos);
					}
				}
			}
		}
	}

	public void EndFireAnimation()
	{
		if (attackPhase == EMonsterAttackPhase.Fire)
		{
			attackPhase = EMonsterAttackPhase.EndOfAttack;
		}
	}

	public void CreateCastCircle()
	{
		// Spawns the curse casting circle at the unit. If the circle has an override animation
		// transition, its EndRequest flag is set.
		var instance = SpriteFx.Pool.Spawn(ActiveSkillDatabase.FindCastingCircleByClass(EMagicClass.Curse), transform.position + new Vector3(0, 0.001f));
		instance.SetBodyYPos(TopdownActor.CenterYPos);
		if (instance.overrideAnimationTransition)
		{
			(instance.overrideAnimationTransition as SpriteFxAnimation_MagicCircle).EndRequest = true;
		}
	}
}
