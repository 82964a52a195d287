/*
 * A ranged enemy. AttackReady sets a trigger that plays the ready effect on a separate animator.
 * Attack sends an RPC that sets facing, triggers the ATTACK state and shows a line warning toward
 * where the unit looks. BeginAttackAnimation and EndAttackAnimation lock and unlock movement.
 * CreateAttack spawns the bullet on the server. Cancelling clears triggers and the warning, and
 * Die removes the stored bullet.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Unit_LibraryMissileGolem : UnitAvatar
{
    [Header("LibraryMissileGolem")]
    public Animator2D_Basic readyFxAnimator;
    /// <summary>
    /// Read by the transition criteria below; setting one to true requests the matching transition.
    /// </summary>
    Trigger attackReadyTrigger = new Trigger();
    Trigger attackTrigger = new Trigger();
    private bool isAttacking;

    [Header("Fire Bullet")]
    public Transform bulletFirePoint;
    public GameObject bulletPrefab;
    Bullet currentBullet;

    [Header("공격 경고")]
    public bool showAttackWarning = true;
    UI_AOEWarning_RangeAttackLine rangedAttackWarningObject;
    public float rangedAttackWarningTime = 0.5f;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var transitions = base.SetAnimationTransition();
        // IDLE and MOVE can both enter ATTACK once attackTrigger is set; ATTACK returns to IDLE
        // with an always-true criterion.
        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return attackTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => { return attackTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; }), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput == false; }), false));
        return transitions;
    }

    protected override void Start()
    {
        base.Start();

        // A separate state machine for the ready effect: IDLE goes to READY on attackReadyTrigger,
        // then back to IDLE unconditionally.
        List<FSMTransitionMetadata> traitsionByReady = new List<FSMTransitionMetadata>();
        traitsionByReady.Add(new FSMTransitionMetadata("IDLE", "READY", new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), false));
        traitsionByReady.Add(new FSMTransitionMetadata("READY", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        readyFxAnimator.SetTransition(traitsionByReady);
    }

    protected override void Update()
    {
        base.Update();

        if (rangedAttackWarningObject)
        {
            // Re-aimed every frame at a fixed length of 4: a look offset of (3,4) normalizes to
            // (0.6,0.8), giving (2.4,3.2).
            Vector2 offset = CurrentLookingPosition - (Vector2)transform.position;
            offset = offset.normalized * 4;
            rangedAttackWarningObject.SetFromTo(transform.position, (Vector2)transform.position + offset);
        }

    }

    public override void CancelCurrentAction() // 서버
    {
        base.CancelCurrentAction();

        // Resetting the effect and both triggers stops a pending attack from starting after the
        // cancel.
        readyFxAnimator.SetEntryState();
        attackTrigger.SetValue(false);
        attackReadyTrigger.SetValue(false);

        // Movement is restored only if an attack had locked it.
        if (isAttacking)
        {
            EndAttackAnimation();
        }
    }
    protected override void OnRpcCancelCurrentAction() // 클라이언트
    {
        base.OnRpcCancelCurrentAction();

        // The client-side warning goes away with the cancel.
        if (rangedAttackWarningObject)
        {
            rangedAttackWarningObject.Despawn();
            rangedAttackWarningObject = null;
        }
    }

    public void BeginAttackAnimation()
    {
        // The flag guard keeps CanMove changes paired, so repeated calls change nothing.
        if (!isAttacking)
        {
            isAttacking = true;
            CanMove = false;
        }
    }

    public void EndAttackAnimation()
    {
        if (isAttacking)
        {
            isAttacking = false;
            CanMove = true;
        }
    }

    public void CreateAttack()
    {
        // Only the server spawns the bullet; it is kept so Die can remove it.
        if (isServer)
        {
            currentBullet = Bullet.Pool.Spawn(bulletPrefab, bulletFirePoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 20, 1, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0, transform.position, CurrentLookingPosition);
        }
    }

    [Server]
    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);

        if (currentBullet != null)
        {
            currentBullet.DestroySelf();
            currentBullet = null;
        }
    }

    public void AttackReady()
    {
        attackReadyTrigger.SetValue(true);
    }

    public void Attack(int dir)
    {
        // Relays the direction to every client.
        RpcAttack(dir);
    }

    [ClientRpc]
    public void RpcAttack(int dir)
    {
        // Facing is set before the attack trigger, so the animation plays in the right direction.
        TopdownRigidbody.Direction = dir;
        attackTrigger.SetValue(true);

        if (showAttackWarning)
        {
            // Replaces any earlier warning, so only one is shown.
            if (rangedAttackWarningObject != null)
            {
                rangedAttackWarningObject.Despawn();
                rangedAttackWarningObject = null;
            }

            if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
            {
                Vector2 offset = CurrentLookingPosition - (Vector2)transform.position;
                offset = offset.normalized * 4;
                rangedAttackWarningObject = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, (Vector2)transform.position + offset, AOEWarningFactory.HostileWarningColor, rangedAttackWarningTime);
            }
        }

    }
}
