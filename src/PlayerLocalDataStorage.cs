/*
 * Loads a player's lasting progress and settings from local save data on the owning client, sends
 * them to the server, and keeps a set of per-player flags in sync through Mirror SyncVars. When
 * authority starts, OnStartAuthority reads quest switches, costume, currency, abilities, passive
 * points, shop purchases, pocket items and fruit skewer bonuses, then passes them all in one
 * CmdSetDefaultPlayerData call on the sibling PlayerSpawner. Each frame the owner publishes
 * whether a UI is open, mirrors its cursor position for the world map panel, and runs a short
 * countdown that turns walking input into running. SyncVar hooks on the other instances show the
 * UI effect, place the remote cursor and raise the quest-progress event. PlayerSpawner and
 * PlayerAvatar are fetched in Awake, so they must sit on the same GameObject.
 */
using System;
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using HeathenEngineering.SteamworksIntegration;
using System.Linq;
using Cysharp.Threading.Tasks;
using static UI_Cursor;
using UnityEngine.EventSystems;

//플레이어의 데이터 관리하는 클래스
public class PlayerLocalDataStorage : NetworkBehaviour
{
    /// <summary>
    /// Holds the 0 to 11 stage worked out by CalculateMainQuestProgress; the hook raises
    /// OnMainQuestProgressChangedClientside with the new value.
    /// </summary>
    [Header("Main Quest Progress")]
    [SyncVar(hook = nameof(HookMainQuestProgress))]
    public int mainQuestProgress;
    /// <summary>
    /// Each Network* property writes through Mirror's GeneratedSyncVarSetter with its own dirty
    /// bit, so only that field is marked for sending; assigning the raw field directly skips both
    /// syncing and the hook.
    /// </summary>
    public int NetworkmainQuestProgress { get => mainQuestProgress; set => GeneratedSyncVarSetter(value, ref mainQuestProgress, 1uL, HookMainQuestProgress); }
    public event Action<int> OnMainQuestProgressChangedClientside;


    [SyncVar] public bool goToEachOtherSessionOnGameOver_Local;
    public bool NetworkgoToEachOtherSessionOnGameOver_Local { get => goToEachOtherSessionOnGameOver_Local; set => GeneratedSyncVarSetter(value, ref goToEachOtherSessionOnGameOver_Local, 2uL, null); }

    [Header("Doing Sole UI Thing")]
    public GameObject thingLoopFxPrefab;
    /// <summary>
    /// Created in Start as a child and shown only on non-owning instances while that player has a
    /// UI open.
    /// </summary>
    public GameObject thingLoopFxObject;
    /// <summary>
    /// Limits the UI-open check in Update to the ticks where this timer reports it has elapsed.
    /// </summary>
    Timer uiThingTimer = new Timer(1);
    [SyncVar(hook = nameof(HookDoingSomeUIThingValue))]
    public bool doingSomeUIThings;
    public bool NetworkdoingSomeUIThings { get => doingSomeUIThings; set => GeneratedSyncVarSetter(value, ref doingSomeUIThings, 4uL, HookDoingSomeUIThingValue); }

    [Header("Ready To Leave")]
    [SyncVar]
    public bool readyToLeave;
    public bool NetworkreadyToLeave { get => readyToLeave; set => GeneratedSyncVarSetter(value, ref readyToLeave, 8uL, null); }


    [Header("Default")]
    [SyncVar]
    public int defaultWeapon;
    public int NetworkdefaultWeapon { get => defaultWeapon; set => GeneratedSyncVarSetter(value, ref defaultWeapon, 16uL, null); }
    /// <summary>
    /// Matches the fallback used when PlayerCostume is read from save.
    /// </summary>
    [SyncVar] public string defaultCostume = "PinkRabbit";
    public string NetworkdefaultCostume { get => defaultCostume; set => GeneratedSyncVarSetter(value, ref defaultCostume, 32uL, null); }

    /// <summary>
    /// Stays empty when the saved costume ID is not found in CostumeDatabase.
    /// </summary>
    [SyncVar] public string defaultCostumeSkin = "";
    public string NetworkdefaultCostumeSkin { get => defaultCostumeSkin; set => GeneratedSyncVarSetter(value, ref defaultCostumeSkin, 64uL, null); }
    [SyncVar]
    public bool completeLoadDefaultInfos;   //true 값을 가졌을때 나눔방 목록에서 플레이어가 보이도록
    /// <summary>
    /// 2 when the PotionStorageUnlocked switch is set, otherwise 0; not synced, only sent to the
    /// server in the load command.
    /// </summary>
    public int potionStorageCount;
    /// <summary>
    /// Used as a 0 or 1 flag driven by the ConvertSephiriteToDiceUnlocked switch.
    /// </summary>
    public int convertSephiriteToDice;
    [SyncVar]
    public sbyte startingPotionLV1Count;
    public sbyte NetworkstartingPotionLV1Count { get => startingPotionLV1Count; set => GeneratedSyncVarSetter(value, ref startingPotionLV1Count, 256uL, null); }
    [SyncVar]
    public short deathCount;
    public short NetworkdeathCount { get => deathCount; set => GeneratedSyncVarSetter(value, ref deathCount, 512uL, null); }

    [Header("Dimension Pocket")]
    public readonly SyncList<int> dimensionPocketItem = new(); // 아공간에 넣어둔 아이템 EntityID들

    [Header("아공간 상점")]
    public List<int> purchasedPocketDimensionItem = new List<int>(); // 아공간 상점 구매 아이템



    /// <summary>
    /// Per-category drop weight bonuses; entries whose category name is not found in ItemDatabase
    /// are dropped when loading.
    /// </summary>
    public readonly SyncList<GridInventory.ItemDropBonusData> fruitSkewerBonus = new();
    [Header("Fruit Skewer (태그 보너스)")]
    [SyncVar]
    public int adaptiveItemDropBonus;
    public int NetworkadaptiveItemDropBonus { get => adaptiveItemDropBonus; set => GeneratedSyncVarSetter(value, ref adaptiveItemDropBonus, 1024uL, null); }

    [Header("Achievement Auto Unlocker")]
    public GameObject achievementAutoUnlockerPrefab;

    // 다이몬드 대신 쓰는 재화
    [Header("Sapphire")]
    [SyncVar]
    public int sapphire;
    public int Networksapphire { get => sapphire; set => GeneratedSyncVarSetter(value, ref sapphire, 2048uL, null); }
    /// <summary>
    /// Sapphire spent during the current run, subtracted in GetSapphire.
    /// </summary>
    public int sapphireUseInRun;

    /// <summary>
    /// Example: sapphire 100, spawner.sapphireInRun 30 and sapphireUseInRun 20 give 110.
    /// </summary>
    public int GetSapphire() => sapphire + spawner.sapphireInRun - sapphireUseInRun;

    [Header("Mouse Cursor")]
    [SyncVar(hook = nameof(HandleCursorLocationChanged))]
    public int cursorLocation; // 0: 없음, 1: Panel
    public int NetworkcursorLocation { get => cursorLocation; set => GeneratedSyncVarSetter(value, ref cursorLocation, 4096uL, HandleCursorLocationChanged); }
    /// <summary>
    /// Anchored position inside the map panel, written by the owner while cursorLocation is
    /// non-zero and applied only on non-owners.
    /// </summary>
    [SyncVar(hook = nameof(HandleCursorPosChanged))]
    public Vector2 cursorPos;
    public Vector2 NetworkcursorPos { get => cursorPos; set => GeneratedSyncVarSetter(value, ref cursorPos, 8192uL, HandleCursorPosChanged); }

    public MultiplayerMouseCursor clientCursorPrefab;
    /// <summary>
    /// One cursor per player object, created unparented in Start and moved under the map panel's
    /// cursor pool when cursorLocation becomes 1.
    /// </summary>
    private MultiplayerMouseCursor myCursorObject;

    /// <summary>
    /// Raised only through ChangeChapter; this class keeps no chapter value itself.
    /// </summary>
    public event Action<int> OnChapterChangedClientside;

    [Header("Input")]
    [SyncVar]
    public bool isInputReceived;
    public bool NetworkisInputReceived { get => isInputReceived; set => GeneratedSyncVarSetter(value, ref isInputReceived, 16384uL, null); }
    [SyncVar]
    public Vector2 currentInput;
    public Vector2 NetworkcurrentInput { get => currentInput; set => GeneratedSyncVarSetter(value, ref currentInput, 32768uL, null); }

    /// <summary>
    /// Delay before held movement becomes running; StartRunningCountdown resets it to zero.
    /// </summary>
    Timer runningCountdownTimer = new Timer(0.3333f);
    bool isRunningCountingDown;

    [SyncVar]
    public bool isRunning;
    public bool NetworkisRunning { get => isRunning; set => GeneratedSyncVarSetter(value, ref isRunning, 65536uL, null); }
    /// <summary>
    /// Set once when running starts, reduced by StopRun, and never synced.
    /// </summary>
    public Vector3 runningVelocity;

    private PlayerSpawner spawner;
    public PlayerAvatar Avatar { get { return avatar; } }
    private PlayerAvatar avatar;
    private void Awake()
    {
        // The index event recolors this player's cursor; OnDestroy removes the handler again.
        spawner = GetComponent<PlayerSpawner>();
        spawner.OnPlayerIdxChangedClientside += ChangeCursorColor;

        avatar = GetComponent<PlayerAvatar>();
    }
    private void Start()
    {
        // Every instance, owner or not, creates a cursor so remote players' cursors can be shown
        // on this client.
        myCursorObject = Instantiate(clientCursorPrefab);
        myCursorObject.SetPlayerIdx(spawner.currentPlayerIdx);

        // Placed 1.5 units above the player and hidden until HookDoingSomeUIThingValue turns it
        // on.
        thingLoopFxObject = Instantiate(thingLoopFxPrefab, transform);
        thingLoopFxObject.transform.localPosition = new Vector3(0, 1.5f);
        thingLoopFxObject.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // The cursor has no parent, so without this it would outlive the player object.
        if (myCursorObject)
        {
            Destroy(myCursorObject.gameObject);
            myCursorObject = null;
        }

        if (thingLoopFxObject)
        {
            Destroy(thingLoopFxObject.gameObject);
            thingLoopFxObject = null;
        }

        spawner.OnPlayerIdxChangedClientside -= ChangeCursorColor;
    }
    /// <summary>
    /// Everything here runs only on the owning instance; other instances react through SyncVar
    /// hooks.
    /// </summary>
    void Update()
    {
        if (authority)
        {
            // UI만들때 UIManager의 doingUIThingValue 때렸으면 작동함.doingUIThingValue 때리는거 누락된 팝업이 있으면 말해주십시오
            if (uiThingTimer.Update(Time.deltaTime))
            {
                // Any positive count of open UI elements counts as busy.
                bool doingSomeUIThingsState = UIManager.Instance.doingUIThingValue > 0;

                // Writing only on change keeps the SyncVar from being marked dirty on every check.
                if (doingSomeUIThings != doingSomeUIThingsState)
                {
                    NetworkdoingSomeUIThings = doingSomeUIThingsState;
                }
            }


            if (cursorLocation != 0 && myCursorObject && ControlsChangeHandler.Current)
            {
                // Mouse users follow the UI cursor; gamepad users follow the selected UI element,
                // and keep the last position when nothing is selected.
                if (ControlsChangeHandler.Current.IsUsingKeyboardAndMouse)
                {
                    myCursorObject.transform.position = UI_Cursor.Current.transform.position;
                }
                else
                {
                    if (EventSystem.current.currentSelectedGameObject)
                        myCursorObject.transform.position = EventSystem.current.currentSelectedGameObject.transform.position;
                }

                // The anchored position is sent rather than the world position, so each client can
                // place it within its own panel.
                NetworkcursorPos = myCursorObject.rectTransform.anchoredPosition;
            }

            if (isRunningCountingDown)
            {
                // Entering battle cancels the countdown before it can finish.
                if (avatar.IsInBattle)
                {
                    StopRunningCountdown();
                }

                else
                {
                    // Example: input (1,0), moveSpeed 4, moveSpeedMultiplier 1 and
                    // runSpeedMultiplier 1.5 give a velocity of (6,0); it is computed once at the
                    // switch, not every frame.
                    if (!isRunning && runningCountdownTimer.Update(Time.deltaTime))
                    {
                        NetworkisRunning = true;

                        runningVelocity = currentInput.normalized * avatar.moveSpeed * avatar.moveSpeedMultiplier * avatar.runSpeedMultiplier;
                    }
                }
            }

            if (isRunning)
            {
                // Each of these checks calls StopRunningCountdown on its own, so one frame can
                // call it more than once.
                if (!avatar.CanMove) // 이동 중 떨어지면 Run 종료 ( ex. 디버프 )
                {
                    StopRunningCountdown();
                }
                if (avatar.CanRun.IsFalse()) // 이동 중 떨어지면 Run 종료 ( ex. 디버프 )
                {
                    StopRunningCountdown();
                }
                if (avatar.IsInBattle) // 이동 중 전투 발동시 Run 종료
                {
                    StopRunningCountdown();
                }
            }


        }
    }
    public void ChangeChapter(int chapter)
    {
        OnChapterChangedClientside?.Invoke(chapter);
    }

    /// <summary>
    /// Reads the node list from the current save through QuestDatabase.
    /// </summary>
    public List<MainQuestNodeEntity> GetCurrentMainQuestNode() => QuestDatabase.GetCurrentMainQuestNode(SaveManager.Current);

    /// <summary>
    /// Higher meeting stages are tested first, so Meet_3 wins even when Meet_1 and Meet_2 are also
    /// set; each stage then splits on its TreeTalk switch, giving phases 1 to 6. Example: Meet_2
    /// set and Meet_2_TreeTalk unset give phase 3, which becomes progress 8.
    /// </summary>
    public void UpdateMainQuestProgress()
    {
        int chapter3ClearPhase = 0;
        if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_3"))
        {
            if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_3_TreeTalk"))
            {
                chapter3ClearPhase = 6;
            }

            else
            {
                chapter3ClearPhase = 5;
            }
        }
        else if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_2"))
        {
            if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_2_TreeTalk"))
            {
                chapter3ClearPhase = 4;
            }

            else
            {
                chapter3ClearPhase = 3;
            }
        }
        else if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_1"))
        {
            if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_1_TreeTalk"))
            {
                chapter3ClearPhase = 2;
            }

            else
            {
                chapter3ClearPhase = 1;
            }
        }

        // Arguments follow the parameter order, where chapter2Clear comes before chapter1Clear.
        NetworkmainQuestProgress = CalculateMainQuestProgress(
        SwitchManager.GetDestinySwitch("PrologueClear"),
        SwitchManager.GetDestinySwitch("Chapter2Clear"),
        SwitchManager.GetDestinySwitch("Chapter1Clear"),
        SwitchManager.GetDestinySwitch("Chapter2Complete"),
        SwitchManager.GetDestinySwitch("Chapter1Complete"),
        SwitchManager.GetDestinySwitch("Chapter3Begin"),
        chapter3ClearPhase
        );

        // Only chapter 3 phase 6 produces progress 11.
        if (mainQuestProgress == 11)
        {
            OnMainQuestProgressUpdatedAfterC4Clientside?.Invoke();
        }
    }

    /// <summary>
    /// Later milestones are tested first, so the furthest one reached decides the result; without
    /// PrologueClear the result is 0 whatever the other flags say.
    /// </summary>
    public static int CalculateMainQuestProgress(bool prologueClear, bool chapter2Clear, bool chapter1Clear, bool chapter2Complete,
        bool chapter1Complete, bool chapter3Begin, int chapter3ClearPhase)
    {
        if (!prologueClear)
            return 0;

        // Phases 1 to 5 map to 6 to 10, and any other positive phase, such as 6, maps to 11.
        if (chapter3ClearPhase > 0)
        {
            if (chapter3ClearPhase == 1)
                return 6;

            if (chapter3ClearPhase == 2)
                return 7;

            if (chapter3ClearPhase == 3)
                return 8;

            if (chapter3ClearPhase == 4)
                return 9;

            if (chapter3ClearPhase == 5)
                return 10;

            return 11;
        }

        // Chapter 2 cleared but not complete gives 4, complete without Chapter3Begin also gives 4,
        // and complete with Chapter3Begin gives 5.
        if (chapter2Clear)
        {
            if (!chapter2Complete)
                return 4;
            if (chapter3Begin)
                return 5;
            else
                return 4;
        }

        // Chapter 1 cleared gives 2, or 3 once Chapter1Complete is also set.
        if (chapter1Clear)
        {
            if (!chapter1Complete)
                return 2;

            return 3;
        }

        // Prologue cleared with no later milestone.
        return 1;

    }

    /// <summary>
    /// Items is enumerated three times, so it must yield the same sequence on each pass; save data
    /// is written and saved before the synced list is rebuilt.
    /// </summary>
    public void SetDimensionPocket(IEnumerable<ItemMetadata> items)
    {
        // The count bounds later reads, so indexed keys left over from a longer earlier pocket are
        // never loaded.
        SaveManager.Current.SetInt("DimensionPocketCount", items.Count());

        var i = 0;

        foreach (var _item in items)
        {
            SaveManager.Current.SetInt($"DimensionPocket{i}_InstanceID", _item.instanceID);
            SaveManager.Current.SetInt($"DimensionPocket{i}_EntityID", _item.entityID);
            SaveManager.Current.SetInt($"DimensionPocket{i}_Quantity", _item.quantity);

            i++;
        }

        SaveManager.Save(true, false);

        // Clearing first makes the synced list match items exactly instead of appending to it.
        dimensionPocketItem.Clear();

        foreach (var _item in items)
        {
            dimensionPocketItem.Add(_item.entityID);
        }
    }

    /// <summary>
    /// Reads from SaveManager.Current, while OnStartAuthority reads the same keys from
    /// SaveManager.CurrentRun.
    /// </summary>
    public void UpdateFruitSkewerBonus()
    {
        fruitSkewerBonus.Clear();

        var bonusCount = SaveManager.Current.GetInt("FruitSkewer_FruitCount", 0);
        for (var i = 0; i < bonusCount; i++)
        {
            var category = SaveManager.Current.GetString($"FruitSkewer_Fruit{i}_Category", "");
            var weight = SaveManager.Current.GetInt($"FruitSkewer_Fruit{i}_Value", 0);

            if (ItemDatabase.FindItemCategory(category) == null)
                continue;

            fruitSkewerBonus.Add(new GridInventory.ItemDropBonusData
            {
                categoryName = category,
                weight = weight
            });
        }

        // Falls back to 1 when nothing is saved.
        NetworkadaptiveItemDropBonus = SaveManager.Current.GetInt("FruitSkewer_AdaptiveItemDropBonus", 1);
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        Debug.Log("Load Player Data From Player's Local Storage");
        // Quest progress is worked out before the rest, so its SyncVar is set before the load
        // command is sent.
        UpdateMainQuestProgress();

        // "HOST" is used when no name is saved.
        var playerName = SaveManager.Current.GetString("PlayerName", "HOST");
        NetworkdefaultWeapon = SaveManager.Current.GetInt("StartingWeaponID", 0);
        NetworkdefaultCostume = SaveManager.Current.GetString("PlayerCostume", "PinkRabbit");
        var costumeEntity = CostumeDatabase.FindCostumeByID(defaultCostume);
        // A skin is chosen only when the saved costume ID exists; the saved skin for that costume
        // is used when found, otherwise the costume's default skin.
        if (costumeEntity)
        {
            var skinEntity = CostumeDatabase.GetCostumeSkinByID(SaveManager.Current.GetString($"PlayerCostume_CurrentSkin_{costumeEntity.id}", ""));
            if (skinEntity != null)
            {
                NetworkdefaultCostumeSkin = skinEntity.skinID;
            }
            else
            {
                NetworkdefaultCostumeSkin = CostumeDatabase.FindDefaultCostumeSkin(defaultCostume).skinID;
            }
        }

        Networksapphire = SaveManager.Current.GetInt("Sapphire", 0);
        // A saved value below -2,100,000,000 is shifted up by int.MaxValue; for example
        // -2,147,000,000 becomes 483,647.
        if (sapphire < -2_100_000_000)
        {
            Networksapphire = sapphire + int.MaxValue;
        }

        var equippedFarmAbilityCount = SaveManager.Current.GetInt("EquippedFarmAbilityCount", 0); // 소형 능력 장착 수
        // The array length equals the saved count, and slots whose key is missing keep -1.
        int[] equippedFarmAbilities = new int[equippedFarmAbilityCount];
        for (int i = 0; i < equippedFarmAbilityCount; i++)
        {
            var saveKey = $"EquippedFarmAbility{i}";
            // 장착한 소형능력 ID 받아옴
            var abilityID = SaveManager.Current.GetInt(saveKey, -1);
            equippedFarmAbilities[i] = abilityID;
        }

        // 소형능력 경험치
        IEnumerable<FarmAbility> abilities = FarmAbilityDatabase.FindAbilitiesByType(FarmAbility.Type.Small);
        // Every small ability gets an entry, with 0 experience when nothing is saved.
        List<FarmAbilityExpData> expSaveDatas = new List<FarmAbilityExpData>();
        foreach (var ability in abilities)
        {
            var data = new FarmAbilityExpData();
            data.id = ability.id;
            var saveKey = $"FarmAbility{ability.id}Exp";
            data.exp = SaveManager.Current.GetInt(saveKey, 0);
            expSaveDatas.Add(data);
        }

        // 나무 스텟 레벨 불러옴
        var passiveEntitys = PassiveDatabase.GetAll();
        var passiveSaveDatas = new List<PlayerAvatar.PassiveStatSaveData>();
        foreach (var passive in passiveEntitys)
        {
            var saveData = new PlayerAvatar.PassiveStatSaveData();
            var pointSaveKey = "PassivePoint_" + passive.id.ToString();
            int point = SaveManager.Current.GetInt(pointSaveKey, 0);

            // Passives with no points are left out of the list sent to the server.
            if (point > 0)
            {
                saveData.id = passive.id;
                saveData.point = point;

                passiveSaveDatas.Add(saveData);
            }
        }

        var inscriptionPurchases = new List<DestinyInscriptionPurchaseData>();
        foreach (var shopItem in TreeShopItemDatabase.GetAll())
        {
            // Auto items count as bought once when they name no switch or their switch is set;
            // other items use their saved purchase count and are skipped at 0.
            if (shopItem.group == TreeShopItemEntity.EGroup.Auto)
            {
                if (string.IsNullOrWhiteSpace(shopItem.autoSwitchName)
                    || SwitchManager.GetDestinySwitch(shopItem.autoSwitchName))
                {
                    inscriptionPurchases.Add(new DestinyInscriptionPurchaseData() { id = shopItem.id, purchasedCount = 1 });
                }
            }
            else
            {
                var saveKey = $"TreeShopItem_{shopItem.id}_PurchasedCount";
                var purchasedCount = SaveManager.Current.GetInt(saveKey, 0);

                if (purchasedCount > 0)
                {
                    inscriptionPurchases.Add(new DestinyInscriptionPurchaseData() { id = shopItem.id, purchasedCount = purchasedCount });
                }
            }
        }

        // 각 데이터 불러옴

        NetworkstartingPotionLV1Count = 0;
        // Reset to 0 and set to 1 only when the StartingPotionLV1 switch is on, the same as
        // UpdateLv1PotionCount.
        if (SwitchManager.GetDestinySwitch("StartingPotionLV1"))
        {
            NetworkstartingPotionLV1Count = 1;
        }

        potionStorageCount = 0;
        if (SwitchManager.GetDestinySwitch("PotionStorageUnlocked")) // 약물 저장소 해금 여부
        {
            potionStorageCount = 2;
        }
        convertSephiriteToDice = 0;
        if (SwitchManager.GetDestinySwitch("ConvertSephiriteToDiceUnlocked"))
        {
            convertSephiriteToDice = 1;
        }


        var purchasedPocketDimensionItemList = new List<int>();
        foreach (ItemEntity _item in ItemDatabase.GetAllPocketDimensionItems())
        {
            // Only a stored value of exactly 1 counts as bought.
            bool purchased = SaveManager.Current.GetInt($"PocketDimension_Item_{_item.id}_Buy", 0) == 1;

            if (purchased)
            {
                purchasedPocketDimensionItemList.Add(_item.id);
            }
        }



        {
            int dimensionPocketCount = SaveManager.Current.GetInt("DimensionPocketCount", 0);

            for (int i = 0; i < dimensionPocketCount; i++)
            {
                int entityID = SaveManager.Current.GetInt($"DimensionPocket{i}_EntityID", -1);

                // Missing keys read as -1 and are skipped, so the list can be shorter than the
                // saved count.
                if (entityID >= 0)
                    dimensionPocketItem.Add(entityID);
            }
        }
        {
            // Run-scoped save data, unlike UpdateFruitSkewerBonus, which reads
            // SaveManager.Current.
            var bonusCount = SaveManager.CurrentRun.GetInt("FruitSkewer_FruitCount", 0);
            for (var i = 0; i < bonusCount; i++)
            {
                var itemCategory = SaveManager.CurrentRun.GetString($"FruitSkewer_Fruit{i}_Category", "");
                var weight = SaveManager.CurrentRun.GetInt($"FruitSkewer_Fruit{i}_Value", 0);

                if (ItemDatabase.FindItemCategory(itemCategory) == null)
                    continue;

                fruitSkewerBonus.Add(new GridInventory.ItemDropBonusData
                {
                    categoryName = itemCategory,
                    weight = weight
                });
            }
        }

        NetworkadaptiveItemDropBonus = SaveManager.Current.GetInt("FruitSkewer_AdaptiveItemDropBonus", 1);

        // The cast keeps the low 16 bits, so saved counts above 32767 wrap.
        NetworkdeathCount = (short)SaveManager.Current.GetInt("DeathCount", 0);
        ulong steamID = 0;
        // steamID stays 0 when the Steamworks API is not initialized.
        if (HeathenEngineering.SteamworksIntegration.API.App.Initialized)
        {
            steamID = UserData.Me.SteamId;
        }
        else
        {
            Debug.Log("스팀 초기화 안되어 있음. ID 초기화 스킵");
        }


        // Clear costume 데이터 로드 
        var clearedCostumeID = new List<string>();
        foreach (CostumeEntity costume in CostumeDatabase.GetAll())
        {
            var save = SaveManager.Current.GetInt("CostumeCleared_" + costume.id, 0);

            // Any positive saved value marks the costume as cleared.
            if (save > 0)
                clearedCostumeID.Add(costume.id);
        }


        // Passed through unparsed and empty when nothing is saved; the command that follows sends
        // every loaded value to the server in one call.
        var savedHardModeRewardString = SaveManager.Current.GetString("HardModeReceivedReward", "");
        // 최종 출력물 Load 완료. 서버한테 넘김
        spawner.CmdSetDefaultPlayerData(steamID, playerName, defaultWeapon, defaultCostume, defaultCostumeSkin, expSaveDatas.ToArray(), inscriptionPurchases.ToArray(), equippedFarmAbilities, potionStorageCount,
            convertSephiriteToDice, purchasedPocketDimensionItemList.ToArray(), passiveSaveDatas.ToArray(), startingPotionLV1Count, clearedCostumeID.ToArray(), savedHardModeRewardString, fruitSkewerBonus.ToArray(), adaptiveItemDropBonus);
    }

    /// <summary>
    /// The owner sets its own cursor position in Update, so only non-owners apply the synced value.
    /// </summary>
    void HandleCursorPosChanged(Vector2 oldValue, Vector2 newValue)
    {
        if (!authority && myCursorObject)
        {
            myCursorObject.rectTransform.anchoredPosition = newValue;
        }
    }

    /// <summary>
    /// 로딩에서 네비메쉬 배치가 끝나면 이 함수가 불림.
    /// </summary>
    /// <param name="floorGuid"></param>
    public void OnFloorRenderFinalized(string floorGuid)
    {
        // While inside a dungeon, quest progress is left unchanged.
        if (spawner.PlayerAvatar.isInDungeon == 0) // 나와있는 상황에서 배치가 끝남, 메인퀘스트 갱신
            UpdateMainQuestProgress();
    }

    /// <summary>
    /// The hook is also called directly with the previous value, so this instance reparents its
    /// cursor at once.
    /// </summary>
    public void SerCursorLocation(int value)
    {
        var previous = cursorLocation;
        NetworkcursorLocation = value;

        // 호스트도 해줘야함
        HandleCursorLocationChanged(previous, value);
    }

    /// <summary>
    /// 0 detaches and hides the cursor, 1 moves it into the world map panel's pool, and any other
    /// value changes nothing.
    /// </summary>
    void HandleCursorLocationChanged(int oldValue, int newValue)
    {
        if (newValue == 0)
        {
            if (myCursorObject)
            {
                myCursorObject.transform.SetParent(null, false);
                myCursorObject.gameObject.SetActive(false);
            }
        }

        else if (newValue == 1)
        {
            if (myCursorObject)
            {
                // The world map panel must be registered with UIManager when the value becomes 1.
                UI_NewWorldMapPanel panel = UIManager.Instance.GetElement<UI_NewWorldMapPanel>();

                myCursorObject.transform.SetParent(panel.cursorPool, false);
                // The owner's own copy stays hidden and is used only to measure the position sent
                // in Update.
                myCursorObject.gameObject.SetActive(!authority);
            }
        }
    }

    public void UpdateLv1PotionCount()
    {
        // Resets to 0 first, so turning the switch off also clears the count.
        NetworkstartingPotionLV1Count = 0;
        if (SwitchManager.GetDestinySwitch("StartingPotionLV1"))
        {
            NetworkstartingPotionLV1Count = 1;
        }
    }

    void ChangeCursorColor(int obj)
    {
        if (myCursorObject)
        {
            // The player index sets the cursor's look, matching the call in Start.
            myCursorObject.SetPlayerIdx(obj);
        }
    }

    public void Move(Vector2 dir)
    {
        // Direction is normalized, so (3,4) is sent as (0.6,0.8) and a zero vector stays zero.
        NetworkcurrentInput = dir.normalized;
        NetworkisInputReceived = true;
    }

    public void Stop()
    {
        NetworkcurrentInput = Vector2.zero;
        NetworkisInputReceived = false;
    }

    public void StartRunningCountdown()
    {
        // Ignored in battle, and repeated calls while counting do not restart the timer.
        if (avatar.IsInBattle)
            return;

        if (!isRunningCountingDown)
        {
            isRunningCountingDown = true;
            runningCountdownTimer.SetTimer(0f);
        }
    }

    public void StopRunningCountdown()
    {
        if (isRunningCountingDown)
        {
            isRunningCountingDown = false;
            runningCountdownTimer.SetTimer(0f);
        }

        // Runs on every call, so runningVelocity is halved even when the player was not running.
        StopRun(false);
    }

    /// <summary>
    /// Not forced halves the velocity, so (6,0,0) becomes (3,0,0); forced sets it to zero.
    /// </summary>
    public void StopRun(bool forced = false)
    {
        NetworkisRunning = false;

        // if not forced, imitate damping
        if (!forced)
            runningVelocity /= 2f;
        else
            runningVelocity = Vector3.zero;
    }

    [Client]
    public void PurchasePocketDimensionItem(int itemID, bool acquireItem)
    {
        // Returns with a warning when no client is active.
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void PlayerLocalDataStorage::PurchasePocketDimensionItem(System.Int32,System.Boolean)' called when client was not active");
            return;
        }

        // A repeat purchase of the same ID in this session sends no second command.
        if (purchasedPocketDimensionItem.Contains(itemID))
            return;

        purchasedPocketDimensionItem.Add(itemID);
        spawner.CmdBuyPocketDimensionItem(itemID, acquireItem);
    }

    /// <summary>
    /// Writes each pending purchase as 1 into data and then empties the pending list, so a later
    /// call does not write them again.
    /// </summary>
    [Client]
    public void SavePocketDimensionItem(SaveData data)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void PlayerLocalDataStorage::SavePocketDimensionItem(SaveData)' called when client was not active");
            return;
        }

        foreach (var itemID in purchasedPocketDimensionItem)
        {
            data.SetInt($"PocketDimension_Item_{itemID}_Buy", 1);
        }
        purchasedPocketDimensionItem.Clear();
    }

    void HookDoingSomeUIThingValue(bool oldValue, bool newValue)
    {
        // The owner never shows its own effect; only other instances react.
        if (authority)
            return;

        if (thingLoopFxObject)
        {
            thingLoopFxObject.gameObject.SetActive(newValue);
        }
    }

    void HookMainQuestProgress(int oldValue, int newValue)
    {
        OnMainQuestProgressChangedClientside?.Invoke(newValue);
    }

    /// <summary>
    /// Raised only from UpdateMainQuestProgress when progress is 11.
    /// </summary>
    public event Action OnMainQuestProgressUpdatedAfterC4Clientside;
}
