using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The run's dungeon, spawned by the network manager before NewGame. LoadDungeon builds (or reloads
/// from the run save) the floors of every stage of the chosen chapter; MoveFloor brings a player to a
/// floor, creating and generating the floor object when nobody stands on it yet. It also keeps the
/// run-wide tables: dungeon environment values, hard mode effects, per-item global stats and each
/// player's floor.
/// </summary>
public class DungeonManager : NetworkBehaviour
{
    public static DungeonManager Instance { get; private set; }

    /// <summary>
    /// Early access phase of this build. The build is past every phase, so the early access popups
    /// (shown for phases at or above this) stay closed.
    /// </summary>
    public static int EAPhase = int.MaxValue;

    /// <summary>Where a player's shared cursor is shown (PlayerLocalDataStorage.cursorLocation).</summary>
    public enum ECursorLocation
    {
        None = 0,
        Panel = 1,
        WorldMap = 2,
    }

    /// <summary>World distance between floor objects, so that floors never overlap.</summary>
    [Header("Floors")]
    public float floorSpacing = 500f;
    public float generationTimeout = 30f;

    [Header("Prefabs")]
    public CharacterBuff crimeDebuff;
    public List<AvatarSpawn_Apperance> apperanceDatas = new();
    public List<GameObject> travelerPrefabs = new();
    public GameObject chainLightningFxPrefab;
    public float chainLightningRange = 5f;

    [Header("Run")]
    [SyncVar] public int raceId = -1;
    [SyncVar] public string hostName = "";
    [SyncVar] public int victoryType;
    [SyncVar] public int lobbyCreatedPhase;
    [SyncVar] public ulong lobbyCreatedSteamId;
    [SyncVar(hook = nameof(HookDayTime))] public float dayTime = 0.5f;

    /// <summary>A synced table of named integers; a missing name reads as the fallback.</summary>
    public class ValueTable : SyncDictionary<string, int>
    {
        public int GetValueOrDefault(string key, int fallback = 0)
        {
            return key != null && TryGetValue(key, out int value) ? value : fallback;
        }
    }

    public readonly ValueTable dungeonEnvironment = new();
    public readonly ValueTable hardModeEnvironment = new();
    public readonly ValueTable hardModeShardLevels = new();
    public readonly SyncDictionary<string, string> globalItemStatTable = new();
    public readonly SyncDictionary<uint, string> eachPlayersPosition = new();
    public readonly SyncDictionary<string, FloorData> generatedFloors = new();
    public readonly SyncList<string> sortedStages = new();
    public readonly SyncDictionary<uint, bool> bossSkipVotes = new();

    public System.Random playerSeedRand { get; private set; } = new System.Random();
    public float playedRealtimeClientside { get; private set; }
    public bool IsHostTraveling { get; private set; }

    /// <summary>A run is under way once a player went into the dungeon (the IsInDungeon environment).</summary>
    public bool isRunStarted => dungeonEnvironment.GetValueOrDefault("IsInDungeon", 0) != 0;

    private readonly Dictionary<string, StageEntity> stages = new();
    private readonly Dictionary<uint, Coroutine> travels = new();
    private bool hostRequestedLeave;
    private readonly Collider2D[] chainLightningResults = new Collider2D[64];

    public int NetworkraceId { get => raceId; set => GeneratedSyncVarSetter(value, ref raceId, 1uL, null); }
    public string NetworkhostName { get => hostName; set => GeneratedSyncVarSetter(value, ref hostName, 2uL, null); }
    public int NetworkvictoryType { get => victoryType; set => GeneratedSyncVarSetter(value, ref victoryType, 4uL, null); }
    public int NetworklobbyCreatedPhase { get => lobbyCreatedPhase; set => GeneratedSyncVarSetter(value, ref lobbyCreatedPhase, 8uL, null); }
    public ulong NetworklobbyCreatedSteamId { get => lobbyCreatedSteamId; set => GeneratedSyncVarSetter(value, ref lobbyCreatedSteamId, 16uL, null); }

    private void Awake()
    {
        Instance = this;
        // Late joiners are refused while the run is in the dungeon, and let in again once it is back in town.
        dungeonEnvironment.Callback += (op, key, value) => BratavexNetworkAuthenticator.AccessDeny_InDungeon = isRunStarted;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void Update()
    {
        // Play time counts only on floors that count it (not in the town or menus).
        if (GameCamera.Instance && GameCamera.Instance.CurrentSeeingFloor && GameCamera.Instance.CurrentSeeingFloor.isCalPlayTimeFloor)
        {
            playedRealtimeClientside += Time.unscaledDeltaTime;
        }

        if (isServer && hostRequestedLeave)
        {
            // Everybody voted to leave: the run restarts.
            bool all = PlayerSpawner.MultiplayerList.Count > 0;
            foreach (var p in PlayerSpawner.MultiplayerList)
            {
                if (p && !p.LocalDataStorage.readyToLeave) all = false;
            }
            if (all)
            {
                hostRequestedLeave = false;
                (NetworkManager.singleton as BratavexNetworkManager).RestartGame();
            }
        }
    }

    #region Dungeon
    /// <summary>
    /// Builds the dungeon of the chapter stored in the run (CurrentGame) from the run seed. A run
    /// that already generated its floors reloads them from the save, so saved floor guids stay valid.
    /// </summary>
    [Server]
    public void LoadDungeon()
    {
        foreach (var floor in FloorGenerator.FloorGenerators.ToArray())
        {
            if (floor) DestroyFloor(floor);
        }
        generatedFloors.Clear();
        eachPlayersPosition.Clear();
        sortedStages.Clear();
        stages.Clear();
        dungeonEnvironment.Clear();
        bossSkipVotes.Clear();
        playedRealtimeClientside = 0f;
        NetworkvictoryType = 0;

        var run = SaveManager.CurrentRun;
        NetworkraceId = run.GetInt("CurrentGame", 6);
        int seed = run.GetInt("Seed", 0);
        playerSeedRand = new System.Random(seed);

        var race = RaceDatabase.FindById(raceId);
        if (race == null)
        {
            Debug.LogError($"DungeonManager : race {raceId} not found");
            return;
        }

        var stageList = new List<StageEntity>();
        if (race.lobbyStage) stageList.Add(race.lobbyStage);
        stageList.AddRange(race.stages.Where(s => s));
        stageList.AddRange(race.sideStages.Where(s => s));
        foreach (var stage in stageList)
        {
            if (stages.ContainsKey(stage.name)) continue;
            stages[stage.name] = stage;
            sortedStages.Add(stage.name);
        }

        var savedEnvironment = run.GetString("DungeonEnvironment", "");
        if (!string.IsNullOrEmpty(savedEnvironment))
        {
            foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, int>>(savedEnvironment))
                dungeonEnvironment[kv.Key] = kv.Value;
        }

        var savedFloors = run.GetString("GeneratedFloors", "");
        if (!string.IsNullOrEmpty(savedFloors))
        {
            foreach (var floor in JsonConvert.DeserializeObject<List<FloorData>>(savedFloors))
                generatedFloors[floor.guid] = floor;
        }
        else
        {
            var stageSeedRand = new System.Random(seed);
            int order = 0;
            foreach (var stage in stageList)
            {
                foreach (var floor in stage.GenerateStage(this, stageSeedRand.Next(), order, true, true, race.enhancedDisturbance))
                {
                    generatedFloors[floor.guid] = floor;
                }
                order++;
            }
            SaveDungeonToRun();
        }

        if (race.startsWithFixedTime) SetTime(race.fixedTime);
    }

    /// <summary>Writes the floors, the environment and the global item stats into the run save.</summary>
    private void SaveDungeonToRun()
    {
        var run = SaveManager.CurrentRun;
        run.SetString("GeneratedFloors", JsonConvert.SerializeObject(generatedFloors.Values.ToList()));
        run.SetString("DungeonEnvironment", JsonConvert.SerializeObject(dungeonEnvironment.ToDictionary(kv => kv.Key, kv => kv.Value)));
        int i = 0;
        foreach (var kv in globalItemStatTable)
        {
            run.SetString($"GlobalItemStatCount{i}_Key", kv.Key);
            run.SetString($"GlobalItemStatCount{i}_Value", kv.Value);
            i++;
        }
        run.SetInt("GlobalItemStatCount", i);
    }

    public StageEntity FindStage(string stageName)
    {
        if (stageName != null && stages.TryGetValue(stageName, out var stage)) return stage;
        return null;
    }

    /// <summary>The first generated floor made from the prefab of that name, or null.</summary>
    public FloorData FindFloorByName(string floorName)
    {
        return generatedFloors.Values.FirstOrDefault(f => f.name == floorName);
    }

    /// <summary>The floors of a stage in generation order (globalX).</summary>
    public List<FloorData> GetAllFloorInStage(string stageName)
    {
        return generatedFloors.Values.Where(f => f.stageName == stageName).OrderBy(f => f.globalX).ToList();
    }

    public AvatarSpawn_Apperance FindApperanceData(string apperanceName)
    {
        return apperanceDatas.Find(a => a && a.name == apperanceName);
    }

    public void AddEnvironment(string id, int value)
    {
        bool wasRunStarted = isRunStarted;
        dungeonEnvironment[id] = value;
        // The run goes into the dungeon: each player's dimension pocket comes in with it.
        if (!wasRunStarted && isRunStarted)
        {
            foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
            {
                if (spawner) spawner.AddDimensionPocketItemsOnServer(spawner.LocalDataStorage.dimensionPocketItem.ToArray());
            }
        }
    }

    /// <summary>Time of day on a 0 to 1 scale, shown by the camera's day cycle.</summary>
    public void SetTime(float time)
    {
        // Applied even when the value is unchanged, so a camera made since then picks it up.
        float old = dayTime;
        dayTime = Mathf.Repeat(time, 1f);
        HookDayTime(old, dayTime);
    }

    void HookDayTime(float oldValue, float newValue)
    {
        if (GameCamera.Instance && GameCamera.Instance.sunAndMoon && GameCamera.Instance.sunAndMoon.dayCycle)
            GameCamera.Instance.sunAndMoon.dayCycle.SetCurTime(newValue);
    }
    #endregion

    #region Floors
    /// <summary>
    /// Moves a player to a floor: the player goes behind the loading screen, the floor object is
    /// created and generated if needed, the player is put on the spawn point and enters the floor.
    /// The floor it leaves is removed when nobody is left on it, unless keepPrevFloor.
    /// A move already under way for that player is replaced only when forceMove is set.
    /// </summary>
    [Server]
    public void MoveFloor(PlayerAvatar player, string floorGuid, string spawnPointId, int loadingScreen = 0, bool recordHistory = true, bool allowSave = true, bool keepPrevFloor = false, bool forceMove = false)
    {
        if (!player || string.IsNullOrEmpty(floorGuid) || !generatedFloors.ContainsKey(floorGuid))
        {
            Debug.LogError($"MoveFloor : unknown floor {floorGuid}");
            return;
        }
        uint id = player.netId;
        if (travels.TryGetValue(id, out var running))
        {
            if (!forceMove) return;
            if (running != null) StopCoroutine(running);
        }
        player.PrepareTravel(loadingScreen);
        // The entry is made before the start, since a floor that is ready lets the move finish
        // (and remove the entry) at once.
        travels[id] = null;
        var travel = StartCoroutine(MoveFloorCoroutine(player, floorGuid, spawnPointId, recordHistory, allowSave, keepPrevFloor));
        if (travels.ContainsKey(id)) travels[id] = travel;
    }

    private IEnumerator MoveFloorCoroutine(PlayerAvatar player, string floorGuid, string spawnPointId, bool recordHistory, bool allowSave, bool keepPrevFloor)
    {
        bool isHost = player.isLocalPlayer;
        if (isHost) IsHostTraveling = true;
        uint id = player.netId;
        eachPlayersPosition.TryGetValue(id, out string prevGuid);

        var data = generatedFloors[floorGuid];
        var floor = FloorGenerator.FindByGuid(floorGuid) ?? CreateFloor(data);
        if (floor)
        {
            float waited = 0f;
            while (floor && !floor.GenerateSuccess && waited < generationTimeout)
            {
                waited += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        if (player && floor)
        {
            var point = floor.FindSpawnPoint(spawnPointId) ?? floor.FindSpawnPoint("FLOORSTARTING");
            Vector3 position = point ? point.SpawnPoint : floor.transform.position + (Vector3)floor.Center;
            player.ReqSetPosition(position, true);

            eachPlayersPosition[id] = floorGuid;
            player.EnterFloor(floorGuid, recordHistory);

            if (!keepPrevFloor && !string.IsNullOrEmpty(prevGuid) && prevGuid != floorGuid && !eachPlayersPosition.Values.Contains(prevGuid))
            {
                var prev = FloorGenerator.FindByGuid(prevGuid);
                if (prev) DestroyFloor(prev);
            }

            if (allowSave)
            {
                // A frame later: a player who spawns with this move loads its session after asking for it
                // (PlayerSpawner.Initialize), and each player's session is saved with the run.
                yield return null;
                SaveManager.CurrentRun.SetString("LastFloorGuid", floorGuid);
                foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
                    if (spawner) spawner.SaveCurrentSessionData();
                SaveDungeonToRun();
                SaveManager.Save(false, true);
            }
        }
        else
        {
            Debug.LogError($"MoveFloor : floor {data.name} could not be made");
            // The player stays where it was, without the loading screen.
            if (player) player.NetworkloadingScreenType = -1;
        }

        if (isHost) IsHostTraveling = false;
        travels.Remove(id);
    }

    /// <summary>Instantiates the floor prefab of the data at its own place in the world and spawns it.</summary>
    private FloorGenerator CreateFloor(FloorData data)
    {
        GameObject prefab = NetworkManager.singleton.spawnPrefabs.Find(p => p && p.TryGetComponent<NetworkIdentity>(out var ni) && ni.assetId == data.prefabAssetId);
        if (!prefab) return null;

        var position = new Vector3(data.globalX * floorSpacing, -data.globalY * floorSpacing, 0f);
        var obj = Instantiate(prefab, position, Quaternion.identity);
        obj.name = data.name;
        var floor = obj.GetComponent<FloorGenerator>();
        floor.Connect(data, data.seed, data.luckyType, data.pdType);
        floor.requestGeneration = true;
        NetworkServer.Spawn(obj);
        return floor;
    }

    private void DestroyFloor(FloorGenerator floor)
    {
        foreach (var obj in floor.floorRelatedNetworkObjects)
        {
            if (obj) NetworkServer.Destroy(obj);
        }
        floor.floorRelatedNetworkObjects.Clear();
        NetworkServer.Destroy(floor.gameObject);
    }

    /// <summary>Spawns a random traveller at the position, on the floor's object list.</summary>
    [Server]
    public void SpawnTravelers(FloorGenerator floor, Vector3 position)
    {
        if (travelerPrefabs.Count == 0) return;
        var random = new System.Random(floor.seed);
        var obj = Instantiate(travelerPrefabs[random.Next(travelerPrefabs.Count)], position, Quaternion.identity);
        NetworkServer.Spawn(obj);
        floor.floorRelatedNetworkObjects.Add(obj);
    }

    public void FoundHiddenRoom()
    {
        SaveManager.Current.SetInt("FoundHiddenRoomCount", SaveManager.Current.GetInt("FoundHiddenRoomCount", 0) + 1);
    }
    #endregion

    #region Hard mode
    /// <summary>
    /// The hard mode stage of the run: for each active shard, the steps of its levels reached
    /// (stepIncreasePerLevel[0..level-1]), summed.
    /// </summary>
    public int CalculateCurrentHardModePoints()
    {
        int points = 0;
        foreach (var kv in hardModeShardLevels)
        {
            var shard = HardModeDatebase.Find(kv.Key);
            if (shard == null) continue;
            points += shard.stepIncreasePerLevel.Take(kv.Value).Sum();
        }
        return points;
    }

    /// <summary>
    /// Extra monster defense of a stage in hard mode: the DEFENSE effect per stage of the chapter,
    /// so later stages get more.
    /// </summary>
    public int GetHardModeDefense(string stageName)
    {
        int perStage = hardModeEnvironment.GetValueOrDefault("DEFENSE", 0);
        int order = sortedStages.IndexOf(stageName);
        return perStage * (order + 1);
    }
    #endregion

    #region Items
    public string GetGlobalItemStatValue(int instanceId, string statKey)
    {
        return globalItemStatTable.TryGetValue($"{instanceId}_{statKey}", out var value) ? value : "";
    }

    /// <summary>An item brought by a player from outside the run: it belongs to that player and cannot be sold.</summary>
    [Server]
    public void BoundOnServer(int instanceId, int playerIdx)
    {
        globalItemStatTable[$"{instanceId}_OwnRestriction"] = "1";
        globalItemStatTable[$"{instanceId}_OwnPlayer"] = playerIdx.ToString();
    }

    [Server]
    public void UnboundOnServer(int instanceId)
    {
        globalItemStatTable.Remove($"{instanceId}_OwnRestriction");
        globalItemStatTable.Remove($"{instanceId}_OwnPlayer");
    }
    #endregion

    #region Combat
    /// <summary>
    /// Lightning jumps up to count times from the origin unit to the nearest hostile unit not hit
    /// yet within range, dealing the damage to each.
    /// </summary>
    [Server]
    public void CreateChainLightning(int count, string damageId, float damage, UnitAvatar owner, UnitAvatar origin)
    {
        if (!owner || !origin) return;
        long hostile = owner.GetHostileFactionLayers(EDamageFromType.Magic);
        var hit = new HashSet<UnitAvatar> { origin };
        Vector3 from = origin.transform.position;
        for (int i = 0; i < count; i++)
        {
            UnitAvatar next = null;
            float best = float.MaxValue;
            int found = Physics2D.OverlapCircleNonAlloc(from, chainLightningRange, chainLightningResults);
            for (int c = 0; c < found; c++)
            {
                var col = chainLightningResults[c];
                var unit = col.GetComponentInParent<UnitAvatar>();
                if (!unit || unit.IsDead || hit.Contains(unit) || !CombatManager.ContainsAttackableFaction(hostile, unit.faction)) continue;
                float d = (unit.transform.position - from).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    next = unit;
                }
            }
            if (!next) break;
            hit.Add(next);
            Vector3 to = next.transform.position;
            next.ApplyDamage(DamageInstance.GetDamage(owner, damageId, to, hostile, damage, EDamageType.ElementalEffectDamage, EDamageFromType.Magic, (to - from).normalized, 0, 0f));
            RpcChainLightning(from, to);
            from = to;
        }
    }

    [ClientRpc]
    private void RpcChainLightning(Vector3 from, Vector3 to)
    {
        if (!chainLightningFxPrefab) return;
        var fx = Instantiate(chainLightningFxPrefab, (from + to) * 0.5f, Quaternion.Euler(0f, 0f, BratavexUtility.GetAngleFromVector(to - from)));
        Destroy(fx, 1f);
    }

    /// <summary>Every client shows the hit effect and sound of the bullet prefab.</summary>
    [Server]
    public void BroadcastAttackBullet(uint ownerNetId, bool canBeTransparentOnMultiplayer, string prefabName, Vector3 position, float angle, int bodyMaterial)
    {
        RpcAttackBullet(ownerNetId, canBeTransparentOnMultiplayer, prefabName, position, angle, bodyMaterial);
    }

    [ClientRpc]
    private void RpcAttackBullet(uint ownerNetId, bool canBeTransparentOnMultiplayer, string prefabName, Vector3 position, float angle, int bodyMaterial)
    {
        var bullet = FindSpawnPrefab<Bullet>(prefabName);
        if (!bullet) return;
        if (!bullet.attackSucceededSoundEvent.IsNull)
            FMODUnity.RuntimeManager.PlayOneShot(bullet.attackSucceededSoundEvent, position);
        if (bullet.attackSucceededFxPrefab)
        {
            var fx = SpriteFx.Pool.Spawn(bullet.attackSucceededFxPrefab, position, null);
            float error = Random.Range(-bullet.attackSucceededFxAngleError, bullet.attackSucceededFxAngleError);
            fx.transform.eulerAngles = new Vector3(0f, 0f, angle + bullet.attackSucceededFxAngleOffset + error);
        }
    }

    /// <summary>Every client shows the destroy effect of the bullet prefab.</summary>
    [Server]
    public void BroadcastDestroyBullet(uint ownerNetId, bool canBeTransparentOnMultiplayer, string prefabName, Vector3 position, float height, float angle)
    {
        RpcDestroyBullet(ownerNetId, canBeTransparentOnMultiplayer, prefabName, position, height, angle);
    }

    [ClientRpc]
    private void RpcDestroyBullet(uint ownerNetId, bool canBeTransparentOnMultiplayer, string prefabName, Vector3 position, float height, float angle)
    {
        var bullet = FindSpawnPrefab<Bullet>(prefabName);
        if (bullet && bullet.DestroyModule)
            bullet.DestroyModule.CreateDestroyVisualOnClient(ownerNetId, canBeTransparentOnMultiplayer, position, height, angle);
    }

    private static T FindSpawnPrefab<T>(string prefabName) where T : Component
    {
        var prefab = NetworkManager.singleton ? NetworkManager.singleton.spawnPrefabs.Find(p => p && p.name == prefabName) : null;
        return prefab ? prefab.GetComponent<T>() : null;
    }

    /// <summary>A Chintamani saved the unit from death: every client sees the flash over it.</summary>
    [ClientRpc]
    public void RpcBroadcastChintamani(UnitAvatar avatar)
    {
        if (!avatar) return;
        if (GameLogWriter.Instance)
            GameLogWriter.Instance.WriteLog(avatar.Name + " : Chintamani", Color.yellow);
        if (UIManager.Instance)
            UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 0.6f, 0.3f), 1, EFlashScreenTImeType.SCALED);
    }

    /// <summary>
    /// A named character (NPC) killed by a player is a crime: the run's crime count rises and the
    /// killer carries one more crime debuff.
    /// </summary>
    [Server]
    public void NPCDeadCheckServerside(UnitAI_NewBasic ai, DamageInstance damage)
    {
        if (!ai || string.IsNullOrEmpty(ai.socialID) || damage == null) return;
        var killer = damage.origin as PlayerAvatar;
        if (!killer) return;
        SaveManager.CurrentRun.SetInt("CrimeCount", SaveManager.CurrentRun.GetInt("CrimeCount", 0) + 1);
        if (crimeDebuff) killer.ApplyBuff(crimeDebuff, 1f);
    }

    [Server]
    public void ClearBossSkipVote()
    {
        bossSkipVotes.Clear();
    }

    /// <summary>The host voted to leave the game over screen; the run restarts once everybody has.</summary>
    [Server]
    public void RequestLeaveOnHost()
    {
        hostRequestedLeave = true;
    }
    #endregion

    #region Log
    public void Chat(PlayerAvatar sender, string senderName, string message)
    {
        if (string.IsNullOrWhiteSpace(message)) return;
        if (isServer) RpcChat(senderName, message);
        else CmdChat(senderName, message);
    }

    [Command(requiresAuthority = false)]
    private void CmdChat(string senderName, string message)
    {
        RpcChat(senderName, message);
    }

    [ClientRpc]
    private void RpcChat(string senderName, string message)
    {
        if (GameLogWriter.Instance) GameLogWriter.Instance.WriteLog($"{senderName} : {message}", Color.white);
    }

    public void ChoiceLog(string speakerName, string choiceKey)
    {
        Debug.Log($"Choice : {speakerName} -> {choiceKey}");
    }
    #endregion
}
