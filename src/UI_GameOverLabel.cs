/*
 * Drives the end-of-run result screen. Connect must supply the player's components before OnOpened
 * runs. OnOpened resets the panel, deletes the current run save and turns on combat peace mode. It
 * then computes the sapphire earned, writes sapphire, death count and pocket data to the save,
 * caches charm items, and on the host sends one session analytics event. Update waits for
 * delayOpenTimer, or not at all when openType is 1, then starts GameOverShopCoroutine, plays an
 * open sound, saves and fades the canvas in. The coroutine and Update share
 * startSapphireAnimationPhase to run the sapphire count, while SaveManager events and GoToTitle
 * control the leave button.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PelvaRex;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FMODUnity;
using UnityEngine.SceneManagement;
using System;
using Cysharp.Threading.Tasks;


/// <summary>
/// Implements IUIPlayerSettable through Connect and Disconnect; Connect must run before OnOpened,
/// which uses the cached player components directly.
/// </summary>
public class UI_GameOverLabel : UIBase, IUIPlayerSettable
{
    public UI_DimensionPocketPanel dimensionPocketPanel;
    public CanvasGroup canvasGroup;

    public StudioEventEmitter defeatOpenSoundEvent;
    public StudioEventEmitter clearOpenSoundEvent;
    public StudioEventEmitter clear2OpenSoundEvent;
    public StudioEventEmitter clear3OpenSoundEvent;

    [Header("Tree Shop")]
    public LocalizedString noTreeShopOnClient = new LocalizedString("UI_GameOver_NoTreeShopOnClient");
    /// <summary>
    /// False while waiting for the delayed open; Update sets it true once the coroutine has
    /// started, so that start happens once per opening, and from then on Update fades the canvas in
    /// instead.
    /// </summary>
    bool delayOpen;
    /// <summary>
    /// Copied from DungeonManager.victoryType in OnOpened. Values 0 and 2 pick the two defeat
    /// titles, and 1, 3 and 4 pick the three clear titles. Any value above 0 shows the hard-mode
    /// clear icon, and value 1 also skips the open delay.
    /// </summary>
    public int openType;
    Timer delayOpenTimer = new Timer(2);

    [Header("Buttons")]
    public UI_BratavexButton button;
    public GameObject statisticsButton;
    public GameObject treeShopButton;
    public GameObject hardModeInfoButton;
    /// <summary>
    /// Set and cleared by the SaveManager begin and end handlers; while true, GoToTitle returns
    /// without doing anything.
    /// </summary>
    bool isSaving;
    /// <summary>
    /// Reset on every open and set true only near the end of the coroutine's non-cutscene branch,
    /// after the sapphire count has finished.
    /// </summary>
    bool isReadyStatsPanel;

    public RectTransform titleLabel_Defeat;
    public RectTransform titleLabel_Defeat2;
    public RectTransform titleLabel_Clear;
    public RectTransform titleLabel_Clear2;
    public RectTransform titleLabel_Clear3;

    [Header("Player Image")]
    public Image playerImage;

    [Header("Sapphire Display2 - Animation ")]
    public RectTransform[] sapphireAnimationEarnedObjects = new RectTransform[0];
    public TextMeshProUGUI sapphireAnimationValueText;
    public TextMeshProUGUI levelAnimationValueText;
    public TextMeshProUGUI addedSapphireValueText;
    /// <summary>
    /// Earned and owned amounts at the start of the count animation, each paired with the value
    /// currently displayed; Update lerps the displayed values while the phase is 1.
    /// </summary>
    int earnedSapphireAnimationValue;
    int currentEarnedSapphireAnimationValue;
    int ownedSapphireAnimationValue;
    int currentOwnedSapphireAnimationValue;
    /// <summary>
    /// 0 means idle, 1 means counting (set by the coroutine), and 2 means finished (set by Update
    /// once the timer passes 1). The coroutine polls for 2 before it enables the buttons.
    /// </summary>
    int startSapphireAnimationPhase;
    float sapphireAnimationTimer;

    [Header("Game Result Info")]
    public TextMeshProUGUI placeNameText;
    public TextMeshProUGUI timeText;
    public TextMeshProUGUI levelText;
    public GameObject hardModeInfo;
    public GameObject hardModeClearIcon;
    public TextMeshProUGUI hardModeStageText;

    [Header("HUD Buttons Panel")]
    public UI_HUDMenu hudButtons;

    public bool IsReadyStatsPanel => isReadyStatsPanel;

    [Header("Game Entities")]
    public RaceEntity firstDeath;
    public RaceEntity normalGame;
    /// <summary>
    /// Computed only on the server in OnOpened from two destiny switches; when true, the coroutine
    /// skips the title and result info and restarts the game instead.
    /// </summary>
    bool firstDeathCutScene;

    [Header("Leave Button")]
    public TextMeshProUGUI leaveButtonText;
    public LocalizedString leaveText = new LocalizedString("UI_GameOverPanel_GoBack");
    /// <summary>
    /// Each time this timer fires, Update recounts how many players are ready to leave, so the
    /// button text follows other players without any event.
    /// </summary>
    public Timer leaveTextTimer = new Timer(0.4f);

    [Header("Cached Data")]
    public int cachedDimensionPocketStorage;
    public int playerLevel;
    public int playerExp;
    public List<ItemMetadata> cachedDimensionPocketItem = new List<ItemMetadata>();

    /// <summary>
    /// Set in OnOpened's analytics block from the floor the avatar is on; the coroutine matches it
    /// against chapter stage names to pick the place name.
    /// </summary>
    string stageName = "";

    PlayerSpawner playerSpawner;
    PlayerAvatar playerAvatar;
    PlayerLocalDataStorage playerLocalDataStorage;
    LevelController levelController;

    /// <summary>
    /// Records whether this panel turned CombatManager.PeaceMode on, so OnClosed and OnDestroy only
    /// turn it off when this panel set it.
    /// </summary>
    bool peace;

    protected override void Awake()
    {
        base.Awake();
        // The save events stay subscribed for the object's whole life, not just while it is open,
        // and are removed in OnDestroy so the static events hold no reference to a destroyed
        // panel.
        SaveManager.OnSaveBegin += HandleSaveBegin;
        SaveManager.OnSaveEnd += HandleSaveEnd;
    }
    void OnDestroy()
    {
        SaveManager.OnSaveBegin -= HandleSaveBegin;
        SaveManager.OnSaveEnd -= HandleSaveEnd;

        // Covers the panel being destroyed while still open; the null check handles CombatManager
        // already being gone during teardown.
        if (peace)
        {
            peace = false;
            if (CombatManager.Instance != null)
            {
                CombatManager.Instance.PeaceMode = false;
            }
        }
    }
    public void Connect(GameObject playerObject)
    {
        // GetComponent gives null for any missing component; OnOpened later dereferences these
        // fields without checks.
        playerSpawner = playerObject.GetComponent<PlayerSpawner>();
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
        playerLocalDataStorage = playerObject.GetComponent<PlayerLocalDataStorage>();
        levelController = playerObject.GetComponent<LevelController>();

        hudButtons.Connect(playerObject);
    }
    public void Disconnect()
    {
        playerSpawner = null;
        playerAvatar = null;
        levelController = null;
        playerLocalDataStorage = null;

        hudButtons.Disconnect();
    }

    // Update is called once per frame
    void Update()
    {
        // Counts players whose LocalDataStorage has readyToLeave set, skipping null spawners and
        // storages.
        if (leaveTextTimer.Update(Time.deltaTime))
        {
            int leaveCount = 0;
            foreach (var p in PlayerSpawner.MultiplayerList)
            {
                if (p && p.LocalDataStorage != null && p.LocalDataStorage.readyToLeave)
                {
                    leaveCount += 1;
                }
            }

            UpdateLeaveCount(leaveCount);
        }

        if (startSapphireAnimationPhase == 1)
        {
            // The timer advances 2.3 per second, so phase 1 lasts about 0.43 s. For example, with
            // earned 18 and owned 100, the texts show 9 and 109 at timer 0.5, and 0 and 118 at
            // timer 1.
            sapphireAnimationTimer += Time.deltaTime * 2.3f;
            if (sapphireAnimationTimer > 1)
            {
                startSapphireAnimationPhase = 2;
                // Clamping makes the last frame land exactly on 0 earned and owned plus earned.
                sapphireAnimationTimer = 1;

            }

            currentEarnedSapphireAnimationValue = Mathf.RoundToInt(Mathf.Lerp(earnedSapphireAnimationValue, 0, sapphireAnimationTimer));
            currentOwnedSapphireAnimationValue = Mathf.RoundToInt(Mathf.Lerp(ownedSapphireAnimationValue, ownedSapphireAnimationValue + earnedSapphireAnimationValue, sapphireAnimationTimer));
        }
        else if (startSapphireAnimationPhase == 2)
        {
            // After the count, the owned text switches to the live sapphire value in storage, and
            // the added text shows the earned amount, which already includes the bonus, plus the
            // SAPPHIREBONUS percent when the avatar has one.
            if (playerLocalDataStorage != null)
            {
                currentOwnedSapphireAnimationValue = playerLocalDataStorage.sapphire;
            }

            if (playerAvatar && playerAvatar.GetCustomStatUnsafe("SAPPHIREBONUS") > 0)
            {
                int percent = playerAvatar.GetCustomStatUnsafe("SAPPHIREBONUS");
                addedSapphireValueText.text = string.Format("(+{0}) <color=#00ffff>+{1}%</color>", earnedSapphireAnimationValue, percent);
            }
            else
            {
                addedSapphireValueText.text = string.Format("(+{0})", earnedSapphireAnimationValue);
            }
        }
        // Runs every frame in every phase; in phase 0 these still show the starting values set in
        // OnOpened.
        levelAnimationValueText.text = currentEarnedSapphireAnimationValue.ToString();
        sapphireAnimationValueText.text = currentOwnedSapphireAnimationValue.ToString();

        // Before the open, the timer advances each frame, while openType 1 starts immediately. The
        // coroutine, the open sound and a save all happen in one frame, and the return skips the
        // fade for that frame.
        if (delayOpen == false)
        {
            delayOpenTimer.Update(Time.deltaTime);
            if (openType == 1 || delayOpenTimer.Check())
            {
                StartCoroutine(GameOverShopCoroutine());
                // Sound choice: 1 plays the clear sound, 3 and 4 play the second and third clear
                // sounds, and every other value plays the defeat sound.
                if (openType == 1)
                {
                    if (clearOpenSoundEvent)
                    {
                        clearOpenSoundEvent.Play();
                    }
                }
                else if (openType == 3)
                {
                    if (clear2OpenSoundEvent)
                    {
                        clear2OpenSoundEvent.Play();
                    }
                }
                else if (openType == 4)
                {
                    if (clear3OpenSoundEvent)
                    {
                        clear3OpenSoundEvent.Play();
                    }
                }
                else
                {
                    if (defeatOpenSoundEvent)
                    {
                        defeatOpenSoundEvent.Play();
                    }
                }

                SaveManager.Save(true, false);
                // Setting this after the save call keeps the whole open branch to a single run per
                // opening.
                delayOpen = true;
                return;
            }

        }
        else
        {
            // Alpha starts at 0 from OnOpened and rises by deltaTime each frame, so the fade takes
            // about one second.
            canvasGroup.alpha += Time.deltaTime;
            if (canvasGroup.alpha >= 1)
            {
                canvasGroup.alpha = 1;
            }
        }

    }
    public override void OnOpened()
    {
        base.OnOpened();
        // victoryType is read fresh on each open, and leaving is cleared so GoToTitle can act
        // again for this opening.
        openType = DungeonManager.Instance.victoryType;
        leaving = false;

        Debug.Log("Open Game Over Label");

        // Clears this player's ready flag and shows a count of 0 until the periodic refresh in
        // Update.
        playerLocalDataStorage.NetworkreadyToLeave = false;
        UpdateLeaveCount(0);

        isReadyStatsPanel = false;

        hudButtons.gameObject.SetActive(false);

        Debug.Log("Delete Current Run Save File");
        // Saving of the current run is switched off and its bound file deleted; the run's results
        // are written through SaveManager.Current below.
        var currentRun = SaveManager.CurrentRun;
        if (currentRun != null)
        {
            currentRun.enableSave = false;
            SaveManager.DeleteFile(currentRun.BindedFileName);
        }

        if (NetworkServer.active)
        {
            // firstDeathCutScene is true only when neither the EnableTowntreePortal nor the
            // Chapter1Clear switch is set. With Steamworks initialized and more than one player, a
            // new lobby is created for the restart.
            firstDeathCutScene = !SwitchManager.GetDestinySwitch("EnableTowntreePortal") && !SwitchManager.GetDestinySwitch("Chapter1Clear");
            var steamManager = SingletonObject.Find("SteamManager");
            if (steamManager)
            {
                if (HeathenEngineering.SteamworksIntegration.API.App.Initialized == true && PlayerSpawner.MultiplayerList.Count > 1)
                {
                    Debug.Log("Re-Create Lobby For Restart");
                    if (steamManager.TryGetComponent(out HeathenEngineering.SteamworksIntegration.LobbyManager lobbyManager))
                    {
                        lobbyManager.Create();
                    }
                }
            }
        }

        Debug.Log("Stop BGM");
        SoundManager.Instance.StopBGM();

        // The guard stops a second OnOpened from re-setting the flag; OnClosed and OnDestroy undo
        // it.
        if (peace == false)
        {
            peace = true;
            CombatManager.Instance.PeaceMode = true;
        }

        isSaving = false;

        Debug.Log("Set UI");
        // Starting state for a new opening: alpha 0 for the fade, delayOpen false so Update runs
        // the delayed open, and every button and title hidden until the coroutine shows them.
        canvasGroup.alpha = 0;
        delayOpen = false;
        delayOpenTimer.SetTimer(0);

        defaultSelectable = null;

        button.gameObject.SetActive(false);
        button.interactable = true;

        if (treeShopButton)
        {
            treeShopButton.gameObject.SetActive(false);
        }
        if (statisticsButton)
        {
            statisticsButton.gameObject.SetActive(false);
        }
        if (hardModeInfoButton)
        {
            hardModeInfoButton.gameObject.SetActive(false);
        }

        titleLabel_Defeat.gameObject.SetActive(false);
        titleLabel_Defeat2.gameObject.SetActive(false);
        titleLabel_Clear.gameObject.SetActive(false);
        titleLabel_Clear2.gameObject.SetActive(false);
        titleLabel_Clear3.gameObject.SetActive(false);

        playerImage.gameObject.SetActive(true);

        // Earned sapphire is one per level above 1 plus sapphireInRun, raised by the SAPPHIREBONUS
        // percent rounded up. For example, level 5 with 10 in the run gives 14, and a 25 percent
        // bonus adds ceil(3.5) = 4, for 18.
        int cachedSapphireEarned = (levelController.currentLevel - 1) + playerSpawner.sapphireInRun;
        if (playerAvatar && playerAvatar.GetCustomStatUnsafe("SAPPHIREBONUS") > 0)
        {
            int percent = playerAvatar.GetCustomStatUnsafe("SAPPHIREBONUS");
            int bonusSum = Mathf.CeilToInt(cachedSapphireEarned * (percent / 100f));
            cachedSapphireEarned += bonusSum;
            Debug.Log("Add Sapphire Bonus: " + bonusSum);
        }

        earnedSapphireAnimationValue = cachedSapphireEarned;
        currentEarnedSapphireAnimationValue = earnedSapphireAnimationValue;

        // The count animation starts from stored sapphire minus sapphireUseInRun and ends at that
        // amount plus the earned total.
        ownedSapphireAnimationValue = playerLocalDataStorage.sapphire - playerLocalDataStorage.sapphireUseInRun;
        currentOwnedSapphireAnimationValue = ownedSapphireAnimationValue;

        levelAnimationValueText.text = currentEarnedSapphireAnimationValue.ToString();
        sapphireAnimationValueText.text = currentOwnedSapphireAnimationValue.ToString();
        addedSapphireValueText.text = "";

        sapphireAnimationTimer = 0;
        startSapphireAnimationPhase = 0;

        // Level and exp are copied here for the result text the coroutine builds later.
        playerLevel = levelController.currentLevel;
        playerExp = levelController.currentExp;

        // The earned-sapphire objects stay hidden until the coroutine reveals them just before the
        // count starts.
        foreach (var obj in sapphireAnimationEarnedObjects)
        {
            obj.gameObject.SetActive(false);
        }

        // Persistence steps: an exception anywhere here is logged, the remaining steps of this
        // block are skipped, and the analytics block below still runs.
        try
        {
            // deathCount is a short, so the increment is cast back, and the new count is written
            // to the save.
            playerLocalDataStorage.NetworkdeathCount = (short)(playerLocalDataStorage.deathCount + 1);
            SaveManager.Current.SetInt("DeathCount", playerLocalDataStorage.deathCount);

            Debug.Log("Cache Game Over Data");

            playerLocalDataStorage.Networksapphire = playerLocalDataStorage.sapphire + cachedSapphireEarned;
            playerSpawner.NetworksapphireInRun = 0;

            playerLocalDataStorage.Networksapphire = playerLocalDataStorage.sapphire - playerLocalDataStorage.sapphireUseInRun;
            playerLocalDataStorage.sapphireUseInRun = 0;

            SaveManager.Current.SetInt("Sapphire", playerLocalDataStorage.sapphire);

            // The pocket count key is set to 0 before SavePocketDimensionItem is called with the
            // same save.
            SaveManager.Current.SetInt("PlayerDimensionPocketCount", 0);
            playerLocalDataStorage.SavePocketDimensionItem(SaveManager.Current);

            cachedDimensionPocketStorage = playerAvatar.Inventory.dimensionPocket;

            cachedDimensionPocketItem.Clear();

            //Cache Pocket Dimension Item
            foreach (var item in playerAvatar.Inventory.inventoryMatrix.Values)
            {
                if (item == null)
                {
                    continue;
                }

                var itemEntity = ItemDatabase.FindItemById(item.EntityID);
                if (itemEntity == null)
                {
                    continue;
                }

                if (itemEntity.type != EItemType.Charm)
                {
                    continue;
                }

                bool flag = false;
                if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(item.InstanceID, "OwnRestriction"), out int restriction) && restriction == 1)
                {
                    flag = true;
                }

                if (flag)
                {
                    continue;
                }

                cachedDimensionPocketItem.Add(new ItemMetadata(item.InstanceID, item.EntityID, item.Quantity));
            }

            Debug.Log("Cached Dimension Pocket Storage: " + cachedDimensionPocketStorage);
            Debug.Log("Cached Dimension Pocket Item: " + cachedDimensionPocketItem.Count);


        }
        catch (Exception e)
        {
            Debug.LogError("Error saving game over data: " + e.Message);
        }


        // Besides the analytics event, this block sets stageName and the hard-mode info, so an
        // exception early in it also leaves those unset for this opening.
        try
        {
            Debug.Log("Send Analytics Event");

            stageName = "";
            int totalProgress = -1;

            // If the avatar's floor guid is not in generatedFloors, stageName stays empty and
            // total_progress is sent as -1.
            if (DungeonManager.Instance.generatedFloors.TryGetValue(playerAvatar.currentFloorGuid, out FloorData floorData))
            {
                this.stageName = floorData.stageName;
                totalProgress = floorData.nodeProgress;
            }

            int hardModeLevel = DungeonManager.Instance.CalculateCurrentHardModePoints();
            if (hardModeLevel > 0)
            {
                hardModeInfo.gameObject.SetActive(true);
                hardModeStageText.text = hardModeLevel.ToString();
            }
            else
            {
                hardModeInfo.gameObject.SetActive(false);
            }

            // A new Guid identifies each session record.
            Guid guid = Guid.NewGuid();
            string sessionId = guid.ToString();
            short playerCount = (short)PlayerSpawner.MultiplayerList.Count;

            // Only the server sends the event, and only with at most four players, matching the
            // record's four player slots.
            if (PlayerSpawner.MultiplayerList.Count <= 4 && NetworkServer.active)
            {
                var data = new AnalyticsEvent_SessionData()
                {
                    id = guid,
                    end_type = (short)this.openType,

                    created_at = DateTime.UtcNow,
                    play_time = DungeonManager.Instance.playedRealtimeClientside,
                    stage_name = this.stageName,
                    total_progress = totalProgress,
                    chapter_id = (short)DungeonManager.Instance.raceId,

                    hard_mode_level = (short)hardModeLevel,

                    total_players = playerCount,

                    game_version = BratavexUtility.ParseVersionToInt(Application.version),
                };

                // Each of the first four MultiplayerList entries fills its slot the same way:
                // level, weapon entity id (-1 with no weapon), default costume, miracle ids joined
                // by commas, deal stats and inventory snapshot. For example, miracles with ids 3
                // and 7 give "3,7".
                PlayerSpawner p1 = PlayerSpawner.MultiplayerList.Count >= 1 ? PlayerSpawner.MultiplayerList[0] : null;
                if (p1)
                {
                    var p1_level = p1.GetComponent<LevelController>();
                    var p1_weapon = p1.GetComponent<WeaponControllerSimple>();
                    var p1_miracles = p1.GetComponent<MiracleController>();
                    var p1_local_data = p1.GetComponent<PlayerLocalDataStorage>();

                    StringBuilder p1_miracle_sb = new StringBuilder();
                    foreach (var mClass in p1_miracles.miracles)
                    {
                        if (p1_miracle_sb.Length > 0)
                        {
                            p1_miracle_sb.Append(',');
                        }
                        p1_miracle_sb.Append(mClass.id);
                    }

                    data.player1_level = (short)p1_level.currentLevel;
                    data.player1_weapon_id = p1_weapon.currentWeapon ? p1_weapon.currentWeapon.entityId : -1;
                    data.player1_costume = p1_local_data.defaultCostume;
                    data.player1_miracle = p1_miracle_sb.ToString();
                    data.player1_death_count = playerLocalDataStorage.deathCount;

                    data.player1_deal_stats = GetDealStatsSerialize(p1.PlayerAvatar);
                    data.player1_inventory_snapshot = GetInventorySnapshotSerialize(p1.PlayerAvatar);
                }
                // Same fields as the first slot, taken from the second list entry; the third and
                // fourth slots follow the same pattern.
                PlayerSpawner p2 = PlayerSpawner.MultiplayerList.Count >= 2 ? PlayerSpawner.MultiplayerList[1] : null;
                if (p2)
                {
                    var p1_level = p2.GetComponent<LevelController>();
                    var p1_weapon = p2.GetComponent<WeaponControllerSimple>();
                    var p1_miracles = p2.GetComponent<MiracleController>();
                    var p1_local_data = p2.GetComponent<PlayerLocalDataStorage>();

                    StringBuilder p1_miracle_sb = new StringBuilder();
                    foreach (var mClass in p1_miracles.miracles)
                    {
                        if (p1_miracle_sb.Length > 0)
                        {
                            p1_miracle_sb.Append(',');
                        }
                        p1_miracle_sb.Append(mClass.id);
                    }

                    data.player2_level = (short)p1_level.currentLevel;
                    data.player2_weapon_id = p1_weapon.currentWeapon ? p1_weapon.currentWeapon.entityId : -1;
                    data.player2_costume = p1_local_data.defaultCostume;
                    data.player2_miracle = p1_miracle_sb.ToString();
                    data.player2_death_count = playerLocalDataStorage.deathCount;

                    data.player2_inventory_snapshot = GetInventorySnapshotSerialize(p2.PlayerAvatar);
                    data.player2_deal_stats = GetDealStatsSerialize(p2.PlayerAvatar);
                }
                PlayerSpawner p3 = PlayerSpawner.MultiplayerList.Count >= 3 ? PlayerSpawner.MultiplayerList[2] : null;
                if (p3)
                {
                    var p1_level = p3.GetComponent<LevelController>();
                    var p1_weapon = p3.GetComponent<WeaponControllerSimple>();
                    var p1_miracles = p3.GetComponent<MiracleController>();
                    var p1_local_data = p3.GetComponent<PlayerLocalDataStorage>();

                    StringBuilder p1_miracle_sb = new StringBuilder();
                    foreach (var mClass in p1_miracles.miracles)
                    {
                        if (p1_miracle_sb.Length > 0)
                        {
                            p1_miracle_sb.Append(',');
                        }
                        p1_miracle_sb.Append(mClass.id);
                    }

                    data.player3_level = (short)p1_level.currentLevel;
                    data.player3_weapon_id = p1_weapon.currentWeapon ? p1_weapon.currentWeapon.entityId : -1;
                    data.player3_costume = p1_local_data.defaultCostume;
                    data.player3_miracle = p1_miracle_sb.ToString();
                    data.player3_death_count = playerLocalDataStorage.deathCount;

                    data.player3_inventory_snapshot = GetInventorySnapshotSerialize(p3.PlayerAvatar);
                    data.player3_deal_stats = GetDealStatsSerialize(p3.PlayerAvatar);
                }
                PlayerSpawner p4 = PlayerSpawner.MultiplayerList.Count >= 4 ? PlayerSpawner.MultiplayerList[3] : null;
                if (p4)
                {
                    var p1_level = p4.GetComponent<LevelController>();
                    var p1_weapon = p4.GetComponent<WeaponControllerSimple>();
                    var p1_miracles = p4.GetComponent<MiracleController>();
                    var p1_local_data = p4.GetComponent<PlayerLocalDataStorage>();

                    StringBuilder p1_miracle_sb = new StringBuilder();
                    foreach (var mClass in p1_miracles.miracles)
                    {
                        if (p1_miracle_sb.Length > 0)
                        {
                            p1_miracle_sb.Append(',');
                        }
                        p1_miracle_sb.Append(mClass.id);
                    }

                    data.player4_level = (short)p1_level.currentLevel;
                    data.player4_weapon_id = p1_weapon.currentWeapon ? p1_weapon.currentWeapon.entityId : -1;
                    data.player4_costume = p1_local_data.defaultCostume;
                    data.player4_miracle = p1_miracle_sb.ToString();
                    data.player4_death_count = playerLocalDataStorage.deathCount;

                    data.player4_inventory_snapshot = GetInventorySnapshotSerialize(p4.PlayerAvatar);
                    data.player4_deal_stats = GetDealStatsSerialize(p4.PlayerAvatar);
                }

                // Forget starts the upload without awaiting it, so OnOpened does not wait on the
                // network and this try does not catch errors from the send.
                PelvaRexManager.RecordAnalyticsEvent_SessionData(data).Forget();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error recording analytics event: " + e.Message);
        }
    }
    public override void OnClosed()
    {
        base.OnClosed();

        // Peace mode is only turned off when this panel turned it on.
        if (peace)
        {
            peace = false;
            CombatManager.Instance.PeaceMode = false;
        }
    }
    void HandleSaveBegin()
    {
        // Between begin and end, the leave button cannot be clicked and GoToTitle returns early,
        // so leaving cannot start during a save.
        isSaving = true;
        button.interactable = false;
    }
    void HandleSaveEnd()
    {
        isSaving = false;
        button.interactable = true;
    }
    public void ClickRestartButton()
    {
        GoToTitle();
    }
    /// <summary>
    /// Builds one entry per dealsStatistics pair from the key's id, its elemental type as an int
    /// and the value. It returns null instead of an empty list when there are no pairs.
    /// </summary>
    List<AnalyticsDealStats> GetDealStatsSerialize(PlayerAvatar playerAvatar)
    {
        List<AnalyticsDealStats> data = new List<AnalyticsDealStats>();

        foreach (var pair in playerAvatar.dealsStatistics)
        {
            data.Add(new AnalyticsDealStats(pair.Key.Id, (int)pair.Key.ElementalType, pair.Value));
        }

        if (data.Count > 0)
        {
            return data;
        }

        return null;
    }
    /// <summary>
    /// Builds one entry per occupied inventory cell from its grid x and y, entity id, quantity, the
    /// charm's displayed level and the stone tablet rotation. The last two are 0 for items without
    /// a charm or tablet, and the method returns null when no cell is occupied.
    /// </summary>
    List<AnalyticsItemData> GetInventorySnapshotSerialize(PlayerAvatar playerAvatar)
    {
        List<AnalyticsItemData> data = new List<AnalyticsItemData>();

        foreach (var pair in playerAvatar.Inventory.inventoryMatrix)
        {
            if (pair.Value != null)
            {
                var item = pair.Value;

                int charmLevel = 0;
                int tabletRotation = 0;
                if (pair.Value.Charm)
                {
                    charmLevel = pair.Value.Charm.DisplayedLevel;
                }
                if (item.StoneTablet)
                {
                    tabletRotation = item.StoneTablet.rotation;
                }

                AnalyticsItemData itemData = new AnalyticsItemData(pair.Key.x, pair.Key.y,
                    item.EntityID, item.Quantity, charmLevel, tabletRotation);
                data.Add(itemData);
            }
        }

        if (data.Count > 0)
        {
            return data;
        }
        return null;
    }
    bool leaving;
    /// <summary>
    /// Acts once per opening, and not during a save. The host requests leave from DungeonManager.
    /// Any active client, including a host, marks this player ready and refreshes the count, and
    /// with neither side active a message box offers the title scene.
    /// </summary>
    public void GoToTitle()
    {
        if (leaving)
        {
            return;
        }
        if (isSaving)
        {
            return;
        }
        leaving = true;

        if (NetworkServer.active)
        {
            DungeonManager.Instance.RequestLeaveOnHost();
        }
        if (NetworkClient.active)
        {
            playerLocalDataStorage.NetworkreadyToLeave = true;

            int leaveCount = 0;
            foreach (var p in PlayerSpawner.MultiplayerList)
            {
                if (p && p.LocalDataStorage.readyToLeave)
                {
                    leaveCount += 1;
                }
            }
            UpdateLeaveCount(leaveCount);
        }
        else if(!NetworkServer.active)
        {
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("HOST DISCONNECTED. GO TO TITLE.", () =>
            {
                (NetworkManager.singleton as BratavexNetworkManager).GoToTitleScene();
            });
        }
    }
    /// <summary>
    /// In single player the button shows the plain text; otherwise it appends the ready count, for
    /// example "(1 / 3)" when one of three players is ready.
    /// </summary>
    void UpdateLeaveCount(int leaveCount)
    {
        if (PlayerSpawner.MultiplayerList.Count <= 1)
        {
            leaveButtonText.text = leaveText.ToString();
        }
        else
        {
            leaveButtonText.text = leaveText.ToString() + string.Format("({0} / {1})", leaveCount, PlayerSpawner.MultiplayerList.Count);
        }
    }
    public void TreeShop()
    {
        UIManager.Instance.GetElement<UI_TreeShopPanel>().Open();
    }
    /// <summary>
    /// Sets the player image and waits 2 s, shows the title for openType unless the first-death
    /// cutscene applies, and waits 2 s again. It then either restarts the game or fills the result
    /// info, runs the sapphire count and enables the buttons.
    /// </summary>
    IEnumerator GameOverShopCoroutine()
    {
        playerImage.sprite = playerAvatar ? playerAvatar.TopdownActor.bodyRenderer.sprite : null;
        // The image is sized to twice the sprite's preferred size; with no avatar the sprite is
        // null.
        playerImage.rectTransform.sizeDelta = new Vector2(playerImage.preferredWidth, playerImage.preferredHeight) * 2;
        
        yield return new WaitForSeconds(2);

        if (!firstDeathCutScene)
        {
            if (openType == 0)
            {
                titleLabel_Defeat.gameObject.SetActive(true);
            }
            else if (openType == 1)
            {
                titleLabel_Clear.gameObject.SetActive(true);
            }
            else if (openType == 2)
            {
                titleLabel_Defeat2.gameObject.SetActive(true);
            }
            else if (openType == 3)
            {
                titleLabel_Clear2.gameObject.SetActive(true);
            }
            else if (openType == 4)
            {
                titleLabel_Clear3.gameObject.SetActive(true);
            }
        }

        // The hard-mode clear icon depends only on openType, even in the cutscene case; negative
        // values leave it unchanged.
        if (openType == 0)
        {
            hardModeClearIcon.gameObject.SetActive(false);
        }
        else if (openType > 0)
        {
            hardModeClearIcon.gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(2);

        if (firstDeathCutScene)
        {
            (NetworkManager.singleton as BratavexNetworkManager).RestartGame(true);
        }
        else
        {
            //Time Count
            float memoryClientTime = DungeonManager.Instance.playedRealtimeClientside;
            // For example, 3725.4 s gives 1 hour with 125.4 left, then 2 minutes with 5.4 left,
            // which is cut to 5, giving "01:02:05".
            int memoryClientHour = (int)(memoryClientTime / 3600);
            memoryClientTime -= memoryClientHour * 3600;

            int memoryClientMinute = (int)(memoryClientTime / 60);
            memoryClientTime -= memoryClientMinute * 60;

            timeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", memoryClientHour, memoryClientMinute, (int)memoryClientTime);

            //Level and Exp
            levelText.text = playerLevel.ToString() + " <color=grey>(" + playerExp.ToString() + ")</color>";

            var chapterData = RaceDatabase.FindById(DungeonManager.Instance.raceId);

            // The lobby stage is checked first, then the chapter's stages by name, and the first
            // match wins. The text stays "???" when there is no chapter or no match.
            placeNameText.text = "???";

            if (chapterData)
            {
                StageEntity stage = null;

                if (stageName == chapterData.lobbyStage.name)
                {
                    stage = chapterData.lobbyStage;
                }
                else
                {
                    foreach (var entry in chapterData.stages)
                    {
                        if (this.stageName == entry.name)
                        {
                            stage = entry;
                            break;
                        }
                    }
                }

                if (stage)
                {
                    placeNameText.text = stage.aName.ToString();
                }
            }


            yield return new WaitForSeconds(1);

            foreach (var obj in sapphireAnimationEarnedObjects)
            {
                obj.gameObject.SetActive(true);
            }

            yield return new WaitForSeconds(0.65f);
            // Hands the count to Update, which advances it and sets phase 2; the loop below waits
            // for that frame by frame.
            startSapphireAnimationPhase = 1;

            while (startSapphireAnimationPhase != 2)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.33f);

            // Everything after the count ends is shown at once: the HUD buttons, the leave button
            // and the optional buttons.
            isReadyStatsPanel = true;

            hudButtons.gameObject.SetActive(true);

            button.gameObject.SetActive(true);

            // The tree shop button appears only in single player, and the hard mode info button
            // only when hard mode points are above 0.
            if (PlayerSpawner.MultiplayerList.Count == 1 && treeShopButton)
            {
                treeShopButton.gameObject.SetActive(true);
            }
            if (statisticsButton)
            {
                statisticsButton.gameObject.SetActive(true);
            }
            int hardmodeLevel = 0;
            if (DungeonManager.Instance)
            {
                hardmodeLevel = DungeonManager.Instance.CalculateCurrentHardModePoints();
            }
            if (hardmodeLevel > 0)
            {
                if (hardModeInfoButton)
                {
                    hardModeInfoButton.gameObject.SetActive(true);
                }
            }
            // The leave button becomes the panel's default selectable and is selected now that it
            // is visible.
            defaultSelectable = button.gameObject;
            DoControlSelection(button.gameObject);
        }



    }
    #region Button Callbacks
    public void ToggleStatistics()
    {
        UIManager.Instance.GetElement<UI_DamageStatsUI>().Open_AllLocation();
    }
    public void OpenHardModeInfoPanel()
    {
        UIManager.Instance.GetElement<UI_HardModeInfoPanel>().Open();
    }
    #endregion
}
