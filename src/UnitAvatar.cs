/*
 * Holds the state and plumbing of a networked combat unit: HP, MP and shield totals, string-keyed
 * custom stats with percentage amplifiers, invulnerability and movement counters, guard, followers
 * and a large set of events. Mirror SyncVars carry values from the server, and their hooks react
 * on clients, as the HP bar hook does. The enum overloads for custom stats turn each enum into its
 * uppercase name through a static cache, so they reach the same entries as the uppercasing string
 * overloads. Awake caches components and subscribes to weapon and falling events, Start builds the
 * HP bar, OnEnable and OnDisable register with CombatManager, and OnDestroy undoes the
 * subscriptions and destroys the UI this unit created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using Random = UnityEngine.Random;

public partial class UnitAvatar : CombatBehaviour, IRandomID {
    private const string PlayerHeartHitFxId = "HeartHitFx-PC";
    private const string HeartHitFxId = "HeartHitFx-NPC";
    private const string HitFxId = "CommonHitFx";
    private const string CounterHitFxId = "CounterHitFx";
    private const float BaseAimRotationSpeed = 360;
    
    public EMonsterType monsterType;

    /// <summary>
    /// True only when the unit is a Miniboss, a DungeonManager exists, and its hard-mode
    /// environment holds the "MIBO" entry with a value above zero; a missing entry or a zero or
    /// negative value gives false.
    /// </summary>
    public bool HasEnhancedMiniBossBonus {
        get {
            int value;
            if (monsterType == EMonsterType.Miniboss && DungeonManager.Instance &&
                DungeonManager.Instance.hardModeEnvironment.TryGetValue("MIBO", out value) && value > 0) {
                return true;
            }
            return false;
        }
    }
    
    [Header("스텐실 컬러 지정")] 
    public SpriteRenderer stencilSolidColor;
    
    [Header("대화")]
    public ESpeechBubbleType speechBubbleType;
    UI_SpeechBubble currentSaying;
    
    [Header("Face Chip")]
    public Sprite faceChipSprite;
    public Sprite tradeChipSprite;
    public Sprite miniFaceChipSprite;

    public virtual string Name => Loc._(defaultNameKey);
    public virtual Sprite FaceChipSprite => faceChipSprite;
    public virtual Sprite TradeChipSprite => tradeChipSprite;
    public virtual Sprite MiniFaceChipSprite => miniFaceChipSprite;
    
    [Header("HP Bar")]
    [SyncVar(hook = "HookUnitHPBarEnabledCount")]
    public int showHPBar = 0;
    public UI_UnitHPBar HPBar { get; private set; }
    /// <summary>
    /// Divides by the derived MaxHp, so a curse or a finalMaxHp bonus changes the ratio; for
    /// example hp 50 with MaxHp 200 gives 0.25.
    /// </summary>
    public float HpRatio => hp / MaxHp;
    /// <summary>
    /// Runs when showHPBar changes and does nothing until Start has created HPBar; hiding passes
    /// resetTimer false.
    /// </summary>
    void HookUnitHPBarEnabledCount(int oldValue, int newValue) {
        if (HPBar) {
            if (newValue <= 0) {
                HPBar.Hide(resetTimer: false);
            } else {
                HPBar.Show();
            }
        }
    }
    #region HP & MP
    [Header("HP & MP")]
    [SyncVar] public float hp;
    [SyncVar] public int mp;
    [SyncVar] public int reservedMp;

    float hpRegenCounter = 0;
    float mpRegenCounter = 0;
    bool mpJustUsed = false;
    float mpStack;

    /// <summary>
    /// Percentage bonus applied on top of maxHp inside MaxHp; it is ignored while the unit is
    /// HP-cursed.
    /// </summary>
    [SyncVar] public float finalMaxHp;
    
    /// <summary>
    /// Counter; while it is above zero, MaxHp returns cursedMaxHp in place of the normal value.
    /// </summary>
    [SyncVar] public sbyte isHPCursed = 0;
    [SyncVar] public int cursedMaxHp;
    
    [SyncVar] public int maxMp;
    public int MP => mp;
    
    [SyncVar] public int attack;

    public GameObject buffStackUIParentInstance;

    public event Action<string> OnRemoveShield;

    /// <summary>
    /// Sums the current shield of every entry in curShieldDatas, giving 0 when there are none;
    /// MaxShield below sums the maximums the same way.
    /// </summary>
    public float Shield {
        get {
            float total = 0;
            foreach (ShieldData shieldData in curShieldDatas) {
                total += shieldData.shield;
            }
            return total;
        }
    }

    public float MaxShield {
        get {
            float total = 0;
            foreach (ShieldData shieldData in curShieldDatas) {
                total += shieldData.maxShield;
            }
            return total;
        }
    }

    /// <summary>
    /// Example: maxHp 200 with finalMaxHp 25 gives 200 + 25 * 200 / 100 = 250. While cursed,
    /// neither maxHp nor the bonus is used.
    /// </summary>
    public float MaxHp {
        get {
            if (isHPCursed <= 0) {
                return maxHp + finalMaxHp * maxHp / 100f;
            }
            return cursedMaxHp;
        }
    }

    /// <summary>
    /// The percent bonus is cast to int before it is added, so fractions are dropped: maxMp 30 with
    /// FinalMP 10 gives 33, but with FinalMP 5 gives 30 + (int)1.5 = 31.
    /// </summary>
    public int MaxMp => maxMp + (int)(GetCustomStat(ECustomStat.FinalMP) * maxMp / 100f);

    #endregion

    #region Custom Stats

    [Header("Custom Stats")]
    static Dictionary<ECustomStat, string> enumToString;
    
    [Header("Custom Stats")]
    public bool isForcedChaosDamage;

    [Header("기본 커스텀 능력치 (싱크필요x)")]
    public int negotiation;
    
    public int mpRegenSpeed;
    

    /// <summary>
    /// Uppercases the id so "atk" and "ATK" share one entry; a missing entry starts at 0, and
    /// negative values subtract.
    /// </summary>
    public void AddCustomStat(string id, int value) {
        id = id.ToUpperInvariant();
        
        if (!customStats.ContainsKey(id)) {
            customStats[id] = 0;
        }

        customStats[id] += value;
    }
    

    /// <summary>
    /// Scales the raw value by the amplifier percent with integer division, which truncates: 15
    /// with amp 30 gives 15 * 130 / 100 = 19. With no raw entry the result is 0 even if an
    /// amplifier exists.
    /// </summary>
    public int GetCustomStat(string id) {
        id = id.ToUpperInvariant();
        int originalValue;
        if (customStats.TryGetValue(id, out originalValue)) {
            int ampPercent = GetCustomStatAmp(id);
            int result = originalValue * (100 + ampPercent) / 100;
            return result;
        }
        return 0;
    }
    
    /// <summary>
    /// Uses the id exactly as given, with no uppercasing, so a mixed-case id creates an entry that
    /// the uppercasing overloads never read.
    /// </summary>
    public void AddCustomStatUnsafe(string id, int value) {
        if (!customStats.ContainsKey(id)) {
            customStats[id] = 0;
        }

        customStats[id] += value;
    }
    /// <summary>
    /// Reads the raw entry under the exact id, but the amplifier lookup still uppercases through
    /// GetCustomStatAmp.
    /// </summary>
    public int GetCustomStatUnsafe(string id)
    {
        int originalValue;
        if (customStats.TryGetValue(id, out originalValue))
        {
            int ampPercent = GetCustomStatAmp(id);
            int result = originalValue * (100 + ampPercent) / 100;
            return result;
        }
        return 0;
    }

    /// <summary>
    /// Caches the uppercase enum name on first use, after which it behaves like the string
    /// overload; AddCustomStat(ECustomStat.AttackSpeed, v) and AddCustomStat("attackspeed", v)
    /// therefore change the same entry.
    /// </summary>
    public void AddCustomStat(ECustomStat id, int value) {
        if (!enumToString.ContainsKey(id)) {
            enumToString[id] = id.ToString().ToUpperInvariant();
        }
        string strId = enumToString[id];

        if (!customStats.ContainsKey(strId)) {
            customStats[strId] = 0;
        }

        customStats[strId] += value;
    }

    /// <summary>
    /// Same cached-name lookup and amplifier scaling as the string overload, returning 0 when the
    /// stat was never added.
    /// </summary>
    public int GetCustomStat(ECustomStat id) {
        if (!enumToString.ContainsKey(id)) {
            enumToString[id] = id.ToString().ToUpperInvariant();
        }

        string stringName = enumToString[id];
        
        int originalValue;
        if (customStats.TryGetValue(stringName, out originalValue)) {
            int ampPercent = GetCustomStatAmp(stringName);
            int result = originalValue * (100 + ampPercent) / 100;
            return result;
        }
        return 0;
    }

    /// <summary>
    /// Adds the leader's FOLLOWERATTACKSPEED to the unit's own AttackSpeed, each amplified by its
    /// owner's amp; for example 20 of its own plus 10 from the leader gives 30. Without a leader,
    /// only the unit's own value counts.
    /// </summary>
    public int GetBonusAttackSpeed() {
        int myAttackSpeed = GetCustomStat(ECustomStat.AttackSpeed);
        if(NetworkLeader) myAttackSpeed += NetworkLeader.GetCustomStatUnsafe("FOLLOWERATTACKSPEED");
        return myAttackSpeed;
    }
    #endregion

    #region Custom Stats Amp

    /// <summary>
    /// Amplifiers are percentage points that accumulate: two calls of +25 give 50, making
    /// GetCustomStat multiply by 150 / 100.
    /// </summary>
    public void AddCustomStatAmp(string id, int value) {
        id = id.ToUpperInvariant();
        
        if (!customStatsAmp.ContainsKey(id)) {
            customStatsAmp[id] = 0;
        }

        customStatsAmp[id] += value;
    }
    
    /// <summary>
    /// Returns 0 for an id with no amplifier, so the stat passes through unscaled.
    /// </summary>
    public int GetCustomStatAmp(string id) {
        id = id.ToUpperInvariant();
        int result;
        
        if (customStatsAmp.TryGetValue(id, out result)) {
            return result;
        }
        return 0;
    }
    #endregion

    #region Orphaned Status

    /// <summary>
    /// SetTarget comes before ApplyStatus so that the status is applied to this unit; the instance
    /// stays listed until ClearOrphanedStatusInstance.
    /// </summary>
    [Server]
    public void AddOrphanedStatusInstance(StatusInstance instance) {
        orphanedStatusInstancesServerside.Add(instance);
        instance.SetTarget(this);
        instance.ApplyStatus(true);
    }

    /// <summary>
    /// Removes each status before clearing its target, the reverse of the add order, then empties
    /// the list, so a second call does nothing.
    /// </summary>
    [Server]
    public void ClearOrphanedStatusInstance() {
        for (int i = 0; i < orphanedStatusInstancesServerside.Count; i++) {
            orphanedStatusInstancesServerside[i].RemoveStatus();
            orphanedStatusInstancesServerside[i].ClearTarget();
        }
        orphanedStatusInstancesServerside.Clear();
    }

    #endregion

    #region 유물 스택들
    // 라이프

    [Header("Life")]
    [SyncVar] public sbyte additionalLife;
    [SyncVar] public sbyte additionalLifeUsed;
    public int randomlyStartingMoney;
    #endregion
    
    #region Golem Inventory
    /// <summary>
    /// Shared by all units; Awake sizes each instance's reservation array from its length, so it
    /// must be assigned before any unit's Awake runs.
    /// </summary>
    static Vector2[] golemCharmOffsets;
    char[] golemCharmOffsetReservation;
    #endregion
    
    #region Faction

    [Header("속한 진영")]
    public Faction defaultFaction;
    [SyncVar(hook = "HookFactionValue")]
    public string faction;

    #endregion

    #region Super Armor

    [Header("Super Armor")]
    [SyncVar] public float remainingSuperArmor;
    [SyncVar(hook = "HookMaxSuperArmorValue")] public float InitializedMaxSuperArmor;
    GameObject superArmorFxInstance;
    #endregion

    #region UI

    public int damageFontSize;
    public int damageFontSize_PerfectGuard;
    public int damageFontSize_GuardBreak;
    public int damageFontSize_ArmorBreak;
    public bool useRealHitPositionFx;

    #endregion
    
    #region Health & Damage

    public int minStaggerResponseCut;
    public int staggerResist;

    [SyncVar] public bool hitStuck = false;
    [SyncVar] public int currentHitStuckLevel;

    [SyncVar] public float receivedDamage;
    [SyncVar] public float receivedShieldDamage;

    #endregion

    #region Death

    [Header("죽음")]
    public StudioEventEmitter dieSoundEvent;
    public GameObject dieFxPrefab;
    
    [SyncVar] public bool IsDead = false;
    public bool hideCorpseAfterDead;
    bool corpseHiding;
    float corpseHidingAlpha;

    #endregion

    #region Coop Battle

    [Header("전투중")]
    [SyncVar] public sbyte isInBattle;
    public System.Action OnEndSpawnerBattle;
    public bool IsInBattle => isInBattle > 0;
    public event Action OnStartBattle, OnStopBattle;

    #endregion

    #region Invulnerability

    [Header("무적")]
    int invulnerableCount;
    bool isTempInvulnerable;
    bool isReviveInvulnerable;

    /// <summary>
    /// True while any source holds it: a positive counter, the temporary flag or the revive flag.
    /// </summary>
    public bool IsInvulnerable => invulnerableCount > 0 || isTempInvulnerable || isReviveInvulnerable;
    #endregion
    #region Protection
    [Header("보호됨 (Block)")]
    public StudioEventEmitter protectedSoundEvent;
    
    int protectCount;
    public bool IsProtected => protectCount > 0;
    #endregion

    #region After Hit Protection

    [Header("히트 후 무적시간")]
    public bool hasHitInvincible;
    float invincibleTimer;
    bool isHitInvincibleEnabled;
    EInvincibleType invincibleType;

    #endregion
    #region Action Invincible

    [Header("행동에 따른 무적")]
    public GameObject dodgeInvincibleFeedbackFxPrefab;
    public StudioEventEmitter dodgeInvincibleFeedbackSoundEvent;

    bool isLifeInvincibleApplied;
    public bool IsLifeInvincibleApplied => isLifeInvincibleApplied;
    NestedBoolean isDodgeInvincibleApplied;

    [SyncVar(hook = "HookCounterInvincibleValue")] public sbyte isCounterInvincibleApplied;

    #endregion

    #region Parry

    [Header("패리")]
    public GameObject parryFxPrefab;
    public StudioEventEmitter parryFeedbackSoundEvent;
    
    [SyncVar(hook = "HookParryInvincibleValue")] public sbyte parryInvincibleApplied;
    bool parrySuccessBonus;
    GameObject parryFxInstance;

    #endregion
    
    #region Inventory
    
    [Header("Inventory")]
    public GridInventory Inventory;
    public DroppedInventory DroppedInventory { get; private set; }
    
    [SyncVar(hook = "HandleMoneyChanged")] public int currentMoney;
    public int Money => currentMoney;
    public event Action<int> OnMoneyChanged;

    #endregion

    #region Debuff
    [Header("Stun")]
    [SyncVar(hook = "HookStunValue")]
    public bool isInStun;

    SpriteFx stunFx;
    public bool stunCooldown;
        
    [Header("Snare")]
    [SyncVar(hook = "HookSnareValue")] public bool isSnared;
    GameObject snareObject;
    [SyncVar] public float frostbiteMoveSpeedMultiplier;

    public event System.Action OnSnaredClientside;
    #endregion
    #region Move Speed
    
    public GameObject moveFxPrefab;
    GameObject customMoveFxPrefab;

    /// <summary>
    /// 입력으로 인한 이동 제어를 할 수 있는 상태인지 반환합니다. 스턴, 속박, 강제이동 등의 효과에 의존합니다.
    /// 0보다 크면 움직이지 못합니다.
    /// </summary>
    [SyncVar] public sbyte blockMoveByInput;

    /// <summary>
    /// 이동 제어를 받는 동작에서 즉시 이동하도록 사용하는 중 입력에 의한 이동 제어를 잠시 풀고 싶을 때 true로 설정하세요.
    /// 이 값을 true로 만들 때 if/else문을 만들면 else가 데드락에 걸려서 영영 못 움직이게 되니 주의. 가급적이면
    /// BeginScope/EndScope 함수를 사용하세요.
    /// </summary>
    public NestedBoolean forceMoveByInput;

    [SyncVar] public bool isInputReceived;
    
    [SyncVar] public sbyte canMoveCount;
    
    #region 느려짐, 가속 관련
    /// <summary>
    /// Frostbite is clamped to the range -0.66 to 0, so it can only slow the unit, by at most 0.66,
    /// and positive frostbite values are ignored. Example: 1.0 plus frostbite -0.9 gives 1.0 - 0.66
    /// = 0.34.
    /// </summary>
    public float GetMoveSpeedMultiplier()
    {
        return moveSpeedMultiplier + Mathf.Clamp(frostbiteMoveSpeedMultiplier, -0.66f, 0);
    }
    #endregion
    public event System.Action<float> OnMoveSpeedValueChangedClientside;
    
    public virtual Vector2 Input => input;
    /// <summary>
    /// Reports no input while the speed multiplier is zero or below, even if input arrived; the
    /// WithoutMoveSpeedMultiplier variant skips that check.
    /// </summary>
    public virtual bool IsInputReceived => isInputReceived && GetMoveSpeedMultiplier() > 0;
    public virtual bool IsInputReceivedWithoutMoveSpeedMultiplier => isInputReceived;
    /// <summary>
    /// Needs all three: input that counts, CanMove, and no input block.
    /// </summary>
    public virtual bool IsAvailableMoveByInput => IsInputReceived && CanMove && blockMoveByInput == 0;

    /// <summary>
    /// A counter read as movable while it is at or above 0, updated through NetworkcanMoveCount.
    /// Each false must be paired with a true. Stop runs only when the count goes from 0 to -1: 0 to
    /// -1 (Stop), to -2, back to -1 (still blocked), to 0 (movable). The sbyte range is -128 to
    /// 127.
    /// </summary>
    public bool CanMove {
        get => canMoveCount >= 0;
        set  {
            if (value) {
                NetworkcanMoveCount = (sbyte)(canMoveCount + 1);
            } else {
                if (canMoveCount == 0) {
                    Stop();
                }

                NetworkcanMoveCount = (sbyte)(canMoveCount - 1);
            }
        }
    }
    
    /// <summary>
    /// Backing value for SetRunningVelocity and GetRunningVelocity; subclasses can override both
    /// accessors.
    /// </summary>
    Vector3 rv;
    
    public Vector3 PrevVelocity { get; private set; }
    protected virtual Vector3 GetRunningVelocity() => rv;
    public virtual void SetRunningVelocity(Vector3 velocity)  => rv = velocity;

    public bool isRunning;
    public virtual bool IsRunning => isRunning;
    
    GameObject[] customRunningFxByDirection;
    
    #endregion
    
    #region 대쉬 관련

    [Header("Attack Dash")] 
    bool isAttackDashEnabled;
    EAttackDashCurveType attackDashCurveType;

    #endregion
    
    #region Attack Move
    [Header("Attack Move")]
    bool isAttackMoveEnabled;
    #endregion
    public CharacterDash CurrentDashModule = null;

    #region Buff & Debuff

    public IEnumerable<CharacterBuff> Buffs => buffs.Values;
    public IEnumerable<CharacterDebuff> Debuffs => debuffs;

    #endregion

    #region Guard

    [Header("Guard")]
    [SyncVar(hook = "HookGuardEnabledValue")]
    public bool isGuardEnabled;
    [SyncVar] public float guardAngle;
    [SyncVar] public float guardAngleOffset = 0;
    
    UI_ShieldDefenseRange guardAngleUI;
    
    public bool IsAvailableGuard => isAvailableGuard;
    public event Action<bool> OnGuardAvailabilityChanged;


    bool isPerfectGuardAvailable;
    float perfectGuardLatencyBonus;
    
    public float perfectGuardTime;
    public float additionalPerfectGuardTime;
    /// <summary>
    /// Base window plus the additional bonus.
    /// </summary>
    public float PerfectGuardTime => perfectGuardTime + additionalPerfectGuardTime;
    float guardStartTimer;
    #endregion
    #region Guard Stop

    [Header("Guard Stop")]
    bool guardStagger;

    public StudioEventEmitter guardSoundEvent;
    public StudioEventEmitter perfectGuardSoundEvent;
    #endregion

    #region Guard Break Fx
    [Header("Guard Break Fx")]
    public GameObject guardBreakFxPrefab;
    public StudioEventEmitter guardBreakSoundEvent;
    #endregion
    #region Restore Guard Fx
    [Header("Restore Guard Fx")]
    public GameObject restoreGuardFxPrefab;
    public StudioEventEmitter restoreGuardSoundEvent;
    #endregion

    float subShieldTurnAngle;
    float aimedAngle;

    #region Current Looking Position
    [Header("Current Looking Position")]
    public float lookingPositionSyncTimer = 0;

    /// <summary>
    /// World point equals the unit position plus a local offset. The server uses its own offset and
    /// each client its own, so the result can differ between them.
    /// </summary>
    public virtual Vector2 CurrentLookingPosition {
        get {
            if (isServer) {
                return (Vector2)transform.position + currentLookingLocalPosition_Server;
            }
            return (Vector2)transform.position + currentLookingLocalPosition_Client;
        }
    }

    public UnitOverlaySprite unitOverlaySprite;
    #endregion

    #region Get Stuck
    [Header("Get Stuck")]
    IAvatarStuckModule[] stuckActors;
    #endregion

    #region Followers

    [Header("내 부하들 관련 정보")]
    [SyncVar(hook = "HookLeaderValue")] public UnitAvatar Leader;
    
    public IEnumerable<UnitAvatar> Followers => followers;
    public int FollowersCount => followers.Count;

    public event System.Action<UnitAvatar> OnFollowerAddedServerside;
    public event System.Action<UnitAvatar> OnFollowerRemovedServerside;

    #endregion
    #region Transparency

    [Header("Transparency")]
    bool isTransparencyRenderModeTurnedOn;
    int transparencyRenderModeOwnerIndex;

    #endregion

    #region Elemental

    [Header("Elemental")]
    [SyncVar] public UnitElemental_FlameGround flameGround;
    int flameGroundReferenceCount = 0;
    
    #endregion

    #region Callbacks

    public System.Action<UnitAvatar, DamageInstance> OnKillUnit;
    public System.Action<UnitKillData> OnKillUnitClientside;
    public System.Action<BreakableProp, DamageInstance> OnBreakProp;
    public System.Action<float> OnCurrentGuardPointChanged;
    public System.Action<float> OnMaxGuardPointChanged;
    public System.Action<CharacterDebuff, string> OnAddedDebuffOnTarget;

    bool bindCombatManager;

    public System.Action<Vector2, bool> OnDashServerside;
    public System.Action OnDashEndServerside;

    #endregion
    
    public int RandomID => randomID;

    #region Events

    public event Action<string, string> OnEffectHUDCreated;
    public event Action<string> OnEffectHUDDestroyed;
    public event Action<string, string> OnEffectHUDSetValue;
    public event Action<string, float> OnEffectHUDSetFillAmount;
    public event Action<string> OnEffectHUDFlash;

    public TopdownRigidbody TopdownRigidbody { get; private set; }
    public TopdownActorRenderingMetadata TopdownActor { get; private set; }

    public event Action<DamageInstance> OnCalculateDamage;
    public event Action<DamageInstance> OnDamagedServerside;
    public event Action<DamageData> OnDamagedClientside;
    public event Action<int> OnDamagedMP;
    public event Action<DamageInstance> OnDie;
    public event Action OnDieClientside;
    public event Action OnRevive;
    public event Action<UnitAvatar, DamageInstance> OnAttackUnitBeforeOperation;
    public event Action<UnitAvatar, DamageInstance> OnAttackUnit;
    public event Action<UnitAvatar, UnitAvatar, DamageInstance> OnAttackUnitAsLeader;
    public event Action<UnitAvatar, DamageInstance> OnAttackUnitFailed;
    public event Action OnDodge;
    public event Action<DamageInstance> OnEvade;
    public event Action<DamageInstance> OnCounter;
    public event Action<DamageInstance> OnParry;
    public event Action<DamageInstance, bool> OnGuardSucceeded;
    public event Action OnGuardBroken;
    public event CalculateDurabilityDamage OnCalculateDurabilityDamage;
    public event Action<UnitSubShield> OnAddSubShield;
    public event Action<UnitSubShield> OnRemoveSubShield;
    public event Action<float> OnHpChangedServerside;
    public event Action<int> OnMpUsedServerside;
    public event Action<Vector2> OnMove;
    public event Action<CharacterBuff> OnAddedBuff;
    public event Action<CharacterBuff> OnRemovedBuff;

    public int ClearCount { get; private set; }
    public event Action OnGameCleared;
    public event Action<string, Color> OnWriteLog;
    public event Action<string, float, bool> OnWriteSystemMessage;
    public event Action<PotionEffect> OnDrinkPotion;
    public event Action<ItemEntity, int> OnSellItemServerside;

    #endregion


    #region Methods
    /// <summary>
    /// Skips duplicates so each bullet is listed once; RemoveBulletList is likewise a no-op for
    /// bullets that are not listed.
    /// </summary>
    public void AddBulletList(Bullet bullet)
    {
        if (!createdBulletList.Contains(bullet))
        {
            createdBulletList.Add(bullet);
        }
    }
    
    public void RemoveBulletList(Bullet bullet)
    {
        if (createdBulletList.Contains(bullet))
        {
            createdBulletList.Remove(bullet);
        }
    }

    /// <summary>
    /// Iterates a snapshot array so the list can change during the loop, such as through
    /// RemoveBulletList, without breaking enumeration. Destroyed Unity objects compare equal to
    /// null and are skipped. The list itself is not cleared here.
    /// </summary>
    public void DespawnAllBullet()
    {
        foreach (Bullet bullet in createdBulletList.ToArray())
        {
            if (bullet != null)
            {
                bullet.DestroySelf(true);
            }
        }
    }

    #region Gizmos

    /// <summary>
    /// Drawn only in play mode, since the looking position depends on offsets that exist at
    /// runtime.
    /// </summary>
    protected override void OnDrawGizmos() {
        base.OnDrawGizmos();

        if (Application.isPlaying) {
            Gizmos.color = Color.cyan;
            GizmosExtensions.DrawArrowLine(transform.position, CurrentLookingPosition);
        }
    }
    
    #endregion
    
    #region 기본 라이프사이클
    
    /// <summary>
    /// Unregisters if still bound and resets the flag, so a later OnDisable does not remove the
    /// unit twice.
    /// </summary>
    void OnApplicationQuit()
    {
        if (bindCombatManager)
        {
            if (CombatManager.Instance)
            {
                CombatManager.Instance.RemoveCreature(this);
            }
            bindCombatManager = false;
        }
    }
    /// <summary>
    /// The flag is set even when no CombatManager exists yet, so a later disable or quit will still
    /// try to remove the unit.
    /// </summary>
    protected virtual void OnEnable()
    {
        bindCombatManager = true;
        if (CombatManager.Instance)
        {
            CombatManager.Instance.AddCreature(this);
        }
    }
    
    /// <summary>
    /// Hides the HP bar without resetting its timer, then unregisters from CombatManager once.
    /// </summary>
    protected virtual void OnDisable() {
        if (HPBar) {
            HPBar.Hide(resetTimer: false);
        }
        if (bindCombatManager)
        {
            if (CombatManager.Instance)
            {
                CombatManager.Instance.RemoveCreature(this);
            }
            bindCombatManager = false;
        }

    }
    /// <summary>
    /// Sizes the per-unit reservation array from the static offsets and caches components that
    /// Start and later code read, such as TopdownActor. Each subscription here is removed in
    /// OnDestroy.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        
        golemCharmOffsetReservation = new char[golemCharmOffsets.Length];

        if (unitOverlaySprite) {
            unitOverlaySprite.Initialize(this);
        }

        TopdownRigidbody = GetComponent<TopdownRigidbody>();
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
        stuckActors = this.GetComponents<IAvatarStuckModule>();

        // Animation events of the unit's weapon ask for custom sprite animations of the body.
        var weaponController = GetComponent<WeaponControllerSimple>();
        if (weaponController)
        {
            weaponController.OnCustomAnimationRequest += RequestCustomSpriteAnimation;
        }

        if (TopdownRigidbody)
        {
            TopdownRigidbody.OnBeginFallingAuthority += OnBeginFalling;
        }
    }

    /// <summary>
    /// Minibosses get +100 stagger resist and their own bar prefab, created without a parent. Other
    /// units get a bar parented to the AppWorldUI canvas and kept inactive until the hook shows it.
    /// If that canvas is missing, HPBar stays null, which the hook and OnDisable check for.
    /// Animation transitions are built only when initializeTransitionOnStart is set.
    /// </summary>
    protected override void Start() {
        base.Start();
        
        if (monsterType == EMonsterType.Miniboss) {
            staggerResist += 100;
            HPBar = Instantiate(CombatManager.Instance.minibossHpBarPrefab);
            HPBar.SetTarget(this);
        } else {
            var canvas = SingletonObject.Find("AppWorldUI");
            if (canvas) {
                HPBar = Instantiate(CombatManager.Instance.unitHpBarPrefab, transform.position, Quaternion.identity, canvas.transform);
                HPBar.SetTarget(this);
                HPBar.gameObject.SetActive(false);
            }
        }
        stunCooldownTimer.time = 0;
        
        if(initializeTransitionOnStart && TopdownActor.animator) {
            List<FSMTransitionMetadata> transitions = SetAnimationTransition();
            TopdownActor.animator.SetTransition(transitions);
        }
    }

    /// <summary>
    /// Mirrors Awake by unsubscribing from the rigidbody and weapon controller, destroys the UI
    /// objects this unit created, and clears the kill callbacks so they hold no references after
    /// destruction.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (HPBar) {
            Destroy(HPBar.gameObject);
            HPBar = null;
        }

        if (TopdownRigidbody)
        {
            TopdownRigidbody.OnBeginFallingAuthority -= OnBeginFalling;
        }

        var weaponController = GetComponent<WeaponControllerSimple>();
        if (weaponController)
        {
            weaponController.OnCustomAnimationRequest -= RequestCustomSpriteAnimation;
        }

        if (buffStackUIParentInstance) {
            Destroy(buffStackUIParentInstance.gameObject);
            buffStackUIParentInstance = null;
        }
        DestroyCurrentSpeechBubble();

        OnKillUnit = null;
        OnKillUnitClientside = null;
    }

    #endregion

    
    #endregion
}
