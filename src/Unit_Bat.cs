/*
 * A flying monster whose single ranged attack is decided on the server and shown on clients
 * through RPCs. StartAttack locks movement, sets the Ready phase and sends RPCs that fire the
 * attack animation trigger and spawn a warning line on clients. Update keeps that line aimed at
 * CurrentLookingPosition. FireAnimation spawns the projectile through fireData, and
 * EndAttackAnimation, named as the animation's end event, restores movement. Being hit ends the
 * attack early, and flight set up on server start is undone in Die.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_Bat : UnitAvatar
{
    [Header("Attack")]
    public Timer attackTimer = new Timer(2f);

    public Transform attackPoint;

    public NewWeaponFireData fireData;

    public float attackWarningTime = 1f;

    public bool IsAttacking { get; private set; }

    public GameObject emojiPrefab;

    Trigger attackAnimationTrigger = new Trigger();

    public override void OnStartServer()
    {
        base.OnStartServer();

        if (isServer)
        {
            TopdownRigidbody.SetFlyState(true);
            // Die decrements this counter, so the increment here and that decrement must stay
            // paired.
            TopdownRigidbody.NetworkexternalForceAirborneControl++;
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        if (fireData && attackPoint)
        {
            fireData.DrawGizmos(attackPoint.position);
        }
    }

    public Timer callingStartDelayTimer = new Timer(2f, false, false);

    public float callingDistance = 5f;

    RaycastHit2D[] cachedHits = new RaycastHit2D[20];

    private UI_AOEWarning_RangeAttackLine attackWarningObject;

    protected override void Update()
    {
        base.Update();

        callingStartDelayTimer.AddTimer(Time.deltaTime);

        if (attackWarningObject != null)
        {
            // The warning can despawn on its own after attackWarningTime, so the stale reference
            // is dropped; base.Update has already run before this early return.
            if (!attackWarningObject.IsSpawned)
            {
                attackWarningObject = null;
                return;
            }
            var dir = (Vector3)CurrentLookingPosition - transform.position;
            // The line is always 5 units long, e.g. a bat at (0,0) looking at (3,4) gets a
            // normalized direction of (0.6,0.8) and a line ending at (3,4).
            attackWarningObject.SetFromTo(transform.position, transform.position + dir.normalized * 5);
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var transitions = base.SetAnimationTransition();
        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));

        transitions.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));

        return transitions;
    }

    public override void OnStartHitFeedback(int hitLevel)
    {
        base.OnStartHitFeedback(hitLevel);

        // if hit begin while casting skill, cancel the attack
        EndAttackAnimation();
    }


    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        // despawn warning
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }
    }

    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);
        // Reverses the flight state and airborne-control increment applied in OnStartServer.
        TopdownRigidbody.SetFlyState(false);
        TopdownRigidbody.NetworkexternalForceAirborneControl--;
    }

    public void StartAttack()
    {
        // Prevents repeated RPCs and warnings during an attack; IsAttacking is only cleared by
        // EndAttackAnimation on the server.
        if (!IsAttacking)
        {
            RpcAttack();
            IsAttacking = true;
            CanMove = false;
            attackPhase = EMonsterAttackPhase.Ready;
            // start warning object spawn
            CreateAttackWarning();
        }
    }

    public void CreateAttackWarning()
    {
        // Only the server starts the warning, and the RPC then runs the creation on clients.
        if (!isServer) return;
        RpcCreateAttackWarning();
    }

    // create warning object for a while.
    [ClientRpc]
    void RpcCreateAttackWarning()
    {
        // Any earlier warning is removed first, so each bat holds at most one.
        if (attackWarningObject != null)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        // Without a CombatManager the warning is always shown; otherwise the manager decides per
        // unit.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            var dir = (Vector3)CurrentLookingPosition - transform.position;
            attackWarningObject = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + dir.normalized * 5, AOEWarningFactory.HostileWarningColor, attackWarningTime);
        }
    }

    // start attack animation playing
    [ClientRpc]
    public void RpcAttack()
    {
        attackAnimationTrigger.SetValue();
    }

    // end event of 'attack' animation
    public void EndAttackAnimation()
    {
        if (!isServer) return;

        // Also reached from hit feedback, so the guard makes it a no-op when no attack is running.
        if (IsAttacking)
        {
            IsAttacking = false;
            CanMove = true;
            attackPhase = EMonsterAttackPhase.None;
        }
    }

    public void FireAnimation()
    {
        if (!isServer)
            return;
        CreateAttack();

        // This phase lasts until EndAttackAnimation resets it to None.
        attackPhase = EMonsterAttackPhase.EndOfAttack;
    }

    public void CreateAttack()
    {
        if (!isServer) return;
        // Damage comes from RequestStandardDamage, and the attack is fired from attackPoint toward
        // CurrentLookingPosition.
        fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
            attackPoint.position, CurrentLookingPosition, TopdownActor.YPos, null);
    }
}
