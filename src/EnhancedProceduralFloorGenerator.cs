/*
 * Builds a dungeon floor on a grid of cells, each 26 by 18 tiles, from baked room presets, then
 * paints its tilemaps, doors, props, monster spawners and minimap textures. GenerateInner drives
 * the whole build as a coroutine. LoadAllRoomPresetData first sorts presets into lists keyed by
 * attach direction or by tag level. The layout then grows from the open passage records in
 * passageDataList: CreateRoomInstance and the road step add cells, and SetRoomPassage keeps the
 * passage bitmasks of touching cells in agreement. When every quota is met, loose passages are
 * closed and dead-end roads pruned, and DrawRoomInstance renders each room and road. Hidden rooms
 * stay sealed until a server-spawned trigger calls RpcOpenHiddenRoom, which digs the wall open on
 * every client.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using FMODUnity;
using Mirror;
using System;
using static ProceduralFloorMetadataBaker;

/// <summary>
/// Generation state lives in fields that GenerateInner clears at the start of each attempt. Update,
/// FindRoom, the map UI and the hidden-room RPC read whatever the last successful attempt left in
/// them.
/// </summary>
public class EnhancedProceduralFloorGenerator : TileFloorGenerator
{
    public override bool ExplorationActivated => true;

    /// <summary>
    /// The candidates that GetFloorNodePrefab chooses from; when the array is empty that method
    /// returns null.
    /// </summary>
    [Header("Node")]
    public GameObject[] floorNodePrefabs = new GameObject[0];

    /// <summary>
    /// The number of monster rooms that get the weak spawn pool with ambush turned off. The rooms
    /// are drawn at random from roomList, and only rooms whose preset has spawnMonster set count
    /// toward it.
    /// </summary>
    [Header("Rules")]
    public int weakCombatRoomCount = 2;
    /// <summary>
    /// The number of untagged combat rooms the layout must contain. LoadAllRoomPresetData lowers it
    /// to the number of combat presets it finds, and the lowered value stays on the component for
    /// later floors.
    /// </summary>
    public int combatRoomCount = 4;
    /// <summary>
    /// Read only by CheckRoadRoomCreateChance, together with roadRoomCreateChance.
    /// </summary>
    public float roadRoomCreateRatio = 0f;
    public int roadRoomCreateChance = 3;
    /// <summary>
    /// The number of dead ends the layout loop tolerates. Each time no open passage can take a
    /// room, the counter rises and a road cell is laid; once the counter exceeds this value, the
    /// attempt is given up. With the default of 2, the first two dead ends get road cells and the
    /// third restarts generation.
    /// </summary>
    public int roomCreateErrorChance = 2;
    /// <summary>
    /// Pairs a preset tag with a target room level. CheckTag returns the first entry whose tag
    /// matches, and tagged presets are attached only to passages owned by rooms at that level.
    /// </summary>
    public List<TagData> tagOptions = new List<TagData>();
    /// <summary>
    /// On the server, when the floor's stage is found, weakMonsterSpawnPool and monsterSpawnPool
    /// are replaced by data the stage generates before any spawner is filled.
    /// </summary>
    public MonsterSpawnPhases[] weakMonsterSpawnPool = new MonsterSpawnPhases[0];
    public MonsterSpawnPhases[] demonMonsterSpawnPool = new MonsterSpawnPhases[0];
    public MonsterSpawnPhases[] monsterSpawnPool = new MonsterSpawnPhases[0];
    /// <summary>
    /// Only the faction names of these entries are read here; they are collected into
    /// cachedElitePoolFactions after the tilemaps are placed.
    /// </summary>
    public AvatarSpawnEntity[] eliteMonsterSpawnPool = new AvatarSpawnEntity[0];
    /// <summary>
    /// Flat bonuses added on top of the stage bonuses to every random spawner and battle zone this
    /// generator sets up.
    /// </summary>
    [Header("Random Monster Spawn")]
    public int expBonus = 0;
    public float additionalHPPercent = 0;
    public float additionalAtkPercent = 0;
    public int additionalDefense = 0;

    List<string> cachedWeakPoolFactions = new List<string>();
    /// <summary>
    /// The distinct faction names in eliteMonsterSpawnPool, rebuilt on every generation.
    /// </summary>
    List<string> cachedElitePoolFactions = new List<string>();

    /// <summary>
    /// roomInstances keys each room or road by its anchor cell only, which is the bottom-left cell.
    /// roomsByPosition keys every cell a room or road covers, so a 2x2 room appears under four
    /// keys. roadsByPosition holds only road cells. Update, FindRoom and pruning read
    /// roomInstances, while fit and neighbour tests read roomsByPosition.
    /// </summary>
    [Header("Generated")]
    Dictionary<Vector2Int, TileBasedRoomInstance> roomInstances = new Dictionary<Vector2Int, TileBasedRoomInstance>();
    readonly Dictionary<Vector2Int, TileBasedRoomInstance> roomsByPosition = new Dictionary<Vector2Int, TileBasedRoomInstance>();
    readonly Dictionary<Vector2Int, TileBasedRoomInstance> roadsByPosition = new Dictionary<Vector2Int, TileBasedRoomInstance>();
    /// <summary>
    /// Rooms and roads in creation order. Each id is the list's count at creation, and drawing and
    /// monster setup walk these lists in that order.
    /// </summary>
    readonly List<TileBasedRoomInstance> roomList = new List<TileBasedRoomInstance>();
    readonly List<TileBasedRoomInstance> roadList = new List<TileBasedRoomInstance>();

    /// <summary>
    /// passageDataList holds the passages still open and waiting for a neighbour.
    /// passageDataList_Saved keeps every record added in this attempt, including removed ones, so
    /// dead-end pruning can still find a neighbour's passage index. passageDataListByLevel groups
    /// the open records by the room level of the cell that owns them.
    /// </summary>
    [Header("Passage Data")]
    readonly List<PassageData> passageDataList = new List<PassageData>();
    readonly List<PassageData> passageDataList_Saved = new List<PassageData>();
    readonly Dictionary<int, List<PassageData>> passageDataListByLevel = new Dictionary<int, List<PassageData>>();
    /// <summary>
    /// One open side of a placed cell. pos is the owning cell and dir the world direction it faces
    /// (0 up, 1 right, 2 down, 3 left, as GetNextPos reads it). passageIndex is the opening's index
    /// in the owner's preset and bitmask. isFromRoad marks records made by road cells, which hidden
    /// rooms never attach to.
    /// </summary>
    class PassageData
    {
        public Vector2Int pos;
        public int dir;
        public int passageIndex;

        public bool isFromRoad;
    }

    /// <summary>
    /// An inspector entry for tagOptions.
    /// </summary>
    [Serializable]
    public struct TagData
    {
        public string tag;
        public int targetLevel;
    }

    /// <summary>
    /// doorPrefab_H is spawned for openings facing up or down, and doorPrefab_V for openings facing
    /// left or right.
    /// </summary>
    [Header("Passage Door")]
    public RoomDoor doorPrefab_H;
    public RoomDoor doorPrefab_V;

    /// <summary>
    /// The sound and system message that RpcOpenHiddenRoom plays when a hidden entrance breaks.
    /// </summary>
    [Header("Hidden")]
    public EventReference foundHiddenRoomSound;
    public LocalizedString foundHiddenRoomSystemMessage = new LocalizedString("UI_SystemMessage_FoundHiddenRoom");
    /// <summary>
    /// The five hidden lists are parallel and indexed by hidden room: the hidden room itself, the
    /// room it attached to, the passage index on each side, and the wall column chosen for digging.
    /// The trigger collider carries that index back to RpcOpenHiddenRoom.
    /// </summary>
    List<TileBasedRoomInstance> hiddenRoomInstances = new List<TileBasedRoomInstance>();
    List<TileBasedRoomInstance> hiddenRoomConnectRoomInstances = new List<TileBasedRoomInstance>();
    List<int> hiddenRoomPassageIndexs = new List<int>();
    List<int> hiddenRoomConnectPassageIndexs = new List<int>();
    List<int> hiddenRoomDiggingIndexs = new List<int>();

    [Header("Loaded and Calculated Presets")]
    public string presetDirectory_Entrance = "Moleland_Common/Entrance";
    public string presetDirectory_Entrance_Exp = "Moleland_Common/Entrance_EXP";
    public string presetDirectory_Exit = "Moleland_Common/Exit";
    public string presetDirectory_Essential = "Moleland_Common/Essential";
    public string presetDirectory_Random = "Moleland_Common/Random";
    public string presetDirectory_Lucky = "Moleland_Common/Lucky";
    public string presetDirectory_Merchant = "Moleland_Common/Merchant";
    public string presetDirectory_Traveler = "Moleland_Common/Traveler";
    public string presetDirectory_Combat = "Moleland_Common/Combat";
    public string presetDirectory_Event = "Moleland_Common/Event";
    public string presetDirectory_PocketDimension = "Moleland_Common/PocketDimension";
    public string[] presetDirectory_Hidden = new string[] { "Moleland_Common/Hidden0" };
    public string presetDirectory_Road = "Moleland_Common/Road";
    /// <summary>
    /// Quotas set by LoadAllRoomPresetData: the untagged and tagged counts of essential and hidden
    /// rooms, and whether the chosen exit and event presets are tagged. GenerateInner compares its
    /// placement counters against these to decide when a layout is complete.
    /// </summary>
    int essentialRoomCount = 0;
    int essentialRoomCountByTaged = 0;
    int hiddenRoomCount = 0;
    int hiddenRoomCountByTaged = 0;
    bool isTagedEventRoom;
    bool isTagedExitRoom;
    /// <summary>
    /// The entrance list is flat because the entrance is always placed at cell (0,0) with no
    /// passage to match.
    /// </summary>
    List<PresetData> entrancePresetList = new List<PresetData>();
    /// <summary>
    /// Untagged presets keyed by the direction of the existing open passage they can attach to,
    /// with keys 0 to 3 created on every load. A preset with several openings appears once per
    /// opening.
    /// </summary>
    Dictionary<int, List<PresetData>> exitPresetListByPassageDir = new Dictionary<int, List<PresetData>>();
    Dictionary<int, List<PresetData>> combatPresetListByPassageDir = new Dictionary<int, List<PresetData>>();
    Dictionary<int, List<PresetData>> essentialPresetListByPassageDir = new Dictionary<int, List<PresetData>>();
    Dictionary<int, List<PresetData>> eventPresetListByPassageDir = new Dictionary<int, List<PresetData>>();
    Dictionary<int, List<PresetData>> hiddenPresetListByPassageDir = new Dictionary<int, List<PresetData>>();

    /// <summary>
    /// Tagged presets keyed first by target room level and then by attach direction 0 to 3.
    /// </summary>
    Dictionary<int, Dictionary<int, List<PresetData>>> exitPresetListByTaged = new Dictionary<int, Dictionary<int, List<PresetData>>>();
    Dictionary<int, Dictionary<int, List<PresetData>>> essentialPresetListByTaged = new Dictionary<int, Dictionary<int, List<PresetData>>>();
    Dictionary<int, Dictionary<int, List<PresetData>>> eventPresetListByTaged = new Dictionary<int, Dictionary<int, List<PresetData>>>();
    Dictionary<int, Dictionary<int, List<PresetData>>> hiddenPresetListByTaged = new Dictionary<int, Dictionary<int, List<PresetData>>>();

    /// <summary>
    /// Road presets keyed by their full opening bitmask, as built in LoadRoomPresetData.
    /// registeredRooms lists every accepted preset by purpose; GenerateInner reads it to learn
    /// whether any event or exit preset was loaded.
    /// </summary>
    Dictionary<int, List<TestRoomMetadata>> roadPresetListByPassage = new Dictionary<int, List<TestRoomMetadata>>();
    Dictionary<ERoomPurpose, List<TestRoomMetadata>> registeredRooms = new Dictionary<ERoomPurpose, List<TestRoomMetadata>>();

    /// <summary>
    /// One way to attach a preset. passageIndex is the opening used, size is the footprint in
    /// cells, offset is the cell inside the footprint that holds that opening, and passage is the
    /// preset's full opening bitmask. The same metadata gets one PresetData per opening, so
    /// removing a used room matches on metadata to drop all of them at once.
    /// </summary>
    class PresetData
    {
        public Vector2Int size, offset;
        public TestRoomMetadata metadata;
        public int passage;
        public int passageIndex;
        public ERoomPurpose purpose;

        public PresetData(int passageIndex, Vector2Int size, Vector2Int offset, int passage, ERoomPurpose purpose, TestRoomMetadata metadata)
        {
            this.passageIndex = passageIndex;
            this.size = size;
            this.offset = offset;
            this.passage = passage;
            this.purpose = purpose;
            this.metadata = metadata;
        }
    }

    /// <summary>
    /// Sets the interval of the server's reveal check in Update.
    /// </summary>
    private Timer areaRevealTimer = new Timer(0.33f);

    /// <summary>
    /// The doors spawned for each room by DrawRoomInstance on the server; they are handed to that
    /// room's random spawner so the spawner can work with them.
    /// </summary>
    Dictionary<TileBasedRoomInstance, List<RoomDoor>> roomDoors = new Dictionary<TileBasedRoomInstance, List<RoomDoor>>();

    /// <summary>
    /// Minimap data for each drawn room or road, filled by DrawRoomInstance and given a difficulty
    /// and monster index during spawner setup. managedTextures owns the runtime textures made for
    /// these entries, and OnDestroy frees them.
    /// </summary>
    [Header("HUD Map")]
    Dictionary<TileBasedRoomInstance, HUDMapData> hudMap = new Dictionary<TileBasedRoomInstance, HUDMapData>();
    public List<Texture2D> managedTextures = new List<Texture2D>();

    [Header("Map")]
    public UI_Map_EnhancedProceduralDungeonRoom_Room mapRoomIconPrefab;
    public UI_Map_EnhancedProceduralDungeonRoom_Road mapRoadIconPrefab;
    public UI_Map_EnhancedProceduralDungeonRoom_Unknown mapUnknownAreaPrefab;

    /// <summary>
    /// Breakable props created while drawing. The server swaps some of them for HP, gold or MP
    /// boxes and removes each swapped entry from this list.
    /// </summary>
    [Header("Prop")]
    List<GameObject> allBreakableProps = new List<GameObject>();


    /// <summary>
    /// The traps found among each room's props; passed to that room's spawner.
    /// </summary>
    [Header("Trap")]
    Dictionary<TileBasedRoomInstance, List<ITrap>> roomTraps = new Dictionary<TileBasedRoomInstance, List<ITrap>>();

    [Header("Traveler")]
    private TestRoomMetadata travelerRoomMetadata = null;
    TileBasedRoomInstance travelerRoomArea = null;

    /// <summary>
    /// Searches tagOptions in order and returns true for the first entry whose tag compares equal,
    /// giving its targetLevel. On no match it returns false and leaves roomlevel at -1.
    /// </summary>
    bool CheckTag(ProceduralFloorMetadataBaker.TestRoomMetadata data, out int roomlevel)
    {
        roomlevel = -1;
        foreach (TagData tData in tagOptions)
        {
            if (tData.tag.CompareTo(data.tag) == 0)
            {
                roomlevel = tData.targetLevel;
                return true;   
            }
        }
        return false;
    }

    /// <summary>
    /// Destroys every runtime texture made by DrawRoomInstance, skipping any already destroyed,
    /// after the base cleanup.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        foreach (Texture2D tex in managedTextures)
        {
            if (tex)
                Destroy(tex);
        }
        managedTextures.Clear();
    }

    /// <summary>
    /// On the server, once generation has succeeded, checks on each timer tick whether any player
    /// spawner stands inside a room or road that has not been revealed yet.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (isServer && GenerateSuccess)
        {
            if (areaRevealTimer.Update(Time.deltaTime))
            {
                // roomInstances holds both rooms and roads by anchor cell, so each one is tested
                // once per tick.
                foreach (var instance in roomInstances.Values)
                {
                    if (!instance.isRevealedOnServer)
                    {
                        foreach (var spawner in PlayerSpawner.MultiplayerList)
                        {
                            var pos = spawner.transform.position;
                            // The bounds test is inclusive on all four edges and uses world
                            // coordinates. The first player found inside reveals the area, and the
                            // remaining players are skipped.
                            if (pos.x >= instance.bottomLeft.x && pos.x <= instance.topRight.x && pos.y >= instance.bottomLeft.y && pos.y <= instance.topRight.y)
                            {
                                instance.isRevealedOnServer = true;
                                // The reveal is stored under the area's world bottom-left moved
                                // one tile in on each axis, which is a point inside the area.
                                revealedAreas[instance.bottomLeft + Vector2.one] = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 던전을 생성합니다.
    /// </summary>
    protected override IEnumerator GenerateInner()
    {
        // Runs in two halves. A retry loop first builds a logical layout of cells and passage
        // bitmasks until every quota is met, giving up after 1000 failed attempts. Then come the
        // steps that depend on a finished layout, in order: drawing rooms, drawing roads, cutting
        // hidden entrances and, on the server only, monsters, props and the traveler.
        int errorCounter = 0;
        bool generateDone = false;
        // Created once outside the retry loop, so each retry continues the same random stream and
        // draws different choices instead of repeating the failed attempt.
        System.Random logicRand = new System.Random(seed);

        // 혹시 모를 오류를 방지하기 위해 무한 반복은 최대 1000번으로 제한
        while (!generateDone)
        {
            #region 1. 변수 초기화
            // Reset before loading because LoadRoomPresetData appends accepted presets to these
            // lists.
            registeredRooms[ERoomPurpose.Entrance] = new List<TestRoomMetadata>();
            registeredRooms[ERoomPurpose.Exit] = new List<TestRoomMetadata>();
            registeredRooms[ERoomPurpose.Essential] = new List<TestRoomMetadata>();
            registeredRooms[ERoomPurpose.Combat] = new List<TestRoomMetadata>();
            registeredRooms[ERoomPurpose.Hidden] = new List<TestRoomMetadata>();
            registeredRooms[ERoomPurpose.Event] = new List<TestRoomMetadata>();
            registeredRooms[ERoomPurpose.Corridor] = new List<TestRoomMetadata>();

            // 프리셋 데이터 로드
            LoadAllRoomPresetData(logicRand);

            // 초기화
            roomList.Clear();
            // Every container from a previous attempt is emptied so a retry starts with no cells
            // and no passages. The preset lists were just rebuilt by LoadAllRoomPresetData.
            roadList.Clear();
            roomsByPosition.Clear();
            roadsByPosition.Clear();
            roomInstances.Clear();

            passageDataList.Clear();
            passageDataList_Saved.Clear();
            passageDataListByLevel.Clear();

            hiddenRoomInstances.Clear();
            hiddenRoomConnectRoomInstances.Clear();
            hiddenRoomPassageIndexs.Clear();
            hiddenRoomConnectPassageIndexs.Clear();
            hiddenRoomDiggingIndexs.Clear();

            // Cleared so a traveler room from a failed attempt is not kept.
            travelerRoomArea = null;

            int roomCreateErrorCounter = 0;

            // 어떤 인덱스에, 어떤 목적에, 어떤 방이 와야 하는지를 결정\
            bool roadRoomCreate = false;

            // Placement counters for this attempt, compared each step with combatRoomCount and the
            // quotas computed while loading presets.
            int combatRoomCounter = 0;
            int essentialRoomCounter = 0;
            int essentialTagedRoomCounter = 0;
            int hiddenRoomCounter = 0;
            int hiddenTagedRoomCounter = 0;
            bool eventRoom = false;
            bool exitRoom = false;
            // An event or exit requirement with no loaded preset counts as already met, so a floor
            // without such presets can still complete.
            if (registeredRooms[ERoomPurpose.Event].Count == 0)
            {
                eventRoom = true;
            }

            if(registeredRooms[ERoomPurpose.Exit].Count == 0)
            {
                exitRoom = true;
            }

            // Working copies of the per-direction lists. A successful pick deletes every entry for
            // the chosen preset from these copies, so a preset is not placed twice in this attempt
            // and the loaded lists stay untouched.
            Dictionary<int, List<PresetData>> combatPresetListByPassageDir_Copy = new Dictionary<int, List<PresetData>>();
            for (int i = 0; i < 4; i++)
            {
                combatPresetListByPassageDir_Copy.Add(i, combatPresetListByPassageDir[i].ToList());
            }
            Dictionary<int, List<PresetData>> essentialPresetListByPassageDir_Copy = new Dictionary<int, List<PresetData>>();
            for (int i = 0; i < 4; i++)
            {
                essentialPresetListByPassageDir_Copy.Add(i, essentialPresetListByPassageDir[i].ToList());
            }
            Dictionary<int, List<PresetData>> eventPresetListByPassageDir_Copy = new Dictionary<int, List<PresetData>>();
            for (int i = 0; i < 4; i++)
            {
                eventPresetListByPassageDir_Copy.Add(i, eventPresetListByPassageDir[i].ToList());
            }
            Dictionary<int, List<PresetData>> hiddenPresetListByPassageDir_Copy = new Dictionary<int, List<PresetData>>();
            for (int i = 0; i < 4; i++)
            {
                hiddenPresetListByPassageDir_Copy.Add(i, hiddenPresetListByPassageDir[i].ToList());
            }
            Dictionary<int, List<PresetData>> exitPresetListByPassageDir_Copy = new Dictionary<int, List<PresetData>>();
            for (int i = 0; i < 4; i++)
            {
                exitPresetListByPassageDir_Copy.Add(i, exitPresetListByPassageDir[i].ToList());
            }
            #endregion

            #region 2. 최초 생성
            // 최초의 방 생성
            PresetData entrancePreset = entrancePresetList[logicRand.Next(0, entrancePresetList.Count)];
            // The entrance goes at cell (0,0) with no target passage, so its room level is 0.
            // SetRoomPassage turns its openings into the first open passage records.
            CreateRoomInstance(logicRand, Vector2Int.zero, entrancePreset);

            // One placement per pass, either a room or a road cell. The loop also ends when no
            // open passage is left.
            do
            {
                // Spreads generation over frames, one placement per frame.
                yield return null;
                // 방이 만들어진 내역에 기초하여
                // 어떤 인덱스에 도달했는지를 계산해서 passageArray를 결정
                PassageData previousPassageData = null;

                // Stays null when a pass chooses nothing; the road branch and the exit test below
                // rely on that.
                PresetData presetData = null;

                // The untagged quotas are served first. The tagged branch runs only once every
                // untagged quota is met, so tagged rooms attach to a layout that is already mostly
                // built.
                if (combatRoomCounter != combatRoomCount ||
                    essentialRoomCounter != essentialRoomCount ||
                    (!isTagedEventRoom && !eventRoom) ||
                    hiddenRoomCounter != hiddenRoomCount || 
                    (!isTagedExitRoom && !exitRoom)
                    )
                {
                    // Passages that cannot take any preset are struck from this copy only, so they
                    // stay open for later passes.
                    List<PassageData> tempPassageDataList = passageDataList.ToList();
                    while (true)
                    {
                        #region 3. 랜덤 타일 깔기
                        // 만약 열린 통로가 0개라면, 아예 계산을 종료함
                        if (tempPassageDataList.Count == 0)
                        {
                            // No open passage can take any wanted preset: the dead end is counted
                            // and a road cell is requested instead.
                            roomCreateErrorCounter++;
                            roadRoomCreate = true;
                            break;
                        }

                        // 랜덤한 통로를 하나 정함
                        PassageData targetPassageData = tempPassageDataList[logicRand.Next(0, tempPassageDataList.Count)];
                        // Kept so CreateRoomInstance knows which passage the new room joins and
                        // can set its room level.
                        previousPassageData = targetPassageData;

                        // 해당 통로의 방향에 기초하여 적절한 방을 하나 선정함
                        List<PresetData> tempCombatPresetList = new List<PresetData>();
                        // Fresh lists per passage, because PickUpRoomPreset deletes the candidates
                        // that do not fit from the list it is given.
                        List<PresetData> tempEssentialPresetList = new List<PresetData>();
                        List<PresetData> tempEventPresetList = new List<PresetData>();
                        List<PresetData> tempHiddenPresetList = new List<PresetData>();
                        List<PresetData> tempExitPresetList = new List<PresetData>();

                        // 필수방이 모자란 경우
                        if (essentialRoomCounter < essentialRoomCount)
                        {
                            // 전투방이건 필수방이건 우선순위에 영향이 없음
                            tempEssentialPresetList.AddRange(essentialPresetListByPassageDir_Copy[targetPassageData.dir].ToArray());
                        }

                        // 전투방이 모자란 경우
                        if (combatRoomCounter < combatRoomCount)
                        {
                            // 전투방이건 필수방이건 우선순위에 영향이 없음
                            tempCombatPresetList.AddRange(combatPresetListByPassageDir_Copy[targetPassageData.dir].ToArray());
                        }

                        // 전투방과 필수방을 같은 통로로 찾기
                        List<PresetData> targetPassageDirList = new List<PresetData>();
                        // Essential and combat candidates are pooled, and the first try is drawn
                        // uniformly. For example, with 3 essential and 5 combat presets fitting
                        // this direction, each has a 1 in 8 chance of being tried first.
                        targetPassageDirList.AddRange(tempEssentialPresetList.ToArray());
                        targetPassageDirList.AddRange(tempCombatPresetList.ToArray());

                        // 만약 알맞는 방을 찾았으나, 생성할 수 없는 위치라면, 해당 알맞는 방을 리스트에서 지우고, 다른 방을 찾는다.
                        if (PickUpRoomPreset(targetPassageData, targetPassageDirList, out presetData, logicRand))
                        {
                            // The quota a pick fills is decided by which candidate list held that
                            // object. Every PresetData sharing the chosen metadata is then removed
                            // from all four direction copies.
                            if (tempEssentialPresetList.Contains(presetData))
                            {
                                foreach (var dicValue in essentialPresetListByPassageDir_Copy.Values)
                                {
                                    for (int i = 0; i < dicValue.Count; i++)
                                    {
                                        if (dicValue[i].metadata == presetData.metadata)
                                        {
                                            dicValue.RemoveAt(i--);
                                        }
                                    }
                                }
                                essentialRoomCounter++;
                            }

                            if (tempCombatPresetList.Contains(presetData))
                            {
                                foreach (var dicValue in combatPresetListByPassageDir_Copy.Values)
                                {
                                    for (int i = 0; i < dicValue.Count; i++)
                                    {
                                        if (dicValue[i].metadata == presetData.metadata)
                                        {
                                            dicValue.RemoveAt(i--);
                                        }
                                    }
                                }
                                combatRoomCounter++;
                            }

                            // Leaves the search with presetData and previousPassageData set;
                            // placement follows in section 4.
                            break;
                        }

                        // An event room is tried on this passage only after every essential and
                        // combat candidate has failed here.
                        if (!isTagedEventRoom && !eventRoom)
                        {
                            tempEventPresetList.AddRange(eventPresetListByPassageDir_Copy[targetPassageData.dir].ToArray());
                            if (PickUpRoomPreset(targetPassageData, tempEventPresetList, out presetData, logicRand))
                            {
                                eventRoom = true;
                                break;
                            }
                        }

                        // Hidden rooms never attach to passages that came from road cells.
                        if (hiddenRoomCounter < hiddenRoomCount && targetPassageData.isFromRoad == false)
                        {
                            tempHiddenPresetList.AddRange(hiddenPresetListByPassageDir_Copy[targetPassageData.dir].ToArray());
                            if (PickUpRoomPreset(targetPassageData, tempHiddenPresetList, out presetData, logicRand))
                            {
                                foreach (var dicValue in hiddenPresetListByPassageDir_Copy.Values)
                                {
                                    for (int i = 0; i < dicValue.Count; i++)
                                    {
                                        if (dicValue[i].metadata == presetData.metadata)
                                        {
                                            dicValue.RemoveAt(i--);
                                        }
                                    }
                                }
                                hiddenRoomCounter++;
                                break;
                            }
                        }

                        // The exit is the last kind tried on a passage.
                        if (!isTagedExitRoom && !exitRoom)
                        {
                            tempExitPresetList.AddRange(exitPresetListByPassageDir_Copy[targetPassageData.dir].ToArray());
                            if (PickUpRoomPreset(targetPassageData, tempExitPresetList, out presetData, logicRand))
                            {
                                exitRoom = true;
                                break;
                            }
                        }

                        // 방을 만들 수 없는 통로라면, 해당 통로를 지우고 다른 통로를 찾는다
                        if(presetData == null)
                        {
                            // Reaching this point means every attempted pick failed and left
                            // presetData null, so the passage is dropped from the copy and another
                            // is drawn.
                            tempPassageDataList.Remove(targetPassageData);
                        }
                    }
                }
                else if(essentialTagedRoomCounter != essentialRoomCountByTaged || (isTagedEventRoom && !eventRoom) || hiddenTagedRoomCounter != hiddenRoomCountByTaged || (isTagedExitRoom && !exitRoom))
                {
                    // At most one tagged room per pass, tried in this order: essential, event,
                    // hidden, exit. Each later kind is tried only while presetData is still null.
                    if (essentialTagedRoomCounter < essentialRoomCountByTaged && presetData == null)
                    {
                        // Tagged rooms return their own passage, chosen by room level, rather than
                        // using a random draw from the open list.
                        if(PickUpTagedRoomPreset(logicRand,passageDataListByLevel,essentialPresetListByTaged, out previousPassageData, out presetData))
                        {
                            // The chosen preset is removed from every level and every direction of
                            // the tagged lists.
                            foreach (var regions in essentialPresetListByTaged.Values)
                            {
                                foreach (var dicValue in regions.Values)
                                {
                                    for (int i = 0; i < dicValue.Count; i++)
                                    {
                                        if (dicValue[i].metadata == presetData.metadata)
                                        {
                                            dicValue.RemoveAt(i--);
                                        }
                                    }
                                }
                            }
                            essentialTagedRoomCounter++;
                        }
                    }
                    if (!eventRoom && presetData == null)
                    {
                        if (PickUpTagedRoomPreset(logicRand, passageDataListByLevel, eventPresetListByTaged, out previousPassageData, out presetData))
                        {
                            eventRoom = true;
                        }
                    }
                    if (hiddenTagedRoomCounter < hiddenRoomCountByTaged && presetData == null)
                    {
                        if (PickUpTagedRoomPreset(logicRand, passageDataListByLevel, hiddenPresetListByTaged, out previousPassageData, out presetData))
                        {
                            foreach (var regions in hiddenPresetListByTaged.Values)
                            {
                                foreach (var dicValue in regions.Values)
                                {
                                    for (int i = 0; i < dicValue.Count; i++)
                                    {
                                        if (dicValue[i].metadata == presetData.metadata)
                                        {
                                            dicValue.RemoveAt(i--);
                                        }
                                    }
                                }
                            }
                            hiddenTagedRoomCounter++;
                        }
                    }
                    if (!exitRoom && presetData == null)
                    {
                        if (PickUpTagedRoomPreset(logicRand, passageDataListByLevel, exitPresetListByTaged, out previousPassageData, out presetData))
                        {
                            exitRoom = true;
                        }
                    }
                    // Nothing tagged fits anywhere at its level. The pass loop ends with quotas
                    // unmet, and the attempt is retried.
                    if (presetData == null && previousPassageData == null)
                    {
                        break;
                    }
                }

                #endregion

                #region 4-1. 통로 타입 타일맵 설치
                // Lays a single road cell in front of a random open passage when the search above
                // found no room for any passage.
                if (roadRoomCreate)
                {
                    roadRoomCreate = false;
                    // Once dead ends exceed roomCreateErrorChance, the pass loop ends and the
                    // attempt is retried.
                    if (roomCreateErrorCounter > roomCreateErrorChance)
                    {
                        break;
                    }
                    // Drawn from the full open list, since the per-pass copy was emptied by the
                    // failed search.
                    previousPassageData = passageDataList[logicRand.Next(0, passageDataList.Count)];

                    // The road occupies the cell in front of the passage.
                    Vector2Int roomPos = GetNextPos(previousPassageData.pos, previousPassageData.dir);
                    // Despite its name, this holds the cell's tile origin; for example, cell
                    // (2,-1) gives (52,-18).
                    Vector2Int size = new Vector2Int(roomPos.x * 26, roomPos.y * 18);
                    Vector2Int tileSize = new Vector2Int(26, 18);
                    // A road starts without metadata, which section 9 assigns. Its level is one
                    // more than the cell it grew from, and that cell may itself be a road.
                    TileBasedRoomInstance instance = new TileBasedRoomInstance(null)
                    {
                        pos = roomPos,
                        size = Vector2Int.one,
                        id = roadList.Count,
                        bottomLeft = (Vector2)transform.position + (Vector2)size,
                        topRight = (Vector2)transform.position + (Vector2)size + (Vector2)tileSize,
                        passage = 0,
                        roomLevel = roomsByPosition[previousPassageData.pos].roomLevel + 1
                    };

                    // Opens every side except one facing a neighbour whose own side toward this
                    // cell is closed. A side facing an empty cell stays open so the road can keep
                    // growing.
                    for (int i = 0; i < 4; i++)
                    {
                        if(CheckPassage(roomPos, i) != -1)
                        {
                            instance.passage |= Passage[i];
                        }
                    }

                    roadList.Add(instance);

                    // Registered before reconciling sides because CheckPassage and the
                    // roomsByPosition lookups below expect the road to be present.
                    roadsByPosition.Add(roomPos, instance);
                    roomsByPosition.Add(roomPos, instance);
                    roomInstances.Add(roomPos, instance);
                    // Reconciles each open side the way SetRoomPassage does for rooms. dir is the
                    // opposite direction, the one a neighbour's passage toward this cell would
                    // carry.
                    for (int i = 0; i < 4; i++)
                    {
                        int dir;
                        switch(i)
                        {
                            case 0: dir = 2; break;
                            case 1: dir = 3; break;
                            case 2: dir = 0; break;
                            case 3: dir = 1; break;
                            default: dir = -1; break;
                        }
                        if ((instance.passage & Passage[i]) == Passage[i])
                        {
                            //? 인접한 방의 통로 생성 여부 체크

                            //? 통로가 열렸다면
                            switch (CheckPassage(roomPos, i))
                            {
                                // 방이 생성되지 않았다면,
                                // 공간에 인접한 방들을 찾는다
                                case 0:
                                    // An open side toward an empty cell becomes a new open record
                                    // flagged as coming from a road. For a single cell the passage
                                    // index equals the direction.
                                    AddPassageData(roomPos, i, i, true);
                                    break;

                                //- 만약 현재 통로로 인접한 방의 통로가 열려 있다면, 통로를 닫는다
                                case 1:
                                    // The neighbour has an open passage toward this cell. If it is
                                    // the passage this road was laid from, removing that record
                                    // joins the two. Any other such neighbour has the shared side
                                    // sealed on both cells, so a new road joins only the cell it
                                    // grew from.
                                    Vector2Int nextPos = GetNextPos(roomPos, i);

                                    // 만약 이전 방이 존재하는 방이었다면,
                                    if (previousPassageData != null && previousPassageData.pos == nextPos && previousPassageData.dir == dir)
                                    {
                                        // 통로 데이터만 삭제한다.
                                        RemovePassageData(nextPos, dir);
                                    }
                                    else//배치된 다음 방이라면
                                    {
                                        // 현재 방의 해당 통로를 닫고
                                        roomsByPosition[roomPos].passage = roomsByPosition[roomPos].passage & PassageReverse[i];

                                        //닫힌 통로라면
                                        for (int j = 0; j < passageDataList.Count; j++)
                                        {
                                            // The neighbour's record supplies the passageIndex
                                            // needed to clear the matching bit in that neighbour's
                                            // mask.
                                            if (passageDataList[j].pos == nextPos && passageDataList[j].dir == dir)
                                            {
                                                PassageData findPassageData = passageDataList[j];

                                                // 인접한 방의 해당 통로를 닫아준다.
                                                roomsByPosition[nextPos].passage = roomsByPosition[nextPos].passage & PassageReverse[findPassageData.passageIndex];
                                                break;
                                            }
                                        }
                                        // Drops the neighbour's now-sealed record from the open
                                        // and per-level lists.
                                        RemovePassageData(nextPos, dir);
                                    }
                                    break;

                                // 만약 현재 통로로 인접한 자리에, 방이 놓인다면
                                // 원래대로
                                case -1:
                                    // The neighbour has no passage toward this cell, so this side
                                    // is closed.
                                    roomsByPosition[roomPos].passage = roomsByPosition[roomPos].passage & PassageReverse[i];
                                    break;
                            }

                        }
                    }
                }
                else if (presetData != null && previousPassageData != null)
                {
                    // Shifts the attach cell back by the preset's offset so the cell holding the
                    // opening lands in front of the chosen passage. For example, a passage at
                    // (0,0) facing up, met by a TWO_H opening with offset (1,0), gives (0,1) −
                    // (1,0) = (−1,1), and the room covers (−1,1) and (0,1).
                    Vector2Int roomPos = GetNextPos(previousPassageData.pos, previousPassageData.dir) - presetData.offset;
                    CreateRoomInstance(logicRand, roomPos, presetData, previousPassageData);
                }
                #endregion

                #region 5. 반복문 종료
                // The layout is complete only when every untagged and tagged counter equals its
                // quota and both the event and exit requirements are met.
                if (combatRoomCounter == combatRoomCount &&
                    essentialRoomCounter == essentialRoomCount &&
                    essentialTagedRoomCounter == essentialRoomCountByTaged &&
                    hiddenRoomCounter == hiddenRoomCount &&
                    hiddenTagedRoomCounter == hiddenRoomCountByTaged &&
                    eventRoom && 
                    exitRoom)
                {
                    generateDone = true;
                    break;
                }
                #endregion
            } while (passageDataList.Count != 0);
            #endregion
            #region 6. 만약 오류가 발생하고 반복문이 종료되었다면 초기화 후 다시 진행
            // Reached when the pass loop ran out of open passages, exceeded the dead-end limit, or
            // found no spot for a tagged room.
            if (generateDone == false)
            {
                errorCounter++;
                // After 1000 failed attempts the exception ends the coroutine.
                if (errorCounter >= 1000)
                {
                    throw new Exception("던전 생성을 실패했습니다.");
                }
                Debug.Log("GridDungeon 던전 생성 실패, 재시도");
            }
            #endregion
            #region 7. 만약 모두 완료되었다면 후처리
            else
            {
                // 마지막으로 닫히지 않은 모든 통로를 찾아서, 닫아준다.
                for (int i = 0; i < passageDataList.Count; i++)
                {
                    // Still-open records on road cells clear the road's side by direction, which
                    // for a one-cell road equals its passage index.
                    var data = passageDataList[i];
                    if (roadsByPosition.ContainsKey(data.pos))
                    {
                        passageDataList.RemoveAt(i--);
                        roadsByPosition[data.pos].passage &= PassageReverse[data.dir];
                    }
                }
                // Every remaining record belongs to a room, and clearing its bit through
                // passageIndex seals that side. RemoveAt(i--) keeps i at 0, so the loop empties
                // the list.
                for (int i = 0; i < passageDataList.Count; i++)
                {
                    var data = passageDataList[i];
                    roomsByPosition[data.pos].passage &= PassageReverse[data.passageIndex];
                    passageDataList.RemoveAt(i--);
                }

                // 마지막으로 골목 타일 중 꼬투리인 타일을 찾아서 없앤다
                for (int i = 0; i < roadList.Count; i++)
                {
                    // 골목 타일이 현재 몇 개의 통로를 갖고 있는 지 체크
                    var road = roadList[i];
                    // Counts the road's open sides and remembers the last one, which is the only
                    // one when the count is 1.
                    int connectedPassage = 0;
                    int lastConnectedPassage = 0;
                    for (int j = 0; j < 4; j++)
                    {
                        // 통로별로 연결 상태를 체크
                        // 연결되어 있는 통로-> 연결된 통로 카운트 1 증가, 마지막 연결된 카운트 저장
                        if ((road.passage & Passage[j]) == Passage[j])
                        {
                            connectedPassage++;
                            lastConnectedPassage = j;
                        }
                    }
                    // A road with exactly one open side is a dead end and is removed, unless a
                    // hidden room connects through it.
                    if (connectedPassage == 1)
                    {
                        // 그리고 숨겨진 방에서 오는 골목길이 아니라면
                        if (!hiddenRoomConnectRoomInstances.Contains(road))
                        {
                            // The road's key is found by scanning roadsByPosition for this
                            // instance.
                            Vector2Int curRoadPos = Vector2Int.zero;
                            foreach (var dicKey in roadsByPosition.Keys)
                            {
                                if (roadsByPosition[dicKey] == road)
                                {
                                    curRoadPos = dicKey;
                                    break;
                                }
                            }

                            // The cell reached through the road's remaining side.
                            Vector2Int nextRoadPos = GetNextPos(curRoadPos, lastConnectedPassage);

                            int dir;
                            switch (lastConnectedPassage)
                            {
                                case 0: dir = 2; break;
                                case 1: dir = 3; break;
                                case 2: dir = 0; break;
                                case 3: dir = 1; break;
                                default: dir = -1; break;
                            }

                            // The saved list is searched because the neighbour's record toward
                            // this road left the open list when the road joined it. Its
                            // passageIndex tells which bit of the neighbour to clear.
                            foreach (var passageData in passageDataList_Saved)
                            {
                                //? 만약 다음 골목길의 PassageData를 찾았다면
                                if (passageData.pos == nextRoadPos && passageData.dir == dir)
                                {
                                    //? 해당 방의 그 통로 갈라는 문을 닫는다.
                                    roomsByPosition[nextRoadPos].passage = roomsByPosition[nextRoadPos].passage & PassageReverse[passageData.passageIndex];
                                }
                            }

                            // With the neighbour's side already closed, removing the road from
                            // every container leaves no opening pointing at the empty cell.
                            roadsByPosition.Remove(curRoadPos);
                            roomsByPosition.Remove(curRoadPos);
                            roomInstances.Remove(curRoadPos);
                            roadList.Remove(road);

                            Debug.Log(string.Format("!!{0} 꼬투리 길 삭제됨!!", curRoadPos));

                            // Removing a road can leave the road behind it with a single side, so
                            // the scan restarts from the beginning. For example, with two dead-end
                            // roads chained off a room, the outer one is removed first and the
                            // inner one on the rescan.
                            i = -1;
                        }
                    }
                }
            }
            #endregion
        }

        #region 8. 타일맵 초기 설치
        // WaitForSecondsRealtime ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(0.1f);
        Debug.Log("던전 논리 노드 배치 완료");
        // Shared by room drawing, road drawing and the prop swaps later, so each prop's random ID
        // depends on the order rooms and roads are drawn.
        System.Random propRand = new System.Random(seed);
        foreach (var room in roomList)
        {
            yield return null;
            // Rooms are drawn before roads, so DrawRoomInstance's neighbour tests already see
            // every room and road cell, which are all registered by now.
            DrawRoomInstance(room, propRand);
        }
        #endregion

        #region 9. 골목 타일 설치
        yield return null;
        // The road presets already used on this floor, preferred against so neighbouring roads
        // tend to differ.
        List<ProceduralFloorMetadataBaker.TestRoomMetadata> usedRoadList = new List<ProceduralFloorMetadataBaker.TestRoomMetadata>();
        // A separate stream seeded the same way; it also picks the hidden entrance column and the
        // hidden-wall offsets in section 10.
        System.Random roadRand = new System.Random(seed);

        foreach (var road in roadList)
        {
            yield return null;

            Debug.Log(road.passage);
            //? 길 통로 상태에 맞는 골목길 타일이 있다면
            List<ProceduralFloorMetadataBaker.TestRoomMetadata> tempList = null;
            // Road presets are matched on the exact opening bitmask. When none matches, the list
            // under 15 is used: presets whose only openings are indices 0 to 3. With neither, the
            // road keeps no metadata and is not drawn.
            if (roadPresetListByPassage.ContainsKey(road.passage))
            {
                tempList = roadPresetListByPassage[road.passage];
            }
            else if(roadPresetListByPassage.ContainsKey(15))
            {
                tempList = roadPresetListByPassage[15];
            }
            Debug.Log(tempList);
            if (tempList != null && tempList.Count != 0)
            {
                // 아직 사용되지 않은 프리셋을 우선으로 선정하고, 사용된 쪽으로 등록함
                Debug.Log(tempList.Count);
                // Unused presets are chosen first. Once all of them have been used, any preset for
                // the bitmask may repeat.
                List<ProceduralFloorMetadataBaker.TestRoomMetadata> tempList2 = tempList.ToList();
                for (int i = 0; i < tempList2.Count; i++)
                {
                    if (usedRoadList.Contains(tempList2[i]))
                    {
                        tempList2.RemoveAt(i--);
                    }
                }

                if (tempList2.Count > 0)
                {
                    var selectedRoadPreset = tempList2[roadRand.Next(0, tempList2.Count)];
                    road.SetMetadata(selectedRoadPreset);
                    // 사용중인 방 목록에 추가
                    usedRoadList.Add(selectedRoadPreset);
                }
                else
                {
                    road.SetMetadata(tempList[roadRand.Next(0, tempList.Count)]);
                }
                yield return null;
                DrawRoomInstance(road, propRand);
                yield return null;
            }

        }
        yield return new WaitForSecondsRealtime(0.1f);
        #endregion

        #region 10. 숨겨진 방으로 가는 통로 부시기
        // 숨겨진 방의 갯수만큼 반복하여 삭제 및 숨김을 적용
        for (int i = 0; i < hiddenRoomInstances.Count; i++)
        {
            // instance가 놓인 위치에서부터 정해진 방향으로 계산하여 숨은 통로를 찾기
            Vector2Int hiddenWallPosition = new Vector2Int(26 * hiddenRoomConnectRoomInstances[i].pos.x, 18 * hiddenRoomConnectRoomInstances[i].pos.y);

            // For each hidden room, the entrance is cut into the room it attached to.
            // hiddenWallPosition is that room's tile origin, idx lists the tiles of its now-closed
            // passage, and dir is the way that passage faces.
            EGridRoomPassageDir dir = EGridRoomPassageDir.None;
            Vector2Int[] idx = GridDungeonGenerator.GetPassageTileIdx(hiddenRoomConnectRoomInstances[i].Metadata.type, hiddenRoomConnectPassageIndexs[i], out dir);

            // The connecting room's footprint in tiles, used as the longest distance to search.
            Vector2Int size = new Vector2Int(hiddenRoomConnectRoomInstances[i].size.x * 26, hiddenRoomConnectRoomInstances[i].size.y * 18);

            Vector2Int addVector = Vector2Int.zero;
            int maxLength = 99;
            // The search runs from the passage back into the connecting room, opposite the way the
            // passage faces. For example, a passage facing right in a one-cell room is searched
            // leftward up to 26 tiles.
            switch (GridDungeonGenerator.GetReverse(dir))
            {
                case EGridRoomPassageDir.Up:
                    {
                        addVector = Vector2Int.up;
                        maxLength = size.y;
                    }
                    break;

                case EGridRoomPassageDir.Right:
                    {
                        addVector = Vector2Int.right;
                        maxLength = size.x;
                    }
                    break;

                case EGridRoomPassageDir.Down:
                    {
                        addVector = Vector2Int.down;
                        maxLength = size.y;
                    }
                    break;

                case EGridRoomPassageDir.Left:
                    {
                        addVector = Vector2Int.left;
                        maxLength = size.x;
                    }
                    break;
            }

            // Collects the passage columns whose wall is thinnest. The first and last passage
            // tiles are never candidates.
            List<int> possibleDiggingIdx = new List<int>();
            //첫번째는 통로 위치 타일인데 제외함
            for (int j = 1; j < idx.Length - 1; j++)
            {
                // Walks inward from the passage tile until the wall tilemap is empty. Since k
                // stays below maxLength, each column only looks as deep as the best found so far,
                // and a column reaching open floor sooner replaces the candidates. For example, if
                // column 1 opens at depth 4 and column 2 at depth 3, the list ends as [2] with
                // maxLength 3.
                for (int k = 0; k < maxLength; k++)
                {
                    Vector3Int p = (Vector3Int)(hiddenWallPosition + idx[j] + addVector * k);
                    if (wall.GetTile(p) == null)
                    {
                        if (maxLength > k)
                        {
                            maxLength = k;

                            possibleDiggingIdx.Clear();
                            possibleDiggingIdx.Add(j);
                            break;
                        }
                        else if (maxLength == k)
                        {
                            possibleDiggingIdx.Add(j);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            // No candidate means no column reached open floor within the room span, and the error
            // below is logged instead.
            if (possibleDiggingIdx.Count > 0)
            {
                int diggingIdx = possibleDiggingIdx.GetRandom(roadRand);

                // Recorded so RpcOpenHiddenRoom digs the same column on both rooms.
                hiddenRoomDiggingIndexs.Add(diggingIdx);

                // The first tile past the wall in the chosen column, where the trigger is placed.
                Vector2Int endPoint = hiddenWallPosition + idx[diggingIdx] + addVector * maxLength;
                // 방을 연결해주는 오브젝트를 생성
                // 캐릭더가 그 오브젝트를 트리거해서 숨은 통로가 열리도록 함
                if (isServer)
                {
                    // Centred on the tile and moved into world space by the generator's position.
                    Vector3 spawnPos = (Vector3)(endPoint + new Vector2(0.5f, 0.5f)) + transform.position;
                    GameObject triggerCollider = Instantiate(Resources.Load<GameObject>("Rooms/HiddenRoomTriggerCollider"), spawnPos, Quaternion.identity);
                    HiddenRoomTriggerCollider component = triggerCollider.GetComponent<HiddenRoomTriggerCollider>();
                    // The collider learns the passage direction and this room's index into the
                    // parallel hidden lists. When it breaks on the server, the handler broadcasts
                    // RpcOpenHiddenRoom with the same index.
                    component.SetPassageDir((int)dir);
                    component.hiddenRoomIndex = i;
                    component.OnBreakServerside += (triggerPos, hiddenRoomIndex) => RpcOpenHiddenRoom(triggerPos, hiddenRoomIndex);

                    // Only the server spawns the trigger, so clients receive it through the
                    // network.
                    NetworkServer.Spawn(triggerCollider);
                }

                // In Show mode, a few wall tiles near the entrance are swapped for hidden
                // variants.
                if (hiddenRoomTileType == EHiddenRoomTileType.Show)
                {
                    // The outline wall tile is excluded from the swap below.
                    TileBase outlineWallTile = TileDatabase.GetWallTile(1000).wallTile;

                    // Offsets already swapped, stored by x and then y, so each is counted once.
                    Dictionary<int, List<int>> posHistory = new Dictionary<int, List<int>>();

                    int counter = 0;
                    int tileErrorCounter = 0;
                    Vector3Int otherPos = Vector3Int.zero;
                    // Starts at the last wall tile before open floor, depth maxLength − 1. The
                    // first offset tried is zero, so that tile is swapped first when it has a
                    // hidden variant.
                    endPoint = hiddenWallPosition + idx[diggingIdx] + addVector * (maxLength - 1);
                    // Swaps up to four wall tiles within two tiles of that point on each axis.
                    // Offsets already swapped are skipped without counting as failures, and more
                    // than 50 failures in a row end the loop early.
                    while (counter < 4)
                    {
                        bool isBreak = false;
                        if (posHistory.ContainsKey(otherPos.x) && posHistory[otherPos.x].Contains(otherPos.y))
                        {
                            isBreak = true;
                        }

                        if (!isBreak)
                        {
                            Vector3Int p = (Vector3Int)endPoint + otherPos;
                            bool success = false;

                            TileBase t = wall.GetTile(p);
                            if (t != null)
                            {
                                // Only wall tiles known to TileDatabase can be swapped, and only
                                // into whichever hidden wall or roof variant they define.
                                WallRoofTileEntity d = TileDatabase.FindWallTile(t);
                                if (d != null && t != outlineWallTile)
                                {
                                    if (d.hiddenWallTile != null)
                                    {
                                        wall.SetTile(p, d.hiddenWallTile);
                                        success = true;
                                    }
                                    if (d.hiddenRoofTile != null)
                                    {
                                        roof.SetTile(p, d.hiddenRoofTile);
                                        success = true;
                                    }
                                }
                                else
                                {
                                    Debug.LogWarning("WallRoofTile is Null [" + t.name + "]");
                                }
                            }

                            if (success)
                            {
                                counter++;
                                tileErrorCounter = 0;
                                if (!posHistory.ContainsKey(otherPos.x))
                                    posHistory.Add(otherPos.x, new List<int>());

                                posHistory[otherPos.x].Add(otherPos.y);
                            }
                            else
                            {
                                tileErrorCounter++;
                                if (tileErrorCounter > 50)
                                    break;
                            }
                        }
                        // Draws the next offset from −2 to 2 on each axis with roadRand.
                        otherPos = new Vector3Int(roadRand.Next(-2, 3), roadRand.Next(-2, 3));
                    }
                }
            }
            else
            {
                Debug.LogError("!!!비밀방 입구 설치 실패!!!");
            }
        }
        Debug.Log("타일맵 설치 완료");
        #endregion

        // 강적의 풀에 담긴 종교들을 캐싱
        cachedElitePoolFactions.Clear();
        // Collects each faction name once, in pool order.
        foreach (var spawner in eliteMonsterSpawnPool)
        {
            if (!cachedElitePoolFactions.Contains(spawner.faction.name))
                cachedElitePoolFactions.Add(spawner.faction.name);
        }

        // 전투방에 적 스폰기, 몬스터 배치
        System.Random monsterRand = new System.Random(seed);
        // Chooses which monster rooms get the weak pool. Every room starts as a candidate, in
        // roomList order.
        List<TileBasedRoomInstance> selectedList = new List<TileBasedRoomInstance>();
        List<TileBasedRoomInstance> noneSelectedList = new List<TileBasedRoomInstance>(roomList);

        // Draws rooms without replacement. Rooms whose preset does not spawn monsters are drawn
        // and discarded without counting, and the loop stops early once every room has been drawn.
        for (int i = 0; i < weakCombatRoomCount;)
        {
            if (noneSelectedList.Count == 0)
            {
                break;
            }

            int index = monsterRand.Next(0, noneSelectedList.Count);
            TileBasedRoomInstance instance = noneSelectedList[index];
            noneSelectedList.RemoveAt(index);
            if (!instance.Metadata.spawnMonster)
                continue;
            selectedList.Add(instance);
            i++;
        }

        StageEntity meta = null;

        // Everything from here on (spawners, battle zones, prop swaps, traveler) runs only on the
        // server.
        if (isServer)
        {
            int difficulty = 0;

            // 몬스터 풀 설정
            FloorData floor;
            // Without a floor entry for this guid, difficulty stays 0 and no stage is looked up,
            // so no stage bonuses apply.
            if (DungeonManager.Instance.generatedFloors.TryGetValue(guid, out floor))
            {
                difficulty = floor.difficulty;
                // 하드 사냥터 도입으로 스테이지 레벨을 높개 올리기 위해서 임시 조취
                var additionalDifficulty = 0;
                // Party size raises the level used for monster data: more than three players add
                // 2, and two or three players add 1. For a floor of difficulty 3 with four
                // players, monsters are generated at 5, or at 6 in DIFFICULTY_UP mode. difficulty
                // keeps that final value for the minimap.
                if (PlayerSpawner.MultiplayerList.Count > 3)
                    additionalDifficulty += 2;
                else if (PlayerSpawner.MultiplayerList.Count > 1)
                    additionalDifficulty += 1;
                
                meta = DungeonManager.Instance.FindStage(floor.stageName);
                if (meta)
                {
                    // The stage replaces both inspector pools, so inspector pools matter only when
                    // no stage is found.
                    weakMonsterSpawnPool = meta.GenerateWeakMonsterSpawnData();
                    if (currentHardBattleMode == "DIFFICULTY_UP")
                    {
                        // 난이도 업의 경우 몬스터 강도를 +1
                        monsterSpawnPool = meta.GenerateMonsterSpawnData(floor.difficulty + additionalDifficulty + 1);
                        difficulty += additionalDifficulty + 1;
                    }
                    else
                    {
                        monsterSpawnPool = meta.GenerateMonsterSpawnData(floor.difficulty + additionalDifficulty);
                        difficulty += additionalDifficulty;
                    }
                }
            }

            // 스테이지 난이도만큼 몬스터 강화
            if (meta)
            {

                // Spawners built into presets get the stage's bonuses plus the hard-mode defense
                // for this stage.
                foreach (var builtInSpawner in allEnemySpawners)
                {
                    var stageDefenseBonus = DungeonManager.Instance.GetHardModeDefense(meta.name);
                    builtInSpawner.SetStage(meta.additionalEXP, meta.additionalHP, meta.additionalATK, meta.additionalDEF + stageDefenseBonus);
                }
            }

            // 각성 몬스터 강인사 유물 설정 해제
            bool assignAggressiveGreeting = false;
            // The save flag defaults to true and is cleared the first time it is read as true, so
            // only the first floor generated with this save passes assignAggressiveGreeting to its
            // spawners.
            var save = SaveManager.Current;
            if (save.GetBool("AggressiveGreetingOnFirstFloor", true))
            {
                assignAggressiveGreeting = true;
                save.SetBool("AggressiveGreetingOnFirstFloor", false);
            }

            int proliferateState = 0;
            // Defaults to 0 without a DungeonManager or a PROLIFERATE entry, and is passed to
            // every phase generation below.
            if (DungeonManager.Instance)
            {
                proliferateState = DungeonManager.Instance.hardModeEnvironment.GetValueOrDefault("PROLIFERATE", 0);
            }
            var spawnPositions = new List<TileBasedRoomInstance>();
            // Random spawners are added only when the normal pool has entries; weak rooms are
            // skipped as well when it is empty.
            if (monsterSpawnPool.Length > 0)
            {
                // 필요한 방의 갯수만큼 반복
                foreach (TileBasedRoomInstance roomInstance in roomList)
                {
                    if (roomInstance.Metadata.spawnMonster)
                    {
                        // The room's tile origin, used as the local offset for every area below.
                        Vector2 offset = new Vector2(roomInstance.pos.x * 26, roomInstance.pos.y * 18);
                        Vector2Int spawnAreaSize = GridDungeonGenerator.GetTileSizeFromType(roomInstance.Metadata.type);
                        // 스폰기 생성 위치 - 막히지 않은 곳을 찾을 때까지 랜덤 배치
                        float randomPosX, randomPosY;
                        Vector3 dungeonSpawnPos;
                        do
                        {
                            // Draws a point inset one tile from each edge: for a room W tiles
                            // wide, x falls in [1, W − 1). It keeps redrawing until a circle of
                            // radius 0.5 at that point touches nothing on the blocking layer.
                            randomPosX = (float)monsterRand.NextDouble() * (spawnAreaSize.x - 2f) + 1f; // 32칸 넓이 기준 1~30사이
                            randomPosY = (float)monsterRand.NextDouble() * (spawnAreaSize.y - 2f) + 1f; // 24칸 넓이 기준 1~22사이
                            dungeonSpawnPos = new Vector3(randomPosX, randomPosY);
                        } while (Physics2D.CircleCast(transform.position + dungeonSpawnPos + (Vector3)offset, 0.5f, Vector2.zero, 0f, CombatManager.BlockCharacterLayerMask));

                        GameObject spawner = Instantiate(PropDatabase.FindPropById("RandomEnemyPhaseSpawner").propPrefab, transform.position + dungeonSpawnPos + (Vector3)offset, Quaternion.identity);
                        // Tracked with the floor's other network objects and then spawned for
                        // clients.
                        floorRelatedNetworkObjects.Add(spawner);
                        NetworkServer.Spawn(spawner);
                        // Each IRandomID component gets the next number from monsterRand, so the
                        // values depend on the room order.
                        var randomIDs = spawner.GetComponents<IRandomID>();
                        foreach (var id in randomIDs)
                            id.SetRandomID(monsterRand.Next());

                        RandomEnemyPhaseSpawner component = spawner.GetComponent<RandomEnemyPhaseSpawner>();
                        // The detect area always covers the whole room.
                        component.InitializeDetectArea(transform.position + (Vector3)offset, transform.position + (Vector3)offset + (Vector3)(Vector2)spawnAreaSize);
                        component.assignAggressiveGreeting = assignAggressiveGreeting;
                        // A custom spawn area is given in room-local tiles and moved by the room's
                        // origin and the generator's position.
                        if (roomInstance.Metadata.isCustomSpawnAreaEnabled)
                        {
                            component.InitializeSpawnArea(transform.position + (Vector3)offset + (Vector3)roomInstance.Metadata.customSpawnArea_LB, transform.position + (Vector3)offset + (Vector3)roomInstance.Metadata.customSpawnArea_RT);
                        }
                        else
                        {
                            component.InitializeSpawnArea(transform.position + (Vector3)offset, transform.position + (Vector3)offset + (Vector3)(Vector2)spawnAreaSize);
                        }

                        // Doors and traps from drawing are handed over when the room has any.
                        if (roomDoors.ContainsKey(roomInstance))
                        {
                            component.AddDoors(roomDoors[roomInstance]);
                        }
                        if (roomTraps.ContainsKey(roomInstance))
                        {
                            component.AddTraps(roomTraps[roomInstance]);
                        }

                        // Stat bonuses add up: the stage's values and hard-mode defense first,
                        // then this generator's own bonuses.
                        if (meta)
                        {
                            component.expBonus += meta.additionalEXP;
                            component.additionalHPPercent += meta.additionalHP;
                            component.additionalAtkPercent += meta.additionalATK;

                            var stageDefenseBonus = DungeonManager.Instance.GetHardModeDefense(meta.name);
                            component.additionalDefense += meta.additionalDEF + stageDefenseBonus;
                        }

                        component.expBonus += this.expBonus;
                        component.additionalHPPercent += this.additionalHPPercent;
                        component.additionalAtkPercent += this.additionalAtkPercent;
                        component.additionalDefense += this.additionalDefense;
                        component.hardBattleParameter = currentHardBattleMode;

                        // 반복 중 선택된 instance는 약한 몬스터 스폰 / 그 이외는 일반 스폰
                        if (selectedList.Contains(roomInstance))
                        {
                            // Weak rooms draw from the weak pool and do not ambush.
                            component.spawnPhases = weakMonsterSpawnPool.GetRandom(monsterRand).GeneratePhaseData(PlayerSpawner.MultiplayerList.Count, proliferateState);
                            component.spawnPhases.ambush = false;

                            if (meta)
                            {
                                // IndexOf looks up the generated phases in the stage's normal
                                // phase array and gives −1 when they are not an element of it. The
                                // room's minimap entry, if it has one, receives that index and the
                                // final difficulty.
                                var idx = Array.IndexOf(meta.normalMonsterSpawnPhases, component.spawnPhases);
                                HUDMapData data;
                                if (hudMap.TryGetValue(roomInstance, out data))
                                {
                                    data.difficulty = difficulty;
                                    data.monsterIdx = idx;
                                }
                            }
                        }
                        else
                        {
                            // All other monster rooms draw from the normal pool with ambush on.
                            component.spawnPhases = monsterSpawnPool.GetRandom(monsterRand).GeneratePhaseData(PlayerSpawner.MultiplayerList.Count, proliferateState);
                            component.spawnPhases.ambush = true;

                            if (meta)
                            {
                                var idx = Array.IndexOf(meta.normalMonsterSpawnPhases, component.spawnPhases);
                                
                                HUDMapData data;
                                if (hudMap.TryGetValue(roomInstance, out data))
                                {
                                    data.difficulty = difficulty;
                                    data.monsterIdx = idx;
                                }
                            }
                        }

                        spawnPositions.Add(roomInstance);
                    }
                }
            }

            // Each battle zone gets phaseCount phases from the normal pool and the same bonus sum
            // that random spawners receive.
            foreach(var battleZone in allBattleZones)
            {
                List<MonsterSpawnPhases> phases = new List<MonsterSpawnPhases>();
                for (int i = 0; i < battleZone.phaseCount; i++)
                {
                    phases.Add(monsterSpawnPool.GetRandom(monsterRand).GeneratePhaseData(PlayerSpawner.MultiplayerList.Count, proliferateState));
                }

                // These locals share names with the generator's fields; the this. prefix below
                // reads the fields.
                int expBonus = 0;
                float additionalHPPercent = 0f;
                float additionalAtkPercent = 0f;
                int additionalDefense = 0;

                if (meta)
                {
                    expBonus += meta.additionalEXP;
                    additionalHPPercent += meta.additionalHP;
                    additionalAtkPercent += meta.additionalATK;

                    var stageDefenseBonus = DungeonManager.Instance.GetHardModeDefense(meta.name);
                    additionalDefense += meta.additionalDEF + stageDefenseBonus;
                }

                expBonus += this.expBonus;
                additionalHPPercent += this.additionalHPPercent;
                additionalAtkPercent += this.additionalAtkPercent;
                additionalDefense += this.additionalDefense;

                Debug.Log($"battle zone detected. added exp bonus: {expBonus}, additional HP: {additionalHPPercent}, additional ATK: {additionalAtkPercent}, additional DEF: {additionalDefense}");

                battleZone.SetSpawnData(this,phases,currentHardBattleMode,expBonus,additionalHPPercent,additionalAtkPercent,additionalDefense);
            }

            yield return null;

            // HP 회복 상자 배치
            if (allBreakableProps.Count > 0)
            {
                // Decides whether this floor gets one HP box. With three or more players, any
                // nodeProgress above 0 qualifies. Otherwise only odd values do: for example, 3
                // gives a box and 4 does not.
                int count = 0;
                if (PlayerSpawner.MultiplayerList.Count >= 3)
                {
                    var door = floor.nodeProgress;
                    if (door > 0)
                    {
                        count = 1;
                        Debug.Log($"floor.globalX is {floor.nodeProgress} : HP Reward Floor");
                    }
                }
                else
                {
                    var door = floor.nodeProgress;
                    if (door >= 0 && door % 2 == 1)
                    {
                        count = 1;
                        Debug.Log($"floor.globalX is {floor.nodeProgress} : HP Reward Floor");
                    }
                }

                // Each swap creates the replacement at the old prop's position with the old prop's
                // RandomID, destroys the old prop, and drops it from the list so it cannot be
                // picked again.
                for (int j = 0; j < count; j++)
                {
                    int propIdx = propRand.Next(0, allBreakableProps.Count);
                    Vector3 worldPos = allBreakableProps[propIdx].transform.position;
                    BreakableProp curBreakable = allBreakableProps[propIdx].GetComponent<BreakableProp>();
                    PropEntity prop = PropDatabase.GetRandomHPBreakable(propRand);

                    CreateProp(curBreakable.RandomID, prop, worldPos, Vector3.one, null);
                    DestroyProp(allBreakableProps[propIdx]);
                    allBreakableProps.RemoveAt(propIdx);
                }
            }

            // 돈상자 배치 (2개)
            int count2 = Mathf.Min(allBreakableProps.Count, 2);
            // Up to two gold boxes, fewer when fewer breakables remain.
            for (int j = 0; j < count2; j++)
            {
                int propIdx = propRand.Next(0, allBreakableProps.Count);
                Vector3 worldPos = allBreakableProps[propIdx].transform.position;
                BreakableProp curBreakable = allBreakableProps[propIdx].GetComponent<BreakableProp>();
                PropEntity prop = PropDatabase.GetRandomGoldBreakable(propRand);

                CreateProp(curBreakable.RandomID, prop, worldPos, Vector3.one, null);
                DestroyProp(allBreakableProps[propIdx]);
                allBreakableProps.RemoveAt(propIdx);
            }

            // MP 회복 상자 배치 (낮은 확률)
            if (allBreakableProps.Count > 0 && propRand.NextDouble() < 0.05)
            {
                // A single MP box with a 5 percent chance, drawn from propRand, if any breakable
                // is left.
                int propIdx = propRand.Next(0, allBreakableProps.Count);
                Vector3 worldPos = allBreakableProps[propIdx].transform.position;
                BreakableProp curBreakable = allBreakableProps[propIdx].GetComponent<BreakableProp>();
                PropEntity prop = PropDatabase.GetRandomMPBreakable(propRand);

                CreateProp(curBreakable.RandomID, prop, worldPos, Vector3.one, null);
                DestroyProp(allBreakableProps[propIdx]);
                allBreakableProps.RemoveAt(propIdx);
            }

            yield return null;

            #region 일반적인 여행자 배치

            // Runs only when a traveler preset was loaded and its room was placed in this layout.
            if (travelerRoomArea != null)
            {
                // The room's tile origin; the spawn point is picked relative to it.
                Vector2 roomPosition = new Vector2(travelerRoomArea.pos.x * 26, travelerRoomArea.pos.y * 18);
                Vector2Int spawnAreaSize = GridDungeonGenerator.GetTileSizeFromType(travelerRoomArea.Metadata.type);

                TileBasedRoomInstance corridor = travelerRoomArea;
                Vector3 localPos;

                while (true)
                {
                    // Uses the preset's custom area when it is enabled, otherwise the room's tile
                    // area inset by one tile on each side, as for spawners.
                    if (corridor.Metadata.isCustomSpawnAreaEnabled)
                    {
                        localPos = new Vector3(
                            (float)monsterRand.NextDouble() * (corridor.Metadata.customSpawnArea_RT.x - corridor.Metadata.customSpawnArea_LB.x) + corridor.Metadata.customSpawnArea_LB.x,
                            (float)monsterRand.NextDouble() * (corridor.Metadata.customSpawnArea_RT.y - corridor.Metadata.customSpawnArea_LB.y) + corridor.Metadata.customSpawnArea_LB.y
                        );
                    }
                    else
                    {
                        localPos = new Vector3(
                            (float)monsterRand.NextDouble() * (spawnAreaSize.x - 2f) + 1f,
                            (float)monsterRand.NextDouble() * (spawnAreaSize.y - 2f) + 1f
                        );
                    }

                    // A circle of radius 1.5 must be clear of the blocking layer. On a hit the
                    // coroutine waits a frame and draws a new point, repeating until one is clear.
                    if (Physics2D.CircleCast(transform.position + localPos + (Vector3)roomPosition, 1.5f , Vector2.zero, 0f, CombatManager.BlockCharacterLayerMask))
                    {
                        yield return null;
                    }
                    else
                    {
                        break;
                    }
                }

                DungeonManager.Instance.SpawnTravelers(this, transform.position + localPos + (Vector3)roomPosition);
            }

            #endregion
        }

        yield return null;
    }


    /// <summary>
    /// Returns true when the counter is below roadRoomCreateChance and a draw in [0,1) is at most
    /// roadRoomCreateRatio; with the default ratio of 0, only a draw of exactly 0 passes. The
    /// counter is a by-value int, so its increment is not seen by the caller.
    /// </summary>
    private     bool CheckRoadRoomCreateChance(System.Random rand, int roadRoomCreateCounter, out bool roadRoomCreate)
    {
        if(roadRoomCreateCounter < roadRoomCreateChance && rand.NextDouble() <= roadRoomCreateRatio)
        {
            roadRoomCreateCounter++;
            roadRoomCreate = true;
            return true;
        }

        roadRoomCreate = false;
        return false;
    }

    /// <summary>
    /// Adds one hidden map icon per room and then per road, with each icon's rectangle taken from
    /// the cell's tile origin and footprint.
    /// </summary>
    protected override void GenerateMapUIInner(UI_Map mapTransform)
    {
        foreach (var roomInstance in roomList)
        {
            var offset = new Vector2Int(roomInstance.pos.x * 26, roomInstance.pos.y * 18);
            var size = new Vector2Int(roomInstance.size.x * 26, roomInstance.size.y * 18);

            var roomMapIcon = Instantiate(mapRoomIconPrefab, mapTransform.contentsChild);
            // SetRect receives the teleport point in world space plus the world bottom-left and
            // top-right of the footprint.
            roomMapIcon.SetRect(mapTransform, (Vector2)transform.position + (Vector2)offset + roomInstance.TeleportPoint, (Vector2)transform.position + (Vector2)offset, (Vector2)transform.position + (Vector2)offset + (Vector2)size);
            roomMapIcon.Connect(roomInstance);
            roomMapIcon.gameObject.SetActive(false);
            mapTransform.AddRoom(roomMapIcon);
        }

        foreach (var roadInstance in roadList)
        {
            var offset = new Vector2Int(roadInstance.pos.x * 26, roadInstance.pos.y * 18);
            var size = new Vector2Int(roadInstance.size.x * 26, roadInstance.size.y * 18);

            var roomMapIcon = Instantiate(mapRoadIconPrefab, mapTransform.contentsChild);
            roomMapIcon.SetRect(mapTransform, (Vector2)transform.position + (Vector2)offset + roadInstance.TeleportPoint, (Vector2)transform.position + (Vector2)offset, (Vector2)transform.position + (Vector2)offset + (Vector2)size);
            roomMapIcon.Connect(roadInstance);
            roomMapIcon.gameObject.SetActive(false);
            mapTransform.AddRoom(roomMapIcon);
        }
    }

    /// <summary>
    /// Returns the live values of hudMap, which exist only for rooms and roads that
    /// DrawRoomInstance drew.
    /// </summary>
    public override IEnumerable<HUDMapData> CreateHUDMapUI()
    {
        return hudMap.Values;
    }

    /// <summary>
    /// Only anchor cells are keys, so asking for the upper cell of a TWO_V room returns null.
    /// </summary>
    public TileBasedRoomInstance FindRoom(Vector2Int area)
    {
        if (roomInstances.ContainsKey(area))
        {
            return roomInstances[area];
        }
        return null;
    }

    // 현재 로컬 tilemap 설치는 맵 크기와 무관하게 26 * 18로 샘플링을 다르게 함
    private void DrawRoomInstance(TileBasedRoomInstance instance, System.Random propRandom)
    {
        // Paints a room or road into the tilemaps at its cell origin. It then fixes up passages
        // and doors, walls off missing neighbours, places props and builds the minimap texture and
        // entry.
        Vector3Int offset = new Vector3Int(26 * instance.pos.x, 18 * instance.pos.y, 0);
        Vector3 worldOffset = offset;

        // The footprint in tiles, one texture pixel per tile.
        Vector2Int size = new Vector2Int(instance.size.x * 26, instance.size.y * 18);

        Texture2D texture = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false, false) { filterMode = FilterMode.Point };
        // Both names refer to the same texture object.
        Texture2D hiddenTileTexture = texture;
        // Per-tile classes for the minimap: 2 is pit or water, 1 is other ground, and 0 is no
        // ground.
        int[][] hiddenTiles = new int[size.x][];
        for (int i = 0; i < size.x; i++)
        {
            hiddenTiles[i] = new int[size.y];
        }
        List<Vector2Int[]> openedPassageTiles = new List<Vector2Int[]>();

        //? 타일 설치
        // instance.range에 기초하여 루프
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                // Layer coordinates are room-local, and the tilemap position adds the cell origin.
                Vector3Int translatedPos = offset + new Vector3Int(x, y, 0);
                bool isWater = false;

                TileBase ground = instance.Metadata.mainLayer.GetGroundTile(x, y);
                SetGroundTile(translatedPos, ground);
                if (ground)
                {
                    GroundTileEntity entity = TileDatabase.FindGroundTile(ground);
                    if (entity)
                    {
                        if (entity.type == GroundTileEntity.Type.Pit || entity.type == GroundTileEntity.Type.Water)
                        {
                            isWater = true;
                        }
                    }
                }

                TileBase upperGround = instance.Metadata.mainLayer.GetUpperGroundTile(x, y);
                SetUpperGroundTile(translatedPos, upperGround);
                if (upperGround)
                {
                    GroundTileEntity entity = TileDatabase.FindGroundTile(upperGround);
                    if (entity)
                    {
                        if (entity.type == GroundTileEntity.Type.Pit || entity.type == GroundTileEntity.Type.Water)
                        {
                            isWater = true;
                        }
                    }
                }

                TileBase wallTile = instance.Metadata.mainLayer.GetWallTile(x, y);
                SetWallTile(translatedPos, wallTile);

                TileBase cliffTile = instance.Metadata.mainLayer.GetCliffTile(x, y);
                SetCliffTile(translatedPos, cliffTile);


                // A tile counts as water if either its ground or its upper ground is pit or water.
                if (isWater)
                {
                    hiddenTiles[x][y] = 2;
                }
                else if (ground)
                {
                    hiddenTiles[x][y] = 1;
                }
                else
                {
                    hiddenTiles[x][y] = 0;
                }
            }
        }

        EGridRoomType type = instance.Metadata.type;
        // The number of openings for this room type; bit i of the passage mask stands for opening
        // i.
        int passageCount = GridDungeonGenerator.GetPassageCount(type);
        // Outline walls painted into empty neighbouring cells are 14 tiles deep.
        int passageWallHeight = 14;
        // Replaces any earlier door list for this instance.
        roomDoors[instance] = new List<RoomDoor>();
        for (int i = 0; i < passageCount; i++)
        {
            if ((instance.passage & Passage[i]) == Passage[i])
            {
                // 기본적인 베이킹된 타일에서, 통로가 열린 방향에 맞춰서 벽 타일 배치를 수정함
                if (instance.Metadata.hasPassage[i])
                {
                    // A preset that has a variant for an open passage has its passage area redrawn
                    // from that layer over the main layer, including the minimap classes.
                    for (int x = instance.Metadata.passageArea[i].x; x < instance.Metadata.passageArea[i].x + instance.Metadata.passageArea[i].width; x++)
                    {
                        for (int y = instance.Metadata.passageArea[i].y; y < instance.Metadata.passageArea[i].y + instance.Metadata.passageArea[i].height; y++)
                        {
                            Vector3Int translatedPos = offset + new Vector3Int(x, y, 0);
                            bool isWater = false;

                            TileBase ground = instance.Metadata.passageLayer[i].GetGroundTile(x, y);
                            SetGroundTile(translatedPos, ground);
                            if (ground)
                            {
                                GroundTileEntity entity = TileDatabase.FindGroundTile(ground);
                                if (entity)
                                {
                                    if (entity.type == GroundTileEntity.Type.Pit || entity.type == GroundTileEntity.Type.Water)
                                    {
                                        isWater = true;
                                    }
                                }
                            }

                            TileBase upperGround = instance.Metadata.passageLayer[i].GetUpperGroundTile(x, y);
                            SetUpperGroundTile(translatedPos, upperGround);
                            if (upperGround)
                            {
                                GroundTileEntity entity = TileDatabase.FindGroundTile(upperGround);
                                if (entity)
                                {
                                    if (entity.type == GroundTileEntity.Type.Pit || entity.type == GroundTileEntity.Type.Water)
                                    {
                                        isWater = true;
                                    }
                                }
                            }

                            TileBase wallTile = instance.Metadata.passageLayer[i].GetWallTile(x, y);
                            SetWallTile(translatedPos, wallTile);

                            TileBase cliffTile = instance.Metadata.passageLayer[i].GetCliffTile(x, y);
                            SetCliffTile(translatedPos, cliffTile);

                            if (isWater)
                            {
                                hiddenTiles[x][y] = 2;
                            }
                            else if (ground)
                            {
                                hiddenTiles[x][y] = 1;
                            }
                            else
                            {
                                hiddenTiles[x][y] = 0;
                            }


                        }
                    }
                }

                // Doors are placed for every open passage, whether or not the preset has a passage
                // variant.
                Vector2Int[] tileIdxs = GridDungeonGenerator.GetPassageTileIdx(type, i, out EGridRoomPassageDir doorDir);

                RoomDoor doorPrefab;
                switch (doorDir)
                {
                    case EGridRoomPassageDir.Up:
                    case EGridRoomPassageDir.Down:
                        doorPrefab = doorPrefab_H;
                        break;

                    case EGridRoomPassageDir.Left:
                    case EGridRoomPassageDir.Right:
                        doorPrefab = doorPrefab_V;
                        break;

                    default:
                        doorPrefab = null;
                        break;
                }

                // The door sits at the midpoint of the first and last passage tiles, shifted half
                // a tile right. For example, tiles (12,17) to (15,17) give (14,17). Doors for
                // openings facing left or right are also lowered by 3 tiles.
                Vector3 doorPos = ((Vector2)tileIdxs[0] + (Vector2)tileIdxs[tileIdxs.Length - 1]) / 2f;
                doorPos.x += 0.5f;
                if (doorDir == EGridRoomPassageDir.Left || doorDir == EGridRoomPassageDir.Right)
                {
                    doorPos.y -= 3;
                }

                // 만약 서버라면
                if (NetworkPlayer.Self && NetworkPlayer.Self.isServer)
                {
                    // Only the server instantiates doors, parents them to the generator and spawns
                    // them for clients; elsewhere the room's door list stays empty.
                    RoomDoor door = Instantiate(doorPrefab, transform.position + doorPos + worldOffset, Quaternion.identity, transform);
                    NetworkServer.Spawn(door.gameObject);
                    roomDoors[instance].Add(door);
                }

                // Remembered so these tiles are marked on the minimap after the fill below.
                openedPassageTiles.Add(GridDungeonGenerator.GetPassageTileIdx(type, i, out _));
            }
            else
            {
                // For a closed opening, finds the neighbouring cell that opening faces.
                Vector2Int connectedPos = GridDungeonGenerator.GetConnectedPosition(type, i);
                Vector2Int roomPos = instance.pos + connectedPos;

                //? 이웃하는 방이 없다면
                if (!roomsByPosition.ContainsKey(roomPos))
                {
                    // 이웃하는 방이 없는 방향에 대해서, 벽을 칠한다.
                    Vector3Int nextOffset = new Vector3Int(connectedPos.x * 26, connectedPos.y * 18, 0);  //이웃하는 방이 놓이는 자리
                    // When no room or road occupies that cell, the half of it facing this room is
                    // filled with outline wall and roof, 14 tiles deep. Up fills rows 0 to 13 of
                    // the cell above, and Down fills rows 4 to 17 of the cell below.
                    EGridRoomPassageDir dir = GridDungeonGenerator.GetPassageDir(type, i);
                    switch (dir)
                    {
                        case EGridRoomPassageDir.Up:
                            for (int x = 0; x < 26; x++)
                            {
                                for (int y = 0; y < passageWallHeight; y++)
                                {
                                    roof.SetTile(offset + nextOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                                    wall.SetTile(offset + nextOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                                }
                            }
                            break;

                        case EGridRoomPassageDir.Down:
                            for (int x = 0; x < 26; x++)
                            {
                                for (int y = 18 - passageWallHeight; y < 18; y++)
                                {
                                    roof.SetTile(offset + nextOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                                    wall.SetTile(offset + nextOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                                }
                            }
                            break;

                        // Left fills columns 12 to 25 of the cell to the left, and Right fills
                        // columns 0 to 13 of the cell to the right.
                        case EGridRoomPassageDir.Left:
                            for (int x = 26 - passageWallHeight; x < 26; x++)
                            {
                                for (int y = 0; y < 18; y++)
                                {
                                    roof.SetTile(offset + nextOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                                    wall.SetTile(offset + nextOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                                }
                            }
                            break;

                        case EGridRoomPassageDir.Right:
                            for (int x = 0; x < passageWallHeight; x++)
                            {
                                for (int y = 0; y < 18; y++)
                                {
                                    roof.SetTile(offset + nextOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                                    wall.SetTile(offset + nextOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                                }
                            }
                            break;
                    }
                }
            }
        }

        // Converts the tile classes to pixels: water is grey and ground a translucent dark blue.
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                if (hiddenTiles[x][y] == 2)
                {
                    hiddenTileTexture.SetPixel(x, y, Color.gray);
                }
                else if (hiddenTiles[x][y] == 1)
                {
                    hiddenTileTexture.SetPixel(x, y, new Color(0.1f, 0.1f, 0.25f, 0.6f));
                }
                else
                {
                    // An empty tile becomes white when any of its eight neighbours inside the room
                    // is not empty, which draws an outline around the floor. Empty tiles with no
                    // such neighbour stay transparent.
                    bool hasAdjcentNotClear = false;
                    for (int aX = -1; aX <= 1; aX++)
                    {
                        for (int aY = -1; aY <= 1; aY++)
                        {
                            if (aX == 0 && aY == 0)
                                continue;

                            if (((x + aX) >= 0) && ((x + aX) < size.x) && (y + aY) >= 0 && (y + aY) < size.y)
                            {
                                if (hiddenTiles[x + aX][y + aY] != 0)
                                {
                                    hasAdjcentNotClear = true;
                                    break;
                                }
                            }
                        }
                        if (hasAdjcentNotClear)
                        {
                            break;
                        }
                    }

                    if (hasAdjcentNotClear)
                    {
                        hiddenTileTexture.SetPixel(x, y, Color.white);
                    }
                    else
                    {
                        hiddenTileTexture.SetPixel(x, y, Color.clear);
                    }
                }
            }
        }
        // Open passage tiles are painted last so they show over the other classes.
        foreach (Vector2Int[] pd in openedPassageTiles)
        {
            foreach (Vector2Int p in pd)
            {
                hiddenTileTexture.SetPixel(p.x, p.y, Color.green);
            }
        }

        hiddenTileTexture.Apply();

        // Owned by the generator from here on; OnDestroy destroys it.
        managedTextures.Add(hiddenTileTexture);

        //? 벽 설치
        // 이웃한 방이 없는 모서리 칸에 벽을 설치
        Vector2Int topleftPos = GridDungeonGenerator.GetEdgePosition(instance.Metadata.type, ERoomCornerType.UpLeft);
        // Each of the four diagonal cells, when empty, gets a 14 by 14 block in the corner
        // touching this room. For the up-left cell that is x 12 to 25 and y 0 to 13.
        Vector3Int topleftOffset = new Vector3Int(topleftPos.x * 26, topleftPos.y * 18, 0);
        if (!roomsByPosition.ContainsKey(instance.pos + topleftPos))
        {
            for (int x = 26 - passageWallHeight; x < 26; x++)
            {
                for (int y = 0; y < passageWallHeight; y++)
                {
                    roof.SetTile(offset + topleftOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                    wall.SetTile(offset + topleftOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                }
            }
        }

        // Up-right: x 0 to 13, y 0 to 13 of that cell.
        Vector2Int toprightPos = GridDungeonGenerator.GetEdgePosition(instance.Metadata.type, ERoomCornerType.UpRight);
        Vector3Int toprightOffset = new Vector3Int(toprightPos.x * 26, toprightPos.y * 18, 0);
        if (!roomsByPosition.ContainsKey(instance.pos + toprightPos))
        {
            for (int x = 0; x < passageWallHeight; x++)
            {
                for (int y = 0; y < passageWallHeight; y++)
                {
                    roof.SetTile(offset + toprightOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                    wall.SetTile(offset + toprightOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                }
            }
        }

        // Down-left: x 12 to 25, y 4 to 17 of that cell.
        Vector2Int bottomleftPos = GridDungeonGenerator.GetEdgePosition(instance.Metadata.type, ERoomCornerType.DownLeft);
        Vector3Int bottomleftOffset = new Vector3Int(bottomleftPos.x * 26, bottomleftPos.y * 18, 0);
        if (!roomsByPosition.ContainsKey(instance.pos + bottomleftPos))
        {
            for (int x = 26 - passageWallHeight; x < 26; x++)
            {
                for (int y = 18 - passageWallHeight; y < 18; y++)
                {
                    roof.SetTile(offset + bottomleftOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                    wall.SetTile(offset + bottomleftOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                }
            }
        }

        // Down-right: x 0 to 13, y 4 to 17 of that cell.
        Vector2Int bottomrightPos = GridDungeonGenerator.GetEdgePosition(instance.Metadata.type, ERoomCornerType.DownRight);
        Vector3Int bottomrightOffset = new Vector3Int(bottomrightPos.x * 26, bottomrightPos.y * 18, 0);
        if (!roomsByPosition.ContainsKey(instance.pos + bottomrightPos))
        {
            for (int x = 0; x < passageWallHeight; x++)
            {
                for (int y = 18 - passageWallHeight; y < 18; y++)
                {
                    roof.SetTile(offset + bottomrightOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                    wall.SetTile(offset + bottomrightOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                }
            }
        }
        // 추가 장식 배치
        //! 장식 물품은 로컬로 놓이지만
        //! guid와는 무관하게 배치된다.
        //! 이로 인해 서버와 클라이언트가 비동기될 가능성이 있다.
        //! 이것이 문제가 되는 몬스터 배치와 프랍은 별도의 로직을 거친다.(ex. BreakableProp)
        // 랜덤 배치 없이 그대로 배치한다

        roomTraps[instance] = new List<ITrap>();
        // Main props are placed as authored, with positions relative to the room origin.
        foreach (TestPropMetadata prop in instance.Metadata.mainProps)
        {
            // A main prop inside an open passage's area is skipped because that area was redrawn
            // from the passage layer, whose own props are placed below.
            bool isConnected = false;
            for (int i = 0; i < passageCount; i++)
            {
                if ((instance.passage & Passage[i]) == Passage[i] &&
                    instance.Metadata.hasPassage[i] &&
                    GridDungeonGenerator.CheckPropInRect(new Vector3(prop.x, prop.y), instance.Metadata.passageArea[i])
                    )
                {
                    isConnected = true;
                    break;
                }
            }

            if (!isConnected)
            {
                var propEntity = PropDatabase.FindPropById(prop.id);
                var position = new Vector3(prop.x, prop.y);
                var options = prop.options;

                // Each created prop takes the next number from propRandom as its random ID, so the
                // order of rooms and props decides every ID.
                GameObject addedProp = CreateProp(propRandom.Next(), propEntity, transform.position + position + worldOffset, Vector3.one, options);
                if(addedProp)
                {
                    // Breakables are collected for the server's box swaps, and traps for the
                    // room's spawner.
                    if (PropDatabase.FindPropById(prop.id).type == PropEntity.PropType.Breakable)
                    {
                        allBreakableProps.Add(addedProp);
                    }

                    if (addedProp.TryGetComponent(out ITrap component))
                    {
                        roomTraps[instance].Add(component);
                    }
                }
            }
        }
        // 필요한 통로 타입에 일치하는 걸로 배치

        for (int i = 0; i < passageCount; i++)
        {
            // Props of a passage variant are placed only for openings that are open and have a
            // variant.
            if ((instance.passage & Passage[i]) == Passage[i] &&
                instance.Metadata.hasPassage[i]
                )
            {
                foreach (TestPropMetadata prop in instance.Metadata.passageProps[i])
                {
                    var propEntity = PropDatabase.FindPropById(prop.id);
                    var position = new Vector3(prop.x, prop.y);
                    var options = prop.options;

                    GameObject addedProp = CreateProp(propRandom.Next(), propEntity, transform.position + position + worldOffset, Vector3.one, options);
                    if (addedProp)
                    {
                        if (PropDatabase.FindPropById(prop.id).type == PropEntity.PropType.Breakable)
                        {
                            allBreakableProps.Add(addedProp);
                        }

                        if (addedProp.TryGetComponent(out ITrap component))
                        {
                            roomTraps[instance].Add(component);
                        }
                    }
                }
            }
        }
        


        // HUD Map 데이터 생성
        HUDMapData data = new HUDMapData
        {
            name = instance.Metadata.name,
            bottomLeft = (Vector2)transform.position + (Vector2)worldOffset,
            topRight = (Vector2)transform.position + (Vector2)worldOffset + (Vector2)size,
            sprite = hiddenTileTexture
        };
        // Add expects that this instance was not drawn before.
        hudMap.Add(instance, data);
    }

    /// <summary>
    /// Picks deterministically from the given seed, or returns null when no prefabs are set.
    /// </summary>
    public override GameObject GetFloorNodePrefab(int randomSeed)
    {
        if(floorNodePrefabs.Length == 0)
        {
            return null;
        }
        System.Random propRand = new System.Random(randomSeed);

        return floorNodePrefabs.GetRandom(propRand);
    }

    /// <summary>
    /// Rebuilds every preset list and quota from the folders and this floor's flags, drawing random
    /// choices from the caller's layout stream. It runs at the start of every attempt.
    /// </summary>
    private void LoadAllRoomPresetData(System.Random rand)
    {
        entrancePresetList.Clear();
        exitPresetListByPassageDir.Clear();
        combatPresetListByPassageDir.Clear();
        essentialPresetListByPassageDir.Clear();
        eventPresetListByPassageDir.Clear();
        hiddenPresetListByPassageDir.Clear();

        roadPresetListByPassage.Clear();

        // Keys 0 to 3 always exist after this, so GenerateInner can copy and index them without
        // checks.
        for (int i = 0; i < 4; i++)
        {
            exitPresetListByPassageDir.Add(i, new List<PresetData>());
            combatPresetListByPassageDir.Add(i, new List<PresetData>());
            essentialPresetListByPassageDir.Add(i, new List<PresetData>());
            eventPresetListByPassageDir.Add(i, new List<PresetData>());
            hiddenPresetListByPassageDir.Add(i, new List<PresetData>());
        }

        exitPresetListByTaged.Clear();
        essentialPresetListByTaged.Clear();
        eventPresetListByTaged.Clear();
        hiddenPresetListByTaged.Clear();

        // isTagedExitRoom is not reset here; it is assigned only when exit presets exist.
        essentialRoomCount = 0;
        essentialRoomCountByTaged = 0;
        hiddenRoomCount = 0;
        hiddenRoomCountByTaged = 0;
        isTagedEventRoom = false;

        //? 시작, 끝
        List<TestRoomMetadata> tempList;
        
        //엑스피 던전일경우 
        if (floorMainEventType == EFloorMainEventType.EXP)
        {
            // EXP floors take their entrance presets from a separate folder.
            tempList = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Entrance_Exp);
        }
        else
        {
            tempList = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Entrance);
        }
        
        // Every entrance preset is loaded, and one is chosen when the layout starts.
        foreach (var data in tempList)
        {
            LoadRoomPresetData(data, ERoomPurpose.Entrance);
        }

        // Only one exit preset is kept, chosen at random, and its tag decides which branch of
        // GenerateInner places it.
        tempList = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Exit);
        if (tempList.Count > 0)
        {
            // 랜덤하게 선정
            TestRoomMetadata temp = tempList.GetRandom(rand);
            isTagedExitRoom = CheckTag(temp,out int roomLevel);
            LoadRoomPresetData(temp, ERoomPurpose.Exit);
        }

        //? 선정된 프리셋, 몹 많음, 함정 많음
        tempList = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Combat);
        foreach (var data in tempList)
        {
            LoadRoomPresetData(data, ERoomPurpose.Combat);
        }
        // Lowers the combat quota so it can be met with the presets available.
        if(tempList.Count < combatRoomCount)
        {
            combatRoomCount = tempList.Count;
            Debug.LogError("전투방 데이터가 설정한 전투방 생성 갯수보다 적습니다.");
        }

        // 필수 방
        tempList = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Essential);
        foreach (var data in tempList)
        {
            // Each essential preset raises either the tagged or the untagged essential quota.
            if(CheckTag(data, out _))
            {
                essentialRoomCountByTaged++;
            }
            else
            {
                essentialRoomCount++;
            }
            LoadRoomPresetData(data, ERoomPurpose.Essential);
        }

        FloorData floor;
        // Merchant, traveler and hidden rooms depend on this floor's entry in DungeonManager.
        if (DungeonManager.Instance.generatedFloors.TryGetValue(guid, out floor))
        {
            // A merchant adds one random merchant preset to the essential quota.
            if (floor.generateMerchantType > 0)
            {
                var preset = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Merchant).GetRandom(rand);
                essentialRoomCount++;
                LoadRoomPresetData(preset, ERoomPurpose.Essential);
            }

            // A traveler room is kept in travelerRoomMetadata so CreateRoomInstance can recognise
            // it.
            if (floor.hasTraveler)
            {
                travelerRoomMetadata = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Traveler).GetRandom(rand);
                essentialRoomCount++;
                LoadRoomPresetData(travelerRoomMetadata, ERoomPurpose.Essential);
            }
            else
            {
                travelerRoomMetadata = null;
            }

            // All presets in one randomly chosen hidden folder are loaded, each raising the tagged
            // or untagged hidden quota.
            if (floor.hiddenRoomCount > 0)
            {
                if (presetDirectory_Hidden.Length != 0)
                {
                    int index = rand.Next(0, presetDirectory_Hidden.Length);
                    tempList = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Hidden[index]);
                    {
                        foreach (var data in tempList)
                        {
                            if (CheckTag(data, out _))
                            {
                                hiddenRoomCountByTaged++;
                            }
                            else
                            {
                                hiddenRoomCount++;
                            }
                            LoadRoomPresetData(data, ERoomPurpose.Hidden);
                        }
                    }
                }
                else
                {
                    Debug.LogError(this.name + " 비밀방 생성 층 오류 : 정의된 비밀방 경로가 없습니다.");
                }
            }
        }

        // Event rooms are skipped on quest-board floors and on RandomEncounter floors.
        if (floorMainEventType != EFloorMainEventType.RandomEncounter)
        {
            if (string.IsNullOrEmpty(questBoardEventId))
            {
                List<TestRoomMetadata> tempList2 = new List<TestRoomMetadata>();
                tempList = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Event);
                // Candidates are presets whose name starts, before the first space, with the event
                // type's name, ignoring case. EXP floors get no event room, and when nothing
                // matches none is loaded.
                string eventType = floorMainEventType.ToString().ToUpper();
                if (eventType != "EXP")
                {
                    // 이름의 첫 단어가 이벤트 타입과 같은 보상 방을 찾음
                    foreach (var data in tempList)
                    {
                        var splitName = data.name.Split(' ');

                        if (splitName[0].ToUpper().Equals(eventType))
                        {
                            tempList2.Add(data);
                        }
                    }

                    if (tempList2.Count > 0)
                    {
                        TestRoomMetadata temp = tempList2.GetRandom(rand);
                        isTagedEventRoom = CheckTag(temp, out _);
                        LoadRoomPresetData(temp, ERoomPurpose.Event);
                    }
                }
            }
            else
            {
                Debug.Log("퀘스트 층은 보상 방을 생성하지 않음");
            }
        }
        else
        {
            Debug.LogWarning("[경고] 현재는 RandomEncounter 파라미터가 쓰이지 않습니다.");
        }

        if (ScreenFader.Instance)
        {
            if(ScreenFader.Instance.DemoBuild == false || ScreenFader.Instance.IsTestMode)
            {
                // Next(0,100) yields 0 to 99, so the test passes for 0 to 3: four chances in a
                // hundred.
                if(rand.Next(0, 100) <= 3)
                {
                    Debug.Log("랜덤 인카운터 방 생성");
                    var temparr = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Random);
                    if (temparr.Count > 0)
                    {
                        essentialRoomCount++;
                        LoadRoomPresetData(temparr.GetRandom(rand), ERoomPurpose.Essential);
                    }
                }
            }
        }

        // A positive pdType or luckyType adds one random preset from its folder to the essential
        // quota.
        if (pdType > 0)
        {
            TestRoomMetadata temp = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_PocketDimension).GetRandom(rand);
            essentialRoomCount++;
            LoadRoomPresetData(temp, ERoomPurpose.Essential);
        }

        if (luckyType > 0)
        {
            tempList = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Lucky);
            if (tempList.Count > 0)
            {
                essentialRoomCount++;
                LoadRoomPresetData(tempList.GetRandom(rand), ERoomPurpose.Essential);
            }
        }

        //* =================================================================================
        // 골목길
        //* =================================================================================
        tempList = ProceduralFloorMetadataBaker.Instance.GetPreset(presetDirectory_Road);
        // Every road preset is loaded, grouped by its opening bitmask.
        foreach (var data in tempList)
        {
            LoadRoomPresetData(data, ERoomPurpose.Corridor);
        }

        Debug.Log("Combat" + combatRoomCount);
        Debug.Log("Essential" + essentialRoomCount);
        Debug.Log("Essential Tagged" + essentialRoomCountByTaged);
        Debug.Log("Hidden" + hiddenRoomCount);
        Debug.Log("Hidden Tagged" + hiddenRoomCountByTaged);
    }

    /// <summary>
    /// 주어진 방 프리셋과 방의 목적을 체크하여 프리셋을 리스트에 등록함
    /// </summary>
    /// <param name="metadata">방 하나를 설명하는 프리셋 데이터</param>
    /// <param name="roomPurpose">방의 목적</param>
    private void LoadRoomPresetData(TestRoomMetadata metadata, ERoomPurpose roomPurpose)
    {
        //? 데이터 가공
        // 통로의 타입을 계산함
        int passageDir = 1;
        // Bit i of passage is set when opening i exists. For example, openings 0 and 2 give 1 + 4
        // = 5.
        int passage = 0;

        for (int i = 0; i < 8; i++)
        {
            // passageData[i]는 현재 방의 i번째 통로가 존재하는지 아닌지 설정
            if (metadata.hasPassage[i])
            {
                // passageDir 만큼 passage에 추가
                passage += passageDir;
            }
            passageDir *= 2;
        }

        // A preset without openings could never be attached, so it is logged and not registered.
        if (passage == 0)
        {
            Debug.LogError(string.Format("프리셋 데이터에 통로가 없습니다 [Type {0}]", metadata.type));
            return;
        }

        //? 등기
        // 리스트에 방 등록
        registeredRooms[roomPurpose].Add(metadata);

        // 목적에 맞는 프리셋 딕셔너리에서, 리스트를 생성
        switch (roomPurpose)
        {
            case ERoomPurpose.Entrance:
            case ERoomPurpose.Exit:
            case ERoomPurpose.Combat:
            case ERoomPurpose.Essential:
            case ERoomPurpose.Event:
            case ERoomPurpose.Hidden:

                //? 열릴 수 있는 통로 인덱스만 등록
                switch (metadata.type)
                {
                    // For a one-cell room, opening i is filed under the opposite direction: the
                    // opening facing up (index 0) attaches below a passage facing down (key 2).
                    case EGridRoomType.ONE:

                        // 현재 열린 통로 체크
                        if (((passage & Passage[0]) == Passage[0]))
                        {
                            AddRoomPresetList_PassageDir(2, new PresetData(0, Vector2Int.one, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if (((passage & Passage[1]) == Passage[1]))
                        {
                            AddRoomPresetList_PassageDir(3, new PresetData(1, Vector2Int.one, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if (((passage & Passage[2]) == Passage[2]))
                        {
                            AddRoomPresetList_PassageDir(0, new PresetData(2, Vector2Int.one, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if (((passage & Passage[3]) == Passage[3]))
                        {
                            AddRoomPresetList_PassageDir(1, new PresetData(3, Vector2Int.one, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        break;

                    case EGridRoomType.TWO_H:
                        // Openings 1 to 3 are on the right cell, hence offset right; openings 0, 4
                        // and 5 are on the left cell, matching the cells CreateRoomInstance gives
                        // them.
                        Vector2Int size_H = new Vector2Int(2, 1);
                        if ((passage & Passage[0]) == Passage[0])
                        {
                            AddRoomPresetList_PassageDir(2, new PresetData(0, size_H, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[1]) == Passage[1])
                        {
                            AddRoomPresetList_PassageDir(2, new PresetData(1, size_H, Vector2Int.right, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[2]) == Passage[2])
                        {
                            AddRoomPresetList_PassageDir(3, new PresetData(2, size_H, Vector2Int.right, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[3]) == Passage[3])
                        {
                            AddRoomPresetList_PassageDir(0, new PresetData(3, size_H, Vector2Int.right, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[4]) == Passage[4])
                        {
                            AddRoomPresetList_PassageDir(0, new PresetData(4, size_H, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[5]) == Passage[5])
                        {
                            AddRoomPresetList_PassageDir(1, new PresetData(5, size_H, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        break;

                    case EGridRoomType.TWO_V:
                        // Openings 0, 1 and 5 are on the upper cell, hence offset up.
                        Vector2Int size_V = new Vector2Int(1, 2);
                        if ((passage & Passage[0]) == Passage[0])
                        {
                            AddRoomPresetList_PassageDir(2, new PresetData(0, size_V, Vector2Int.up, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[1]) == Passage[1])
                        {
                            AddRoomPresetList_PassageDir(3, new PresetData(1, size_V, Vector2Int.up, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[2]) == Passage[2])
                        {
                            AddRoomPresetList_PassageDir(3, new PresetData(2, size_V, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[3]) == Passage[3])
                        {
                            AddRoomPresetList_PassageDir(0, new PresetData(3, size_V, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[4]) == Passage[4])
                        {
                            AddRoomPresetList_PassageDir(1, new PresetData(4, size_V, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[5]) == Passage[5])
                        {
                            AddRoomPresetList_PassageDir(1, new PresetData(5, size_V, Vector2Int.up, passage, roomPurpose, metadata));
                        }
                        break;

                    case EGridRoomType.FOUR:
                        // The offset names the quarter holding each opening: 0 and 7 top-left, 1
                        // and 2 top-right, 3 and 4 bottom-right, 5 and 6 bottom-left.
                        Vector2Int size_F = new Vector2Int(2, 2);
                        if ((passage & Passage[0]) == Passage[0])
                        {
                            AddRoomPresetList_PassageDir(2, new PresetData(0, size_F, Vector2Int.up, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[1]) == Passage[1])
                        {
                            AddRoomPresetList_PassageDir(2, new PresetData(1, size_F, Vector2Int.one, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[2]) == Passage[2])
                        {
                            AddRoomPresetList_PassageDir(3, new PresetData(2, size_F, Vector2Int.one, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[3]) == Passage[3])
                        {
                            AddRoomPresetList_PassageDir(3, new PresetData(3, size_F, Vector2Int.right, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[4]) == Passage[4])
                        {
                            AddRoomPresetList_PassageDir(0, new PresetData(4, size_F, Vector2Int.right, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[5]) == Passage[5])
                        {
                            AddRoomPresetList_PassageDir(0, new PresetData(5, size_F, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[6]) == Passage[6])
                        {
                            AddRoomPresetList_PassageDir(1, new PresetData(6, size_F, Vector2Int.zero, passage, roomPurpose, metadata));
                        }
                        if ((passage & Passage[7]) == Passage[7])
                        {
                            AddRoomPresetList_PassageDir(1, new PresetData(7, size_F, Vector2Int.up, passage, roomPurpose, metadata));
                        }
                        break;

                    // Other room types are registered by purpose but get no direction entries, so
                    // they are never placed.
                    default:
                        break;
                }
                break;

            // 골목길 타일 데이터라면
            case ERoomPurpose.Corridor:
                //? 해당 통로의 상태에 맞는 골목길 리스트 딕셔너리 생성
                if (!roadPresetListByPassage.ContainsKey(passage))
                {
                    // Road presets sharing a bitmask share one list.
                    roadPresetListByPassage.Add(passage, new List<TestRoomMetadata>());
                }
                roadPresetListByPassage[passage].Add(metadata);
                break;

            default:
                return;
        }
    }

    /// <summary>
    /// Files one attach option under its direction, or under its tag level and direction when
    /// tagged.
    /// </summary>
    private void AddRoomPresetList_PassageDir(int dir, PresetData data)
    {
        int roomLevel = 0;

        switch (data.purpose)
        {
            // 예외적으로 Entrance는 시작지점에만 놓이기 때문에
            // 통로 방향만 추가함
            case ERoomPurpose.Entrance:
                // One entry per opening, so a preset with three openings is three times as likely
                // to be the entrance as a preset with one.
                entrancePresetList.Add(data);
                break;


            case ERoomPurpose.Exit:
                // A tagged exit goes into the per-level dictionary, whose four direction lists are
                // created on first use for that level.
                if (CheckTag(data.metadata,out roomLevel)) 
                {
                    if (!exitPresetListByTaged.ContainsKey(roomLevel))
                    {
                        exitPresetListByTaged.Add(roomLevel, new Dictionary<int, List<PresetData>>());
                        for (int passageIndex = 0; passageIndex < 4; passageIndex++)
                        {
                            exitPresetListByTaged[roomLevel].Add(passageIndex, new List<PresetData>());
                        }
                    }
                    exitPresetListByTaged[roomLevel][dir].Add(data);
                    break;
                }
                exitPresetListByPassageDir[dir].Add(data);
                break;

            // Combat presets are never checked for tags.
            case ERoomPurpose.Combat:
                combatPresetListByPassageDir[dir].Add(data);
                break;

            case ERoomPurpose.Essential:
                if (CheckTag(data.metadata, out roomLevel))
                {
                    if (!essentialPresetListByTaged.ContainsKey(roomLevel))
                    {
                        essentialPresetListByTaged.Add(roomLevel, new Dictionary<int, List<PresetData>>());
                        for (int passageIndex = 0; passageIndex < 4; passageIndex++)
                        {
                            essentialPresetListByTaged[roomLevel].Add(passageIndex, new List<PresetData>());
                        }
                    }
                    essentialPresetListByTaged[roomLevel][dir].Add(data);
                    break;
                }
                essentialPresetListByPassageDir[dir].Add(data);
                break;

            case ERoomPurpose.Event:
                if (CheckTag(data.metadata, out roomLevel))
                {
                    if (!eventPresetListByTaged.ContainsKey(roomLevel))
                    {
                        eventPresetListByTaged.Add(roomLevel, new Dictionary<int, List<PresetData>>());
                        for (int passageIndex = 0; passageIndex < 4; passageIndex++)
                        {
                            eventPresetListByTaged[roomLevel].Add(passageIndex, new List<PresetData>());
                        }
                    }
                    eventPresetListByTaged[roomLevel][dir].Add(data);
                    break;
                }
                eventPresetListByPassageDir[dir].Add(data);
                break;

            case ERoomPurpose.Hidden:
                if (CheckTag(data.metadata, out roomLevel))
                {
                    if (!hiddenPresetListByTaged.ContainsKey(roomLevel))
                    {
                        hiddenPresetListByTaged.Add(roomLevel, new Dictionary<int, List<PresetData>>());
                        for (int passageIndex = 0; passageIndex < 4; passageIndex++)
                        {
                            hiddenPresetListByTaged[roomLevel].Add(passageIndex, new List<PresetData>());
                        }
                    }
                    hiddenPresetListByTaged[roomLevel][dir].Add(data);
                    break;
                }
                hiddenPresetListByPassageDir[dir].Add(data);
                break;
        }
    }

    #region private methods - 타일맵 설치와 연관된 함수들
    // 방향에 따른 다음 방의 위치 계산
    private Vector2Int GetNextPos(Vector2Int curPos, int dir)
    {
        // Any direction outside 0 to 3 returns the same cell.
        switch (dir)
        {
            case 0: return curPos + Vector2Int.up;
            case 1: return curPos + Vector2Int.right;
            case 2: return curPos + Vector2Int.down;
            case 3: return curPos + Vector2Int.left;
        }
        return curPos;
    }

    // 필요한 통로 방향에 다음 방이 놓여진 상태인지 체크한다.
    // 0 : 다음 방이 없음, 1 : 다음 방의 통로가 이쪽으로 열려 있음, -1 : 다음 방이 있으나 통로가 없음
    private int CheckPassage(Vector2Int curRoomPos, int dir)
    {
        // backDir is the direction a neighbour's passage toward this cell would face.
        int backDir;
        switch (dir)
        {
            case 0: backDir = 2; break;
            case 1: backDir = 3; break;
            case 2: backDir = 0; break;
            case 3: backDir = 1; break;
            default: backDir = -1; break;
        }

        Vector2Int nextPos = GetNextPos(curRoomPos, dir);
        // roomsByPosition includes road cells, so roads count as neighbours.
        if (roomsByPosition.ContainsKey(nextPos))
        {
            // Only a still-open record facing back returns 1. A neighbour whose side was closed,
            // already joined, or never opened gives −1.
            foreach (var pData in passageDataList)
            {
                // 다음 위치에, 통로 데이터가 있다면
                if (pData.pos == nextPos && pData.dir == backDir)
                {
                    dir = 1;
                    return dir;
                }
            }

            return -1;
        }
        else
        {
            return 0;
        }
    }

    // 방의 통로 하나를 주변 상황에 맞춰 열거나 닫는 함수
    private void SetRoomPassage(PassageData previousPassage, PresetData data, Vector2Int roomPos, int passageIndex, int dir)
    {
        // Settles one opening of a newly placed room, given its preset index and world direction
        // from the cell holding it. An open opening becomes a record, joins the passage it
        // attached through, or is sealed. A closed opening seals any neighbour passage facing it.
        int backDir;
        switch (dir)
        {
            case 0: backDir = 2; break;
            case 1: backDir = 3; break;
            case 2: backDir = 0; break;
            case 3: backDir = 1; break;
            default: backDir = -1; break;
        }
        //? 통로가 열렸다면
        if ((data.passage & Passage[passageIndex]) == Passage[passageIndex])
        {

            // The instance's mask was copied from this preset mask, so both start with the same
            // bits.
            switch (CheckPassage(roomPos, dir))
            {
                // 방이 생성되지 않았다면,
                // 공간에 인접한 방들을 찾는다
                case 0:
                    // Facing an empty cell, the opening becomes a new open record owned by this
                    // room's cell.
                    AddPassageData(roomPos, dir, passageIndex);
                    break;

                //- 만약 현재 통로로 인접한 방의 통로가 열려 있다면, 통로를 닫는다
                case 1:
                    // When the facing passage is the one the room attached through, removing its
                    // record joins them. Any other facing passage is sealed on both sides, so a
                    // new room joins only its attach passage.
                    Vector2Int nextPos = GetNextPos(roomPos, dir);

                    // 만약 이전 방이 존재하는 방이었다면,
                    if (previousPassage != null && previousPassage.pos == nextPos && previousPassage.dir == backDir)
                    {
                        // 통로 데이터만 삭제한다.
                        RemovePassageData(nextPos, backDir);
                    }
                    else//배치된 다음 방이라면
                    {
                        // 현재 방의 해당 통로를 닫고
                        roomsByPosition[roomPos].passage = roomsByPosition[roomPos].passage & PassageReverse[passageIndex];

                        //닫힌 통로라면
                        for (int i = 0; i < passageDataList.Count; i++)
                        {
                            if (passageDataList[i].pos == nextPos && passageDataList[i].dir == backDir)
                            {
                                PassageData findPassageData = passageDataList[i];

                                // 인접한 방의 해당 통로를 닫아준다.
                                roomsByPosition[nextPos].passage = roomsByPosition[nextPos].passage & PassageReverse[findPassageData.passageIndex];
                                break;
                            }
                        }
                        RemovePassageData(nextPos, backDir);
                    }
                    break;

                // 만약 현재 통로로 인접한 자리에, 방이 놓인다면
                // 원래대로
                case -1:
                    // The neighbour has no passage here, so this opening is closed in the room's
                    // mask.
                    roomsByPosition[roomPos].passage = roomsByPosition[roomPos].passage & PassageReverse[passageIndex];
                    break;
            }

        }
        else
        {
            // A closed opening seals a facing passage on a road or room neighbour by clearing that
            // neighbour's bit and dropping its record. For a hidden room every opening takes this
            // path.
            Vector2Int nextPos = GetNextPos(roomPos, dir);
            // 만약 닫힌 통로의 다음 위치에 골목이 놓여 있다면, 해당 골목의 통로는 닫는다.
            if (roadsByPosition.ContainsKey(nextPos))
            {
                for (int i = 0; i < passageDataList.Count; i++)
                {
                    if (passageDataList[i].pos == nextPos && passageDataList[i].dir == backDir)
                    {
                        PassageData findPassageData = passageDataList[i];
                        roadsByPosition[nextPos].passage = roadsByPosition[nextPos].passage & PassageReverse[findPassageData.passageIndex];
                        break;
                    }
                }
                RemovePassageData(nextPos, backDir);
            }

            // 만약 닫힌 통로의 다음 위치에 방이 놓여 있다면, 해당 방의 통로는 닫는다.
            if (roomsByPosition.ContainsKey(nextPos))
            {
                // roomsByPosition also holds roads, so for a road neighbour this second search
                // finds nothing left and RemovePassageData does nothing.
                for (int i = 0; i < passageDataList.Count; i++)
                {
                    if (passageDataList[i].pos == nextPos && passageDataList[i].dir == backDir)
                    {
                        PassageData findPassageData = passageDataList[i];
                        roomsByPosition[nextPos].passage = roomsByPosition[nextPos].passage & PassageReverse[findPassageData.passageIndex];
                        break;
                    }
                }
                RemovePassageData(nextPos, backDir);
            }
        }
    }

    // 통로 데이터 추가하는 함수
    private void AddPassageData(Vector2Int pos, int dir, int passageIndex, bool isFromRoad = false)
    {
        // The same object goes into all three lists, so removing it by reference from the open
        // lists leaves the saved copy.
        PassageData pd = new PassageData() { dir = dir, pos = pos, passageIndex = passageIndex, isFromRoad = isFromRoad };
        passageDataList.Add(pd);
        passageDataList_Saved.Add(pd);

        // The owner cell must already be in roomsByPosition, because its room level decides the
        // group.
        int level = roomsByPosition[pd.pos].roomLevel;
        if (!passageDataListByLevel.ContainsKey(level))
        {
            passageDataListByLevel.Add(level, new List<PassageData>());
        }
        passageDataListByLevel[level].Add(pd);
    }

    // 통로 데이터 삭제하는 함수
    private void RemovePassageData(Vector2Int pos, int dir)
    {
        // Removes every open record at this cell and direction from the open list and from each
        // level group; passageDataList_Saved is kept.
        for (int i = 0; i < passageDataList.Count; i++)
        {
            if (passageDataList[i].pos == pos && passageDataList[i].dir == dir)
            {
                PassageData pd = passageDataList[i];
                foreach (var key in passageDataListByLevel.Keys)
                {
                    passageDataListByLevel[key].Remove(pd);
                }

                passageDataList.RemoveAt(i--);
            }
        }
    }

    // 주어진 통로 앞에 놓일 수 있는 프리셋을 랜덤하게 고른다.
    #region PickUpRoomPreset
    private bool PickUpRoomPreset(PassageData targetPassageData, List<PresetData> datas, out PresetData pickedPresetData, System.Random rand)
    {
        // Draws candidates at random, deleting from the caller's list each one that does not fit,
        // until one fits or the list is empty.
        pickedPresetData = null;
        while (datas.Count > 0)
        {
            PresetData data = datas[rand.Next(0, datas.Count)];
            Vector2Int nextPos = GetNextPos(targetPassageData.pos, targetPassageData.dir);

            //? 리턴이 true라면 해당 위치에 방 인스턴스를 설치해도 된다는 뜻
            if (CheckRoomArea(nextPos, data))
            {
                pickedPresetData = data;
                return true;
            }
            else
            {
                datas.Remove(data);
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Searches tag levels in dictionary order. A level is tried only when open passages owned by
    /// rooms at that level exist. Directions are visited in a random order, and for each one every
    /// matching passage is tried with random presets until one fits.
    /// </summary>
    private bool PickUpTagedRoomPreset(System.Random rand, Dictionary<int,List<PassageData>> passageDatas, Dictionary<int,Dictionary<int,List<PresetData>>> presetDatas, out PassageData pickedPassageData,out PresetData pickedPresetData)
    {
        foreach (var level in presetDatas.Keys)
        {
            if(passageDatas.ContainsKey(level) && passageDatas[level].Count > 0 )
            {
                // Builds a random order of the four directions by drawing until all four have
                // appeared.
                List<int> dirs = new List<int>();
                while (dirs.Count < 4)
                {
                    int curDir = rand.Next(0, 4);
                    if (!dirs.Contains(curDir))
                        dirs.Add(curDir);
                }

                foreach (int dir in dirs)
                {
                    if (presetDatas[level][dir].Count > 0)
                    {
                        foreach( var passageData in passageDatas[level])
                        {
                            if(passageData.dir == dir)
                            {
                                // A copy, so failed candidates are removed without touching the
                                // tagged lists.
                                List<PresetData> datas = new List<PresetData>();
                                datas.AddRange(presetDatas[level][passageData.dir].ToArray());
                                while (datas.Count > 0)
                                {
                                    PresetData data = datas[rand.Next(0, datas.Count)];
                                    Vector2Int nextPos = GetNextPos(passageData.pos, passageData.dir);

                                    //? 설치 가능하다면
                                    if (CheckRoomArea(nextPos, data))
                                    {
                                        pickedPassageData = passageData;
                                        pickedPresetData = data;
                                        return true;
                                    }
                                    else
                                    {
                                        datas.Remove(data);
                                    }

                                }
                            }

                        }
                    }
                }
            }
        }

        // Both outputs are null when no level, direction, passage and preset fit together.
        pickedPassageData = null;
        pickedPresetData = null;
        return false;
    }

    // 해당 위치에 새로운 방이 놓일 수 있는지 계산
    // 해당 자리에 이미 방이 놓인 경우 탐색 종료됨
    private bool CheckRoomArea(Vector2Int roomPos, PresetData presetData)
    {
        // The room fits only when none of its cells is taken. Each cell is nextPos plus its
        // footprint position minus offset; for example, a TWO_H with offset (1,0) at nextPos (0,1)
        // tests (−1,1) and (0,1).
        for (int x = 0; x < presetData.size.x; x++)
        {
            for (int y = 0; y < presetData.size.y; y++)
            {
                Vector2Int currentPos = roomPos + new Vector2Int(x, y) - presetData.offset;
                if (roomsByPosition.ContainsKey(currentPos))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// 방을 생성합니다.
    /// </summary>
    /// <param name="roomPos">방의 위치</param>
    /// <param name="presetData">방 생성에 사용할 프리셋 데이터</param>
    private void CreateRoomInstance(System.Random rand, Vector2Int roomPos, PresetData presetData, PassageData targetPassage = null)
    {
        // 방 크기에 따른 위치 계산
        Vector2 tileBasedRoomSize = (Vector2)GridDungeonGenerator.GetTileSizeFromType(presetData.metadata.type);
        // The tile origin of the anchor cell. The top-right corner uses the preset type's tile
        // size, not its cell count.
        Vector2 roomLocalPos = new Vector2(roomPos.x * 26, roomPos.y * 18);
        Vector2 roomLocalPosTopRight = roomLocalPos + new Vector2(tileBasedRoomSize.x, tileBasedRoomSize.y);

        // 타일맵과 통로 타입에 의해 발생된 방 생성
        TileBasedRoomInstance instance = new TileBasedRoomInstance(presetData.metadata)
        {
            pos = roomPos,
            size = presetData.size,
            passage = presetData.purpose != ERoomPurpose.Hidden ? presetData.passage : 0,           // 숨은 공간 통로는 일단 열지 않는다
            bottomLeft = (Vector2)transform.position + roomLocalPos,
            topRight = (Vector2)transform.position + roomLocalPosTopRight,
            id = roomList.Count,
            roomLevel = targetPassage == null ? 0 : roomsByPosition[targetPassage.pos].roomLevel + 1
        };
        // Matches by reference to the preset loaded for the traveler, so only a room built from
        // that exact metadata is recorded.
        if(presetData.metadata == travelerRoomMetadata)
        {
            travelerRoomArea = instance;
        }

        // genRoom, genRoomPos 리스트에 놓은 방 등록
        roomInstances.Add(roomPos, instance);
        // The id is this room's index in roomList.
        roomList.Add(instance);

        // 방이 차지하는 칸들을 dictionary에 등록
        Vector2Int j;
        // Every covered cell maps to the instance; the fit was checked before this call, since
        // adding a taken cell would throw.
        for (int x = 0; x < presetData.size.x; x++)
        {
            for (int y = 0; y < presetData.size.y; y++)
            {
                j = roomPos + new Vector2Int(x, y);
                roomsByPosition.Add(j, instance);
            }
        }
        // 숨은 방일 경우
        if (presetData.purpose == ERoomPurpose.Hidden)
        {
            // passage를 비워서 통로를 닫고, 연결된 방과 통로 정보를 저장함
            presetData.passage = 0;
            // With presetData.passage cleared, SetRoomPassage below treats every opening as
            // closed. That also clears the connecting room's bit toward this hidden room, and
            // OpenHiddenPassage later sets it again.
            hiddenRoomInstances.Add(instance);
            hiddenRoomPassageIndexs.Add(presetData.passageIndex);

            // The connecting room and its passage index are stored at the same index as the hidden
            // room.
            hiddenRoomConnectRoomInstances.Add(roomsByPosition[targetPassage.pos]);
            hiddenRoomConnectPassageIndexs.Add(targetPassage.passageIndex);

        }

        // 최대 통로 갯수에 맞춰서 grid를 설치함
        EGridRoomType type = EGridRoomType.ONE;

        // The opening layout is chosen from the footprint rather than the metadata type.
        if (presetData.size == new Vector2Int(2, 1))
        {
            type = EGridRoomType.TWO_H;
        }

        if (presetData.size == new Vector2Int(1, 2))
        {
            type = EGridRoomType.TWO_V;
        }

        if (presetData.size == new Vector2Int(2, 2))
        {
            type = EGridRoomType.FOUR;
        }

        // Openings are numbered clockwise from the top-left, and each call gives the cell holding
        // the opening and the world direction it faces.
        switch (type)
        {
            // 1칸 짜리 방의 경우
            case EGridRoomType.ONE:
                // A single cell has openings 0 to 3 facing up, right, down and left.
                SetRoomPassage(targetPassage, presetData, roomPos, 0, 0);
                SetRoomPassage(targetPassage, presetData, roomPos, 1, 1);
                SetRoomPassage(targetPassage, presetData, roomPos, 2, 2);
                SetRoomPassage(targetPassage, presetData, roomPos, 3, 3);
                break;

            // 2칸 짜리 가로 방의 경우
            case EGridRoomType.TWO_H:
                // TWO_H: 0 and 1 face up from the left and right cells, 2 faces right, 3 and 4
                // face down from the right and left cells, and 5 faces left.
                SetRoomPassage(targetPassage, presetData, roomPos, 0, 0);
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.right, 1, 0);
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.right, 2, 1);
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.right, 3, 2);

                SetRoomPassage(targetPassage, presetData, roomPos, 4, 2);
                SetRoomPassage(targetPassage, presetData, roomPos, 5, 3);
                break;

            // 2칸 짜리 세로 방의 경우
            case EGridRoomType.TWO_V:
                // TWO_V: 0 faces up, 1 and 2 face right from the upper and lower cells, 3 faces
                // down, and 4 and 5 face left from the lower and upper cells.
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.up, 0, 0);
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.up, 1, 1);

                SetRoomPassage(targetPassage, presetData, roomPos, 2, 1);
                SetRoomPassage(targetPassage, presetData, roomPos, 3, 2);
                SetRoomPassage(targetPassage, presetData, roomPos, 4, 3);
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.up, 5, 3);
                break;

            // 4칸 짜리 방의 경우
            case EGridRoomType.FOUR:
                // FOUR: two openings per side, two up, two right, two down and two left, each on
                // the quarter it belongs to.
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.up, 0, 0);
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.one, 1, 0);

                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.one, 2, 1);
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.right, 3, 1);

                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.right, 4, 2);
                SetRoomPassage(targetPassage, presetData, roomPos, 5, 2);

                SetRoomPassage(targetPassage, presetData, roomPos, 6, 3);
                SetRoomPassage(targetPassage, presetData, roomPos + Vector2Int.up, 7, 3);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// 숨겨진 방의 길 일부를 오픈합니다.
    /// </summary>
    /// <param name="triggerPos">트리거 위치</param>
    /// <param name="hiddenRoomIndex">숨겨진 방 인덱스</param>
    [ClientRpc]
    private void RpcOpenHiddenRoom(Vector2 triggerPos, int hiddenRoomIndex)
    {
        // 사운드 재생
        if (!foundHiddenRoomSound.IsNull)
            RuntimeManager.PlayOneShot(foundHiddenRoomSound);

        // 시스템 메시지 표시
        // 로그 적기
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(foundHiddenRoomSystemMessage.ToString(), 3f);
        // The message is shown on screen for three seconds and also written to the game log.
        GameLogWriter.Instance.WriteLog(foundHiddenRoomSystemMessage.ToString(), Color.white);

        // 플레시 화면
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 1, 1, 0.2f), 1, EFlashScreenTImeType.SCALED);

        // 화면 쉐이킹
        GameCamera.Instance.targetTracker.CreateCameraShaking(triggerPos, EShakeCameraType.Impact, Vector2.right * 0.25f, 0.3f, 1f);

        // 타일맵 변경
        OpenHiddenPassage(hiddenRoomInstances[hiddenRoomIndex], hiddenRoomPassageIndexs[hiddenRoomIndex], hiddenRoomDiggingIndexs[hiddenRoomIndex]);
        // Digs from both ends with the same column: the hidden room's own opening and the
        // connecting room's passage. Each client reads its own hidden lists, built by its own run
        // of GenerateInner.
        OpenHiddenPassage(hiddenRoomConnectRoomInstances[hiddenRoomIndex], hiddenRoomConnectPassageIndexs[hiddenRoomIndex], hiddenRoomDiggingIndexs[hiddenRoomIndex]);
    }

    /// <summary>
    /// 인스턴스에 연결된 특정 통로의 숨겨진 길 하나를 오픈합니다.
    /// </summary>
    /// <param name="instance">숨겨진 방</param>
    /// <param name="passageIndex">통로 인덱스</param>
    /// <param name="diggingIndex">뚫을 타일 인덱스</param>
    private void OpenHiddenPassage(TileBasedRoomInstance instance, int passageIndex, int diggingIndex)
    {
        // 해당 통로를 모드 연결
        instance.passage |= Passage[passageIndex];

        // Sets the opening's bit again, then tunnels into the room from that opening's tiles until
        // open floor is reached.
        Vector3Int offset = new Vector3Int(26 * instance.pos.x, 18 * instance.pos.y, 0);

        // 해당 passageIndex의 tile matrix
        EGridRoomType type = instance.Metadata.type;
        EGridRoomPassageDir doorDir = EGridRoomPassageDir.None;
        // Passage tiles are room-local, so the cell origin is added when digging.
        Vector2Int[] passageTileIdx = GridDungeonGenerator.GetPassageTileIdx(type, passageIndex, out doorDir);
        Vector3Int addVector = Vector3Int.zero;
        int loop = 0;
        int addLoop = 0;

        // Digging goes inward, opposite the way the opening faces. A dig moving up or down clears
        // one tile per step; a dig moving left or right clears two neighbouring passage tiles,
        // diggingIndex and diggingIndex + 1.
        EGridRoomPassageDir reverseDir = GridDungeonGenerator.GetReverse(doorDir);
        switch (reverseDir)
        {
            case EGridRoomPassageDir.Up:
                {
                    addVector = Vector3Int.up;
                    addLoop = 1;
                }
                break;

            case EGridRoomPassageDir.Right:
                {
                    addVector = Vector3Int.right;
                    addLoop = 2;
                }
                break;

            case EGridRoomPassageDir.Down:
                {
                    addVector = Vector3Int.down;
                    addLoop = 1;
                }
                break;

            case EGridRoomPassageDir.Left:
                {
                    addVector = Vector3Int.left;
                    addLoop = 2;
                }
                break;
        }

        int condition;
        // Each step clears every wall at depth loop and turns it into default ground. Digging
        // stops at the first depth where every tile is already free of wall; depth 0 is the
        // passage tile itself.
        do
        {
            condition = 0;
            for (int i = 0; i < addLoop; i++)
            {
                Vector3Int p = offset + (Vector3Int)passageTileIdx[diggingIndex + i] + addVector * loop;
                if (wall.GetTile(p) != null)
                {
                    SetWallTile(p, null);
                    SetGroundTile(p, defaultGroundTile);// 땅바닥으로 만들어서 벽이 아닌 부분을 체크하는 while문 조건 만족시키기
                }
                else
                {
                    condition++;
                }
            }
            loop++;
        } while (condition != addLoop);
    }
    #endregion
}
