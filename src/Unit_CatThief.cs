/*
 * Runs a simpler leap-and-strike attack for a cat enemy. JumpAttack launches the unit toward its
 * look position with reduced gravity, and a ClientRpc starts the jump animation and a warning line
 * on clients. Update moves the airborne body while isAttackingServerside is set, and the state
 * machine goes from JUMP to ATTACK on landing. The attack animation spawns one swing projectile
 * from attackPoint and keeps it until firing ends. On the server, EndAttackAnimation restores
 * gravity, steering and movement, and cancelling goes through the same end methods.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_CatThief : UnitAvatar
{
	public WeaponShoulder shoulder;
	public Transform       attackPoint;

	public NewWeaponFireData fireData;
	/// <summary>
	/// Stops JumpAttack from starting again mid-attack; EndAttackAnimation clears it on the server.
	/// </summary>
	public bool              isAttackingServerside;

	private ProjectileBase           currentSwing;
	/// <summary>
	/// Drives the IDLE/MOVE to JUMP transitions. RpcJump sets it, and it is cleared when the attack
	/// animation begins or the action is cancelled.
	/// </summary>
	private bool                     jumpingAnimation;
	private readonly List<CombatBehaviour> hit = new List<CombatBehaviour>();
	private          Vector3               attackDir   = Vector3.zero;
	public           float                 jumpTime      = 2.0f;
	public           float                 jumpMaxDistance = 5.0f;
	public           float                 jumpAttackGravityScale = 0.5f;
	/// <summary>
	/// Example: a look target 4 units away gives a distance of 3; with jumpTime 2 this is 1.5 units
	/// per second.
	/// </summary>
	private          Vector3               jumpVelocity = Vector3.zero;
	private          float                       saveGravityScale;
	private          UI_AOEWarning_RangeAttackLine warningInstance;

	[Header("공격 경고")]
	public float attackWarningTime = 1.5f;

	protected override void Awake()
	{
		base.Awake();
		saveGravityScale = TopdownRigidbody.gravityScale;
	}

	protected override void Update()
	{
		base.Update();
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

		if (shoulder)
		{
			float angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
			shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
		}

		// Drift is applied only while airborne, so it stops on landing even before
		// EndAttackAnimation clears the flag.
		if (isAttackingServerside && !TopdownRigidbody.IsGrounded)
		{
			if (transformAuthority)
			{
				TopdownRigidbody.RequestMove(Time.deltaTime * jumpVelocity);
			}
		}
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

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		var t = base.SetAnimationTransition();
		t.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
		t.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => IsAvailableMoveByInput == false)));

		t.Add(new FSMTransitionMetadata("MOVE", "JUMP", new FSMTransitionCriteria(() => jumpingAnimation)));
		t.Add(new FSMTransitionMetadata("IDLE", "JUMP", new FSMTransitionCriteria(() => jumpingAnimation)));

		t.Add(new FSMTransitionMetadata("JUMP", "ATTACK", new FSMTransitionCriteria(() => TopdownRigidbody.IsGrounded)));
		t.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));
		return t;
	}

	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		// Only gravity is restored here. The flag, steering and movement are reset by
		// EndAttackAnimation, which OnRpcCancelCurrentAction calls.
		if (isAttackingServerside && isServer)
		{
			TopdownRigidbody.SetGravityScale(saveGravityScale);
		}
	}

	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();
		EndFireAnimation();
		EndAttackAnimation();
		jumpingAnimation = false;
		if (warningInstance != null)
		{
			warningInstance.Despawn();
			warningInstance = null;
		}
	}

	/// <summary>
	/// The distance is the look distance minus 1, clamped to the range 0 to jumpMaxDistance. The
	/// upward speed is the scaled gravity times half of jumpTime, so the unit comes back down after
	/// about jumpTime.
	/// </summary>
	public void JumpAttack()
	{
		if (!isAttackingServerside)
		{
			isAttackingServerside = true;
			steeringSpeed         = 0.2f;
			CanMove               = false;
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

			jumpVelocity = delta.normalized * (jumpDistance / jumpTime);

			float launchSpeed = -(TopdownRigidbody.Gravity * jumpAttackGravityScale) * jumpTime * 0.5f;
			TopdownRigidbody.SetGravityVelocityAndScale(-launchSpeed, jumpAttackGravityScale);

			RpcJump(jumpVelocity);
		}
	}

	[ClientRpc]
	private void RpcJump(Vector3 jumpVelocity)
	{
		jumpingAnimation = true;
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
				transform.position + jumpVelocity.normalized * 2,
				AOEWarningFactory.HostileWarningColor,
				attackWarningTime);
		}
	}

	public void BeginAttackAnimation()
	{
		// Clearing the flag stops the JUMP transitions from firing again once ATTACK returns to
		// IDLE.
		if (jumpingAnimation)
		{
			jumpingAnimation = false;
		}
		
		// A 3-unit vector toward the look position, used as the swing's end point.
		attackDir       = (Vector3)((CurrentLookingPosition - (Vector2)transform.position).normalized * 3);
		steeringSpeed   = 0;
	}

	public void EndAttackAnimation()
	{
		// Only the server changes state here; on clients the call does nothing.
		if (isServer && isAttackingServerside)
		{
			isAttackingServerside = false;

			if (isServer)
			{
				TopdownRigidbody.SetGravityScale(saveGravityScale);
			}
			steeringSpeed         = 1;
			CanMove               = true;
		}
	}

	public void BeginFireAnimation()
	{
		if (isServer)
		{
			// hit is cleared for each swing and passed as sharedTarget. The created projectile is
			// kept in currentSwing so that EndFireAnimation can destroy it.
			hit.Clear();
			fireData.CreateAttack(EDamageFromType.DirectAttack,
			                      RequestStandardDamage(), "BasicAttack", false, this, attackPoint.position, attackPoint.position + attackDir, 0f,
			                      onCreateAttack: (idx, obj) => { currentSwing = obj; },
			                      sharedTarget: hit);
		}
	}

	public void EndFireAnimation()
	{
		if (isServer)
		{
			// Removes the swing projectile at the end of the fire window, so it exists only
			// between the two calls.
			if (currentSwing)
			{
				currentSwing.DestroySelf(false);
				currentSwing = null;
			}
		}
	}
}
