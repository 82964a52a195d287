/*
 * Builds a lobby stage as a list of floor records: the first floor at column 0 with difficulty 0,
 * then one hidden floor per lobbyFloorDatas entry in order. Seeds come from one generator seeded
 * with the stage seed, so they repeat for the same seed, while guids are new each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Lobby Stage", menuName = "Dungeon/Stage-Lobby")]
public class StageEntity_Lobby : StageEntity
{
    /// <summary>
    /// Entry order sets the floors' globalX: the first entry gets 1, the next 2.
    /// </summary>
    public LobbyFloorData[] lobbyFloorDatas = new LobbyFloorData[0];

    public FloorGenerator[] essentialFloorPrefabs = new FloorGenerator[0];

    /// <summary>
    /// Serializable so each prefab and sepia flag can be set per entry in the asset.
    /// </summary>
    [Serializable]
    public class LobbyFloorData
    {
        public FloorGenerator prefab;
        public bool cameraEffect_Sepia;
    }

    public override FloorData[] GenerateStage(DungeonManager dungeon, int seed, int stageOrder, bool createMiracle, bool createAnvil, bool enhancedDisturbance)
    {
        #region Enviroment
        int x = 0;

        System.Random seedRand = new System.Random(seed);
        #endregion

        FloorData firstFloorData = new FloorData
        {
            guid = Guid.NewGuid().ToString(),
            name = firstFloor.name,
            stageName = this.name,
            seed = seedRand.Next(),
            globalY = stageOrder,
            globalX = x++,
            nodeProgress = 0,
            prefabAssetId = firstFloor.GetComponent<Mirror.NetworkIdentity>().assetId,
            hasTraveler = false,
            difficulty = 0,
            mainEventType = firstFloor.floorMainEventType,
            threatType = firstFloor.floorThreatType,
            disturbance = "",
        };
        List<FloorData> floorDatas = new List<FloorData>()
        {
            firstFloorData
        };

        foreach (var data in lobbyFloorDatas)
        {
            // Every entry is hidden, has nodeProgress -1 and a fixed anchor, and carries its sepia
            // flag into the floor record.
            FloorData townRewardFloorData = new FloorData
            {
                guid = Guid.NewGuid().ToString(),
                name = data.prefab.name,
                stageName = this.name,

                seed = seedRand.Next(),

                prefabAssetId = data.prefab.GetComponent<Mirror.NetworkIdentity>().assetId,
                hasTraveler = false,
                isHidden = true,

                globalY = stageOrder,
                globalX = x++,
                nodeProgress = -1,

                nodeAnchoredPositionX = -1280,
                nodeAnchoredPositionY = 0,

                disturbance = "",

                cameraEffect_Sepia = data.cameraEffect_Sepia
            };

            floorDatas.Add(townRewardFloorData);
        }

        // Each record's globalX equals its array index.
        return floorDatas.ToArray();
    }
}
