/*
 * A networked boss unit built on Mirror with several attack patterns: smash jumps, a cone push, a
 * circle push, dashes and a steered chase move. Each pattern starts from a server-only method that
 * runs a coroutine and sends ClientRpcs; those RPCs set local Trigger flags, which the animation
 * transitions built in SetAnimationTransition consume. Public step methods such as PushReady,
 * Push, StartCirclePush, StartDash and StartPackmanMove advance a pattern partway through. Update
 * drives warnings, fast moves, jumps, circle-push forces, dash end checks and chase steering.
 * CrashZone adds groggy stacks, and the last stack stuns the unit and calls CancelCurrentAction,
 * which resets the state of every pattern.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Steering speed, aim direction, HP ratio and rigidbody access come from UnitAvatar. The fields
/// below are grouped by pattern.
/// </summary>
public class Unit_DemonBook : UnitAvatar
{
    [Header("Demon Book")]
    public Transform attackPoint;
    public GameObject dieShadow;

    public Animator2D_Basic unlitFxAnimator;

    /// <summary>
    /// The hitbox or projectile of the running dash, smash or chase attack. A new one replaces the
    /// old reference, and it is despawned when a dash ends, on a forced stop, on cancel, and before
    /// each new chase hitbox.
    /// </summary>
    private ProjectileBase currentAttack;
    /// <summary>
    /// The last pattern coroutine started on the server. Each pattern overwrites it, and
    /// CancelCurrentAction stops it.
    /// </summary>
    private Coroutine curPatternCoroutine;
    
    #region Setting Fields

    /// <summary>
    /// Found by the box cast in OnStartServer. It is deactivated again in OnStopServer and Die.
    /// </summary>
    public Environment_Demonbook bossEnvironmentOnServer;
    public UI_SubBar_DemonBook groggyBarPrefab;
    public StudioEventEmitter groggyHitSound;    
    public StudioEventEmitter groggyStunSound;
    public GameObject zoneCrashFxPrefab;
    public StudioEventEmitter zoneCrashSoundEvent;
    public EventReference attackSucceededSoundEvent;

    /// <summary>
    /// Set by CrashZone once the stack count reaches groggyStackCount. Update clears it on the
    /// server after groggyTimer, and Die clears it too. While it is true, CanAttack and CanFastMove
    /// are false.
    /// </summary>
    [SyncVar] public bool isGroggy;
    /// <summary>
    /// The number of CrashZone hits so far. It drops by one each groggyDecreaseTimer period while
    /// above zero, and resets to 0 when a stun ends.
    /// </summary>
    [SyncVar] public int groggyStackCounter;
    private UI_SubBar_DemonBook groggyBar;

    /// <summary>
    /// The threshold for the stun. With 3, the first two CrashZone hits only knock the unit back,
    /// and the third one stuns it.
    /// </summary>
    public int groggyStackCount = 3;
    /// <summary>
    /// How long a stun lasts before Update clears isGroggy on the server.
    /// </summary>
    public Timer groggyTimer = new Timer(2f);
    /// <summary>
    /// The decay period for stacks. CrashZone resets it on each hit, so decay starts over after
    /// every crash.
    /// </summary>
    public Timer groggyDecreaseTimer = new Timer(10f);

    private Trigger groggyTrigger = new Trigger();

    #endregion

    #region Animation Fields

    [Header("Move")]
    public Timer movingTimer = new Timer(2f);
    /// <summary>
    /// Advanced every frame in Update and reset to zero when a fast move starts or ends.
    /// CanFastMove stays false until Check passes again.
    /// </summary>
    public Timer moveDelayTimer = new Timer(1f, false, false);
    public Timer movingFxTimer = new Timer(0.1f);
    public Material fastMoveMaterial;
    public StudioEventEmitter moveSoundEvent;
    /// <summary>
    /// True while the server eases the unit toward targetMovePoint in Update.
    /// </summary>
    private bool isMoving;
    private Vector3 targetMovePoint = Vector3.zero;
    /// <summary>
    /// Callbacks run once when the current fast move finishes, then cleared. StartFastMove appends
    /// with +=, so callbacks stack until that point.
    /// </summary>
    private System.Action onMoveEnd;
    /// <summary>
    /// IsAttacking is set by BeginAttackAnimation and EndAttackAnimation. Movement, being airborne
    /// and a stun each also block a new attack.
    /// </summary>
    public bool CanAttack
    {
        get => !IsAttacking && TopdownRigidbody.IsGrounded && !isMoving && !isGroggy;
    }
    public bool CanFastMove
    {
        get => moveDelayTimer.Check() && !isGroggy;
    }
    public bool IsMoving
    {
        get => isMoving;
    }
    public bool IsAttacking
    {
        get; private set;
    }
    /// <summary>
    /// Reads the synced isDashStart, so clients see the same value.
    /// </summary>
    public bool IsDash
    {
        get => isDashStart;
    }

    [Header("Pattern : Smash")]
    public NewWeaponFireData smashFireData;
    public float jumpForce = 8f;
    public float smashDownTime = 0.1f;
    public StudioEventEmitter smashJumpSound;
    public GameObject lastSmashBulletPrefab;
    /// <summary>
    /// Bullets fired in a full ring on each landing. With 8 they are 45° apart.
    /// </summary>
    public int lastSmashBulletCount = 8;
    private bool isJump;
    private float jumpTime;
    private float jumpMoveSpeed;
    /// <summary>
    /// The horizontal part of a jump. Jump sets it, Update applies it while isJump is true, and
    /// SmashCoroutine zeroes it after each landing.
    /// </summary>
    private Vector2 jumpDir = Vector2.zero;
    private UI_AOEWarning_Rectangle curSamshWarning;
    /// <summary>
    /// Set by RpcBeginSmash and RpcSmashFall so the body animation enters SMASH_BEGIN and then
    /// SMASH_FALL.
    /// </summary>
    private Trigger smashTrigger = new Trigger();
    private Trigger smashFallTigger = new Trigger();

    [Header("Pattern : Push")]
    public GameObject pushBulletPrefab;
    public GameObject pushBulletCreatePrefab;
    public StudioEventEmitter pushAttackSound;
    /// <summary>
    /// While true, the animation keeps looping PUSH_ATTACK. PushCoroutine clears it after enough
    /// swings, and HandleAttackUnit clears it early.
    /// </summary>
    [SyncVar] public bool isPushAttack;
    /// <summary>
    /// Set alongside a cleared isPushAttack by HandleAttackUnit. It picks the PUSH_ATTACK to
    /// PUSH_END transition that has false as its final argument instead of true.
    /// </summary>
    [SyncVar] public bool isPushAttackForceEnd;
    /// <summary>
    /// Lines per push, spread over pushAngle degrees. With 3 and 90 they are 30° apart.
    /// </summary>
    public int pushBulletCount = 3;
    public float pushBulletForce = 7f;
    public float pushAngle = 90f;
    public float pushRadius = 5f;
    public float pushForce = 5f;
    public float pushAttackDelay = 0.3f;
    /// <summary>
    /// Counted up in PushReady once per swing, and compared against the swing target in
    /// PushCoroutine.
    /// </summary>
    private int pushAttackCount;
    private List<UI_AOEWarning_RangeAttackLine> curPushWarnings = new List<UI_AOEWarning_RangeAttackLine>();

    [Header("Pattern : Circle Push")]
    [SyncVar] public bool isCirclePushStart;
    public Timer circlePushPatternTimer = new Timer(3f);
    public StudioEventEmitter circlePushEventSound;
    private ShakeCamera circlePushShake;
    [Space(5)]
    public float circlePushRadius = 8f;
    public float circlePushForce = 3f;
    public float circlePushCloseDistance = 2f;
    public float circlePushCloseForce = 14f;

    public GameObject circlePushBulletPrefab;
    /// <summary>
    /// A rotating four-bullet spray, active only on the server between StartCirclePush and the end
    /// of CirclePushCoroutine.
    /// </summary>
    private bool isCirclePushBullet;
    private int circlePushBulletAngleDir;
    private float circlePushBulletAngle;
    /// <summary>
    /// The interval between volleys of four bullets.
    /// </summary>
    public Timer circlePushBulletTimer = new Timer(1.75f);
    /// <summary>
    /// Degrees per second the volley angle turns, times circlePushBulletAngleDir (+1 or -1). At
    /// 120°/s and 1.75 s, each volley is rotated 210° from the last.
    /// </summary>
    public float circlePushBulletAngleSpeed = 120f;

    /// <summary>
    /// One fx prefab per direction slice. Index i is placed around i × 360/Length degrees, plus
    /// 180°.
    /// </summary>
    public GameObject[] circlePushFxPrefabsByDirection = new GameObject[0];
    public Timer circlePushFxTimer = new Timer(0.25f);

    private Timer circlePushCheckTimer = new Timer(0.2f);
    private Timer circlePushCloseCheckTimer = new Timer(0.2f);

    private Trigger circlePushTrigger = new Trigger();
    private Trigger circlePushEndTrigger = new Trigger();
    /// <summary>
    /// A buffer reused every frame for the spatial hash cast, so the push does not allocate.
    /// </summary>
    private TopdownRigidbody[] rigidbodies = new TopdownRigidbody[10];
    /// <summary>
    /// Hit buffer for the fx wall raycasts. Only the first entry is read.
    /// </summary>
    private RaycastHit2D[] results = new RaycastHit2D[5];

    [Header("Pattern : Dash")]
    public MeleeCollision moveCollisionPrefab;
    /// <summary>
    /// Dash length is clamped to this range, both in the warning and in StartDash.
    /// </summary>
    public float dashMoveMinDistance = 3f;
    public float dashMoveMaxDistance = 7f;
    public float dashReadyMoveMaxDistnace = 1.25f;
    public float dashReadyTimeRatio = 0.9f;
    /// <summary>
    /// The wind-up before each dash. The warning gets twice this time, plus this time as its second
    /// timing argument.
    /// </summary>
    public Timer dashReadyTimer = new Timer(1.5f);
    private Trigger dashReadyTrigger = new Trigger();
    private Trigger dashTrigger = new Trigger();

    private bool isDashReady;
    /// <summary>
    /// Set in StartDash. On the server it is cleared when the attack dash state ends, after wall
    /// contact, on ForceStopDash or on cancel.
    /// </summary>
    [SyncVar] public bool isDashStart;
    /// <summary>
    /// Set by ForceStopDash. It sends the animation to DASH_ATTACK_END and makes
    /// dashAttackCoroutine wait for landing.
    /// </summary>
    [SyncVar] public bool isForcedStop;
    private Vector3 dashReadyPos = Vector2.zero;
    /// <summary>
    /// Seconds the dashing body has touched the tile layer. Once over 0.08 s, the dash ends.
    /// </summary>
    private float wallHitTimer;
    private float dashMoveDistance;

    /// <summary>
    /// The dash warning line. Update keeps it on the unit during the wind-up.
    /// </summary>
    private UI_AOEWarning_MeleeAttackLine warningInstance;

    [Header("Pattern : Pacman")]
    public MeleeCollision packmanMoveCollisionPrefab;
    /// <summary>
    /// How long the chase move lasts once the unit is grounded and moving.
    /// </summary>
    public Timer packmanMoveTimer = new Timer(5f);
    public float packmanMoveSpeed = 5f;
    /// <summary>
    /// The lowest steering speed during the chase, used when the aim and the move direction are
    /// close.
    /// </summary>
    public float packmanMoveSteeringMinSpeed = 0.25f;
    bool isPackmanMove;
    Trigger packmanMoveTrigger = new Trigger();
    /// <summary>
    /// The last chase move direction. The next frame compares it with the aim to set the steering
    /// speed.
    /// </summary>
    Vector2 prevMoveVector = Vector2.zero;
    #endregion

    /// <summary>
    /// Static, so every instance shares this buffer for its OnStartServer cast.
    /// </summary>
    private static RaycastHit2D[] environmentSearch = new RaycastHit2D[25];
    /// <summary>
    /// A cached 0.1 s wait that PushCoroutine reuses for its polling.
    /// </summary>
    private WaitForSeconds wfs = new WaitForSeconds(0.1f);
    
    #region Call Once

    /// <summary>
    /// Subscribes the push interrupt. OnDestroy removes it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        OnAttackUnit += HandleAttackUnit;
    }

    /// <summary>
    /// The groggy bar was instantiated without a parent, so it has to be destroyed here or it would
    /// outlive the unit.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        OnAttackUnit -= HandleAttackUnit;
        
        if (groggyBar != null)
        {
            Destroy(groggyBar.gameObject);
            groggyBar = null;
        }
    }

    /// <summary>
    /// Runs on every peer. It creates the groggy bar and builds the transitions for the unlit fx
    /// animator.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        groggyBar = Instantiate(groggyBarPrefab, transform.position, Quaternion.identity);
        groggyBar.UpdateValue(0, 1f);
        groggyBar.gameObject.SetActive(true);

        TopdownRigidbody.hiddenType = TopdownRigidbody.EHiddenType.Ghost;
        
  
        // These fx transitions poll the body animator's current state name, so the fx layer
        // follows DASH_ATTACK and PUSH_ATTACK on the body. A stun sends it from any state back to
        // IDLE.
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>();

        transitions.Add(new FSMTransitionMetadata("IDLE", "PUSH_ATTACK", new FSMTransitionCriteria(() => { return TopdownActor.animator.CurrentStateName == "PUSH_ATTACK"; }), false));
        transitions.Add(new FSMTransitionMetadata("PUSH_ATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        
        //대쉬패턴 
        transitions.Add(new FSMTransitionMetadata("IDLE", "DASH_ATTACK", new FSMTransitionCriteria(() => { return TopdownActor.animator.CurrentStateName == "DASH_ATTACK"; }), false));
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK", "IDLE", new FSMTransitionCriteria(() => { return TopdownActor.animator.CurrentStateName == "DASH_ATTACK_STUN"; }), false));
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK", "DASH_ATTACK_LOOP", new FSMTransitionCriteria(() => { return TopdownActor.animator.CurrentStateName == "DASH_ATTACK_LOOP"; }), true));
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK_LOOP", "IDLE", new FSMTransitionCriteria(() => { return TopdownActor.animator.CurrentStateName == "DASH_ATTACK_STUN" || TopdownActor.animator.CurrentStateName =="IDLE"; }), false));
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK_LOOP", "DASH_ATTACK_END", new FSMTransitionCriteria(() => { return TopdownActor.animator.CurrentStateName == "DASH_ATTACK_END"; }), false));     
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("ANY", "IDLE", new FSMTransitionCriteria(() => { return isGroggy; }), false));

        unlitFxAnimator.SetTransition(transitions);
    }

    /// <summary>
    /// Casts a 10×10 box with zero distance, which only finds colliders overlapping the spawn area.
    /// Every Environment_Demonbook hit is activated with 20% of standard damage (100 becomes 20),
    /// and the last one found is kept for later deactivation.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        int hitCount = Physics2D.BoxCastNonAlloc(transform.position, new Vector2(10f, 10f), 0f, Vector2.zero, environmentSearch, 0f);
        for (int i = 0; i < hitCount; i++)
        {
            if (environmentSearch[i].collider && environmentSearch[i].collider.TryGetComponent(out Environment_Demonbook environment))
            {
                bossEnvironmentOnServer = environment;
                environment.ActivateZoneOnServer(this, RequestStandardDamage() * 0.2f);
            }
        }
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        if (bossEnvironmentOnServer)
        {
            bossEnvironmentOnServer.DeactivateZoneOnServer();
        }
    }
    #endregion


    /// <summary>
    /// Only the server sends these effects. On a client, the call does nothing.
    /// </summary>
    public void CreateCrashEffect(int material, Vector3 pos, float hitAngle)
    {
        if (!isServer)
        {
            return;
        }
        
        RpcCreateCrashEffect(material, pos);
        RpcCreateFx(pos, hitAngle);
    }
    
    /// <summary>
    /// Spawns a pooled crash sprite at pos, rotated by hitAngle around the z axis.
    /// </summary>
    [ClientRpc]
    public void RpcCreateFx(Vector3 pos, float hitAngle)
    {
        if (zoneCrashFxPrefab)
        {
            SpriteFx fxRef = SpriteFx.Pool.Spawn(zoneCrashFxPrefab, pos, null);
            fxRef.SetRotation(new Vector3(0,0,hitAngle));
        }
    }
    
    /// <summary>
    /// Plays the crash emitter at pos, then a one-shot FMOD event tagged with the body material.
    /// Calling release right after start lets the instance finish playing before FMOD frees it.
    /// </summary>
    [ClientRpc]
    public void RpcCreateCrashEffect(int material, Vector3 pos)
    {
        if (zoneCrashSoundEvent)
        {
            zoneCrashSoundEvent.transform.position = pos;
            zoneCrashSoundEvent.Play();
        }

        if (!attackSucceededSoundEvent.IsNull)
        {
            FMOD.Studio.EventInstance instance = RuntimeManager.CreateInstance(attackSucceededSoundEvent);
            instance.setParameterByName(BodyMaterialParameterID, material);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(pos));
            instance.start();
            instance.release();
        }
    }


    /// <summary>
    /// Clears the stun so the bar and the animation leave the stun state, and shuts the zone down.
    /// </summary>
    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);
        isGroggy = false;
        
        if (bossEnvironmentOnServer)
        {
            bossEnvironmentOnServer.DeactivateZoneOnServer();
        }
    }

    /// <summary>
    /// The bar follows the unit, and height on z is added to screen y. A position of (3, 4, 1.5)
    /// puts the bar at (3, 5.5, 0). Negative z is treated as 0.
    /// </summary>
    private void LateUpdate()
    {
        if (groggyBar != null)
        {
            groggyBar.UpdateValue(groggyStackCounter, groggyStackCount);
            float posZ = transform.position.z;
            if (posZ < 0)
            {
                posZ = 0;
            }

            Vector3 barPos = new Vector3(transform.position.x, transform.position.y + posZ , 0f);
            groggyBar.transform.position = barPos;
        }
    }

    /// <summary>
    /// Everything up to the !isServer return runs on every peer. Server-only parts are gated
    /// inline.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        
        // Advanced everywhere, so CanFastMove can be evaluated on any peer.
        moveDelayTimer.AddTimer(Time.deltaTime);

        // 돌진 공격 예고선을 충돌액터 위치 따라 움직이게 하는 코드
        if (warningInstance != null)
        {
            // The line tracks the unit only during the wind-up. Once the pooled warning is no
            // longer spawned or the wind-up ends, only the reference is dropped.
            if (warningInstance.IsSpawned && isDashReady)
            {
                warningInstance.transform.position = transform.position;
            }
            else
            {
                warningInstance = null;
            }
        }
        
        // 밀치기 공격 예고선을 충돌액터 위치 따라 움직이게 하는 코드 
        if (curPushWarnings.Count > 0)
        {
            // Recomputed each frame from the current look direction, so the warnings turn with the
            // aim. It uses the same spread as PushReady and Push: with 90° and 3 lines, the
            // offsets are -30°, 0° and +30°.
            Vector2 pushDir = CurrentLookingPosition - (Vector2)transform.position;
            var pushBulletAngle = pushAngle / pushBulletCount;
            for (int i = 0; i < curPushWarnings.Count; i++)
            {
                if (curPushWarnings[i].IsSpawned)
                {
                    var startAngle = pushBulletAngle * (pushBulletCount - 1) * 0.5f;
                    Vector3 pushDirVector = BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(pushDir) + (-startAngle + pushBulletAngle * i));
                    var from = transform.position + (pushDirVector * .25f);
                    var to = transform.position + (pushDirVector * pushRadius);
                    
                                
                    curPushWarnings[i].SetFromTo(from, to);
                }
                else
                {
                    // The i-- keeps the entry that shifts into slot i from being skipped.
                    curPushWarnings.RemoveAt(i--); 
                }
            }
        }

        // Groggy, move and jump below change synced or authoritative state and run only on the
        // server. The warning tracking above and the circle push run on every client.
        // 기절 카운트 관리
        if (isServer && isGroggy && groggyTimer.Update(Time.deltaTime))
        {
            groggyStackCounter = 0;
            isGroggy = false;
        }

        // 기절 게이지 감소
        if (isServer && groggyStackCounter > 0 && groggyDecreaseTimer.Update(Time.deltaTime))
        {
            groggyStackCounter -= 1;
        }

        #region Move
        if (isServer && isMoving)
        {
            // The move covers 20% of the remaining distance per step, scaled by 60·dt, so it is
            // about 20% per frame at 60 fps. From 10 units away, the first step is about 2 units.
            // An afterimage spawns every movingFxTimer tick while more than 0.5 away.
            var movingDir = targetMovePoint - transform.position;
            if (movingDir.magnitude > 0.5f && movingFxTimer.Update(Time.deltaTime))
            {
                RpcCreateSilFx(true);
            }
            Vector3 point = Vector3.Lerp(transform.position, targetMovePoint, .2f);
            TopdownRigidbody.RequestMove((point - transform.position) * 60f * Time.deltaTime);
            // The move ends within 0.1 units of the target or when movingTimer runs out, whichever
            // comes first.
            if (movingDir.magnitude <= 0.1 || movingTimer.Update(Time.deltaTime))
            {
                isMoving = false;
                moveDelayTimer.Ratio = 0f;
                
                onMoveEnd?.Invoke();
                onMoveEnd = null;
            }
        }
        #endregion
        
        #region Jump
        if (isServer && isJump)
        {
            // External force is zeroed every frame of a jump, so knockback does not bend the arc.
            // The horizontal speed set in Jump carries the unit toward the target.
            TopdownRigidbody.SetExternalForce(Vector2.zero,false);
            TopdownRigidbody.RequestMove(jumpDir * jumpMoveSpeed * Time.deltaTime);
        }
        #endregion
        
        #region Circle Push
        // isCirclePushStart is a SyncVar, so this block runs on the server and on all clients.
        if (isCirclePushStart)
        {
            // Only the server spawns the bullets. The fx block below checks isClient so a host
            // also shows effects.
            if (isServer)
            {
                if (isCirclePushBullet)
                {
                    if (circlePushBulletTimer.Update(Time.deltaTime))
                    {
                        // Four bullets 90° apart, each aimed 5 units out from 0.25 units off
                        // center.
                        for (int i = 0; i < 4; i++)
                        {
                            Vector3 dir = BratavexUtility.GetVector3FromAngle(circlePushBulletAngle + 90 * i);
                            Vector3 from = transform.position + dir * 0.25f;
                            Bullet.Pool.Spawn(circlePushBulletPrefab, from,
                                false, EDamageFromType.DirectAttack, "BasicAttack",
                                RequestStandardDamage(), 0, 1, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                                0, from, from + dir * 5f, null, null, 0, EDamageElementalType.Physical);
                        }
                    }
                    circlePushBulletAngle += circlePushBulletAngleSpeed * Time.deltaTime * circlePushBulletAngleDir;
                }
            }

            #region Create Fx
            // Every circlePushFxTimer tick, each client scatters 3 or 4 pieces, since the integer
            // Random.Range excludes 5. They land at random slices with ±10° of jitter, between 1.5
            // and circlePushRadius - 3 units out (5 with the defaults).
            if (isClient && circlePushFxPrefabsByDirection.Length > 0)
            {
                float angle = 360f / circlePushFxPrefabsByDirection.Length;
                if (circlePushFxTimer.Update(Time.deltaTime))
                {
                    int count = Random.Range(3, 5);
                    for (int i = 0; i < count; i++)
                    {
                        int index = Random.Range(0, circlePushFxPrefabsByDirection.Length);
                        float fxAngle = angle * index + Random.Range(-10f, 10f) + 180;
                        float fxDistance = Mathf.Lerp(1.5f, circlePushRadius - 3f, Random.Range(0f, 1f));

                        // Wall Check
                        if (Physics2D.RaycastNonAlloc(transform.position, BratavexUtility.GetVector2FromAngle(fxAngle), results,
                                circlePushRadius, CombatManager.TileLayerMask) > 0)
                        {
                            Vector3 diff = (Vector3) results[0].point - transform.position;
                            if (fxDistance <= 2.5f)
                            {
                                continue;
                            }

                            fxDistance = Mathf.Lerp(2.5f, diff.magnitude - 3f, Random.Range(0f, 1f));
                        }

                        Vector3 pos = transform.position +
                                      BratavexUtility.GetVector3FromAngle(fxAngle) * fxDistance;
                        SpriteFx.Pool.Spawn(circlePushFxPrefabsByDirection[index], pos);
                    }
                }
            }
            #endregion

            // Create External Force
            int rigidbodyCount = TopdownSpatialHash.CircleCastNonAlloc(transform.position, circlePushRadius, rigidbodies);
            for (int i = 0; i < rigidbodyCount; i++)
            {
                if (rigidbodies[i] == this.TopdownRigidbody)
                {
                    continue;
                }

                if (rigidbodies[i].authority)
                {
                    var diff = rigidbodies[i].transform.position - transform.position;
                    rigidbodies[i].SetExternalForce(diff.normalized * circlePushForce);
                }
            }

            // Ending here lets CirclePushCoroutine move past its second wait.
            if (isServer)
            {
                if (circlePushPatternTimer.Update(Time.deltaTime))
                {
                    isCirclePushStart = false;
                }
            }
        }
        #endregion
        
        // Everything below changes synced or authoritative state and runs only on the server.
        if (!isServer)
        {
            return;
        }
        
        #region Dash
        if (isDashReady)
        {
            // When the wind-up timer completes, dashAttackCoroutine leaves its ready loop and
            // starts the dash.
            if (dashReadyTimer.Update(Time.deltaTime))
            {
                isDashReady = false;
            }
        }

        if (isDashStart)
        {
            // Wall Hit Check
            if (TopdownRigidbody.collisions.collisionLayer == CombatManager.TileLayer)
            {
                if (TopdownRigidbody.collisions.left || TopdownRigidbody.collisions.right ||
                    TopdownRigidbody.collisions.above || TopdownRigidbody.collisions.below)
                {
                    wallHitTimer += Time.deltaTime;
                }
            }

            if (movingFxTimer.Update(Time.deltaTime))
            {
                RpcCreateSilFx(false);
            }

            // The dash ends when the base class reports the attack dash is over, or after more
            // than 0.08 s against a wall. Its hitbox is despawned at the same time.
            if (!GetAttackDashState() || wallHitTimer > 0.08f)
            {
                ResetAttackDash();
                isDashStart = false;
                
                if (currentAttack != null)
                {
                    currentAttack.Despawn();
                    currentAttack = null;
                }
            }
        }
        #endregion
        
        // Packman moveTimer
        if (isPackmanMove && TopdownRigidbody.IsGrounded)
        {
            if (packmanMoveTimer.Update(Time.deltaTime))
            {
                RpcTurnoffPackmanMove();
            }
            // The steering speed grows with the gap between the aim and the last move direction.
            // It is 0.25 at a tiny gap and 1 from 120° up, so 60° gives 0.625. steeringSpeed eases
            // toward that value by 0.75 per second.
            var aimedDelta = Mathf.DeltaAngle(BratavexUtility.GetAngle(AimedPosition - (Vector2)transform.position), BratavexUtility.GetAngle(prevMoveVector));
            var targetSteeringSpeed = 0f;
            if (Mathf.Abs(aimedDelta) > Mathf.Epsilon)
            {
                targetSteeringSpeed = Mathf.Lerp(packmanMoveSteeringMinSpeed, 1f, Mathf.Clamp(Mathf.Abs(aimedDelta) / 120f, 0f, 1f));
            }
            steeringSpeed = Mathf.MoveTowards(steeringSpeed, targetSteeringSpeed, 0.75f * Time.deltaTime);
            
            // The unit moves at packmanMoveSpeed toward the current look point, not straight at
            // the aim, so it swings around gradually.
            Vector3 dir = (Vector3)CurrentLookingPosition - transform.position;
            TopdownRigidbody.RequestMove((Vector2)(packmanMoveSpeed * dir.normalized * Time.deltaTime));
            
            prevMoveVector = (Vector2)dir.normalized;
        }
    }

    /// <summary>
    /// The client-side part of a cancel. It stops the circle-push loop sound, the continuous shake
    /// and the fx animator.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        
        if (circlePushEventSound)
        {
            circlePushEventSound.Stop();
        }

        if (circlePushShake)
        {
            circlePushShake.Deactivate();
            circlePushShake = null;
        }

        unlitFxAnimator.SetEntryState();
    }

    #region Fx
    
    /// <summary>
    /// Leaves a fading afterimage of the current body sprite, slightly offset and mirrored on x.
    /// Fast moves pass true to add fastMoveMaterial, and dashes pass false.
    /// </summary>
    [ClientRpc]
    public void RpcCreateSilFx(bool changeMaterial)
    {
        var silhouetteFxInstance = SilhouetteFx.Pool.Spawn(transform.position + Vector3.up * 0.001f);
        var scale = transform.localScale;
        scale.x *= -1;
        silhouetteFxInstance.SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, scale, .5f);
        if (changeMaterial)
        {
            silhouetteFxInstance.SetMaterial(fastMoveMaterial);
        }
    }

    /// <summary>
    /// A radial distortion pulse at the unit on each client, if a game camera exists.
    /// </summary>
    [ClientRpc]
    public void RpcPlayClosePushRadialDistortion()
    {
        if (GameCamera.Instance)
        {
            GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Normal);
        }
    }

    #endregion

    #region Pacman
    
    /// <summary>
    /// Runs on clients when the chase timer finishes. Clearing the flag moves the animation to
    /// PACKMANMOVE_END and ends PackmanMoveCoroutine's second wait.
    /// </summary>
    [ClientRpc]
    public void RpcTurnoffPackmanMove()
    {
        isPackmanMove = false;
    }
    #endregion
    /// <summary>
    /// Body animation graph. Each pattern enters its first state from IDLE or MOVE when its Trigger
    /// or flag is set. Chained states follow with true as the final argument, and stun overrides
    /// through DASH_ATTACK_STUN.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var transitions = base.SetAnimationTransition();

        // Move
        transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; }), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; }), false));

        // Groggy
        transitions.Add(new FSMTransitionMetadata("IDLE", "DASH_ATTACK_STUN", new FSMTransitionCriteria(() => { return isGroggy; }), false));
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK_STUN", "IDLE", new FSMTransitionCriteria(() => { return !isGroggy; }), false));
        
        #region Smash Pattern
        
        transitions.Add(new FSMTransitionMetadata("IDLE", "SMASH_BEGIN", new FSMTransitionCriteria(smashTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "SMASH_BEGIN", new FSMTransitionCriteria(smashTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("SMASH_BEGIN", "SMASH_FALL", new FSMTransitionCriteria(smashFallTigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("SMASH_FALL", "SMASH_END", new FSMTransitionCriteria(() => { return TopdownRigidbody.IsGrounded; }), false));
        transitions.Add(new FSMTransitionMetadata("SMASH_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        
        #endregion
        
        #region Push Pattern

        transitions.Add(new FSMTransitionMetadata("IDLE", "PUSH_BEGIN", new FSMTransitionCriteria(() => { return isPushAttack; }), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "PUSH_BEGIN", new FSMTransitionCriteria(() => { return isPushAttack; }), false));
        transitions.Add(new FSMTransitionMetadata("PUSH_BEGIN", "PUSH_ATTACK", new FSMTransitionCriteria(() => { return true; }), true));

        // A forced end, from HandleAttackUnit, takes the variant with false as the final argument.
        // The normal end takes the true variant.
        transitions.Add(new FSMTransitionMetadata("PUSH_ATTACK", "PUSH_END", new FSMTransitionCriteria(() => { return !isPushAttack && isPushAttackForceEnd; }), false));
        transitions.Add(new FSMTransitionMetadata("PUSH_ATTACK", "PUSH_END", new FSMTransitionCriteria(() => { return !isPushAttack && !isPushAttackForceEnd; }), true));
        // A self-transition, so the swing replays while isPushAttack stays true.
        transitions.Add(new FSMTransitionMetadata("PUSH_ATTACK", "PUSH_ATTACK", new FSMTransitionCriteria(() => { return isPushAttack; }), true));
        transitions.Add(new FSMTransitionMetadata("PUSH_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        #endregion
        
        #region Circle Push Pattern

        transitions.Add(new FSMTransitionMetadata("IDLE", "CIRCLE_PUSH_BEGIN", new FSMTransitionCriteria(circlePushTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "CIRCLE_PUSH_BEGIN", new FSMTransitionCriteria(circlePushTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("CIRCLE_PUSH_BEGIN", "CIRCLE_PUSH_LOOP", new FSMTransitionCriteria(() => { return true; }), true));
        transitions.Add(new FSMTransitionMetadata("CIRCLE_PUSH_LOOP", "CIRCLE_PUSH_END", new FSMTransitionCriteria(circlePushEndTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("CIRCLE_PUSH_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        #endregion
        
        #region Dash Pattern

        transitions.Add(new FSMTransitionMetadata("IDLE", "DASH_READY", new FSMTransitionCriteria(dashReadyTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "DASH_READY", new FSMTransitionCriteria(dashReadyTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("DASH_READY", "DASH_LOOP", new FSMTransitionCriteria(() => { return true; }), true));
        transitions.Add(new FSMTransitionMetadata("DASH_LOOP", "DASH_ATTACK", new FSMTransitionCriteria(dashTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK", "DASH_ATTACK_LOOP", new FSMTransitionCriteria(() => { return true; }), true));

        // A forced stop ends the dash from either dash state. A dash that ends normally leaves
        // only from the loop.
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK", "DASH_ATTACK_END", new FSMTransitionCriteria(() => { return isForcedStop; }), false));
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK_LOOP", "DASH_ATTACK_END", new FSMTransitionCriteria(() => { return isForcedStop; }), false));
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK_LOOP", "DASH_ATTACK_END", new FSMTransitionCriteria(() => { return !isDashStart; }), false));
        transitions.Add(new FSMTransitionMetadata("DASH_ATTACK_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        #endregion
        
        #region Pacman Pattern

        transitions.Add(new FSMTransitionMetadata("IDLE", "PACKMANMOVE_READY", new FSMTransitionCriteria(packmanMoveTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "PACKMANMOVE_READY", new FSMTransitionCriteria(packmanMoveTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("PACKMANMOVE_READY", "PACKMANMOVE_LOOP", new FSMTransitionCriteria(() => { return true; }), true));
        transitions.Add(new FSMTransitionMetadata("PACKMANMOVE_LOOP", "PACKMANMOVE_END", new FSMTransitionCriteria(() => { return !isPackmanMove;}), false));
        transitions.Add(new FSMTransitionMetadata("PACKMANMOVE_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        #endregion
        
        return transitions;
    }

    /// <summary>
    /// Resets every pattern to idle. It runs on a stun, from CrashZone, and from any other caller.
    /// The coroutine is stopped before the attack is despawned so it cannot act on cleared state.
    /// Steering and look-direction changes only take effect when the server calls this.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        isPushAttack = false;
        isPushAttackForceEnd = false;
        isMoving = false;
        onMoveEnd = null;
        if (isServer)
        {
            RpcSetlookAtAimedDir(true);
        }
        targetMovePoint = Vector3.zero;
        moveDelayTimer.Ratio = 0f;
        
        unlitFxAnimator.SetEntryState();
        
        // FOR IDLE STATE

        EndAttackAnimation();
        
        if (curPatternCoroutine != null)
        {
            StopCoroutine(curPatternCoroutine);
        }
        curPatternCoroutine = null;
        if (currentAttack != null)
        {
            currentAttack.Despawn();
            currentAttack = null;
        }

        SetSteeringSpeed(1);
        isForcedStop = false;

        if (curSamshWarning != null)
        {
            curSamshWarning.Despawn();
            curSamshWarning = null;
        }
        isJump = false;
        TopdownRigidbody.SetGravityScale(1f);
        smashTrigger.SetValue(false);
        smashFallTigger.SetValue(false);

        foreach (var warning in curPushWarnings)
        {
            warning.Despawn();
        }
        curPushWarnings.Clear();

        circlePushTrigger.SetValue(false);
        circlePushEndTrigger.SetValue(false);
        isCirclePushStart = false;
        isCirclePushBullet = false;
        circlePushBulletTimer.Ratio = 0f;

        isDashStart = false;
        isDashReady = false;
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }
        dashReadyTrigger.SetValue(false);
        dashTrigger.SetValue(false);
        dashReadyTimer.Ratio = 0f;
        dashReadyPos = Vector2.zero;
        dashMoveDistance = 0f;
        wallHitTimer = 0f;

        packmanMoveTimer.Ratio = 0f;
        isPackmanMove = false;
        packmanMoveTrigger.SetValue(false);
        prevMoveVector = Vector2.zero;
    }

    #region Move

    /// <summary>
    /// Starts a server-driven ease toward movePos. Both timers restart. Callbacks accumulate until
    /// Update finishes the move.
    /// </summary>
    public void StartFastMove(Vector3 movePos, System.Action onMoveEnd = null)
    {
        isMoving = true;
        targetMovePoint = movePos;
        movingTimer.Ratio = 0f;
        moveDelayTimer.Ratio = 0f;
        Stop(); //잠시 멈추고
        
        if (onMoveEnd != null)
        {
            this.onMoveEnd += onMoveEnd;
        }
        
        RpcCreateMoveVisualAndSound();
    }

    [ClientRpc]
    void RpcCreateMoveVisualAndSound()
    {
        if (moveSoundEvent)
        {
            moveSoundEvent.Play();
        }
    }

    #region Move Pattern

    /// <summary>
    /// IsAttacking blocks CanAttack. Steering drops to 0 while attacking and goes back to 1
    /// afterwards. It only changes when called on the server, through SetSteeringSpeed.
    /// </summary>
    public void BeginAttackAnimation()
    {
        IsAttacking = true;
        SetSteeringSpeed(0);
    }
    public void EndAttackAnimation()
    {
        IsAttacking = false;
        SetSteeringSpeed(1);
    }

    #endregion
    
    #endregion
    
    #region Smash

    public void SmashPattern()
    {
        if (!isServer)
        {
            return;
        }

        BeginAttackAnimation();
        curPatternCoroutine = StartCoroutine(SmashCoroutine());
    }
    
    /// <summary>
    /// Does 3 smashes below half HP, otherwise 2. The jump force falls by 20% of jumpForce each
    /// time: 8, then 6.4, then 4.8.
    /// </summary>
    private IEnumerator SmashCoroutine()
    {
        int smashCount = HpRatio < 0.5f ? 3 : 2;

        SetSteeringSpeed(3f);
        for (int i = 0; i < smashCount; i++)
        {
            var targetPos = CurrentLookingPosition;
            float force = jumpForce - jumpForce * 0.2f * i;
            Jump(targetPos, force);
            // A positive gravity velocity means the unit is still rising. This loop waits for the
            // apex.
            while (isJump && TopdownRigidbody.GravityVelocity > 0)
            {
                yield return null;
            }

            RpcCreateSmashWarning(targetPos, jumpTime);
            // The unit hangs at the apex with zero gravity while the warning shows, for half the
            // flight time minus smashDownTime.
            TopdownRigidbody.SetGravityVelocityAndScale(0, 0);
            yield return new WaitForSeconds(jumpTime * .5f - smashDownTime);
            
            RpcSmashFall();
            // A downward speed of height ÷ smashDownTime reaches the ground in that time. Height 2
            // over 0.1 s gives -20.
            TopdownRigidbody.SetGravityVelocityAndScale(-(TopdownRigidbody.YPosition / smashDownTime), 1);
            yield return new WaitForSeconds(smashDownTime);
            while (isJump && !TopdownRigidbody.IsGrounded)
            {
                yield return null;
            }

            RpcCreateSmashVisualAndSound();
            smashFireData.CreateAttack(EDamageFromType.DirectAttack,(float)RequestStandardDamage(), "BasicAttack", false, this, transform.position, targetPos, 0, (index, targetProjectile) =>
            {
                currentAttack = targetProjectile;
            });

            // The ring starts at a random angle within one step. Each bullet travels 4 to 6 units.
            var smashBulletAngle = 360f / lastSmashBulletCount;
            var startAngle = UnityEngine.Random.Range(0, smashBulletAngle);
            for (int j = 0; j < lastSmashBulletCount; j++)
            {
                Vector3 dirVector = BratavexUtility.GetVector3FromAngle(startAngle + smashBulletAngle * j);
                var from = transform.position + (dirVector * .25f);
                var to = transform.position + (dirVector * (5 + Random.Range(-1f, 1f)));
            
                Bullet.Pool.Spawn(lastSmashBulletPrefab, from,
                    false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 0, 1, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    0, from, to, null, null, 0, EDamageElementalType.Physical);
            }
            
            // Clearing the jump state stops Update's horizontal push before the 0.2 s gap and the
            // next jump.
            isJump = false;
            jumpMoveSpeed = 0f;
            jumpDir = Vector2.zero;
            yield return new WaitForSeconds(0.2f);
        }
        EndAttackAnimation();
    }

    [ClientRpc]
    void RpcCreateSmashVisualAndSound()
    {
        smashFireData.CreateSwingFx(false, transform, transform.position, Vector3.zero,1, -1, 0);
        if (GameCamera.Instance)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position , EShakeCameraType.Impact, Vector2.up * .5f, 0.3f, 1f);
        }
    }
    /// <summary>
    /// The server also tells clients to start the smash animation. jumpTime = |2·force /
    /// (gravity·scale)| is the up-and-down flight time for that launch speed, and the horizontal
    /// speed covers the distance to the target over it.
    /// </summary>
    public void Jump(Vector3 targetPos, float force)
    {
        if (isServer)
        {
            RpcBeginSmash();
        }
        isJump = true;
        TopdownRigidbody.SetGravityVelocity(force);
        jumpTime = Mathf.Abs(force * 2f / (TopdownRigidbody.Gravity * TopdownRigidbody.gravityScale));
        Vector3 targetDir = targetPos - transform.position;
        jumpMoveSpeed = targetDir.magnitude / jumpTime;
        jumpDir = targetDir.normalized;
    }

    /// <summary>
    /// Sets the trigger that sends the body animation from IDLE or MOVE to SMASH_BEGIN.
    /// </summary>
    public void LocalBeginSmash()
    {
        smashTrigger.SetValue(true);
    }

    /// <summary>
    /// On each client, starts the smash animation, plays the jump sound and adds a small impact
    /// shake.
    /// </summary>
    [ClientRpc]
    public void RpcBeginSmash()
    {
        LocalBeginSmash();
        if (smashJumpSound)
        {
            smashJumpSound.Play();
        }
        if (GameCamera.Instance)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position , EShakeCameraType.Impact, Vector2.up * .15f, 0.15f, 1f);
        }
    }

    /// <summary>
    /// Sets the trigger that moves the body animation from SMASH_BEGIN to SMASH_FALL.
    /// </summary>
    public void LocalSmashFall()
    {
        smashFallTigger.SetValue(true);
    }
    
    [ClientRpc]
    public void RpcSmashFall()
    {
        LocalSmashFall();
    }

    /// <summary>
    /// Sized from the smash projectile. It spans from the unit's current position to the target for
    /// the given time.
    /// </summary>
    [ClientRpc]
    public void RpcCreateSmashWarning(Vector3 pos, float time)
    {
        Vector2 size = smashFireData.GetProjectileSize(0f);
        curSamshWarning = AOEWarningFactory.CreateAoe_Rectangle(transform.position, pos, AOEWarningFactory.HostileWarningColor, size, time);
    }

    #endregion
    
    #region Push

    /// <summary>
    /// Setting the synced flags sends the body animation into PUSH_BEGIN on every peer.
    /// </summary>
    public void PushPattern()
    {
        if (!isServer)
        {
            return;
        }

        isPushAttack = true;
        isPushAttackForceEnd = false;

        curPatternCoroutine = StartCoroutine(PushCoroutine());
    }
    
    /// <summary>
    /// Aims for 3 swings below half HP, otherwise 2 or 3, since the integer range excludes 4. It
    /// checks every 0.1 s and clears isPushAttack once PushReady has counted enough swings. If
    /// something else cleared the flag first, it just exits.
    /// </summary>
    private IEnumerator PushCoroutine()
    {
        pushAttackCount = 0;
        int pushCount = HpRatio < 0.5f ? 3 : Random.Range(2,4);
        
        while (true)
        {
            yield return wfs;
            
            if (isPushAttack)
            {
                if (pushAttackCount >= pushCount)
                {
                    isPushAttack = false;
                }
                else
                {
                    continue;
                }
            }

            break;
        }
    }

    /// <summary>
    /// Not gated to the server, so each peer counts the swing and draws its own warnings. Warnings
    /// appear unless a CombatManager exists and hides them.
    /// </summary>
    public void PushReady()
    {
        steeringSpeed = 0.8f;
        pushAttackCount += 1;
        
        if (!CombatManager.Instance ||CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            Vector2 pushDir = CurrentLookingPosition - (Vector2)transform.position;
        
            var pushBulletAngle = pushAngle / pushBulletCount;
            var startAngle = pushBulletAngle * (pushBulletCount - 1) * 0.5f;
            for (int i = 0; i < pushBulletCount; i++)
            {
                Vector3 pushDirVector = BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(pushDir) + (-startAngle + pushBulletAngle * i));
                var from = transform.position + (pushDirVector * .25f);
                var to = transform.position + (pushDirVector * pushRadius);
                curPushWarnings.Add(AOEWarningFactory.CreateAoe_RangeAttackLine(from, to, AOEWarningFactory.HostileWarningColor, 0.6f));
            }
        }
    }

    /// <summary>
    /// Freezes turning through the server RPC path.
    /// </summary>
    public void LockStreering()
    {
        SetSteeringSpeed(0);
    }
    
    /// <summary>
    /// The server fires one bullet per spread line at half of standard damage. A shared spawn
    /// effect plays 0.25 units along the look direction.
    /// </summary>
    public void Push()
    {
        if (isServer)
        {
            Vector2 pushDir = CurrentLookingPosition - (Vector2)transform.position;
        
            var pushBulletAngle = pushAngle / pushBulletCount;
            var startAngle = pushBulletAngle * (pushBulletCount - 1) * 0.5f;
            for (int i = 0; i < pushBulletCount; i++)
            {
                Vector3 pushDirVector = BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(pushDir) + (-startAngle + pushBulletAngle * i));
                var from = transform.position + (pushDirVector * .25f);
                var to = transform.position + (pushDirVector * pushRadius);
                Bullet.Pool.Spawn(pushBulletPrefab, from,
                    false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.5f, 100, pushBulletForce, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    0, from, to, null, null, 0, EDamageElementalType.Physical);
            }

            RpcCreatePushBulletEffect(transform.position + (Vector3)pushDir.normalized * .25f);
        }
    }
    
    /// <summary>
    /// Spawn sprite, a short continuous shake and the push sound on each client.
    /// </summary>
    [ClientRpc]
    public void RpcCreatePushBulletEffect(Vector3 pos)
    {
        SpriteFx.Pool.Spawn(pushBulletCreatePrefab, pos, null);
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position , EShakeCameraType.Continous, Vector2.down * .125f, 0.2f, 1f);
        if (pushAttackSound)
        {
            pushAttackSound.Play();
        }
    }
   
    #endregion
    
    #region Circle Push
    
    /// <summary>
    /// The RPC plays the sound, starts the shake and sets circlePushTrigger for the animation. The
    /// pattern itself only runs once StartCirclePush sets isCirclePushStart.
    /// </summary>
    public void CirclePushPattern()
    {
        if (!isServer)
        {
            return;
        }

        curPatternCoroutine = StartCoroutine(CirclePushCoroutine());
        RpcStartCirclePush();
    }
    
    /// <summary>
    /// Waits for the pattern to start, then for Update to end it. It then restores aim-facing, ends
    /// the animation and effects, stops the bullet spray, and releases the attack state after 1 s.
    /// </summary>
    private IEnumerator CirclePushCoroutine()
    {
        while (!isCirclePushStart)
        {
            yield return null;
        }

        while (isCirclePushStart)
        {
            yield return null;
        }

        RpcSetlookAtAimedDir(true);
        
        RpcEndCirclePush();
        isCirclePushBullet = false;
        yield return new WaitForSeconds(1);
        EndAttackAnimation();
    }
    
    /// <summary>
    /// Every peer that calls this draws an opening burst of 3 or 4 pieces per direction with ±15°
    /// jitter, using the same wall rule as Update, plus a strong radial distortion. Only the server
    /// then starts the synced pattern.
    /// </summary>
    public void StartCirclePush()
    {
        if (circlePushFxPrefabsByDirection.Length > 0)
        {
            float angle = 360f / circlePushFxPrefabsByDirection.Length;
            for (int j = 0; j < circlePushFxPrefabsByDirection.Length; j++)
            {
                int count = Random.Range(3, 5);
                for (int i = 0; i < count; i++)
                {
                    float fxAngle = angle * j + Random.Range(-15f, 15f) + 180;
                    float fxDistance = Mathf.Lerp(1.5f, circlePushRadius - 3f, Random.Range(0f, 1f));

                        // Wall Check
                    if (Physics2D.RaycastNonAlloc(transform.position, BratavexUtility.GetVector2FromAngle(fxAngle), results,
                            circlePushRadius, CombatManager.TileLayerMask) > 0)
                    {
                        Vector3 diff = (Vector3)results[0].point - transform.position;
                        if (fxDistance <= 2.5f)
                        {
                            continue;
                        }
                        
                        fxDistance = Mathf.Lerp(2.5f, diff.magnitude - 3f, Random.Range(0f, 1f));
                    }
                        
                    Vector3 pos = transform.position + BratavexUtility.GetVector3FromAngle(fxAngle) * fxDistance;
                    SpriteFx.Pool.Spawn(circlePushFxPrefabsByDirection[j], pos);
                }
            }
        }
        
        if (GameCamera.Instance)
        {
            GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Strong);
        }

        if (!isServer)
        {
            return;
        }
        
        isCirclePushStart = true;
        SetSteeringSpeed(1);
        // While the ring spins, the unit stops facing its aim. The first volley points along the
        // current look direction, and the spin direction is a coin flip.
        RpcSetlookAtAimedDir(false);
        
        Vector3 targetDir = (Vector3)CurrentLookingPosition - transform.position;
        circlePushBulletAngle = BratavexUtility.GetAngleFromVector(targetDir);
        circlePushBulletAngleDir = Random.Range(0, 2) == 0 ? 1 : -1;
        isCirclePushBullet = true;
        circlePushPatternTimer.Ratio = 0;
    }

    public void LocalStartCirclePush()
    {
        circlePushTrigger.SetValue(true);
    }

    /// <summary>
    /// Any previous shake is ended before a new one, so shakes do not stack. The 10 s continuous
    /// shake lasts until RpcEndCirclePush or a cancel.
    /// </summary>
    [ClientRpc]
    public void RpcStartCirclePush()
    {
        if (circlePushShake)
        {
            circlePushShake.Deactivate();
            circlePushShake = null;
        }
        
        if (circlePushEventSound)
        {
            circlePushEventSound.Play();
        }
        
        if (GameCamera.Instance)
        {
            circlePushShake = GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position , EShakeCameraType.Continous, Vector2.one * 0.07f, 10, 1f);
        }

        LocalStartCirclePush();
    }
    
    /// <summary>
    /// Sets the trigger that moves the body animation from CIRCLE_PUSH_LOOP to CIRCLE_PUSH_END.
    /// </summary>
    public void LocalEndCirclePush()
    {
        circlePushEndTrigger.SetValue(true);
    }

    [ClientRpc]
    public void RpcEndCirclePush()
    {
        LocalEndCirclePush();
        if (circlePushShake)
        {
            circlePushShake.Deactivate();
            circlePushShake = null;
        }
        
        if (circlePushEventSound)
        {
            circlePushEventSound.Stop();
        }
    }

    #endregion
    
    #region Dash

    /// <summary>
    /// Only the server runs dash patterns. On a client, the call does nothing.
    /// </summary>
    public void DashPattern()
    {
        if (isServer)
        {
            curPatternCoroutine = StartCoroutine(dashAttackCoroutine());
        }
    }

    /// <summary>
    /// Does 3 dashes below half HP, otherwise 2. Each cycle resets the dash state, shows the
    /// wind-up and warning, waits for the wind-up timer, sends RpcStartDash, waits for StartDash to
    /// set isDashStart, then waits for the dash to end. After a forced stop it waits until
    /// grounded.
    /// </summary>
    private IEnumerator dashAttackCoroutine()
    {
        BeginAttackAnimation();
        SetSteeringSpeed(1f);
    int dashCount = HpRatio < 0.5f ? 3 : 2;
        int idx = 0;
        while (idx < dashCount)
        {
            isForcedStop = false;
            SetSteeringSpeed(0);
            dashReadyTimer.Ratio = 0;
            dashReadyPos = Vector2.zero;
            dashMoveDistance = 0f;
            wallHitTimer = 0f;

            RpcReadyDash();
            isDashStart = false;
            isDashReady = true;
            dashReadyPos = transform.position;

            Vector3 targetDir = (Vector3)CurrentLookingPosition - transform.position;
            RpcCreateDashWarning(BratavexUtility.GetAngle(targetDir), targetDir.magnitude);
            while (isDashReady)
            {
                yield return null;
                //대기
            }

            RpcStartDash();
            while (!isDashStart)
            {
                yield return null;
            }

            while (isDashStart && !isForcedStop)
            {
                yield return null;
            }

            if (isForcedStop)
            {
                while (isForcedStop && !TopdownRigidbody.IsGrounded)
                {
                    yield return null;
                }

                isForcedStop = false;
            }

            SetSteeringSpeed(3);
            // A 0.25 s pause between dashes, skipped after the last one.
            if (idx != dashCount - 1)
            {
                yield return new WaitForSeconds(0.25f);
            }
            idx += 1;
        }

        EndAttackAnimation();
    }

    /// <summary>
    /// Length is distance + 2.5, clamped to the dash range. A target 2 units away gives 4.5, and
    /// one 6 away gives 8.5, clamped to 7. This matches the distance StartDash uses.
    /// </summary>
    [ClientRpc]
    public void RpcCreateDashWarning(float dashAngle, float dashDistance)
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            Vector2 dashSize = moveCollisionPrefab.GetSize(dashAngle);
            dashSize.y = dashDistance + 2.5f;
            dashSize.y = Mathf.Clamp(dashSize.y, dashMoveMinDistance, dashMoveMaxDistance);
            
            warningInstance = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, dashSize, dashAngle,
                dashReadyTimer.time * 2, dashReadyTimer.time, AOEWarningFactory.HostileWarningColor);
        }
    }

    /// <summary>
    /// The flag is set on whichever peer calls this, and the server's SyncVar value then wins. The
    /// server clamps the distance, maps it from the range min to 10 onto 0.3–0.5 s, and sets speed
    /// to 2·distance ÷ time. At 3 units that is 0.3 s and 20 units/s.
    /// </summary>
    public void StartDash()
    {
        isDashStart = true;
        if (!isServer)
        {
            return;
        }

        Vector3 targetDir = (Vector3)CurrentLookingPosition - transform.position;
        Vector2 angleRange = new Vector2(dashMoveMinDistance, dashMoveMaxDistance);
        
        dashMoveDistance = Mathf.Clamp(targetDir.magnitude + 2.5f, angleRange.x, angleRange.y);
        float minTime = 0.3f, maxTime = 0.5f;
        float speedTime = BratavexUtility.Remap(dashMoveDistance, dashMoveMinDistance, 10f, minTime, maxTime);
        float moveSpeed = (2 * dashMoveDistance) / speedTime;
        Vector3 dashDirVector = targetDir.normalized * moveSpeed;

        SetAttackDash(dashDirVector, EAttackDashCurveType.Deceleration, speedTime);
        currentAttack = MeleeCollision.Pool.Spawn(moveCollisionPrefab.gameObject, transform.position,
            false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 5, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
            0, transform.position, CurrentLookingPosition, null, null, 0, EDamageElementalType.Physical);
    }

    /// <summary>
    /// Sets the trigger that sends the body animation from IDLE or MOVE to DASH_READY.
    /// </summary>
    public void LocalReadyDash()
    {
        dashReadyTrigger.SetValue(true);
    }

    [ClientRpc]
    public void RpcReadyDash()
    {
        LocalReadyDash();
    }
    
    /// <summary>
    /// Sets the trigger that moves the body animation from DASH_LOOP to DASH_ATTACK.
    /// </summary>
    public void LocalStartDash()
    {
        dashTrigger.SetValue(true);
    }
    
    [ClientRpc]
    public void RpcStartDash()
    {
        LocalStartDash();
    }

    /// <summary>
    /// The server despawns the hitbox. Both flags change on the caller, and isForcedStop makes
    /// dashAttackCoroutine wait for landing.
    /// </summary>
    public void ForceStopDash()
    {
        if (isServer && currentAttack != null)
        {
            currentAttack.Despawn();
            currentAttack = null;
        }
        isForcedStop = true;
        isDashStart = false;
    }

    #endregion
    
    #region Pacman
        /// <summary>
        /// The RPC starts the ready animation. The move itself begins when StartPackmanMove sets
        /// isPackmanMove.
        /// </summary>
        public void PackmanMovePattern()
        {
            if (!isServer)
                return;

            curPatternCoroutine = StartCoroutine(PackmanMoveCoroutine());
            RpcPackmanMove();
        }

        [ClientRpc]
        public void RpcPackmanMove()
        {
            packmanMoveTrigger.SetValue(true);
        }
        /// <summary>
        /// Waits for the move to start and then to end, then removes the last chase hitbox and
        /// restores normal steering.
        /// </summary>
        private IEnumerator PackmanMoveCoroutine() //패턴 대기 시간
        {
            while (!isPackmanMove)
            {
                yield return null;
            }
             
            while (isPackmanMove ) //패턴 중
            {
             
               yield return null;
              
            }

            if (currentAttack != null)
            {
                currentAttack.Despawn();
                currentAttack = null;
            }
           SetSteeringSpeed(1);
           
            
        }

       
        /// <summary>
        /// Only the server sends the value, and clients apply it through the RPC. A call on a
        /// client does nothing.
        /// </summary>
        public void SetSteeringSpeed(float speed)
        {
            if (isServer)
            {
                RpcSetSteeringSpeed(speed);
            }
        }
       
        [ClientRpc]
        public void RpcSetSteeringSpeed(float speed)
        {
            steeringSpeed = speed;
        }
        
        [ClientRpc]
        public void RpcSetlookAtAimedDir(bool value)
        {
            lookAtAimedDir = value;
        }

        /// <summary>
        /// Starts at the lowest steering speed. Update raises it as the aim turns away from the
        /// move direction.
        /// </summary>
        public void StartPackmanMove()
        {
            isPackmanMove = true;
            steeringSpeed = packmanMoveSteeringMinSpeed;
        }
        /// <summary>
        /// Each call replaces the previous chase hitbox. While airborne, the old one is removed and
        /// no new one is spawned.
        /// </summary>
        public void CreatePackmanAttack()
        {
            if (!isServer)
                return;
            if (currentAttack != null)
            {
                currentAttack.Despawn();
                currentAttack = null;
            }

            if (TopdownRigidbody.IsGrounded)
            {
                currentAttack = MeleeCollision.Pool.Spawn(packmanMoveCollisionPrefab.gameObject, transform.position,
                    false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 5, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    0, transform.position, CurrentLookingPosition, null, null, 0, EDamageElementalType.Physical);
            }
            
            
        }
    #endregion
    
    /// <summary>
    /// Swaps the live shadow for the separate corpse shadow object.
    /// </summary>
    public void HideShadow()
    {
        TopdownActor.SetActiveShadow(false);
        dieShadow.SetActive(true);
    }

    public void ChangeCorpseLayer()
    {
        TopdownActor.bodyWrapper.sortingLayerName = "Ground";
    }

    /// <summary>
    /// Server only. An active dash is stopped first. Each hit adds a stack and restarts decay.
    /// Below the threshold, knockback is 0.75 × 0.75 of the hit length: a delta of 4 gives 2.25.
    /// The hit that reaches the threshold gets full 3 knockback, a stun and a cancel. The upward
    /// velocity is 25 × 0.5 × (0.75 to 1.25), so 9.375 to 15.625.
    /// </summary>
    public void CrashZone(Vector2 hitDelta)
    {
        if (isServer)
        {
            if (IsDash)
            {
                ForceStopDash();
            }
            
            var gravityVelocity = Random.Range(.75f, 1.25f);
            var forceStrength = hitDelta.magnitude * .75f;

            groggyDecreaseTimer.Ratio = 0;
            groggyStackCounter += 1;
            
            if (groggyStackCounter < groggyStackCount)
            {
                forceStrength *= .75f;
            }
            else
            {
                isGroggy = true;
                CancelCurrentAction();
            }
            
            RpcGroggyHit(groggyStackCounter);
            TopdownRigidbody.SetGravityVelocity(Mathf.Abs(-25f) * (gravityVelocity * .5f));
            TopdownRigidbody.SetExternalForce(forceStrength * hitDelta.normalized);
            RpcCreateFx(transform.position, BratavexUtility.GetAngle(hitDelta.normalized));
        }
    }

    /// <summary>
    /// The parameter carries the server's count, which is compared against the threshold so the
    /// stun sound plays only on the stunning hit. The shake points along the look direction.
    /// </summary>
    [ClientRpc]
    public void RpcGroggyHit(int groggyStackCounter)
    {
        if (groggyHitSound)
        {
            groggyHitSound.Play();
        }
        if (groggyStackCounter >= groggyStackCount)
        {
            if (groggyStunSound)
            {
                groggyStunSound.Play();
            }
        }
        var targetDir = (Vector3)CurrentLookingPosition - transform.position;
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, 
            (Vector2)targetDir.normalized * .5f, 0.4f, 1f);
    }
    
    /// <summary>
    /// Subscribed in Awake. Any OnAttackUnit event whose damage comes from a direct attack ends the
    /// push loop through the force-end transition.
    /// </summary>
    private void HandleAttackUnit(UnitAvatar avatar, DamageInstance instance)
    {
        if (instance.fromType == EDamageFromType.DirectAttack)
        {
            isPushAttack = false;
            isPushAttackForceEnd = true;
        }
    }
}
