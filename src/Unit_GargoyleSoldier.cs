/*
 * Runs a networked gargoyle enemy with three attacks: a basic melee strike, a shockwave and a
 * flying smash. The attack entry methods set IsAttacking, lock movement and send ClientRpcs that
 * set CurrentState, which the animation FSM built in SetAnimationTransition reads; animation
 * events then spawn the actual attacks on the server. The flying smash advances through flyPhase
 * in the server's Update: 1 climbs toward targetHeight, 2 hovers for delayFallTimer, 3 falls in a
 * straight line to flySmashLandingPos and fires the landing attack. EndAttackAnimation resets the
 * shared flags, and on the server also clears stagger resistance, flight and warnings. Warning
 * visuals exist only on clients and are created and removed through RPCs.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Serialization;

public class Unit_GargoyleSoldier : UnitAvatar
{
    /// <summary>
    /// Height the flying smash climbs to during flyPhase 1, compared against
    /// TopdownRigidbody.YPosition.
    /// </summary>
    [Header("Fly")] public float targetHeight = 5;
    /// <summary>
    /// Upper bound on how far from the unit the flying smash may land, applied after the tile
    /// raycast.
    /// </summary>
    public float maxDistance = 7;

    /// <summary>
    /// 0 means not flying, 1 rising, 2 hovering before the fall, 3 falling. It is a SyncVar so
    /// clients' FSM can see the value 2 and enter the falling animation.
    /// </summary>
    [SyncVar] public int flyPhase;
    /// <summary>
    /// Hover time in flyPhase 2 before the descent starts; its length is also added to the landing
    /// warning's duration.
    /// </summary>
    Timer delayFallTimer = new Timer(0.33f);
    /// <summary>
    /// Duration of the descent in flyPhase 3; its Ratio drives both the height and the horizontal
    /// movement.
    /// </summary>
    Timer fallingTimer = new Timer(0.2f);
    /// <summary>
    /// Only hits[0].distance is ever read from this buffer.
    /// </summary>
    RaycastHit2D[] hits = new RaycastHit2D[2]; // interrupt 1개만 겹치면 2개를 찾을 수 있음.
    /// <summary>
    /// Synced so clients can place and move the landing warning to the same spot the server aims
    /// at.
    /// </summary>
    [SyncVar] public Vector2 flySmashLandingPos = Vector2.zero;
    /// <summary>
    /// Captured once when the fall begins, so the descent follows a fixed straight line even though
    /// flySmashLandingPos keeps updating.
    /// </summary>
    Vector2 flySmashMoveDelta = Vector2.zero;
    
    /// <summary>
    /// This value only feeds the landing warning's duration in RpcCreateFlyingSmashAOE; it does not
    /// change fallingTimer.
    /// </summary>
    public void SetFlySmashFallTime(float time) {
        this.flySmashFallTime = time;
    }

    [Header("공격 경고")]
    public bool showAttackWarning = true;
    public float attackWarningTime = 0.5f;
    [Header("공격 경고 (원거리)")]
    public float rangedAttackWarningTime = 0.5f;

    public enum EState
    {
        Idle,
        Attack,
        ShockWave,
        FlyingSmash
    }

    public EState CurrentState;
    [Header("Fire")] public WeaponShoulder shoulder;
    public Transform attackPoint;
    public NewWeaponFireData fireData;
    public NewWeaponFireData shockwaveFireData;
    public NewWeaponFireData flyStartFireData;
    public NewWeaponFireData flyingSmashFireData;

    /// <summary>
    /// Set by RpcFlyingSmashLanding and read by the FLYINGSMASH_FALLING to FLYINGSMASH_SMASH
    /// transition; cleared again on cancel.
    /// </summary>
    Trigger flyingSmashLandingAnimationTrigger = new Trigger();
    /// <summary>
    /// Recorded in FlyingSmash_Fall; flyPhase 3 interpolates the height from this value down to 0.
    /// </summary>
    float fallStartHeight;
    float flySmashFallTime;
    UI_AOEWarning_MeleeAttackLine_Windmill currentWarning;
    
    /// <summary>
    /// Backing field of IsFlyingSmashAttacking. It is true from FlyingSmash until
    /// EndAttackAnimation and is synced so clients can keep the warning on the landing spot.
    /// </summary>
    [SyncVar] public bool isFlyingSmashLanding = false;
    /// <summary>
    /// Normalized look direction scaled to length 3, used as the aim offset from attackPoint when
    /// the basic attack fires.
    /// </summary>
    Vector3 attackDir;
    public bool IsAttacking { get; private set; }

    public bool IsFlyingSmashAttacking
    {
        get { return isFlyingSmashLanding; }
        private set { isFlyingSmashLanding = value; }
    }

    UI_AOEWarning_MeleeAttackLine attackWarningObject;
    UI_AOEWarning_RangeAttackLine rangedAttackWarningObject;

    protected override void Update()
    {
        base.Update();
        if (isServer)
        {
            // While a flying smash is active, the landing point is recomputed every frame so it
            // follows the look target. For example, with a target 10 units away and no tile in the
            // way, maxDistance 7 puts it 7 units out; a tile hit at 4 puts it at 4.
            if (IsFlyingSmashAttacking)
            {
                Vector2 delta = CurrentLookingPosition - ((Vector2)transform.position);
                var rayCount = Physics2D.RaycastNonAlloc(transform.position, delta.normalized, hits, delta.magnitude,
                    CombatManager.TileLayerMask);

                float distance = delta.magnitude;

                if (rayCount > 0)
                {
                    distance = hits[0].distance;
                }

                distance = Mathf.Clamp(distance, 0, maxDistance);
                
                this.flySmashLandingPos = ((Vector2)transform.position + (delta.normalized * distance));
            }

            // While rising, any external force decays toward zero and upward velocity is half the
            // remaining height: at y = 1 with targetHeight 5 it is 2, shrinking as the unit nears
            // the target. At or above the target, no velocity is set.
            if (flyPhase == 1)
            {
                if (!TopdownRigidbody.IsGrounded)
                {
                    TopdownRigidbody.SetExternalForce(
                        Vector3.MoveTowards(TopdownRigidbody.ExternalForce, Vector3.zero,
                            TopdownRigidbody.ExternalForceDrag * Time.deltaTime),
                        false);
                }

                var y = TopdownRigidbody.YPosition;
                var deltaY = targetHeight - y;
                
                if (y < targetHeight)
                {
                    TopdownRigidbody.SetGravityVelocity(deltaY * 0.5f);
                }
            }
            else if (flyPhase == 2)
            {
                // When the hover ends, the phase switches to falling, the attack phase is marked
                // Fire, and the fixed move delta is taken from the current landing point.
                if (delayFallTimer.Update(Time.deltaTime))
                {
                    flyPhase = 3;
                    attackPhase = EMonsterAttackPhase.Fire;
                    flySmashMoveDelta = flySmashLandingPos - (Vector2)transform.position;
                }
            }
            else if (flyPhase == 3)
            {
                // The height falls linearly with the timer ratio, for example from fallStartHeight
                // 4 to 2 at ratio 0.5. Each frame moves deltaTime / time of the total delta, so
                // the whole delta is covered over the fall.
                fallingTimer.AddTimer(Time.deltaTime);
                
                TopdownRigidbody.YPosition = (this.fallStartHeight) * (1 - fallingTimer.Ratio);
                TopdownRigidbody.RequestMove(Time.deltaTime / fallingTimer.time * this.flySmashMoveDelta);
                
                // No time is added here; this only checks the timer after the AddTimer above.
                if (fallingTimer.Update(0))
                {
                    this.flyingSmashFireData.CreateAttack(
                        EDamageFromType.DirectAttack, 
                        RequestStandardDamage(), 
                        "BasicAttack", false, this, this.transform.position,
                        this.transform.position, 0, null, null, 1.0f);
                    // Ending the flight here restores gravity and snaps the unit to ground level.
                    // IsFlyingSmashAttacking stays set until EndAttackAnimation.
                    flyPhase = 0;
                    RpcFlyingSmashLanding();
                    RpcRemoveWarning();
                    this.TopdownRigidbody.SetGravityScale(1);
                    this.TopdownRigidbody.YPosition = 0;
                }
            }
        }

        // Runs on every instance. The warning tracks the landing point until the fall begins, then
        // stays where the descent is aimed.
        if (IsFlyingSmashAttacking && currentWarning && flyPhase != 3)
        {
            currentWarning.transform.position = flySmashLandingPos;
        }

        // Rotates the shoulder each frame toward the current look position.
        if (shoulder)
        {
            var angle = BratavexUtility.GetAngle(this.CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0f, 0f, angle);
        }
    }
    
    /// <summary>
    /// Raises the trigger that lets the FSM play the smash animation, and shakes the camera at the
    /// landing spot.
    /// </summary>
    [ClientRpc]
    public void RpcFlyingSmashLanding() {
        flyingSmashLandingAnimationTrigger.SetValue(true);
        GameCamera.Instance.targetTracker.CreateCameraShaking(this.transform.position, EShakeCameraType.Impact, Vector3.up * 0.3f, 0.5f, 1.0f);
    }

    [ClientRpc]
    public void RpcRemoveWarning() {
        if (currentWarning) {
            currentWarning.Despawn();
            currentWarning = null;
        }
        
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }
        if (rangedAttackWarningObject)
        {
            rangedAttackWarningObject.Despawn();
            rangedAttackWarningObject = null;
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();


        // Draws the basic attack's area only when both fireData and attackPoint are assigned.
        if (fireData && attackPoint)
        {
            fireData.DrawGizmos(attackPoint.position);
        }
    }

    /// <summary>
    /// Each attack state is entered from IDLE or MOVE when CurrentState matches and returns to IDLE
    /// through an always-true criterion carrying the extra true argument. The flying smash chains
    /// START, FLYING, FALLING (flyPhase == 2), SMASH (landing trigger), then IDLE.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var meta = base.SetAnimationTransition();

        meta.Add(new FSMTransitionMetadata(
            "IDLE", "MOVE",
            new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; })
        ));
        meta.Add(new FSMTransitionMetadata(
            "MOVE", "IDLE",
            new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; })
        ));

        //Basic
        meta.Add(new FSMTransitionMetadata("MOVE", "ATTACK",
            new FSMTransitionCriteria(() => { return CurrentState == EState.Attack; })
        ));

        meta.Add(new FSMTransitionMetadata("IDLE", "ATTACK",
            new FSMTransitionCriteria(() => { return CurrentState == EState.Attack; })
        ));

        meta.Add(new FSMTransitionMetadata("ATTACK", "IDLE",
            new FSMTransitionCriteria(() => { return true; }),
            true
        ));

        //ShockWave
        meta.Add(new FSMTransitionMetadata("MOVE", "SHOCKWAVE",
            new FSMTransitionCriteria(() => { return CurrentState == EState.ShockWave; })
        ));

        meta.Add(new FSMTransitionMetadata("IDLE", "SHOCKWAVE",
            new FSMTransitionCriteria(() => { return CurrentState == EState.ShockWave; })
        ));

        meta.Add(new FSMTransitionMetadata("SHOCKWAVE", "IDLE",
            new FSMTransitionCriteria(() => { return true; }),
            true
        ));

        //FlyingSmash
        meta.Add(new FSMTransitionMetadata("MOVE", "FLYINGSMASH_START",
            new FSMTransitionCriteria(() => { return CurrentState == EState.FlyingSmash; })
        ));

        meta.Add(new FSMTransitionMetadata("IDLE", "FLYINGSMASH_START",
            new FSMTransitionCriteria(() => { return CurrentState == EState.FlyingSmash; })
        ));

        meta.Add(new FSMTransitionMetadata("FLYINGSMASH_START", "FLYINGSMASH_FLYING",
            new FSMTransitionCriteria(() => { return true; }),
            true
        ));

        meta.Add(new FSMTransitionMetadata("FLYINGSMASH_FLYING", "FLYINGSMASH_FALLING",
            new FSMTransitionCriteria(() => { return this.flyPhase == 2; })
        ));

        meta.Add(new FSMTransitionMetadata("FLYINGSMASH_FALLING", "FLYINGSMASH_SMASH",
            new FSMTransitionCriteria(flyingSmashLandingAnimationTrigger.IsTriggered)
        ));

        meta.Add(new FSMTransitionMetadata("FLYINGSMASH_SMASH", "IDLE",
            new FSMTransitionCriteria(() => { return true; }),
            true
        ));
        
        return meta;
    }

    /// <summary>
    /// Being hit ends the fire phase first (Fire to EndOfAttack) and then the whole attack, which
    /// resets the phase to None and gives movement back.
    /// </summary>
    public override void OnStartHitFeedback(int hitLevel)
    {
        base.OnStartHitFeedback(hitLevel);
        EndFireAnimation();
        EndAttackAnimation();
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        
        EndAttackAnimation();
    }

    /// <summary>
    /// Clearing the trigger keeps a stale landing from skipping the falling animation on the next
    /// flying smash.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        
        flyingSmashLandingAnimationTrigger.SetValue(false);
        if (CurrentState != EState.Idle)
        {
            CurrentState = EState.Idle;
        }
    }

    public void BasicAttack()
    {
        // Ignores the call while any attack is running, so attacks cannot overlap.
        if (IsAttacking) return;

        IsAttacking = true;
        attackPhase = EMonsterAttackPhase.Ready;
        CanMove = false;
        
        RpcBasicAttack();

        attackDir = (CurrentLookingPosition - (Vector2)transform.position).normalized * 3;
        // Steering is disabled for the attack and set back to 1 in EndAttackAnimation.
        steeringSpeed = 0;
        
        // Warning size: width is the projectile width, and length is the dash distance plus half
        // the projectile length. For example, dash 2 with size (1, 2) gives (1, 3).
        Vector2 attackArea = new Vector2(0, this.fireData.CalculateAttackDashDistance());
        var angle = BratavexUtility.GetAngleFromVector(attackDir);
        var projectileSize = this.fireData.GetProjectileSize(angle);
        attackArea.x += projectileSize.x;
        attackArea.y += projectileSize.y * 0.5f;
        
        if (showAttackWarning) {
            RpcCreateAttackWarning(this.attackDir, attackArea);
        }
    }

    [ClientRpc]
    public void RpcBasicAttack()
    {
        CurrentState = EState.Attack;
    }

    /// <summary>
    /// Starts the same way as BasicAttack. The damage itself is spawned later by
    /// FireShockwaveAnimation toward the look position.
    /// </summary>
    public void Shockwave()
    {
        if (IsAttacking) return;

        IsAttacking = true;
        attackPhase = EMonsterAttackPhase.Ready;
        CanMove = false;
        
        RpcShockwave();
        steeringSpeed = 0; 
        if (showAttackWarning) {
            RpcCreateRangedAttackWarning();
        }
    }

    [ClientRpc]
    public void RpcShockwave()
    {
        CurrentState = EState.ShockWave;
    }

    public void FlyingSmash()
    {
        // Only the server starts a flying smash; on clients the call does nothing.
        if (!isServer)
        {
            return;
        }
        
        if (IsAttacking) return;

        IsAttacking = true;
        CanMove = false;
        IsFlyingSmashAttacking = true;
        
        // Stagger resistance is removed in EndAttackAnimation only while IsFlyingSmashAttacking is
        // still true, which keeps the add and the remove paired.
        AddStaggerResist(100);
        
        // Same tile-limited, maxDistance-clamped landing calculation as in Update, done once here
        // so the landing point is set before the warning RPC.
        Vector2 delta = CurrentLookingPosition - ((Vector2)transform.position);
        var rayCount = Physics2D.RaycastNonAlloc(transform.position, delta.normalized, hits, delta.magnitude,
            CombatManager.TileLayerMask);

        float distance = delta.magnitude;
        
        if (rayCount > 0)
        {
            distance = hits[0].distance;
        }

        distance = Mathf.Clamp(distance, 0, maxDistance);
        
        this.flySmashLandingPos = (transform.position + (Vector3)delta.normalized * distance);
        
        RpcFlyingSmash();
        
        if (showAttackWarning)
        {
            RpcCreateFlyingSmashAOE();
        }
    }

    [ClientRpc]
    public void RpcFlyingSmash()
    {
        CurrentState = EState.FlyingSmash; 
    }

    /// <summary>
    /// Animation event that begins the hover before the fall. It works only on the server during a
    /// flying smash and records the height the descent starts from.
    /// </summary>
    public void FlyingSmash_Fall() {
        if (isServer && IsFlyingSmashAttacking)
        {
            attackPhase = EMonsterAttackPhase.Ready;
            flyPhase = 2;
            steeringSpeed = 0; 
            fallStartHeight = TopdownRigidbody.YPosition;
        }
    }

    /// <summary>
    /// The warning lasts flySmashFallTime plus the hover delay. With no CombatManager the warning
    /// is always shown.
    /// </summary>
    [ClientRpc]
    public void RpcCreateFlyingSmashAOE() {
        if ((CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this)))
        {
            if (currentWarning)
            {
                currentWarning.Despawn();
                currentWarning = null;
            }
            currentWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(flySmashLandingPos, flyingSmashFireData.GetProjectileSize(0), 0, flySmashFallTime + delayFallTimer.time, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    /// <summary>
    /// Safe to call more than once: each reset is guarded by its flag, and the server-side cleanup
    /// acts only on an active flying smash or a nonzero flyPhase.
    /// </summary>
    public void EndAttackAnimation()
    {
        if (CurrentState != EState.Idle)
        {
            CurrentState = EState.Idle;
        }

        if (IsAttacking)
        {
            IsAttacking = false;
            attackPhase = EMonsterAttackPhase.None;
            CanMove = true;
            steeringSpeed = 1;
        }

        if (isServer)
        {
            if (IsFlyingSmashAttacking)
            {
                RemoveStaggerResist(100);
                IsFlyingSmashAttacking = false;
            }
            
            // Removes any client warnings whether or not an attack was running.
            RpcDespawnWarning();
            if (flyPhase > 0)
            {
                this.TopdownRigidbody.SetGravityScale(1);
                flyPhase = 0;
            }
        }
    }

    [ClientRpc]
    public void RpcDespawnWarning()
    {
        if (currentWarning) {
            currentWarning.Despawn();
            currentWarning = null;
        }
        
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }
        if (rangedAttackWarningObject)
        {
            rangedAttackWarningObject.Despawn();
            rangedAttackWarningObject = null;
        }
    }

    public void BeginFireAnimation()
    {
        // The attack fires only once per attack. A repeated animation event finds the phase is no
        // longer None or Ready and does nothing.
        if (attackPhase == EMonsterAttackPhase.None || attackPhase == EMonsterAttackPhase.Ready)
        {
            attackPhase = EMonsterAttackPhase.Fire;

            // Animation events change the phase on every instance, but only the server spawns the
            // attack.
            if (isServer)
            {
                fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), 
                    "BasicAttack", false, this,
                    attackPoint.position, attackPoint.position + attackDir, 0, null, null, 1.0f);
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

    public void FireShockwaveAnimation()
    {
        // Uses the same fire-once gate as BeginFireAnimation, aimed from the unit's position
        // toward the look position.
        if (attackPhase == EMonsterAttackPhase.None || attackPhase == EMonsterAttackPhase.Ready)
        {
            attackPhase = EMonsterAttackPhase.Fire;

            if (isServer)
            {
                shockwaveFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), 
                    "BasicAttack", false, this,
                    transform.position, CurrentLookingPosition, 0, null, null, 1.0f);
            }
        }
    }

    /// <summary>
    /// Animation event that starts flight, ignored unless a flying smash is in progress.
    /// </summary>
    public void StartFlyAnimation()
    {
        if (!IsAttacking)
        {
            return;
        }

        if (!IsFlyingSmashAttacking)
        {
            return;
        }
        
        if (isServer)
        {
            // Gravity is turned off so the rise in Update can set velocity freely;
            // flyStartFireData spawns a zero-damage attack at the take-off point.
            flyPhase = 1;
            TopdownRigidbody.SetGravityScale(0);

            flyStartFireData.CreateAttack(EDamageFromType.DirectAttack, 0, null, false, this, transform.position,
                transform.position, 0, null, null, 1.0f);
        }

        // Runs on every instance that reaches this point.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector3.up * 0.1f, 0.2f, 1f);
    }
    
    [ClientRpc]
    private void RpcCreateAttackWarning(Vector2 attackDir, Vector2 attackArea) {
        if (this.attackWarningObject != null) {
            this.attackWarningObject.Despawn();
            this.attackWarningObject = null;
        }
        
        if ((CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))){
            var angle = BratavexUtility.GetAngleFromVector(attackDir);
            this.attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(this.attackPoint.position, attackArea,
                angle, this.attackWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    [ClientRpc]
    private void RpcCreateRangedAttackWarning() {
        if (this.rangedAttackWarningObject != null) {
            this.rangedAttackWarningObject.Despawn();
            this.rangedAttackWarningObject = null;
        }
        
        if ((CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))) {
            // The ranged warning is a fixed 4-unit line from the unit toward its look position.
            Vector2 delta = CurrentLookingPosition - ((Vector2)transform.position);
            delta = delta.normalized * 4;
            
            this.rangedAttackWarningObject = AOEWarningFactory.CreateAoe_RangeAttackLine(this.transform.position,
                (Vector3)((Vector2)this.transform.position + delta),
                AOEWarningFactory.HostileWarningColor, rangedAttackWarningTime);
        }
    }
}
