/*
 * Holds the unit's networked state and ties several display and combat features to it. Faction
 * hooks decide whether the local observer sees this unit as enemy or ally, and they paint the
 * stencil outline to match. The leader hook feeds the owner-aware transparency settings, which can
 * later restore that stencil colour. Server-only helpers count super armor and flame-ground
 * sources and hand out golem charm offset slots. Client hooks create and remove parry and
 * super-armor effects. There are also filters for mystic pot charm rewards and a lazily created
 * buff stack UI root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;
using FMOD.Studio;
using Cysharp.Threading.Tasks;
using UnityEngine.Rendering.Universal;
using System.Runtime.InteropServices;

public partial class UnitAvatar : CombatBehaviour, IRandomID
{
    /// <summary>
    /// Starts at -1 and, in this code, changes only through SetRandomID on the server.
    /// </summary>
    [SyncVar]
    public int randomID = -1;

    [Header("이름")]
    [SyncVar]
    public string defaultNameKey = "";

    public bool stopGuardOnCancelAction = true;
    public string unitID = "";
    [NonSerialized]
    public string followerDamageId = "";

    public Color stencilAllyColor = new Color(0.106f, 0.961f, 0.961f, 0.6f);
    public Color stencilEnemyColor = new Color(0.961f, 0.22f, 0.106f, 1f);
    /// <summary>
    /// Holds the stencil colour HookFactionValue last chose. UpdateFollowerTransparency puts it
    /// back in its default case after a faded mode ends, so it must stay current even while the
    /// unit is faded.
    /// </summary>
    Color curStencilColor = Color.white;

    [Header("보호막")]
    readonly SyncList<ShieldData> curShieldDatas = new SyncList<ShieldData>();

    //HP
    public bool showHPBarWhenDamaged = true;

    Timer mpPeaceRegenTimer = new Timer(0.85f);

    [Header("능력치")]
    [SyncVar]
    public float maxHp = 100f;
    public readonly SyncDictionary<string, int> customStats = new SyncDictionary<string, int>();

    [Header("Custom Stats Amp")]
    public readonly SyncDictionary<string, int> customStatsAmp = new SyncDictionary<string, int>();

    public List<StatusInstance> orphanedStatusInstancesServerside = new List<StatusInstance>();

    Color chaosDamageColor = new Color(0.502f, 0.157f, 0.788f, 1f);

    [Header("Starting Item")]
    public StartingItemData[] randomlyStartingItems = new StartingItemData[0];

    [Header("타깃으로 지정될 수 있음")]
    [SyncVar]
    public sbyte canBeTarget = 1;
    /// <summary>
    /// This is not a SyncVar, so each peer keeps its own value. Change it through
    /// ChangeAttackableTargetSelector so the local stencil colour is recomputed.
    /// </summary>
    public EPersonality attackableTargetSelector = EPersonality.Aggressive;

    [Header("맞음")]
    public Color damageParticleColor = Color.white;
    public Color damageParticleColor_Crit = Color.yellow;
    Timer hitRestoreTimer = new Timer(0.75f);

    public bool useCorpseColor = true;
    Timer corpseHidingTimer = new Timer(2f, false, false);

    [Header("Buff")]
    Dictionary<string, CharacterBuff> buffs = new Dictionary<string, CharacterBuff>();
    List<CharacterDebuff> debuffs = new List<CharacterDebuff>();

    Timer tempInvulnerableTimer = new Timer(0f);

    [Header("부활무적")]
    public Timer reviveInvulnerableTimer = new Timer(1f);
    public float invincibleTime = 0.3f;

    Timer parrySuccessBonusTimer = new Timer(0.35f);

    [Header("Falling")]
    Timer restoreFallingTimer = new Timer(2f);

    Timer stunTimer = new Timer(1f);
    Timer stunCooldownTimer = new Timer(0f);

    //Snare
    bool snareFx = true;

    [Header("Move Speed")]
    [SyncVar]
    public float moveSpeed = 4.4f;
    /// <summary>
    /// Mirror runs HookMoveSpeedMulValue whenever the synced multiplier changes.
    /// </summary>
    [SyncVar(hook = nameof(HookMoveSpeedMulValue))]
    public float moveSpeedMultiplier = 1f;
    [SyncVar]
    public float localMoveSpeedMultiplier = 1f;

    public Timer moveFxTimer = new Timer(0.33f);

    public Vector2 input = Vector2.zero;

    [Header("Running")]
    public float runSpeedMultiplier = 1.66f;
    [SyncVar]
    public sbyte CanRun = 1;
    
    public GameObject[] runningFxByDirection = new GameObject[0];
    Timer runningFxTimer = new Timer(0.2f);

    Vector3 attackDash = Vector3.zero;
    Vector3 defaultAttackDash = Vector3.zero;
    Timer attackDashTimer = new Timer(1f);
    Vector3 attackMoveVelocity = Vector3.zero;

    [Header("External Force")]
    [Header("Dash")]
    public NestedBoolean CanDash = NestedBoolean.True;
    public bool IsCreateDashFxEnabled { get; set; } = true;

    Timer guardStaggerTimer = new Timer(0.3f);

    [Header("Guard Fx")]
    public GameObject[] randomGuardFxPrefab = new GameObject[0];

    [Header("Perfect Guard Fx")]
    public GameObject[] randomPerfectGuardFxPrefab = new GameObject[0];
    public LocalizedString perfectGuardText = new LocalizedString("UI_ShieldPerfectGuard");
    public LocalizedString guardBreakText = new LocalizedString("UI_ShieldBreak");

    bool isAvailableGuard = true;
    Timer guardAvailabilityRestoreTimer = new Timer(6f);

    [HideInInspector]
    public List<UnitSubShield> subShieldList = new List<UnitSubShield>();

    [Header("Steering Aim")]
    public bool useSteeringAim = true;
    public bool lookAtAimedDir = true;
    public float steeringSpeed = 1f;

    public Vector2 AimedPosition { get; protected set; } = Vector2.zero;
    public Vector2 currentLookingLocalPosition_Server = Vector2.zero;
    public Vector2 currentLookingLocalPosition_Client = Vector2.zero;
    [SyncVar]
    public Vector2 currentLookingLocalPosition = Vector2.zero;

    [Header("Attack Waiting Material")]
    public EMonsterAttackPhase attackPhase = EMonsterAttackPhase.None;

    public readonly SyncList<UnitAvatar> followers = new SyncList<UnitAvatar>();
    protected bool initializeTransitionOnStart = true;

    bool autoDisableLeaderOnDie = true;

    RaycastHit2D[] hits = new RaycastHit2D[20];
    protected List<Bullet> createdBulletList = new List<Bullet>();

    void HookCounterInvincibleValue(sbyte oldValue, sbyte newValue)
    {
        // The effect stays while either source of parry invincibility is active. For example, if
        // the synced value drops to 0 while parryInvincibleApplied is still 1, the effect is kept
        // rather than destroyed.
        if (newValue > 0 || parryInvincibleApplied > 0)
        {
            CreateParryFx();
        }
        else
        {
            DestroyParryFx();
        }
    }

    void HookLeaderValue(UnitAvatar oldValue, UnitAvatar newValue)
    {
        // Transparency depends only on the new leader. The old value is ignored.
        SetTransparencyRenderMode(newValue);
    }

    public void SetTransparencyRenderMode(UnitAvatar newValue)
    {
        try
        {
            // Only a PlayerAvatar leader turns the mode on. Index 0 means the leader belongs to
            // someone else, and index 1 means the local peer owns it.
            if (newValue && newValue is PlayerAvatar playerAvatar)
            {
                isTransparencyRenderModeTurnedOn = true;
                if (!playerAvatar.isOwned)
                {
                    transparencyRenderModeOwnerIndex = 0;
                }
                else
                {
                    transparencyRenderModeOwnerIndex = 1;
                }
            }
            else
            {
                // An index of -1 matches neither option key in UpdateFollowerTransparency. It
                // therefore falls to the default case and restores full opacity and the faction
                // stencil colour.
                isTransparencyRenderModeTurnedOn = false;
                transparencyRenderModeOwnerIndex = -1;
            }

            UpdateFollowerTransparency(transparencyRenderModeOwnerIndex);
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so a failing hook cannot break SyncVar processing.
            Debug.LogError($"HookLeaderValue Error : {ex}");
        }
    }

    void HookFactionValue(string oldValue, string newValue)
    {
        if (stencilSolidColor == null)
        {
            Debug.LogWarning(name + " : Stencil Solid Color is null");
            return;
        }

        // Colour is relative to whoever the camera observes. With no observer, or one that is not
        // a UnitAvatar, the current colour is left unchanged.
        if (GameCamera.Instance && GameCamera.Instance.Observer)
        {
            if (GameCamera.Instance.Observer is UnitAvatar playerAvatar)
            {
                if (playerAvatar == this)
                {
                    // The observed unit never paints its own outline as ally or enemy.
                    return;
                }

                var faction = RuntimeFactionManager.Instance.FindFactionLayer(playerAvatar.faction);
                long hostileLayers = CalculateHostileFactionLayers(newValue, EDamageFromType.None);
                // The check is a bitmask test. If any faction bit the observer belongs to is among
                // the layers this unit may attack from newValue, the outline is drawn as an enemy.
                // Note that this assignment replaces any alpha UpdateFollowerTransparency set on
                // the stencil.
                if ((hostileLayers & faction) != 0)
                {
                    curStencilColor = stencilEnemyColor;
                }
                else
                {
                    curStencilColor = stencilAllyColor;
                }

                stencilSolidColor.color = curStencilColor;
            }
        }
    }

    /// <summary>
    /// 주어진 진영이 이 유닛의 성향(attackableTargetSelector)으로 공격할 수 있는 진영 레이어들입니다.
    /// 빈 진영은 모두를 공격하며(RuntimeFactionManager 참고), 함정 대미지는 함정처럼 진영을 가리지 않습니다.
    /// </summary>
    public long CalculateHostileFactionLayers(string faction, EDamageFromType fromType)
    {
        if (fromType == EDamageFromType.Trap)
        {
            // Trap damage ignores both faction and personality and hits every damageable layer.
            return RuntimeFactionManager.AllDamagedLayer;
        }

        return RuntimeFactionManager.Instance.GetAttackableFactionLayer(faction, attackableTargetSelector);
    }

    /// <summary>
    /// 이 유닛의 현재 진영 기준 적대 레이어로, 공격 판정의 targetFactionLayers에 넣습니다.
    /// 진영 관계는 실행 중에 바뀌므로 매번 계산합니다.
    /// </summary>
    public long GetHostileFactionLayers(EDamageFromType fromType = EDamageFromType.None)
    {
        return CalculateHostileFactionLayers(faction, fromType);
    }

    /// <summary>
    /// 진영을 바꿉니다. 전투 매니저의 진영별 목록도 옮기며, 훅이 스텐실 색을 다시 칠합니다.
    /// 빈 진영(정신 지배 등)은 어느 목록에도 들지 않습니다.
    /// </summary>
    [Server]
    public void ChangeFaction(string newFaction)
    {
        // The early return keeps a repeated call from re-registering the unit under the same
        // faction.
        if (faction == newFaction)
        {
            return;
        }

        // Removal happens while the old faction is still set, so the manager can find the list it
        // must leave. An empty faction was never registered and is skipped.
        if (!string.IsNullOrEmpty(faction) && CombatManager.Instance)
        {
            CombatManager.Instance.RemoveCreatureFromFaction(this);
        }

        Networkfaction = newFaction;

        // Registration runs only after the new value is stored, so the unit lands in the new
        // faction's list.
        if (!string.IsNullOrEmpty(faction) && CombatManager.Instance)
        {
            CombatManager.Instance.RegisterCreatureToFaction(this);
        }
    }

    /// <summary>
    /// 공격 대상을 고르는 성향을 바꿉니다. 적대 관계가 달라지므로 스텐실 색도 다시 칠합니다.
    /// </summary>
    public void ChangeAttackableTargetSelector(EPersonality personality)
    {
        attackableTargetSelector = personality;
        // The faction itself is unchanged here, so no SyncVar hook fires. The hook is called
        // directly so the new personality is reflected in the stencil colour.
        HookFactionValue(faction, faction);
    }

    [Server]
    public void SetRandomID(int id)
    {
        NetworkrandomID = id;
    }

    /// <summary>
    /// Hands out the least-used slot. Each threshold pass takes the first slot whose reservation
    /// count is at or below the threshold. For example, with counts [1,0,1] the first pass picks
    /// index 1, giving [1,1,1]; the next call finds nothing at 0 and picks index 0 at threshold 1.
    /// Pass the returned idx back to ReturnGolemCharmOffset once the slot is no longer used.
    /// </summary>
    public Vector2 IssueGolemCharmOffset(out int idx)
    {
        if (golemCharmOffsets != null)
        {
            int threshold = 0;
            while (threshold < 50)
            {
                // The reservation array is indexed with the offsets' indices, so it must be at
                // least as long as golemCharmOffsets.
                for (int i = 0; i < golemCharmOffsets.Length; i++)
                {
                    if (golemCharmOffsetReservation[i] <= threshold)
                    {
                        golemCharmOffsetReservation[i]++;
                        idx = i;
                        return golemCharmOffsets[i];
                    }
                }

                threshold++;
            }

            // This is reached only when every slot holds more than 49 reservations.
            Debug.LogWarning($"Golem Charm Offset Reservation is full : {threshold}");
        }

        // With no offsets, or every slot full, callers get a fixed fallback position and idx -1.
        idx = -1;
        return new Vector2(-0.75f, 1.375f);
    }

    public void ReturnGolemCharmOffset(int idx)
    {
        if (golemCharmOffsets == null)
        {
            return;
        }


        // The fallback index -1 from IssueGolemCharmOffset is rejected here, so callers can return
        // any index they were given without checking it.
        if (idx < 0 || idx >= golemCharmOffsetReservation.Length)
        {
            return;
        }

        golemCharmOffsetReservation[idx]--;
    }

    /// <summary>
    /// 슈퍼 아머를 amount만큼 켭니다. 남아 있는 동안 경직을 받지 않고 HP 대미지가 줄며(ApplyDamage), 다 깎이면 꺼집니다.
    /// 0 이하의 양은 아무것도 켜지 않습니다. 이펙트는 InitializedMaxSuperArmor 훅이 만들고 지웁니다.
    /// </summary>
    [Server]
    public void TurnOnSuperArmor(float amount)
    {
        if (amount <= 0f)
        {
            return;
        }

        // Both values are overwritten rather than added to. A call with 30 while 10 remains leaves
        // 30 remaining out of 30.
        NetworkremainingSuperArmor = amount;
        NetworkInitializedMaxSuperArmor = amount;
    }

    [Server]
    public void TurnOffSuperArmor()
    {
        // Clearing both values, including the maximum, is what lets the InitializedMaxSuperArmor
        // hook remove the effect.
        NetworkremainingSuperArmor = 0f;
        NetworkInitializedMaxSuperArmor = 0f;
    }

    /// <summary>
    /// 화염 지대 능력을 가진 출처(부적 등)가 하나 늘었습니다. 처음 하나일 때 UnitElemental_FlameGround를 만들어 붙이고,
    /// 출처가 여럿이면 DestroyFlameGround가 같은 수만큼 불릴 때까지 유지합니다.
    /// </summary>
    [Server]
    public void CreateFlameGround()
    {
        // The count goes up before the early return. A call still counts when the elemental
        // already exists or the prefab is missing, so every call must be matched by one
        // DestroyFlameGround.
        flameGroundReferenceCount++;
        if (NetworkflameGround || !CombatManager.Instance || !CombatManager.Instance.elementalPrefabFlameGround)
        {
            return;
        }

        var instance = Instantiate(CombatManager.Instance.elementalPrefabFlameGround, transform.position, Quaternion.identity);
        var elemental = instance.GetComponent<UnitElemental_FlameGround>();
        // Owner is set before NetworkServer.Spawn, so it travels in the spawn message and clients
        // never see an ownerless elemental.
        elemental.Networkowner = this;
        NetworkServer.Spawn(instance);
        NetworkflameGround = elemental;
    }

    [Server]
    public void DestroyFlameGround()
    {
        flameGroundReferenceCount--;
        // The elemental survives while any source still holds a reference. For example, after two
        // creates and one destroy the count is 1 and nothing is removed.
        if (flameGroundReferenceCount > 0)
        {
            return;
        }

        // The count is clamped so extra destroy calls cannot leave it negative and swallow a later
        // create.
        flameGroundReferenceCount = 0;
        if (NetworkflameGround)
        {
            NetworkServer.Destroy(NetworkflameGround.gameObject);
            NetworkflameGround = null;
        }
    }

    /// <summary>
    /// Called from the InitializedMaxSuperArmor hook. The guard keeps repeated hook calls from
    /// stacking effect instances.
    /// </summary>
    void CreateSuperArmorFx()
    {
        if (superArmorFxInstance)
        {
            return;
        }

        if (CombatManager.Instance)
        {
            // The effect is parented to the body at its origin, so it follows the body's position
            // and flips.
            superArmorFxInstance = Instantiate(CombatManager.Instance.superArmorFxPrefab, TopdownActor.body);
            superArmorFxInstance.transform.localPosition = new Vector3(0, 0, 0);
            var spriteRenderer = superArmorFxInstance.GetComponent<SpriteRenderer>(); 

            if (TopdownActor.animator is Animator2D_MultipleSpriteRenderer multipleSpriteRenderer)
            {
                // A multi-renderer animator gets the overlay added to its renderer list. Otherwise
                // the overlay only copies the body sprite once, at creation.
                multipleSpriteRenderer.spriteRenderers.Add(spriteRenderer);
            }
            else
            {
                if (TopdownActor.bodyRenderer != null)
                {
                    spriteRenderer.sprite = TopdownActor.bodyRenderer.sprite;                
                }                
            }
        }
    }

    void DestroySuperArmorFx()
    {
        if (superArmorFxInstance)
        {
            // The renderer is removed from the animator's list before it is destroyed, so the list
            // never holds a destroyed renderer.
            if (TopdownActor.animator is Animator2D_MultipleSpriteRenderer multipleSpriteRenderer)
            {
                multipleSpriteRenderer.spriteRenderers.Remove(superArmorFxInstance.GetComponent<SpriteRenderer>());
            }

            Destroy(superArmorFxInstance);
            superArmorFxInstance = null;
        }
    }

    /// <summary>
    /// Follows the same pattern as CreateSuperArmorFx. HookCounterInvincibleValue may call it on
    /// every change, and the guard prevents duplicates.
    /// </summary>
    void CreateParryFx()
    {
        if (parryFxInstance)
        {
            return;
        }

        if (CombatManager.Instance)
        {
            parryFxInstance = Instantiate(CombatManager.Instance.parryFxPrefab, TopdownActor.body);
            parryFxInstance.transform.localPosition = new Vector3(0, 0, 0);
            var spriteRenderer = parryFxInstance.GetComponent<SpriteRenderer>();

            if (TopdownActor.animator is Animator2D_MultipleSpriteRenderer multipleSpriteRenderer)
            {
                multipleSpriteRenderer.spriteRenderers.Add(spriteRenderer);
            }
            else
            {
                if (TopdownActor.bodyRenderer != null)
                {
                    spriteRenderer.sprite = TopdownActor.bodyRenderer.sprite;
                }
            }
        }
    }

    void DestroyParryFx()
    {
        if (!parryFxInstance)
        {
            return;
        }

        // This check repeats the early return above. The block runs only when an instance exists.
        if (parryFxInstance)
        {
            if (TopdownActor.animator is Animator2D_MultipleSpriteRenderer multipleSpriteRenderer)
            {
                multipleSpriteRenderer.spriteRenderers.Remove(parryFxInstance.GetComponent<SpriteRenderer>());
            }

            Destroy(parryFxInstance);
            parryFxInstance = null;
        }
    }

    /// <summary>
    /// Applies the viewer's option for how visible this follower should be. The option read depends
    /// on who owns the leader, and any other index keeps option 0. The body alpha, the shadow and
    /// the stencil are all set together.
    /// </summary>
    public virtual void UpdateFollowerTransparency(int ownerIndex)
    {
        int optionVal = 0;

        if (ownerIndex == 0) // 다른 사람이 소유한 캐릭터
        {
            // Followers of other players read PartyMemberFX, which defaults to 1 (half alpha). The
            // viewer's own followers read MyFX, which defaults to 0 (fully visible).
            optionVal = OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1);
        }
        else if (ownerIndex == 1) // 본인 캐릭터
        {
            optionVal = OptionsBinding.Instance.Options.GetInt("MyFX", 0);
        }

        switch (optionVal)
        {
            case 1:
                if (this.TopdownRigidbody)
                {
                    this.TopdownRigidbody.baseAlpha = 0.5f;
                }
                if (TopdownActor && TopdownActor.Shadow)
                {
                    TopdownActor.Shadow.SetAlpha(0.5f);
                }
                if (stencilSolidColor)
                {
                    // Faded modes always start from the ally colour, whatever the faction result
                    // was. Here the ally alpha of 0.6 becomes 0.3.
                    var col = stencilAllyColor;
                    col.a *= 0.5f;
                    stencilSolidColor.color = col;
                }
                return;

            case 2:
                if (this.TopdownRigidbody)
                {
                    this.TopdownRigidbody.baseAlpha = 0.15f;
                }
                if (TopdownActor && TopdownActor.Shadow)
                {
                    TopdownActor.Shadow.SetAlpha(0.15f);
                }
                if (stencilSolidColor)
                {
                    var col = stencilAllyColor;
                    // Unlike case 1, the alpha is set to 0.15 rather than scaled.
                    col.a = 0.15f;
                    stencilSolidColor.color = col;
                }
                return;

            case 3:
                if (this.TopdownRigidbody)
                {
                    this.TopdownRigidbody.baseAlpha = 0f;
                }
                if (TopdownActor && TopdownActor.Shadow)
                {
                    TopdownActor.Shadow.SetAlpha(0f);
                }
                if (stencilSolidColor)
                {
                    stencilSolidColor.color = Color.clear;
                }
                return;

            default:
                if (this.TopdownRigidbody)
                {
                    this.TopdownRigidbody.baseAlpha = 1f;
                }
                if (TopdownActor && TopdownActor.Shadow)
                {
                    TopdownActor.Shadow.SetAlpha(1f);
                }
                if (stencilSolidColor)
                {
                    // Only the default case restores the faction-derived colour from
                    // HookFactionValue.
                    stencilSolidColor.color = curStencilColor;
                }
                break;
        }
    }

    /// <summary>
    /// Builds the reward candidates from this unit's unlocked charms at the requested rarity. The
    /// unit must have a PlayerSpawner component, because its charm list is read without a null
    /// check. The result can be empty.
    /// </summary>
    public ItemEntity[] GetMysticPotItems(ItemCategoryEntity category, EItemRarity targetRarity)
    {
        var categoryID = category.id;
        var weaponController = GetComponent<WeaponControllerSimple>();
        var unlockedCharms = GetComponent<PlayerSpawner>().unlockedCharms;

        List<ItemEntity> itms = new List<ItemEntity>();
        foreach (var charmSerialNumber in unlockedCharms)
        {
            var charm = ItemDatabase.FindItemById(charmSerialNumber);
            // This tests whether this component is enabled, not the charm.
            if (enabled)
            {
                if (!charm.cannotBeReward)
                {
                    if (charm.rarity == targetRarity)
                    {
                        bool isSelectable = false;
                        // An empty category id accepts every category. Otherwise the charm must
                        // list the id among its categories.
                        if (categoryID == "")
                        {
                            isSelectable = true;
                        }
                        else
                        {
                            foreach (var category2 in charm.categories)
                            {
                                if (category2 == categoryID)
                                {
                                    isSelectable = true;
                                    break;
                                }
                            }
                        }

                        if (isSelectable)
                        {
                            if (charm.resourcePrefab)
                            {
                                if (charm.resourcePrefab.TryGetComponent(out Charm_Basic effect))
                                {
                                    // A unique charm is skipped when any item it is connected to
                                    // is already held.
                                    if (effect.isUniqueEffect && effect.connectedUniqueItems.Count > 0)
                                    {
                                        bool exists = false;
                                        foreach (var connectedItem in effect.connectedUniqueItems)
                                        {
                                            if (Inventory.HasItem(connectedItem, out _, out _, out _))
                                            {
                                                exists = true;
                                                break;
                                            }
                                        }

                                        if (exists)
                                        {
                                            continue;
                                        }
                                    }

                                    // A charm already held is excluded only when its effect is
                                    // unique. Non-unique charms can be offered again.
                                    if (!Inventory.HasItem(charm, out _, out _, out _) || !effect.isUniqueEffect)
                                    {
                                        // Weapon-related charms need a WeaponControllerSimple
                                        // whose current weapon type matches. Without a controller,
                                        // they are excluded.
                                        if (!effect.isWeaponRelatedCharm || (weaponController && effect.relatedWeapon == weaponController.currentWeapon.weaponType))
                                        {
                                            // The check keeps a charm from appearing twice when
                                            // its id is unlocked more than once.
                                            if (!itms.Contains(charm))
                                            {
                                                itms.Add(charm);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return itms.ToArray();
    }

    /// <summary>
    /// The UI root is created once and then reused. It is placed at the unit's position but not
    /// parented to it. Without a CombatManager the method returns null.
    /// </summary>
    public GameObject GetBuffStackUIParentInstance()
    {
        if (!buffStackUIParentInstance)
        {
            if (CombatManager.Instance)
            {
                buffStackUIParentInstance = Instantiate(CombatManager.Instance.buffStackUIPrefab);
                buffStackUIParentInstance.transform.position = transform.position;
            }
        }
        return buffStackUIParentInstance;
    }
}
