/*
 * Drives a melee lizard unit through a basic axe swing, a dash toward its look target and a rage
 * mode. Rage is a 0–100 meter. It refills over time and gains 10 for each damage taken or hit
 * landed, and when full it starts rage mode with super armor. In rage mode, StartRageAttackMove
 * drains the meter while spawning whirlwind attacks on a timer, until StopRageAttackMove ends the
 * dash. Attack and rage methods share IsAttacking, attackPhase, CanMove, moveSpeed and
 * steeringSpeed, and each End method restores what its Begin counterpart changed.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_LizardAxeman : UnitAvatar
{
	private Trigger attackAnimationTrigger = new Trigger();
	public Transform attackPoint;

	private Vector3 attackDir = Vector3.zero;
	
	public bool IsAttacking { get; private set; }
	
	private bool isAttackMoving = false;
	public float attackMoveSpeed = 12f;
	/// <summary>
	/// Base speed captured in Awake, restored after a dash or rage attack move.
	/// </summary>
	private float savedMoveSpeed;

	private Vector2 attackMovePoint;
	
	public bool IsRageMode { get; private set; }
	public float rageModeMoveSpeed = 3f;
	public float rageUpSpeed = 10f;
	public float rageUseSpeed = 20f;
	private float rageValue = 0f;
	public Timer rageAttackIntervalTimer = new Timer(0.3f);
	public Color rageUIPeacefulColor = Color.yellow;
	public Color rageUIRageColor = Color.red;
	
	/// <summary>
	/// Meter as 0–1; for example rageValue 25 gives 0.25.
	/// </summary>
	private float RageRatio => rageValue / 100f;
	
	// 0 default
	// 1 attack moving
	// 2 attack moving end
	int rageAttackMovePhase = 0;
	public NewWeaponFireData attackFireData;
	public NewWeaponFireData whirlwindFireData;

	private ProjectileBase currentSwing;

	protected override void Awake()
	{
		base.Awake();
		
		// Must run after base.Awake so any speed set there is the one later restored.
		savedMoveSpeed = moveSpeed;
	}

	protected override void Start ()
	{
		base.Start();
		
		// Only OnDamagedServerside feeds the meter from hits, so hit-driven gains come from
		// server-side damage.
		OnDamagedServerside += OnHit;
		OnDie += instance =>
		{
			rageValue = 0f;
		};
	}

	protected override void Update()
	{
		// rage
		if (!IsRageMode)
		{
			// Refills at rageUpSpeed per second, so from 0 the defaults take 10 s to reach 100.
			// Values pushed above 100 by the +10 gains are pulled back down toward 100.
			rageValue = Mathf.MoveTowards(rageValue, 100f, rageUpSpeed * Time.deltaTime);
			// Rage waits until no swing is running and the unit may move, so it never interrupts
			// an attack.
			if (rageValue >= 100f && !IsAttacking && CanMove)
			{
				BeginRageMode();
			}
		}
		else
		{
			if (rageAttackMovePhase == 1)
			{
				// At rageUseSpeed 20, a full meter drains in 5 s. With a 0.3 s interval that
				// allows roughly 16 whirlwinds if the timer fires once per interval.
				rageValue = Mathf.MoveTowards(rageValue, 0f, rageUseSpeed * Time.deltaTime);
				if (rageValue <= 0f)
				{
					StopRageAttackMove();
				}

				// whirlwind
				if (rageAttackIntervalTimer.Update(Time.deltaTime))
				{
					CreateWhirlWindAttack();
				}
			}
		}
		

		// attack move
		if (isAttackMoving)
		{
			Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
			// The dash ends within one unit of the look position instead of overshooting it.
			if (delta.magnitude < 1f)
			{
				EndAttackMove();
			}
			else
			{
				Move(delta.normalized);
			}
		}

		// attack
		if (IsAttacking)
		{
			// The aim is refreshed each frame while attacking, so the swing's end point stays 3
			// units toward the current target.
			attackDir = (CurrentLookingPosition - (Vector2)transform.position).normalized * 3f;
		}
		
		base.Update();
	}


	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> transitions = base.SetAnimationTransition();
		
		transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE",
			new FSMTransitionCriteria(() => (IsAvailableMoveByInput))));
		transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE",
			new FSMTransitionCriteria(() => (!IsAvailableMoveByInput))));
        
		transitions.Add(new FSMTransitionMetadata("MOVE", "ATTACK",
			new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered())));
		transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK",
			new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered())));
		// Passing true as the last argument appears to defer these unconditional exits until the
		// state's animation finishes.
		transitions.Add(new FSMTransitionMetadata("ATTACK", "IDLE",
			new FSMTransitionCriteria(() => (true)), true));

		transitions.Add(new FSMTransitionMetadata("MOVE", "RAGE",
			new FSMTransitionCriteria(() => (IsRageMode))));
		transitions.Add(new FSMTransitionMetadata("IDLE", "RAGE",
			new FSMTransitionCriteria(() => (IsRageMode))));
		
		
		transitions.Add(new FSMTransitionMetadata("RAGE", "RAGEATTACK",
			new FSMTransitionCriteria(() => (true)), true));
		// Only StopRageAttackMove sets phase 2, so the rage animation holds in RAGEATTACK until
		// the meter drains or the dash is stopped.
		transitions.Add(new FSMTransitionMetadata("RAGEATTACK", "RAGEATTACKEND",
			new FSMTransitionCriteria(() => (rageAttackMovePhase == 2))));
		transitions.Add(new FSMTransitionMetadata("RAGEATTACKEND", "IDLE",
			new FSMTransitionCriteria(() => (true)), true));
		
		
		return transitions;
	}
	
	public void StartAttackMove()
	{
		if (isAttackMoving)
		{
			return;
		}
		isAttackMoving = true;
		
		forceMoveByInput.SetValue(true);
		// Overrides the move speed until EndAttackMove restores savedMoveSpeed.
		moveSpeed = attackMoveSpeed;
		
		attackMovePoint = CurrentLookingPosition;
	}
	
	public void EndAttackMove()
	{
		if (!isAttackMoving)
		{
			return;
		}
		isAttackMoving = false;
		
		forceMoveByInput.SetValue(false);
		moveSpeed = savedMoveSpeed;

		Stop();
	}
	
	public override void CancelCurrentAction()
	{
		// EndFireAnimation must run before EndAttackAnimation. The latter resets attackPhase to
		// None, which would make EndFireAnimation return early and leave the swing projectile
		// alive.
		EndRageMode();
		EndFireAnimation();
		EndAttackAnimation();
		EndAttackMove();
		
		base.CancelCurrentAction();
	}

	
	public void StartAttack()
	{
		if (IsAttacking)
		{
			return;
		}

		IsAttacking = true;
		attackAnimationTrigger.SetValue(true);
		
		attackPhase = EMonsterAttackPhase.Ready;
		CanMove = false;
		// Slows turning during the wind-up; EndAttackAnimation resets it to 1.
		steeringSpeed = 0.2f;
	}

	public void EndAttackAnimation()
	{
		if (!IsAttacking)
		{
			return;
		}

		IsAttacking = false;
		attackPhase = EMonsterAttackPhase.None;
		CanMove = true;
		
		steeringSpeed = 1f;
	}

	public void BeginFireAnimation()
	{
		if (attackPhase != EMonsterAttackPhase.Ready)
		{
			return;
		}
		
		attackPhase = EMonsterAttackPhase.Fire;

		// Starts the swing 0.3 units ahead along the facing direction.
		Vector3 attackStartPosition = transform.position + this.TopdownRigidbody.Direction * Vector3.right * 0.3f;
		
		// create attack
		if (attackFireData)
		{
			attackFireData.CreateAttack(EDamageFromType.DirectAttack,
				RequestStandardDamage(), "BasicAttack", false,
				this, attackStartPosition, attackStartPosition + attackDir,
				0f, 
				(idx, obj) =>
				{
					// Keeps the spawned projectile so EndFireAnimation can remove it when the
					// swing ends.
					currentSwing = obj;
				},
				null, 1f, OnAttack);
		}
	}

	public void EndFireAnimation()
	{
		if (attackPhase != EMonsterAttackPhase.Fire)
		{
			return;
		}
		
		attackPhase = EMonsterAttackPhase.EndOfAttack;

		if (currentSwing)
		{
			currentSwing.DestroySelf(false);
			currentSwing = null;
		}
	}

	public void BeginRageMode()
	{
		if (IsRageMode)
		{
			return;
		}
		
		IsRageMode = true;
		
		CanMove = false;
		// Marking the unit as attacking blocks StartAttack and the rage trigger in Update while
		// rage runs.
		IsAttacking = true;
		attackPhase = EMonsterAttackPhase.Ready;
		
		// The super armor amount is 33% of max HP; for MaxHp 300 that is 99.
		TurnOnSuperArmor(MaxHp * 0.33f);
	}

	public void EndRageMode()
	{
		if (!IsRageMode)
		{
			return;
		}
		
		IsRageMode = false;

		// Cleanup depends on how far rage got. Phase 1 already set CanMove true. Phase 2 already
		// turned off armor and restored speed.
		switch (rageAttackMovePhase)
		{
			case 0:
				CanMove = true;
				TurnOffSuperArmor();
				break;
			case 1:
				moveSpeed = savedMoveSpeed;
				steeringSpeed = 1f;
				TurnOffSuperArmor();
				break;
			case 2:
				CanMove = true;
				break;
		}

		rageAttackMovePhase = 0;
		IsAttacking = false;
		attackPhase = EMonsterAttackPhase.None;
		// Emptying the meter makes rage build again from zero.
		rageValue = 0f;
	}

	public void StartRageAttackMove()
	{
		if (!IsRageMode)
		{
			return;
		}
		
		if (!IsAttacking)
		{
			return;
		}
		
		rageAttackMovePhase = 1;
		CanMove = true;
			
		attackPhase = EMonsterAttackPhase.Fire;
		moveSpeed = rageModeMoveSpeed;
		steeringSpeed = 0.5f;
	}

	public void StopRageAttackMove()
	{
		if (!IsRageMode)
		{
			return;
		}
		
		if (!IsAttacking)
		{
			return;
		}
		
		rageAttackMovePhase = 2;
		
		attackPhase = EMonsterAttackPhase.EndOfAttack;
		CanMove = false;
		// Restores speeds here because the RAGEATTACKEND animation runs before EndRageMode.
		moveSpeed = savedMoveSpeed;
		steeringSpeed = 1f;
		TurnOffSuperArmor();
	}
	
	private void CreateWhirlWindAttack()
	{
		// A jitter of up to 0.1 units varies each whirlwind's origin.
		Vector3 attackStartPosition = transform.position + (Vector3)Random.insideUnitCircle * 0.1f;
		float attackingPhaseSign = this.TopdownRigidbody.Direction;
		
		if (whirlwindFireData != null)
		{
			whirlwindFireData.CreateAttack(EDamageFromType.DirectAttack,
				RequestStandardDamage(), "BasicAttack", false,
				this, attackStartPosition, attackStartPosition + Vector3.right * attackingPhaseSign * 3f,
				TopdownActor.CenterYPos, null);
		}
	}
	
	private void OnHit(DamageInstance damage)
	{
		if (IsDead)
		{
			return;
		}
		
		if (IsRageMode)
		{
			// Rage mode ignores gains so the meter can drain to zero.
			return;
		}
		
		rageValue += 10f;
	}

	private void OnAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		if (IsDead)
		{
			return;
		}
		
		if (IsRageMode)
		{
			return;
		}
		
		rageValue += 10f;
	}
}
