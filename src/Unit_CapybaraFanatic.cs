/*
 * Drives a unit's single attack. Attack locks movement and tells clients to play the attack
 * animation, and the animation's fire event creates projectiles from fireData and records them.
 * EndAttackAnimation, which is also called when the unit is hit, restores movement. On death the
 * server removes every recorded projectile that still exists.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Unit_CapybaraFanatic : UnitAvatar
{
	public bool IsAttacking { get; private set; }

	public NewWeaponFireData fireData;

	private Trigger attackAnimationTrigger = new Trigger();

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> list = base.SetAnimationTransition();

		list.Add(new FSMTransitionMetadata("IDLE", "MOVE",
			new FSMTransitionCriteria(() => IsAvailableMoveByInput)));

		list.Add(new FSMTransitionMetadata("MOVE", "IDLE",
			new FSMTransitionCriteria(() => !IsAvailableMoveByInput)));

		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK",
			new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered)));

		list.Add(new FSMTransitionMetadata("MOVE", "ATTACK",
			new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered)));

		list.Add(new FSMTransitionMetadata("ATTACK", "IDLE",
			new FSMTransitionCriteria(() => true),
			true));

		return list;
	}

	public override void OnStartHitFeedback(int hitLevel)
	{
		base.OnStartHitFeedback(hitLevel);

		// Being hit interrupts the attack and frees movement.
		EndAttackAnimation();
	}

	public void Attack()
	{
		// Repeated calls are ignored while an attack is in progress.
		if (!IsAttacking)
		{
			this.IsAttacking = true;
			this.CanMove = false;

			RpcAttackAnimation();
		}
	}

	private List<ProjectileBase> projectileList = new List<ProjectileBase>();

	public override void Die(int hitLevel, DamageInstance diedFrom)
	{
		base.Die(hitLevel, diedFrom);

		if (!isServer) return;

		// Bullets are removed through DestroySelf(true) and other projectiles through Despawn.
		// Entries that are already destroyed are skipped.
		if (projectileList.Count > 0)
        {
			foreach(ProjectileBase instance in projectileList)
            {
				if(instance != null)
                {
					if(instance is Bullet bullet)
					{
						bullet.DestroySelf(true);
					}
					else
					 instance.Despawn();
				}
            }
        }

		projectileList.Clear();
	}

	[ClientRpc]
	public void RpcAttackAnimation()
	{
		attackAnimationTrigger.SetValue(true);
	}

	public void EndAttackAnimation()
	{
		if (IsAttacking)
		{
			this.IsAttacking = false;
			this.CanMove = true;
		}
	}

	public void FireAnimation()
	{
		// Aims at a point within 1 unit of AimedPosition.
		Vector2 targetPos = AimedPosition + Random.insideUnitCircle * 1f;

		fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false,
			this, targetPos, targetPos, TopdownActor.size.y * 0.5f,
			(idx, obj) =>
			{
				// Each created projectile is kept so that Die can remove it.
				projectileList.Add(obj);
			}, null);
	}

	public void CreateCastCircle()
	{
		// Places a curse casting circle just above the unit and attaches it to the unit. If the
		// effect has an override animation, it is asked to end.
		SpriteFx fx = SpriteFx.Pool.Spawn(ActiveSkillDatabase.FindCastingCircleByClass(EMagicClass.Curse),
			transform.position + new Vector3(0f, 0.001f));

		fx.SetParent(this.transform);
		fx.SetBodyYPos(this.TopdownActor.CenterYPos);
		if(fx.overrideAnimationTransition)
        {
			(fx.overrideAnimationTransition as SpriteFxAnimation_MagicCircle).EndRequest = true;
		}
	}
}
