/*
 * Drives a unit with two actions: a jump, and a thrown projectile that must come back to be
 * caught. The server owns timing, invulnerability, speed and the projectile. Clients play
 * triggers, warning lines, camera shake, sound and catch effects through RPCs. The public step
 * methods share flags that later steps read. For example, EndJumpAnimation restores speed only if
 * Landing ran, and the server catch in Update needs CatchReady. The animation graph advances on
 * client triggers and on the synced projectile reference turning null.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Unit_FanaticDemonBoomerang : UnitAvatar
{
	[Header("Demon")]
	public StudioEventEmitter selfJumpLandingSound;

	public GameObject bulletPrefab;

	public GameObject bulletCatchFxPrefab;

	public Transform catchFxPoint;

	private Trigger jumpTrigger = new Trigger();

	private Trigger attackTrigger = new Trigger();

	/// <summary>
	/// Landing subtracts this from the speed multiplier, and it is added back once, by
	/// EndJumpAnimation or CancelCurrentAction, both gated on isLanding; for example 1.0 drops to
	/// 0.5 on landing and returns to 1.0.
	/// </summary>
	private float landingMoveSpeedMultipler = 0.5f;

	public float attackWarningTime = 0.8f;

	public Vector2 warningSize = new Vector2(1.5f, 8f);

	/// <summary>
	/// Synced copy of the thrown projectile, so clients can see when the server clears it; the
	/// IDLE_EMPTY to CATCH transition waits for it to read null.
	/// </summary>
	[SyncVar]
	public GameObject curBulletObj;

	private Bullet curBullet;

	private UI_AOEWarning_MeleeAttackLine attackWarningObject;

	/// <summary>
	/// Set by JumpUp and cleared by EndJump on the server; MoveUpdate applies movement only while
	/// it is set.
	/// </summary>
	private bool isJumpUp;

	private bool isLanding;

	/// <summary>
	/// Set by CatchReady and cleared by EndAttackAnimation; until it is set, a projectile passing
	/// within 1 unit is not caught.
	/// </summary>
	private bool isCatchReady;

	public bool IsJumping { get; private set; }

	public bool IsAttacking { get; private set; }

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> list = base.SetAnimationTransition();
		list.Add(new FSMTransitionMetadata("IDLE", "JUMPREADY", new FSMTransitionCriteria(() => jumpTrigger.IsTriggered()), leaveTrigger: false));
		list.Add(new FSMTransitionMetadata("JUMPREADY", "JUMP", new FSMTransitionCriteria(() => true), leaveTrigger: true));
		list.Add(new FSMTransitionMetadata("JUMP", "JUMPEND", new FSMTransitionCriteria(() => true), leaveTrigger: true));
		list.Add(new FSMTransitionMetadata("JUMPEND", "IDLE", new FSMTransitionCriteria(() => true), leaveTrigger: true));
		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => attackTrigger.IsTriggered()), leaveTrigger: false));
		list.Add(new FSMTransitionMetadata("ATTACK", "IDLE_EMPTY", new FSMTransitionCriteria(() => true), leaveTrigger: true));
		// The animation stays here while the projectile is in flight and moves on once
		// curBulletObj reads null.
		list.Add(new FSMTransitionMetadata("IDLE_EMPTY", "CATCH", new FSMTransitionCriteria(() => curBulletObj == null), leaveTrigger: false));
		list.Add(new FSMTransitionMetadata("CATCH", "IDLE", new FSMTransitionCriteria(() => true)));
		return list;
	}

	protected override void Update()
	{
		base.Update();
		// Keeps the warning line aimed at the current look target each frame, and drops the
		// reference once the warning has despawned on its own.
		if ((bool)attackWarningObject)
		{
			if (attackWarningObject.IsSpawned)
			{
				Vector2 vector = CurrentLookingPosition - (Vector2)base.transform.position;
				attackWarningObject.SetAngle(BratavexUtility.GetAngle(vector));
			}
			else
			{
				attackWarningObject = null;
			}
		}
		// Server-side catch: the projectile is despawned once it returns within 1 unit while the
		// attack runs and catching is enabled; clearing curBulletObj lets clients' animation reach
		// CATCH.
		if (base.isServer && IsAttacking && (bool)curBullet && isCatchReady && (curBullet.transform.position - base.transform.position).magnitude < 1f)
		{
			curBullet.Despawn();
			curBullet = null;
			curBulletObj = null;
		}
	}

	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		// IsJumping is cleared only outside the airborne phase, and the landing penalty is
		// refunded before isLanding is reset, so EndJumpAnimation cannot refund it a second time.
		if (IsJumping)
		{
			if (!isJumpUp)
			{
				IsJumping = false;
			}
			if (isLanding)
			{
				NetworkmoveSpeedMultiplier = moveSpeedMultiplier + landingMoveSpeedMultipler;
			}
			isLanding = false;
		}
		EndAttackAnimation();
		if ((bool)curBullet)
		{
			// The in-flight projectile is destroyed, so a cancelled attack cannot be followed by a
			// catch.
			curBullet.DestroySelf();
		}
		curBullet = null;
		if ((bool)attackWarningObject)
		{
			attackWarningObject.Despawn();
			attackWarningObject = null;
		}
		jumpTrigger.SetValue(false);
	}

	public void StartJump()
	{
		IsJumping = true;
		isLanding = false;
		isJumpUp = false;
		if (base.isServer)
		{
			RpcStartJump();
		}
	}

	[ClientRpc]
	private void RpcStartJump()
	{
		jumpTrigger.SetValue();
	}

	/// <summary>
	/// Starts the airborne phase on the server; movement and invulnerability last until EndJump.
	/// </summary>
	public void JumpUp()
	{
		if (base.isServer)
		{
			isJumpUp = true;
			StartInvulnerable();
		}
	}

	public void Landing()
	{
		if (base.isServer)
		{
			isLanding = true;
			NetworkmoveSpeedMultiplier = moveSpeedMultiplier - landingMoveSpeedMultipler;
			RpcLanding();
		}
	}

	[ClientRpc]
	private void RpcLanding()
	{
		GameCamera.Instance.targetTracker.CreateCameraShaking(base.transform.position, EShakeCameraType.Impact, new Vector2(0f, 0.3f));
		if ((bool)selfJumpLandingSound)
		{
			selfJumpLandingSound.Play();
		}
	}

	public void EndJump()
	{
		if (base.isServer)
		{
			isJumpUp = false;
			StopInvulnerable();
		}
	}

	public void EndJumpAnimation()
	{
		if (base.isServer)
		{
			if (isLanding)
			{
				NetworkmoveSpeedMultiplier = moveSpeedMultiplier + landingMoveSpeedMultipler;
			}
			IsJumping = false;
		}
	}

	/// <summary>
	/// Returns the incoming velocity untouched outside the airborne phase, so the unit only travels
	/// while isJumpUp is set.
	/// </summary>
	protected override Vector3 MoveUpdate(Vector3 currentVelocity)
	{
		Vector3 b = currentVelocity;
		if (isJumpUp)
		{
			b = base.MoveUpdate(currentVelocity);
		}
		return b;
	}

	public void StartAttack()
	{
		IsAttacking = true;
		if (base.isServer)
		{
			RpcStartAttack();
		}
	}

	[ClientRpc]
	private void RpcStartAttack()
	{
		attackTrigger.SetValue();
		// Replaces any previous warning so at most one line is tracked; none is shown when
		// CombatManager exists and reports warnings hidden for this unit.
		if ((bool)attackWarningObject)
		{
			attackWarningObject.Despawn();
			attackWarningObject = null;
		}
		if ((bool)CombatManager.Instance && !CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			return;
		}
		float angle = BratavexUtility.GetAngle(CurrentLookingPosition - (Vector2)base.transform.position);
		Vector2 size = warningSize;
		// The line starts one unit above the unit, is 1.5 by 8 by default, and lasts
		// attackWarningTime.
		attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(base.transform.position + Vector3.up, size, angle, attackWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
	}

	/// <summary>
	/// Freezes turning on the server until EndAttackAnimation sets steeringSpeed back to 1.
	/// </summary>
	public void LockSteering()
	{
		if (base.isServer)
		{
			steeringSpeed = 0f;
		}
	}

	public void CreateBullet()
	{
		if (!base.isServer)
		{
			return;
		}
		Vector2 vector = CurrentLookingPosition - (Vector2)base.transform.position;
		// Aimed at a point 10 units along the look direction; looking 3 right and 4 up gives the
		// unit vector (0.6, 0.8) and an offset of (6, 8).
		curBullet = Bullet.Pool.Spawn(bulletPrefab, base.transform.position, isArea: false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 1f, base.transform.position, (Vector2)base.transform.position + vector.normalized * 10f);
		curBulletObj = curBullet.gameObject;
	}

	public void CatchReady()
	{
		if (base.isServer)
		{
			isCatchReady = true;
		}
	}

	public void Catch()
	{
		if (base.isServer)
		{
			RpcCreateCatchFx();
		}
	}

	[ClientRpc]
	private void RpcCreateCatchFx()
	{
		SpriteFx.Pool.Spawn(bulletCatchFxPrefab, catchFxPoint.position);
	}

	/// <summary>
	/// Also called by CancelCurrentAction; on the server it disables catching, clears the attack
	/// flag and restores full steering.
	/// </summary>
	public void EndAttackAnimation()
	{
		if (base.isServer)
		{
			isCatchReady = false;
			IsAttacking = false;
			steeringSpeed = 1f;
		}
	}
}
