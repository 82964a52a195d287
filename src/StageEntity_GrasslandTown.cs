/*
 * Builds the node layout of a grassland town stage as a flat array of floor records: a first
 * floor, then for each of eventCount events a visible node floor paired with a hidden reward floor
 * it links to, then hidden essential floors and a boss floor. Types, difficulties, offsets and
 * disturbances come from separately seeded generators, so one seed rebuilds the same layout while
 * guids differ each call. If any node allows exploration, one such node gets a merchant flag and
 * one a traveler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Grassland Town Stage", menuName = "Dungeon/Stage-GrasslandTown")]
public class StageEntity_GrasslandTown : StageEntity
{
    /// <summary>
    /// Pool from which HardBattle event nodes draw one disturbance; all other floors get an empty
    /// string.
    /// </summary>
    [Header("Disturbances")]
    public string[] disturbanceList = new string[]
    {
        "MORE_HP",
        "MORE_DMG",
        "DYNAMITE",
        "DIFFICULTY_UP",
        "SUPERARMOR",
    };

    /// <summary>
    /// Event floor difficulties are drawn from firstDifficulty to lastDifficulty inclusive; the
    /// first floor uses firstDifficulty and the boss lastDifficulty. With 0 and 6, Next(0, 7)
    /// yields 0 to 6.
    /// </summary>
    [Header("Difficulty (0 ~ 20)")]
    public int firstDifficulty;
    public int lastDifficulty = 6;

    [Header("Node Events")]
    public GrasslandTownEventEntity[] nodeEvents = new GrasslandTownEventEntity[0];
    /// <summary>
    /// eventCount is the number of event nodes and so of event types handed out; essential events
    /// take their slots first.
    /// </summary>
    public int eventCount = 6;
    public int eventCountToClear = 3;
    /// <summary>
    /// All mainEventTypes enter the type pool; subEventTypes fill the rest up to eventCount, each
    /// at most once, so it needs at least eventCount minus mainEventTypes.Length entries.
    /// </summary>
    public EFloorMainEventType[] mainEventTypes = new EFloorMainEventType[0];
    public EFloorMainEventType[] subEventTypes = new EFloorMainEventType[0];

    [Header("Town Rebuilding")]
    public string rebuildEnvironmentKey = "TownRebuildLevel";
    public string rebuildCompleteEnvironmentKey = "IsTownRebuildCompleted";

    [Header("Boss Floor")]
    public FloorGenerator[] bossFloors = new FloorGenerator[0];

    [Header("Town Reward Floors")]
    public FloorGenerator[] townRewardFloors = new FloorGenerator[0];

    [Header("Quest Selection Board UI")]
    public GameObject questSelectionBoardPrefab;
    public GameObject questSelectionBoardEventPrefab;

    [Header("Essential Floors")]
    public FloorGenerator[] essentialFloorPrefabs = new FloorGenerator[0];

    public override FloorData[] GenerateStage(DungeonManager dungeon, int seed, int stageOrder, bool createMiracle, bool createAnvil, bool enhancedDisturbance)
    {
        #region Enviroment
        int nodeProgress = 0;
        int globalX = 0;

        // Four generators with the same seed keep independent streams: extra draws from seedRand
        // do not change the boss pick, disturbances or node offsets.
        System.Random seedRand = new System.Random(seed);
        System.Random random = new System.Random(seed);

        System.Random fRandom = new System.Random(seed);
        System.Random noiseRandom = new System.Random(seed);
        #endregion

        #region First Floor
        // The first floor takes globalX 0 and row 0, and is never given a disturbance.
        FloorData firstFloorData = new FloorData
        {
            guid = Guid.NewGuid().ToString(),
            name = firstFloor.name,
            stageName = this.name,
            seed = seedRand.Next(),
            globalY = stageOrder,
            globalX = globalX++,
            nodeProgress = nodeProgress,
            prefabAssetId = firstFloor.GetComponent<Mirror.NetworkIdentity>().assetId,
            hasTraveler = false,
            difficulty = firstDifficulty,
            mainEventType = firstFloor.floorMainEventType,
            threatType = firstFloor.floorThreatType,
            disturbance = "",
        };
        List<FloorData> floorDatas = new List<FloorData>()
        {
            firstFloorData
        };

        // Event nodes start one row below the first floor; the boss floor later reuses this value
        // of 1.
        nodeProgress++;
        #endregion

        #region Normal Floor
        List<FloorData> eventNodeFloorDatas = new List<FloorData>();
        List<FloorData> canTravelFloors = new List<FloorData>();

        List<EFloorMainEventType> mainTypeList = new List<EFloorMainEventType>(mainEventTypes);
        List<EFloorMainEventType> subTypeList = new List<EFloorMainEventType>(subEventTypes);
        // Example: eventCount 6 with 2 main types draws 4 sub types; with 6 or more main types
        // nothing is drawn.
        int subTypesCount = eventCount - mainTypeList.Count;
        for (int i = 0; i < subTypesCount; i++)
        {
            int rand = seedRand.Next(0, subTypeList.Count);
            mainTypeList.Add(subTypeList[rand]);
            subTypeList.RemoveAt(rand);
        }

        int availEventCount = eventCount;

        List<GrasslandTownEventEntity> essentialEvents = new List<GrasslandTownEventEntity>();
        List<GrasslandTownEventEntity> normalEvents = new List<GrasslandTownEventEntity>();
        // Splits events by isEssential, keeping asset order; every essential event is placed,
        // while normal ones are sampled.
        foreach (var eventEntity in nodeEvents)
        {
            if (eventEntity.isEssential)
                essentialEvents.Add(eventEntity);
            else
                normalEvents.Add(eventEntity);
        }

        #region Essential
        // Node rows start at 1 and rise by one per event, continuing into the normal loop, so each
        // event sits one row lower than the previous.
        int essentialProgress = 1;
        foreach (var e in essentialEvents)
        {
            // Each event takes one type out of the pool at random, so a type appears only as often
            // as it sits in the pool.
            int eTypeIndex = seedRand.Next(0, mainTypeList.Count);
            EFloorMainEventType eType = mainTypeList[eTypeIndex];
            mainTypeList.RemoveAt(eTypeIndex);

            // The node floor and its reward floor share this seed.
            int eSeed = seedRand.Next();
            FloorGenerator nodeFloor = e.floorPrefab;
            // X and Y noise come from Next(-15, 15), so -15 to 14; with distanceBetweenNodes 100,
            // row 2 gives Y between -215 and -186.
            FloorData nodeFloorData = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = nodeFloor.name,
                stageName = this.name,

                seed = eSeed,

                globalX = globalX++,
                globalY = stageOrder,
                nodeProgress = essentialProgress,

                prefabAssetId = nodeFloor.GetComponent<Mirror.NetworkIdentity>().assetId,

                mainEventType = eType,
                threatType = e.threatType,
                difficulty = seedRand.Next(firstDifficulty, lastDifficulty + 1),

                nodeAnchoredPositionX = noiseRandom.Next(-15, 15),
                nodeAnchoredPositionY = essentialProgress * -distanceBetweenNodes + noiseRandom.Next(-15, 15),

                disturbance = e.threatType == EFloorThreatType.HardBattle ? disturbanceList.GetRandom(fRandom) : "",

                questBoardEventId = e.id,
            };
            floorDatas.Add(nodeFloorData);

            // Only floors with exploration enabled can later receive the merchant or traveler.
            if (nodeFloor.ExplorationActivated)
            {
                eventNodeFloorDatas.Add(nodeFloorData);
                canTravelFloors.Add(nodeFloorData);
            }

            #region TownReward
            // Reward prefab picks use seedRand too, so changing townRewardFloors shifts every
            // later seedRand draw.
            FloorGenerator townRewardFloorPrefab = townRewardFloors.GetRandom(seedRand);

            // The reward floor copies its node's row, type and threat but is hidden, has its own
            // difficulty draw and noise, and takes the next globalX.
            FloorData townRewardFloorData = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = townRewardFloorPrefab.name,
                stageName = this.name,

                seed = eSeed,

                globalX = globalX++,
                globalY = stageOrder,
                nodeProgress = essentialProgress,

                prefabAssetId = townRewardFloorPrefab.GetComponent<Mirror.NetworkIdentity>().assetId,

                mainEventType = eType,
                threatType = e.threatType,
                difficulty = seedRand.Next(firstDifficulty, lastDifficulty + 1),

                nodeAnchoredPositionX = noiseRandom.Next(-15, 15),
                nodeAnchoredPositionY = essentialProgress * -distanceBetweenNodes + noiseRandom.Next(-15, 15),

                disturbance = "",

                isHidden = true,
            };
            floorDatas.Add(townRewardFloorData);

            // Links the node to its reward by guid; for example the first essential node is
            // globalX 1 and its reward globalX 2.
            nodeFloorData.connectionToOtherFloors = new string[] { townRewardFloorData.guid };
            #endregion

            essentialProgress++;
        }

        // Normal events fill what is left of eventCount; a negative remainder runs no iterations.
        availEventCount -= essentialEvents.Count;
        #endregion

        #region Normal
        for (int i = 0; i < availEventCount; i++)
        {
            int eTypeIndex = seedRand.Next(0, mainTypeList.Count);
            EFloorMainEventType eType = mainTypeList[eTypeIndex];
            mainTypeList.RemoveAt(eTypeIndex);

            // Normal events are drawn without replacement, so normalEvents needs at least
            // availEventCount entries.
            int nodeFloorIndex = seedRand.Next(0, normalEvents.Count);
            GrasslandTownEventEntity selectedNodeEvent = normalEvents[nodeFloorIndex];
            normalEvents.RemoveAt(nodeFloorIndex);

            int eSeed = seedRand.Next();
            FloorGenerator nodeFloor = selectedNodeEvent.floorPrefab;
            FloorData nodeFloorData = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = nodeFloor.name,
                stageName = this.name,

                seed = eSeed,

                globalX = globalX++,
                globalY = stageOrder,
                nodeProgress = essentialProgress,

                prefabAssetId = nodeFloor.GetComponent<Mirror.NetworkIdentity>().assetId,

                mainEventType = eType,
                threatType = selectedNodeEvent.threatType,
                difficulty = seedRand.Next(firstDifficulty, lastDifficulty + 1),

                nodeAnchoredPositionX = noiseRandom.Next(-15, 15),
                nodeAnchoredPositionY = essentialProgress * -distanceBetweenNodes + noiseRandom.Next(-15, 15),

                disturbance = selectedNodeEvent.threatType == EFloorThreatType.HardBattle ? disturbanceList.GetRandom(fRandom) : "",

                questBoardEventId = selectedNodeEvent.id,
            };
            floorDatas.Add(nodeFloorData);

            if (nodeFloor.ExplorationActivated)
            {
                eventNodeFloorDatas.Add(nodeFloorData);
                canTravelFloors.Add(nodeFloorData);
            }

            #region TownReward
            FloorGenerator townRewardFloorPrefab = townRewardFloors.GetRandom(seedRand);

            FloorData townRewardFloorData = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = townRewardFloorPrefab.name,
                stageName = this.name,

                seed = eSeed,

                globalX = globalX++,
                globalY = stageOrder,
                nodeProgress = essentialProgress,

                prefabAssetId = townRewardFloorPrefab.GetComponent<Mirror.NetworkIdentity>().assetId,

                mainEventType = eType,
                threatType = selectedNodeEvent.threatType,
                difficulty = seedRand.Next(firstDifficulty, lastDifficulty + 1),

                nodeAnchoredPositionX = noiseRandom.Next(-15, 15),
                nodeAnchoredPositionY = essentialProgress * -distanceBetweenNodes + noiseRandom.Next(-15, 15),

                disturbance = "",

                isHidden = true,
            };
            floorDatas.Add(townRewardFloorData);

            nodeFloorData.connectionToOtherFloors = new string[] { townRewardFloorData.guid };
            #endregion


            essentialProgress++;
        }
        #endregion
        #endregion

        #region EssentialFloors
        // Essential floors are hidden, off the node rows with nodeProgress -1, at a fixed anchor,
        // and take globalX after all event pairs.
        foreach (FloorGenerator floor in essentialFloorPrefabs)
        {
            FloorData essentialFloorData = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = floor.name,
                stageName = this.name,

                seed = seedRand.Next(),

                prefabAssetId = floor.GetComponent<Mirror.NetworkIdentity>().assetId,
                hasTraveler = false,
                isHidden = true,

                globalY = stageOrder,
                globalX = globalX++,
                nodeProgress = -1,

                nodeAnchoredPositionX = -1280,
                nodeAnchoredPositionY = 0,

                disturbance = ""
            };

            floorDatas.Add(essentialFloorData);
        }
        #endregion

        #region Boss Floor
        // Picked with its own generator, so the boss depends only on seed and bossFloors.
        FloorGenerator bossFloorPrefab = bossFloors.GetRandom(random);
        // The boss is last in the array, centred at X 0, and fixed at lastDifficulty.
        FloorData randomBossFloor = new FloorData
        {
            guid = Guid.NewGuid().ToString(),
            name = bossFloorPrefab.name,
            stageName = this.name,
            seed = seedRand.Next(),
            globalY = stageOrder,
            globalX = globalX++,
            nodeProgress = nodeProgress,
            prefabAssetId = bossFloorPrefab.GetComponent<Mirror.NetworkIdentity>().assetId,
            hasTraveler = false,
            difficulty = lastDifficulty,
            mainEventType = bossFloorPrefab.floorMainEventType,
            threatType = bossFloorPrefab.floorThreatType,
            nodeAnchoredPositionX = 0,
            nodeAnchoredPositionY = nodeProgress * -distanceBetweenNodes + noiseRandom.Next(-15, 15),
            disturbance = "",
        };
        floorDatas.Add(randomBossFloor);
        #endregion

        #region ShopFloorsPosition
        // Offset seeds give the merchant and traveler picks their own streams, independent of how
        // many draws the layout used.
        System.Random merchantRandom = new System.Random(seed + 99);
        if (eventNodeFloorDatas.Count > 0)
        {
            FloorData selectedFloor = eventNodeFloorDatas.GetRandom(merchantRandom);
            // The RedMerchant value is read from the DungeonManager singleton, not the dungeon
            // argument; a positive value gives merchant type 2, otherwise 1, including when no
            // manager exists.
            if (DungeonManager.Instance && DungeonManager.Instance.dungeonEnvironment.TryGetValue("RedMerchant", out int isTown) && isTown > 0)
                selectedFloor.generateMerchantType = 2;
            else
                selectedFloor.generateMerchantType = 1;
        }
        #endregion

        #region ShopFloorsPositionJeweler
        System.Random jewelerRandom = new System.Random(seed + 98);
        // canTravelFloors holds the same floors as eventNodeFloorDatas, so traveler and merchant
        // may land on the same node.
        if (canTravelFloors.Count > 0)
        {
            FloorData selectedFloor = canTravelFloors.GetRandom(jewelerRandom);
            selectedFloor.hasTraveler = true;
        }
        #endregion

        // Order is first floor, node and reward pairs, essential floors, boss; each globalX equals
        // its array index.
        return floorDatas.ToArray();
    }
}
