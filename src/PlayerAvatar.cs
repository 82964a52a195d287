using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The player's unit. On top of UnitAvatar it carries the player's name, race and costume, the
/// floor it stands on and its travel history, the loading screen it is behind, reroll dice,
/// passive points, damage statistics and the aim object its input moves. Weapon buttons are
/// passed on to the WeaponControllerSimple on the same object.
/// </summary>
public class PlayerAvatar : UnitAvatar
{
    [Serializable]
    public class PassiveStatSaveData
    {
        public ulong id;
        public int point;
    }

    /// <summary>
    /// A main quest with side stages, and whether the opening player has cleared it (1) or not (0).
    /// </summary>
    public class QuestClearData
    {
        public MainQuestNodeEntity quest;
        public int clearedUserCount;
    }

    public PlayerSpawner spawner { get; private set; }
    public PlayerLocalDataStorage localDataStorage { get; private set; }
    private WeaponControllerSimple weaponController;

    [Header("Player Name")]
    [SyncVar] public string playerNameSource = "";
    public override string Name => string.IsNullOrEmpty(playerNameSource) ? base.Name : playerNameSource;
    public LocalizedString playerJoinString = new LocalizedString("UI_PlayerJoin");

    [Header("Race")]
    [SyncVar] public int raceId = -1;
    public RaceEntity Race => raceId < 0 ? null : RaceDatabase.FindById(raceId);

    [Header("Costume")]
    [SyncVar] public string currentCostume = "";
    [SyncVar(hook = "HookCostumeSkin")] public string currentCostumeSkin = "";
    private PlayerAvatarCostume costumeInstance;
    private readonly List<StatusInstance> costumeStatusesServerside = new List<StatusInstance>();

    [Header("Aim")]
    public GameObject aimObjectPrefab;
    [SyncVar] public GameObject aimObject;
    public bool activeMagicCastModeClientside;

    [Header("Floor")]
    [SyncVar(hook = "HookIsInDungeon")] public int isInDungeon;
    [SyncVar(hook = "HookLoadingScreenType")] public int loadingScreenType = -1;
    [SyncVar(hook = "HookCurrentFloorGuid")] public string currentFloorGuid = "";
    public readonly SyncList<string> floorTravelHistory = new SyncList<string>();
    public event Action<int> OnChangedIsInDungeonClientside;
    public event Action<int> OnChangedLoadingScreenClientside;
    public event Action<string> OnEnteredFloorClientside;
    public event Action<string> OnEnteredFloorServerside;
    public event Action OnTravelPreparedClientside;
    /// <summary>
    /// True on the server from a world map move until the player arrives on the new floor.
    /// </summary>
    public bool MovingFloorViaWorldmap { get; private set; }

    [Header("Death")]
    /// <summary>
    /// Death ends the run while this is true; safe mode turns it off.
    /// </summary>
    public NestedBoolean dieIsGameOver = NestedBoolean.True;
    public NestedBoolean CanFastMove = NestedBoolean.True;
    public event Action<PlayerAvatar, PlayerAvatar> OnReviveFromOtherPlayerClientside;

    [Header("Reroll Dice")]
    [SyncVar(hook = "HookRerollDice")] public int rerollDice;
    [SyncVar] public int maxRerollDice;
    public event Action<int> OnRerollDiceValueChangedClientside;

    [Header("Passive")]
    [SyncVar] public int maxPassivePoint;
    public readonly SyncDictionary<ulong, int> passiveStats = new SyncDictionary<ulong, int>();
    public event Action OnPassivePerkActivatedClientside;
    public static readonly int[] PassivePerkPoints = { 5, 10, 20 };
    private readonly Dictionary<ulong, List<StatusInstance>> passiveStatusesServerside = new Dictionary<ulong, List<StatusInstance>>();
    private readonly Dictionary<(ulong, int), GameObject> passivePerkObjectsServerside = new Dictionary<(ulong, int), GameObject>();

    [Header("Statistics")]
    public Dictionary<DamageKey, float> dealsStatistics = new Dictionary<DamageKey, float>();
    public Dictionary<DamageKey, float> dealsStatistics_LastLocation = new Dictionary<DamageKey, float>();
    public float receivedDamage_LastLocation;
    public float receivedShieldDamage_LastLocation;

    [Header("Misc")]
    public int savedDarkCloudServerside;
    public float sampleDemoBuildTimer;

    #region Network properties
    public string NetworkplayerNameSource
    {
        get => playerNameSource;
        set => playerNameSource = value;
    }

    public int NetworkraceId
    {
        get => raceId;
        set => raceId = value;
    }

    public string NetworkcurrentCostume
    {
        get => currentCostume;
        set => currentCostume = value;
    }

    public string NetworkcurrentCostumeSkin
    {
        get => currentCostumeSkin;
        set
        {
            if (currentCostumeSkin == value) return;
            var old = currentCostumeSkin;
            currentCostumeSkin = value;
            HookCostumeSkin(old, value);
        }
    }

    public GameObject NetworkaimObject
    {
        get => aimObject;
        set => aimObject = value;
    }

    public int NetworkisInDungeon
    {
        get => isInDungeon;
        set
        {
            if (isInDungeon == value) return;
            var old = isInDungeon;
            isInDungeon = value;
            HookIsInDungeon(old, value);
        }
    }

    public int NetworkloadingScreenType
    {
        get => loadingScreenType;
        set
        {
            if (loadingScreenType == value) return;
            var old = loadingScreenType;
            loadingScreenType = value;
            HookLoadingScreenType(old, value);
        }
    }

    public string NetworkcurrentFloorGuid
    {
        get => currentFloorGuid;
        set
        {
            if (currentFloorGuid == value) return;
            var old = currentFloorGuid;
            currentFloorGuid = value;
            HookCurrentFloorGuid(old, value);
        }
    }

    public int NetworkrerollDice
    {
        get => rerollDice;
        set
        {
            if (rerollDice == value) return;
            var old = rerollDice;
            rerollDice = value;
            HookRerollDice(old, value);
        }
    }

    public int NetworkmaxRerollDice
    {
        get => maxRerollDice;
        set => maxRerollDice = value;
    }

    public int NetworkmaxPassivePoint
    {
        get => maxPassivePoint;
        set => maxPassivePoint = value;
    }
    #endregion

    protected override void Awake()
    {
        base.Awake();
        spawner = GetComponent<PlayerSpawner>();
        localDataStorage = GetComponent<PlayerLocalDataStorage>();
        weaponController = GetComponent<WeaponControllerSimple>();
    }

    protected override void Update()
    {
        base.Update();

        if (isOwned && ScreenFader.Instance && ScreenFader.Instance.SampleBuild && isInDungeon != 0)
        {
            sampleDemoBuildTimer += Time.deltaTime;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // The aim object is what the owner's input moves; CurrentLookingPosition follows it.
        GameObject aim;
        if (aimObjectPrefab)
        {
            aim = Instantiate(aimObjectPrefab, transform.position, Quaternion.identity);
            NetworkServer.Spawn(aim, connectionToClient);
        }
        else
        {
            aim = new GameObject($"{name} Aim");
            aim.AddComponent<PlayerAvatarAim>();
            aim.transform.position = transform.position;
        }
        NetworkaimObject = aim;

        if (CombatManager.Instance)
        {
            CombatManager.Instance.OnCreatureApplyDamage += RecordDealServerside;
        }
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        // The dice cap lives in the owner's save ("MaxRerollDice").
        if (SaveManager.Current != null)
        {
            AddMaxDice(0);
        }
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        if (CombatManager.Instance)
        {
            CombatManager.Instance.OnCreatureApplyDamage -= RecordDealServerside;
        }

        if (aimObject)
        {
            if (aimObject.TryGetComponent<NetworkIdentity>(out var identity) && identity.netId != 0)
            {
                NetworkServer.Destroy(aimObject);
            }
            else
            {
                Destroy(aimObject);
            }
        }
    }

    /// <summary>
    /// Where the player looks: the aim object once it exists.
    /// </summary>
    public override Vector2 CurrentLookingPosition => aimObject ? (Vector2)aimObject.transform.position : base.CurrentLookingPosition;

    /// <summary>
    /// The player's move input and run live on its local data storage (Move/Stop from the input controller, the run
    /// countdown), which the owner writes; an avatar without one moves as a unit does.
    /// </summary>
    public override Vector2 Input => localDataStorage ? localDataStorage.currentInput : base.Input;
    public override bool IsInputReceived => localDataStorage ? localDataStorage.isInputReceived && GetMoveSpeedMultiplier() > 0 : base.IsInputReceived;
    public override bool IsInputReceivedWithoutMoveSpeedMultiplier => localDataStorage ? localDataStorage.isInputReceived : base.IsInputReceivedWithoutMoveSpeedMultiplier;
    public override bool IsRunning => localDataStorage ? localDataStorage.isRunning : base.IsRunning;
    protected override Vector3 GetRunningVelocity() => localDataStorage ? localDataStorage.runningVelocity : base.GetRunningVelocity();

    public override void SetRunningVelocity(Vector3 velocity)
    {
        if (localDataStorage) localDataStorage.runningVelocity = velocity;
        else base.SetRunningVelocity(velocity);
    }

    #region Name, race, costume
    [Server]
    public void SetPlayerName(string playerName)
    {
        NetworkplayerNameSource = playerName;
    }

    [ClientRpc]
    public void RpcJoinLog(string playerName)
    {
        GameLogWriter.Instance.WriteLog(Loc.Convert(playerJoinString.ToString(), "PLAYER", playerName), Color.white);
    }

    [Server]
    public void SetRace(RaceEntity race)
    {
        NetworkraceId = race ? race.id : -1;
    }

    /// <summary>
    /// Equips the costume and its skin. The server swaps the costume's stats; every client swaps
    /// the look, loaded from Resources "CostumeSkin/(skin id)".
    /// </summary>
    public void EquipCostume(string costumeId, string skinId)
    {
        if (isServer)
        {
            EquipCostumeServerside(costumeId, skinId);
        }
        else
        {
            CmdEquipCostume(costumeId, skinId);
        }
    }

    [Command]
    private void CmdEquipCostume(string costumeId, string skinId)
    {
        EquipCostumeServerside(costumeId, skinId);
    }

    [Server]
    private void EquipCostumeServerside(string costumeId, string skinId)
    {
        foreach (var status in costumeStatusesServerside)
        {
            status.RemoveStatus();
            status.ClearTarget();
        }
        costumeStatusesServerside.Clear();

        NetworkcurrentCostume = costumeId;
        NetworkcurrentCostumeSkin = skinId;

        var costume = CostumeDatabase.FindCostumeByID(costumeId);
        if (costume && costume.stats != null)
        {
            foreach (var statusString in costume.stats)
            {
                var status = StatusDatabase.CreateStatusEntity(statusString);
                if (status == null) continue;
                status.SetTarget(this);
                status.ApplyStatus(true);
                costumeStatusesServerside.Add(status);
            }
        }
    }

    void HookCostumeSkin(string oldValue, string newValue)
    {
        if (costumeInstance)
        {
            costumeInstance.Unequip(isServer);
            costumeInstance = null;
        }

        if (string.IsNullOrEmpty(newValue)) return;

        var prefab = Resources.Load<PlayerAvatarCostume>($"CostumeSkin/{newValue}");
        if (prefab)
        {
            costumeInstance = Instantiate(prefab, transform);
            costumeInstance.Equip(this, isServer);
        }
    }
    #endregion

    #region Weapon and magic input
    public void AttackButtonDown(Vector3 direction)
    {
        if (weaponController) weaponController.AttackButtonDown(direction);
    }

    public void AttackButtonUp()
    {
        if (weaponController) weaponController.AttackButtonUp();
    }

    public void SubAttackButtonDown(Vector3 direction)
    {
        if (weaponController) weaponController.SubAttackButtonDown(direction);
    }

    public void SubAttackButtonUp()
    {
        if (weaponController) weaponController.SubAttackButtonUp();
    }

    public void SetCastMode(bool active)
    {
        activeMagicCastModeClientside = active;
    }
    #endregion

    #region Safe mode
    /// <summary>
    /// While safe mode is on, dying does not end the run. Calls must come in pairs.
    /// </summary>
    [Server]
    public void SetSafeMode(bool value)
    {
        dieIsGameOver.SetValue(!value);
    }
    #endregion

    #region Floors and travel
    void HookIsInDungeon(int oldValue, int newValue)
    {
        OnChangedIsInDungeonClientside?.Invoke(newValue);
    }

    void HookLoadingScreenType(int oldValue, int newValue)
    {
        OnChangedLoadingScreenClientside?.Invoke(newValue);
    }

    void HookCurrentFloorGuid(string oldValue, string newValue)
    {
        OnEnteredFloorClientside?.Invoke(newValue);
    }

    /// <summary>
    /// Puts the player behind a loading screen (-1 for none) before it travels.
    /// </summary>
    [Server]
    public void PrepareTravel(int loadingScreen)
    {
        NetworkloadingScreenType = loadingScreen;
        RpcTravelPrepared();
    }

    [ClientRpc]
    private void RpcTravelPrepared()
    {
        OnTravelPreparedClientside?.Invoke();
    }

    /// <summary>
    /// Records the arrival on a floor: the per-location statistics start over, the floor goes to
    /// the travel history when asked, and the loading screen is lifted.
    /// </summary>
    [Server]
    public void EnterFloor(string floorGuid, bool recordHistory)
    {
        dealsStatistics_LastLocation.Clear();
        receivedDamage_LastLocation = 0;
        receivedShieldDamage_LastLocation = 0;

        if (recordHistory && (floorTravelHistory.Count == 0 || floorTravelHistory[floorTravelHistory.Count - 1] != floorGuid))
        {
            floorTravelHistory.Add(floorGuid);
        }

        NetworkcurrentFloorGuid = floorGuid;
        NetworkloadingScreenType = -1;
        MovingFloorViaWorldmap = false;
        OnEnteredFloorServerside?.Invoke(floorGuid);
    }

    /// <summary>
    /// Opens the world map on this player's client from a stair, or the side stage list when the
    /// request comes from the quest board.
    /// </summary>
    public void RequestWorldMap(Vector3 requestPosition, int moveSoundIdx, bool isQuestBoard)
    {
        if (isServer)
        {
            TargetOpenWorldMap(connectionToClient, requestPosition, moveSoundIdx, isQuestBoard);
        }
        else if (isOwned)
        {
            OpenWorldMap(requestPosition, moveSoundIdx, isQuestBoard);
        }
    }

    [TargetRpc]
    private void TargetOpenWorldMap(NetworkConnectionToClient conn, Vector3 requestPosition, int moveSoundIdx, bool isQuestBoard)
    {
        OpenWorldMap(requestPosition, moveSoundIdx, isQuestBoard);
    }

    private void OpenWorldMap(Vector3 requestPosition, int moveSoundIdx, bool isQuestBoard)
    {
        if (isQuestBoard)
        {
            var list = new List<QuestClearData>();
            foreach (var node in QuestDatabase.GetAllMainQuestNodes())
            {
                if (node.relatedSideStoryStages == null) continue;
                list.Add(new QuestClearData
                {
                    quest = node,
                    clearedUserCount = QuestDatabase.IsMainQuestCleared(SaveManager.Current, node) ? 1 : 0
                });
            }
            UIManager.Instance.GetElement<UI_SideStageSelectionPanel>().Open(list, this, requestPosition);
            return;
        }

        var worldMap = UIManager.Instance.GetElement<UI_NewWorldMapPanel>();
        worldMap.SetMoveSound(moveSoundIdx);
        worldMap.Open();
    }

    /// <summary>
    /// A click released while the world map is open closes it when the click hit nothing.
    /// </summary>
    public void RequestWorldMapMouseClick()
    {
        var worldMap = UIManager.Instance.GetElement<UI_NewWorldMapPanel>();
        if (worldMap.IsOpened && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            worldMap.Close();
        }
    }

    /// <summary>
    /// The host picks a floor on the world map: every player is shown the choice and the whole
    /// party moves there.
    /// </summary>
    [Server]
    public void MoveFloorViaWorldmap(string floorGuid, bool recordHistory, string spawnPointId)
    {
        RpcMovementPing(floorGuid);
        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn.identity && conn.identity.TryGetComponent<PlayerAvatar>(out var avatar))
            {
                avatar.MovingFloorViaWorldmap = true;
                DungeonManager.Instance.MoveFloor(avatar, floorGuid, spawnPointId, 0, recordHistory, true, false, false);
            }
        }
        RpcCloseWorldMap();
    }

    /// <summary>
    /// A guest cannot move the party; it highlights the floor it wants on everyone's map.
    /// </summary>
    public void MoveToFloorAppeal(string floorGuid)
    {
        if (isServer)
        {
            RpcMovementAppeal(floorGuid);
        }
        else
        {
            CmdMoveToFloorAppeal(floorGuid);
        }
    }

    [Command]
    private void CmdMoveToFloorAppeal(string floorGuid)
    {
        RpcMovementAppeal(floorGuid);
    }

    [ClientRpc]
    private void RpcMovementAppeal(string floorGuid)
    {
        UIManager.Instance.GetElement<UI_NewWorldMapPanel>().MovementAppeal(floorGuid);
    }

    [ClientRpc]
    private void RpcMovementPing(string floorGuid)
    {
        UIManager.Instance.GetElement<UI_NewWorldMapPanel>().MovementPing(floorGuid);
    }

    [ClientRpc]
    private void RpcCloseWorldMap()
    {
        var worldMap = UIManager.Instance.GetElement<UI_NewWorldMapPanel>();
        if (worldMap.IsOpened)
        {
            worldMap.Close();
        }
    }

    /// <summary>
    /// Moves the whole party to the starting point of the named stage.
    /// </summary>
    [Server]
    public void ServerLoadStage(Vector3 requestPosition, string stageName)
    {
        var floor = DungeonManager.Instance.FindFloorByName(stageName);
        if (floor == null)
        {
            Debug.LogError($"{stageName} : 장소 찾을 수 없음");
            return;
        }
        MoveFloorViaWorldmap(floor.guid, true, "FLOORSTARTING");
    }

    public void RequestMoveStage(string stageName)
    {
        if (isServer)
        {
            ServerLoadStage(transform.position, stageName);
        }
        else
        {
            CmdRequestMoveStage(stageName);
        }
    }

    [Command]
    private void CmdRequestMoveStage(string stageName)
    {
        ServerLoadStage(transform.position, stageName);
    }

    /// <summary>
    /// A stair that leads out of the sample demo: in the sample build it shows the demo's end
    /// instead of moving; otherwise it moves this player to the named floor.
    /// </summary>
    public void RequestDemoCheckMoveFloor(string floorName, string spawnPointId)
    {
        if (ScreenFader.Instance && ScreenFader.Instance.SampleBuild)
        {
            if (isOwned)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc._("UI_SampleDemoEnd"), 3f, false);
            }
            return;
        }

        if (!isServer)
        {
            CmdRequestDemoCheckMoveFloor(floorName, spawnPointId);
            return;
        }

        var floor = DungeonManager.Instance.FindFloorByName(floorName);
        if (floor == null)
        {
            Debug.LogError($"{floorName} : 장소 찾을 수 없음");
            return;
        }
        DungeonManager.Instance.MoveFloor(this, floor.guid, spawnPointId, 0, true, true, false, false);
    }

    [Command]
    private void CmdRequestDemoCheckMoveFloor(string floorName, string spawnPointId)
    {
        RequestDemoCheckMoveFloor(floorName, spawnPointId);
    }
    #endregion

    #region Sephirite
    /// <summary>
    /// Shows the rewards of an opened sephirite (or of a level-up) to this player for picking.
    /// </summary>
    public void AcquireSephiriteReward(Sephirite sephirite, LevelController levelController = null)
    {
        if (!isOwned || !sephirite) return;
        UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().OpenSephiriteReward(this, sephirite, levelController);
    }
    #endregion

    #region Reroll dice
    void HookRerollDice(int oldValue, int newValue)
    {
        OnRerollDiceValueChangedClientside?.Invoke(newValue);
    }

    /// <summary>
    /// Adds (or with a negative amount spends) reroll dice; the count never drops below zero.
    /// </summary>
    public void AddDice(int amount)
    {
        if (isServer)
        {
            NetworkrerollDice = Mathf.Max(0, rerollDice + amount);
        }
        else
        {
            CmdAddDice(amount);
        }
    }

    [Command]
    private void CmdAddDice(int amount)
    {
        AddDice(amount);
    }

    /// <summary>
    /// The dice cap was raised in the save: the cap is read again and amount dice are handed out.
    /// </summary>
    public void AddMaxDice(int amount)
    {
        int max = SaveManager.Current.GetInt("MaxRerollDice", maxRerollDice);
        if (isServer)
        {
            AddMaxDiceServerside(max, amount);
        }
        else
        {
            CmdAddMaxDice(max, amount);
        }
    }

    [Command]
    private void CmdAddMaxDice(int max, int amount)
    {
        AddMaxDiceServerside(max, amount);
    }

    [Server]
    private void AddMaxDiceServerside(int max, int amount)
    {
        NetworkmaxRerollDice = max;
        NetworkrerollDice = Mathf.Max(0, rerollDice + amount);
    }
    #endregion

    #region Passive stats
    public int GetPassiveStat(ulong id)
    {
        return passiveStats.TryGetValue(id, out var point) ? point : 0;
    }

    private int UsedPassivePoints
    {
        get
        {
            int used = 0;
            foreach (var pair in passiveStats) used += pair.Value;
            return used;
        }
    }

    /// <summary>
    /// Adds points to one passive. Without ignoreLimit the total stays within maxPassivePoint and a
    /// passive never goes below zero.
    /// </summary>
    [Command]
    public void CmdAddPassiveStat(ulong id, int amount, bool ignoreLimit)
    {
        int current = GetPassiveStat(id);
        int next = current + amount;
        if (!ignoreLimit)
        {
            next = Mathf.Clamp(next, 0, current + Mathf.Max(0, maxPassivePoint - UsedPassivePoints));
        }
        SetPassiveStatServerside(id, next);
    }

    [Command]
    public void CmdResetPassiveStat()
    {
        foreach (var id in new List<ulong>(passiveStats.Keys))
        {
            SetPassiveStatServerside(id, 0);
        }
    }

    [Server]
    public void LoadPassiveStatOnServer(PassiveStatSaveData[] saveData)
    {
        if (saveData == null) return;
        foreach (var data in saveData)
        {
            SetPassiveStatServerside(data.id, data.point);
        }
    }

    /// <summary>
    /// Writes the points of every passive to the local save, where PlayerLocalDataStorage reads
    /// them ("PassivePoint_(id)").
    /// </summary>
    public void SavePassiveStat()
    {
        foreach (var passive in PassiveDatabase.GetAll())
        {
            SaveManager.Current.SetInt("PassivePoint_" + passive.id, GetPassiveStat(passive.id));
        }
        SaveManager.Save();
    }

    /// <summary>
    /// Applies the passive's stats once per point and spawns each perk (at 5, 10 and 20 points)
    /// while the points reach it.
    /// </summary>
    [Server]
    private void SetPassiveStatServerside(ulong id, int point)
    {
        PassiveEntity entity = null;
        foreach (var passive in PassiveDatabase.GetAll())
        {
            if (passive.id == id)
            {
                entity = passive;
                break;
            }
        }

        if (passiveStatusesServerside.TryGetValue(id, out var oldStatuses))
        {
            foreach (var status in oldStatuses)
            {
                status.RemoveStatus();
                status.ClearTarget();
            }
            passiveStatusesServerside.Remove(id);
        }

        if (point <= 0)
        {
            passiveStats.Remove(id);
        }
        else
        {
            passiveStats[id] = point;
        }

        if (!entity) return;

        var statuses = new List<StatusInstance>();
        if (point > 0)
        {
            foreach (var statName in entity.addStats)
            {
                var status = StatusDatabase.CreateStatusEntity(statName);
                if (status == null) continue;
                status.SetValue(status.Value * point);
                status.SetTarget(this);
                status.ApplyStatus(true);
                statuses.Add(status);
            }
        }
        passiveStatusesServerside[id] = statuses;

        GameObject[] perkPrefabs = { entity.lv5PerkPrefab, entity.lv10PerkPrefab, entity.lv20PerkPrefab };
        for (int i = 0; i < PassivePerkPoints.Length; i++)
        {
            var key = (id, PassivePerkPoints[i]);
            bool active = point >= PassivePerkPoints[i] && perkPrefabs[i];
            bool spawned = passivePerkObjectsServerside.TryGetValue(key, out var perk) && perk;

            if (active && !spawned)
            {
                perk = Instantiate(perkPrefabs[i], transform);
                NetworkServer.Spawn(perk, connectionToClient);
                passivePerkObjectsServerside[key] = perk;
                TargetPassivePerkActivated(connectionToClient);
            }
            else if (!active && spawned)
            {
                NetworkServer.Destroy(perk);
                passivePerkObjectsServerside.Remove(key);
            }
        }
    }

    [TargetRpc]
    private void TargetPassivePerkActivated(NetworkConnectionToClient conn)
    {
        OnPassivePerkActivatedClientside?.Invoke();
    }
    #endregion

    #region Hard mode
    /// <summary>
    /// Applies one received hard mode reward, named by its guid: passive points raise the cap,
    /// a status reward ("ID/value") is applied for good.
    /// </summary>
    [Server]
    public void ServerReceiveHardModeReward(string rewardGuid)
    {
        foreach (var reward in HardModeDatebase.FindAllReward())
        {
            if (reward.guid != rewardGuid) continue;

            switch (reward.rewardType)
            {
                case EHardModeRewardType.PassivePoint:
                    NetworkmaxPassivePoint = maxPassivePoint + reward.rewardPassivePoint;
                    break;
                case EHardModeRewardType.StatueInstance:
                    var status = StatusDatabase.CreateStatusEntity(reward.status);
                    if (status != null)
                    {
                        status.SetTarget(this);
                        status.ApplyStatus(true);
                    }
                    break;
            }
            return;
        }
        Debug.LogError($"하드모드 보상 찾을 수 없음 : {rewardGuid}");
    }
    #endregion

    #region Statistics
    /// <summary>
    /// Damage dealt by this player (or a unit it leads) is summed per damage id and element, for
    /// the run and for the current location.
    /// </summary>
    private void RecordDealServerside(UnitAvatar victim, DamageInstance damage)
    {
        if (damage == null || damage.damageResult <= 0 || damage.isSystemDamage) return;

        var origin = damage.origin as UnitAvatar;
        if (!origin || (origin != this && origin.Leader != this)) return;

        var key = new DamageKey(damage.id, damage.elementalType);
        dealsStatistics[key] = dealsStatistics.GetValueOrDefault(key) + damage.damageResult;
        dealsStatistics_LastLocation[key] = dealsStatistics_LastLocation.GetValueOrDefault(key) + damage.damageResult;
    }

    public override void AddReceivedDamage(float damage)
    {
        base.AddReceivedDamage(damage);
        receivedDamage_LastLocation += damage;
    }

    public override void AddReceivedShieldDamage(float damage)
    {
        base.AddReceivedShieldDamage(damage);
        receivedShieldDamage_LastLocation += damage;
    }
    #endregion
}
