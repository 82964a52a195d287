/*
 * Drives a multi-pattern boss over Mirror networking. Entry methods, mostly marked [Server], set
 * patternState, zero steeringSpeed and clear sharedCB, then a ClientRpc raises an animation
 * trigger and may show AOE warnings. Animation events (the ...Animation methods) call back in: the
 * server spawns bullets or attacks, and clients play effects. Bomb punch, tackle, bomb spread and
 * remote dynamite return to Idle through their End method; missile and stomp return to Idle from
 * phase machines in Update. Synced phases and flags feed the state machine built in
 * SetAnimationTransition. CancelCurrentAction and OnRpcCancelCurrentAction abort any pattern
 * midway on the server and on clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

/// <summary>
/// When HardPatternActivated is set, bomb punch also fires backwards, tackle drops three dynamites
/// per tick instead of one, the missile blast adds two rings and two points per ring, and bomb
/// spread throws one extra bomb.
/// </summary>
public class Unit_MoleBigBomb : UnitAvatar, IHardPatternUnit
{
    public enum EPatternState
    {
        Idle,
        BombPunch,
        Tackle,
        Missile,
        BombSpread,
        RemoteDynamite,
        Stomp
    }

    public bool HardPatternActivated { get; set; }

    /// <summary>
    /// Server-side record of the running pattern; it is not a SyncVar, so clients follow the
    /// animation triggers and synced phases instead.
    /// </summary>
    public EPatternState patternState;

    [Header("Collision")]
    private RaycastHit2D[] hits = new RaycastHit2D[10];
    /// <summary>
    /// List of CombatBehaviours already hit during the current pattern. Every pattern start clears
    /// it. The tackle check adds to it to damage each target once, and the same list is handed to
    /// every bullet spawned for the pattern.
    /// </summary>
    private List<CombatBehaviour> sharedCB = new List<CombatBehaviour>();

    [Header("BOmb Punch")]
    public GameObject bombPunchBulletPrefab;
    public int bombPunchBulletCount = 30;
    public float bombPunchAngleError = 135f;
    public Transform bombPunchPoint;
    public GameObject bigBombFxObject;
    /// <summary>
    /// Set by RpcBombPunch and read later by BombPunchFireAnimation to aim the bullets.
    /// </summary>
    private Vector2 bombPunchTargetPositionClientside;
    private Trigger bombPunchAnimationTriggerClientide = new Trigger();
    /// <summary>
    /// Warning arcs currently on screen for bomb punch: one normally, two when the opposite side is
    /// also attacked.
    /// </summary>
    private List<UI_AOEWarning_BigBombArc> bombPunchAttackWarningObject = new List<UI_AOEWarning_BigBombArc>();

    [Header("Tackle")]
    [SyncVar]
    public bool isTackleRunning;
    /// <summary>
    /// Mirror setter that marks dirty bit 1 so the flag replicates; the server must assign through
    /// this property rather than the field.
    /// </summary>
    public bool NetworkisTackleRunning { get => isTackleRunning; set => GeneratedSyncVarSetter(value, ref isTackleRunning, 1uL, null); }
    public GameObject tackleFxPrefab;
    public float tackleCollisionRadius = 1f;
    public Vector2 tackleCollisionOffset = new Vector2(0f, 0.5f);
    private Vector2 tackleDirectionClientside;
    private UI_AOEWarning_MeleeAttackLine tackleAttackWarningObject;
    public float tackleSpeed = 12f;
    /// <summary>
    /// Tackle length: when this timer fires the server ends the run. At tackleSpeed 12 over 1 s the
    /// boss covers about 12 units, the length used for the warning line.
    /// </summary>
    public Timer tackleMoveTimer = new Timer(1f);
    /// <summary>
    /// Interval between tackle hit checks on the server.
    /// </summary>
    public Timer tackleCollisionTimer = new Timer(0.1f);
    public Timer tackleSilhouetteTimer = new Timer(0.1f);
    public Timer tackleFxTimer = new Timer(0.1f);
    private Trigger tackleAnimationTriggerClientide = new Trigger();
    public NewWeaponFireData tackleDynamiteFireData;
    /// <summary>
    /// Interval between dynamite drops while a tackle is running.
    /// </summary>
    public Timer tackleDynamiteFireTimer = new Timer(0.3f);

    [Header("Missile")]
    public AnimationCurve missileUpGravityCurve = new AnimationCurve();
    /// <summary>
    /// Seconds since the missile rise began; it drives the rise curve and the 0.5 s threshold for
    /// becoming untargetable.
    /// </summary>
    public float missileUpTimer;
    public GameObject fallParticleFxPrefab;
    public StudioEventEmitter dustFallSoundEvent;
    public StudioEventEmitter missileExplosionSoundEvent;
    public GameObject missileExplosionBulletPrefab;
    /// <summary>
    /// Random ring rotation chosen per missile drop and sent to clients, so the server explosions
    /// and the client warnings use the same angles.
    /// </summary>
    public float missileAngleOffset = 0f;
    public GameObject missileWarningFxPrefab;
    private Trigger missileAnimationTriggerClientide = new Trigger();
    /// <summary>
    /// Pause after the missile lands before the pattern returns to Idle (phase 3 to 0).
    /// </summary>
    public Timer missilePatternDelayTimer = new Timer(1f);
    [SyncVar(hook = nameof(HookMissilePhaseValue))]
    public int missilePhase; // 0 = none, 1 = up, 2 = down , 3 = delay
    /// <summary>
    /// Dirty bit 2; the hook runs on clients on change and toggles the jetpack and tombstone flame
    /// objects.
    /// </summary>
    public int NetworkmissilePhase { get => missilePhase; set => GeneratedSyncVarSetter(value, ref missilePhase, 2uL, HookMissilePhaseValue); }
    /// <summary>
    /// Server-only guard that pairs each decrement of canBeTarget with exactly one increment,
    /// whether the missile lands or is cancelled.
    /// </summary>
    private bool isFlying = false;
    public Vector3 missileAttackPositionClientside;
    public GameObject jetpackFlameFxObject;
    public GameObject tombstoneFlameFxObject;

    [Header("Remote Dynamite")]
    public GameObject remoteSignalFxObject;
    public MoleBigBombDynamiteZone remoteDynamiteZone;
    private Trigger remoteDynamiteAnimationTriggerClientide = new Trigger();

    [Header("Bomb Sread")]
    public GameObject bombSpreadBulletPrefab;
    private Trigger bombSpreadAnimationTriggerClientide = new Trigger();
    /// <summary>
    /// Seconds the server has kept zoomOut on; after 3 s the flag is cleared.
    /// </summary>
    private float bombSpreadZoomInTimer;

    [Header("Stomp")]
    public NewWeaponFireData stompFireData;
    public AnimationCurve stompGravityCurve = new AnimationCurve();
    [SyncVar]
    public int stompJumpPhase; // 0 = none, 1 = up, 2 = down
    public int NetworkstompJumpPhase { get => stompJumpPhase; set => GeneratedSyncVarSetter(value, ref stompJumpPhase, 4uL, null); }
    private Trigger stompAnimationTriggerClientide = new Trigger();
    public StudioEventEmitter stompAttackSoundEvent;
    public GameObject stompAttackFxPrefab;
    private Vector2 stompVelocityClientside;
    /// <summary>
    /// Seconds into the stomp rise; at 0.73 the server switches to falling.
    /// </summary>
    private float stomJumpTimer;

    /// <summary>
    /// Warning shown for the stomp landing area; despawned on landing, on cancel, or when a new one
    /// replaces it.
    /// </summary>
    private UI_AOEWarning_MeleeAttackLine_Windmill currentStompWarning;

    [Header("Die Booster")]
    [SyncVar]
    public int boosterBrokenPhase = 0;
    public GameObject boosterBrokenFxPrefab;
    /// <summary>
    /// Interval for booster debris effects on clients; Update shortens it after each spawn.
    /// </summary>
    private Timer boosterBrokenTimer = new Timer(0.5f);
    /// <summary>
    /// Vertical velocity fed to the rigidbody in booster phase 2; grows by 10 per second.
    /// </summary>
    public float boosterSpeed = 0f;

    [Header("Zoom Out")]
    [SyncVar]
    public bool zoomOut;
    /// <summary>
    /// Dirty bit 16; clients react to changes in Update through zoomOutClientside.
    /// </summary>
    public bool NetworkzoomOut { get => zoomOut; set => GeneratedSyncVarSetter(value, ref zoomOut, 16uL, null); }
    /// <summary>
    /// Client-only edge detector so SetZoom and ResetZoom are each called once per change of
    /// zoomOut, not every frame.
    /// </summary>
    private bool zoomOutClientside;

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        // Draws the same circle, offset and radius, that the tackle hit check casts in Update.
        Gizmos.DrawWireSphere(transform.position + (Vector3)tackleCollisionOffset, tackleCollisionRadius);
    }

    protected override void Update()
    {
        base.Update();

        // after stopping rocket and falling
        if (boosterBrokenPhase == 1 || boosterBrokenPhase == 2)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking((Vector2)transform.position + new Vector2(0, 0.5f), EShakeCameraType.Continous, Vector2.one * 0.05f, 0.06f);
        }

        // when falling off
        if (boosterBrokenPhase > 0 && boosterBrokenPhase < 3)
        {
            if (isClient && boosterBrokenTimer.Update(Time.deltaTime))
            {
                // Shortens the interval by 0.12 per spawn with a floor of 0.12, so debris speeds
                // up: 0.5, 0.38, 0.26, 0.14, then 0.12 from then on.
                boosterBrokenTimer.time -= 0.12f;
                if (boosterBrokenTimer.time < 0.12f)
                {
                    boosterBrokenTimer.time = 0.12f;
                }
                SpriteFx fx = SpriteFx.Pool.Spawn(boosterBrokenFxPrefab, (Vector2)transform.position + new Vector2(UnityEngine.Random.Range(-0.5f, 0.5f), - 0.001f), null);
                // Lifts the effect's body by a random 0 to 1 above the current height, so debris
                // appears scattered along the body.
                fx.SetBodyYPos(TopdownRigidbody.YPosition + UnityEngine.Random.Range(0f, 1f));
            }
        }

        // fallen
        if (boosterBrokenPhase == 2)
        {
            if(isClient && !jetpackFlameFxObject.activeSelf)
            {
                jetpackFlameFxObject.SetActive(true);
            }

            if (isServer)
            {
                // With gravity scale 0 the gravity velocity stays as set, so the vertical speed
                // rises by 10 each second: about 10 after 1 s, 20 after 2 s.
                boosterSpeed += Time.deltaTime * 10;
                TopdownRigidbody.SetGravityVelocityAndScale(boosterSpeed, 0f);
            }
        }

        if (boosterBrokenPhase == 3 && isServer)
        {
            // Zeroes both gravity velocity and scale each frame so the body holds its height in
            // phase 3.
            TopdownRigidbody.SetGravityVelocityAndScale(0f, 0f);
        }

        if (isServer && zoomOut)
        {
            bombSpreadZoomInTimer += Time.deltaTime;

            // Server-side timeout; BombSpread resets the timer to 0 before raising the flag, so
            // each bomb spread keeps the camera zoomed out for about 3 s.
            if(bombSpreadZoomInTimer > 3)
            {
                bombSpreadZoomInTimer = 0;
                NetworkzoomOut = false;
            }
        }

        if (isTackleRunning)
        {
            if (transformAuthority)
            {
                // Movement is applied only on the instance holding transform authority, using the
                // normalized direction delivered by RpcTackle; at speed 12 this is 12 units per
                // second.
                TopdownRigidbody.RequestMove(tackleSpeed * Time.deltaTime * tackleDirectionClientside);
            }

            if (isServer)
            {
                if (tackleDynamiteFireTimer.Update(Time.deltaTime))
                {
                    // Random point within 3.5 units, then x halved, giving an ellipse 1.75 wide
                    // and 3.5 tall in world axes around the boss; each dynamite deals half
                    // standard damage.
                    Vector2 randomForwardPosition = UnityEngine.Random.insideUnitCircle * 3.5f;
                    randomForwardPosition.x /= 2;
                    tackleDynamiteFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * 0.5f, "BasicAttack", false,
                        this, transform.position, (Vector2)transform.position + randomForwardPosition, TopdownActor.size.y* 0.5f);

                    if (HardPatternActivated)
                    {
                        // Hard mode adds two more drops per tick with radii 2 and 6.5, again with
                        // x halved, so near and far areas are covered as well.
                        Vector2 randomForwardPosition2 = UnityEngine.Random.insideUnitCircle * 2f;
                        randomForwardPosition2.x /= 2;
                        tackleDynamiteFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * 0.5f, "BasicAttack", false,
                            this, transform.position, (Vector2)transform.position + randomForwardPosition2, TopdownActor.size.y * 0.5f);

                        Vector2 randomForwardPosition3 = UnityEngine.Random.insideUnitCircle * 6.5f;
                        randomForwardPosition3.x /= 2;
                        tackleDynamiteFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * 0.5f, "BasicAttack", false,
                            this, transform.position, (Vector2)transform.position + randomForwardPosition3, TopdownActor.size.y * 0.5f);
                    }
                }

                if (tackleMoveTimer.Update(Time.deltaTime))
                {
                    // Clearing the flag stops movement and lets clients' TACKLE_LOOP leave for
                    // TACKLE_END; TackleEndAnimation then returns the server to Idle.
                    NetworkisTackleRunning = false;
                }

                if (tackleCollisionTimer.Update(Time.deltaTime))
                {
                    // A zero direction with distance 0 makes the cast an overlap test of the
                    // circle at the offset position on the 1F combat layer.
                    int hitCount = Physics2D.CircleCastNonAlloc((Vector2)transform.position + tackleCollisionOffset, tackleCollisionRadius, Vector2.zero, hits, 0, CombatManager.Topdown1FLayerMask);

                    for (int i = 0; i < hitCount; i++)
                    {
                        Hitbox hitbox = hits[i].transform.GetComponent<Hitbox>();
                        CombatBehaviour cb = hitbox != null ? hitbox.GetCombatBehaviour(0) : null;
                        if (cb)
                        {
                            // Each CombatBehaviour is damaged at most once per tackle even though
                            // the check repeats every 0.1 s while the boss keeps touching it.
                            if (!sharedCB.Contains(cb))
                            {
                                sharedCB.Add(cb);

                                var dmg = DamageInstance.GetDamage(this, "BasicAttack", hits[i].point, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                                    RequestStandardDamage(), EDamageType.Slice, EDamageFromType.DirectAttack, tackleDirectionClientside, 25, 2.5f);
                                cb.ApplyDamage(dmg);
                            }
                        }
                    }
                }
            }

            if (isClient)
            {
                if (tackleFxTimer.Update(Time.deltaTime))
                {
                    // Dash effect rotated to the tackle direction and raised 0.5 to sit on the
                    // body.
                    var fx = SpriteFx.Pool.Spawn(tackleFxPrefab, transform.position);
                    fx.SetBodyYPos(0.5f);
                    fx.SetRotation(new Vector3(0, 0, BratavexUtility.GetAngle(tackleDirectionClientside)));
                }

                if (tackleSilhouetteTimer.Update(Time.deltaTime))
                {
                    var silhouette = SilhouetteFx.Pool.Spawn(transform.position);
                    // Fading afterimage at 35% alpha, copied from the current body sprite.
                    Color tweenColor = new Color(1, 1, 1, 0.35f);
                    silhouette.SetSprite(TopdownActor.bodyRenderer.sprite, tweenColor, Vector3.one, 0.35f);
                }
            }
        }

        if (patternState == EPatternState.Missile)
        {
            if (isServer)
            {
                if(missilePhase == 1)
                {
                    missileUpTimer += Time.deltaTime;
                    // Vertical velocity follows the rise curve scaled by 15; gravity scale was
                    // zeroed in MissileUpStartAnimation, so the curve alone sets the rise.
                    TopdownRigidbody.SetGravityVelocity(missileUpGravityCurve.Evaluate(missileUpTimer) * 15);
                    if(!isFlying && missileUpTimer > 0.5f)
                    {
                        isFlying = true;
                        // canBeTarget is used as a counter: decrementing rather than writing a
                        // fixed value keeps other contributors to it intact, and the landing
                        // branch or cancel adds the 1 back.
                        NetworkcanBeTarget = (sbyte)(canBeTarget - 1);
                    }
                }
                else if(missilePhase == 2)
                {
                    // Phase 2 is entered by MissileDown, which drops the boss from height 20 with
                    // gravity; this check waits for touchdown.
                    if(TopdownRigidbody.IsGrounded)
                    {
                        if(isFlying)
                        {
                            isFlying = false;
                            NetworkcanBeTarget = (sbyte)(canBeTarget + 1);
                        }
                        NetworkmissilePhase = 3;
                        steeringSpeed = 1;
                        Debug.Log("Missile Attack");
                        RpcMissileAttackFired();
                        // Server spawns the damaging rings; clients were already shown matching
                        // warnings by RpcMissileDown.
                        StartCoroutine(ServerMissileExplosionCoroutine());
                    }
                }
                else if (missilePhase == 3)
                {
                    if(missilePatternDelayTimer.Update(Time.deltaTime))
                    {
                        NetworkmissilePhase = 0;
                        patternState = EPatternState.Idle;
                    }
                }
            }
        }
        else if(patternState == EPatternState.Stomp)
        {
            if(isServer)
            {
                if(stompJumpPhase == 1)
                {
                    stomJumpTimer += Time.deltaTime;
                    // Rise velocity from the stomp curve scaled by 10, with gravity scale 0 set in
                    // StompJumpUpAnimation.
                    TopdownRigidbody.SetGravityVelocity(stompGravityCurve.Evaluate(stomJumpTimer) * 10);
                    // 0.73 s matches the divisor of stompVelocityClientside and the warning
                    // duration, so the boss peaks as the horizontal move ends and the warning
                    // expires.
                    if(stomJumpTimer > 0.73f)
                    {
                        // Fast fall at -25 with normal gravity; phase 2 lets clients' STOMP_UP
                        // switch to STOMP_FALL.
                        TopdownRigidbody.SetGravityVelocityAndScale(-25f, 1f);
                        NetworkstompJumpPhase = 2;
                    }

                    // Horizontal drift toward the stomp target runs only where this instance is
                    // the server and also holds transform authority.
                    if (transformAuthority)
                    {
                        TopdownRigidbody.RequestMove(stompVelocityClientside * Time.deltaTime);
                    }
                }
                else if(stompJumpPhase == 2)
                {
                    if(TopdownRigidbody.IsGrounded)
                    {
                        // Attack centered on the landing point with the stomp fire data; zero
                        // height.
                        stompFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false,
                            this, transform.position, transform.position, 0);
                        patternState = EPatternState.Idle;
                        steeringSpeed = 1f;
                        Debug.Log("Stomp Attack");
                        RpcStompAttackFired();
                        // Phase 0 moves clients' STOMP_FALL clip to STOMP_LANDING.
                        NetworkstompJumpPhase = 0;
                        if(currentStompWarning)
                        {
                            currentStompWarning.Despawn();
                            currentStompWarning = null;
                        }
                    }
                }
            }
        }

        if (isClient)
        {
            if (zoomOut)
            {
                if (!zoomOutClientside)
                {
                    zoomOutClientside = true;
                    if(GameCamera.Instance)
                    {
                        // Zooms the camera out for bomb spread; the exact meaning of the two
                        // arguments is defined by the target tracker.
                        GameCamera.Instance.targetTracker.SetZoom(7f, 1.75f);
                    }
                }
            }
            else
            {
                if (zoomOutClientside)
                {
                    zoomOutClientside = false;
                    if (GameCamera.Instance)
                    {
                        GameCamera.Instance.targetTracker.ResetZoom(0.3f);
                    }
                }
            }
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        // Builds on the base transitions; each pattern's trigger starts it from IDLE. Transitions
        // with an always-true criterion and the extra true flag chain one clip to the next; the
        // others wait on a synced value such as isTackleRunning, missilePhase or stompJumpPhase.
        var history = base.SetAnimationTransition();
        // IDLE => BOMBPUNCH
        history.Add(new FSMTransitionMetadata("IDLE", "BOMBPUNCH", new FSMTransitionCriteria(() => bombPunchAnimationTriggerClientide.IsTriggered())));
        history.Add(new FSMTransitionMetadata("BOMBPUNCH", "IDLE", new FSMTransitionCriteria(() => true), true));

        // IDLE => TACKLE
        // TACKLE > TACKLE_LOOP
        history.Add(new FSMTransitionMetadata("IDLE", "TACKLE", new FSMTransitionCriteria(() => tackleAnimationTriggerClientide.IsTriggered())));
        history.Add(new FSMTransitionMetadata("TACKLE", "TACKLE_LOOP", new FSMTransitionCriteria(() => true), true));
        // TACKLE_LOOP > TACKLE_END
        history.Add(new FSMTransitionMetadata("TACKLE_LOOP", "TACKLE_END", new FSMTransitionCriteria(() => !isTackleRunning)));
        // TACKLE_END > IDLE
        history.Add(new FSMTransitionMetadata("TACKLE_END", "IDLE", new FSMTransitionCriteria(() => true), true));


        // IDLE => MISSILE_READY
        // MISSILE_READY > MISSILE_UP
        history.Add(new FSMTransitionMetadata("IDLE", "MISSILE_READY", new FSMTransitionCriteria(() => missileAnimationTriggerClientide.IsTriggered())));
        history.Add(new FSMTransitionMetadata("MISSILE_READY", "MISSILE_UP", new FSMTransitionCriteria(() => true), true));
        // MISSILE_UP > MISSILE_ATTACK
        history.Add(new FSMTransitionMetadata("MISSILE_UP", "MISSILE_ATTACK", new FSMTransitionCriteria(() => missilePhase == 2)));
        // MISSILE_ATTACK > IDLE
        history.Add(new FSMTransitionMetadata("MISSILE_ATTACK", "IDLE", new FSMTransitionCriteria(() => missilePhase == 0 || missilePhase == 3) ));

        // IDLE => BOMBSPREAD
        history.Add(new FSMTransitionMetadata("IDLE", "BOMBSPREAD", new FSMTransitionCriteria(() => bombSpreadAnimationTriggerClientide.IsTriggered())));
        history.Add(new FSMTransitionMetadata("BOMBSPREAD", "IDLE", new FSMTransitionCriteria(() => true), true));

        // IDLE => REMOTEDYNAMITE
        history.Add(new FSMTransitionMetadata("IDLE", "REMOTEDYNAMITE", new FSMTransitionCriteria(() => remoteDynamiteAnimationTriggerClientide.IsTriggered())));
        history.Add(new FSMTransitionMetadata("REMOTEDYNAMITE", "IDLE", new FSMTransitionCriteria(() => true), true));

        // IDLE => STOMP_READY
        history.Add(new FSMTransitionMetadata("IDLE", "STOMP_READY", new FSMTransitionCriteria(() => stompAnimationTriggerClientide.IsTriggered())));
        history.Add(new FSMTransitionMetadata("STOMP_READY", "STOMP_UP", new FSMTransitionCriteria(() => true), true));

        // STOMP_UP => STOMP_FALL
        history.Add(new FSMTransitionMetadata("STOMP_UP", "STOMP_FALL", new FSMTransitionCriteria(() => stompJumpPhase == 2)));
        history.Add(new FSMTransitionMetadata("STOMP_FALL", "STOMP_LANDING", new FSMTransitionCriteria(() => stompJumpPhase == 0)));
        history.Add(new FSMTransitionMetadata("STOMP_LANDING", "IDLE", new FSMTransitionCriteria(() => true), true));

        // BOOSTER BROKEN
        history.Add(new FSMTransitionMetadata("IDLE", "BOOSTERBROKEN", new FSMTransitionCriteria(() => boosterBrokenPhase > 0)));
        history.Add(new FSMTransitionMetadata("MOVE", "BOOSTERBROKEN", new FSMTransitionCriteria(() => boosterBrokenPhase > 0)));
        history.Add(new FSMTransitionMetadata("AIRBORNE", "BOOSTERBROKEN", new FSMTransitionCriteria(() => boosterBrokenPhase > 0)));
        history.Add(new FSMTransitionMetadata("DEADAIRBORNE", "BOOSTERBROKEN", new FSMTransitionCriteria(() => boosterBrokenPhase > 0)));
        history.Add(new FSMTransitionMetadata("FALL", "BOOSTERBROKEN", new FSMTransitionCriteria(() => boosterBrokenPhase > 0)));
        history.Add(new FSMTransitionMetadata("DEADFALL", "BOOSTERBROKEN", new FSMTransitionCriteria(() => boosterBrokenPhase > 0)));
        return history;
    }


    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        // The End methods reset only if their own pattern is active, so calling both is harmless
        // when another pattern is running.
        BombPunchEndAnimation();
        TackleEndAnimation();
        NetworkisTackleRunning = false;
        patternState = EPatternState.Idle;
        // Restores the targetability decremented during the missile rise; skipped if the boss had
        // not yet been flying for 0.5 s.
        if (isFlying)
        {
            isFlying = false;
            NetworkcanBeTarget = (sbyte)(canBeTarget + 1);
        }
        if (missilePhase == 1)
        {
            // Only the rise zeroed gravity scale, so only phase 1 needs it restored to 1.
            TopdownRigidbody.SetGravityVelocityAndScale(0, 1);
        }
        missilePatternDelayTimer.SetTimer(0);
        NetworkmissilePhase = 0;
        if (stompJumpPhase != 0)
        {
            // Any stomp phase may have left gravity scale at 0 (rise), so it is reset to 1 before
            // clearing the phase.
            TopdownRigidbody.SetGravityScale(1f);
        }
        NetworkstompJumpPhase = 0;
        missilePatternDelayTimer.SetTimer(0);
        sharedCB.Clear();
        // Also clears the zoom so clients restore the camera even if bomb spread is cut short.
        NetworkzoomOut = false;
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        // Client side of a cancel: removes every warning this unit created so none outlives the
        // aborted attack.
        if (currentStompWarning)
        {
            currentStompWarning.Despawn();
            currentStompWarning = null;
        }

        if (tackleAttackWarningObject)
        {
            tackleAttackWarningObject.Despawn();
            tackleAttackWarningObject = null;
        }
        foreach (UI_AOEWarning_BigBombArc bombPunch in bombPunchAttackWarningObject)
        {
            bombPunch.Despawn();
        }
        bombPunchAttackWarningObject.Clear();

        // Clears the triggers so an animation queued by an RPC that has not yet been consumed does
        // not start after the cancel.
        stompAnimationTriggerClientide.SetValue(false);
        bombSpreadAnimationTriggerClientide.SetValue(false);
        remoteDynamiteAnimationTriggerClientide.SetValue(false);
        missileAnimationTriggerClientide.SetValue(false);
        tackleAnimationTriggerClientide.SetValue(false);
    }

    public void ReadyDramaticDie()
    {
        if (isServer)
        {
            // Server clears this unit's bullets and any remote dynamite before the death sequence,
            // so nothing keeps dealing damage after it.
            DespawnAllBullet();
            remoteDynamiteZone.CancelDynamite();
        }
    }

    #region Bomb Punch
    [Server]
    public void BombPunch(Vector2 targetPosition)
    {
        // With no active server the call does nothing apart from logging a warning; the same guard
        // opens every [Server] method here.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_MoleBigBomb::BombPunch(UnityEngine.Vector2)' called when server was not active");
            return;
        }
        patternState = EPatternState.BombPunch;
        steeringSpeed = 0f;
        sharedCB.Clear();
        // The hard-pattern flag is sent so clients know whether to draw the second, opposite
        // warning.
        RpcBombPunch(targetPosition, HardPatternActivated);
    }

    [ClientRpc]
    private void RpcBombPunch(Vector2 targetPosition, bool opposite)
    {
        bombPunchAnimationTriggerClientide.SetValue(true);
        bombPunchTargetPositionClientside = targetPosition;


        // despawn all warings
        foreach (UI_AOEWarning_BigBombArc bombPunch in bombPunchAttackWarningObject)
        {
            bombPunch.Despawn();
        }
        bombPunchAttackWarningObject.Clear();

        // Warnings are drawn when no CombatManager exists or when it allows warnings for this
        // unit.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float angle = BratavexUtility.GetAngle(bombPunchTargetPositionClientside - (Vector2)transform.position);
            // The arc sits 0.33 units toward the target, the same offset BombPunchFireCoroutine
            // uses for the bullet spawn point.
            Vector2 warningPosition = (Vector2)transform.position + BratavexUtility.GetVector2FromAngle(angle) * 0.33f;

            UI_AOEWarning_BigBombArc warning = UIManager.Pool.Spawn<UI_AOEWarning_BigBombArc>(warningPosition);
            warning.transform.eulerAngles = new Vector3(0, 0, angle);
            warning.SetTime(1);
            warning.SetColor(AOEWarningFactory.HostileWarningColor);
            bombPunchAttackWarningObject.Add(warning);

            if (opposite)
            {
                // Second arc rotated 180 degrees for the backward blast fired in hard mode.
                Vector2 warningPosition2 = (Vector2)transform.position + BratavexUtility.GetVector2FromAngle(angle + 180f) * 0.33f;

                UI_AOEWarning_BigBombArc warning2 = UIManager.Pool.Spawn<UI_AOEWarning_BigBombArc>(warningPosition2);
                warning2.transform.eulerAngles = new Vector3(0, 0, angle + 180f);
                warning2.SetTime(1);
                warning2.SetColor(AOEWarningFactory.HostileWarningColor);
                bombPunchAttackWarningObject.Add(warning2);
            }
        }
    }

    public void BombPunchFireAnimation()
    {
        if (isServer)
        {
            // Direction comes from the target stored by RpcBombPunch; in hard mode a second volley
            // fires along the negated direction.
            Vector2 distance = bombPunchTargetPositionClientside - (Vector2)transform.position;
            StartCoroutine(BombPunchFireCoroutine(distance.normalized));
            if (HardPatternActivated)
            {
                StartCoroutine(BombPunchFireCoroutine(-distance.normalized));
            }
        }

        if (isClient)
        {
            // Client-side blast visual and an upward impact shake at the boss.
            bigBombFxObject.gameObject.SetActive(true);

            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.4f, 0.5f);
        }
    }

    private IEnumerator BombPunchFireCoroutine(Vector2 direction)
    {
        // Bullets start 0.33 ahead of the boss and head for a point 5 units further along the same
        // direction.
        Vector2 pos = transform.position + (Vector3)direction.normalized * 0.33f;
        Vector2 targetPos = pos + direction.normalized * 5f;
        // Four bullets per step with a 0.02 s wait between steps: 30 steps spawn 120 bullets over
        // at least 0.6 s, 240 in hard mode with both volleys.
        for (int i = 0; i < bombPunchBulletCount; i++)
        {
            Bullet b = Bullet.Pool.Spawn
                    (bombPunchBulletPrefab,
                    pos, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 3f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    0.5f, pos, targetPos, sharedCB);

            Bullet b2 = Bullet.Pool.Spawn
                    (bombPunchBulletPrefab,
                    pos, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 3f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    0.5f, pos, targetPos, sharedCB);
            Bullet b3 = Bullet.Pool.Spawn
                   (bombPunchBulletPrefab,
                   pos, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 3f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                   0.5f, pos, targetPos, sharedCB);
            Bullet b4 = Bullet.Pool.Spawn
                    (bombPunchBulletPrefab,
                    pos, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 3f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    0.5f, pos, targetPos, sharedCB);
            yield return new WaitForSeconds(0.02f);
        }
    }

    public void BombPunchEndAnimation()
    {
        if (isServer)
        {
            if (patternState == EPatternState.BombPunch)
            {
                patternState = EPatternState.Idle;
                steeringSpeed = 1f;
            }
        }
    }
    #endregion

    #region Tackle
    [Server]
    public void Tackle(Vector2 direction)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_MoleBigBomb::Tackle(UnityEngine.Vector2)' called when server was not active");
            return;
        }
        patternState = EPatternState.Tackle;
        steeringSpeed = 0f;
        sharedCB.Clear();
        // The direction is normalized here, so clients move at exactly tackleSpeed.
        RpcTackle(direction.normalized);
    }

    [ClientRpc]
    private void RpcTackle(Vector2 direction)
    {
        tackleDirectionClientside = direction;
        tackleAnimationTriggerClientide.SetValue(true);

        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            tackleAttackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine((Vector2)transform.position + tackleCollisionOffset, new Vector2(tackleCollisionRadius * 2, tackleMoveTimer.time * tackleSpeed), BratavexUtility.GetAngleFromVector(direction), 0.5f, tackleMoveTimer.time, AOEWarningFactory.HostileWarningColor);
        }
    }
    /// <summary>
    /// Animation event: only the server flips the synced flag; Update then moves the boss and runs
    /// the hit and dynamite timers.
    /// </summary>
    public void TackleRunAnimation()
    {
        if (isServer)
        {
            NetworkisTackleRunning = true;
        }
    }

    /// <summary>
    /// Animation event at the end of TACKLE_END; returns to Idle and restores steering only if a
    /// tackle is still the active pattern.
    /// </summary>
    public void TackleEndAnimation()
    {
        if (isServer)
        {
            if (patternState == EPatternState.Tackle)
            {
                patternState = EPatternState.Idle;
                steeringSpeed = 1f;
            }
        }
    }
    #endregion

    #region Missile
    [Server]
    public void MissileUp()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_MoleBigBomb::MissileUp()' called when server was not active");
            return;
        }
        patternState = EPatternState.Missile;
        steeringSpeed = 0f;
        sharedCB.Clear();
        missileUpTimer = 0;
        RpcMissileUp();
    }

    [ClientRpc]
    private void RpcMissileUp()
    {
        missileAnimationTriggerClientide.SetValue(true);
    }

    /// <summary>
    /// Animation event from the rise clip: phase 1 starts the curve-driven ascent in Update and,
    /// through the hook, lights the jetpack flame on clients.
    /// </summary>
    public void MissileUpStartAnimation()
    {
        if (isServer)
        {
            NetworkmissilePhase = 1;
            TopdownRigidbody.SetGravityVelocityAndScale(0f, 0f);
        }
    }

    public IEnumerator ServerMissileExplosionCoroutine()
    {
        // 7 rings, 9 in hard mode. Ring 0 is only the center point; ring n has warningCount points
        // at radius 1.75 × n, spread evenly and rotated by missileAngleOffset. Default: 1 + 6 × 7
        // = 43 points out to 10.5 units; hard: 1 + 8 × 9 = 73 points out to 14 units.
        int warningCount = 7;
        if (HardPatternActivated)
        {
            warningCount += 2;
        }
        for (int time = 0; time < warningCount; time++)
        {
            for (int count = 0; count < warningCount; count++)
            {
                if (time == 0 && count >= 1)
                {
                    break;
                }

                Vector2 warningPosition = (Vector2)transform.position + time * 1.75f * BratavexUtility.GetVector2FromAngle(count / (float)warningCount * 360 + missileAngleOffset);
                // Points that overlap a tile collider are skipped, so no explosion appears inside
                // walls.
                if(!Physics2D.OverlapPoint(warningPosition, CombatManager.TileLayerMask))
                {
                    Bullet.Pool.Spawn(missileExplosionBulletPrefab, warningPosition, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 1, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f,
                            transform.position, warningPosition, sharedCB);
                }
            }

            // Each ring fires 0.08 s after the previous one, so the blast expands outward.
            yield return new WaitForSeconds(0.08f);
        }
    }

    [Server]
    public void MissileDown(Vector2 position)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_MoleBigBomb::MissileDown(UnityEngine.Vector2)' called when server was not active");
            return;
        }
        // Ignored unless the boss is currently rising in the missile pattern, so a stray call
        // cannot teleport it.
        if (!(patternState == EPatternState.Missile && missilePhase == 1)) return;

        sharedCB.Clear();
        NetworkmissilePhase = 2;
        // Teleports the boss above the target point and restarts it at height 20 falling at -9
        // with normal gravity; Update detects the landing.
        transform.position = new Vector3(position.x, position.y, 20);
        TopdownRigidbody.YPosition = 20;
        TopdownRigidbody.SetGravityVelocityAndScale(-9f, 1f);

        missileAngleOffset = UnityEngine.Random.Range(0f, 360f);

        RpcMissileDown(position, missileAngleOffset, HardPatternActivated);
    }

    [ClientRpc]
    private void RpcMissileDown(Vector2 position , float angleOffset, bool hardPattern)
    {
        missileAttackPositionClientside = position;
        StartCoroutine(MissileWarningCoroutine(position, angleOffset, hardPattern));
        if(dustFallSoundEvent)
        {
            dustFallSoundEvent.Play();
        }
        ParticleFx.Pool.Spawn(fallParticleFxPrefab, position, null);
    }

    /// <summary>
    /// Client copy of the server ring layout, built from the position and offset sent by the RPC so
    /// the warnings mark the same points, 0.1 s after the drop starts.
    /// </summary>
    private IEnumerator MissileWarningCoroutine(Vector2 position, float angleOffset, bool hardPattern)
    {
        yield return new WaitForSeconds(0.1f);
        int warningCount = 7;
        if (hardPattern)
        {
            warningCount += 2;
        }

        for(int time = 0; time < warningCount; time++)
        {
            for(int count = 0; count < warningCount; count++)
            {
                if (time == 0 && count >= 1)
                {
                    break;
                }

                Vector2 warningPosition = position + time * 1.75f * BratavexUtility.GetVector2FromAngle(count / (float)warningCount * 360 + angleOffset);
                if (!Physics2D.OverlapPoint(warningPosition, CombatManager.TileLayerMask))
                {
                    SpriteFx.Pool.Spawn(missileWarningFxPrefab, warningPosition);
                }
            }

            yield return new WaitForSeconds(0.08f);
        }
    }

    [ClientRpc]
    private void RpcMissileAttackFired()
    {
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.4f, 0.7f);
        if(missileExplosionSoundEvent)
        {
            missileExplosionSoundEvent.Play();
        }
    }

    /// <summary>
    /// Phase 1 shows only the jetpack flame, phase 2 only the tombstone flame, and phases 0 and 3
    /// hide both.
    /// </summary>
    private void HookMissilePhaseValue(int oldValue, int newValue)
    {
        jetpackFlameFxObject.SetActive(newValue == 1);
        tombstoneFlameFxObject.SetActive(newValue == 2);
    }
    #endregion

    #region Bomb Spread
    [Server]
    public void BombSpread()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_MoleBigBomb::BombSpread()' called when server was not active");
            return;
        }
        bombSpreadZoomInTimer = 0;
        // Raising zoomOut makes clients zoom out, and Update turns it off after 3 s.
        NetworkzoomOut = true;
        patternState = EPatternState.BombSpread;
        steeringSpeed = 0f;
        sharedCB.Clear();
        RpcBombSpread();
    }

    [ClientRpc]
    private void RpcBombSpread()
    {
        bombSpreadAnimationTriggerClientide.SetValue(true);
    }

    public void FireBombSpreadAnimation()
    {
        if (isServer)
        {
            // Needs the dynamite zone and both corner transforms; without them the animation runs
            // but no bombs are thrown.
            if (remoteDynamiteZone && remoteDynamiteZone.linebombPointBottomLeft && remoteDynamiteZone.linebombPointTopRight)
            {
                int randomCount = 5;
                if (HardPatternActivated)
                {
                    randomCount += 1;
                }
                for(int count = 0; count < randomCount; count++)
                {
                    // Random target inside the rectangle between the zone's bottom-left and
                    // top-right corners.
                    Vector2 randomPosition = new Vector2(UnityEngine.Random.Range(remoteDynamiteZone.linebombPointBottomLeft.position.x, remoteDynamiteZone.linebombPointTopRight.position.x), 
                        UnityEngine.Random.Range(remoteDynamiteZone.linebombPointBottomLeft.position.y, remoteDynamiteZone.linebombPointTopRight.position.y));
                    // A target closer than 1 unit to the boss is rejected and the same slot is
                    // redrawn, so all 5 (6 in hard mode) bombs land at least 1 unit away.
                    if((randomPosition - (Vector2)transform.position).magnitude < 1)
                    {
                        count--; 
                        continue;
                    }
                    // Each bomb starts at the boss and travels to its random target.
                    Bullet.Pool.Spawn(bombSpreadBulletPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 1, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f,
                        transform.position, randomPosition, sharedCB);
                }
            }
        }
    }

    public void EndBombSpreadAnimation()
    {
        if(isServer)
        {
            if(patternState == EPatternState.BombSpread)
            {
                patternState = EPatternState.Idle;
                steeringSpeed = 1f;
            }
        }
    }
    #endregion

    #region Remote Dynamite
    [Server]
    public void SetDynamiteZone(MoleBigBombDynamiteZone zone)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_MoleBigBomb::SetDynamiteZone(MoleBigBombDynamiteZone)' called when server was not active");
            return;
        }
        remoteDynamiteZone = zone;
    }

    [Server]
    public void RemoteDynamite()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_MoleBigBomb::RemoteDynamite()' called when server was not active");
            return;
        }
        patternState = EPatternState.RemoteDynamite;
        steeringSpeed = 0f;
        sharedCB.Clear();
        RpcRemoteDynamite();
    }

    [ClientRpc]
    private void RpcRemoteDynamite()
    {
        remoteDynamiteAnimationTriggerClientide.SetValue(true);
    }

    /// <summary>
    /// Animation event: the signal effect turns on for every instance; only the server asks the
    /// zone to create dynamite, with this unit's standard damage.
    /// </summary>
    public void FireRemoteDynamiteAnimation()
    {
        remoteSignalFxObject.gameObject.SetActive(true);
        if (isServer && remoteDynamiteZone)
        {
            remoteDynamiteZone.CreateDynamite(this, RequestStandardDamage());
        }
    }

    public void EndRemoteDynamiteAnimation()
    {
        if (isServer)
        {
            if (patternState == EPatternState.RemoteDynamite)
            {
                patternState = EPatternState.Idle;
                steeringSpeed = 1f;
            }
        }
    }
    #endregion

    #region Stomp
    public void StompAttack()
    {
        // Resets the rise timer and the hit list; the jump starts only when the animation calls
        // StompJumpUpAnimation.
        patternState = EPatternState.Stomp;
        stomJumpTimer = 0f;
        sharedCB.Clear();
        RpcStompAttack();
    }

    [ClientRpc]
    public void RpcStompAttack()
    {
        stompAnimationTriggerClientide.SetValue(true);
    }

    public void StompJumpUpAnimation()
    {
        NetworkstompJumpPhase = 1;
        // Horizontal speed chosen so the move to the target spot takes 0.73 s, the rise duration;
        // for example a target 3.65 units away gives 5 units per second.
        stompVelocityClientside = (CurrentLookingPosition - (Vector2)transform.position) / 0.73f;

        if(isServer)
        {
            steeringSpeed = 0f;
            // Gravity scale 0 during the rise so the curve in Update alone sets vertical speed.
            TopdownRigidbody.SetGravityScale(0f);
            // Sends the target spot to clients for the landing warning.
            RpcCreateFlyingSmashAOE(CurrentLookingPosition);
        }
    }

    [ClientRpc]
    private void RpcStompAttackFired()
    {
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.4f, 0.7f);
        if (stompAttackSoundEvent)
        {
            stompAttackSoundEvent.Play();
        }
        if(stompAttackFxPrefab)
        {
            SpriteFx.Pool.Spawn(stompAttackFxPrefab, transform.position);
        }
    }

    [ClientRpc]
    public void RpcCreateFlyingSmashAOE(Vector2 position)
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            // Replaces any stomp warning still shown from an earlier jump before creating the new
            // one.
            if (currentStompWarning && currentStompWarning.IsSpawned)
            {
                currentStompWarning.Despawn();
                currentStompWarning = null;
            }
            // Area sized from the stomp attack's first projectile and timed to 0.73 s so it
            // matches the rise.
            currentStompWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(position, stompFireData.GetProjectileSize(0), 0f, 0.73f, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }
    #endregion
}
