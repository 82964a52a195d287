/*
 * Drives a networked enemy that fires a slowly turning laser, keeping three 2D animators in step.
 * On the server, Attack freezes movement and sends RPCs that show a warning line and start the
 * main attack animation, Fire spawns the laser bullet, and Update turns it toward the aim point
 * each frame. The unlit and attack-effect animators follow the main animator's ATTACK_READY state,
 * and all three leave ATTACK_CYCLE once the laser is null or destroyed. EndAttackAnimation
 * restores movement. OnRpcCancelCurrentAction clears the warning, the laser, the attack state and
 * the sound in one step.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
public class Unit_LibraryGhost_Laser : UnitAvatar
{
    //Laser
    public float laserTurnSpeed = 0.05F;
    [Header("Library Ghost Laser")]
    public Transform firePoint;
    public Bullet laserPrefab;
    /// <summary>
    /// Set only by Fire on the server and cleared on cancel. Update steers it, and every
    /// ATTACK_CYCLE to ATTACK_END criterion reads it.
    /// </summary>
    Bullet curLaser;
    public FMODUnity.StudioEventEmitter laserSoundEvent;
    /// <summary>
    /// Holds at most one warning line at a time. It is despawned before a new one is made or when
    /// the action is cancelled.
    /// </summary>
    UI_AOEWarning_RangeAttackLine warningInstance;
    //Animator
    public Animator2D_Basic unlitAnimator;
    /// <summary>
    /// Set by RpcSetAttackAnimationTrigger on each client and read by the main animator's IDLE to
    /// ATTACK_READY transition.
    /// </summary>
    Trigger attackAnimationTrigger = new Trigger();
    Trigger hitFeedbackUnlitAnimationTrigger = new Trigger();
    //scene reference
    public Animator2D_Basic attackFxAnimator;
    /// <summary>
    /// True from Attack until EndAttackAnimation. Guards both against running twice.
    /// </summary>
    public bool IsAttacking { get; private set; }
    protected override void Update()
    {
        base.Update();

        if (isServer)
        {
            // Only a live laser is moved, so a destroyed pooled bullet is left alone.
            if (curLaser && !curLaser.DestroyModule.IsDestroyed)
            {
                // The target angle is measured from the fire point, and the laser is also
                // re-anchored there each frame, so it follows the body.
                float targetAngle = BratavexUtility.GetAngle(AimedPosition - GetFirePos());
                curLaser.transform.position = GetFirePos();
                if (curLaser.MoveModule is BulletMoveModule_Laser laserMove)
                {
                    var curAngle = laserMove.GetBodyAngle();
                    // DeltaAngle gives the signed shortest turn in the range -180 to 180, so the
                    // laser never turns the long way around.
                    var delta = Mathf.DeltaAngle(curAngle, targetAngle);
                    // The step is min(|delta|, laserTurnSpeed) * sign * deltaTime. For example, a
                    // delta of 30 with a speed of 0.05 and a deltaTime of 0.02 gives a step of
                    // 0.001. Once |delta| is below the speed, the step shrinks with the remaining
                    // gap.
                    laserMove.SetLaserAngle(curAngle + Mathf.Clamp(Mathf.Abs(delta), 0, laserTurnSpeed) * Mathf.Sign(delta) * Time.deltaTime, false);
                }
            }
        }

    }
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        // Adds the attack chain to the base transitions. Only IDLE to ATTACK_READY waits on the
        // trigger; the READY, START and END steps use constant-true criteria.
        List<FSMTransitionMetadata> transitions = base.SetAnimationTransition();

        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK_READY",
            new FSMTransitionCriteria(
                () => { return attackAnimationTrigger.IsTriggered(); }), false
             )
            );

        transitions.Add(new FSMTransitionMetadata("ATTACK_READY", "ATTACK_START",
            new FSMTransitionCriteria(
                () => { return true; }), true
             )
            );

        transitions.Add(new FSMTransitionMetadata("ATTACK_START", "ATTACK_CYCLE",
            new FSMTransitionCriteria(
                () => { return true; }), true
             )
            );

        // The cycle animation lasts as long as the laser exists, so the laser's own lifetime sets
        // how long the attack is held.
        transitions.Add(new FSMTransitionMetadata("ATTACK_CYCLE", "ATTACK_END",
            new FSMTransitionCriteria(
                () => { return curLaser == null || curLaser.DestroyModule.IsDestroyed; }), false
             )
            );

        transitions.Add(new FSMTransitionMetadata("ATTACK_END", "IDLE",
            new FSMTransitionCriteria(
                () => { return true; }), true
             )
            );
        return transitions;
    }
    protected override void Start()
    {
        base.Start();

        // The unlit overlay has its own death, hit-feedback and airborne/fall chains, driven by
        // IsDead, hitStuck, currentHitStuckLevel and grounding.
        List<FSMTransitionMetadata> unlitTransitions = new List<FSMTransitionMetadata>();
        unlitTransitions.Add(new FSMTransitionMetadata("HITFEEDBACK", "DEADAIRBORNE",
            new FSMTransitionCriteria(
                 () => { return IsDead; }), false));

        unlitTransitions.Add(new FSMTransitionMetadata("IDLE", "DEADAIRBORNE",
            new FSMTransitionCriteria(
                 () => { return IsDead; }), false));

        unlitTransitions.Add(new FSMTransitionMetadata("DEADAIRBORNE", "DEADFALL",
            new FSMTransitionCriteria(
                 () => { return this.TopdownRigidbody.IsGrounded; }), false));

        // DEADAIRBORNE and DEADFALL switch back and forth on grounding until IsDead clears, which
        // returns the overlay to IDLE from DEADFALL.
        unlitTransitions.Add(new FSMTransitionMetadata("DEADFALL", "DEADAIRBORNE",
            new FSMTransitionCriteria(
                 () => { return !this.TopdownRigidbody.IsGrounded; }), false));

        unlitTransitions.Add(new FSMTransitionMetadata("DEADFALL", "IDLE",
            new FSMTransitionCriteria(
                 () => { return !IsDead; }), false));

        unlitTransitions.Add(new FSMTransitionMetadata("IDLE", "HITFEEDBACK",
            new FSMTransitionCriteria(
                 () => { return hitStuck; }), false
             )
            );

        // A hit stuck level above 1 sends the overlay into the air or fall pose, chosen by
        // grounding. Lower levels stay in HITFEEDBACK until hitStuck clears.
        unlitTransitions.Add(new FSMTransitionMetadata("HITFEEDBACK", "AIRBORNE",
            new FSMTransitionCriteria(
                 () => { return currentHitStuckLevel > 1 && !this.TopdownRigidbody.IsGrounded; }), false));

        unlitTransitions.Add(new FSMTransitionMetadata("HITFEEDBACK", "FALL",
            new FSMTransitionCriteria(
                 () => { return currentHitStuckLevel > 1 && this.TopdownRigidbody.IsGrounded; }), false));

        unlitTransitions.Add(new FSMTransitionMetadata("HITFEEDBACK", "IDLE",
            new FSMTransitionCriteria(
                 () => { return !hitStuck; }), true));

        unlitTransitions.Add(new FSMTransitionMetadata("AIRBORNE", "FALL",
            new FSMTransitionCriteria(
                 () => { return this.TopdownRigidbody.IsGrounded; }), false
             )
            );

        unlitTransitions.Add(new FSMTransitionMetadata("FALL", "AIRBORNE",
            new FSMTransitionCriteria(
                 () => { return !this.TopdownRigidbody.IsGrounded; }), false
             )
            );

        unlitTransitions.Add(new FSMTransitionMetadata("AIRBORNE", "IDLE",
            new FSMTransitionCriteria(
                 () => { return !hitStuck; }), false
             )
            );

        unlitTransitions.Add(new FSMTransitionMetadata("FALL", "IDLE",
            new FSMTransitionCriteria(
                 () => { return !hitStuck; }), false
             )
            );

        // Instead of reading the trigger, the overlay copies the main animator reaching
        // ATTACK_READY, so it cannot start before the main body.
        unlitTransitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK_READY",
            new FSMTransitionCriteria(
                () => { return TopdownActor.animator.CurrentStateName == "ATTACK_READY"; }), false
             )
            );

        unlitTransitions.Add(new FSMTransitionMetadata("ATTACK_READY", "ATTACK_START",
            new FSMTransitionCriteria(
                () => { return true; }), true
             )
            );

        unlitTransitions.Add(new FSMTransitionMetadata("ATTACK_START", "ATTACK_CYCLE",
            new FSMTransitionCriteria(
                () => { return true; }), true
             )
            );

        unlitTransitions.Add(new FSMTransitionMetadata("ATTACK_CYCLE", "ATTACK_END",
            new FSMTransitionCriteria(
                () => { return curLaser == null || curLaser.DestroyModule.IsDestroyed; }), false
             )
            );

        unlitTransitions.Add(new FSMTransitionMetadata("ATTACK_END", "IDLE",
            new FSMTransitionCriteria(
                () => { return true; }), true
             )
            );
        unlitAnimator.SetTransition(unlitTransitions);


        List<FSMTransitionMetadata> attackFxTransitions = new List<FSMTransitionMetadata>();
        attackFxTransitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK_READY",
            new FSMTransitionCriteria(
                () => { return TopdownActor.animator.CurrentStateName == "ATTACK_READY"; }), false
             )
            );

        attackFxTransitions.Add(new FSMTransitionMetadata("ATTACK_READY", "ATTACK_START",
            new FSMTransitionCriteria(
                () => { return true; }), true
             )
            );

        attackFxTransitions.Add(new FSMTransitionMetadata("ATTACK_START", "ATTACK_CYCLE",
            new FSMTransitionCriteria(
                () => { return true; }), true
             )
            );

        attackFxTransitions.Add(new FSMTransitionMetadata("ATTACK_CYCLE", "ATTACK_END",
            new FSMTransitionCriteria(
                () => { return curLaser == null || curLaser.DestroyModule.IsDestroyed; }), false
             )
            );

        // From any state, the effect animator snaps back to IDLE when the main animator is idle,
        // which keeps it from staying stuck in an attack state after a cancel.
        attackFxTransitions.Add(new FSMTransitionMetadata("ANY", "IDLE",
            new FSMTransitionCriteria(
                () => { return TopdownActor.animator.CurrentStateName == "IDLE"; }), false
             )
            );

        attackFxAnimator.SetTransition(attackFxTransitions);
    }
    [ClientRpc]
    void RpcSetAttackAnimationTrigger()
    {
        attackAnimationTrigger.SetValue(true);
    }
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        // The warning and laser are removed before EndAttackAnimation runs, so movement is
        // restored with nothing left on screen. Each reference is nulled so a later cancel does
        // nothing.
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }
        if (curLaser != null)
        {
            curLaser.DestroySelf(true);
            curLaser = null;
        }
        EndAttackAnimation();
        laserSoundEvent.Stop();
    }
    public void Attack()
    {
        // Repeated calls during an attack are ignored, so only one warning and one animation
        // trigger are sent per attack.
        if (!IsAttacking)
        {
            IsAttacking = true;
            CanMove = false;
            // Steering is set through an RPC so that every client stops turning the body while the
            // attack winds up.
            RpcSetSteeringSpeed(0);


            RpcCreateAttackWarning();
            RpcSetAttackAnimationTrigger();

        }
    }
    [ClientRpc]
    void RpcSetSteeringSpeed(float value)
    {
        steeringSpeed = value;
    }
    [ClientRpc]
    void RpcCreateAttackWarning()
    {
        // Any earlier warning is despawned first, so a repeated RPC does not leave stacked lines.
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }

        Vector2 dist = CurrentLookingPosition - GetFirePos();
        // The distance stays 0 unless the prefab's move module is a laser, which gives a
        // zero-length warning line.
        float targetDistance = 0;
        if (this.laserPrefab.MoveModule is BulletMoveModule_Laser laserMove)
        {
            if (!laserMove.ignoreRayCast)
            {
                // Only tile layers are hit-tested, so the warning stops at walls but not at units.
                RaycastHit2D ray = Physics2D.Raycast(GetFirePos(), dist.normalized, laserMove.maxLaserDistance, CombatManager.TileLayerMask);
                if (ray)
                {
                    targetDistance = (ray.point - (Vector2)transform.position).magnitude;
                }
                else
                {
                    targetDistance = laserMove.maxLaserDistance;
                }
            }
            else
            {
                targetDistance = laserMove.maxLaserDistance;
            }
        }
        // The line length is capped, so a maxLaserDistance of 150 draws a line of 99, and a
        // 40-unit wall hit draws one of 40.
        targetDistance = Mathf.Clamp(targetDistance, 0, 99);
        warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(GetFirePos(), GetFirePos() + dist.normalized * targetDistance, AOEWarningFactory.HostileWarningColor, 1.4F);
    }
    public void EndAttackAnimation()
    {
        // Acts only during an attack, so a second call or one after a cancel changes nothing. The
        // RPC is sent only from the server.
        if (IsAttacking)
        {
            IsAttacking = false;
            CanMove = true;
            if (isServer)
            {
                RpcSetSteeringSpeed(1);
            }
        }
    }
    /// <summary>
    /// Sets steering back to 0 while the attack is still running, without changing CanMove or
    /// IsAttacking.
    /// </summary>
    public void EndCycleAnimation()
    {
        if (IsAttacking)
        {
            if (isServer)
            {
                RpcSetSteeringSpeed(0);
            }
        }
    }
    public void Fire()
    {
        // Only the server spawns the bullet. Update steers it from here, and the animators end
        // ATTACK_CYCLE once it is destroyed.
        if (isServer)
        {
            curLaser = Bullet.Pool.Spawn(laserPrefab.gameObject, GetFirePos(), false, EDamageFromType.DirectAttack,
                "BasicAttack", RequestStandardDamage(), 25, 4.5F, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0, GetFirePos(),
                CurrentLookingPosition, null, null);
        }
    }
    public void PlayFireSound()
    {
        // The server is the only caller that reaches the RPC, so clients calling this do nothing
        // and each client plays the sound once.
        if (isServer)
        {
            RpcPlayFireSound();
        }
    }
    [ClientRpc]
    public void RpcPlayFireSound()
    {
        laserSoundEvent.Play();
    }
    public void StopFireSound()
    {
        if (isServer)
        {
            RpcStopFireSound();
        }
    }
    [ClientRpc]
    public void RpcStopFireSound()
    {
        laserSoundEvent.Stop();
    }
    public Vector2 GetFirePos()
    {
        // Converts the 3D world position of firePoint to a Vector2, dropping z. Both the laser
        // anchor and the warning line start here.
        return firePoint.position;
    }
    protected override void DieClientside()
    {
        base.DieClientside();
        // The overlay and effect animators are hidden on death, so their attack and death states
        // stop showing over the dead body.
        unlitAnimator.gameObject.SetActive(false);
        attackFxAnimator.gameObject.SetActive(false);
    }
}
