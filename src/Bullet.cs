/*
 * Runs a pooled network projectile that the server drives and clients only display. Each server
 * frame it steers toward a homing target, moves through its move module, overlaps its attacking
 * collider to damage creatures, reacts to the first tile hit, and ages per-target cooldowns.
 * Initialize sets owner, damage, factions and motion; AttackOnServer turns one overlap into a
 * DamageInstance, applies it and counts pierced creatures until the bullet destroys itself.
 * OnSpawn and OnDespawn reset per-use state so a pooled instance can be reused. DestroySelf hands
 * off to the destroy module and detaches the bullet from its owner.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class Bullet : ProjectileBase
{
    /// <summary>
    /// None turns off the collision pass in Update. With Enter, attackedList entries never expire,
    /// so each creature is hit at most once per spawn. With Stay, entries count down and are
    /// removed, and every landed pass pauses collision until collisionCheckTimer fires.
    /// </summary>
    public enum ECollisionTiming
    {
        None = -1,
        Enter,
        Stay,
    }

    /// <summary>
    /// Ground finds targets with a TopdownSpatialHash cast over rigidbodies; Normal overlaps
    /// colliders through contactFilter and filters them with MoveModule.ValidateCollision.
    /// </summary>
    public enum ECollisionDemension
    {
        Normal = 0,
        Ground,
    }

    /// <summary>
    /// None still sends a DamageInstance through ApplyDamage, but with damage, staggering level and
    /// external force all zero.
    /// </summary>
    public enum EDamageDealtType
    {
        Normal = 0,
        None,
    }

    /// <summary>
    /// Applied only to the first tile among the move module's raycast hits each frame; Pierce does
    /// nothing beyond spawning the tile hit effect.
    /// </summary>
    public enum ETileCollision
    {
        Destroy = 0,
        Pierce,
        Bounce,
    }

    /// <summary>
    /// Chosen once pierceCreatureCount creatures have been hit. Stay keeps the bullet alive, but
    /// AttackOnServer then refuses every further hit.
    /// </summary>
    public enum EAfterPierceOperation
    {
        Destroy = 0,
        Stay,
    }

    /// <summary>
    /// Chaos and Normal both hand customColor to the DamageInstance and differ only in the flag
    /// passed to SetCustomColor; None leaves the instance's colour untouched.
    /// </summary>
    public enum ECustomColorType
    {
        None = 0,
        Chaos,
        Normal,
    }

    /// <summary>
    /// A cooldown entry: while a creature is in attackedList, AttackOnServer skips it. The timer
    /// only counts down when the collision timing is Stay.
    /// </summary>
    public class Attacked
    {
        public float timer;
        public CombatBehaviour combatBehaviour;
    }

    /// <summary>
    /// Copied into every DamageInstance and into chain lightning.
    /// </summary>
    public string damageId = "";

    // Spawn, Despawn can be used when using Pooling

    public Action<Bullet> onSpawn;
    /// <summary>
    /// Invoked before IsSpawned and hitCount are reset, so handlers still see the bullet's final
    /// state.
    /// </summary>
    public Action<Bullet> onDespawn;

    /// <summary>
    /// Read only when IsOverrideDamageType is true; otherwise hits use Projectile.
    /// </summary>
    public EDamageType DamageType { get; private set; } = EDamageType.Projectile;
    /// <summary>
    /// Scales Damage for the Normal dealt type, e.g. Damage 10 × 1.5 gives 15 before the percent
    /// bonus.
    /// </summary>
    public float DamageMultiplier { get; set; } = 1f;
    public int StaggeringLevel { get; private set; } = 1;
    public float ExternalForcePower { get; private set; } = 2f;

    /// <summary>
    /// Counts hits that landed (Success or Fail_Block) and is reset on despawn.
    /// </summary>
    private int hitCount;
    // Used when counting bullet hit count
    public override int HitCount => hitCount;

    public bool IsSpawned { get; private set; }
    public EDamageFromType FromType { get; private set; }
    public float Damage { get; private set; }
    public bool IsOverrideDamageType { get; private set; }
    /// <summary>
    /// Bitmask of the factions this bullet may damage, passed to each DamageInstance and cleared on
    /// despawn.
    /// </summary>
    public long AttackableFactionLayers { get; private set; }
    /// <summary>
    /// One static spawner shared by every Bullet instance.
    /// </summary>
    public static ProjectileSpawner<Bullet> Pool { get; set; } = new ProjectileSpawner<Bullet>();
    public UnitAvatar HomingTarget { get; private set; }
    /// <summary>
    /// Starts at the motion end point and then follows HomingTarget each server frame. Auto
    /// detection measures candidates from this point, not from the bullet.
    /// </summary>
    public Vector3 HomingTargetPos { get; set; }
    public List<CombatBehaviour> SharedTarget => sharedTarget;

    [Header("Create")]
    public GameObject createFxPrefab;
    public StudioEventEmitter createSoundEvent;

    [Header("Combat")]
    [SyncVar] public float height;
    public float Networkheight { get => height; set => height = value; }
    public Color customColor = Color.white;
    public bool canAttackOwner;
    protected EDamageElementalType elementalType;
    public ECustomColorType useCustomColorType;

    // If most bullets are made by skill concept then we create Skill instance and have it contain all informations 
    // about how did the hit happened, and it is stored in damageInstance.

    [SyncVar]
    public UnitAvatar Owner; // The dude that cast (usually) the skill, can be said as damager or killer.
    /// <summary>
    /// SetOwner registers the bullet in the owner's bullet list. DestroySelf removes it and then
    /// clears this value.
    /// </summary>
    public UnitAvatar NetworkOwner { get => Owner; set => Owner = value; }
    /// <summary>
    /// Without this flag, AttackOnServer refuses every hit while the owner is null, which includes
    /// any time after DestroySelf.
    /// </summary>
    public bool canAttackEvenIfOwnerIsNull;

    [Header("CollisionType")]
    public ECollisionDemension collisionDemension;
    public ECollisionTiming collosionType;
    /// <summary>
    /// 0 lets the collision pass run. 1 pauses it until collisionCheckTimer fires, after a Stay
    /// hit. 2 stops it for the rest of the spawn, once an Enter bullet reaches its pierce limit.
    /// OnSpawn resets it to 0.
    /// </summary>
    private int collosionOperationPhase = 0;
    public EDamageDealtType damageDealtType;

    [Header("Tile Collision")]
    public ETileCollision tileCollision;

    /// <summary>
    /// Increases by one for each landed hit and is reset on despawn.
    /// </summary>
    private int currentPierceCreatureCount = 0;
    public EAfterPierceOperation afterPierceOperation;

    [Header("총알이 공격받음")]
    public bool damageApplieable = true;
    /// <summary>
    /// Creatures skipped both by homing detection and by AttackOnServer; cleared on each spawn.
    /// </summary>
    public List<CombatBehaviour> ignored = new List<CombatBehaviour>();
    /// <summary>
    /// Length of the pause between collision passes while the phase is 1.
    /// </summary>
    private Timer collisionCheckTimer = new Timer(0.06f);

    [Header("Pierce")]
    public int pierceCreatureCount = 1;
    /// <summary>
    /// Only its time is read, as the starting countdown of each Attacked entry. With 0.25, a Stay
    /// bullet can re-hit the same creature about every quarter second.
    /// </summary>
    public Timer collisionStayDamageIntervalTimer = new Timer(0.25f);
    public List<Attacked> attackedList = new List<Attacked>();

    [Header("TileHit")]
    public GameObject tileHitFxPrefab;

    [Header("Attack Succeeded Fx")]
    public FMODUnity.EventReference attackSucceededSoundEvent;
    public GameObject attackSucceededFxPrefab;
    public float attackSucceededFxAngleError = 20f;
    public float attackSucceededFxAngleOffset = 0f;

    [Header("Trail Particle")]
    public BulletChildParticle bulletChildParticle;

    [Header("Trail Renderer")]
    public TrailRenderer trailRenderer;

    [Header("Homing")]
    public bool isHomingTargetEnabled;
    public bool autoDetectHomingTarget;
    public float homingPower = 0.5f;
    /// <summary>
    /// Zero or less disables the range check. Otherwise it is measured from the bullet's own
    /// position.
    /// </summary>
    public int homingDetectLimitRange = 100;
    private bool isAcquiredHoming; // Is homing properties granted externally, rather than being created with a homing attribute?

    /// <summary>
    /// Holds the arguments of the delayed TurnOnHoming until Invoke calls TurnOnDelayedHoming.
    /// </summary>
    private bool delayedAutoDetectTarget;
    private UnitAvatar delayedFirstTarget;
    /// <summary>
    /// When set, aims half of the target's TopdownActor height above its pivot instead of at the
    /// pivot.
    /// </summary>
    public bool homingTargetCenterPos;

    public BulletMoveModule MoveModule;
    public BulletDestroyModule DestroyModule;
    [Header("Modules")]
    public float speedScale = 1f;

    [Header("Chain Lightning")]
    public bool turnOnChainLightning;

    [Header("Shake")]
    public bool shakeCameraOnSpawn;
    public EShakeCameraType shakeType;
    public Vector2 shakeVelocity;
    public float shakeTime;

    // Cached
    private static RaycastHit2D[] cachedHits = new RaycastHit2D[20];
    private static TopdownRigidbody[] cachedRigidbodies = new TopdownRigidbody[10];
    private static Collider2D[] cachedColliders = new Collider2D[10];

    /// <summary>
    /// Awake captures the default and OnSpawn restores it, so ActivateCollision and
    /// DeactivateCollision only last for one pooled use.
    /// </summary>
    public bool isCollisionEnabled = true;
    [Header("충돌")]
    public Collider2D attackingCollider;
    private bool defaultValue_IsCollisionEnabled;
    private ContactFilter2D contactFilter;

    [Header("로컬 Y Pos 높아지지 않게")]
    public bool disableYPos;

    // 히트한 대상의 목록을 공유
    private List<CombatBehaviour> sharedTarget;

    // 히트했을시
    private Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack;

    [Header("Height")]
    public bool setHeightOnClient = false;

    [Header("Transparent")]
    [SyncVar]
    public bool canBeTransparentOnMultiplayer;
    /// <summary>
    /// Setting this in Initialize fills the synced field that OnStartClient reads to decide on
    /// transparent rendering.
    /// </summary>
    public bool NetworkcanBeTransparentOnMultiplayer { get => canBeTransparentOnMultiplayer; set => canBeTransparentOnMultiplayer = value; }
    public bool isTransparentRenderMode;
    /// <summary>
    /// -1 means not a player's bullet, 0 another party member's bullet, and 1 a bullet whose owner
    /// the local client owns.
    /// </summary>
    public int ownerIndex = -1;

    public TopdownActorRenderingMetadata TopdownActor { get; private set; }

    /// <summary>
    /// Runs once per instance, not once per pooled use. MoveModule is optional, but DestroyModule
    /// is used unchecked here and elsewhere.
    /// </summary>
    private void Awake()
    {
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
        if (MoveModule)
        {
            MoveModule.Initialize(this);
        }
        DestroyModule.Initialize(this);

        defaultValue_IsCollisionEnabled = isCollisionEnabled;
    }

    /// <summary>
    /// Unparenting lets the trail object outlive the disabled bullet. The field is cleared, so
    /// later reuses of this instance run without a trail renderer.
    /// </summary>
    private void OnDisable()
    {
        // 트레일은 총알이랑 타이밍이 안맞을때가 있음
        if (trailRenderer)
        {
            trailRenderer.transform.SetParent(null);
            trailRenderer = null;
        }
    }

    /// <summary>
    /// Limits the Normal-dimension overlap to the Topdown1F layers.
    /// </summary>
    private void Start()
    {
        contactFilter = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = CombatManager.Topdown1FLayerMask
        };
    }

    /// <summary>
    /// The server steps run in order: homing target, movement (which yields raycast hits), creature
    /// collision, tile handling, then cooldown aging. Clients only run ClientMove.
    /// </summary>
    private void Update()
    {
        if (isServer)
        {
            if (isHomingTargetEnabled)
            {
                // Dropping a dead target lets auto detection pick a new one in the same frame.
                if (HomingTarget && HomingTarget.IsDead)
                {
                    HomingTarget = null;
                }
                if (!HomingTarget && autoDetectHomingTarget)
                {
                    // Homing Target detect

                    UnitAvatar homingTarget = null;
                    // Keeps the living, non-ignored, hostile creature nearest HomingTargetPos.
                    // With HomingTargetPos at (0,0), a creature at (1,1) at 1.41 beats one at
                    // (3,0) at 3.
                    foreach (var creature in CombatManager.Instance.AllCreatures)
                    {
                        if (ignored.Contains(creature))
                            continue;
                        if (creature == NetworkOwner)
                            continue;
                        if (creature.IsDead)
                            continue;
                        // Only creatures in factions hostile to the owner qualify.
                        if (!CombatManager.ContainsAttackableFaction(NetworkOwner.GetHostileFactionLayers(EDamageFromType.None), creature.faction))
                            continue;

                        if (homingDetectLimitRange > 0)
                        {
                            if ((creature.transform.position - transform.position).magnitude > homingDetectLimitRange)
                            {
                                continue;
                            }
                        }

                        if (!homingTarget)
                        {
                            homingTarget = creature;
                        }
                        else
                        {
                            Vector2 a = creature.transform.position - HomingTargetPos;
                            Vector2 b = homingTarget.transform.position - HomingTargetPos;
                            if (a.magnitude < b.magnitude)
                            {
                                homingTarget = creature;
                            }
                        }
                    }

                    // Becomes null when nothing qualifies, so detection runs again next frame.
                    HomingTarget = homingTarget;
                }

                if (HomingTarget)
                {
                    if (!homingTargetCenterPos)
                    {
                        HomingTargetPos = (Vector2)HomingTarget.transform.position;
                    }
                    else
                    {
                        // For a target 2 units tall, this aims 1 unit above its pivot.
                        HomingTargetPos = (Vector2)HomingTarget.transform.position + Vector2.up * HomingTarget.TopdownActor.size.y * 0.5f;
                    }
                }
            }

            // The number of raycast hits from movement this frame. Without a move module it stays
            // 0 and no tile handling runs.
            int hitCount = 0;
            if (MoveModule)
            {
                hitCount = MoveModule.Move(cachedHits);
            }

            // Skipped while the bullet is destroyed, while its timing is None, and whenever the
            // phase is not 0.
            if (isCollisionEnabled && (!DestroyModule.IsDestroyed) && collosionType != ECollisionTiming.None && collosionOperationPhase == 0)
            {
                bool attacked = false;

                if (collisionDemension == ECollisionDemension.Ground)
                {
                    int count = TopdownSpatialHash.ColliderCastNonAlloc(attackingCollider, cachedRigidbodies);
                    for (int i = 0; i < count; i++)
                    {
                        // The |= lets every overlapped target get an attack attempt, even after an
                        // earlier one succeeded.
                        attacked |= AttackOnServer(cachedRigidbodies[i].transform);
                    }
                }
                else
                {
                    int count = attackingCollider.OverlapCollider(contactFilter, cachedColliders);
                    for (int i = 0; i < count; i++)
                    {
                        // Only the Normal dimension asks the move module to validate each
                        // collider.
                        if (!MoveModule.ValidateCollision(cachedColliders[i]))
                            continue;
                        attacked |= AttackOnServer(cachedColliders[i].transform);
                    }
                }

                // True when any AttackOnServer returned true, meaning a hit landed or was dodged.
                if (attacked)
                {
                    if (collosionType == ECollisionTiming.Enter)
                    {
                        // An Enter bullet below its limit stays in phase 0, and attackedList alone
                        // stops re-hits.
                        if (pierceCreatureCount > 0 && pierceCreatureCount <= currentPierceCreatureCount)
                        {
                            collosionOperationPhase = 2;
                        }
                    }
                    else
                    {
                        // Stay pauses collision after any hit, whether or not a pierce limit
                        // applies.
                        collosionOperationPhase = 1;
                    }
                }
            }
            else if (collosionOperationPhase == 1)
            {
                if (collisionCheckTimer.Update(Time.deltaTime))
                {
                    collosionOperationPhase = 0;
                }
            }

            // Only the first tile among the hits is handled; the loop breaks after it.
            for (int x = 0; x < hitCount; x++)
            {
                if (CombatManager.Instance.IsTile(cachedHits[x].transform.gameObject))
                {
                    if (tileHitFxPrefab)
                    {
                        SpriteFx.Pool.Spawn(tileHitFxPrefab, transform.position, null).SetScale(transform.localScale);
                    }

                    if (tileCollision == ETileCollision.Destroy)
                    {
                        DestroySelf(false);
                        break;
                    }
                    else if (tileCollision == ETileCollision.Pierce)
                    {

                    }
                    else if (tileCollision == ETileCollision.Bounce)
                    {
                        Bounce(cachedHits[x]);
                    }
                    break;
                }
            }

            // 충돌범위에 들어왔을 때가 아닌 나갔을 때 부터 카운팅 해야 했기에
            if (collosionType == ECollisionTiming.Stay)
            {
                // Iterates backwards so RemoveAt does not skip the next entry. Once an entry's
                // timer reaches zero it is removed and the creature becomes hittable again.
                for (int i = attackedList.Count - 1; i >= 0; i--)
                {
                    attackedList[i].timer -= Time.deltaTime;
                    if (attackedList[i].timer <= 0)
                    {
                        attackedList.RemoveAt(i);
                    }
                }
            }
        }

        if (isClient)
        {
            if (MoveModule)
            {
                MoveModule.ClientMove();
            }
        }
    }

    /// <summary>
    /// Clients spawn the create effect, apply height, play the create sound, and set up transparent
    /// rendering.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
        SpriteFx createFx = null;
        if (createFxPrefab)
        {
            createFx = SpriteFx.Pool.Spawn(createFxPrefab, transform.position, null);
            createFx.SetScale(transform.localScale);
            // Lifts the effect by the synced height so it matches the bullet body.
            createFx.SetBodyYPos(height);
        }

        // Applies height here only when Initialize skipped it on the server.
        if ((!disableYPos) && (setHeightOnClient))
        {
            if (TryGetComponent<TopdownRigidbody>(out var topdown))
            {
                topdown.YPosition = height;
            }
            else if (TopdownActor)
            {
                TopdownActor.body.transform.localPosition = new Vector3(0, height, 0);
            }
        }

        if (createSoundEvent)
        {
            createSoundEvent.Play();
        }


        var renderer = GetComponent<BulletRenderer>();
        // Check Renders For Multiplayer
        if (renderer && canBeTransparentOnMultiplayer)
        {
            ownerIndex = -1;
            if (NetworkOwner)
            {
                bool found = false;
                
                // The owner counts as a player when its own object, or its leader's object, is one
                // of the multiplayer spawners.
                foreach(PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
                {
                    if (spawner != null)
                    {
                        if ((NetworkOwner.gameObject == spawner.gameObject)
                            || (NetworkOwner.NetworkLeader && NetworkOwner.NetworkLeader.gameObject == spawner.gameObject))
                        {
                            found = true;
                            break;
                        }
                    }
                }
                isTransparentRenderMode = false;

                if (found)
                {
                    // Mirror's isOwned is true when the local client has authority over the owner,
                    // so 1 marks the local player's bullet.
                    if (NetworkOwner.isOwned)
                    {
                        ownerIndex = 1;
                    }
                    else
                    {
                        ownerIndex = 0;
                    }

                    isTransparentRenderMode = true;
                }
            }

            if (isTransparentRenderMode)
            {
                renderer.SetTransparentOnMultiplayer(ownerIndex);
                if (bulletChildParticle)
                {
                    bulletChildParticle.SetTransparentOnMultiplayer(ownerIndex);
                }
                // With these defaults, party members' bullets hide their shadow and fade the
                // create effect. The local player's own bullets keep theirs unless MyFX is
                // non-zero.
                if (OptionsBinding.Instance && TopdownActor)
                {
                    bool operation = false;
                    switch (ownerIndex)
                    {
                        case 0:     // 파티원
                            if (OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1) != 0)
                            {
                                operation = true;
                            }
                            break;
                        case 1:     // 내가 쏜 총알
                            if (OptionsBinding.Instance.Options.GetInt("MyFX", 0) != 0)
                            {
                                operation = true;
                            }
                            break;
                    }

                    if (operation)
                    {
                        if (TopdownActor.Shadow)
                        {
                            TopdownActor.Shadow.gameObject.SetActive(false);
                        }
                        if (createFx)
                        {
                            createFx.SetTransparentOnMultiplayer(true, ownerIndex);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Detaches the child particle when the client stops the object.
    /// </summary>
    public override void OnStopClient()
    {
        base.OnStopClient();

        if (bulletChildParticle)
        {
            bulletChildParticle.Detach();
        }
    }

    /// <summary>
    /// Returns true when the hit landed (Success or Fail_Block) or was dodged. A Fail_Pass result
    /// only plays the effect and returns false. The guards come first: no owner, pierce limit
    /// reached, or already destroyed.
    /// </summary>
    public bool AttackOnServer(Transform hit)
    {
        // 소유자가 항상 세팅되어 있어야 총알을 쏠 수 있다
        if (NetworkOwner == null && (!canAttackEvenIfOwnerIsNull))
        {
            return false;
        }

        if (pierceCreatureCount > 0 && pierceCreatureCount <= currentPierceCreatureCount)
        {
            return false;
        }

        if (DestroyModule.IsDestroyed)
        {
            return false;
        }


        bool addToSucceedCount = false;
        bool succeeded = false;
        bool attacked = false;

        // Point-shaped attacks use the vector from the bullet to the target; other shapes use the
        // current moving direction. This direction goes into the DamageInstance and sets the
        // effect angle.
        Vector2 direction;
        if (MoveModule)
        {
            Vector3 ret;

            if (MoveModule.ShapeOfAttack == EShapeOfAttack.Point)
            {
                ret = hit.position - transform.position;
            }
            else
            {
                ret = MoveModule.CurMovingDirection;
            }

            direction = ret;
        }
        else
        {
            direction = hit.position - transform.position;
        }

        // 히트 판정을 위해 인터벌을 사용 
        // run up에서 multihit를 사용하려면 판정 온 오프 방식이 정상적이어야 함 

        var health = hit.GetComponent<Hitbox>();
        if (health)
        {
            // Only the first combat behaviour on the hitbox is considered.
            CombatBehaviour combatBehaviour = health.GetCombatBehaviour(0);
            if (combatBehaviour)
            {
                if (ignored.Contains(combatBehaviour))
                {
                    return false;
                }

                bool found = false;

                for (int i = 0; i < attackedList.Count; i++)
                {
                    if (attackedList[i].combatBehaviour == combatBehaviour)
                    {
                        found = true;
                    }
                }

                if (found)
                {
                    return false;
                }

                // When another bullet sharing this list already hit the creature, nothing is
                // applied and the call returns false. A null list leaves attackedList as the only
                // limit.
                if (sharedTarget == null || (!sharedTarget.Contains(combatBehaviour)))
                {
                    if (sharedTarget != null)
                    {
                        sharedTarget.Add(combatBehaviour);
                    }

                    EDamageType useDamageType = EDamageType.Projectile;
                    if (IsOverrideDamageType)
                    {
                        useDamageType = DamageType;
                    }

                    float damage;
                    int staggeringLevel;
                    float externalForcePower;
                    if (damageDealtType == EDamageDealtType.Normal)
                    {
                        // For example, Damage 20 × multiplier 1.5 gives 30, and a 10 percent
                        // additional damage bonus below raises it to 33.
                        damage = Damage * DamageMultiplier;
                        staggeringLevel = StaggeringLevel;
                        externalForcePower = ExternalForcePower;
                    } else
                    {
                        damage = 0;
                        staggeringLevel = 0;
                        externalForcePower = 0;
                    }

                    DamageInstance damageInstance =
                        DamageInstance.GetDamage(NetworkOwner, damageId,
                        combatBehaviour.transform.position,
                        AttackableFactionLayers, damage, useDamageType, FromType, direction,
                        staggeringLevel, externalForcePower);

                    // The inherited bonus fields stack on top of whatever GetDamage produced.
                    damageInstance.criticalChancePercent += additionalCriticalChancePercent;
                    damageInstance.criticalDamageRate += additionalCriticalDamageRate;
                    damageInstance.damage += damageInstance.damage * additionalDamagePercent / 100f;
                    damageInstance.ignoreDefense += ignoreDefense;

                    damageInstance.elementalType = elementalType;

                    if (useCustomColorType == ECustomColorType.Chaos)
                    {
                        damageInstance.SetCustomColor(true, customColor);
                    }
                    else if (useCustomColorType == ECustomColorType.Normal)
                    {
                        damageInstance.SetCustomColor(false, customColor);
                    }

                    // 리시프로킷엔 탄이 여러개다
                    damageInstance.damageObject = gameObject;

                    EApplyDamageResult result = combatBehaviour.ApplyDamage(damageInstance);

                    // Fail_Absolute adds no cooldown entry, so the same creature is tried again on
                    // the next pass.
                    if (result != EApplyDamageResult.Fail_Absolute)
                    {
                        attackedList.Add(new Attacked()
                        {
                            combatBehaviour = combatBehaviour,
                            timer = collisionStayDamageIntervalTimer.time,
                        });
                    }

                    // 몸 뚫음 처리
                    if (result == EApplyDamageResult.Success || result == EApplyDamageResult.Fail_Block)
                    {
                        // A block still counts as a landed hit, both for hitCount and for
                        // piercing.
                        attacked = true;

                        // 0107 수정: 데미지를 안받았더라도 스킬 이펙트를 재생함
                        addToSucceedCount = true;
                    }
                    else if (result == EApplyDamageResult.Fail_Pass)
                    {
                        // A pass plays the hit effect but does not count as a hit or toward
                        // piercing.
                        addToSucceedCount = true;
                    }
                    else if (result == EApplyDamageResult.Fail_Dodge)
                    {
                        // A dodge makes the call return true, but it plays no effect and does not
                        // count toward piercing.
                        succeeded = true;
                    }

                    // 몸 뚫음 처리
                    if (result == EApplyDamageResult.Success)
                    {
                        // 타격 됐어.
                        CallOnAttack(combatBehaviour, damageInstance, this);

                        // 체인 라이트닝            
                        if (turnOnChainLightning && DungeonManager.Instance)
                        {
                            // Chain Lightning
                            DungeonManager.Instance.CreateChainLightning(1, damageId, damageInstance.damage, NetworkOwner, combatBehaviour as UnitAvatar);
                        }
                    }
                }

                if (addToSucceedCount)
                {
                    // The effect point is midway between the bullet and the target, jittered
                    // within 0.3 units.
                    Vector3 mediumPoint = ((transform.position + hit.transform.position) * 0.5f) + (Vector3)UnityEngine.Random.insideUnitCircle * 0.3f;


                    float angle = BratavexUtility.GetAngleFromVector(direction);

                    if (DungeonManager.Instance)
                    {
                        // 0 is sent when the bullet has no owner.
                        uint userID = 0;
                        if (NetworkOwner)
                        {
                            userID = NetworkOwner.netId;
                        }
                        DungeonManager.Instance.BroadcastAttackBullet(userID, canBeTransparentOnMultiplayer, spawnedPrefabName, mediumPoint, angle, (int)combatBehaviour.BodyMaterial);
                    }
                }

                if (attacked)
                {
                    // Each call adds at most one to both counters.
                    hitCount++;
                    currentPierceCreatureCount++;

                    // With pierceCreatureCount 3, this runs on the third landed hit; under Stay
                    // the bullet remains but accepts no more hits.
                    if (pierceCreatureCount > 0 && pierceCreatureCount <= currentPierceCreatureCount)
                    {
                        if (afterPierceOperation == EAfterPierceOperation.Destroy)
                        {
                            DestroySelf(false);
                        }
                    }
                }
            }
        }

        return attacked || succeeded;
    }

    /// <summary>
    /// Restores the per-use defaults before onSpawn handlers run, so handlers can override them.
    /// </summary>
    public override void OnSpawn()
    {
        IsSpawned = true;
        speedScale = 1f;
        isCollisionEnabled = defaultValue_IsCollisionEnabled;
        collosionOperationPhase = 0;
        collisionStayDamageIntervalTimer.SetTimer(0);
        DestroyModule.OnSpawn();

        if (shakeCameraOnSpawn)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, shakeType, shakeVelocity, shakeTime);
        }

        ignored.Clear();

        onSpawn?.Invoke(this);
    }

    /// <summary>
    /// Clears everything tied to the previous use, including accumulated onAttack handlers and any
    /// target sharing state. The CancelInvoke stops a pending delayed homing from firing on the
    /// next reuse.
    /// </summary>
    public override void OnDespawn()
    {
        attackedList.Clear();
        DestroyModule.OnDespawn();
        ClearTargetFaction();
        currentPierceCreatureCount = 0;

        onDespawn?.Invoke(this);
        IsSpawned = false;
        hitCount = 0;
        HomingTarget = null;
        CancelInvoke("TurnOnDelayedHoming");
        delayedFirstTarget = null;
        onAttack = null;
    }

    /// <summary>
    /// Forwards the finalize step to both modules once the spawn is complete.
    /// </summary>
    public override void OnSpawnFinalized()
    {
        base.OnSpawnFinalized();
        if (MoveModule)
        {
            MoveModule.OnSpawnFinalized();
        }

        if (DestroyModule)
        {
            DestroyModule.OnSpawnFinalized();
        }
    }
    /// <summary>
    /// Called when the bullet itself is struck. The move module always reacts, but the bullet is
    /// destroyed only if damageApplieable is set. Returns true even when DestroySelf exits early.
    /// </summary>
    public virtual bool ApplyDamage(Vector2 direction)
    {
        // Attack되는 시점에 총알에 받은 충격
        if (MoveModule)
        {
            MoveModule.OnDamageApplied(direction);
        }

        if (damageApplieable)
        {
            DestroySelf(true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Requests a non-forced destroy.
    /// </summary>
    public void Destroy()
    {
        DestroySelf(false);
    }

    /// <summary>
    /// Runs only on the server, and a repeat call does nothing once destroyed. Homing granted
    /// through TurnOnHoming is stripped so a pooled reuse does not inherit it. Clearing the owner
    /// makes AttackOnServer refuse hits unless canAttackEvenIfOwnerIsNull is set.
    /// </summary>
    public override void DestroySelf(bool forceDestroy)
    {
        if (!isServer)
            return;

        if (DestroyModule.IsDestroyed)
        {
            return;
        }

        if (isAcquiredHoming)
        {
            isAcquiredHoming = false;
            HomingTarget = null;
            isHomingTargetEnabled = false;
            autoDetectHomingTarget = false;
        }

        DestroyModule.OnDestroyRequestReceived(forceDestroy);

        if (NetworkOwner != null)
        {
            NetworkOwner.RemoveBulletList(this);
        }

        NetworkOwner = null;
    }

    public void TurnOnIgnoreAttackCycle()
    {
        
    }

    /// <summary>
    /// Refuses with a warning when homing is already on, including homing the bullet was built
    /// with. Marking it acquired lets DestroySelf switch it off again.
    /// </summary>
    public void TurnOnHoming(bool autoDetectTarget, UnitAvatar firstTarget = null)
    {
        if (isHomingTargetEnabled)
        {
            Debug.LogWarning("유도가 이미 켜져있는 총알입니다.");
            return;
        }
        isAcquiredHoming = true;
        isHomingTargetEnabled = true;
        autoDetectHomingTarget = autoDetectTarget;

        if (firstTarget)
        {
            HomingTarget = firstTarget;
            HomingTargetPos = (Vector2)HomingTarget.transform.position;
        }
    }

    /// <summary>
    /// Runs every handler registered through Initialize or AddAttackEvent; it is called only after
    /// a Success result.
    /// </summary>
    public void CallOnAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        onAttack?.Invoke(victim, damage, projectile);
    }

    /// <summary>
    /// Does not check whether homing is already on; that check happens when the Invoke fires.
    /// OnDespawn cancels a pending call.
    /// </summary>
    public void TurnOnHoming(bool autoDetectTarget, UnitAvatar firstTarget, float delayedTurnOnTime)
    {
        delayedAutoDetectTarget = autoDetectTarget;
        delayedFirstTarget = firstTarget;
        
        Invoke("TurnOnDelayedHoming", delayedTurnOnTime);
    }
    public void RemoveHomingTarget()
    {
        HomingTarget = null;
    }

    /// <summary>
    /// The target must be non-null, because its position is read at once.
    /// </summary>
    public void SetHomingTarget(UnitAvatar target)
    {
        HomingTarget = target;
        HomingTargetPos = (Vector2)HomingTarget.transform.position;
    }

    public void Bounce(RaycastHit2D hit)
    {
        if (MoveModule)
        {
            MoveModule.Bounce(hit);
        }
    }

    /// <summary>
    /// Fills the synced fields first, then damage and height, owner registration, faction bits, and
    /// motion, and finally links the destroy module to the move module. The onAttack handler is
    /// added, not assigned, so handlers accumulate until OnDespawn clears them.
    /// </summary>
    public override void Initialize(bool canBeTransparentOnMultiplayer, EDamageFromType fromType, string damageId, float damage, int staggeringLevel, float externalForcePower, UnitAvatar owner, long targetTeam, float height, Vector2 motionDataBegin,
        Vector2 motionDataEnd, List<CombatBehaviour> sharedTarget, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack, float rangeBonus,
        EDamageElementalType elementalType)
    {
        NetworkcanBeTransparentOnMultiplayer = canBeTransparentOnMultiplayer;
        Networkheight = height;
        FromType = fromType;
        StaggeringLevel = staggeringLevel;
        ExternalForcePower = externalForcePower;
        this.damageId = damageId;
        this.sharedTarget = sharedTarget;
        this.onAttack += onAttack;
        this.elementalType = elementalType;
        SetDamage(damage);
        // Applies height on the server unless disableYPos or setHeightOnClient says otherwise.
        if ((!disableYPos) && (!setHeightOnClient))
        {
            if (TryGetComponent<TopdownRigidbody>(out var topdown))
            {
                topdown.YPosition = height;
            }
            else if (TopdownActor)
            {
                TopdownActor.body.transform.localPosition = new Vector3(0, height, 0);
            }
        }
        SetOwner(owner);
        AddTargetFaction(targetTeam);

        // Starting at the motion end makes auto detection, before any target exists, prefer the
        // creature nearest the intended destination.
        HomingTargetPos = motionDataEnd;
        SetMotionData(motionDataBegin, motionDataEnd);        
        DestroyModule.SetMoveModule(MoveModule);
    }

    public void SetDamage(float damage)
    {
        Damage = damage;
    }

    /// <summary>
    /// With layers 0b0101, adding 0b0010 gives 0b0111; removing 0b0100 from that gives 0b0011.
    /// </summary>
    public void AddTargetFaction(long team)
    {
        AttackableFactionLayers |= team;
    }

    public void RemoveTargetFaction(long team)
    {
        AttackableFactionLayers &= ~team;
    }

    public void ClearTargetFaction()
    {
        AttackableFactionLayers = 0;
    }

    /// <summary>
    /// A null owner is stored without registering the bullet anywhere.
    /// </summary>
    public void SetOwner(UnitAvatar owner)
    {
        NetworkOwner = owner;

        if (NetworkOwner != null)
        {
            NetworkOwner.AddBulletList(this);
        }
    }

    public void SetSpeedScale(float scale)
    {
        speedScale = scale;
    }

    public void SetMotionData(Vector2 begin, Vector2 end)
    {
        if (MoveModule)
        {
            MoveModule.SetMotionData(begin, end);
        }
    }

    /// <summary>
    /// Handlers added here also accumulate until OnDespawn sets onAttack to null.
    /// </summary>
    public void AddAttackEvent(Action<CombatBehaviour, DamageInstance, ProjectileBase> ev)
    {
        onAttack += ev;
    }

    public void ActivateCollision()
    {
        isCollisionEnabled = true;
    }

    public void DeactivateCollision()
    {
        isCollisionEnabled = false;
    }



    /// <summary>
    /// Reached only through the string name passed to Invoke and CancelInvoke, so renaming it
    /// breaks both calls.
    /// </summary>
    private void TurnOnDelayedHoming()
    {
        TurnOnHoming(delayedAutoDetectTarget, delayedFirstTarget);
    }
}
