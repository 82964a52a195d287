/*
 * Drives a hovering monster that aims at CurrentLookingPosition and fires a burst of projectiles.
 * The server starts an attack in Attack, and RpcStartAttack sets CurrentAction and the aim band on
 * every client. Animation-driven calls then move attackPhase forward through RpcSetAttackPhase,
 * and the server's Update fires one shot per timer tick until bulletCount is reached. On every
 * instance, Update keeps the warning line and pupil following the aim; on the server it also holds
 * the body near targetHeight while isFlapping is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Mirror;

public class Unit_EyeDemon : UnitAvatar
{
	/// <summary>
	/// Shots fired in the current burst; reset to 0 in Attack and compared with bulletCount before
	/// each shot.
	/// </summary>
	private int firedBulletNumber = 0;
	public int bulletCount = 1;

	public Timer fireIntervalTimer = new Timer(0.2f);
	public float steeringSpeedWhileAttacking = 0.5f;

	public GameObject attackFxPrefab = null;

	[Header("Pupil")]
	public GameObject pupilObject;
	/// <summary>
	/// Start overwrites this with the pupil's placed local y, so aim offsets are applied around
	/// that position.
	/// </summary>
	float pupilBaseHeight = 0.53125f;

	private bool isFlapping;
	[Header("Flapping")]
	public float targetHeight = 0.3f;

	[Header("Bullet")]
	public NewWeaponFireData fireData = null;

	public enum ECurrentAction
	{
		None,
		Attack,
	}
	public ECurrentAction CurrentAction { get; private set; }
	//각각 이펙트 표시되는 시간이 달라서 Rpc 를 Server -> Client 시점으로 따로 사용해야함.
	[Header("공격 경고 시간")]
	public float attackWarningTime = 0.5f;
	/// <summary>
	/// Aim band set in RpcStartAttack and read by the FSM criteria to choose the down, upper or
	/// side animations; -1 matches none of them.
	/// </summary>
	int attackDir = -1;
	protected override void Start()
	{
		base.Start();
		pupilBaseHeight = pupilObject.transform.localPosition.y;

		isFlapping = true;
	}

	protected override void Update()
	{
		base.Update();

		// Keeps the warning line anchored on the body and pointing two units toward the look
		// position; once the warning has despawned, the reference is dropped.
		if (warningInstance)
		{
			if (warningInstance.IsSpawned)
			{
				Vector3 lineDir = (Vector3)CurrentLookingPosition - transform.position;
				warningInstance.SetFromTo(transform.position, transform.position + lineDir.normalized * 2f);
			}
			else
				warningInstance = null;
		}

		// Aim vector from the flattened (x, y) body position; it drives both the pupil offset and
		// the server's shot direction.
		Vector3 dir = (Vector3)CurrentLookingPosition - (Vector3)((Vector2)transform.position);
		Vector3 dirNormalized = dir.normalized;
		if (!isFlapping && pupilObject.activeSelf) pupilObject.SetActive(false);
		if (CurrentAction == ECurrentAction.Attack)
		{
			if (pupilObject.activeSelf) pupilObject.SetActive(false);
		}
		else
		{
			if (!pupilObject.activeSelf && isFlapping) pupilObject.SetActive(true);
		}
		if (IsInBattle)
		{
			// The pupil shifts toward the target by up to 0.125, scaled by the distance clamped to
			// 3. At distance 1.5 the shift is 0.0625 along the aim; y is then halved and x
			// multiplied by Direction, so the offset follows the sprite's facing.
			Vector3 offset = (dirNormalized) * (0.125f * (Mathf.Clamp(dir.magnitude, 0, 3f) / 3f));
			offset.y *= 0.5f;
			offset.x *= TopdownRigidbody.Direction;
			pupilObject.transform.localPosition = new Vector3(0, pupilBaseHeight) + offset;
		}
		else
		{
			pupilObject.transform.localPosition = new Vector3(0, pupilBaseHeight);
		}
		if (isServer)
		{
			// While flapping, airborne external force decays toward zero and the gravity velocity
			// is set to the height error. At YPosition 0.1 with targetHeight 0.3 the value is 0.2,
			// pulling the body up. Without flapping, gravity scale 1 applies.
			if (isFlapping)
			{
				if (!TopdownRigidbody.IsGrounded)
					TopdownRigidbody.SetExternalForce(Vector2.MoveTowards(TopdownRigidbody.ExternalForce, Vector2.zero, TopdownRigidbody.ExternalForceDrag * Time.deltaTime),false);
				float currentZHeight = TopdownRigidbody.YPosition;
				float difference = targetHeight - currentZHeight;
				TopdownRigidbody.SetGravityVelocityAndScale(difference);
			}
			else
				TopdownRigidbody.SetGravityScale(1f);
		}
		if (!isServer)
			return;

		if (CurrentAction == ECurrentAction.Attack && attackPhase == EMonsterAttackPhase.Fire && fireIntervalTimer.Update(Time.deltaTime))
		{
			// With bulletCount 1, the first tick fires and the next tick, seeing firedBulletNumber
			// 1, switches to EndOfAttack, which lets the FSM leave FIRING.
			if (bulletCount <= firedBulletNumber)
			{
				RpcSetAttackPhase(EMonsterAttackPhase.EndOfAttack);
				return;
			}
			RpcCreateAttackFx(dirNormalized);
			
			// The projectile starts half a unit ahead along the aim and flies toward the look
			// position at targetHeight.
			fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(),"BasicAttack", false , this, transform.position + dirNormalized * 0.5f,CurrentLookingPosition,targetHeight);
			firedBulletNumber++;
		}
	}
	[ClientRpc]
	public void RpcCreateAttackFx(Vector3 lookDir)
	{
		SpriteFx.Pool.Spawn(attackFxPrefab, transform.position + lookDir * 0.5f).SetBodyYPos(TopdownActor.YPos);
	}

	/// <summary>
	/// Cleans up locally, without the RPCs: removes the warning line, clears CurrentAction and
	/// restores full steering.
	/// </summary>
	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		if (warningInstance != null)
		{
			warningInstance.Despawn();
			warningInstance = null;
		}
		CurrentAction = ECurrentAction.None;
		steeringSpeed = 1f;
	}

	/// <summary>
	/// Each branch leaves IDLE only while attacking with its attackDir (0, 2 or 1), passes straight
	/// through its start state, and waits in its firing state until attackPhase reaches
	/// EndOfAttack.
	/// </summary>
	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> output = base.SetAnimationTransition();
		output.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.Attack && attackDir == 0; }),false));
		output.Add(new FSMTransitionMetadata("ATTACK", "FIRING", new FSMTransitionCriteria(() => { return true; }), true));
		output.Add(new FSMTransitionMetadata("FIRING", "ENDATTACK", new FSMTransitionCriteria(() => { return attackPhase == EMonsterAttackPhase.EndOfAttack; })));
		output.Add(new FSMTransitionMetadata("ENDATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

		output.Add(new FSMTransitionMetadata("IDLE", "ATTACK_SIDE", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.Attack && attackDir == 2; }),false));
		output.Add(new FSMTransitionMetadata("ATTACK_SIDE", "FIRING_SIDE", new FSMTransitionCriteria(() => { return true; }), true));
		output.Add(new FSMTransitionMetadata("FIRING_SIDE", "ENDATTACK_SIDE", new FSMTransitionCriteria(() => { return attackPhase == EMonsterAttackPhase.EndOfAttack; }), false));
		output.Add(new FSMTransitionMetadata("ENDATTACK_SIDE", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

		output.Add(new FSMTransitionMetadata("IDLE", "ATTACK_UPPER", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.Attack && attackDir == 1; }), false));
		output.Add(new FSMTransitionMetadata("ATTACK_UPPER", "FIRING_UPPER", new FSMTransitionCriteria(() => { return true; }), true));
		output.Add(new FSMTransitionMetadata("FIRING_UPPER", "ENDATTACK_UPPER", new FSMTransitionCriteria(() => { return attackPhase == EMonsterAttackPhase.EndOfAttack; })));
		output.Add(new FSMTransitionMetadata("ENDATTACK_UPPER", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
		return output;
	}

	public int GetCurrentAimedDir()
	{
		Vector3 dir = (Vector2)(CurrentLookingPosition - (Vector2)transform.position);
		//0 : Down , 1 : Up, 2 : Side
		Vector3 dirNormalized = dir.normalized;
		// Bands by the absolute angle from GetAngleFromVector: above 140 gives 0, below 40 gives
		// 1, and 40 to 140 (inclusive) gives 2.
		if (140 < Mathf.Abs(BratavexUtility.GetAngleFromVector(dirNormalized))) return 0;
		if(40> Mathf.Abs(BratavexUtility.GetAngleFromVector(dirNormalized))) return 1;
		return 2;
	}
	private UI_AOEWarning_RangeAttackLine warningInstance;
	/// <summary>
	/// Any hit ends the attack; hits above level 1 also stop flapping, so normal gravity applies
	/// and the pupil stays hidden until OnStopHitFeedback.
	/// </summary>
	public override void OnStartHitFeedback(int hitLevel)
	{
		base.OnStartHitFeedback(hitLevel);
		EndAttackAnimation();
		if (hitLevel > 1)
		{
			isFlapping = false;
		}
	}
	public override void OnStopHitFeedback()
	{
		base.OnStopHitFeedback();
		isFlapping = true;
	}

	public void Attack()
	{
		if (!isServer)
			return;
		if (CurrentAction != ECurrentAction.None)
			return;

		// Locks movement, slows steering and resets the burst counter and timer before clients are
		// told to start.
		CanMove = false;

		attackPhase = EMonsterAttackPhase.Ready;
		firedBulletNumber = 0;

		fireIntervalTimer.Ratio = 1;

		steeringSpeed = steeringSpeedWhileAttacking;

        RpcStartAttack();
	}
	[ClientRpc]
	public void RpcStartAttack()
	{
		CurrentAction = ECurrentAction.Attack;
		// The aim band is fixed when the attack starts; turning afterward moves the warning line
		// and shots, but not the animation branch.
		attackDir = GetCurrentAimedDir();
		// Without a CombatManager the warning is always shown; otherwise the manager decides
		// whether this unit's warnings are visible.
		if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			Vector3 dir = (Vector3)CurrentLookingPosition - transform.position;
			warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + dir.normalized * 2, AOEWarningFactory.HostileWarningColor, attackWarningTime);
		}
	}
	/// <summary>
	/// Switches every instance to the Fire phase, which enables the server's shot loop in Update.
	/// </summary>
	public void FireBulletAnimation()
	{
		if (!isServer)
			return;
		RpcSetAttackPhase(EMonsterAttackPhase.Fire);
	}
	/// <summary>
	/// Movement and steering are restored wherever this runs, but only the server clears
	/// CurrentAction and attackPhase on clients and resets attackDir.
	/// </summary>
	public void EndAttackAnimation()
	{
		CanMove = true;
		steeringSpeed = 1f;
		if (!isServer)
			return;
		RpcEndAttack();
		RpcSetAttackPhase(EMonsterAttackPhase.None);
		attackDir = -1;
	}

	[ClientRpc]
	public void RpcEndAttack()
	{
		CurrentAction = ECurrentAction.None;
	}
	[ClientRpc]
	public void RpcSetAttackPhase(EMonsterAttackPhase value)
	{
		attackPhase = value;
	}
}
