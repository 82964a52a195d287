/*
 * Per-player network object that sits next to PlayerAvatar and connects the avatar to the rest of
 * the game. It adds itself to the static MultiplayerList, links avatar, inventory, quest and
 * screen-fade events to local sounds, popups and log lines, and removes those links again in
 * OnDestroy. On the server, OnStartServer gives each spawner a player index and a default unlock
 * pool. CmdSetDefaultPlayerData then receives the client's persistent profile and calls
 * Initialize, which rebuilds the avatar from the current run's save keys and moves it to its
 * starting floor; SaveCurrentSessionData writes the same keys back. Save keys carry a
 * "Player{index}" prefix unless the run's SaveVersion is 0, so loading and saving must agree on
 * both the key name and the branch. Commands, ClientRpcs and TargetRpcs carry fade state, map
 * pings, pocket-dimension purchases, lobby joins and game over between clients and server.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Runtime.InteropServices;
using Febucci.UI.Core;
using HeathenEngineering.SteamworksIntegration;
using App = HeathenEngineering.SteamworksIntegration.API.App;
using Steamworks;
using TMPro;
using FMODUnity;
using UnityEngine.Scripting;
using UnityEngine.SceneManagement;


#region 신규 멀티플레이 시스템
//Steam을 통해 멀티플레이 구현했으므로, PlayerSpawner 는 여러명 있어야 함
public class PlayerSpawner : NetworkBehaviour 
{
    #region 멀티플레이어 기능 추가를 위한 플레이어어댑터 리스트
    //멀티플레이어 기능 추가를 위한 플레이어어댑터 리스트
    public static List<PlayerSpawner> MultiplayerList = new();
    #endregion

    //얼리 액세스 안내 화면을 띄울 Steam 앱 ID
    private const uint EarlyAccessAppId = 0; // placeholder

    #region 인스펙터
    public bool ManualStart { get; set; } = true;

    /// <summary>
    /// Server-side unlock pools of item ids. OnStartServer fills them with every charm and stone
    /// tablet whose active type is Default. CmdSetDefaultPlayerData, CmdUnlockNewItems and
    /// CmdBuyPocketDimensionItem add to them later. Initialize reads unlockedCharms to choose the
    /// sapphire bonus categories. As SyncLists, server-side changes are replicated to clients.
    /// </summary>
    [Header("Item Unlock Pool")] 
    public readonly SyncList<int> unlockedCharms = new();   //언록된 부적 리스트
    public readonly SyncList<int> unlockedStoneTablets = new();  //언록된 석판 리스트

    public UI_MultiplayerHPBar hpBarPrefab;
    
    /// <summary>
    /// Stays -1 until OnStartServer assigns an index. The hook raises OnPlayerIdxChangedClientside
    /// on clients, and ClientCreateMultiplayPing passes this value to each ping it creates.
    /// </summary>
    [Header("Multiplayer Icon")]
    [SyncVar(hook = nameof(HookPlayerIdxChanged))]
    public int currentPlayerIdx = -1;
    /// <summary>
    /// Assigning through this property rather than the field goes through Mirror's SyncVar setter
    /// with dirty bit 1 and HookPlayerIdxChanged, so the new index is marked for sending and the
    /// hook runs.
    /// </summary>
    public int NetworkcurrentPlayerIdx { get => currentPlayerIdx; set => GeneratedSyncVarSetter(value, ref currentPlayerIdx, 1uL, HookPlayerIdxChanged); }
    
    public TextMeshProUGUI worldUserNamePrefab;
    public bool gotoMySessionOnGameOver;

    public bool isInTownLobby;

    /// <summary>
    /// Written by CmdSetDefaultPlayerData from the value the owning client sends, then replicated
    /// as a SyncVar.
    /// </summary>
    [SyncVar]
    public ulong steamID;     //스팀 ID

    /// <summary>
    /// Sapphire count for the current run. Initialize loads it from the save and clamps negative
    /// values to 0. CmdSetSapphireInRun lets the owner overwrite it, and HookSapphireInRun forwards
    /// each change to OnSapphireInRunChangedClientside.
    /// </summary>
    [SyncVar(hook = nameof(HookSapphireInRun))]
    public int sapphireInRun;
    /// <summary>
    /// Same setter pattern as NetworkcurrentPlayerIdx, with dirty bit 4 and HookSapphireInRun.
    /// Initialize and CmdSetSapphireInRun both assign through this property.
    /// </summary>
    public int NetworksapphireInRun { get => sapphireInRun; set => GeneratedSyncVarSetter(value, ref sapphireInRun, 4uL, HookSapphireInRun); }

    /// <summary>
    /// CmdSetDefaultPlayerData sets this to true only when the server owns this spawner itself.
    /// </summary>
    [SyncVar]
    public bool isHost;
    /// <summary>
    /// Copy of currentPlayerIdx taken in OnStartServer. Every prefixed save key is built from it;
    /// for example, a value of 2 gives "Player2Money". It is a plain field, not a SyncVar, so only
    /// the server's copy is ever set.
    /// </summary>
    public int currentPlayerIdxForSave; 

    //UI 변수
    public MultiplayerCursor_Transform cursorPrefab;   
    /// <summary>
    /// Created in Start at the spawner's position, with playerTransform pointing back to this
    /// spawner. OnDestroy destroys it.
    /// </summary>
    public MultiplayerCursor_Transform cursorObject;
    /// <summary>
    /// Every spawner instantiates one inactive in Awake and binds it with SetSpawner. OnDestroy
    /// destroys it.
    /// </summary>
    public UI_MultiplayerHPBar HPBarObject { get; private set; }        
    /// <summary>
    /// Name label created in Awake under the World UI root, moved to first sibling and left
    /// inactive. LateUpdate keeps it one unit above the spawner.
    /// </summary>
    public TextMeshProUGUI WorldUserName { get; private set; }        

    [Header("Player Prefabs")] public InteractableChecker interactableCheckerPrefab;
    
    [Header("Damaged")]
    public GameObject damagedFxPrefab;
    public EventReference damagedSoundEvent;
    public EventReference elementalDamagedSoundEvent;
    
    [Header("Die")]
    public GameObject dieFxPrefab;
    
    public EventReference dieSoundEvent;

    public StudioEventEmitter summonFailedEvent;
    public StudioEventEmitter useSkillFailedEvent;
    
    [Header("Inventory")]
    public StudioEventEmitter acquireItemEvent;
    
    [Header("Player Instance")]
    public LocalizedString playerFactionName = new("Faction_Player_Name");

    public LocalizedString inventoryFullString = new("SystemMessage_InventoryIsFull");
    public LocalizedString inventoryLimitQuantityString = new("SystemMessage_LimitQuantity");
    public LocalizedString cannotThrowItemString = new("SystemMessage_CannotThrowItem");
    
    [Header("Quest")]
    public LocalizedString questClearString = new("UI_QuestClear");
    public LocalizedString questFailString = new("UI_QuestFail");
    public StudioEventEmitter questClearEvent;
    public StudioEventEmitter questFailEvent;

    [Header("Identify")]
    public LocalizedString IdentifyFailGoldString = new("UI_IdentifyFail_Gold");

    [Header("Log")]
    public LocalizedString gainExpString = new("PlayerLog_GainExp");
    public LocalizedString levelUpString = new("PlayerLog_LevelUp");

    public LocalizedString acquireItemString = new("PlayerLog_AcquireItem");
    public LocalizedString acquireItemMultiPlayString = new("PlayerLog_AcquireItem_MultiPlay");
    public LocalizedString acquireMultipleItemString = new("PlayerLog_AcquireMultipleItem");
    public LocalizedString equipWeaponString = new("PlayerLog_EquipWeapon");
    public LocalizedString dynamicEnemyString = new("PlayerLog_DynamicEnemy");
    
    public LocalizedString playerDieString = new("PlayerLog_Die");
    public LocalizedString playerReviveString = new("PlayerLog_ReviveFromPlayer");
    public LocalizedString playerReviveStringLocal = new("PlayerLog_ReviveFromPlayer_Local");
    public LocalizedString pocketDimensionItemNoStorageString = new("PlayerLog_PocketDimensionItemNoStorage");
    
    [Header("Elemental Log")]
    public LocalizedString elemental_FireString = new("PlayerLog_Elemental_Fire");
    public LocalizedString elemental_IceString = new("PlayerLog_Elemental_Ice");
    public LocalizedString elemental_PoisonString = new("PlayerLog_Elemental_Poison");
    public LocalizedString elemental_ElectricString = new("PlayerLog_Elemental_Electric");
    
    [Header("Magic Tutorial")]
    public LocalizedString magicTutorialTitle = new("TutorialMessageBoxTitle_Magic");    
    public RectTransform[] magicTutorialImagePrefab;
    public RectTransform[] magicTutorialTextPrefab;
    
    [Header("StoneTablet Tutorial")]
    public LocalizedString tabletTutorialTitle = new("TutorialMessageBoxTitle_Tablet");    
    public RectTransform[] tabletTutorialImages;
    public RectTransform[] tabletTutorialTexts;

    [Header("Tablet Engraving Tutorial")]
    public LocalizedString tabletEngravingTutorialTitle = new("TutorialMessageBoxTitle_TabletEngraving");    
    public RectTransform tabletEngravingTutorialImagePrefab;
    public RectTransform tabletEngravingTutorialTextPrefab;
    
    [Header("Chapter 3 Start Tutorial")]
    public LocalizedString chapter3StartTutorialTitle = new("TutorialMessageBoxTitle_Chapter3Start");    
    public RectTransform[] chapter3StartTutorialImagePrefab;
    public RectTransform[] chapter3StartTutorialTextPrefab;

    /// <summary>
    /// Initialize draws sapphireBonusCategoryCount distinct category names into
    /// sapphireBonusCategoryList. The list is cleared and redrawn on every Initialize.
    /// </summary>
    [Header("Fruit Skewer Bonus")] 
    public int sapphireBonusCategoryCount = 1;
    public int sapphireBonusValue = 20;
    public readonly SyncList<string> sapphireBonusCategoryList = new();
    /// <summary>
    /// Restored from versioned saves in Initialize, where each entry is also added to the
    /// inventory's item drop weights. SaveCurrentSessionData writes it back entry by entry.
    /// </summary>
    public readonly SyncList<GridInventory.ItemDropBonusData> consumeFruitSkewerBonus = new();

    [Header("HardMode Tutorial")] 
    public TreeShopItemEntity hardModeTreeshopItem;
    
    public LocalizedString hardModeTutorialTitle = new("TutorialMessageBoxTitle_HardMode");    
    public RectTransform[] hardModeTutorialImagePrefab;
    public RectTransform[] hardModeTutorialTextPrefab;

    /// <summary>
    /// Limits how often Update re-checks the Chapter2Complete switch after a check has found it
    /// off.
    /// </summary>
    public Timer chapter2CompleteCheckDelayTimer = new(0.5f);
    /// <summary>
    /// Must fire in Update before the hard-mode tutorial popup may open.
    /// </summary>
    public Timer hardModeTutorialPopupDelayTimer = new(3f);
    
    /// <summary>
    /// Once true, Update stops all hard-mode tutorial checks for the life of this object. It is set
    /// after the popup opens or once the tutorial is known to be unneeded.
    /// </summary>
    private bool showHardModeTutorialPopup;
    /// <summary>
    /// When false, the next Update checks the switch at once. When true, Update waits for
    /// chapter2CompleteCheckDelayTimer first.
    /// </summary>
    private bool chapter2CompleteCheckDelay;
    /// <summary>
    /// Cooldown between pings. Update clears isPingCreated when it fires, and does so only on the
    /// owning client.
    /// </summary>
    private Timer createPingInvervalTimer = new(0.75f);

    [Header("Ping")]
    public MultiplayerPing multiplayerPingPrefab;
    /// <summary>
    /// The ping this spawner last created on this client. A new ping replaces it.
    /// </summary>
    private MultiplayerPing pingObject;
    /// <summary>
    /// Set by CreateMultiplayPing and cleared by the cooldown; while it is set, further ping
    /// requests return early.
    /// </summary>
    private bool isPingCreated;


    #endregion
    #region 캐시
    /// <summary>
    /// Components on the same GameObject, cached once in Awake.
    /// </summary>
    private SkillController skillController;
    private WeaponSkillController weaponSkillController;
    private LevelController levelController;
    private FarmAbilityController farmAbilityController;
    private MiracleController miracleController;
    private WeaponControllerSimple weaponController;
    private InteractableChecker interactableChecker;
    private TreeShopItemStorage treeShopItemStorage;
    private IntegratedActionController integratedActionController;
    
    #endregion

    /// <summary>
    /// Authority progress on the client. 0 means no authority; OnStartAuthority sets 1; the first
    /// teleport in CloseWorldMapOnMove moves it to 2; Update sets 3 once it has run the one-time
    /// title check; RemoveAuthority resets it to 0. For example, an owned spawner goes 1 on
    /// authority, 2 when it is teleported to its starting floor, then 3 on the next Update once a
    /// save is loaded.
    /// </summary>
    private int authorityStartPhase;

    /// <summary>
    /// Tracks whether the owning player's screen fader is active. The host writes it directly; a
    /// remote owner sets it through CmdOnChangeFadeState.
    /// </summary>
    [SyncVar]
    public bool isActionFadeScreen;

    /// <summary>
    /// Adaptive drop bonus restored by Initialize, kept here so SaveCurrentSessionData can save it
    /// apart from the inventory's own adaptiveItemDropBonus.
    /// </summary>
    [SyncVar]
    public int additionalAdaptiveItemDropBonus;
    /// <summary>
    /// Setter with dirty bit 32 and no hook.
    /// </summary>
    public int NetworkadditionalAdaptiveItemDropBonus { get => additionalAdaptiveItemDropBonus; set => GeneratedSyncVarSetter(value, ref additionalAdaptiveItemDropBonus, 32uL, null); }

    /// <summary>
    /// Serialized, but Awake reassigns it from GetComponent on the same object.
    /// </summary>
    [field: SerializeField] public PlayerAvatar PlayerAvatar { get; private set; }

    /// <summary>
    /// Public components cached in Awake for other systems to reach through the spawner.
    /// </summary>
    public QuestController QuestController { get; private set; }
    public PlayerLocalDataStorage LocalDataStorage { get; private set; }
    public ConversationListenBehaviour ListenBehaviour { get; private set; }
    public PocketDimensionItemStorage PocketDimensionItemStorage { get; private set; }
    
    /// <summary>
    /// Runs on every copy of the spawner, owned or not. Components are cached before any
    /// subscription because the subscriptions dereference PlayerAvatar, its Inventory and
    /// QuestController. Each event subscribed here has a matching unsubscribe in OnDestroy.
    /// </summary>
    private void Awake()
    {
        // OnDestroy removes the entry again. Initialize uses MultiplayerList.Count to tell a solo
        // start from a multiplayer start.
        MultiplayerList.Add(this);
        
        PlayerAvatar = GetComponent<PlayerAvatar>();
        farmAbilityController = GetComponent<FarmAbilityController>();
        levelController = GetComponent<LevelController>();
        QuestController = GetComponent<QuestController>();
        skillController = GetComponent<SkillController>();
        weaponSkillController = GetComponent<WeaponSkillController>();
        weaponController = GetComponent<WeaponControllerSimple>();
        miracleController = GetComponent<MiracleController>();
        treeShopItemStorage = GetComponent<TreeShopItemStorage>();
        LocalDataStorage = GetComponent<PlayerLocalDataStorage>();
        integratedActionController = GetComponent<IntegratedActionController>();
        PocketDimensionItemStorage = GetComponent<PocketDimensionItemStorage>();
        
        // OnDie and OnRevive are server-side events. The Clientside events drive local effects and
        // game-log lines.
        PlayerAvatar.OnDie += HandleDieServerside;
        PlayerAvatar.OnDieClientside += HandleDieClientside;
        PlayerAvatar.OnReviveFromOtherPlayerClientside += HandleReviveClientside;
        PlayerAvatar.OnRevive += HandleReviveServerside;

        // A teleport closes open UI and advances authorityStartPhase; preparing to travel only
        // closes UI.
        PlayerAvatar.OnSetPositionClientside += CloseWorldMapOnMove;
        PlayerAvatar.OnTravelPreparedClientside += CloseSomeUI;

        PlayerAvatar.OnDamagedClientside += ShowDamagedUI;
        
        // ShowItemAdditionUI is subscribed on every spawner so every client logs every pickup.
        // ShowItemAddition, which plays the sound and tutorials, is subscribed only in
        // OnStartAuthority.
        PlayerAvatar.Inventory.OnTabletEngravingCountChangedClientside += HandleTabletEngravingCountChanged;
        PlayerAvatar.Inventory.OnItemAddedForClient += ShowItemAdditionUI;
        
        PlayerAvatar.Inventory.OnItemIdentified += ShowItemIdentificationResultUI;
        PlayerAvatar.OnKillUnitClientside += OnKillUnitClientside;
        
        // The checker is parented to the avatar's transform. Its highlight and disable events are
        // forwarded straight to the Interactable.
        interactableChecker = Instantiate(interactableCheckerPrefab, PlayerAvatar.transform);
        interactableChecker.actorBody = gameObject;
        interactableChecker.highlightInteraction += OnInteractionHighlighted;
        interactableChecker.disableInteraction += OnInteractionDisabled;
        
        QuestController.OnQuestCleared += ShowQuestClearUI;
        QuestController.OnQuestFailed += ShowQuestFailUI;
        
        // Every spawner listens for fade changes, but OnChangeFadeState acts only on the owned
        // one.
        ScreenFader.Instance.OnChangeFadeState += OnChangeFadeState;
        
        // The HP bar starts inactive and is told which spawner it belongs to.
        HPBarObject = Instantiate(hpBarPrefab);
        HPBarObject.gameObject.SetActive(false);
        HPBarObject.SetSpawner(this);

        // The name label is parented under the world-space UI root rather than under the player,
        // which is why LateUpdate moves it each frame.
        WorldUserName = Instantiate(worldUserNamePrefab, UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.World).transform);
        // Unity draws earlier siblings first, so the label is drawn beneath later world UI under
        // the same parent.
        WorldUserName.transform.SetAsFirstSibling();
        WorldUserName.gameObject.SetActive(false);
    }
    #region 커서
    //멀티커서 생성
    private void Start()
    {
        // One cursor per spawner, created at the spawner's position with a back-reference to it.
        cursorObject = Instantiate(cursorPrefab, transform.position, Quaternion.identity);
        cursorObject.playerTransform = this;
    }
    
    /// <summary>
    /// Undoes Awake and Start. RemoveAuthority runs first, while the cached components still exist,
    /// and then the spawner leaves MultiplayerList.
    /// </summary>
    private void OnDestroy()
    {
        // Does nothing unless OnStartAuthority ran for this spawner.
        RemoveAuthority();
        
        MultiplayerList.Remove(this);

        //멀티커서 파괴
        if(cursorObject)
        {
            // The cursor is a separate scene object, so it has to be destroyed explicitly.
            Destroy(cursorObject.gameObject);
            cursorObject = null;
        }

        PlayerAvatar.OnDie -= HandleDieServerside;
        PlayerAvatar.OnDieClientside -= HandleDieClientside;
        PlayerAvatar.OnReviveFromOtherPlayerClientside -= HandleReviveClientside;
        PlayerAvatar.OnRevive -= HandleReviveServerside;
        
        interactableChecker.highlightInteraction -= OnInteractionHighlighted;
        interactableChecker.disableInteraction -= OnInteractionDisabled;
        
        PlayerAvatar.OnSetPositionClientside -= CloseWorldMapOnMove;
        PlayerAvatar.OnTravelPreparedClientside -= CloseSomeUI;
        PlayerAvatar.OnDamagedClientside -= ShowDamagedUI;

        PlayerAvatar.Inventory.OnItemAddedForClient -= ShowItemAdditionUI;
        PlayerAvatar.Inventory.OnItemIdentified -= ShowItemIdentificationResultUI;
        PlayerAvatar.Inventory.OnTabletEngravingCountChangedClientside -= HandleTabletEngravingCountChanged;

        PlayerAvatar.OnKillUnitClientside -= OnKillUnitClientside;
        
        QuestController.OnQuestFailed -= ShowQuestFailUI;
        QuestController.OnQuestCleared -= ShowQuestClearUI;

        // ScreenFader may already be gone during scene teardown, so it is checked before
        // unsubscribing.
        if(ScreenFader.Instance)
        {
            ScreenFader.Instance.OnChangeFadeState -= OnChangeFadeState;
        }

        // The HP bar and name label were instantiated apart from this object, so they are
        // destroyed here as well.
        if(HPBarObject)
        {
            Destroy(HPBarObject.gameObject);
            HPBarObject = null;
        }

        if(WorldUserName)
        {
            Destroy(WorldUserName.gameObject);
            WorldUserName = null;
        }
    }
    #endregion
    

    /// <summary>
    /// Shows the tablet engraving tutorial once per save. It needs a positive count and either the
    /// passive panel or the costume panel open. The "TabletEngravingTutorial" flag defaults to true
    /// when absent and is cleared and saved after the popup opens.
    /// </summary>
    void HandleTabletEngravingCountChanged(int item)
    {
        if (item > 0)
        {
            Debug.Log("Tablet Engraving Tutorial Check");
            if (UIManager.Instance)
            {
                var ui = UIManager.Instance.GetElement<UI_PassivePanel>();
                var ui2 = UIManager.Instance.GetElement<UI_CostumePanel>();
                // && binds tighter than ||, so this reads (passive panel open) or (costume panel
                // open); a null panel counts as closed.
                if (ui && ui.IsOpened || ui2 && ui2.IsOpened)
                {
                    // The flag is read with default true, so a save without the key still shows
                    // the tutorial.
                    if (SaveManager.Current.GetBool("TabletEngravingTutorial", true))
                    {
                        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenImageYes(tabletEngravingTutorialTitle.ToString(), tabletEngravingTutorialImagePrefab, tabletEngravingTutorialTextPrefab, null);
                        SaveManager.Current.SetBool("TabletEngravingTutorial", false);
                        SaveManager.Save(true, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns unless the avatar is in a dungeon (isInDungeon above 0). It then shows the chapter 3
    /// start tutorial once per save, if the dungeon's raceId is 12 or 13 and exists in
    /// RaceDatabase.
    /// </summary>
    public void OpenChapterStartTutorial()
    {
        if (PlayerAvatar.isInDungeon <= 0)
        {
            return;
        }

        var raceId = DungeonManager.Instance.raceId;

        if (RaceDatabase.FindById(raceId))
        {
            if (raceId == 13 || raceId == 12)
            {
                // Gated by "Chapter3Tutorial_DungeonChange", defaulting to true. The flag is
                // cleared and saved right after the popup opens, so later calls show nothing.
                if (UIManager.Instance && SaveManager.Current.GetBool("Chapter3Tutorial_DungeonChange", true))
                {
                    Debug.Log("Chapter 3 Start Tutorial");
                    UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(chapter3StartTutorialTitle.ToString(), chapter3StartTutorialImagePrefab, chapter3StartTutorialTextPrefab, null);
                    SaveManager.Current.SetBool("Chapter3Tutorial_DungeonChange", false);
                    SaveManager.Save(true, false);
                }
            }
        }
    }

    //UI관련이나 코드
    #region UI 쇼위
    /// <summary>
    /// 퀘스트 클리어 UI쇼위
    /// </summary>
    /// <param name="quest">퀘스트 정보</param>
    void ShowQuestClearUI(IQuest quest)
    {
        // Quests with a follow-up are skipped, so a chain shows one clear message. For a chain A
        // then B, clearing A shows nothing and clearing B shows the message and plays the sound.
        if(quest.NextQuest != null) return;
        
        // The NAME keyword in the localized text is replaced with the quest's name.
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(
            Loc.Convert(questClearString.ToString(), "NAME", quest.QuestName.ToString()), 2.5f);

        if(questClearEvent) questClearEvent.Play();
    }

    /// <summary>
    /// 퀘스트 실패 UI
    /// </summary>
    /// <param name="quest">퀘스트 정보</param>
    void ShowQuestFailUI(IQuest quest)
    {
        // A failure only writes a red game-log line; no system message or sound.
        GameLogWriter.Instance.WriteLog(
            Loc.Convert(questFailString.ToString(), "NAME", quest.QuestName.ToString()), Color.red);
    }

    /// <summary>
    /// 스킬 사용 UI?라고 써있는데 실제로는 사용할 수 없을 때 결과 메세지를 표시하는 거 같음
    /// </summary>
    /// <param name="result">사용할 수 없는 이유</param>
    void ShowSkillResultUI(ECanUseSkillResult result)
    {
        // Both success results pass silently. Any other result opens a message whose key is
        // "SystemMessage_UseSkill" followed by the enum value's name, so each failure value needs
        // a matching localization key.
        if (result != ECanUseSkillResult.Succeeded && result != ECanUseSkillResult.Succeeded_SequenceAction)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc._($"SystemMessage_UseSkill{result}"), 2.5f);
        }
    }

    /// <summary>
    /// 대미지 UI
    /// </summary>
    /// <param name="damage">얼마나 대미지 받음?</param>
    void ShowDamagedUI(DamageData damage)
    {
        // Only the local player's own damage produces effects; damage to remote players does
        // nothing here.
        if (isLocalPlayer)
        {
            // Elemental effect damage plays only its own sound and returns, skipping the hit
            // effect and camera shake.
            if (damage.damageType == EDamageType.ElementalEffectDamage)
            {
                if (elementalDamagedSoundEvent.IsNull == false)
                {
                    // FMOD one-shot pattern: create an instance, place it at the player, start it,
                    // then release it so FMOD frees it once playback ends.
                    var ev = RuntimeManager.CreateInstance(elementalDamagedSoundEvent);
                    ev.set3DAttributes(transform.position.To3DAttributes());
                    ev.start();
                    ev.release();
                }

                return;
            }

            //대미지 일반 이펙트
            if (damagedSoundEvent.IsNull == false)
            {
                var ev = RuntimeManager.CreateInstance(damagedSoundEvent);
                ev.set3DAttributes(transform.position.To3DAttributes());
                ev.start();
                ev.release();
            }

            // The hit effect is pooled and raised to the actor's body centre height.
            if (damagedFxPrefab)
                SpriteFx.Pool.Spawn(damagedFxPrefab, transform.position,
                    null).SetBodyYPos(PlayerAvatar.TopdownActor.CenterYPos) ;
            
            // A short horizontal impact shake at the player's position.
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact,
                Vector2.right * 0.25f, 0.25f, 1f);
        }
    }

    /// <summary>
    /// 플레이어 위치가 바뀜에 따라 맵 닫히게 하는 거 같음
    /// </summary>
    /// <param name="pos">바뀐 위치</param>
    /// <param name="teleport">텔레포트 여부</param>
    private void CloseWorldMapOnMove(Vector3 pos, bool teleport)
    {
        // Only teleports close UI. The first teleport after authority moves authorityStartPhase
        // from 1 to 2, which Update waits for before the title check.
        if (teleport)
        {
            CloseSomeUI();
            
            if (authorityStartPhase == 1)
            {
                authorityStartPhase = 2;
            }
        }
    }

    /// <summary>
    /// 다른 UI를 닫는 코드, 실행 위치는 알아서
    /// </summary>
    public void CloseSomeUI()
    {
        // Closes every open UI element except UI_EmptyPanel entries.
        Debug.Log("Close All UI");

        if (UIManager.Instance)
        {
            // Both the outer stack list and each stack are walked from the end, so the loops stay
            // valid if Close removes the element from its stack.
            for (int j = UIManager.Instance.AllControlStack.Count - 1; j >= 0; j--)
            {
                for (int i = UIManager.Instance.AllControlStack[j].Count - 1; i >= 0; i--)
                {
                    if (UIManager.Instance.AllControlStack[j][i] is UI_EmptyPanel)
                        continue;

                    UIManager.Instance.AllControlStack[j][i].Close();
                }
            }
        }
    }
    
    /// <summary>
    /// 플레이어 죽을 때 실행할 서버측 코드
    /// </summary>
    /// <param name="damage">대미지 정보</param>
    private void HandleDieServerside(DamageInstance damage)
    {
        // Game over is considered only when the avatar's dieIsGameOver is true. It then requires
        // every connection's player to be dead. With 3 connections and 2 dead nothing happens;
        // when the third dies the count becomes 3 == 3 and RpcGameOver runs on all clients.
        if (PlayerAvatar.dieIsGameOver.IsTrue())
        {
            var num = 0;

            foreach (var conn in NetworkServer.connections)
            {
                // Each connection's identity is expected to carry a UnitAvatar; GetComponent is
                // called without a null check.
                if (conn.Value.identity.GetComponent<UnitAvatar>().IsDead)
                {
                    num++;
                }
            }
            Debug.Log("Current Player : " + NetworkServer.connections.Count);
            Debug.Log("Die Count : " + num);
            if (num == NetworkServer.connections.Count)
            {
                Debug.Log("Game Over");
                RpcGameOver();
            }
        }
    }


    /// <summary>
    /// 플레이어 죽을 시 클라쪽 코드
    /// </summary>
    private void HandleDieClientside()
    {
        // The local player sees the death effect and hears the sound. Every other client instead
        // gets a red log line naming the dead player.
        if (isLocalPlayer)
        {
            SpriteFx.Pool.Spawn(dieFxPrefab, transform.position, null);
            if (dieSoundEvent.IsNull == false)
            {
                var ev = RuntimeManager.CreateInstance(dieSoundEvent);
                ev.set3DAttributes(transform.position.To3DAttributes());
                ev.start();
                ev.release();
            }
        }
        else
        {
            // The PLAYER keyword is replaced with the avatar's name.
            GameLogWriter.Instance.WriteLog(Loc.Convert(playerDieString.ToString(), "PLAYER", PlayerAvatar.Name),
                Color.red);
        }
    }

    /// <summary>
    /// 플레이어 부활 시 클라쪽 코드
    /// </summary>
    private void HandleReviveClientside(PlayerAvatar doctor, PlayerAvatar patient)
    {
        // If either avatar is missing, no log line is written.
        if (!doctor || !patient) return;

        Loc.KeywordValue[] keywordValues = new[]
        {
            new Loc.KeywordValue("PLAYER", patient.Name), new Loc.KeywordValue("ANOTHER", doctor.Name)
        };

        // PLAYER is the revived player and ANOTHER is the reviver.
        GameLogWriter.Instance.WriteLog(Loc.Convert(playerReviveString.ToString(), keywordValues), Color.green);
    }

    /// <summary>
    /// 플레이어 부활 시 실행할 서버사이드 코드
    /// </summary>
    private void HandleReviveServerside()
    {
        // Reapplies the crime debuff after a revive, once per "CrimeCount" in the current run, and
        // only while a DungeonManager exists. A CrimeCount of 3 means three ApplyBuff calls with
        // the same debuff.
        if (DungeonManager.Instance)
        {
            int num = SaveManager.CurrentRun.GetInt("CrimeCount", 0);
            for (int i = 0; i < num; i++)
            {
                PlayerAvatar.ApplyBuff<CharacterBuff>(DungeonManager.Instance.crimeDebuff, 1f, null, true);
            }
        }
    }

    #endregion
    

    public void RequestStartingItems(IEnumerable<ItemMetadata> items)
    {
    }

    #region 던전매니저에서 실행하는 던전 포켓 아이템 클라쪽 추가 코드

    /// <summary>
    /// Adds pocket-dimension items on the server within a capacity budget. The budget is the
    /// inventory's dimensionPocket, capped at 10. Ids are processed in order, and ids not found in
    /// ItemDatabase are skipped at no cost.
    /// </summary>
    public void AddDimensionPocketItemsOnServer(int[] items)
    {
        Debug.Log("Add Dimension Pocket Items");

        int capReserved = PlayerAvatar.Inventory.dimensionPocket;
        // The cap keeps a budget above 10 from admitting more items.
        if (capReserved > 10)
            capReserved = 10;

        List<ItemMetadata> list = new List<ItemMetadata>();
        if (items != null)
        {
            foreach (int entityId in items)
            {
                ItemEntity itemEntity = ItemDatabase.FindItemById(entityId);
                if (itemEntity)
                {
                    int num = UI_DimensionPocketPanel.GetCapacity(itemEntity.rarity);
                    // Stops at the first item that does not fit, even if a later, cheaper one
                    // would. With a budget of 10 and items costing 4, 4 and 4, two are accepted, 2
                    // capacity remains, and the third ends the loop.
                    if (capReserved - num < 0)
                    {
                        Debug.Log("Not enough Dimension Pocket capacity");
                        break;
                    }

                    capReserved -= num;

                    // Each accepted item gets a fresh instance id from a new System.Random and a
                    // quantity of 1.
                    ItemMetadata entity = new ItemMetadata(ItemDatabase.GenerateInstanceID(new System.Random()),
                        entityId, 1);
                    list.Add(entity);
                }
            }
        }

        if (list.Count > 0)
        {
            // All accepted items go into the inventory in one AddItems call. Each is then bound to
            // this player's index in DungeonManager and recorded in PocketDimensionItemStorage.
            PlayerAvatar.Inventory.AddItems(list.ToArray());
            
            foreach (ItemMetadata metadata in list)
            {
                DungeonManager.Instance.BoundOnServer(metadata.instanceID, currentPlayerIdx);
                PocketDimensionItemStorage.items.Add(metadata);
            }
        }
    }

    #endregion

    #region 부적/석판 언락 코드
    /// <summary>
    /// Server start for this player object: assigns the player index and builds the default unlock
    /// pool.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        //서버 플레이어가 시작되면... 멀티플레이어 인덱스 부여
        NetworkcurrentPlayerIdx = BratavexNetworkManager.serverPlayerIndex++;
        // The index just assigned comes from a post-increment of the shared counter: with the
        // counter at 0, this spawner gets 0 and the next one gets 1. The save index copies it so
        // save keys follow the same numbering.
        currentPlayerIdxForSave = currentPlayerIdx;

        //서버사이드 데이터 담을 때 리소스에서 데이터들 싹다 가져옴
        foreach (var itemEntity in Resources.LoadAll<ItemEntity>("Item"))
        {
            //아이템 활성 타입이 '일반'이 아니면 건너뜀
            if (itemEntity.activeType != EItemActiveType.Default) continue;
                
            // Resources.LoadAll loads every ItemEntity under a Resources/Item folder. Only Default
            // active-type items reach this point; charms go to unlockedCharms, stone tablets to
            // unlockedStoneTablets, and other types are ignored.
            if (itemEntity.type == EItemType.Charm)
            {
                //charm
                unlockedCharms.Add(itemEntity.id);
            }
            else if (itemEntity.type == EItemType.StoneTablet)
            {
                //stone tablet
                unlockedStoneTablets.Add(itemEntity.id);
            }
        }
    }
    #endregion
    
    #region 명령기관련 코드(?)
    /// <summary>
    /// Runs three independent jobs each frame: a one-time title check after the first teleport, the
    /// ping cooldown, and the hard-mode tutorial check.
    /// </summary>
    private void Update()
    {
        // Needs a client, authorityStartPhase 2 and a loaded save. Only the owned spawner can
        // reach phase 2 through OnStartAuthority.
        if(isClient && authorityStartPhase == 2 && SaveManager.Current != null)
        {
            // The phase is moved to 3 before anything else, so the check never repeats even if a
            // later step throws.
            authorityStartPhase = 3;

            // The title UI sequence runs only when the current run has "FakeTitle" set.
            var isFakeTitle = SaveManager.CurrentRun.GetBool("FakeTitle", false);
            Debug.Log($"FTitle : {isFakeTitle}");

            if (isFakeTitle)
            {
                UIManager.Instance.GetElement<UI_FakeTitleLobby>().Open();
                SoundManager.Instance.StopBGM();
                
                // The early-access screen needs the SteamManager singleton, an initialized
                // Steamworks app whose id equals EarlyAccessAppId, and the "EA_NeverShowAgain"
                // option off.
                if (SingletonObject.Find("SteamManager") && App.Initialized && App.Id == (AppData)EarlyAccessAppId)
                {
                    if (OptionsBinding.Instance.Options.GetBool("EA_NeverShowAgain", false) == false)
                    {
                        var eaScreen = UIManager.Instance.GetElement<UI_EAScreen>();

                        if (eaScreen)
                        {
                            eaScreen.Open();
                        }
                    }
                }

                // The data agreement panel opens until its option is marked initialized. The
                // language panel opens while "GamePlayLanguage" is empty.
                if (OptionsBinding.Instance)
                {
                    if (OptionsBinding.Instance.Options.GetBool("DataCollectionAgreementInitialized", false) == false)
                    {
                        UIManager.Instance.GetElement<UI_DataAgreementPanel>().Open();
                    }

                    if (string.IsNullOrEmpty(OptionsBinding.Instance.Options.GetString("GamePlayLanguage", "")))
                    {
                        UIManager.Instance.GetElement<UI_LanguagePanel>().Open();
                    }
                }
            }
        }
        // Ping cooldown runs only on the owning client, the only place CreateMultiplayPing is
        // gated.
        if (isClient && isOwned && isPingCreated)
        {
            // When the cooldown timer fires, another ping is allowed.
            if (createPingInvervalTimer.Update(Time.deltaTime))
            {
                isPingCreated = false;
            }
        }

        // Checks happen only outside a dungeon (isInDungeon 0 or less) and only until
        // showHardModeTutorialPopup is set.
        if (PlayerAvatar && PlayerAvatar.isInDungeon <= 0 && showHardModeTutorialPopup == false)
        {
            // While the delay flag is false, the switch is read this frame without advancing the
            // timer. Once it is true, the check runs only on frames where the timer's Update
            // returns true.
            if (chapter2CompleteCheckDelay == false || chapter2CompleteCheckDelayTimer.Update(Time.deltaTime))
            {
                // Until Chapter2Complete is on, nothing below runs.
                if (SwitchManager.GetDestinySwitch("Chapter2Complete"))
                {
                    chapter2CompleteCheckDelay = false;
                    // Both values come from the persistent save. The purchase count key is built
                    // from the hard-mode tree shop item's id.
                    var alreadyCheck = SaveManager.Current.GetBool("HardModeUnlockTutorial");
                    var purchasedCount =
                        SaveManager.Current.GetInt($"TreeShopItem_{hardModeTreeshopItem.id}_PurchasedCount");

                    // If the tutorial was already seen, or the hard-mode item is bought up to its
                    // maxQuantity, no popup is needed. Buying it out also marks the tutorial seen
                    // and saves.
                    if (alreadyCheck || purchasedCount >= hardModeTreeshopItem.maxQuantity)
                    {
                        if (purchasedCount >= hardModeTreeshopItem.maxQuantity)
                        {
                            SaveManager.Current.SetBool("HardModeUnlockTutorial", true);
                            SaveManager.Save(true, false);
                        }

                        showHardModeTutorialPopup = true;
                        return;
                    }

                    // The popup waits for its own delay timer after the switch is found on.
                    if (hardModeTutorialPopupDelayTimer.Update(Time.deltaTime))
                    {
                        // If any control stack is open, or the main quest clear or new chapter
                        // notice is showing, this frame gives up and later frames try again.
                        if (UIManager.Instance.CurrentControlStack != null ||
                            UIManager.Instance.GetElement<UI_MainQuestClearNoti>().IsOpened ||
                            UIManager.Instance.GetElement<UI_NewChapterNoti>().IsOpened)
                        {
                            return;
                        }

                        // The "HardModeUnlockTutorial" flag is saved only when the player confirms
                        // through the callback. showHardModeTutorialPopup still stops re-opening
                        // for the rest of this object's life.
                        UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(
                            hardModeTutorialTitle.ToString(), hardModeTutorialImagePrefab, hardModeTutorialTextPrefab,
                            () =>
                            {
                                SaveManager.Current.SetBool("HardModeUnlockTutorial", true);
                                SaveManager.Save(true, false);
                            });

                        showHardModeTutorialPopup = true;
                        return;
                    }
                }
                else
                {
                    // The switch is off, so later checks wait for chapter2CompleteCheckDelayTimer
                    // instead of running every frame.
                    chapter2CompleteCheckDelay = true;
                }
            }
        }
    }

    /// <summary>
    /// Runs after Update, so the label follows the spawner's position for this frame.
    /// </summary>
    private void LateUpdate()
    {
        //유저닉네임을 위로 띄움
        if (WorldUserName)
        {
            WorldUserName.transform.position = transform.position + new Vector3(0, 1f);
        }
    }
    #endregion
    
    #region 화면 페이드아웃 연결하는 코드
    /// <summary>
    /// Called on every spawner by the shared ScreenFader, but only the owned spawner reports. The
    /// host writes the SyncVar directly; a remote owner asks the server through a command.
    /// </summary>
    void OnChangeFadeState(bool value)
    {
        if (isOwned)
        {
            if (isServer)
            {
                isActionFadeScreen = value;
            }
            else
            {
                CmdOnChangeFadeState(value);
            }
        }
    }

    /// <summary>
    /// Runs on the server for the owning client, which sets the SyncVar for everyone.
    /// </summary>
    [Command]
    public void CmdOnChangeFadeState(bool value)
    {
        isActionFadeScreen = value;
    }
    
    #endregion

    #region  플레이어 스폰 코드


    //이게 서버에서 실행해야 하는 명령어인지 알려주는 부분 (서버에서만 실행)
    [Server]
    
    /// <summary>
    /// 게임 시작 시 플레이어 스폰하는 기본 코드
    /// </summary>
    /// <param name="weaponId">로컬 저장 무기</param>
    /// <param name="costumeName">코스튬 정보</param>
    /// <param name="skinID">스킨 정보</param>
    /// <param name="loadingScreen">로딩 스크린 정보</param>
    /// <returns>(서버측) 초기화 하는 함수. 실패/성공여부 타입으로 반환</returns>
    bool Initialize(int weaponId, string costumeName, string skinID, int loadingScreen)
    {
        // Server-side rebuild of the avatar from the current run's save, in a fixed order:
        // statistics, damage totals, floor history, random id, revive, start floor, race, money,
        // level, miracles, costume, weapon, statuses, inventory, engravings, dice, sapphires,
        // HP/MP, crime debuff, fruit skewer bonus and sapphire categories. The result is false
        // only when no start floor is found or MoveFloor throws; every later step runs either way.
        bool result = true;
        // For SaveVersion 0, keys carry no player prefix. Otherwise they read
        // "Player{currentPlayerIdxForSave}...", for example "Player1Money" for index 1.
        Debug.Log("Reset For New Game");

        // SaveManager 에 있는 CurrentRun(SaveData) 에서 "SaveVersion" 이 0이면(저장된 게 없으면) 지금 들어온 애는 0일 것
        int currentSaveVersion = SaveManager.CurrentRun.GetInt("SaveVersion", 0);
        
        // Both statistics dictionaries are cleared first, so a restart replaces the previous
        // values rather than adding to them.
        PlayerAvatar.dealsStatistics.Clear();
        PlayerAvatar.dealsStatistics_LastLocation.Clear();
        
        int dealsStatisticsCount2 = 0;
        int lastLocationCount = 0;
        // Version 0 saves have no last-location statistics, so lastLocationCount stays 0 and that
        // loop is skipped.
        if (currentSaveVersion == 0)
        {
            dealsStatisticsCount2 = SaveManager.CurrentRun.GetInt("DealStatisticsCount", 0);
        }
        else
        {
            dealsStatisticsCount2 = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}DealStatisticsCount", 0);
            lastLocationCount = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}DealStatisticsCount_LastLocation", 0); 
        }
        
        // Each entry is read inside its own try, so a key that fails to deserialize drops only
        // that entry and the loop goes on.
        for (int i = 0; i < dealsStatisticsCount2; i++)
        {
            try
            {
                // With version above 0, index 1 and i 0, the keys are "Player1DealStatistics0_Key"
                // and "Player1DealStatistics0_Value".
                var keyString = currentSaveVersion == 0 ? $"DealStatistics{i}_Key" : $"Player{currentPlayerIdxForSave}DealStatistics{i}_Key";
                var valueString = currentSaveVersion == 0 ? $"DealStatistics{i}_Value" : $"Player{currentPlayerIdxForSave}DealStatistics{i}_Value";
                var key = DamageKey.Deserialize(SaveManager.CurrentRun.GetString(keyString, ""));

                // Indexer assignment means a duplicate key simply overwrites the earlier value.
                PlayerAvatar.dealsStatistics[key] = SaveManager.CurrentRun.GetFloat(valueString);
            }
            catch
            {
            }
        }

        // 현재 저장 버전이 0이면 LastLocation 값이 0일 것 => for문 실행 안될 것
        for (int i = 0; i < lastLocationCount; i++)
        {
            try
            {
                var keyString = currentSaveVersion == 0
                    ? $"DealStatistics_LastLocation{i}_Key"
                    : $"Player{currentPlayerIdxForSave}DealStatistics_LastLocation{i}_Key";
                var valueString = currentSaveVersion == 0
                    ? $"DealStatistics_LastLocation{i}_Value"
                    : $"Player{currentPlayerIdxForSave}DealStatistics_LastLocation{i}_Value";
                var key = DamageKey.Deserialize(SaveManager.CurrentRun.GetString(keyString, ""));

                PlayerAvatar.dealsStatistics_LastLocation[key] = SaveManager.CurrentRun.GetFloat(valueString);
            }
            catch
            {
            }
        }

        // Received-damage totals default to 0 when absent.
        string receivedDamageString = currentSaveVersion == 0
            ? "PlayerReceivedDamage"
            : $"Player{currentPlayerIdxForSave}ReceivedDamage";
        string receivedDamageShieldString = currentSaveVersion == 0? "PlayerReceivedShieldDamage" : $"Player{currentPlayerIdxForSave}ReceivedShieldDamage";
        PlayerAvatar.receivedDamage = SaveManager.CurrentRun.GetFloat(receivedDamageString, 0);
        PlayerAvatar.receivedShieldDamage = SaveManager.CurrentRun.GetFloat(receivedDamageShieldString, 0);
        
        // 현재 저장 버전이 0이 아니면 LastLocation 값 저장
        if (currentSaveVersion != 0)
        {
            // The last-location damage totals exist only in versioned saves. For version 0 they
            // keep whatever the avatar already holds.
            var receivedDamageString_LastLocation = $"Player{currentPlayerIdxForSave}ReceivedDamage_LastLocation";
            var receivedDamageShieldString_LastLocation = $"Player{currentPlayerIdxForSave}ReceivedShieldDamage_LastLocation";
            PlayerAvatar.receivedDamage_LastLocation = SaveManager.CurrentRun.GetFloat(receivedDamageString_LastLocation, 0);
            PlayerAvatar.receivedShieldDamage_LastLocation = SaveManager.CurrentRun.GetFloat(receivedDamageShieldString_LastLocation, 0);
        }
        var floorTravelHistoryCountString = currentSaveVersion == 0? "FloorTravelHistoryCount" : $"Player{currentPlayerIdxForSave}FloorTravelHistoryCount";

        // Floor history is cleared and refilled in saved order. A missing entry becomes an empty
        // string.
        PlayerAvatar.floorTravelHistory.Clear();
        int floorTravelHistoryCount = SaveManager.CurrentRun.GetInt(floorTravelHistoryCountString, 0);
        for (int i = 0; i < floorTravelHistoryCount; i++)
        {
            var floorTravelHistoryString = currentSaveVersion == 0? $"FloorTravelHistory{i}" : $"Player{currentPlayerIdxForSave}FloorTravelHistory{i}";
            //floor travel 히스토리 담음
            PlayerAvatar.floorTravelHistory.Add(SaveManager.CurrentRun.GetString(floorTravelHistoryString, ""));
        }

        // The random id comes from the dungeon's player seed generator. It is later the seed for
        // choosing sapphire bonus categories.
        int id = DungeonManager.Instance.playerSeedRand.Next();
        PlayerAvatar.SetRandomID(id);
        
        Debug.Log($"{PlayerAvatar}'s Random ID : {id}");

        // A dead avatar is revived at MaxHp so the run starts alive; HP is overwritten from the
        // save near the end.
        if (PlayerAvatar.IsDead)
        {
            PlayerAvatar.Revive(PlayerAvatar.MaxHp);
        }
        
        // The race id falls back to 6 when the run has no "CurrentGame" key.
        int raceId = SaveManager.CurrentRun.GetInt("CurrentGame", 6);
        
        var raceEntity = RaceDatabase.FindById(raceId);

        /** 맵 스폰 정보 관련 변수 **/
        FloorData destinationFloor = null;  //새 층
        // These three values feed MoveFloor. The route id keeps "FLOORSTARTING" only in the
        // dungeon branch; both town branches replace it.
        var useRespawnPos = false;          //리스폰 위치는 끄고
        string destinationRouteID = "FLOORSTARTING";    //시작 장소
        // Read from the dungeon environment, not from the save.
        int isInDungeon = DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault("IsInDungeon", 0); //게임내 Integer값 "IsInDungeon"을 찾아서 int로 저장 (못찾을시 기본값		0)
        // Copied to the avatar's synced field before the floor is chosen.
        PlayerAvatar.NetworkisInDungeon = isInDungeon;
        
        // Resuming inside a dungeon: "LastFloorGuid" must name an already generated floor. An
        // empty key or an unknown guid leaves destinationFloor null, which is logged as an error
        // and makes the result false.
        if (isInDungeon != 0)
        {
            string lastFinalGuid = SaveManager.CurrentRun.GetString("LastFloorGuid", "");

            if (!string.IsNullOrEmpty(lastFinalGuid))
            {
                if (DungeonManager.Instance.generatedFloors.TryGetValue(lastFinalGuid, out var value))
                {
                    destinationFloor = value;
                }
            }
        }
        else
        {
            // A start counts as multiplayer when more than one spawner exists, except for race 12,
            // which always takes the solo path.
            bool isMultiPlay = MultiplayerList.Count > 1;
            if (raceId == 12)
            {
                isMultiPlay = false;
            }
            
            // A spawner the server does not own, or any multiplayer start, goes to the "MultiZone"
            // floor at the race's starting spawn point, with the respawn position used.
            if (!isOwned || isMultiPlay)
            {
                //멀티존에서 시작
                destinationFloor = DungeonManager.Instance.FindFloorByName("MultiZone");
                destinationRouteID = raceEntity.startingSpawnPoint;
                useRespawnPos = true;
            }
            else
            {
                string raceStartSpawnPoint = raceEntity.startingSpawnPoint;
                // Race 6 starts at "FLOORSTARTING2" until the "MainDungeonPortal" destiny switch
                // is on.
                if (raceEntity.id == 6 && !SwitchManager.GetDestinySwitch("MainDungeonPortal"))
                {
                    raceStartSpawnPoint = "FLOORSTARTING2";
                }
                
                // RaceEntity : A category for data that describes a race
                destinationFloor = DungeonManager.Instance.FindFloorByName(raceEntity.startingFloorName);
                destinationRouteID = raceStartSpawnPoint;
                useRespawnPos = true;
            }
        }


        #region 게임 스폰 정보 (DungeonManager.Instance.MoveFloor())
        try
        {
            // A null floor or an exception from MoveFloor only sets result to false; the rest of
            // Initialize still runs.
            if (destinationFloor != null)
            {
                DungeonManager.Instance.MoveFloor(PlayerAvatar, destinationFloor.guid, destinationRouteID, loadingScreen, useRespawnPos);
            }
            else
            {
                //destinationFloor 을 잘못 잡음
                Debug.LogError("게임 시작 오류 발생. 시작 층을 찾을 수 없음");
                result = false;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            result = false;
        }
        #endregion

        // The race is set after the move, and HP bars on damage are turned off for the player.
        PlayerAvatar.SetRace(raceEntity);
        PlayerAvatar.showHPBarWhenDamaged = false;

        //돈관련
        string playerMoney = currentSaveVersion == 0? "PlayerMoney" : $"Player{currentPlayerIdxForSave}Money";    //돈이름
        // Starting money from the tree shop is used only when the save has no money key. AddMoney
        // adds to the current amount.
        int money = SaveManager.CurrentRun.GetInt(playerMoney, treeShopItemStorage.GettStartingMoney());     //시작돈 찾기
        PlayerAvatar.AddMoney(money);   //돈주기

        //0일 때 PermanentStatus(영구스텟?) 추가
        if (currentSaveVersion == 0)
        {
            // Version 0 only: comma-separated statuses from the persistent save
            // (SaveManager.Current, not the run) are created and applied to the avatar. For
            // "A,,B", A and B are applied and the empty piece is skipped.
            foreach (var permanentStatusString in SaveManager.Current.GetString("PermanentStatus", "").Split(','))
            {
                if(string.IsNullOrEmpty(permanentStatusString)) continue;

                var instance = StatusDatabase.CreateStatusEntity(permanentStatusString);
                instance.SetTarget(PlayerAvatar);
                instance.ApplyStatus(true);
            }
        }

        //레벨 관련
        string playerLevel = currentSaveVersion == 0? "PlayerLevel" : $"Player{currentPlayerIdxForSave}Level";
        string playerExp = currentSaveVersion == 0? "PlayerEXP" : $"Player{currentPlayerIdxForSave}EXP";

        // Level defaults to 1 and experience to 0 when absent.
        int level = SaveManager.CurrentRun.GetInt(playerLevel, 1);
        int exp = SaveManager.CurrentRun.GetInt(playerExp, 0);
        levelController.Initialize(level, exp);
        
        //레벨 체크
        string remainingLevelUpRewardCountString = currentSaveVersion == 0? "RemainingLevelUpRewardCount" : $"Player{currentPlayerIdxForSave}RemainingLevelUpRewardCount";
        int remainingLevelUpRewardCount = SaveManager.CurrentRun.GetInt(remainingLevelUpRewardCountString, 0);
        
        // Pending level-up rewards are regenerated from their saved seeds, in saved order. A
        // missing seed key passes -1.
        for (int i = 0; i < remainingLevelUpRewardCount; i++)
        {
            var remainingLevelUpRewardCountString2 = currentSaveVersion == 0? $"RemainingLevelUpReward{i}_Seed" : $"Player{currentPlayerIdxForSave}RemainingLevelUpReward{i}_Seed";
            int remainingLevelUpRewardCountValue = SaveManager.CurrentRun.GetInt(remainingLevelUpRewardCountString2, -1);
            levelController.GenerateItem(remainingLevelUpRewardCountValue);
        }

        //미라클 체크
        miracleController.ClearMiracle();
        // Miracles were just cleared; saved ids are re-added in order and empty strings skipped.
        string playerMiracleCountString = currentSaveVersion == 0? "PlayerMiracleCount" : $"Player{currentPlayerIdxForSave}MiracleCount";
        int playerMiracleCount = SaveManager.CurrentRun.GetInt(playerMiracleCountString, 0);
        for (int i = 0; i < playerMiracleCount; i++)
        {
            string playerMiracleString = currentSaveVersion == 0? $"PlayerMiracle{i}" : $"Player{currentPlayerIdxForSave}Miracle{i}";
            string playerMiracleValue = SaveManager.CurrentRun.GetString(playerMiracleString, "");
            if (!string.IsNullOrEmpty(playerMiracleValue))
            {
                miracleController.AddMiracle(playerMiracleValue);
            }
        }
        
        //코스튬 관련
        if (raceId == 0)
        {
            // Race 0 forces the PinkRabbit costume and its default skin. The saved costume and
            // skin checked below can still override them.
            costumeName = "PinkRabbit";
            skinID = CostumeDatabase.FindDefaultCostumeSkin(costumeName).skinID;
        }

        // Only the prefixed keys are checked, whatever the save version; SaveCurrentSessionData
        // writes costume and skin only in versioned saves.
        if (SaveManager.CurrentRun.HasKey($"Player{currentPlayerIdxForSave}Costume"))
        {
            // 저장된 코스팅 정보가 있으니까 save를 갖고 오는 듯
            costumeName = SaveManager.CurrentRun.GetString($"Player{currentPlayerIdxForSave}Costume", costumeName);
        }
        
        if (SaveManager.CurrentRun.HasKey($"Player{currentPlayerIdxForSave}Skin"))
        {
            // 저장된 스킨 정보가 있으니까 save를 갖고 오는 듯
            skinID = SaveManager.CurrentRun.GetString($"Player{currentPlayerIdxForSave}Skin", skinID);
        }
        
        // 전달받은 코스튬 정보로 엔터티 저장
        var costumeEntity = CostumeDatabase.FindCostumeByID(costumeName);       //코스튬엔터티 서버가 찾음
        
        // An unknown costume falls back to PinkRabbit.
        if (!costumeEntity)
        {
            Debug.LogError($"코스튬 엔티티를 찾을 수 없음: {costumeName}");
            costumeName = "PinkRabbit";
            costumeEntity = CostumeDatabase.FindCostumeByID(costumeName);
        }

        // If the skin id is unknown, the costume's default skin is used when one exists; otherwise
        // the unknown id is kept.
        if (costumeEntity && !CostumeDatabase.GetCostumeSkinByID(skinID))
        {
            var skinEntityDefault = CostumeDatabase.FindDefaultCostumeSkin(costumeEntity.id);
            if (skinEntityDefault)
            {
                skinID = skinEntityDefault.skinID;
            }
        }
        
        PlayerAvatar.EquipCostume(costumeName, skinID);
        
        // 코스튬으로 무기 결정
        int entityId = weaponId; //무기 ID
        // A costume's default weapon, when set, replaces the requested weaponId.
        if (costumeEntity)
        {
            if (costumeEntity.defaultWeapon)
            {
                entityId = costumeEntity.defaultWeapon.id;
            }
        }

        //무기 결정
        int currentWeaponId;
        // Inside a dungeon the saved weapon wins, with the costume or requested id as its default.
        // Outside a dungeon the saved weapon is ignored.
        if (isInDungeon != 0)
        {
            var currentWeaponString = currentSaveVersion == 0? "PlayerWeapon" : $"Player{currentPlayerIdxForSave}Weapon";
            currentWeaponId = SaveManager.CurrentRun.GetInt(currentWeaponString, entityId);   //저장된 무기 정보가 없으면 기본 무기 ID
        }
        else
        {
            currentWeaponId = entityId;
        }
        
        if (raceId == 0)
        {
            // Race 0 uses id -1, so the equip step below runs only if WeaponDatabase finds that
            // id.
            currentWeaponId = -1;
        }
        
        //총무기(현재 무기) 정보가 있으면
        if(WeaponDatabase.FindWeaponById(currentWeaponId)) 
        {
            //무기 장착
            weaponController.EquipWeapon(false, currentWeaponId);
        }
        
        // AddedStatsInSessionCount : 세션에 추가된 스탯
        string addedStatsInSessionCountString = currentSaveVersion == 0? "AddedStatsInSessionCount" : $"Player{currentPlayerIdxForSave}AddedStatsInSessionCount";
        // Saved status metadata is turned back into status instances attached to the avatar. Empty
        // strings are skipped.
        int addedStatsInSessionCount = SaveManager.CurrentRun.GetInt(addedStatsInSessionCountString, 0);
        for (int i = 0; i < addedStatsInSessionCount; i++)
        {
            var str = currentSaveVersion == 0? $"AddedStatsInSession{i}" : $"Player{currentPlayerIdxForSave}AddedStatsInSession{i}";
            var str2 = SaveManager.CurrentRun.GetString(str, "");
            if (!string.IsNullOrEmpty(str2))
            {
                var instance = StatusDatabase.CreateStatusEntity(str2);
                PlayerAvatar.AddOrphanedStatusInstance(instance);
            }
        }
        
        //----- 인벤토리 관련 -----
        //미스틱인벤토리 정보 갖고오기
        if(currentSaveVersion != 0)
        {
        // Mystic positions exist only in versioned saves. For version 0 the list is neither
        // cleared nor refilled.
        PlayerAvatar.Inventory.mysticPositions.Clear();
        var playerMysticPositionCountString = $"Player{currentPlayerIdxForSave}MysticPositionCount";
        var playerMysticPositionCount = SaveManager.CurrentRun.GetInt(playerMysticPositionCountString, 0);
        for (int i = 0; i < playerMysticPositionCount; i++)
        {
            var playerMysticPositionStringX = $"Player{currentPlayerIdxForSave}MysticPosition{i}_X";
            var playerMysticPositionStringY = $"Player{currentPlayerIdxForSave}MysticPosition{i}_Y";
            int idx = SaveManager.CurrentRun.GetInt(playerMysticPositionStringX, 0);
            int idx2 = SaveManager.CurrentRun.GetInt(playerMysticPositionStringY, 0);
            PlayerAvatar.Inventory.mysticPositions.Add(new ItemPosition(idx, idx2));
        }
        }
        
        //----- 아이템/석판 변경 불가 걸어서 다르게 저장 후 변경 못하게 막고, 다시 바뀔 수 있게 원위치 시킴 -----
        PlayerAvatar.Inventory.canBroadcast--;
        
        //임시 레벨들 정보 갖고오기
        string dungeonTempLevelsValue = currentSaveVersion == 0? "PlayerTempLevelInInventoryCount" : $"Player{currentPlayerIdxForSave}TempLevelInInventoryCount";
        // The inventory's canBroadcast was lowered just above and is raised again just before
        // return. Temp levels, items, engravings, rotations and bonuses are all restored while it
        // is lowered.
        int dungeonTempLevelsValue2 = SaveManager.CurrentRun.GetInt(dungeonTempLevelsValue, 0);
        for (int i = 0; i < dungeonTempLevelsValue2; i++)
        {
            var dungeonTempLevelString_X = currentSaveVersion == 0? $"PlayerTempLevelInInventory{i}_X" : $"Player{currentPlayerIdxForSave}TempLevelInInventory{i}_X";
            var dungeonTempLevelString_Y = currentSaveVersion == 0? $"PlayerTempLevelInInventory{i}_y" : $"Player{currentPlayerIdxForSave}TempLevelInInventory{i}_y";
            var dungeonTempLevelString_Level = currentSaveVersion == 0? $"PlayerTempLevelInInventory{i}_Level" : $"Player{currentPlayerIdxForSave}TempLevelInInventory{i}_Level";
            // Coordinates are cast to sbyte, so stored values outside -128 to 127 wrap around. The
            // Y key ends in lowercase "_y", exactly as SaveCurrentSessionData writes it.
            sbyte x = (sbyte)SaveManager.CurrentRun.GetInt(dungeonTempLevelString_X, 0);
            sbyte y = (sbyte)SaveManager.CurrentRun.GetInt(dungeonTempLevelString_Y, 0);
            int dungeonTempLevelValue3 = SaveManager.CurrentRun.GetInt(dungeonTempLevelString_Level, 0);
            PlayerAvatar.Inventory.AddDungeonTempLevel(new ItemPosition(x, y), dungeonTempLevelValue3);
        }
        
        //아이템 정보 갖고오기
        List<ItemMetadataWithPosition> list = new List<ItemMetadataWithPosition>();
        // Every slot index is mapped to a grid position, and the position forms the key. If index
        // 0 maps to (2,1) in a version 1 save with player index 0, the key is
        // "Player0Inventory2,1_Entity". An entity of -1, or a missing key, means the slot is
        // empty.
        for (int i = 0; i < PlayerAvatar.Inventory.CurrentInventoryStorage; i++)
        {
            var itemPosition = PlayerAvatar.Inventory.IdxToPos(i);  //원래 있던 위치에서 받아옴
            
            //인벤토리 정보
            var inventoryEntityString = currentSaveVersion == 0? $"PlayerInventory{itemPosition.x},{itemPosition.y}_Entity" : $"Player{currentPlayerIdxForSave}Inventory{itemPosition.x},{itemPosition.y}_Entity";
            int inventoryEntityValue = SaveManager.CurrentRun.GetInt(inventoryEntityString, -1);
            
            if (inventoryEntityValue != -1)
            {
                //인스턴스 ID
                var inventoryInstanceString = currentSaveVersion == 0? $"PlayerInventory{itemPosition.x},{itemPosition.y}_InstanceID" : $"Player{currentPlayerIdxForSave}Inventory{itemPosition.x},{itemPosition.y}_InstanceID";
                var inventoryQuantityString = currentSaveVersion == 0? $"PlayerInventory{itemPosition.x},{itemPosition.y}_Quantity" : $"Player{currentPlayerIdxForSave}Inventory{itemPosition.x},{itemPosition.y}_Quantity";

                int inventoryInstance = SaveManager.CurrentRun.GetInt(inventoryInstanceString, -1);
                // Quantity defaults to 1 and is cast to sbyte.
                sbyte inventoryQuantity = (sbyte)SaveManager.CurrentRun.GetInt(inventoryQuantityString, 1);

                //추가시키기
                list.Add(new ItemMetadataWithPosition(
                    inventoryInstance, inventoryEntityValue, inventoryQuantity, itemPosition.x, itemPosition.y));
            }
        }
        
        //포션 관리
        for (int i = 0; i < PlayerAvatar.Inventory.numberOfPotionStorage; i++)
        {
            // Potion slots are addressed with y fixed at 100, the same positions
            // SaveCurrentSessionData uses.
            ItemPosition itemPosition = new ItemPosition(i, 100);

            var dungeonInstanceString = currentSaveVersion == 0? $"PlayerPotion{itemPosition.x}_Entity" : $"Player{currentPlayerIdxForSave}Potion{itemPosition.x}_Entity";
            int dungeonInstanceValue = SaveManager.CurrentRun.GetInt(dungeonInstanceString, -1);
            if (dungeonInstanceValue != -1)
            {
                var instanceID = currentSaveVersion == 0? $"PlayerPotion{itemPosition.x}_InstanceID" : $"Player{currentPlayerIdxForSave}Potion{itemPosition.x}_InstanceID";
                var instanceQuantity = currentSaveVersion == 0? $"PlayerPotion{itemPosition.x}_Quantity" : $"Player{currentPlayerIdxForSave}Potion{itemPosition.x}_Quantity";
                
                var instance = SaveManager.CurrentRun.GetInt(instanceID, -1);
                var quantity = (sbyte)SaveManager.CurrentRun.GetInt(instanceQuantity, 1);
                list.Add(new ItemMetadataWithPosition(instance, dungeonInstanceValue, quantity, itemPosition.x, itemPosition.y));
            }
            
        }

        //아이템 추가해주기
        PlayerAvatar.Inventory.AddItems(list.ToArray(), false);
        
        //Hack : upgrade not working right away when save was loaded
        
        var permission = new GridInventory.Permission(PlayerAvatar.Inventory);
        
        
        //석판 관련 정보 갖고오기
        try
        {
            // All items were just added in one batch. The Permission created above is disposed in
            // finally once engravings and rotations are restored, even if they throw.
            string inventoryEngravingCount = currentSaveVersion == 0? "PlayerInventory_Engraving_Count" : $"Player{currentPlayerIdxForSave}Inventory_Engraving_Count";
            int inventoryEngravingCountValue = SaveManager.CurrentRun.GetInt(inventoryEngravingCount, 0);
            for (int i = 0; i < inventoryEngravingCountValue; i++)
            {
                var inventoryEngravingInstance = currentSaveVersion == 0? $"PlayerInventory_Engraving{i}_Instance" : $"Player{currentPlayerIdxForSave}Inventory_Engraving{i}_Instance";
                var inventoryEngravingEntity = currentSaveVersion == 0? $"PlayerInventory_Engraving{i}_Entity" : $"Player{currentPlayerIdxForSave}Inventory_Engraving{i}_Entity";
                var inventoryEngravingX = currentSaveVersion == 0? $"PlayerInventory_Engraving{i}_X" : $"Player{currentPlayerIdxForSave}Inventory_Engraving{i}_X";
                var inventoryEngravingY = currentSaveVersion == 0? $"PlayerInventory_Engraving{i}_Y" : $"Player{currentPlayerIdxForSave}Inventory_Engraving{i}_Y";
                var inventoryEngravingR = currentSaveVersion == 0? $"PlayerInventory_Engraving{i}_R" : $"Player{currentPlayerIdxForSave}Inventory_Engraving{i}_R";
                
                int instance = SaveManager.CurrentRun.GetInt(inventoryEngravingInstance, -1);
                int entity = SaveManager.CurrentRun.GetInt(inventoryEngravingEntity, -1);
                sbyte xIdx = (sbyte)SaveManager.CurrentRun.GetInt(inventoryEngravingX, 0);
                sbyte yIdx = (sbyte)SaveManager.CurrentRun.GetInt(inventoryEngravingY, 0);
                int rot = SaveManager.CurrentRun.GetInt(inventoryEngravingR, 0);
                
                // Engravings whose entity key is missing (-1) are skipped.
                if (entity != -1)
                {
                    PlayerAvatar.Inventory.AddEngravingOnServer(entity, instance, rot, xIdx, yIdx);
                }
            }
            
            //고정저인 인첸트
            if (currentSaveVersion != 0)
            {
                // Fixed engravings exist only in versioned saves. Each one carries a list of
                // effects with type, level parameter and position.
                int fixedEngravingCount =
                    SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving_Count", 0);
                for (int j = 0; j < fixedEngravingCount; j++)
                {
                    int instance = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{j}_Instance", -1);
                    int entity = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{j}_Entity", -1);
                    int effectCount = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{j}_EffectCount", 0);
                    
                    List<StoneTablet.AdditionEffectData> addEffects = new List<StoneTablet.AdditionEffectData>();
                    for (int k = 0; k < effectCount; k++)
                    {
                        int type = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{j}_Effect{k}_Type", -1);
                        int param = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{j}_Effect{k}_Param", 0);
                        int x = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{j}_Effect{k}_X", 0);
                        int y = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{j}_Effect{k}_Y", 0);

                        addEffects.Add(new StoneTablet.AdditionEffectData()
                        {
                            effectType = (StoneTablet.EffectType)type,
                            levelParam = param,
                            position = new ItemPosition(x, y)
                        });
                    }

                    // The effect type is cast straight from the stored int into
                    // StoneTablet.EffectType.
                    PlayerAvatar.Inventory.LoadFixedEngravingOnServer(entity, instance, addEffects);
                }
            }
            
            //석판 회전 관련
            foreach (var stoneTablet in PlayerAvatar.Inventory.stoneTablets.Values)
            {
                // Rotations are keyed by each tablet's instance id and default to 0. This covers
                // tablets already in stoneTablets after the items and engravings above were added.
                if (stoneTablet)
                {
                    var stoneTabletRotationString = currentSaveVersion == 0? $"PlayerInventory_StoneTabletRotation_{stoneTablet.instanceID}" : $"Player{currentPlayerIdxForSave}Inventory_StoneTabletRotation_{stoneTablet.instanceID}";
                    stoneTablet.Networkrotation = SaveManager.CurrentRun.GetInt(stoneTabletRotationString, 0);
                }
            }
        }
        finally
        {
            permission?.Dispose();
        }
        
        //리롤
        var rerollCountString = currentSaveVersion == 0? "PlayerRerollDice" : $"Player{currentPlayerIdxForSave}RerollDice";
        // Dice default to maxRerollDice when absent.
        PlayerAvatar.NetworkrerollDice = SaveManager.CurrentRun.GetInt(rerollCountString, PlayerAvatar.maxRerollDice);
        
        var lifeUntilString = currentSaveVersion == 0? "PlayerAdditionalLifeUsed" : $"Player{currentPlayerIdxForSave}AdditionalLifeUsed";
        // Extra lives used default to 0 and are cast to sbyte.
        PlayerAvatar.NetworkadditionalLifeUsed = (sbyte)SaveManager.CurrentRun.GetInt(lifeUntilString, 0);
        PocketDimensionItemStorage.ClearAllPlayer();
        
        //사파이어 관련 : 갱신
        var sapphireInRunString = currentSaveVersion == 0? $"SapphireInRun" : $"Player{currentPlayerIdxForSave}SapphireInRun";
        // A negative saved sapphire count is clamped to 0.
        NetworksapphireInRun = SaveManager.CurrentRun.GetInt(sapphireInRunString, 0);
        if (sapphireInRun < 0)
        {
            NetworksapphireInRun = 0;
        }

        // Sapphire spending and the purchased pocket-dimension history exist only in versioned
        // saves. The history is cleared, then refilled, and id 0 is skipped.
        if (currentSaveVersion > 0)
        {
            LocalDataStorage.sapphireUseInRun = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}SapphireUseInRun", 0);
            LocalDataStorage.purchasedPocketDimensionItem.Clear();
            
            int pocketHistoryCount = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}PocketDimensionItemCount", 0);
            for (int i = 0; i < pocketHistoryCount; i++)
            {
                var itemID = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}PocketDimensionItem{i}", 0);

                if (itemID != 0)
                {
                    LocalDataStorage.PurchasePocketDimensionItem(itemID, false);
                }
            }
        }
        
        // The dark cloud value is only stored on the avatar here.
        int darkCloud = SaveManager.CurrentRun.GetInt(currentSaveVersion == 0? "PlayerDarkCloud" : $"Player{currentPlayerIdxForSave}DarkCloud", 0);
        PlayerAvatar.savedDarkCloudServerside = darkCloud;
        
        //체력,엠피,리저브???
        var playerHpData = currentSaveVersion == 0? "PlayerHP" : $"Player{currentPlayerIdxForSave}HP";
        var playerMpData = currentSaveVersion == 0? "PlayerMP" : $"Player{currentPlayerIdxForSave}MP";
        var playerRMpData = currentSaveVersion == 0? "PlayerMP_Reserved" : $"Player{currentPlayerIdxForSave}MP_Reserved";
        
        //체력,엠피,리저브 적용
        float HP = SaveManager.CurrentRun.GetFloat(playerHpData, PlayerAvatar.MaxHp);
        int MP = SaveManager.CurrentRun.GetInt(playerMpData, PlayerAvatar.MaxMp);
        int RMP = SaveManager.CurrentRun.GetInt(playerRMpData, 0);
        PlayerAvatar.SetHp(HP);
        PlayerAvatar.Networkmp = MP;
        PlayerAvatar.NetworkreservedMp = RMP;
        

        //범죄중인지 확인하는 거 같음
        #region AddCrimeDebuff
        string crimeString = "CrimeCount"; // 세이브 이름
        
        // The same per-crime debuff loop as HandleReviveServerside. "CrimeCount" has no player
        // prefix, so every player gets the same count.
        if(DungeonManager.Instance) //던전매니저가 있으면... (= 던전에 가서 던전매니저 코드 실행했으면...)
        {
            int num = SaveManager.CurrentRun.GetInt($"{crimeString}", 0);
            
            for (int i = 0; i < num; i++)
            {
                PlayerAvatar.ApplyBuff<CharacterBuff>(DungeonManager.Instance.crimeDebuff, 1f, null, true);
            }
        }
        #endregion
        
        #region Fruit Skewer Bonus
        // Fruit skewer bonuses exist only in versioned saves. Categories that ItemDatabase no
        // longer knows are dropped before any bonus is applied.
        if (currentSaveVersion > 0)
        {
            int fruitSkewerCount = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}FruitSkewer_FruitCount", 0);
            if (fruitSkewerCount > 0)
            {
                List<GridInventory.ItemDropBonusData> fruitSkewerBonusList = new List<GridInventory.ItemDropBonusData>();
                for (int i = 0; i < fruitSkewerCount; i++)
                {
                    var categoryName = SaveManager.CurrentRun.GetString($"Player{currentPlayerIdxForSave}FruitSkewer_Fruit{i}_Category", "");
                    var weight = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}FruitSkewer_Fruit{i}_Value", 0);

                    if (ItemDatabase.FindItemCategory(categoryName) != null)
                    {
                        fruitSkewerBonusList.Add(new GridInventory.ItemDropBonusData()
                        {
                            categoryName = categoryName,
                            weight = weight
                        });
                    }
                }

                // Each bonus is recorded in the synced list and added to the inventory's drop
                // weights.
                foreach (var bonus in fruitSkewerBonusList)
                {
                    consumeFruitSkewerBonus.Add(bonus);
                    PlayerAvatar.Inventory.AddItemDropWeight(bonus);
                }
            }

            int adaptiveItemDropBonus = SaveManager.CurrentRun.GetInt($"Player{currentPlayerIdxForSave}FruitSkewer_AdaptiveItemDropBonus", 0);
            if (adaptiveItemDropBonus != 0)
            {
                // Both the spawner's running total and the inventory's synced bonus grow by the
                // saved amount.
                additionalAdaptiveItemDropBonus += adaptiveItemDropBonus;
                PlayerAvatar.Inventory.NetworkadaptiveItemDropBonus = PlayerAvatar.Inventory.adaptiveItemDropBonus + adaptiveItemDropBonus;
            }
        }
        #endregion

        //사파이어 보너스 카테고리 선정
        var bonusRandom = new System.Random(PlayerAvatar.RandomID);
        // Candidate categories come from unlocked charms that are not Disabled or Hidden. Only
        // names ItemDatabase knows are kept, each once.
        List<string> bonusCategories = new List<string>();
        foreach (var charmId in unlockedCharms)
        {
            var charmEntity = ItemDatabase.FindItemById(charmId);
            if (charmEntity.activeType != EItemActiveType.Disabled && charmEntity.activeType != EItemActiveType.Hidden)
            {
                foreach (var category in charmEntity.categories)
                {
                    if (!bonusCategories.Contains(category) && ItemDatabase.FindItemCategory(category) != null)
                    {
                        bonusCategories.Add(category);
                    }
                }
            }
        }

        sapphireBonusCategoryList.Clear();
        // Draws with a generator seeded by the avatar's RandomID, so the same id gives the same
        // categories; repeated draws are discarded until the list holds sapphireBonusCategoryCount
        // distinct names.
        while (sapphireBonusCategoryList.Count < sapphireBonusCategoryCount)
        {
            var category = ArrayExtensions.GetRandom(bonusCategories, bonusRandom);
            if (!sapphireBonusCategoryList.Contains(category))
            {
                sapphireBonusCategoryList.Add(category);
            }
        }

        // Restores the canBroadcast decrement made before the inventory restore.
        PlayerAvatar.Inventory.canBroadcast++;

        // False only from the floor selection or MoveFloor step above.
        return result;
    }
    #endregion

    /// <summary>
    /// Runs on the client that owns this player. It sets authorityStartPhase to 1 and connects
    /// combat, camera, UI and input to this avatar.
    /// </summary>
    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        Debug.Log("Player Spawner : OnStartAuthority");
        
        //권한이 있을 때
        authorityStartPhase = 1;
        CombatManager.Instance.SetCurrentPlayer(PlayerAvatar); 
        GameCamera.Instance.SetObserver(PlayerAvatar); 
        UIManager.Instance.ConnectPlayerObject(gameObject);

        PlayerInputController.Instance.SetPlayerObject(gameObject);
        
        // Pickup sound, tutorials and skill-failure messages are wired only for the owner.
        // RemoveAuthority unsubscribes them.
        PlayerAvatar.Inventory.OnItemAddedForClient += ShowItemAddition;
        PlayerAvatar.Inventory.CannotThrowItemEventClientsidce += ShowCannotThrowItemUI;

        // Magic and weapon-skill results share one handler, so both show the same failure
        // messages.
        skillController.OnUsedMagicClientside += ShowSkillResultUI;
        weaponSkillController.OnUsedSkill += ShowSkillResultUI;
    }

    /// <summary>
    /// Runs on clients when the index SyncVar changes; listeners get only the new value.
    /// </summary>
    private void HookPlayerIdxChanged(int oldValue, int newValue)
    {
        if (isClient)
        {
            OnPlayerIdxChangedClientside?.Invoke(newValue);
        }
    }

    /// <summary>
    /// Raised only by clients, from HookPlayerIdxChanged.
    /// </summary>
    public event Action<int> OnPlayerIdxChangedClientside;
    /// <summary>
    /// Raised in ClientGameOver, only on the host.
    /// </summary>
    public event Action OnGameOverServerside;

    /// <summary>
    /// Reverses OnStartAuthority. It does nothing when authorityStartPhase is 0. Any exception is
    /// logged as a warning and ignored, so OnDestroy continues.
    /// </summary>
    void RemoveAuthority()
    {
        try
        {
            if (authorityStartPhase >= 1)
            {
                Debug.Log("Stop Authority");
                CombatManager.Instance.ClearCurrentPlayer();
    
                UIManager.Instance.DisconnectPlayerObject();
                PlayerAvatar.Inventory.OnItemAddedForClient -= ShowItemAddition;
                PlayerAvatar.Inventory.CannotThrowItemEventClientsidce -= ShowCannotThrowItemUI;

                skillController.OnUsedMagicClientside -= ShowSkillResultUI;
                weaponSkillController.OnUsedSkill -= ShowSkillResultUI;
                authorityStartPhase = 0;
            }
        }
        catch 
        {
            Debug.LogWarning("Error in RemoveAuthority, but this is OK");
        }
    }

    #region 게임 오버 관련 RPC 코드 (클라쪽)
    //게임오버 시 클라쪽 게임오버 코드 실행
    [ClientRpc]
    public void RpcGameOver()
    {
        // Runs on every client. ClientGameOver ignores repeats.
        ClientGameOver();
    }
    #endregion
    /// <summary>
    /// 게임오버 시 실행하는 SE, BGM, 화면
    /// </summary>
    [Client]
    public void ClientGameOver()
    {
        // If the game-over label is already open, nothing happens again.
        if (UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened)
        {
            return;
        }

        // Only the host raises the server-side game-over event. Its exceptions are logged so the
        // UI steps below still run.
        if (isServer)
        {
            try
            {
                OnGameOverServerside?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        // All UI except empty panels closes before the game-over label opens, then the combat
        // session is reset.
        CloseSomeUI();
        
        UIManager.Instance.GetElement<UI_GameOverLabel>().Open();
        CombatManager.Instance.ResetSession();
        
        try
        {
            // Switches off the status panel's show-weapon toggle; failures here are logged and
            // ignored.
            if (UIManager.Instance.GetElement<UI_CharacterStatusPanel>().showWeaponToggle.isOn)
            {
                UIManager.Instance.GetElement<UI_CharacterStatusPanel>().showWeaponToggle.isOn = false;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// The interactable checker's highlight and disable events are passed straight through to the
    /// Interactable.
    /// </summary>
    private void OnInteractionHighlighted(Interactable interactable)
    {
        interactable.InteractionHighlighted();
    }
    private void OnInteractionDisabled(Interactable interactable)
    {
        interactable.InteractionDisabled();
    }

    /// <summary>
    /// Owner-only: subscribed in OnStartAuthority. It plays the pickup sound and may show a
    /// one-time tutorial.
    /// </summary>
    private void ShowItemAddition(NewItemOwnInstance item)
    {
        if(acquireItemEvent) acquireItemEvent.Play();

        #region MagicTutorial
        if (item.Charm)
        {
            // The magic tutorial opens only for Charm_Magic or Charm_WeaponSkill charms while
            // "MagicTutorial_New" is still true. The three item tooltips are closed before the
            // popup opens, and the flag is cleared and saved.
            if (SaveManager.Current.GetBool("MagicTutorial_New", true))
            {
                if (item.Charm is Charm_Magic || item.Charm is Charm_WeaponSkill)
                {
                    //new_item tooltip 닫기
                    UIManager.Instance.GetElement<UI_CharmTooltip>().Close();
                    UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Close();
                    UIManager.Instance.GetElement<UI_ItemTooltip>().Close();
                    
                    UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(magicTutorialTitle.ToString(),
                        magicTutorialImagePrefab,
                        magicTutorialTextPrefab,
                        null);
                    SaveManager.Current.SetBool("MagicTutorial_New", false);
                    SaveManager.Save(true, false);
                    return;
                }
            }
        }
        else if(item.StoneTablet)
        {
            // The stone tablet tutorial opens for any tablet while "StoneTableTutorial" is still
            // true, and clears that flag the same way.
            if (SaveManager.Current.GetBool("StoneTableTutorial", true))
            {
                UIManager.Instance.GetElement<UI_CharmTooltip>().Close();
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Close();
                UIManager.Instance.GetElement<UI_ItemTooltip>().Close();
                
                UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(tabletTutorialTitle.ToString(),
                    tabletTutorialImages,
                    tabletTutorialTexts,
                    null);
                SaveManager.Current.SetBool("StoneTableTutorial", false);
                SaveManager.Save(true, false);
                return;
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Owner-only message when the inventory reports that an item cannot be thrown.
    /// </summary>
    void ShowCannotThrowItemUI()
    {
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotThrowItemString.ToString(), 3f);
    }

    /// <summary>
    /// 게임 로그에 표시하는 코드
    /// </summary>
    /// <param name="item">아이템 정보</param>
    void ShowItemAdditionUI(NewItemOwnInstance item)
    {
        // Runs on every client for every spawner. Only the local player's own pickups use the
        // plain message; pickups by others use the multiplayer message with PLAYERNAME and ITEM
        // filled in.
        if (netIdentity == NetworkClient.localPlayer)
        {
            GameLogWriter.Instance.WriteLog(Loc.Convert(acquireItemString.ToString(), "ITEM", item.Entity.Name), Color.white);
        }
        else
        {
            Loc.KeywordValue[] keywordValues = new[]
            {
                new Loc.KeywordValue("PLAYERNAME", PlayerAvatar.Name), 
                new Loc.KeywordValue("ITEM", item.Entity.Name)
            };
            
            GameLogWriter.Instance.WriteLog(Loc.Convert(acquireItemMultiPlayString.ToString(), keywordValues), Color.white);
        }
    }
    
    #region 멀티플레이어 커서(핑) 생성하는 코드
    /// <summary>
    /// Owner-side entry point for a map ping. It uses the aimed object's position when there is one
    /// and otherwise the look position. The ping reaches every client through an RPC.
    /// </summary>
    public void CreateMultiplayPing()
    {
        //핑 찍을 때 에임 대상이 있으면 그 위치, 없으면 바라보는 위치에 생성시키는 코드
        if (isPingCreated)
        {
            // Ignored while the previous ping's cooldown runs; Update clears the flag on the
            // owner.
            return;
        }

        isPingCreated = true;
        Vector2 pos = PlayerAvatar.NetworkaimObject ? PlayerAvatar.NetworkaimObject.transform.position : PlayerAvatar.CurrentLookingPosition;

        // The host broadcasts directly. A remote owner asks the server, which broadcasts the same
        // RPC.
        if (isServer)
        {
            RpcCreateMultiplayPing(pos);
        }
        else
        {
            CmdRequestCreateMultiplayPing(pos);
        }
    }
    
    #region 여기에 명령어코드 있는거 조심하기
    /// <summary>
    /// Server relay for a remote owner's ping. The position is passed through unchanged.
    /// </summary>
    [Command]
    void CmdRequestCreateMultiplayPing(Vector2 createPos)
    {
        RpcCreateMultiplayPing(createPos);
    }
    
    #endregion
    
    #region 여기에 [ClientRpc]가 있는 거 조심하기
    /// <summary>
    /// Runs on every client, host included.
    /// </summary>
    [ClientRpc]
    void RpcCreateMultiplayPing(Vector2 createPos)
    {
        ClientCreateMultiplayPing(createPos);
    }
    #endregion
    
    #region  여기서조심조심 [Client]라써있는 거 볼 것
    /// <summary>
    /// Each client keeps at most one ping per spawner: the previous one is destroyed before the new
    /// one is created and given this spawner's player index.
    /// </summary>
    [Client]
    public void ClientCreateMultiplayPing(Vector2 createPos)
    {
        if (pingObject)
        {
            Destroy(pingObject.gameObject);
            pingObject = null;
        }
        
        pingObject = Instantiate(multiplayerPingPrefab, createPos, Quaternion.identity);
        pingObject.SetCursor(currentPlayerIdx);
    }
    #endregion
    
    #endregion

    /// <summary>
    /// Only a NotEnoughMoney result shows a message; every other identification result is ignored
    /// here.
    /// </summary>
    void ShowItemIdentificationResultUI(EItemIdentificationResult result, Vector2Int origin, NewItemOwnInstance identified)
    {
        if (result == EItemIdentificationResult.NotEnoughMoney)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(IdentifyFailGoldString.ToString(), 3f);
        }
    }

    #region DATA 저장 및 갱신 (서버 단위)
    /// <summary>
    /// Writes this player's run state into CurrentRun. With SaveVersion 0 it writes the unprefixed
    /// key set, which has no costume, fixed engravings, last-location data, pocket history, mystic
    /// positions or fruit skewer data. Otherwise it writes "SaveVersion" plus prefixed keys, which
    /// Initialize reads back by the same names.
    /// </summary>
    public void SaveCurrentSessionData()
    {
        if (SaveManager.SaveVersion == 0)
        {
            SaveManager.CurrentRun.SetFloat("PlayerHP", PlayerAvatar.hp);
            SaveManager.CurrentRun.SetInt("PlayerMP", PlayerAvatar.mp);
            SaveManager.CurrentRun.SetInt("PlayerMP_Reserved", PlayerAvatar.reservedMp);
            
            SaveManager.CurrentRun.SetInt("PlayerRerollDice", PlayerAvatar.rerollDice);
            //LIVES  목록
            SaveManager.CurrentRun.SetInt("PlayerAdditionalLifeUsed", PlayerAvatar.additionalLifeUsed);
            
            //레벨
            int availableStatPoint = levelController.AvailableStatPoint;
            SaveManager.CurrentRun.SetInt("PlayerAvailableStatPoint", availableStatPoint);
            //기적 관리
            SaveManager.CurrentRun.SetInt("PlayerMiracleCount", miracleController.miracles.Count);
            // Miracles are written as a count plus "PlayerMiracle{i}" ids in list order.
            for (int i = 0; i < miracleController.miracles.Count; i++)
            {
                SaveManager.CurrentRun.SetString($"PlayerMiracle{i}", miracleController.miracles[i].id);
            }

            //돈 관리
            SaveManager.CurrentRun.SetInt("PlayerMoney", PlayerAvatar.Money);
            
            //인벤토리: "인벤토리크기" 만큼 = "총 실제 인벤토리(PlayerAvatar.Inventory.maxItemSlotWithPenalty 참조) + 팬던트 개수" => Player{playerIdx}Inventory{x},{y}_{field} 개수 만큼 관리
            for (int k = 0; k < PlayerAvatar.Inventory.CurrentInventoryStorage; k++)
            {
                // Slots use the same index-to-position mapping as Initialize, so keys line up on
                // reload.
                var itemPosition = PlayerAvatar.Inventory.IdxToPos(k);
                var item = PlayerAvatar.Inventory.FindItem(itemPosition.x, itemPosition.y);

                // An empty slot writes only Entity -1. Old InstanceID and Quantity keys stay but
                // are ignored, because Initialize reads them only when Entity is not -1.
                if (item != null)
                {
                    //아이템 EntityID
                    SaveManager.CurrentRun.SetInt($"PlayerInventory{itemPosition.x},{itemPosition.y}_Entity", item.Entity.id);
                    //아이템 InstanceID
                    SaveManager.CurrentRun.SetInt($"PlayerInventory{itemPosition.x},{itemPosition.y}_InstanceID", item.InstanceID);
                    SaveManager.CurrentRun.SetInt($"PlayerInventory{itemPosition.x},{itemPosition.y}_Quantity", item.Quantity);
                    
                    // Charms also save their own extra data through SaveItemOnServer.
                    if (item.Charm)
                    {
                        item.Charm.SaveItemOnServer(SaveManager.CurrentRun);
                    }
                }
                else
                {
                    SaveManager.CurrentRun.SetInt($"PlayerInventory{itemPosition.x},{itemPosition.y}_Entity", -1);
                }
            }
            
            //포션 저장 (SaveManager 참조)
            for (int j = 0; j < PlayerAvatar.Inventory.numberOfPotionStorage; j++)
            {
                ItemPosition itemPosition = new ItemPosition(j, 100);
                var item = PlayerAvatar.Inventory.FindItem(itemPosition.x, itemPosition.y);

                if (item != null)
                {
                    //포션 EntityID
                    SaveManager.CurrentRun.SetInt($"PlayerPotion{itemPosition.x}_Entity", item.Entity.id);
                    //포션 InstanceID
                    SaveManager.CurrentRun.SetInt($"PlayerPotion{itemPosition.x}_InstanceID", item.InstanceID);
                    SaveManager.CurrentRun.SetInt($"PlayerPotion{itemPosition.x}_Quantity", item.Quantity);
                }
                else
                {
                    // Empty potion slots reset all three keys.
                    SaveManager.CurrentRun.SetInt($"PlayerPotion{itemPosition.x}_Entity", -1);
                    SaveManager.CurrentRun.SetInt($"PlayerPotion{itemPosition.x}_InstanceID", -1);
                    SaveManager.CurrentRun.SetInt($"PlayerPotion{itemPosition.x}_Quantity", 0);
                }
            }
            
            //석판 관리
            int num = 0;
            // The count is written before the entries, and entries are numbered 0 to count-1 in
            // enumeration order.
            SaveManager.CurrentRun.SetInt("PlayerInventory_Engraving_Count", PlayerAvatar.Inventory.engravings.Count);
            foreach (var stoneTablet in PlayerAvatar.Inventory.engravings)
            {
                SaveManager.CurrentRun.SetInt($"PlayerInventory_Engraving{num}_Instance", stoneTablet.instanceID);
                SaveManager.CurrentRun.SetInt($"PlayerInventory_Engraving{num}_Entity", stoneTablet.entityID);
                SaveManager.CurrentRun.SetInt($"PlayerInventory_Engraving{num}_X", stoneTablet.xIdx);
                SaveManager.CurrentRun.SetInt($"PlayerInventory_Engraving{num}_Y", stoneTablet.yIdx);
                SaveManager.CurrentRun.SetInt($"PlayerInventory_Engraving{num}_R", stoneTablet.rotation);
                num++;
            }
            
            //인벤 잠금 UI
            SaveManager.CurrentRun.SetInt("PlayerTempLevelInInventoryCount", PlayerAvatar.Inventory.dungeonTempLevels.Count);
            int num2 = 0;
            foreach (var pair in PlayerAvatar.Inventory.dungeonTempLevels)
            {
                SaveManager.CurrentRun.SetInt($"PlayerTempLevelInInventory{num2}_X", pair.Key.x);
                SaveManager.CurrentRun.SetInt($"PlayerTempLevelInInventory{num2}_y", pair.Key.y);
                // The post-increment in the last key of each entry moves the index forward only
                // after all three keys for that entry are written.
                SaveManager.CurrentRun.SetInt($"PlayerTempLevelInInventory{num2++}_Level", pair.Value);
            }
            
            // Rotation is saved per tablet instance id for every live tablet, matching the
            // rotation restore in Initialize.
            foreach (var stoneTablet in PlayerAvatar.Inventory.stoneTablets.Values)
            {
                if (stoneTablet)
                {
                    SaveManager.CurrentRun.SetInt($"PlayerInventory_StoneTabletRotation_{stoneTablet.instanceID}", stoneTablet.rotation);
                }
            }
            
            //무기및 던전 경로
            if (weaponController.currentWeapon)
            {
                // No equipped weapon is saved as -1.
                SaveManager.CurrentRun.SetInt("PlayerWeapon", weaponController.currentWeapon.entityId);
            }
            else
            {
                SaveManager.CurrentRun.SetInt("PlayerWeapon", -1);
            }
            SaveManager.CurrentRun.SetInt("FloorTravelHistoryCount", PlayerAvatar.floorTravelHistory.Count);
            for (int l = 0; l < PlayerAvatar.floorTravelHistory.Count; l++)
            {
                SaveManager.CurrentRun.SetString($"FloorTravelHistory{l}", PlayerAvatar.floorTravelHistory[l]);
            }
            
            SaveManager.CurrentRun.SetFloat("PlayerReceivedDamage", PlayerAvatar.receivedDamage);
            SaveManager.CurrentRun.SetFloat("PlayerReceivedShieldDamage", PlayerAvatar.receivedShieldDamage);
            
            SaveManager.CurrentRun.SetInt("DealStatisticsCount", PlayerAvatar.dealsStatistics.Count);
            int num4 = 0;
            foreach (var keyValuePair in PlayerAvatar.dealsStatistics)
            {
                SaveManager.CurrentRun.SetString(string.Format("DealStatistics{0}_Key", num4), keyValuePair.Key.Serialize());
                // Same pattern: the index advances inside the value key, after the matching key
                // string is written.
                SaveManager.CurrentRun.SetFloat($"DealStatistics{num4++}_Value", keyValuePair.Value);
            }
            
            SaveManager.CurrentRun.SetInt("AddedStatsInSessionCount", PlayerAvatar.orphanedStatusInstancesServerside.Count);
            for (int m = 0; m < PlayerAvatar.orphanedStatusInstancesServerside.Count; m++)
            {
                SaveManager.CurrentRun.SetString($"AddedStatsInSession{m}", PlayerAvatar.orphanedStatusInstancesServerside[m].ToMetadata());
            }
            
            //레벨 저장
            SaveManager.CurrentRun.SetInt("PlayerLevel", levelController.currentLevel);
            SaveManager.CurrentRun.SetInt("PlayerEXP", levelController.currentExp);
            SaveManager.CurrentRun.SetInt("RemainingLevelUpRewardCount", levelController.levelUpQueue.Count);
            int num5 = 0;
            foreach (var sephirite in levelController.levelUpQueue)
            {
                SaveManager.CurrentRun.SetInt($"RemainingLevelUpReward{num5++}_Seed", sephirite.CurrentSeed);
            }
            
            //사파이어
            SaveManager.CurrentRun.SetInt("SapphireInRun", sapphireInRun);
        }
        else
        {
            // Writing SaveVersion lets Initialize choose the prefixed key names on the next load.
            SaveManager.CurrentRun.SetInt("SaveVersion", SaveManager.SaveVersion);
        
            SaveManager.CurrentRun.SetFloat($"Player{currentPlayerIdxForSave}HP", PlayerAvatar.hp);
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}MP", PlayerAvatar.mp);
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}MP_Reserved", PlayerAvatar.reservedMp);
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}RerollDice", PlayerAvatar.rerollDice);
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}AdditionalLifeUsed", PlayerAvatar.additionalLifeUsed); 
            // Costume and skin are saved only here; Initialize checks for them with HasKey.
            SaveManager.CurrentRun.SetString($"Player{currentPlayerIdxForSave}Costume", PlayerAvatar.currentCostume);
            SaveManager.CurrentRun.SetString($"Player{currentPlayerIdxForSave}Skin", PlayerAvatar.currentCostumeSkin);
        
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}MiracleCount", miracleController.miracles.Count);

            for (int i = 0; i < miracleController.miracles.Count; i++)
            {
                SaveManager.CurrentRun.SetString($"Player{currentPlayerIdxForSave}Miracle{i}", miracleController.miracles[i].id);
            }

            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Money", PlayerAvatar.Money);

            //인벤토리: "인벤토리크기" 만큼 = "총 실제 인벤토리(PlayerAvatar.Inventory.maxItemSlotWithPenalty 참조) + 팬던트 개수" => Player{playerIdx}Inventory{x},{y}_{field} 개수 만큼 관리
            for (int k = 0; k < PlayerAvatar.Inventory.CurrentInventoryStorage; k++)
            {
                // Same slot walk as the version 0 branch, with prefixed keys.
                var itemPosition = PlayerAvatar.Inventory.IdxToPos(k);
                var item = PlayerAvatar.Inventory.FindItem(itemPosition.x, itemPosition.y);

                if (item != null)
                {
                    //아이템 EntityID
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory{itemPosition.x},{itemPosition.y}_Entity", item.Entity.id);
                    //아이템 InstanceID
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory{itemPosition.x},{itemPosition.y}_InstanceID", item.InstanceID);
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory{itemPosition.x},{itemPosition.y}_Quantity", item.Quantity);
                    
                    if (item.Charm)
                    {
                        item.Charm.SaveItemOnServer(SaveManager.CurrentRun);
                    }
                }
                else
                {
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory{itemPosition.x},{itemPosition.y}_Entity", -1);
                }
            }
            
            //포션 저장 (SaveManager 참조)
            for (int j = 0; j < PlayerAvatar.Inventory.numberOfPotionStorage; j++)
            {
                ItemPosition itemPosition = new ItemPosition(j, 100);
                var item = PlayerAvatar.Inventory.FindItem(itemPosition.x, itemPosition.y);

                if (item != null)
                {
                    //포션 EntityID
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Potion{itemPosition.x}_Entity", item.Entity.id);
                    //포션 InstanceID
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Potion{itemPosition.x}_InstanceID", item.InstanceID);
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Potion{itemPosition.x}_Quantity", item.Quantity);
                }
                else
                {
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Potion{itemPosition.x}_Entity", -1);
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Potion{itemPosition.x}_InstanceID", -1);
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Potion{itemPosition.x}_Quantity", 0);
                }
            }
            
            //석판 관련 저장
            int num3 = 0;
            // Engravings are numbered densely from 0 after the count.
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_Engraving_Count", PlayerAvatar.Inventory.engravings.Count);
            foreach (StoneTablet stoneTablet in PlayerAvatar.Inventory.engravings)
            {
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_Engraving{num3}_Instance", stoneTablet.instanceID);
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_Engraving{num3}_Entity", stoneTablet.entityID);
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_Engraving{num3}_X", stoneTablet.xIdx);
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_Engraving{num3}_Y", stoneTablet.yIdx);
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_Engraving{num3}_R", stoneTablet.rotation);
                num3++;
            }
            
            //고정된 석판 관련
            {
                // Two passes over fixed engravings: the first counts those not created by an
                // external system, the second writes them with a dense index. With three fixed
                // engravings where the middle one is external, the count is 2 and the entries are
                // 0 and 1.
                int fixedCount = 0;
                foreach (var fixedEngraving in PlayerAvatar.Inventory.fixedEngravingsOnServer)
                {
                    if (fixedEngraving.createdByExternalSystem) continue;
                    
                    fixedCount++;
                }

                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving_Count", fixedCount);

                int fixedIdx = 0;
                foreach (var fixedEngraving in PlayerAvatar.Inventory.fixedEngravingsOnServer)
                {
                    if (fixedEngraving.createdByExternalSystem) continue;
                    
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{fixedIdx}_Instance", fixedEngraving.instanceID);
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{fixedIdx}_Entity", fixedEngraving.entityID);
                    // Each fixed engraving stores its effect count and then type, level parameter
                    // and position for each effect, mirroring LoadFixedEngravingOnServer in
                    // Initialize.
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{fixedIdx}_EffectCount", fixedEngraving.effectRange.Count);

                    for (int e = 0; e < fixedEngraving.effectRange.Count; e++)
                    {
                        SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{fixedIdx}_Effect{e}_Type", (int)fixedEngraving.effectRange[e].effectType);
                        SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{fixedIdx}_Effect{e}_Param", fixedEngraving.effectRange[e].levelParam);
                        SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{fixedIdx}_Effect{e}_X", fixedEngraving.effectRange[e].position.x);
                        SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_FixedEngraving{fixedIdx}_Effect{e}_Y", fixedEngraving.effectRange[e].position.y);
                    }

                    fixedIdx++;
                }
            }
            
            //인벤 잠금 UI
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}TempLevelInInventoryCount", PlayerAvatar.Inventory.dungeonTempLevels.Count);
            // Temp levels use the same "_y" suffix as the version 0 branch and Initialize.
            int num2 = 0;
            foreach (var pair in PlayerAvatar.Inventory.dungeonTempLevels)
            {
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}TempLevelInInventory{num2}_X", pair.Key.x);
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}TempLevelInInventory{num2}_y", pair.Key.y);
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}TempLevelInInventory{num2++}_Level", pair.Value);
            }
            
            foreach (var stoneTablet in PlayerAvatar.Inventory.stoneTablets.Values)
            {
                if (stoneTablet)
                {
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Inventory_StoneTabletRotation_{stoneTablet.instanceID}", stoneTablet.rotation);
                }
            }
            
            //무기 관리
            if (weaponController.currentWeapon)
            {
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Weapon", weaponController.currentWeapon.entityId);
            }
            else
            {
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Weapon", -1);
            }
            
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}FloorTravelHistoryCount", PlayerAvatar.floorTravelHistory.Count);
            for (int l = 0; l < PlayerAvatar.floorTravelHistory.Count; l++)
            {
                SaveManager.CurrentRun.SetString($"Player{currentPlayerIdxForSave}FloorTravelHistory{l}", PlayerAvatar.floorTravelHistory[l]);
            }
            
            SaveManager.CurrentRun.SetFloat($"Player{currentPlayerIdxForSave}ReceivedDamage", PlayerAvatar.receivedDamage);
            SaveManager.CurrentRun.SetFloat($"Player{currentPlayerIdxForSave}ReceivedShieldDamage", PlayerAvatar.receivedShieldDamage);
            // Last-location damage totals and statistics exist only in versioned saves.
            SaveManager.CurrentRun.SetFloat($"Player{currentPlayerIdxForSave}ReceivedDamage_LastLocation", PlayerAvatar.receivedDamage_LastLocation);
            SaveManager.CurrentRun.SetFloat($"Player{currentPlayerIdxForSave}ReceivedShieldDamage_LastLocation", PlayerAvatar.receivedShieldDamage_LastLocation);
            
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}DealStatisticsCount", PlayerAvatar.dealsStatistics.Count);
            int num4 = 0;
            foreach (var keyValuePair in PlayerAvatar.dealsStatistics)
            {
                SaveManager.CurrentRun.SetString($"Player{currentPlayerIdxForSave}DealStatistics{num4}_Key", keyValuePair.Key.Serialize());
                SaveManager.CurrentRun.SetFloat($"Player{currentPlayerIdxForSave}DealStatistics{num4++}_Value", keyValuePair.Value);
            }
            
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}DealStatisticsCount_LastLocation", PlayerAvatar.dealsStatistics_LastLocation.Count);
            // The shared index is reset before the last-location statistics are written.
            num4 = 0;
            foreach (var keyValuePair in PlayerAvatar.dealsStatistics_LastLocation)
            {
                SaveManager.CurrentRun.SetString($"Player{currentPlayerIdxForSave}DealStatistics_LastLocation{num4}_Key", keyValuePair.Key.Serialize());
                SaveManager.CurrentRun.SetFloat($"Player{currentPlayerIdxForSave}DealStatistics_LastLocation{num4++}_Value", keyValuePair.Value);
            }
            
            // Orphaned status instances are saved as metadata strings and rebuilt with
            // StatusDatabase.CreateStatusEntity in Initialize.
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}AddedStatsInSessionCount", PlayerAvatar.orphanedStatusInstancesServerside.Count);
            for (int m = 0; m < PlayerAvatar.orphanedStatusInstancesServerside.Count; m++)
            {
                SaveManager.CurrentRun.SetString($"Player{currentPlayerIdxForSave}AddedStatsInSession{m}", PlayerAvatar.orphanedStatusInstancesServerside[m].ToMetadata());
            }
            
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}Level", levelController.currentLevel);
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}EXP", levelController.currentExp);
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}RemainingLevelUpRewardCount", levelController.levelUpQueue.Count);
            int num5 = 0;
            foreach (var sephirite in levelController.levelUpQueue)
            {
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}RemainingLevelUpReward{num5++}_Seed", sephirite.CurrentSeed);
            }
            
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}SapphireInRun", sapphireInRun);
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}SapphireUseInRun", LocalDataStorage.sapphireUseInRun);
            
            // The purchased pocket-dimension history is written as a count plus ids in list order.
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}PocketDimensionItemCount", LocalDataStorage.purchasedPocketDimensionItem.Count);
            for (int i = 0; i < LocalDataStorage.purchasedPocketDimensionItem.Count; i++)
            {
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}PocketDimensionItem{i}", LocalDataStorage.purchasedPocketDimensionItem[i]);
            }
            
            // Mystic positions are written as X and Y pairs in list order.
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}MysticPositionCount", PlayerAvatar.Inventory.mysticPositions.Count);
            
            for (int i = 0; i < PlayerAvatar.Inventory.mysticPositions.Count; i++)
            {
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}MysticPosition{i}_X", PlayerAvatar.Inventory.mysticPositions[i].x);
                SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}MysticPosition{i}_Y", PlayerAvatar.Inventory.mysticPositions[i].y);
            }
            
            #region Fruit Skewer Bonus
            // Fruit skewer bonuses are written as category and weight, plus the running adaptive
            // bonus total on its own key.
            int fruitSkewerBonusCount = consumeFruitSkewerBonus.Count;
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}FruitSkewer_FruitCount", fruitSkewerBonusCount);
            if (fruitSkewerBonusCount > 0)
            {
                for (int i = 0; i < fruitSkewerBonusCount; i++)
                {
                    SaveManager.CurrentRun.SetString($"Player{currentPlayerIdxForSave}FruitSkewer_Fruit{i}_Category", consumeFruitSkewerBonus[i].categoryName);
                    SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}FruitSkewer_Fruit{i}_Value", consumeFruitSkewerBonus[i].weight);
                }
            }
            
            //적응적 아이템 드롭 보너스
            SaveManager.CurrentRun.SetInt($"Player{currentPlayerIdxForSave}FruitSkewer_AdaptiveItemDropBonus", additionalAdaptiveItemDropBonus);
            #endregion
        }
    }
    #endregion

    #region 데이터 서버스폰 정보
    /// <summary>
    /// Command the owning client sends with its persistent profile. The server applies the profile,
    /// then calls Initialize, unlocks items, may add a starting potion and announces the join. When
    /// Initialize fails or throws, the player is shown an error and forced to die.
    /// </summary>
    [Command]
    public void CmdSetDefaultPlayerData(
        ulong steamID, 
        string name, 
        int weaponId, 
        string costume, 
        string skinID, 
        FarmAbilityExpData[] exp,
        DestinyInscriptionPurchaseData[] inscription,
        int[] equippedFarmAbilities,
        int potionStorageCount,
        int convertSephiriteToDice,
        int[] purchasedPocketDimensionItems,
        PlayerAvatar.PassiveStatSaveData[] passiveStat,
        int lv1Potion,
        string[] costumeClear,
        string hardmodeRewards,
        GridInventory.ItemDropBonusData[] fruitSkewerBonus,
        int adaptiveItemDropBonus)
    {

        //스팀 아이디 정보 받아오기
        this.steamID = steamID;
        
        // Potion storage size and the give-up dice stat are applied before Initialize runs.
        Debug.Log($"플레이어 기본 정보 받아옴 : {name}, {weaponId}, {costume}, {skinID}");
        PlayerAvatar.SetPlayerName(name);
        PlayerAvatar.Inventory.NetworknumberOfPotionStorage = potionStorageCount;
        PlayerAvatar.AddCustomStat(ECustomStat.GiveUpRewardDice, convertSephiriteToDice);
        
        // The tree shop is loaded before Initialize, which reads the default starting money from
        // treeShopItemStorage.
        treeShopItemStorage.Load(inscription);
        farmAbilityController.Load(exp, equippedFarmAbilities);

        //하드모드 보상
        if (!string.IsNullOrEmpty(hardmodeRewards))
        {
            // Hard-mode rewards arrive as one comma-separated string; each piece is passed to the
            // avatar on its own.
            foreach (var reward in hardmodeRewards.Split(','))
            {
                PlayerAvatar.ServerReceiveHardModeReward(reward);
            }
        }

        // Passive stats are loaded before Initialize restores HP and MP.
        PlayerAvatar.LoadPassiveStatOnServer(passiveStat);   //패시브 관련 스텟 부분
        
        // This flag is true when Initialize returns false or throws. In that case an error message
        // is shown where a UIManager exists, and the avatar is forced to die at the end of this
        // command.
        bool isInitializeSuccess = false;
        try
        {
            //무기 코스튬 스킨 정보받아와서 Initialize 함
            if (!Initialize(weaponId, costume, skinID, 0))
            {
                isInitializeSuccess = true;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            isInitializeSuccess = true;
        }

        if (isInitializeSuccess && UIManager.Instance)
        {
            //에러나면 시스템 메세지 띄우기
            UIManager.Instance.GetElement<UI_SystemMessage>().Open($"<color=red>ERROR OCCURRED. RESTART THE GAME.</color>", 2.5f);
        }
        
        //구매한 포켓차원 아이템 관련 리스트에 넣어주기
        foreach (var purchasedPocketDimensionItem in purchasedPocketDimensionItems)
        {
            // Only PocketDimensionShop items are unlocked here. Ids are appended as found, with no
            // check for an existing entry.
            var itemEntity = ItemDatabase.FindItemById(purchasedPocketDimensionItem);
            
            if (itemEntity && itemEntity.activeType == EItemActiveType.PocketDimensionShop)
            {
                if (itemEntity.type == EItemType.Charm)
                {
                    unlockedCharms.Add(itemEntity.id);
                }
                else if (itemEntity.type == EItemType.StoneTablet)
                {
                    unlockedStoneTablets.Add(itemEntity.id);
                }
            }
        }
        
        //코스튬 클리어 다 깬 것도 리스트에 넣어서 해금시킴
        foreach (var clearedCostume in costumeClear)
        {
            // Each cleared costume unlocks its clearUnlocks charms and tablets. Unknown costume
            // ids are skipped.
            var currentCostume = CostumeDatabase.FindCostumeByID(clearedCostume);

            if (currentCostume)
            {
                foreach (var item in currentCostume.clearUnlocks)
                {
                    Debug.Log($"코스튬 클리어 아이템 : {item.id}");
                    if (item.type == EItemType.Charm)
                    {
                        unlockedCharms.Add(item.id);
                    }
                    else if (item.type == EItemType.StoneTablet)
                    {
                        unlockedStoneTablets.Add(item.id);
                    }
                }
            }
        }
        
        // Starting potion: an item of entity id 0 is added only when lv1Potion is positive and the
        // player is not resuming inside a dungeon.
        int isInDungeon = DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault("IsInDungeon", 0);
        
        //시작 포션 구비
        if (lv1Potion > 0 && isInDungeon == 0)
        {
            ItemMetadata item = new ItemMetadata(ItemDatabase.GenerateInstanceID(new System.Random()), 0);
            PlayerAvatar.Inventory.AddItem(item);
        }
        
        // On the server, isOwned holds only for the host's own player, which becomes the host and
        // gives DungeonManager the host name.
        if (isOwned)
        {
            isHost = true;
            if (DungeonManager.Instance)
            {
                DungeonManager.Instance.NetworkhostName = name;
            }
        }

        // The join log goes out to clients through the avatar's RPC.
        PlayerAvatar.RpcJoinLog(name);
        
        //초기화 실패 시 강제사망
        if (isInitializeSuccess)
        {
            PlayerAvatar.ForceDie();
        }
    }
    #endregion

    #region 보상 정보 서버에서 받아옴
    /// <summary>
    /// Command the owner sends to unlock charm and tablet ids. Ids already unlocked, unknown ids
    /// and other item types are ignored.
    /// </summary>
    [Command]
    public void CmdUnlockNewItems(int[] itemIds)
    {
        foreach (var itemID in itemIds)
        {
            var itemEntity = ItemDatabase.FindItemById(itemID);
            
            if (itemEntity)
            {
                if (itemEntity.type == EItemType.Charm)
                {
                    if (!unlockedCharms.Contains(itemEntity.id))
                    {
                        unlockedCharms.Add(itemEntity.id);
                    }
                }
                else if (itemEntity.type == EItemType.StoneTablet)
                {
                    if (!unlockedStoneTablets.Contains(itemEntity.id))
                    {
                        unlockedStoneTablets.Add(itemEntity.id);
                    }
                }
            }
        }
    }
    #endregion

    #region 호스트 로브? 내용... (자동갱신인가)
    
    /// <summary>
    /// 변경된 사파이어 계산 관련
    /// </summary>
    /// <param name="amount">사파이어 양 정보</param>
    [Command]
    public void CmdSetSapphireInRun(int amount)
    {
        // The owner sets the count directly; the server applies it through the synced setter and
        // the hook.
        NetworksapphireInRun = amount;
    }
    
    /// <summary>
    /// Forwards every change of the SyncVar to listeners as the new value.
    /// </summary>
    private void HookSapphireInRun(int oldValue, int newValue)
    {
        OnSapphireInRunChangedClientside?.Invoke(newValue);
    }
    
    public event Action<int> OnSapphireInRunChangedClientside;
    
    // restart run
    [Server]
    public void RestartNewGame(int loadingScreen)
    {
        // Server-side restart with the player's locally stored default weapon, costume and skin.
        // Initialize's result is not checked. Starting items are restocked for this player index
        // afterwards, and a level 1 potion is added when the stored count is positive.
        Initialize(LocalDataStorage.defaultWeapon, LocalDataStorage.defaultCostume, LocalDataStorage.defaultCostumeSkin,
            loadingScreen);

        PlayerAvatar.Inventory.RestockStartingItem(currentPlayerIdx);
        
        if (LocalDataStorage.startingPotionLV1Count > 0)
        {
            ItemMetadata item = new ItemMetadata(ItemDatabase.GenerateInstanceID(new System.Random()), 0);
            PlayerAvatar.Inventory.AddItem(item);
        }
    }
    #endregion
    
    #region lobby 
    /// <summary>
    /// Runs only on the client of the given connection. It joins the lobby through the Steamworks
    /// integration's LobbyManager when the SteamManager object exists and the app is initialized;
    /// otherwise nothing happens.
    /// </summary>
    [TargetRpc]
    public void TargetRequestJoinLobby(NetworkConnectionToClient conn, LobbyData lobbyData) {
        GameObject steamManager = SingletonObject.Find("SteamManager");
        if (steamManager && App.Initialized)
        {
            LobbyManager tempLobbyManager = steamManager.GetComponent<LobbyManager>();
            if (tempLobbyManager)
            {
                tempLobbyManager.Join(lobbyData);
            }
        }
    }
    #endregion
    
    #region 던전 포켓 차원 아이템 살 때 사용하는 핵심 코드?

    /// <summary>
    /// Command for buying a pocket-dimension shop item. Only PocketDimensionShop items are
    /// accepted. The item is unlocked once, with duplicates skipped, and when acquireItem is true a
    /// fresh copy is created for the buyer.
    /// </summary>
    [Command]
    public void CmdBuyPocketDimensionItem(int itemID, bool acquireItem)
    {
        var ItemEntity = ItemDatabase.FindItemById(itemID);
            
        if (ItemEntity && ItemEntity.activeType == EItemActiveType.PocketDimensionShop)
        {
            if (ItemEntity.activeType == EItemActiveType.PocketDimensionShop)    //아이템이 던전에서 살 수 있는 아이템이면 잠금해체
            {
                #region 잠금 해체 코드
                if (ItemEntity.type == EItemType.Charm)
                {
                    if (!unlockedCharms.Contains(ItemEntity.id))
                    {
                        unlockedCharms.Add(ItemEntity.id);
                    }
                }
                else if (ItemEntity.type == EItemType.StoneTablet)
                {
                    if (!unlockedStoneTablets.Contains(ItemEntity.id))
                    {
                        unlockedStoneTablets.Add(ItemEntity.id);
                    }
                }
                #endregion
            }
            
            if (acquireItem)    //아이템을 획득하는가?를 true라고 치면
            {
                //기존 획득 절차 건너뛰고 그냥 생성해줘
                ItemMetadata item = new ItemMetadata(ItemDatabase.GenerateInstanceID(new System.Random()), ItemEntity.id);
                
                        
                // With a free slot of the item's type the item goes straight into the inventory.
                // Otherwise it waits in temporaryInventory and the buyer is told why.
                if (PlayerAvatar.Inventory.GetEmptySlotCount(ItemEntity.type) > 0)   //인벤토리 확인
                {
                    PlayerAvatar.Inventory.AddItem(item, 0, true);
                }
                else  //빈슬롯 없으면
                {
                    PlayerAvatar.Inventory.temporaryInventory.Add(item);    //temporary 템 추가
                    // The message goes only to the buyer's connection.
                    TargetPocketDimensionTempInventory(connectionToClient, item.entityID);     //문제발생 UI 띄우기
                }
            }
        }
    }
    #endregion

    #region 던전 포켓 차원 TargetRpc 관련 코드
    [TargetRpc]
    void TargetPocketDimensionTempInventory(NetworkConnectionToClient conn, int entityID)
    {
        // "???" is shown when the entity id is not found on the receiving client.
        var name = "???";
        var itemEntity = ItemDatabase.FindItemById(entityID);
                        
        if (itemEntity)
        {
            name = itemEntity.Name;
        }
                        
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(
            Loc.Convert(pocketDimensionItemNoStorageString.ToString(), "ITEMNAME", name), 3f);
    }
    #endregion
    
    #region 몬스터 클리어 카운트
    /// <summary>
    /// Counts kills per faction in the persistent save on the client that receives the kill event.
    /// For a faction named X, the key "Killed_EnemyFaction_X" goes, for example, from 4 to 5.
    /// Nothing is saved to disk here.
    /// </summary>
    private void OnKillUnitClientside(UnitKillData data)
    {
        // 몬스터를 죽인 횟수를 저장하는 코드
        int cachedCount = SaveManager.Current.GetInt("Killed_EnemyFaction_" + data.factionName, 0);
        SaveManager.Current.SetInt("Killed_EnemyFaction_" + data.factionName, cachedCount + 1);
    }
    #endregion
}
#endregion
