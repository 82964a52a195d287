/*
 * A ground unit whose dash attack is stepped by animation callbacks. StartAttack locks movement,
 * records a fallback direction and triggers the ATTACK animation; BeginRunAnimation moves Ready to
 * Fire and spawns the hit; EndRunAnimation moves Fire to EndOfAttack; EndAttackAnimation restores
 * movement and steering. The phase guards let each step run once per attack, and any hit feedback
 * cancels the attack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Unit_Striker : UnitAvatar
{
	public bool IsAttacking { get; private set; }

	public Action<UnitAvatar> OnAttackTarget { get; set; }

	protected override void Update()
	{
		base.Update();
		if (base.attackPhase == EMonsterAttackPhase.Fire && this.runningIntervalTimer.Update(Time.deltaTime))
		{
			Vector2 vector = base.Input;
			if (vector.magnitude < 0.2f)
			{
				vector = this.attackDir;
			}
		}
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		// Gizmos are drawn only when a fireData asset is assigned.
		if (this.fireData)
		{
			this.fireData.DrawGizmos(base.transform.position);
		}
	}

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> list = base.SetAnimationTransition();
		list.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => this.IsAvailableMoveByInput), false));
		list.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !this.IsAvailableMoveByInput), false));
		list.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(new Func<bool>(this.attackAnimationTrigger.IsTriggered)), false));
		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(new Func<bool>(this.attackAnimationTrigger.IsTriggered)), false));
		list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));
		return list;
	}

	public override void OnStartHitFeedback(int hitLevel)
	{
		base.OnStartHitFeedback(hitLevel);
		// Any hit cancels the attack; EndAttackAnimation does nothing if no attack is running.
		this.EndAttackAnimation();
		this.reboundAnimationTrigger.SetValue(false);
	}

	public void StartAttack()
	{
		// IsAttacking blocks a restart while an attack is in progress.
		if (this.IsAttacking)
		{
			return;
		}
		this.IsAttacking = true;
		base.attackPhase = EMonsterAttackPhase.Ready;
		this.attackAnimationTrigger.SetValue(true);
		base.CanMove = false;
		this.steeringSpeed = 0f;
		// The look direction scaled to length 3, kept as the fallback aim when input is near zero.
		this.attackDir = (this.CurrentLookingPosition - (Vector2)base.transform.position).normalized * 3f;
	}

	public void EndAttackAnimation()
	{
		if (!this.IsAttacking)
		{
			return;
		}
		base.CanMove = true;
		this.IsAttacking = false;
		base.attackPhase = EMonsterAttackPhase.None;
		this.steeringSpeed = 1f;
	}

	/// <summary>
	/// Guarded on Ready so a repeated animation event spawns only one hit.
	/// </summary>
	public void BeginRunAnimation()
	{
		if (base.attackPhase != EMonsterAttackPhase.Ready)
		{
			return;
		}
		base.attackPhase = EMonsterAttackPhase.Fire;
		this.runningIntervalTimer.SetTimer(999f);
		Vector2 vector = base.Input;
		// Input shorter than 0.2 counts as none, so the hit aims 3 units toward the look position
		// captured by StartAttack; it spawns at half the body's height.
		if (vector.magnitude < 0.2f)
		{
			vector = this.attackDir;
		}
		this.fireData.CreateAttack(EDamageFromType.DirectAttack, this.RequestStandardDamage(), "BasicAttack", false, this, base.transform.position, base.transform.position + (Vector3)vector, base.TopdownActor.size.y * 0.5f, null, null, 1f, null, false, 0f, 1f, 0);
	}

	public void EndRunAnimation()
	{
		// Only moves on from Fire, so a late or repeated call cannot skip the earlier stages.
		if (base.attackPhase != EMonsterAttackPhase.Fire)
		{
			return;
		}
		base.attackPhase = EMonsterAttackPhase.EndOfAttack;
	}

	private void Rebound(Vector2 direction)
	{
		// Acts only during Fire: it pushes 5 units along direction, sets an upward gravity
		// velocity of 10, and ends the run, so a second rebound is ignored.
		if (base.attackPhase != EMonsterAttackPhase.Fire)
		{
			return;
		}
		this.TopdownRigidbody.SetExternalForce(direction.normalized * 5f, false);
		this.TopdownRigidbody.SetGravityVelocity(10f);
		this.reboundAnimationTrigger.SetValue(true);
		this.ResetAttackDash();
		this.EndRunAnimation();
	}

	private Trigger attackAnimationTrigger = new Trigger();

	private Trigger reboundAnimationTrigger = new Trigger();

	public float runSpeed = 6f;

	private Timer runningIntervalTimer = new Timer(0.1f);

	public NewWeaponFireData fireData;

	private Vector3 attackDir;
}
