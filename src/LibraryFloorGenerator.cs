/*
 * Builds a procedural library floor from baked room presets. A seeded loop places an entrance at
 * the origin, then repeatedly attaches a preset room at the end of a straight passage leading from
 * a free passage point, testing every placement against all placed rooms and passages. The whole
 * layout restarts from fresh preset pools until every required combat, essential, hidden, event
 * and exit room is placed, or until 1000 attempts fail. After layout, dead-end corridor rooms are
 * pruned, and rooms and passages are painted into the base class tilemaps; each room also yields a
 * minimap texture, HUD data, props and traps. The server then places hidden room triggers, doors,
 * room monster spawners, battle zone data, breakable swaps and travelers, reading the roomDoors,
 * roomTraps, hudMap and allBreakableProps collections that the earlier steps filled, so these
 * steps must keep this order.
 */
using Cysharp.Threading.Tasks;
using FMODUnity;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Floor generator that uses the seed, guid, tilemaps (ground, upperGround, wall, roof, cliff),
/// prop helpers and network state of its base class. Its fields fall into four groups: inspector
/// tuning values, per-attempt layout state cleared at the top of each attempt in GenerateInner,
/// preset pools rebuilt by LoadAllRoomPresetData, and collections filled while drawing and read
/// later by the server-side spawning steps.
/// </summary>
public class LibraryFloorGenerator : TileFloorGenerator
{
    /// <summary>
    /// 일반 방을 몇개 만들어낼 것인가
    /// </summary>
    [Header("Rules")]
    public int weakCombatRoomCount = 2;
    /// <summary>
    /// Number of combat rooms a layout needs to succeed. LoadAllRoomPresetData lowers it to the
    /// number of combat presets found when there are fewer, and the lowered value stays on the
    /// component. It also sets the corridor pacing threshold: with 4 and corridorCreateChance 0.3,
    /// a corridor is tried once 3 rooms have been placed since the last one, because 3 &gt;= 4 *
    /// 0.7 = 2.8.
    /// </summary>
    public int combatRoomCount = 4;
    /// <summary>
    /// Default number of tiles from a passage point to the attached room's matching point, used by
    /// GetUseablePresets whenever no custom length is given. Placements from corridor points and
    /// scheduled corridors use a fixed 2 instead. Values above 7 let a placement be shortened to a
    /// random length from 6 up to this value minus one.
    /// </summary>
    public int passageLength = 4;
    /// <summary>
    /// 통로의 크기 지정, 실제 통로 사이즈가 이보다 1~2칸 더 큼
    /// </summary>
    private int passageSize = 2;
    /// <summary>
    /// 복도 방 생성 확률
    /// </summary>
    public float corridorCreateChance = 0.3f;
    /// <summary>
    /// 특정 태그가 붙은 방이 나타날 수 있는 층 태그 제한 목록
    /// </summary>
    public List<TagData> tagOptions = new List<TagData>();

    /// <summary>
    /// Phases for rooms picked as weak combat rooms. GenerateInner replaces them with the stage's
    /// generated data when the floor's stage is found; otherwise the inspector value is used.
    /// </summary>
    public MonsterSpawnPhases[] weakMonsterSpawnPool = new MonsterSpawnPhases[0];
    /// <summary>
    /// Phases for the other monster rooms and for battle zones, replaced from the stage at
    /// generation time when the stage is found. When this array is empty, no room monster spawners
    /// are created.
    /// </summary>
    public MonsterSpawnPhases[] monsterSpawnPool = new MonsterSpawnPhases[0];

    /// <summary>
    /// 절차적으로 생성할 방들.
    /// PresetDirectory로 불러와 랜덤하게 조합. 위의 규칙들에 준수하여 만들어내야 함.
    /// </summary>
    [Header("Generated")]
    readonly List<LibraryFloorRoomInstance> roomList = new List<LibraryFloorRoomInstance>();

    /// <summary>
    /// Rooms built from corridor presets; a subset of roomList. After layout, any of them that no
    /// passage leaves is removed together with its incoming passage.
    /// </summary>
    readonly List<LibraryFloorRoomInstance> corridorRoomList = new List<LibraryFloorRoomInstance>();

    /// <summary>
    /// Passages touching each room. Every placed passage is listed under both its parent and its
    /// connected room, so doors, minimap links and the passage marks in room textures can be found
    /// from either end.
    /// </summary>
    Dictionary<LibraryFloorRoomInstance, List<PassageData>> roomPassagePairList = new Dictionary<LibraryFloorRoomInstance, List<PassageData>>();

    /// <summary>
    /// Every passage created in the current attempt, hidden ones included. CreatePassageInstance
    /// appends here as soon as a passage is made, so the overlap checks in CheckRoomArea and
    /// CheckPassageArea already account for it at the next placement.
    /// </summary>
    readonly List<PassageData> passageDataList = new List<PassageData>();

    /// <summary>
    /// Free passage points of all placed non-hidden rooms; a point is removed once a passage is
    /// built from it. Phase one of the layout loop picks from this list.
    /// </summary>
    List<PassagePointData> allPassagePointList = new List<PassagePointData>();

    /// <summary>
    /// Free passage points that belong to corridor rooms. Both pickers try these before ordinary
    /// points, and placements from them use a passage length of 2.
    /// </summary>
    List<PassagePointData> corridorPassagePointList = new List<PassagePointData>();

    /// <summary>
    /// Free passage points per room; hidden rooms get no entry. Rooms are never removed from this
    /// dictionary, so the do-while loop in GenerateInner, which tests its room count, ends only
    /// through one of its breaks.
    /// </summary>
    Dictionary<LibraryFloorRoomInstance, List<PassagePointData>> passagePointList = new Dictionary<LibraryFloorRoomInstance, List<PassagePointData>>();
    /// <summary>
    /// Free passage points grouped by the depth of their room (roomLevel, 0 for the entrance).
    /// Tagged presets are attached only at points whose level equals the tag's target level.
    /// </summary>
    Dictionary<int, List<PassagePointData>> passagePointListByLevel = new Dictionary<int, List<PassagePointData>>();

    /// <summary>
    /// Bounding box, in tiles, of all drawn rooms, grown in DrawRoomInstance. Both corners start at
    /// zero, so the box always contains the origin where the entrance sits; the outline fill in
    /// GenerateInner pads it by 14 tiles.
    /// </summary>
    private Vector2Int floorArea_LB = Vector2Int.zero;
    private Vector2Int floorArea_RT = Vector2Int.zero;

    /// <summary>
    /// 사전 정의된 예제 방 목록
    /// </summary>
    private List<PresetData> entrancePresetList = new List<PresetData>();
    /// <summary>
    /// Untagged preset pools per purpose, cleared and refilled by LoadAllRoomPresetData at the
    /// start of each layout attempt. GenerateInner works on copies, so presets consumed during an
    /// attempt stay in these lists.
    /// </summary>
    private List<PresetData> exitPresetList = new List<PresetData>();
    private List<PresetData> combatPresetList = new List<PresetData>();
    private List<PresetData> essentialPresetList = new List<PresetData>();
    private List<PresetData> eventPresetList = new List<PresetData>();
    private List<PresetData> hiddenPresetList = new List<PresetData>();
    private List<PresetData> corridorPresetList = new List<PresetData>();

    /// <summary>
    /// Tagged preset pools keyed by the target level from tagOptions. Unlike the untagged pools,
    /// the layout loop removes used essential and hidden presets from these lists directly; they
    /// are rebuilt on the next attempt.
    /// </summary>
    private Dictionary<int, List<PresetData>> exitPresetListByTaged = new Dictionary<int, List<PresetData>>();
    private Dictionary<int, List<PresetData>> essentialPresetListByTaged = new Dictionary<int, List<PresetData>>();
    private Dictionary<int, List<PresetData>> eventPresetListByTaged = new Dictionary<int, List<PresetData>>();
    private Dictionary<int, List<PresetData>> hiddenPresetListByTaged = new Dictionary<int, List<PresetData>>();

    /// <summary>
    /// Minimap textures made by DrawRoomInstance and DrawPassage. OnDestroy destroys them, because
    /// a Texture2D created in code is not freed together with the component.
    /// </summary>
    private List<Texture2D> managedTextures = new List<Texture2D>();

    public override bool ExplorationActivated => true;

    /// <summary>
    /// Localized text that RpcOpenHiddenRoom shows and logs on each client when a hidden room is
    /// opened.
    /// </summary>
    public LocalizedString foundHiddenRoomSystemMessage = new LocalizedString("UI_SystemMessage_FoundHiddenRoom");

    [Header("Hidden Room")]
    public EventReference foundHiddenRoomSound;

    /// <summary>
    /// Parallel lists that CreateRoomInstance fills together whenever a hidden preset is placed:
    /// entry i of each refers to the same hidden room, its incoming passage and the room it hangs
    /// from. The index i is given to the hidden room trigger and sent back through
    /// RpcOpenHiddenRoom.
    /// </summary>
    private List<LibraryFloorRoomInstance> hiddenRoomInstances = new List<LibraryFloorRoomInstance>();
    private List<LibraryFloorRoomInstance> hiddenRoomConnectRoomInstances = new List<LibraryFloorRoomInstance>();
    private List<PassageData> hiddenRoomPassageDatas = new List<PassageData>();

    /// <summary>
    /// Number of untagged and tagged hidden presets in the directory that LoadAllRoomPresetData
    /// chose. Every one of them must be placed for the layout to succeed.
    /// </summary>
    private int hiddenRoomCount;
    private int hiddenRoomCountByTaged;
    /// <summary>
    /// World positions of the hidden room triggers, added as the server spawns each one.
    /// </summary>
    private List<Vector2> hiddenRoomDiggingPoss = new List<Vector2>();

    [Header("Height")]
    public float cameraTopOffset = 2f;

    /// <summary>
    /// Doors the server spawns for each room. The door step of GenerateInner fills this before the
    /// monster spawners are created, and each spawner receives its room's list. Corridor rooms get
    /// an empty list.
    /// </summary>
    private Dictionary<LibraryFloorRoomInstance, List<RoomDoor>> roomDoors = new Dictionary<LibraryFloorRoomInstance, List<RoomDoor>>();

    /// <summary>
    /// Tiles painted by DrawPassage: floor inside the passage, walls on both sides where no
    /// room-specific wall already stands and, for left or right passages, cliff tiles along the
    /// lowest floor row.
    /// </summary>
    [Header("Passage Tile")]
    public TileBase passageFloorTile;
    public TileBase passageWallTile;
    public TileBase passageCliffTile;

    /// <summary>
    /// Door prefabs: _H is used for passages leaving through a top or bottom edge, _V for a left or
    /// right edge.
    /// </summary>
    [Header("Passage Door")]
    public RoomDoor doorPrefab_H;
    public RoomDoor doorPrefab_V;

    /// <summary>
    /// HUD map data per room. DrawRoomInstance creates each entry with the room's texture and world
    /// bounds, the server later adds difficulty and monster index, and CreateHUDMapUI returns the
    /// entries.
    /// </summary>
    [Header("HUD Map")]
    private Dictionary<LibraryFloorRoomInstance, HUDMapData> hudMap = new Dictionary<LibraryFloorRoomInstance, HUDMapData>();

    /// <summary>
    /// Prefabs for the full map: GenerateMapUIInner builds one room icon per room and one road icon
    /// per passage.
    /// </summary>
    [Header("Map")]
    public UI_Map_LibraryProceduralDungeonRoom minimapIconPrefab;
    public UI_Map_LibraryProceduralDungeonRoad minimapIconPassagePrefab;

    [Header("Traveler")]
    private LibraryFloorMetadataBaker.RoomMetadata travelerRoomMetadata;
    /// <summary>
    /// Room built from travelerRoomMetadata. CreateRoomInstance sets it when that preset is placed,
    /// and it is cleared at the start of each attempt; the server spawns travelers inside it after
    /// layout.
    /// </summary>
    private LibraryFloorRoomInstance travelerRoomArea;

    [Header("World Map")]
    public GameObject[] floorNodePrefabs = new GameObject[0];

    /// <summary>
    /// Extra monster modifiers added on top of the stage's own values for every room spawner and
    /// battle zone.
    /// </summary>
    [Header("Random Monster Spawn")]
    public int expBonus;
    public float additionalHPPercent;
    public float additionalAtkPercent;
    public int additionalDefense;
    /// <summary>
    /// Required counts and flags that LoadAllRoomPresetData derives from the loaded presets.
    /// Untagged counts are met in phase one of the layout loop and tagged counts in phase two. The
    /// two flags record whether the single chosen event or exit preset is tagged.
    /// </summary>
    private int essentialRoomCount;
    private int essentialRoomCountByTaged;
    private bool isTagedEventRoom = false;
    private bool isTagedExitRoom = false;

    [Header("Loaded and Calculated Presets")]
    public string presetDirectory_Entrance = "Library_Common/Entrance";
    public string presetDirectory_Entrance_EXP = "Library_Common/Entrance_EXP";
    public string presetDirectory_Exit = "Library_Common/Exit";
    public string presetDirectory_Essential = "Library_Common/Essential";
    public string presetDirectory_Random = "Library_Common/Random";
    public string presetDirectory_Lucky = "Library_Common/Lucky";
    public string presetDirectory_Traveler = "Library_Common/Traveler";
    public string presetDirectory_Merchant = "Library_Common/Merchant";
    public string presetDirectory_Combat = "Library_Common/Combat";
    public string presetDirectory_Event = "Library_Common/Event";
    public string presetDirectory_PocketDimension = "Library_Common/PocketDimension";
    /// <summary>
    /// One entry of this array is chosen at random per attempt, and all hidden presets of that
    /// directory are then required.
    /// </summary>
    public string[] presetDirectory_Hidden = {
        "Library_Common/Hidden0"
    };
    public string presetDirectory_Corridor = "Library_Common/Corridor";

    /// <summary>
    /// Metadata of every preset loaded in the current attempt, by purpose. It is rebuilt at the top
    /// of each attempt; an empty Event or Exit list tells GenerateInner that such a room is not
    /// required.
    /// </summary>
    Dictionary<ERoomPurpose, List<LibraryFloorMetadataBaker.RoomMetadata>> registeredRooms = new Dictionary<ERoomPurpose, List<LibraryFloorMetadataBaker.RoomMetadata>>();

    /// <summary>
    /// A preset room as a placement candidate: its purpose, its metadata, its size and its own list
    /// of passage points built from the metadata.
    /// </summary>
    private class PresetData
    {
        public ERoomPurpose purpose;
        public LibraryFloorMetadataBaker.RoomMetadata metadata;
        public Vector2Int size;
        public List<LibraryFloorMetadataBaker.PassagePoint> passagePoints;

        public PresetData(ERoomPurpose purpose, LibraryFloorMetadataBaker.RoomMetadata metadata)
        {
            this.purpose = purpose;
            this.metadata = metadata;
            this.size = metadata.size;
            // The list object belongs to this PresetData, so changing it does not change
            // metadata.passagePoints.
            this.passagePoints = new List<LibraryFloorMetadataBaker.PassagePoint>(metadata.passagePoints.ToArray());
        }
    }

    /// <summary>
    /// One way to attach a preset: which of its passage points faces the incoming passage, and how
    /// long that passage is. The entrance uses it with only presetData set.
    /// </summary>
    private class PickedPresetData
    {
        public PresetData presetData;
        public LibraryFloorMetadataBaker.PassagePoint passagePoint;
        public int passageLength = 0;
    }

    /// <summary>
    /// A free exit of a placed room. position is relative to the room's pos, so its tile in the
    /// generator's grid is parentRoom.pos + position.
    /// </summary>
    private class PassagePointData
    {
        public LibraryFloorRoomInstance parentRoom;
        public Vector2Int position;

        /// <summary>
        /// 0 : 위쪽
        /// 1 : 오른쪽
        /// 2 : 아래쪽
        /// 3 : 왼쪽
        /// </summary>
        public int dir;

        public PassagePointData(LibraryFloorRoomInstance parent, Vector2Int position, int dir)
        {
            this.parentRoom = parent;
            this.position = position;
            this.dir = dir;
        }
        public Vector2Int GetParentRoomPos()
        {
            return parentRoom.pos;
        }
        public Vector2Int GetParentRoomSize()
        {
            return parentRoom.Size;
        }
    }

    /// <summary>
    /// A straight passage from startPoint, a tile on the parent room, to endPoint, where the
    /// connected room's passage point lands; both are tile coordinates relative to the generator.
    /// dir is the direction in which the passage leaves the parent. CreateRoomInstance fills in
    /// connect after the passage is made.
    /// </summary>
    public class PassageData
    {
        public Vector2Int startPoint;
        public Vector2Int endPoint;
        public LibraryFloorRoomInstance parent;
        public LibraryFloorRoomInstance connect;
        /// <summary>
        /// 0 : 위쪽
        /// 1 : 오른쪽
        /// 2 : 아래쪽
        /// 3 : 왼쪽
        /// </summary>
        public int dir;
        /// <summary>
        /// Set when the connected room is a hidden room. Such passages get no door and are painted
        /// only when RpcOpenHiddenRoom runs.
        /// </summary>
        public bool isHiddenPassage;
    }

    /// <summary>
    /// Inspector entry that limits presets whose metadata tag equals tag to passage points of rooms
    /// at depth targetLevel.
    /// </summary>
    [System.Serializable]
    public struct TagData
    {
        public string tag;
        public int targetLevel;
    }

    /// <summary>
    /// Returns true with the targetLevel of the first tagOptions entry whose tag compares equal to
    /// the preset's tag; otherwise it returns false with roomlevel set to -1.
    /// </summary>
    private bool CheckTag(LibraryFloorMetadataBaker.RoomMetadata data, out int roomlevel)
    {
        roomlevel = -1;
        foreach (var tag in tagOptions)
        {
            // String.CompareTo uses the current culture's comparison rules, not ordinal equality.
            if (tag.tag.CompareTo(data.tag) == 0)
            {
                roomlevel = tag.targetLevel;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// After the base cleanup, destroys every texture made for the minimap, skipping entries that
    /// are already destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        foreach (var tex in managedTextures)
        {
            if (tex)
            {
                Destroy(tex);
            }
        }
        managedTextures.Clear();
    }

    /// <summary>
    /// On the server, after a successful generation, checks every 0.33 seconds each unrevealed room
    /// against all player positions. A player standing inside the room's world rectangle, edges
    /// included, marks the room revealed once; later ticks skip it.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (isServer && GenerateSuccess)
        {
            if (areaRevealTimer.Update(Time.deltaTime))
            {
                foreach (var room in roomList)
                {
                    if (!room.isRevealedOnServer)
                    {
                        // The room rectangle is taken in world space by adding the generator's
                        // position to the room's tile position and size.
                        Vector2 min = (Vector2)this.transform.position + (Vector2)room.pos;
                        Vector2 max = (Vector2)this.transform.position + (Vector2)room.pos + (Vector2)room.Size;
                        foreach (var player in PlayerSpawner.MultiplayerList)
                        {
                            Vector3 pos = player.transform.position;
                            if (pos.x >= min.x && pos.x <= max.x && pos.y >= min.y && pos.y <= max.y)
                            {
                                room.isRevealedOnServer = true;
                                // The key is the room's world bottom-left corner plus (1, 1): a
                                // room at pos (4, 10), with the generator at the origin, is stored
                                // under (5, 11).
                                revealedAreas[min + Vector2.one] = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Seeding System.Random with randomSeed makes the same seed pick the same prefab every time;
    /// returns null when no prefabs are assigned.
    /// </summary>
    public override GameObject GetFloorNodePrefab(int randomSeed)
    {
        if (floorNodePrefabs.Length == 0)
            return null;
        System.Random rand = new System.Random(randomSeed);
        return floorNodePrefabs.GetRandom(rand);
    }

    /// <summary>
    /// Breakable props created by DrawRoomInstance. After layout the server swaps a few of them for
    /// HP, gold or MP breakables, removing each swapped prop from this list so it is not chosen
    /// twice.
    /// </summary>
    [Header("Prop")]
    List<GameObject> allBreakableProps = new List<GameObject>();

    /// <summary>
    /// Traps found among each room's props, handed to that room's monster spawner.
    /// </summary>
    [Header("Trap")]
    Dictionary<LibraryFloorRoomInstance, List<ITrap>> roomTraps = new Dictionary<LibraryFloorRoomInstance, List<ITrap>>();

    /// <summary>
    /// Interval, in seconds, of the reveal check in Update.
    /// </summary>
    private Timer areaRevealTimer = new Timer(0.33f);

    /// <summary>
    /// Main generation coroutine. The layout runs first without yielding. Drawing then yields once
    /// per room and per passage, and the server-only spawning steps yield between stages. If 1000
    /// layout attempts fail, the coroutine ends before anything is drawn.
    /// </summary>
    protected override IEnumerator GenerateInner()
    {
        int failCount = 0;
        bool isPerfectSuccess = false;
        // Every layout decision draws from this one stream, so a given seed yields the same floor.
        // A failed attempt continues the same stream, which makes the next attempt differ while
        // staying reproducible.
        System.Random logicRand = new System.Random(seed);
        while (!isPerfectSuccess)
        {
            // Fresh lists for each attempt; LoadAllRoomPresetData fills them again just below.
            registeredRooms[ERoomPurpose.Entrance] = new List<LibraryFloorMetadataBaker.RoomMetadata>();
            registeredRooms[ERoomPurpose.Exit] = new List<LibraryFloorMetadataBaker.RoomMetadata>();
            registeredRooms[ERoomPurpose.Essential] = new List<LibraryFloorMetadataBaker.RoomMetadata>();
            registeredRooms[ERoomPurpose.Combat] = new List<LibraryFloorMetadataBaker.RoomMetadata>();
            registeredRooms[ERoomPurpose.Hidden] = new List<LibraryFloorMetadataBaker.RoomMetadata>();
            registeredRooms[ERoomPurpose.Event] = new List<LibraryFloorMetadataBaker.RoomMetadata>();
            registeredRooms[ERoomPurpose.Corridor] = new List<LibraryFloorMetadataBaker.RoomMetadata>();
            // Reloads the presets and recomputes the required counts and tag flags for this
            // attempt before any of the state below is used.
            LoadAllRoomPresetData(logicRand);
            //0번방은 반드시 입구.
            roomList.Clear();
            // All layout state from an earlier attempt is discarded, so the first room added below
            // becomes index 0, the entrance.
            corridorRoomList.Clear();
            passageDataList.Clear();
            roomPassagePairList.Clear();
            allPassagePointList.Clear();
            corridorPassagePointList.Clear();

            passagePointList.Clear();
            passagePointListByLevel.Clear();

            hiddenRoomInstances.Clear();
            hiddenRoomConnectRoomInstances.Clear();
            hiddenRoomPassageDatas.Clear();
            hiddenRoomDiggingPoss.Clear();
            travelerRoomArea = null;

            // Per-attempt progress toward the required counts computed by LoadAllRoomPresetData.
            int combatRoomAmount = 0;
            int essentialRoomAmount = 0;
            int essentialRoomAmountByTaged = 0;
            int hiddenRoomAmount = 0;
            int hiddenRoomAmountByTaged = 0;
            bool isEventRoomGenerated = false;
            bool isExitRoomGenerated = false;

            // currentPassageLength counts rooms placed since the last scheduled corridor. special
            // is raised when that count reaches the threshold, and it makes the next pick try a
            // corridor first.
            int currentPassageLength = 0;
            bool special = false;
            // No event or exit preset was loaded, so that room counts as already placed.
            if (registeredRooms[ERoomPurpose.Event].Count == 0) isEventRoomGenerated = true;
            if (registeredRooms[ERoomPurpose.Exit].Count == 0) isExitRoomGenerated = true;

            //만든 방
            List<PresetData> presetCombatSample = new List<PresetData>();
            // Working copies of the pools. Each placed essential, combat or hidden preset is
            // removed from its copy, so each one is used at most once per attempt.
            presetCombatSample.AddRange(combatPresetList.ToArray());

            List<PresetData> presetEssentialSample = new List<PresetData>();
            presetEssentialSample.AddRange(essentialPresetList.ToArray());

            List<PresetData> presetEventSample = new List<PresetData>();
            presetEventSample.AddRange(eventPresetList.ToArray());

            List<PresetData> presetHiddenSample = new List<PresetData>();
            presetHiddenSample.AddRange(hiddenPresetList.ToArray());

            List<PresetData> presetExitSample = new List<PresetData>();
            presetExitSample.AddRange(exitPresetList.ToArray());

            List<PresetData> presetCorridorSample = new List<PresetData>();
            presetCorridorSample.AddRange(corridorPresetList.ToArray());

            // The entrance is a random entrance preset placed at the origin with no incoming
            // passage, so its roomLevel stays 0.
            PresetData entrancePreset = entrancePresetList[logicRand.Next(0, entrancePresetList.Count)];
            PickedPresetData entranceRoom = new PickedPresetData { presetData = entrancePreset };
            CreateRoomInstance(Vector2Int.zero, entranceRoom, null);

            // Each pass attaches at most one room: phase one places untagged requirements and
            // phase two places tagged ones. A pass that finds nothing to attach ends the attempt.
            do
            {
                PassagePointData selectedPoint = null;
                PickedPresetData useablePreset = null;

                // Phase one runs while any untagged requirement is open. An event or exit room
                // whose chosen preset is tagged is left to phase two.
                if (combatRoomAmount != combatRoomCount || essentialRoomAmount != essentialRoomCount || hiddenRoomAmount != hiddenRoomCount || (!isTagedEventRoom && !isEventRoomGenerated) || (!isTagedExitRoom && !isExitRoomGenerated))
                {
                    // Local copies, so a point that fits nothing can be dropped for this pass only
                    // and stays free for later passes.
                    List<PassagePointData> remainPassagePoint = allPassagePointList.ToList();
                    List<PassagePointData> remainCorridorPassagePoint = corridorPassagePointList.ToList();
                    /// passagePoints는 통로 생성 규칙의 필요 데이터
                    while (remainPassagePoint.Count != 0)
                    {
                        bool usedCorridorPassagePoint = false;
                        // Corridor points are tried before ordinary ones while any remain. A
                        // picked corridor point is also in remainPassagePoint, because corridor
                        // points are listed in allPassagePointList as well.
                        if (remainCorridorPassagePoint.Count > 0)
                        {
                            selectedPoint = remainCorridorPassagePoint.GetRandom(logicRand);
                            usedCorridorPassagePoint = true;
                        }
                        else
                        {
                            selectedPoint = remainPassagePoint[logicRand.Next(0, remainPassagePoint.Count)];
                        }

                        List<PickedPresetData> combatPresets = new List<PickedPresetData>();
                        List<PickedPresetData> essentialPresets = new List<PickedPresetData>();
                        List<PickedPresetData> eventPresets = new List<PickedPresetData>();
                        List<PickedPresetData> hiddenPresets = new List<PickedPresetData>();
                        List<PickedPresetData> exitPresets = new List<PickedPresetData>();
                        List<PickedPresetData> corridorPresets = new List<PickedPresetData>();

                        // Scheduled corridor: it is tried only from ordinary points, with a
                        // passage of 2.
                        if (special && !usedCorridorPassagePoint)
                        {
                            corridorPresets.AddRange(GetUseablePresets(logicRand, selectedPoint, presetCorridorSample.ToArray(), 2));
                            if (corridorPresets.Count > 0)
                            {
                                useablePreset = corridorPresets.GetRandom(logicRand);
                                // Setting the counter to -1 leaves it at 0 after the increment
                                // further down, which restarts the pacing count.
                                currentPassageLength = -1;
                                special = false;
                                break;
                            }
                        }

                        // Essential and combat candidates are pooled and one candidate placement
                        // is drawn. A preset with more fitting passage points contributes more
                        // candidates, which makes it likelier to be drawn.
                        if (essentialRoomAmount < essentialRoomCount)
                        {
                            essentialPresets.AddRange(GetUseablePresets(logicRand, selectedPoint, presetEssentialSample.ToArray(), usedCorridorPassagePoint ? 2 : 0));
                        }

                        if (combatRoomAmount < combatRoomCount)
                        {
                            combatPresets.AddRange(GetUseablePresets(logicRand, selectedPoint, presetCombatSample.ToArray(), usedCorridorPassagePoint ? 2 : 0));
                        }

                        List<PickedPresetData> combatAndEssentialPresetData = new List<PickedPresetData>();
                        combatAndEssentialPresetData.AddRange(essentialPresets.ToArray());
                        combatAndEssentialPresetData.AddRange(combatPresets.ToArray());

                        if (combatAndEssentialPresetData.Count > 0)
                        {
                            useablePreset = combatAndEssentialPresetData.GetRandom(logicRand);
                        }


                        if (useablePreset != null)
                        {
                            // The drawn candidate counts toward its own purpose, and every sample
                            // entry with the same metadata is dropped so that preset is not placed
                            // twice.
                            if (essentialPresets.Contains(useablePreset))
                            {
                                for (int i = 0; i < presetEssentialSample.Count; i++)
                                {
                                    if (presetEssentialSample[i].metadata == useablePreset.presetData.metadata)
                                        presetEssentialSample.RemoveAt(i--);
                                }
                                essentialRoomAmount++;
                            }
                            if (combatPresets.Contains(useablePreset))
                            {
                                for (int i = 0; i < presetCombatSample.Count; i++)
                                {
                                    if (presetCombatSample[i].metadata == useablePreset.presetData.metadata)
                                        presetCombatSample.RemoveAt(i--);
                                }
                                combatRoomAmount++;
                            }

                            break;
                        }
                        else
                        {
                            // Only when no essential or combat room fits at this point are the
                            // event, hidden and exit rooms tried, in that order, each only if it
                            // is still needed.
                            if (!isTagedEventRoom && !isEventRoomGenerated)
                            {
                                eventPresets.AddRange(GetUseablePresets(logicRand, selectedPoint, presetEventSample.ToArray(), usedCorridorPassagePoint ? 2 : 0));
                                if (eventPresets.Count > 0)
                                {
                                    useablePreset = eventPresets.GetRandom(logicRand);
                                }
                                if (useablePreset != null)
                                {
                                    isEventRoomGenerated = true;
                                    break;
                                }
                            }

                            // Hidden rooms are attached only from ordinary points and with the
                            // default passage length.
                            if (hiddenRoomAmount < hiddenRoomCount && !usedCorridorPassagePoint)
                            {
                                hiddenPresets.AddRange(GetUseablePresets(logicRand, selectedPoint, presetHiddenSample.ToArray(), usedCorridorPassagePoint ? 2 : 0));
                                if (hiddenPresets.Count > 0)
                                {
                                    useablePreset = hiddenPresets.GetRandom(logicRand);
                                }
                                if (useablePreset != null)
                                {
                                    for (int i = 0; i < presetHiddenSample.Count; i++)
                                    {
                                        if (presetHiddenSample[i].metadata == useablePreset.presetData.metadata)
                                            presetHiddenSample.RemoveAt(i--);
                                    }
                                    hiddenRoomAmount++;
                                    break;
                                }
                            }

                            // The exit room is tried last, so it is attached only at a point where
                            // no essential, combat, event or hidden room fitted.
                            if (!isTagedExitRoom && !isExitRoomGenerated)
                            {
                                exitPresets.AddRange(GetUseablePresets(logicRand, selectedPoint, presetExitSample.ToArray(), usedCorridorPassagePoint ? 2 : 0));
                                if (exitPresets.Count > 0)
                                {
                                    useablePreset = exitPresets.GetRandom(logicRand);
                                }

                                if (useablePreset != null)
                                {
                                    isExitRoomGenerated = true;
                                    break;
                                }
                            }
                        }

                        // Nothing fits at this point, so it is dropped from the local copies and
                        // another is tried. If every point fails, the loop ends with useablePreset
                        // still null and the check below ends the attempt.
                        if (useablePreset == null)
                        {
                            remainPassagePoint.Remove(selectedPoint);
                            if (remainCorridorPassagePoint.Contains(selectedPoint))
                            {
                                remainCorridorPassagePoint.Remove(selectedPoint);
                            }
                        }
                    }
                }
                else if (essentialRoomAmountByTaged != essentialRoomCountByTaged || hiddenRoomAmountByTaged != hiddenRoomCountByTaged || (isTagedEventRoom && !isEventRoomGenerated) || (isTagedExitRoom && !isExitRoomGenerated))
                {
                    if (essentialRoomAmountByTaged < essentialRoomCountByTaged && useablePreset == null)
                    {
                        // Used tagged essential presets are removed from every level's list by
                        // metadata, so each is placed once.
                        PickedPresetData[] useablePresets = PickUpTagedRoomPreset(logicRand, essentialPresetListByTaged, out selectedPoint);
                        if (useablePresets != null)
                        {
                            useablePreset = useablePresets.GetRandom(logicRand);
                            foreach (var presets in essentialPresetListByTaged.Values)
                            {
                                for (int i = 0; i < presets.Count; i++)
                                {
                                    if (presets[i].metadata == useablePreset.presetData.metadata)
                                        presets.RemoveAt(i--);
                                }
                            }
                            essentialRoomAmountByTaged++;
                        }
                    }
                    // Reaching phase two with the event room still missing means its preset is
                    // tagged, so only the tagged pool is searched; the same holds for the exit
                    // room below.
                    if (!isEventRoomGenerated && useablePreset == null)
                    {
                        PickedPresetData[] useablePresets = PickUpTagedRoomPreset(logicRand, eventPresetListByTaged, out selectedPoint);
                        if (useablePresets != null)
                        {
                            useablePreset = useablePresets.GetRandom(logicRand);
                            isEventRoomGenerated = true;
                        }
                    }
                    if (hiddenRoomAmountByTaged < hiddenRoomCountByTaged && useablePreset == null)
                    {
                        PickedPresetData[] useablePresets = PickUpTagedRoomPreset(logicRand, hiddenPresetListByTaged, out selectedPoint);
                        if (useablePresets != null)
                        {
                            useablePreset = useablePresets.GetRandom(logicRand);
                            foreach (var presets in hiddenPresetListByTaged.Values)
                            {
                                for (int i = 0; i < presets.Count; i++)
                                {
                                    if (presets[i].metadata == useablePreset.presetData.metadata)
                                        presets.RemoveAt(i--);
                                }
                            }
                            hiddenRoomAmountByTaged++;
                        }
                    }
                    if (!isExitRoomGenerated && useablePreset == null)
                    {
                        PickedPresetData[] useablePresets = PickUpTagedRoomPreset(logicRand, exitPresetListByTaged, out selectedPoint);
                        if (useablePresets != null)
                        {
                            useablePreset = useablePresets.GetRandom(logicRand);
                            isExitRoomGenerated = true;
                        }
                    }
                    // No tagged room fits at any eligible point.
                    if (useablePreset == null && selectedPoint == null)
                    {
                        break;
                    }
                }

                // Nothing could be attached in this pass, so the attempt stops here and counts as
                // a failure below.
                if (useablePreset == null || selectedPoint == null)
                {
                    break;
                }

                //폐쇄된 복도 추가 생성
                if (corridorPresetList.Count > 0 && corridorCreateChance > 0)
                {
                    currentPassageLength++;
                    if (currentPassageLength >= combatRoomCount * (1 - corridorCreateChance))
                    {
                        special = true;
                    }
                }

                // The passage is created before the room so that CreateRoomInstance can link the
                // room to it. The used point is then removed from every index that lists it.
                PassageData usedPassageData = CreatePassageInstance(selectedPoint, useablePreset.passageLength);
                allPassagePointList.Remove(selectedPoint);
                passagePointList[selectedPoint.parentRoom].Remove(selectedPoint);
                if (corridorPassagePointList.Contains(selectedPoint))
                    corridorPassagePointList.Remove(selectedPoint);


                // CreateRoomInstance adds each point to exactly one level list, so the search
                // stops at the first list that holds it.
                foreach (var points in passagePointListByLevel.Values)
                {
                    if (points.Contains(selectedPoint))
                    {
                        points.Remove(selectedPoint);
                        break;
                    }
                }

                // Positions the new room so its chosen passage point lands on the passage end: an
                // end of (10, 7) and a point at (3, 0) put the room at (7, 7).
                Vector2Int newRoomPos = usedPassageData.endPoint - useablePreset.passagePoint.position;
                // Corridor status is taken from whether this PresetData object itself is in
                // corridorPresetList.
                bool isCorridor = corridorPresetList.Contains(useablePreset.presetData);
                CreateRoomInstance(newRoomPos, useablePreset, usedPassageData, isCorridor);

                // The passage is registered under both of its rooms, creating each room's list on
                // first use.
                if (!roomPassagePairList.ContainsKey(usedPassageData.parent))
                {
                    roomPassagePairList.Add(usedPassageData.parent, new List<PassageData>());
                }
                roomPassagePairList[usedPassageData.parent].Add(usedPassageData);

                if (!roomPassagePairList.ContainsKey(usedPassageData.connect))
                {
                    roomPassagePairList.Add(usedPassageData.connect, new List<PassageData>());
                }

                roomPassagePairList[usedPassageData.connect].Add(usedPassageData);
                // Success requires every count, untagged and tagged, to be met and both the event
                // and the exit room to be placed; the attempt then ends without using the
                // remaining points.
                if ((combatRoomAmount == combatRoomCount && essentialRoomAmount == essentialRoomCount && essentialRoomAmountByTaged == essentialRoomCountByTaged && hiddenRoomAmount == hiddenRoomCount && hiddenRoomAmountByTaged == hiddenRoomCountByTaged) && isEventRoomGenerated && isExitRoomGenerated)
                {
                    isPerfectSuccess = true;
                    Debug.Log("LibrayDungeon 던전 생성 성공");
                    break;
                }
            } while (passagePointList.Count != 0);

            // Each failed attempt is logged and retried from scratch. On the 1000th failure the
            // coroutine ends and nothing is drawn.
            if (!isPerfectSuccess)
            {
                failCount++;
                if (failCount >= 1000)
                {
                    Debug.Log("LibrayDungeon 1000번 실패로 강제 종료");
                    yield break;
                }
                else
                {
                    Debug.Log("LibrayDungeon 던전 생성 실패, 재시도");
                }
            }
        }

        // Corridor rooms that no passage leaves are removed, together with the passage that led
        // into them.
        for (int i = 0; i < corridorRoomList.Count; i++)
        {
            int corridorRoomEntryPoint = 0;
            foreach (var data in passageDataList)
            {
                if (data.parent == corridorRoomList[i])
                {
                    corridorRoomEntryPoint++;
                    break;
                }
            }
            if (corridorRoomEntryPoint == 0)
            {
                // corridorRoomList[i--] steps the index back, so the loop re-checks the element
                // that shifts into slot i after the removal.
                LibraryFloorRoomInstance remainRoomInstance = corridorRoomList[i--];

                corridorRoomList.Remove(remainRoomInstance);
                roomList.Remove(remainRoomInstance);

                PassageData removeData = null;
                foreach (var data in passageDataList)
                {
                    if (data.connect == remainRoomInstance)
                    {
                        removeData = data;
                        break;
                    }
                }

                // The corridor's own pair list is dropped, and its incoming passage is removed
                // from the parent's list and from passageDataList, so neither is drawn or shown on
                // the map.
                roomPassagePairList[remainRoomInstance].Clear();
                roomPassagePairList.Remove(remainRoomInstance);
                roomPassagePairList[removeData.parent].Remove(removeData);
                passageDataList.Remove(removeData);
                Debug.Log("혼자 있는 복도방 삭제 됨");
            }
        }

        // A separate stream from the same seed supplies prop random ids while drawing, so these
        // ids do not depend on how many draws the layout made.
        System.Random propRandom = new System.Random(seed);

        // 1. 모든 방과 모든 통로를 그려낸다.
        foreach (var room in roomList)
        {
            // Painting one room per frame spreads the tile work over several frames.
            yield return null;
            DrawRoomInstance(room, propRandom);
        }
        foreach (var data in passageDataList)
        {
            yield return null;
            // Hidden passages are left unpainted here; RpcOpenHiddenRoom paints them when the
            // hidden room is opened.
            if (!hiddenRoomPassageDatas.Contains(data)) DrawPassage(data, false);
        }

        // Waits 0.1 seconds of real time after the painting, before the hidden room setup.
        yield return new WaitForSecondsRealtime(0.1f);

        // 2. 히든 방 기능 구현.
        for (int i = 0; i < hiddenRoomInstances.Count; i++)
        {
            if (hiddenRoomInstances[i] == null)
                continue;

            // In Show mode, up to 4 distinct wall tiles around the hidden passage's start are
            // swapped for the hidden variants of their wall and roof tiles. The first try is the
            // start tile itself, and later offsets are drawn from a 5 by 5 square around it. The
            // search gives up after more than 50 consecutive tries that held no wall it could
            // convert.
            if (hiddenRoomTileType == EHiddenRoomTileType.Show)
            {
                //숨겨진 방의 밖인측의 벽을 hiddenWall로
                TileBase standardWallTile = TileDatabase.GetWallTile(1000).wallTile;
                //중복 검사용 딕셔너리
                Dictionary<int, List<int>> checkTileContain = new Dictionary<int, List<int>>();
                //진행된 횟수
                int currentProgress = 0;
                //실패한 횟수
                int tileFailCount = 0;

                Vector3Int tilePos = Vector3Int.zero;
                while (currentProgress < 4)
                {
                    bool isContained = false;
                    // An offset that was already converted is skipped without counting as a
                    // failure.
                    if (checkTileContain.ContainsKey(tilePos.x) && checkTileContain[tilePos.x].Contains(tilePos.y))
                    {
                        isContained = true;
                    }
                    if (!isContained)
                    {
                        Vector3Int drawTilePos = (Vector3Int)hiddenRoomPassageDatas[i].startPoint + tilePos;
                        bool isTileWasWallTile = false;
                        TileBase tempWallTile = wall.GetTile(drawTilePos);
                        if (tempWallTile != null)
                        {
                            WallRoofTileEntity tempWallTileEntity = TileDatabase.FindWallTile(tempWallTile);
                            // The standard wall tile is never converted: it goes to the warning
                            // below, as do tiles missing from the database.
                            if (tempWallTileEntity != null && tempWallTile != standardWallTile)
                            {
                                if (tempWallTileEntity.hiddenWallTile != null)
                                {
                                    wall.SetTile(drawTilePos, tempWallTileEntity.hiddenWallTile);
                                    isTileWasWallTile = true;
                                }
                                if (tempWallTileEntity.hiddenRoofTile != null)
                                {
                                    roof.SetTile(drawTilePos, tempWallTileEntity.hiddenRoofTile);
                                    isTileWasWallTile = true;
                                }
                            }
                            else
                            {
                                Debug.LogWarning($"WallRoofTile is Null [{tempWallTile.name}]");
                            }
                        }
                        // Only a tile that received a hidden wall or roof counts as progress,
                        // resets the failure run and is recorded in checkTileContain.
                        if (isTileWasWallTile)
                        {
                            currentProgress++;
                            tileFailCount = 0;
                            if (checkTileContain.ContainsKey(tilePos.x) == false)
                            {
                                checkTileContain.Add(tilePos.x, new List<int>());
                            }
                            checkTileContain[tilePos.x].Add(tilePos.y);
                        }
                        else
                        {
                            tileFailCount++;
                            if (tileFailCount > 50)
                            {
                                break;
                            }
                        }
                    }
                    // Next(-2, 3) returns values from -2 to 2 on each axis.
                    tilePos = new Vector3Int(logicRand.Next(-2, 3), logicRand.Next(-2, 3));
                }
            }

            // The server spawns a trigger collider at the centre of the passage's start tile and
            // records its position.
            if (isServer)
            {
                Vector3 spawnPos = (Vector3)(hiddenRoomPassageDatas[i].startPoint + Vector2.one * 0.5f) + this.transform.position;
                GameObject instance = Instantiate(Resources.Load<GameObject>("Rooms/HiddenRoomTriggerCollider"), spawnPos, Quaternion.identity);
                hiddenRoomDiggingPoss.Add(spawnPos);
                HiddenRoomTriggerCollider hiddenRoomTrigger = instance.GetComponent<HiddenRoomTriggerCollider>();
                hiddenRoomTrigger.SetPassageDir(hiddenRoomPassageDatas[i].dir);
                hiddenRoomTrigger.hiddenRoomIndex = i;
                // When the trigger breaks on the server, the RPC carries the trigger position and
                // index to every client, so each one shows the message and paints the passage.
                hiddenRoomTrigger.OnBreakServerside += (triggerPos, hiddenRoomIndex) => RpcOpenHiddenRoom(triggerPos, hiddenRoomIndex);
                NetworkServer.Spawn(instance);
            }
        }

        // CliffCache
        TileBase currentWallTile = TileDatabase.GetWallTile(1000).wallTile;
        CliffTileEntity cachedCliff = TileDatabase.GetCliffTile(1001);

        // Margin, in tiles, added on every side of the room bounding box for the outline fill.
        int padding = 14;

        // For each cell of the padded box, outline roof and wall tiles go only where there is no
        // ground, no cliff, and no wall other than the standard wall tile. The cliff background
        // tile is set on every cell.
        for (int x = floorArea_LB.x - padding; x < floorArea_RT.x + padding; x++)
        {
            for (int y = floorArea_LB.y - padding; y < floorArea_RT.y + padding; y++)
            {
                Vector3Int tilePos = new Vector3Int(x, y, 0);

                if (defaultOutlineRoofTile && ground.GetTile(tilePos) == null && (wall.GetTile(tilePos) == null || wall.GetTile(tilePos) == currentWallTile) && (cliff == null || cliff.GetTile(tilePos) == null))
                {
                    roof.SetTile(tilePos, defaultOutlineRoofTile);
                }

                if (defaultOutlineWallTile && ground.GetTile(tilePos) == null && (wall.GetTile(tilePos) == null || wall.GetTile(tilePos) == currentWallTile) && (cliff == null || cliff.GetTile(tilePos) == null))
                {
                    wall.SetTile(tilePos, defaultOutlineWallTile);
                }

                // This test runs after the outline wall may have been set on the same cell, so the
                // cliff collider is added only where no outline wall was placed.
                if (useTransCliffTile && ground.GetTile(tilePos) == null && wall.GetTile(tilePos) == null && (cliff == null || cliff.GetTile(tilePos) == null))
                {
                    SetCliffCollider(tilePos, true);
                }

                if (cliffBackground != null)
                {
                    cliffBackground.SetTile(tilePos, cachedCliff.tile);
                }

            }
        }
        //지형 충돌 로직에서 주의해야할 점은 플레이어가 서로 다른 두 타일맵의 콜라이더를 동시에 충돌하지 않게 구성해야 한다는 점이다.

        // 3. 방에 도어 배치
        if (NetworkPlayer.Self && NetworkPlayer.Self.isServer)
        {
            // Doors are spawned only when the local player is the server. Every room gets a list
            // in roomDoors; corridor rooms keep theirs empty.
            foreach (var room in roomList)
            {
                List<RoomDoor> doors = new List<RoomDoor>();
                roomDoors.Add(room, doors);
                if (!this.corridorRoomList.Contains(room))
                {
                    foreach (var passage in roomPassagePairList[room])
                    {
                        //히든 룸과 연결된 통로 혹은 히든 통로의 경우 도어 미생성
                        if (!passage.isHiddenPassage && !hiddenRoomInstances.Contains(passage.parent) && !hiddenRoomInstances.Contains(passage.connect))
                        {
                            RoomDoor instance = null;
                            int oppsitDir;
                            // The room is the passage's parent, so the door sits on the parent's
                            // edge in the passage direction. For a top exit with startPoint (5,
                            // 10) on a room whose pos.y + Size.y is 11, the door goes to local (6,
                            // 11): x is the middle of passage columns 5 and 6, and y is the room's
                            // top edge.
                            if (passage.parent == room)
                            {
                                oppsitDir = passage.dir;
                                Vector2 trans = passage.dir switch
                                {
                                    0 => Vector2.up * 0.75f,
                                    1 => Vector2.right * 0.75f,
                                    2 => Vector2.down * 0.75f,
                                    3 => Vector2.left * 0.75f,
                                    _ => Vector2.zero,
                                };

                                if (passage.dir == 0 || passage.dir == 2)
                                {
                                    Vector2 pos = passage.startPoint + new Vector2(1, 0.5f) + trans;
                                    pos.y = passage.dir == 0 ? passage.parent.pos.y + passage.parent.Size.y : passage.parent.pos.y;
                                    instance = Instantiate(doorPrefab_H, this.transform);
                                    instance.transform.localPosition = pos;
                                }
                                else
                                {
                                    // Left or right exit: x snaps to the room's right or left
                                    // edge, and y becomes startPoint.y - 0.5, the middle of the
                                    // three floor rows from startPoint.y - 2 to startPoint.y that
                                    // DrawPassage paints.
                                    Vector2 pos = passage.startPoint + new Vector2(1, -0.5f) + trans;
                                    pos.x = passage.dir == 1 ? passage.parent.pos.x + passage.parent.Size.x : passage.parent.pos.x;
                                    instance = Instantiate(doorPrefab_V, this.transform);
                                    instance.transform.localPosition = pos;
                                }
                            }
                            else
                            {
                                // The room is the connected end, so the door faces back toward the
                                // parent: the opposite direction and endPoint are used with the
                                // connected room's edges.
                                oppsitDir = passage.dir switch
                                {
                                    0 => 2,
                                    1 => 3,
                                    2 => 0,
                                    3 => 1,
                                    _ => -1,
                                };
                                Vector2 trans = oppsitDir switch
                                {
                                    0 => Vector2.up * 0.75f,
                                    1 => Vector2.right * 0.75f,
                                    2 => Vector2.down * 0.75f,
                                    3 => Vector2.left * 0.75f,
                                    _ => Vector2.zero,
                                };

                                if (oppsitDir == 0 || oppsitDir == 2)
                                {
                                    Vector2 pos = passage.endPoint + new Vector2(1, 0.5f) + trans;
                                    pos.y = oppsitDir == 0 ? passage.connect.pos.y + passage.connect.Size.y : passage.connect.pos.y;
                                    instance = Instantiate(doorPrefab_H, this.transform);
                                    instance.transform.localPosition = pos;
                                }
                                else
                                {
                                    Vector2 pos = passage.endPoint + new Vector2(1, -0.5f) + trans;
                                    pos.x = oppsitDir == 1 ? passage.connect.pos.x + passage.connect.Size.x : passage.connect.pos.x;
                                    instance = Instantiate(doorPrefab_V, this.transform);
                                    instance.transform.localPosition = pos;
                                }
                            }

                            // Deactivating and then reactivating the door runs its OnDisable and
                            // OnEnable before it is spawned on the network.
                            instance.gameObject.SetActive(false);
                            instance.gameObject.SetActive(true);
                            NetworkServer.Spawn(instance.gameObject);
                            doors.Add(instance);
                        }
                    }
                }
            }
        }

        // Everything below runs on the server: monster spawners, battle zones, breakable swaps and
        // travelers.
        if (isServer)
        {
            List<LibraryFloorRoomInstance> monsterRooms = new List<LibraryFloorRoomInstance>();
            System.Random monsterRand = new System.Random(seed);
            List<LibraryFloorRoomInstance> weakRooms = new List<LibraryFloorRoomInstance>();
            List<LibraryFloorRoomInstance> clonedRoomList = new List<LibraryFloorRoomInstance>(roomList);
            // Each weak room is taken out of the clone, so the picks are distinct. Only rooms
            // whose metadata allows monsters are accepted; when none is left the picking stops.
            for (int i = 0; i < weakCombatRoomCount && clonedRoomList.Exists(r => r.Metadata.spawnMonster); i++)
            {
                // The index is redrawn until it lands on a room that allows monsters; the loop
                // condition ensures that one exists.
                int rand = monsterRand.Next(0, clonedRoomList.Count);
                while (!clonedRoomList[rand].Metadata.spawnMonster)
                {
                    rand = monsterRand.Next(0, clonedRoomList.Count);
                }
                weakRooms.Add(clonedRoomList[rand]);
                clonedRoomList.RemoveAt(rand);
            }

            StageEntity stage = null;
            int currentFloorGlobalDifficulty = 0;
            // Difficulty for the spawn data is the floor's difficulty, plus 2 with more than 3
            // players, plus 1 with 2 or 3 players, plus 1 more in DIFFICULTY_UP mode. Floor
            // difficulty 3 with 4 players in that mode gives 6. currentFloorGlobalDifficulty
            // receives the same bonus only when the stage is found.
            if (DungeonManager.Instance.generatedFloors.TryGetValue(guid, out FloorData floor))
            {
                currentFloorGlobalDifficulty = floor.difficulty;

                int additionalPLAYERDifficulty = 0;
                if (PlayerSpawner.MultiplayerList.Count > 3)
                {
                    additionalPLAYERDifficulty += 2;
                }
                else if (PlayerSpawner.MultiplayerList.Count > 1)
                {
                    additionalPLAYERDifficulty += 1;
                }

                stage = DungeonManager.Instance.FindStage(floor.stageName);
                if (stage)
                {
                    weakMonsterSpawnPool = stage.GenerateWeakMonsterSpawnData();
                    if (currentHardBattleMode == "DIFFICULTY_UP")
                    {
                        monsterSpawnPool = stage.GenerateMonsterSpawnData(floor.difficulty + additionalPLAYERDifficulty + 1);
                        currentFloorGlobalDifficulty += additionalPLAYERDifficulty + 1;
                    }
                    else
                    {
                        monsterSpawnPool = stage.GenerateMonsterSpawnData(floor.difficulty + additionalPLAYERDifficulty);
                        currentFloorGlobalDifficulty += additionalPLAYERDifficulty;
                    }
                }
            }

            // Read from the PROLIFERATE entry of the hard-mode environment; it is 0 when the entry
            // or the DungeonManager is absent, and it is passed to every phase generation.
            int monsterCloneProbability = 0;
            if (DungeonManager.Instance)
                monsterCloneProbability = DungeonManager.Instance.hardModeEnvironment.GetValueOrDefault("PROLIFERATE", 0);

            // One RandomEnemyPhaseSpawner per room that allows monsters, placed at a random point
            // inside the room.
            if (monsterSpawnPool.Length > 0)
            {
                foreach (var pos in roomList)
                {
                    if (pos.Metadata.spawnMonster)
                    {
                        Vector2 size = (Vector2)pos.Size;
                        Vector2 roomPosition = (Vector2)pos.pos;
                        Vector3 spawnPos = new Vector3((float)monsterRand.NextDouble() * size.x, (float)monsterRand.NextDouble() * size.y);
                        var hit = Physics2D.CircleCast(this.transform.position + spawnPos + (Vector3)roomPosition, 0.5f, Vector2.zero, CombatManager.BlockCharacterLayerMask);

                        GameObject instance = Instantiate(PropDatabase.FindPropById("RandomEnemyPhaseSpawner").propPrefab, this.transform.position + spawnPos + (Vector3)roomPosition, Quaternion.identity);
                        floorRelatedNetworkObjects.Add(instance);
                        NetworkServer.Spawn(instance);

                        // Each IRandomID component gets its own value from monsterRand, which
                        // keeps the spawner's randomness tied to the seed.
                        foreach (var comp in instance.GetComponents<IRandomID>())
                        {
                            comp.SetRandomID(monsterRand.Next());
                        }

                        var prop = instance.GetComponent<RandomEnemyPhaseSpawner>();
                        // The detection area is the whole room and the spawn area is either the
                        // metadata's custom area or the whole room, both in world coordinates.
                        prop.InitializeDetectArea((Vector2)this.transform.position + roomPosition, (Vector2)this.transform.position + roomPosition + size);

                        if (pos.Metadata.isCustomSpawnAreaEnabled)
                        {
                            prop.InitializeSpawnArea((Vector2)this.transform.position + roomPosition + pos.Metadata.customSpawnArea_LB, (Vector2)this.transform.position + roomPosition + pos.Metadata.customSpawnArea_RT);
                        }
                        else
                        {
                            prop.InitializeSpawnArea((Vector2)this.transform.position + roomPosition, (Vector2)this.transform.position + roomPosition + size);
                        }

                        if (roomDoors.ContainsKey(pos))
                        {
                            prop.AddDoors(roomDoors[pos]);
                        }

                        if (roomTraps.ContainsKey(pos))
                        {
                            prop.AddTraps(roomTraps[pos]);
                        }

                        // Modifiers stack: first the stage's values plus the stage's hard-mode
                        // defense, then this component's own bonuses.
                        if (stage)
                        {
                            prop.expBonus += stage.additionalEXP;
                            prop.additionalHPPercent += stage.additionalHP;
                            prop.additionalAtkPercent += stage.additionalATK;
                            int hardModeDefense = DungeonManager.Instance.GetHardModeDefense(stage.name);
                            prop.additionalDefense += stage.additionalDEF + hardModeDefense;
                        }

                        // 패배 시 보상 경감은 하지 않음
                        prop.expBonus += expBonus;
                        prop.additionalHPPercent += additionalHPPercent;
                        prop.additionalAtkPercent += additionalAtkPercent;
                        prop.additionalDefense += additionalDefense;
                        prop.hardBattleParameter = currentHardBattleMode;

                        // Weak rooms draw from the weak pool and do not ambush; all other rooms
                        // draw from the normal pool and ambush. When the stage is known, the
                        // room's HUD entry gets the floor difficulty and the position of the
                        // generated phases in the stage's normalMonsterSpawnPhases, or -1 when
                        // they are not found there.
                        if (weakRooms.Contains(pos))
                        {
                            int monsterSpawnIndex = monsterRand.Next(0, weakMonsterSpawnPool.Length);
                            prop.spawnPhases = weakMonsterSpawnPool[monsterSpawnIndex].GeneratePhaseData(PlayerSpawner.MultiplayerList.Count, monsterCloneProbability);
                            prop.spawnPhases.ambush = false;
                            if (stage)
                            {
                                int monsterIndex = Array.IndexOf(stage.normalMonsterSpawnPhases, prop.spawnPhases);
                                if (hudMap.TryGetValue(pos, out HUDMapData hudData))
                                {
                                    hudData.difficulty = currentFloorGlobalDifficulty;
                                    hudData.monsterIdx = monsterIndex;
                                }
                            }
                        }
                        else
                        {
                            int monsterSpawnIndex = monsterRand.Next(0, monsterSpawnPool.Length);
                            prop.spawnPhases = monsterSpawnPool[monsterSpawnIndex].GeneratePhaseData(PlayerSpawner.MultiplayerList.Count, monsterCloneProbability);
                            prop.spawnPhases.ambush = true;
                            if (stage)
                            {
                                int monsterIndex = Array.IndexOf(stage.normalMonsterSpawnPhases, prop.spawnPhases);
                                if (hudMap.TryGetValue(pos, out HUDMapData hudData))
                                {
                                    hudData.difficulty = currentFloorGlobalDifficulty;
                                    hudData.monsterIdx = monsterIndex;
                                }
                            }
                        }


                        // The room keeps its phase data and is listed in monsterRooms.
                        pos.SetMonsterSpawnData(prop.spawnPhases);
                        monsterRooms.Add(pos);
                    }
                }
            }

            // Each battle zone collected by the base class gets phaseCount phase sets from the
            // normal pool and the same stacked modifiers as the room spawners.
            foreach (var pos in allBattleZones)
            {
                List<MonsterSpawnPhases> spawnDatas = new List<MonsterSpawnPhases>();
                for (int i = 0; i < pos.phaseCount; i++)
                {
                    spawnDatas.Add(monsterSpawnPool.GetRandom(monsterRand).GeneratePhaseData(PlayerSpawner.MultiplayerList.Count, monsterCloneProbability));
                }

                // These locals share names with the fields, so the fields are read through this.
                int expBonus = 0;
                float additionalHPPercent = 0;
                float additionalAtkPercent = 0;
                int additionalDefense = 0;

                if (stage)
                {
                    expBonus += stage.additionalEXP;
                    additionalHPPercent += stage.additionalHP;
                    additionalAtkPercent += stage.additionalATK;
                    int hardModeDefense = DungeonManager.Instance.GetHardModeDefense(stage.name);
                    additionalDefense += stage.additionalDEF + hardModeDefense;
                }

                // 패배 시 보상 경감은 하지 않음
                expBonus += this.expBonus;
                additionalHPPercent += this.additionalHPPercent;
                additionalAtkPercent += this.additionalAtkPercent;
                additionalDefense += this.additionalDefense;

                Debug.Log($"battle zone detected. added exp bonus: {expBonus}, additional HP: {additionalHPPercent}, additional ATK: {additionalAtkPercent}, additional DEF: {additionalDefense}");


                pos.SetSpawnData(this, spawnDatas, currentHardBattleMode, expBonus, additionalHPPercent, additionalAtkPercent, additionalDefense);
            }

            yield return null;

            // A separate stream from the same seed drives the breakable swaps, so they do not
            // depend on how many monster draws were made.
            System.Random breakableRand = new System.Random(seed);

            if (allBreakableProps.Count > 0)
            {
                int propCountMaintainHPBreakable = 0;

                // HP breakable rule: with 3 or more players, any floor whose nodeProgress is above
                // 0 gets one; with fewer players, only floors with an odd nodeProgress do. With 2
                // players, nodeProgress 3 gives one and nodeProgress 2 gives none.
                if (PlayerSpawner.MultiplayerList.Count >= 3)
                {
                    if (floor.nodeProgress > 0)
                    {
                        propCountMaintainHPBreakable = 1;
                        Debug.Log($"floor.globalX is {floor.nodeProgress} : HP Reward Floor");
                    }
                }
                else if (floor.nodeProgress >= 0 && floor.nodeProgress % 2 == 1)
                {
                    propCountMaintainHPBreakable = 1;
                    Debug.Log($"floor.globalX is {floor.nodeProgress} : HP Reward Floor");
                }

                // A swap creates the replacement at the original prop's position with the same
                // RandomID, destroys the original and removes it from the list.
                for (int i = 0; i < propCountMaintainHPBreakable; i++)
                {
                    int rand = breakableRand.Next(0, allBreakableProps.Count);
                    Vector3 originalPropPos = allBreakableProps[rand].transform.position;

                    CreateProp(allBreakableProps[rand].GetComponent<BreakableProp>().RandomID, PropDatabase.GetRandomHPBreakable(breakableRand), originalPropPos, Vector3.one);
                    DestroyProp(allBreakableProps[rand]);
                    allBreakableProps.RemoveAt(rand);
                }
            }

            // Up to 2 gold breakables, fewer if fewer props remain.
            int propCount = Mathf.Min(allBreakableProps.Count, 2);
            for (int i = 0; i < propCount; i++)
            {
                int rand = breakableRand.Next(0, allBreakableProps.Count);
                Vector3 originalPropPos = allBreakableProps[rand].transform.position;

                CreateProp(allBreakableProps[rand].GetComponent<BreakableProp>().RandomID, PropDatabase.GetRandomGoldBreakable(breakableRand), originalPropPos, Vector3.one);
                DestroyProp(allBreakableProps[rand]);
                allBreakableProps.RemoveAt(rand);
            }

            if (allBreakableProps.Count > 0)
            {
                // A 5 percent chance of one MP breakable.
                if (breakableRand.NextDouble() < 0.05f)
                {
                    int rand = breakableRand.Next(0, allBreakableProps.Count);
                    Vector3 originalPropPos = allBreakableProps[rand].transform.position;

                    CreateProp(allBreakableProps[rand].GetComponent<BreakableProp>().RandomID, PropDatabase.GetRandomMPBreakable(breakableRand), originalPropPos, Vector3.one);
                    DestroyProp(allBreakableProps[rand]);
                    allBreakableProps.RemoveAt(rand);
                }
            }

            yield return null;

            // Travelers spawn at a random point in the traveler room: inside the custom spawn area
            // when it is enabled, otherwise inside the room minus a one-tile border.
            if (travelerRoomArea != null)
            {
                var selectedRoom = travelerRoomArea;
                var roomPosition = (Vector2)travelerRoomArea.pos;
                var spawnAreaSize = (Vector2)travelerRoomArea.Size;
                Vector3 spawnPos;

                // Points are redrawn, one per frame, until a circle of radius 1.5 there hits
                // nothing on the blocking layer.
                while (true)
                {
                    if (selectedRoom.Metadata.isCustomSpawnAreaEnabled)
                    {
                        spawnPos = new Vector3((float)monsterRand.NextDouble() * (selectedRoom.Metadata.customSpawnArea_RT.x - selectedRoom.Metadata.customSpawnArea_LB.x) + selectedRoom.Metadata.customSpawnArea_LB.x, (float)monsterRand.NextDouble() * (selectedRoom.Metadata.customSpawnArea_RT.y - selectedRoom.Metadata.customSpawnArea_LB.y) + selectedRoom.Metadata.customSpawnArea_LB.y);
                    }
                    else
                    {
                        spawnPos = new Vector3((float)monsterRand.NextDouble() * (spawnAreaSize.x - 2) + 1, (float)monsterRand.NextDouble() * (spawnAreaSize.y - 2) + 1);
                    }
                    var hit = Physics2D.CircleCast(this.transform.position + spawnPos + (Vector3)roomPosition, 1.5f, Vector2.zero, CombatManager.BlockCharacterLayerMask);
                    if (hit == false)
                    {
                        break;
                    }
                    yield return null;
                }

                // The spawn point is passed to SpawnTravelers in world coordinates.
                DungeonManager.Instance.SpawnTravelers(this, (Vector2)(this.transform.position + spawnPos + (Vector3)roomPosition));
            }
        }
        yield return null;
    }

    /// <summary>
    /// Adds one icon per room and one per passage to the full map; all icons start inactive. Room
    /// icons are linked to their passages through roomPassagePairList.
    /// </summary>
    protected override void GenerateMapUIInner(UI_Map mapTransform)
    {
        base.GenerateMapUIInner(mapTransform);

        var transform_position = (Vector2)transform.position;

        foreach (var room in roomList)
        {
            var roomParent = room.pos + transform_position;
            var minimapRoom = Instantiate(minimapIconPrefab, mapTransform.contentsChild);
            minimapRoom.SetRect(mapTransform, roomParent + room.TeleportPoint, roomParent, roomParent + (Vector2)room.Size);

            minimapRoom.Connect(room, roomPassagePairList[room]);

            minimapRoom.gameObject.SetActive(false);
            mapTransform.AddRoom(minimapRoom);
        }

        // Passage icons are moved to the first sibling, so they draw under the room icons. Their
        // rectangle spans from start to end, widened by 2 on x for up or down passages and by 1
        // each way on y for left or right ones. With the generator at the origin, a right passage
        // from (8, 4) to (12, 4) covers (8, 3) to (12, 5).
        foreach (var passage in passageDataList)
        {
            Vector2 MIN_PADDING = passage.dir switch
            {
                0 => new Vector2(0, 0),
                2 => new Vector2(0, 0),
                1 => new Vector2(0, -1),
                3 => new Vector2(0, -1),
                _ => Vector2.zero,
            };
            Vector2 MAX_PADDING = passage.dir switch
            {
                0 => new Vector2(2, 0),
                2 => new Vector2(2, 0),
                1 => new Vector2(0, 1),
                3 => new Vector2(0, 1),
                _ => Vector2.zero,
            };
            Vector2 temp_startPoint = transform_position + passage.startPoint;
            Vector2 temp_endPoint = transform_position + passage.endPoint;
            Vector2 min = new Vector2(Mathf.Min(temp_startPoint.x, temp_endPoint.x), Mathf.Min(temp_startPoint.y, temp_endPoint.y)) + MIN_PADDING;
            Vector2 max = new Vector2(Mathf.Max(temp_startPoint.x, temp_endPoint.x), Mathf.Max(temp_startPoint.y, temp_endPoint.y)) + MAX_PADDING;

            var passageParent = passage.parent.pos + transform_position;
            var minimapPassage = Instantiate(minimapIconPassagePrefab, mapTransform.contentsChild);
            minimapPassage.transform.SetAsFirstSibling();
            minimapPassage.SetRect(mapTransform, passageParent, min, max);

            minimapPassage.Connect(passage);

            minimapPassage.gameObject.SetActive(false);
            mapTransform.AddRoom(minimapPassage);
        }
    }

    /// <summary>
    /// Returns the per-room HUD data created in DrawRoomInstance.
    /// </summary>
    public override IEnumerable<HUDMapData> CreateHUDMapUI()
    {
        return hudMap.Values;
    }

    /// <summary>
    /// Paints one room's tiles from its metadata, builds its minimap texture, creates its props,
    /// and records its traps, breakables and HUD data. The texture marks the room's passage mouths
    /// from roomPassagePairList, so this must run after the layout is final.
    /// </summary>
    private void DrawRoomInstance(LibraryFloorRoomInstance instance, System.Random propRand)
    {
        Vector3Int pos = new Vector3Int(instance.pos.x, instance.pos.y, 0);
        Vector2Int size = new Vector2Int(instance.Size.x, instance.Size.y);
        // A 10 by 8 room gets a 12 by 10 texture; tile (x, y) maps to pixel (x + 1, y + 1), which
        // leaves a ring of pixels for the outline.
        Vector2Int texSize = new Vector2Int(size.x + 2, size.y + 2);  // 외곽 1칸 여유

        // 시작 영역 계산
        if (floorArea_LB.x > pos.x) floorArea_LB.x = pos.x;
        // The bounding box grows to include this room's tiles.
        if (floorArea_LB.y > pos.y) floorArea_LB.y = pos.y;
        if (floorArea_RT.x < pos.x + size.x) floorArea_RT.x = pos.x + size.x;
        if (floorArea_RT.y < pos.y + size.y) floorArea_RT.y = pos.y + size.y;

        // 텍스처 생성
        Texture2D tex = new Texture2D(texSize.x, texSize.y, TextureFormat.RGBA32, false, false)
        {
            filterMode = FilterMode.Point
        };

        // The texture starts fully transparent.
        Color32[] clearPixels = new Color32[texSize.x * texSize.y];
        for (int i = 0; i < clearPixels.Length; i++)
            clearPixels[i] = new Color32(0, 0, 0, 0);
        tex.SetPixels32(clearPixels);

        // 타일 상태 저장 배열
        int[][] tileStates = new int[texSize.x][];
        // tileStates matches the texture: 0 is wall or empty, 1 is floor, and 2 is pit or water.
        // The border ring stays 0.
        for (int i = 0; i < texSize.x; i++)
            tileStates[i] = new int[texSize.y];

        // 내부 방 그리기 및 상태 저장
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                Vector3Int tilePos = pos + new Vector3Int(x, y, 0);
                bool isWater = false;

                TileBase groundTile = instance.Metadata.mainLayer.GetGroundTile(x, y);
                SetGroundTile(tilePos, groundTile);
                if (groundTile)
                {
                    GroundTileEntity groundTileEntity = TileDatabase.FindGroundTile(groundTile);
                    if (groundTileEntity)
                    {
                        // Pit or water on either ground layer takes precedence over any wall or
                        // cliff on the same tile.
                        if (groundTileEntity.type == GroundTileEntity.Type.Pit || groundTileEntity.type == GroundTileEntity.Type.Water)
                        {
                            isWater = true;
                        }
                    }
                }
                TileBase upperGroundTile = instance.Metadata.mainLayer.GetUpperGroundTile(x, y);
                SetUpperGroundTile(tilePos, upperGroundTile);
                if (upperGroundTile)
                {
                    GroundTileEntity groundTileEntity = TileDatabase.FindGroundTile(upperGroundTile);
                    if (groundTileEntity)
                    {
                        if (groundTileEntity.type == GroundTileEntity.Type.Pit || groundTileEntity.type == GroundTileEntity.Type.Water)
                        {
                            isWater = true;
                        }
                    }
                }
                TileBase wallTile = instance.Metadata.mainLayer.GetWallTile(x, y);
                SetWallTile(tilePos, wallTile);

                TileBase cliffTile = instance.Metadata.mainLayer.GetCliffTile(x, y);
                SetCliffTile(tilePos, cliffTile);

                if (isWater)
                {
                    tileStates[x + 1][y + 1] = 2; // 물
                }
                else if ((groundTile != null || upperGroundTile != null) && wallTile == null && cliffTile == null)
                {
                    tileStates[x + 1][y + 1] = 1; // 바닥
                }
                else
                {
                    tileStates[x + 1][y + 1] = 0; // 벽
                }
            }
        }

        // 방 내부 텍스처 색상 설정
        for (int x = 0; x < size.x; x++)
        {
            // Only water and floor pixels are coloured here; walls stay transparent until the
            // outline pass.
            for (int y = 0; y < size.y; y++)
            {
                if (tileStates[x + 1][y + 1] == 2)
                {
                    tex.SetPixel(x + 1, y + 1, Color.gray);
                }
                else if (tileStates[x + 1][y + 1] == 1)
                {
                    tex.SetPixel(x + 1, y + 1, new Color(.1f, .1f, 0.25f, 0.6f));
                }
            }
        }

        // 외곽에 닿은 벽 처리
        for (int x = 0; x < texSize.x; x++)
        {
            // Outline pass over the whole texture, ring included: any state-0 pixel with a floor,
            // water or pit tile among its 8 neighbours turns white.
            for (int y = 0; y < texSize.y; y++)
            {
                int state = tileStates[x][y];

                bool isWall = false;
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (x + dx < 0 || x + dx >= texSize.x || y + dy < 0 || y + dy >= texSize.y)
                            continue;

                        int neighborState = tileStates[x + dx][y + dy];

                        if (state == 0 && neighborState != 0) // 벽인데 물/바닥 인접
                        {
                            isWall = true;
                            break;
                        }

                    }
                    if (isWall) break;
                }

                if (isWall)
                {
                    tex.SetPixel(x, y, Color.white);
                }
            }
        }


        // 연결 통로 그리기
        if (roomPassagePairList.TryGetValue(instance, out var passes))
        {
            // Marks each passage mouth green, skipping passages that touch a hidden room. For a
            // top or bottom passage the mark runs passageSize pixels along x; for a left or right
            // passage it runs downward in y from the passage point.
            foreach (var pass in passes.Where(p => !hiddenRoomInstances.Contains(p.parent) && !hiddenRoomInstances.Contains(p.connect)))
            {
                int posState = pass.dir switch { 0 => 0, 2 => 0, 1 => 1, 3 => 1, _ => -1 };

                // 통로가 연결된 방이 현재 방인지 판단
                bool isParent = pass.parent == instance;
                // Mouth position relative to this room: startPoint when the room is the parent,
                // endPoint when it is the connected room.
                Vector2Int passageStart = isParent ? pass.startPoint - pass.parent.pos : pass.endPoint - pass.connect.pos;


                // 텍스처에서 통로 그리기
                if (posState == 0)
                {
                    for (int i = 0; i < passageSize; i++)
                        tex.SetPixel(passageStart.x + i + 1, passageStart.y + 1, Color.green);
                }
                else
                {
                    for (int j = 0; j < passageSize; j++)
                        tex.SetPixel(passageStart.x + 1, passageStart.y - j + 1, Color.green);
                }
            }
        }

        tex.Apply();

        // Destroyed later in OnDestroy.
        managedTextures.Add(tex); // 메모리 자원 할당 해제를 위해 배열로 따로 추가시킴

        // The room's trap list is created anew before its props are scanned.
        roomTraps[instance] = new List<ITrap>();

        foreach (var prop in instance.Metadata.mainProps)
        {
            var input = PropDatabase.FindPropById(prop.id);
            Vector3 roomLocalPosition = new Vector3(prop.x, prop.y);
            var options = prop.options;
            // Each prop takes the next id from the shared prop stream, so ids follow drawing
            // order, and is placed at the generator position plus the room position plus the
            // prop's local position.
            var instantPropObject = CreateProp(propRand.Next(), input, this.transform.position + roomLocalPosition + (Vector3)pos, new Vector3(1, 1, 1), options);
            if (instantPropObject)
            {
                if (input.type == PropEntity.PropType.Breakable)
                {
                    allBreakableProps.Add(instantPropObject);
                }
                if (instantPropObject.TryGetComponent(out ITrap trap))
                {
                    roomTraps[instance].Add(trap);
                }
            }
        }

        // HUD entry in world coordinates; the server adds difficulty and monster index later.
        HUDMapData hudMapData = new HUDMapData()
        {
            name = instance.Metadata.name,
            bottomLeft = (Vector2)this.transform.position + (Vector2)instance.pos,
            topRight = (Vector2)this.transform.position + (Vector2)instance.pos + (Vector2)instance.Size,
            sprite = tex
        };

        hudMap.Add(instance, hudMapData);
    }

    /// <summary>
    /// Paints one straight passage into the tilemaps and builds a small texture for it, which is
    /// tracked for destruction with the others.
    /// </summary>
    private void DrawPassage(PassageData data, bool isHiddenPassage = false)
    {
        TileBase standardWallTile = TileDatabase.GetWallTile(1000).wallTile;
        // 0 for up or down passages, 1 for left or right passages.
        int posState = data.dir switch
        {
            0 => 0,
            2 => 0,
            1 => 1,
            3 => 1,
            _ => -1,
        };

        // Texture size: up or down passages are passageSize + 2 wide (two floor columns plus a
        // wall on each side) and as tall as the span. Left or right passages are as wide as the
        // span and passageSize + 3 tall (three floor rows plus two wall rows).
        Vector2Int size = Vector2Int.zero;
        if (posState == 0)
        {
            int min = Mathf.Min(data.startPoint.y, data.endPoint.y);
            int max = Mathf.Max(data.startPoint.y, data.endPoint.y);
            size.x = passageSize + 2;
            size.y = max - min + 1;
        }
        else if (posState == 1)
        {
            int min = Mathf.Min(data.startPoint.x, data.endPoint.x);
            int max = Mathf.Max(data.startPoint.x, data.endPoint.x);
            size.x = max - min + 1;
            size.y = passageSize + 3;
        }

        var tex = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false, false);
        tex.filterMode = FilterMode.Point;

        //int state == 0(벽) 1(바닥)

        int[][] tileStates = new int[size.x][];
        for (int i = 0; i < size.x; i++)
            tileStates[i] = new int[size.y];

        // Up or down passage: with passageSize 2 and startPoint (5, 10) to (5, 14), floor covers
        // columns 5 and 6 and walls stand at columns 4 and 7, over rows 10 to 14. Floor cells
        // clear any wall or cliff already there.
        if (posState == 0)
        {
            int p_size = passageSize;
            int min = Mathf.Min(data.startPoint.y, data.endPoint.y);
            int max = Mathf.Max(data.startPoint.y, data.endPoint.y);
            int x = data.startPoint.x; //y값 부분은 위 동쪽방향 기준 고정
            for (int xx = x - 1; xx < x + p_size + 1; xx++)
            {
                for (int yy = min; yy <= max; yy++)
                {
                    Vector3Int tilePos = new Vector3Int(xx, yy, 0);

                    if (xx == x - 1 || xx == x + p_size)
                    {
                        // Side walls replace only empty cells or the standard wall tile, leaving
                        // room walls of other kinds in place.
                        if (wall.GetTile(tilePos) == null || wall.GetTile(tilePos) == standardWallTile)
                        {
                            SetWallTile(tilePos, passageWallTile);
                        }
                        tileStates[xx - (x - 1)][yy - min] = 0;
                    }
                    else
                    {
                        SetGroundTile(tilePos, passageFloorTile);
                        SetWallTile(tilePos, null);
                        SetCliffTile(tilePos, null);
                        tileStates[xx - (x - 1)][yy - min] = 1;
                    }
                }
            }
        }
        else if (posState == 1)
        {
            // Left or right passage: three floor rows from startPoint.y - 2 to startPoint.y, with
            // walls on the rows just below and above. For startPoint (8, 4), floor covers rows 2
            // to 4 and walls stand at rows 1 and 5.
            int p_size = passageSize + 1;
            int min = Mathf.Min(data.startPoint.x, data.endPoint.x);
            int max = Mathf.Max(data.startPoint.x, data.endPoint.x);
            int y = data.startPoint.y - (p_size - 1); //실제 통로의 상단 변(엄밀하게 말하면 그 하단의 벽)
            for (int xx = min; xx <= max; xx++)
            {
                for (int yy = y - 1; yy < y + p_size + 1; yy++)
                {
                    Vector3Int tilePos = new Vector3Int(xx, yy, 0);

                    if (yy == y - 1 || yy == y + p_size)
                    {
                        if (wall.GetTile(tilePos) == null || wall.GetTile(tilePos) == standardWallTile)
                        {
                            SetWallTile(tilePos, passageWallTile);
                        }
                        tileStates[xx - min][yy - (y - 1)] = 0;
                    }
                    else
                    {
                        SetGroundTile(tilePos, passageFloorTile);
                        SetWallTile(tilePos, null);
                        tileStates[xx - min][yy - (y - 1)] = 1;
                    }
                }
            }

            // The lowest floor row loses its ground and gets the passage cliff tile wherever both
            // ground layers are empty afterwards.
            if (passageCliffTile != null)
            {
                for (int xx = min; xx <= max; xx++)
                {
                    Vector3Int pos = new Vector3Int(xx, y);
                    SetGroundTile(pos, null);
                    SetUpperGroundTile(pos, null);

                    if (ground.GetTile(pos) == null && upperGround.GetTile(pos) == null)
                    {
                        SetCliffTile(pos, passageCliffTile);
                    }
                }
            }
        }

        // Floor pixels get the floor colour; wall pixels with any non-wall neighbour turn white;
        // the rest stay transparent.
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                //내부
                if (tileStates[x][y] == 2)
                {
                    tex.SetPixel(x, y, Color.gray);
                }
                else if (tileStates[x][y] == 1)
                {
                    tex.SetPixel(x, y, new Color(.1f, .1f, 0.25f, 0.6f));
                }
                else
                {
                    bool tileCheck = false;
                    for (int i = -1; i <= 1; i++)
                    {
                        for (int j = -1; j <= 1; j++)
                        {
                            if (i == 0 && j == 0)
                                continue;
                            if (x + i < 0 || x + i >= size.x || y + j < 0 || y + j >= size.y)
                                continue;
                            if (tileStates[x + i][y + j] != 0)
                            {
                                tileCheck = true;
                                break;
                            }
                        }
                        if (tileCheck) break;
                    }

                    if (tileCheck)
                    {
                        tex.SetPixel(x, y, Color.white);
                    }
                    else
                    {
                        tex.SetPixel(x, y, Color.clear);
                    }
                }
            }
        }

        // Green marks at both passage ends: along the bottom and top rows for up or down passages,
        // and along the left and right columns for left or right passages.
        if (posState == 0)
        {
            for (int i = 0; i < passageSize; i++)
            {
                tex.SetPixel(1 + i, 0, Color.green);
                tex.SetPixel(1 + i, size.y - 1, Color.green);
            }
        }
        else
        {
            for (int i = 0; i < passageSize + 1; i++)
            {
                tex.SetPixel(0, 1 + i, Color.green);
                tex.SetPixel(size.x - 1, 1 + i, Color.green);
            }
        }

        tex.Apply();

        managedTextures.Add(tex); // 메모리 자원 할당 해제를 위해 배열로 따로 추가시킴
    }

    #region 방 객체 생성 로직

    /// <summary>
    /// Fills the preset pools for one attempt and sets the required counts. Entrance and corridor
    /// presets only supply candidates. Every untagged essential preset and every hidden preset of
    /// the chosen directory is required, and combat supplies combatRoomCount picks. Exit, merchant,
    /// traveler, event, random encounter, pocket dimension and lucky rooms each add one randomly
    /// picked preset. The method draws from the caller's stream, so whether optional rooms are
    /// picked shifts every later layout draw.
    /// </summary>
    private void LoadAllRoomPresetData(System.Random rand)
    {
        entrancePresetList.Clear();
        exitPresetList.Clear();
        combatPresetList.Clear();
        essentialPresetList.Clear();
        eventPresetList.Clear();
        hiddenPresetList.Clear();
        corridorPresetList.Clear();

        exitPresetListByTaged.Clear();
        eventPresetListByTaged.Clear();
        essentialPresetListByTaged.Clear();
        hiddenPresetListByTaged.Clear();

        // Counts start at zero and are rebuilt from the presets loaded below.
        essentialRoomCount = 0;
        essentialRoomCountByTaged = 0;
        hiddenRoomCount = 0;
        hiddenRoomCountByTaged = 0;
        isTagedEventRoom = false;
        isTagedExitRoom = false;

        // EXP floors use their own entrance directory.
        var entranceResult = LibraryFloorMetadataBaker.Instance.GetPreset((floorMainEventType == EFloorMainEventType.EXP) ? presetDirectory_Entrance_EXP : presetDirectory_Entrance);
        foreach (var preset in entranceResult)
        {
            registeredRooms[ERoomPurpose.Entrance].Add(preset);
            entrancePresetList.Add(new PresetData(ERoomPurpose.Entrance, preset));
        }

        // Only one exit preset is chosen. It goes to the tagged pool under its level when
        // tagOptions lists its tag, and to the untagged pool otherwise. With no exit presets, no
        // exit room is required.
        var exitResult = LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Exit);
        if (exitResult.Count > 0)
        {
            var result = exitResult.GetRandom(rand);
            registeredRooms[ERoomPurpose.Exit].Add(result);
            isTagedExitRoom = CheckTag(result, out int level);
            if (isTagedExitRoom)
            {
                if (!exitPresetListByTaged.ContainsKey(level))
                {
                    exitPresetListByTaged.Add(level, new List<PresetData>());
                }
                exitPresetListByTaged[level].Add(new PresetData(ERoomPurpose.Exit, result));
            }
            else
            {
                exitPresetList.Add(new PresetData(ERoomPurpose.Exit, result));
            }
        }

        var combatResult = LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Combat);
        foreach (var preset in combatResult)
        {
            registeredRooms[ERoomPurpose.Combat].Add(preset);
            combatPresetList.Add(new PresetData(ERoomPurpose.Combat, preset));
        }
        // Caps the requirement so that it can be met.
        if (combatResult.Count < combatRoomCount)
        {
            combatRoomCount = combatResult.Count;
            Debug.LogError("전투방 데이터가 설정한 전투방 생성 갯수보다 적습니다.");
        }

        // Every essential preset is required, counted in the tagged or the untagged total
        // according to its tag.
        foreach (var preset in LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Essential))
        {
            registeredRooms[ERoomPurpose.Essential].Add(preset);
            var isTaged = CheckTag(preset, out int level);
            if (isTaged)
            {
                if (!essentialPresetListByTaged.ContainsKey(level))
                {
                    essentialPresetListByTaged.Add(level, new List<PresetData>());
                }
                essentialPresetListByTaged[level].Add(new PresetData(ERoomPurpose.Essential, preset));
                essentialRoomCountByTaged++;
            }
            else
            {
                essentialPresetList.Add(new PresetData(ERoomPurpose.Essential, preset));
                essentialRoomCount++;
            }
        }

        // The floor data for this floor's guid decides the optional merchant, traveler and hidden
        // rooms.
        if (DungeonManager.Instance.generatedFloors.TryGetValue(guid, out FloorData floor))
        {
            // Merchant, traveler, random encounter, pocket dimension and lucky rooms join the
            // untagged essential pool and each raise essentialRoomCount by one, whatever their
            // tag.
            if (floor.generateMerchantType > 0)
            {
                var merchantResult = LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Merchant).GetRandom(rand);
                essentialRoomCount++;
                registeredRooms[ERoomPurpose.Essential].Add(merchantResult);
                essentialPresetList.Add(new PresetData(ERoomPurpose.Essential, merchantResult));
            }

            // The traveler preset's metadata is kept so that CreateRoomInstance can mark the room
            // built from it.
            if (floor.hasTraveler)
            {
                var result = LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Traveler).GetRandom(rand);
                this.travelerRoomMetadata = result;
                essentialRoomCount++;
                registeredRooms[ERoomPurpose.Essential].Add(result);
                essentialPresetList.Add(new PresetData(ERoomPurpose.Essential, result));
            }
            else
            {
                this.travelerRoomMetadata = null;
            }

            if (floor.hiddenRoomCount > 0)
            {
                if (presetDirectory_Hidden.Length > 0)
                {
                    // 히든방은 다수의 방이 공유하기 때문에 히든방을 한 개 뽑아서 거기서 모든 히든방을 생성하는 게 원칙
                    int rand1 = rand.Next(0, presetDirectory_Hidden.Length);
                    // Every preset of the chosen directory is required; tagged ones are counted
                    // separately and placed in phase two.
                    foreach (var preset in LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Hidden[rand1]))
                    {
                        registeredRooms[ERoomPurpose.Hidden].Add(preset);
                        var isTaged = CheckTag(preset, out int level);
                        if (isTaged)
                        {
                            if (!hiddenPresetListByTaged.ContainsKey(level))
                            {
                                hiddenPresetListByTaged.Add(level, new List<PresetData>());
                            }
                            hiddenPresetListByTaged[level].Add(new PresetData(ERoomPurpose.Hidden, preset));
                            hiddenRoomCountByTaged++;
                        }
                        else
                        {
                            hiddenPresetList.Add(new PresetData(ERoomPurpose.Hidden, preset));
                            hiddenRoomCount++;
                        }
                    }
                }
            }
        }

        // An event room is loaded only for floors that are neither RandomEncounter nor EXP and
        // have no quest board event.
        if (floorMainEventType != EFloorMainEventType.RandomEncounter)
        {
            if (string.IsNullOrEmpty(questBoardEventId))
            {
                if (floorMainEventType != EFloorMainEventType.EXP)
                {
                    List<LibraryFloorMetadataBaker.RoomMetadata> eventPresets = new List<LibraryFloorMetadataBaker.RoomMetadata>();
                    foreach (var preset in LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Event))
                    {
                        var temp = floorMainEventType.ToString().ToUpper();
                        // A preset matches when the first space-separated word of its name equals
                        // the event type name, ignoring case: type Foo matches a preset named "foo
                        // room 2".
                        if (preset.name.Split(' ')[0].ToUpper().Equals(temp))
                        {
                            eventPresets.Add(preset);
                        }
                    }

                    // One matching preset is picked, and it goes to the tagged or untagged pool
                    // according to its tag.
                    if (eventPresets.Count > 0)
                    {
                        var result = eventPresets.GetRandom(rand);
                        registeredRooms[ERoomPurpose.Event].Add(result);
                        isTagedEventRoom = CheckTag(result, out int level);
                        if (isTagedEventRoom)
                        {
                            if (!eventPresetListByTaged.ContainsKey(level))
                            {
                                eventPresetListByTaged.Add(level, new List<PresetData>());
                            }
                            eventPresetListByTaged[level].Add(new PresetData(ERoomPurpose.Event, result));
                        }
                        else
                        {
                            eventPresetList.Add(new PresetData(ERoomPurpose.Event, result));
                        }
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
            // 데모 빌드에서는 테스트 모드일 때만 random encounter 방을 포함
            if (!ScreenFader.Instance.DemoBuild || ScreenFader.Instance.IsTestMode)
            {
                // Next(0, 100) <= 3 accepts the values 0 to 3, a 4 percent chance.
                int r = rand.Next(0, 100);
                if (r <= 3)
                {
                    Debug.Log("랜덤 인카운터 방 생성");
                    var randomEncounterResult = LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Random);
                    if (randomEncounterResult.Count > 0)
                    {
                        var result = randomEncounterResult.GetRandom(rand);
                        essentialRoomCount++;
                        registeredRooms[ERoomPurpose.Essential].Add(result);
                        essentialPresetList.Add(new PresetData(ERoomPurpose.Essential, result));
                    }
                }
            }
        }

        // A positive pdType or luckyType adds one random preset of that kind to the essential
        // requirements.
        if (pdType > 0)
        {
            var pdResult = LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_PocketDimension).GetRandom(rand);
            essentialRoomCount++;
            registeredRooms[ERoomPurpose.Essential].Add(pdResult);
            essentialPresetList.Add(new PresetData(ERoomPurpose.Essential, pdResult));
        }

        if (luckyType > 0)
        {
            var luckyDungeonResult = LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Lucky);
            if (luckyDungeonResult.Count > 0)
            {
                var result = luckyDungeonResult.GetRandom(rand);
                essentialRoomCount++;
                registeredRooms[ERoomPurpose.Essential].Add(result);
                essentialPresetList.Add(new PresetData(ERoomPurpose.Essential, result));
            }
        }

        // All corridor presets are loaded; none of them is required.
        foreach (var preset in LibraryFloorMetadataBaker.Instance.GetPreset(presetDirectory_Corridor))
        {
            registeredRooms[ERoomPurpose.Corridor].Add(preset);
            corridorPresetList.Add(new PresetData(ERoomPurpose.Corridor, preset));
        }
    }

    /// <summary>
    /// Creates a room at roomPos from a picked preset and links it to the passage that leads to it;
    /// id is the number of rooms at the moment of creation. Non-hidden rooms register every passage
    /// point except the one used for entry; hidden rooms register none and are recorded in the
    /// hidden room lists instead.
    /// </summary>
    private void CreateRoomInstance(Vector2Int roomPos, PickedPresetData pickedPresetData, PassageData targetPassage, bool isCorridor = false)
    {
        LibraryFloorRoomInstance instance = new LibraryFloorRoomInstance(pickedPresetData.presetData.metadata)
        {
            pos = roomPos,
            id = roomList.Count
        };
        instance.roomLevel = 0;

        if (targetPassage != null)
        {
            targetPassage.connect = instance;
            instance.parent = targetPassage.parent;

            // roomLevel counts ancestors: a room hanging from the entrance walks one step and gets
            // 1, and a room hanging from that room gets 2.
            for (LibraryFloorRoomInstance temptRoom = targetPassage.parent; temptRoom != null; temptRoom = temptRoom.parent)
            {
                instance.roomLevel++;
            }
        }

        roomList.Add(instance);
        if (isCorridor)
        {
            corridorRoomList.Add(instance);
        }

        if (pickedPresetData.presetData.purpose != ERoomPurpose.Hidden)
        {
            passagePointList.Add(instance, new List<PassagePointData>());
            // Any preset point at the same position as the entry point is skipped.
            foreach (var item in pickedPresetData.presetData.passagePoints)
            {
                //이전 방에서 이어지는 통로
                if (targetPassage != null && pickedPresetData.passagePoint.position == item.position)
                {
                    continue;
                }

                PassagePointData passagePointData = new PassagePointData(instance, item.position, item.dir);
                if (!passagePointListByLevel.ContainsKey(instance.roomLevel))
                {
                    passagePointListByLevel.Add(instance.roomLevel, new List<PassagePointData>());
                }

                passagePointListByLevel[instance.roomLevel].Add(passagePointData);
                passagePointList[instance].Add(passagePointData);

                // Points of corridor rooms also go to corridorPassagePointList, so the pickers
                // prefer them.
                if (isCorridor)
                {
                    corridorPassagePointList.Add(passagePointData);
                }
                allPassagePointList.Add(passagePointData);
            }
        }
        else
        {
            // A hidden room is always reached through a passage, so targetPassage is set here.
            targetPassage.isHiddenPassage = true;
            hiddenRoomInstances.Add(instance);
            hiddenRoomPassageDatas.Add(targetPassage);
            hiddenRoomConnectRoomInstances.Add(targetPassage.parent);
        }

        // Matched by metadata reference.
        if (pickedPresetData.presetData.metadata == travelerRoomMetadata)
        {
            this.travelerRoomArea = instance;
        }
    }

    /// <summary>
    /// Builds the passage leaving a free point: the start is the room position plus the point
    /// position, and the end is the start plus passageLength tiles in the point's direction. A room
    /// at (0, 0) with a point at (4, 9) facing up and a length of 4 gives a start of (4, 9) and an
    /// end of (4, 13).
    /// </summary>
    private PassageData CreatePassageInstance(PassagePointData data, int passageLength)
    {
        Vector2Int direction = data.dir switch
        {
            0 => Vector2Int.up,
            1 => Vector2Int.right,
            2 => Vector2Int.down,
            3 => Vector2Int.left,
            _ => Vector2Int.zero,
        };

        Vector2Int startPos = data.GetParentRoomPos() + data.position;
        Vector2Int endPos = startPos + direction * passageLength;

        PassageData returnData = new PassageData
        {
            parent = data.parentRoom,
            dir = data.dir,
            startPoint = startPos,
            endPoint = endPos,
        };

        // The passage is listed right away; CreateRoomInstance sets its connect room afterwards.
        passageDataList.Add(returnData);

        return returnData;
    }

    /// <summary>
    /// Lists every way a preset from presets can hang off passagePoint. Each preset passage point
    /// facing the opposite direction is tried in random order, with the room placed so that point
    /// lands on lastPos. A placement is kept when both the room and the passage pass the overlap
    /// checks. A negative length returns null; otherwise the result may be an empty array. The
    /// random order and the shortening draws consume the caller's stream.
    /// </summary>
    private PickedPresetData[] GetUseablePresets(System.Random rand, PassagePointData passagePoint, PresetData[] presets, int customPassageLength = 0)
    {
        if (customPassageLength < 0)
        {
            return null;
        }

        List<PickedPresetData> possibleRoom = new List<PickedPresetData>();

        int reversedPosState = passagePoint.dir switch
        {
            0 => 2,
            1 => 3,
            2 => 0,
            3 => 1,
            _ => -1,
        };
        Vector2Int passageDirection = passagePoint.dir switch
        {
            0 => Vector2Int.up,
            1 => Vector2Int.right,
            2 => Vector2Int.down,
            3 => Vector2Int.left,
            _ => Vector2Int.zero,
        };

        // A custom length of 0 means the default passageLength.
        Vector2Int lastPos = passagePoint.GetParentRoomPos() + passagePoint.position + passageDirection * (customPassageLength == 0 ? this.passageLength : customPassageLength);

        foreach (var preset in presets)
        {
            List<LibraryFloorMetadataBaker.PassagePoint> passagePoints = new List<LibraryFloorMetadataBaker.PassagePoint>();
            passagePoints.AddRange(preset.passagePoints.ToArray());

            while (passagePoints.Count > 0)
            {
                LibraryFloorMetadataBaker.PassagePoint temp2 = passagePoints.GetRandom(rand);

                if (temp2.dir == reversedPosState)
                {
                    Vector2Int roomPos = lastPos - temp2.position;
                    // 방 영역과 통로 영역이 다른 방/통로와 겹치는지 확인
                    if (CheckRoomArea(roomPos, preset) && CheckPassageArea(passagePoint.GetParentRoomPos() + passagePoint.position, lastPos, passagePoint.dir, passagePoint.parentRoom))
                    {
                        // With the default length and passageLength above 7, a shorter passage is
                        // tried. For a length of 10 and a draw of 7, the room moves 3 tiles back
                        // toward the parent. The shorter length is kept only if both checks still
                        // pass at the new position; otherwise the full length stays.
                        if (customPassageLength == 0)
                        {
                            PickedPresetData temp = new PickedPresetData
                            {
                                passagePoint = temp2,
                                presetData = preset,
                                passageLength = this.passageLength
                            };

                            if (passageLength > 7)
                            {
                                int rand1 = rand.Next(6, passageLength);

                                Vector2Int retemp = roomPos - passageDirection * (passageLength - rand1);

                                if (CheckRoomArea(retemp, preset) && CheckPassageArea(passagePoint.GetParentRoomPos() + passagePoint.position, lastPos - passageDirection * (passageLength - rand1), passagePoint.dir, passagePoint.parentRoom))
                                {
                                    temp.passageLength = rand1;
                                }
                                else
                                {
                                    temp.passageLength = passageLength;
                                }
                            }
                            possibleRoom.Add(temp);
                        }
                        else
                        {
                            // A custom length is used as given, with no shortening.
                            PickedPresetData temp = new PickedPresetData
                            {
                                passagePoint = temp2,
                                presetData = preset,
                                passageLength = customPassageLength
                            };
                            possibleRoom.Add(temp);
                        }
                    }
                }

                // Each preset point is tried once.
                passagePoints.Remove(temp2);
            }
        }
        return possibleRoom.ToArray();
    }

    /// <summary>
    /// Searches the tagged pools level by level for a free point at the matching depth where some
    /// preset fits, trying corridor points first within a level. It returns the candidates for the
    /// first point that fits and sets pickedPassagePointData to that point. It returns null, with a
    /// null point, when no level yields a fit; an empty candidate array counts as no fit.
    /// </summary>
    private PickedPresetData[] PickUpTagedRoomPreset(System.Random rand, Dictionary<int, List<PresetData>> presetDatas, out PassagePointData pickedPassagePointData)
    {
        foreach (var key in presetDatas.Keys)
        {
            if (!passagePointListByLevel.ContainsKey(key))
                continue;

            if (passagePointListByLevel[key].Count == 0)
                continue;

            // Corridor points of this level are collected so they can be tried first, as in phase
            // one.
            List<PassagePointData> remainPassagePoint = passagePointListByLevel[key].ToList();
            List<PassagePointData> remainCorridorPassagePoint = new List<PassagePointData>();
            foreach (var remainData in remainPassagePoint)
            {
                if (corridorPassagePointList.Contains(remainData))
                {
                    remainCorridorPassagePoint.Add(remainData);
                }
            }

            while (remainPassagePoint.Count > 0)
            {
                bool usedCorridorPassagePoint = false;
                if (remainCorridorPassagePoint.Count > 0)
                {
                    pickedPassagePointData = remainCorridorPassagePoint.GetRandom(rand);
                    usedCorridorPassagePoint = true;
                }
                else
                {
                    pickedPassagePointData = remainPassagePoint.GetRandom(rand);
                }

                PickedPresetData[] useablePresets = GetUseablePresets(rand, pickedPassagePointData, presetDatas[key].ToArray(), usedCorridorPassagePoint ? 2 : 0);

                if (useablePresets.Length > 0)
                {
                    return useablePresets;
                }
                else
                {
                    if (remainCorridorPassagePoint.Contains(pickedPassagePointData))
                    {
                        remainCorridorPassagePoint.Remove(pickedPassagePointData);
                    }
                    remainPassagePoint.Remove(pickedPassagePointData);
                    pickedPassagePointData = null;
                }
            }
        }

        pickedPassagePointData = null; return null;
    }

    /// <summary>
    /// Returns true when a room of data.size at roomPos overlaps no placed room and no passage
    /// envelope. Rectangles are inclusive tile ranges: a room at (0, 0) of size 10 covers 0 to 9 on
    /// x.
    /// </summary>
    private bool CheckRoomArea(Vector2Int roomPos, PresetData data)
    {
        foreach (var room in roomList)
        {
            if (room.pos.x + (room.Size.x - 1) >= roomPos.x && room.pos.x <= roomPos.x + (data.size.x - 1) && room.pos.y + (room.Size.y - 1) >= roomPos.y && room.pos.y <= roomPos.y + (data.size.y - 1))
                return false;
        }

        foreach (var passageData in passageDataList)
        {
            int posState = passageData.dir switch
            {
                0 => 0,
                2 => 0,
                1 => 1,
                3 => 1,
                _ => -1,
            };

            Vector2Int passageRect_LB = Vector2Int.zero;
            Vector2Int passageRect_RT = Vector2Int.zero;

            // Envelope of an up or down passage: x runs from startPoint.x - 1 to startPoint.x +
            // passageSize + 1, and y from min + 1 to max. For a start of (4, 9) and an end of (4,
            // 13), that is x 3 to 7 and y 10 to 13.
            if (posState == 0)
            {
                int p_size = passageSize;
                int min = Mathf.Min(passageData.startPoint.y, passageData.endPoint.y);
                int max = Mathf.Max(passageData.startPoint.y, passageData.endPoint.y);
                int x = passageData.startPoint.x - 1;
                passageRect_LB = new Vector2Int(x, min + 1);
                passageRect_RT = new Vector2Int(x + p_size + 2, max);
            }
            else if (posState == 1)
            {
                // Envelope of a left or right passage: x runs from min + 1 to max, and y from
                // startPoint.y - 3 to startPoint.y + 2.
                int p_size = passageSize + 1;
                int min = Mathf.Min(passageData.startPoint.x, passageData.endPoint.x);
                int max = Mathf.Max(passageData.startPoint.x, passageData.endPoint.x);
                int y = passageData.startPoint.y - (p_size - 1) - 1;
                passageRect_LB = new Vector2Int(min + 1, y);
                passageRect_RT = new Vector2Int(max, y + p_size + 2);
            }

            if (passageRect_RT.x >= roomPos.x && passageRect_LB.x <= roomPos.x + (data.size.x - 1) && passageRect_RT.y >= roomPos.y && passageRect_LB.y <= roomPos.y + (data.size.y - 1))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true when a new passage from startPoint to endPoint overlaps no room other than its
    /// parent and no existing passage. In these envelopes both end tiles of each passage are left
    /// out: a start of (4, 9) and an end of (4, 13) facing up give x 3 to 7 and y 10 to 12.
    /// </summary>
    private bool CheckPassageArea(Vector2Int startPoint, Vector2Int endPoint, int dir, LibraryFloorRoomInstance perentRoom)
    {
        Vector2Int passageRect_LB = Vector2Int.zero;
        Vector2Int passageRect_RT = Vector2Int.zero;

        if (dir == 0 || dir == 2)
        {
            int p_size = passageSize;
            int min = Mathf.Min(startPoint.y, endPoint.y);
            int max = Mathf.Max(startPoint.y, endPoint.y) - 1;
            int x = startPoint.x - 1;
            passageRect_LB = new Vector2Int(x, min + 1);
            passageRect_RT = new Vector2Int(x + p_size + 2, max);
        }
        else
        {
            int p_size = passageSize + 1;
            int min = Mathf.Min(startPoint.x, endPoint.x);
            int max = Mathf.Max(startPoint.x, endPoint.x) - 1;
            int y = startPoint.y - (p_size - 1) - 1;
            passageRect_LB = new Vector2Int(min + 1, y);
            passageRect_RT = new Vector2Int(max, y + p_size + 2);
        }

        foreach (var room in roomList)
        {
            // The parent room is skipped, since the passage starts on it.
            if (room == perentRoom) continue;
            if (room.pos.x + (room.Size.x - 1) >= passageRect_LB.x && room.pos.x <= passageRect_RT.x && room.pos.y + (room.Size.y - 1) >= passageRect_LB.y && room.pos.y <= passageRect_RT.y)
                return false;
        }

        // Existing passages are tested with the same shortened envelopes.
        foreach (var passageData in passageDataList)
        {
            Vector2Int temp_envelopePoint_LB = Vector2Int.zero;
            Vector2Int temp_envelopePoint_RT = Vector2Int.zero;

            if (passageData.dir == 0 || passageData.dir == 2)
            {
                int p_size = passageSize;
                int min = Mathf.Min(passageData.startPoint.y, passageData.endPoint.y);
                int max = Mathf.Max(passageData.startPoint.y, passageData.endPoint.y) - 1;
                int x = passageData.startPoint.x - 1;
                temp_envelopePoint_LB = new Vector2Int(x, min + 1);
                temp_envelopePoint_RT = new Vector2Int(x + p_size + 2, max);
            }
            else
            {
                int p_size = passageSize + 1;
                int min = Mathf.Min(passageData.startPoint.x, passageData.endPoint.x);
                int max = Mathf.Max(passageData.startPoint.x, passageData.endPoint.x) - 1;
                int y = passageData.startPoint.y - (p_size - 1) - 1;
                temp_envelopePoint_LB = new Vector2Int(min + 1, y);
                temp_envelopePoint_RT = new Vector2Int(max, y + p_size + 2);
            }

            if (temp_envelopePoint_RT.x >= passageRect_LB.x && temp_envelopePoint_LB.x <= passageRect_RT.x && temp_envelopePoint_RT.y >= passageRect_LB.y && temp_envelopePoint_LB.y <= passageRect_RT.y)
                return false;
        }

        return true;
    }

    #endregion

    #region 숨겨진 석판

    /// <summary>
    /// Runs on every client when the server's hidden room trigger breaks. It plays the sound when
    /// one is set, shows and logs the message, flashes the screen, shakes the camera at the
    /// trigger, and paints the passage of hidden room hiddenRoomIndex.
    /// </summary>
    [ClientRpc]
    private void RpcOpenHiddenRoom(Vector2 triggerPos, int hiddenRoomIndex)
    {
        if (!foundHiddenRoomSound.IsNull)
            RuntimeManager.PlayOneShot(foundHiddenRoomSound);

        UIManager.Instance.GetElement<UI_SystemMessage>().Open(foundHiddenRoomSystemMessage.ToString(), 3f, false);
        GameLogWriter.Instance.WriteLog(foundHiddenRoomSystemMessage.ToString(), Color.white);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.2f), 1f, EFlashScreenTImeType.SCALED);
        GameCamera.Instance.targetTracker.CreateCameraShaking(triggerPos, EShakeCameraType.Impact, Vector2.right * 0.25f, 0.3f, 1);
        this.DrawPassage(hiddenRoomPassageDatas[hiddenRoomIndex], true);
    }

    #endregion
}
