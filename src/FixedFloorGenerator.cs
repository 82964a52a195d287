/*
 * Builds a dungeon floor from a fixed list of hand-placed rooms: it loads baked room layouts from
 * a Resources folder, places each room on a grid of 26-by-18-tile cells, works out which passages
 * meet a neighbouring room, and paints tiles, outline walls, props and a small per-room map
 * texture. GenerateInner runs the whole sequence as a coroutine. On the server it then adds random
 * monster spawners and fills battle zones with spawn phases. roomInstances, keyed by a room's
 * origin cell, and roomSpatialHash, keyed by every cell a room covers, are filled first and read
 * by every later step, including Update's room reveal and the map UI. Textures made for the HUD
 * map are kept in managedTextures and destroyed with the component.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;

public class FixedFloorGenerator : TileFloorGenerator
{
    /// <summary>
    /// One hand-placed room: the grid cell of its origin and the name of its baked room asset. The
    /// name must equal the file name of a TextAsset loaded from the preset directory, or the lookup
    /// in GenerateInner throws.
    /// </summary>
    [Serializable]
    public struct Puzzle
    {
        public Vector2Int position;
        public string name;
    }
    /// <summary>
    /// Subfolder under Resources/Rooms. Every TextAsset in it is imported as a baked room layout.
    /// </summary>
    [Header("Resource Directory")]
    public string presetDirectory = "";

    /// <summary>
    /// Rooms to build, in list order. The order sets each room's id. An entry whose position
    /// matches an earlier entry replaces that entry in roomInstances.
    /// </summary>
    public List<Puzzle> placedRooms = new List<Puzzle>();

    [Header("Node")]
    public GameObject floorNodePrefab;

    [Header("Map")]
    public UI_Map_EnhancedProceduralDungeonRoom_Room mapRoomIconPrefab;

    [Header("HUD Map")]
    public bool generateHUDMap;

    [Header("Rooms")]
    private Dictionary<string, ProceduralFloorMetadataBaker.TestRoomMetadata> bakedRooms = new Dictionary<string, ProceduralFloorMetadataBaker.TestRoomMetadata>();
    /// <summary>
    /// One instance per placed room, keyed by its origin cell, so a room covering several cells
    /// appears only once here.
    /// </summary>
    private Dictionary<Vector2Int, TileBasedRoomInstance> roomInstances = new Dictionary<Vector2Int, TileBasedRoomInstance>();
    /// <summary>
    /// Maps every grid cell a room covers to that room, so testing whether a neighbouring cell is
    /// occupied is one key lookup whatever the room's size.
    /// </summary>
    private Dictionary<Vector2Int, TileBasedRoomInstance> roomSpatialHash = new Dictionary<Vector2Int, TileBasedRoomInstance>();

    /// <summary>
    /// Throttles the server's room-reveal check so it runs only when this timer reports an elapsed
    /// period, not every frame.
    /// </summary>
    private Timer areaRevealTimer = new Timer(0.33f);

    /// <summary>
    /// Minimap data per room, added by DrawRoomInstance and handed out by CreateHUDMapUI.
    /// </summary>
    private Dictionary<TileBasedRoomInstance , HUDMapData> hudMap = new Dictionary<TileBasedRoomInstance , HUDMapData>();

    /// <summary>
    /// Textures built at runtime for the HUD map. Unity does not free these on its own, so
    /// OnDestroy destroys each one.
    /// </summary>
    public List<Texture2D> managedTextures = new List<Texture2D>();

    /// <summary>
    /// Flat modifiers added on top of the stage's own bonuses for every random spawner and battle
    /// zone this generator sets up.
    /// </summary>
    [Header("Random Monster Spawn")]
    public int expBonus = 0;
    public float additionalHPPercent = 0f;
    public float additionalAtkPercent = 0f;
    public int additionalDefense = 0;

    /// <summary>
    /// Phase templates that spawners and battle zones pick from at random. On the server it is
    /// replaced by the stage's generated data when a stage is found.
    /// </summary>
    public MonsterSpawnPhases[] monsterSpawnPool = new MonsterSpawnPhases[0];

    /// <summary>
    /// Runs the base cleanup first, then destroys every texture this generator created. The
    /// truthiness check skips entries that Unity has already destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        foreach(var texture in managedTextures)
        {
            if(texture)
                Destroy(texture);
        }
        managedTextures.Clear();
    }

    /// <summary>
    /// Server-only room reveal. Once generation has succeeded and the timer fires, each room not
    /// yet revealed is checked against every player's position.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if(isServer && GenerateSuccess)
        {
            if(areaRevealTimer.Update(Time.deltaTime))
            {
                foreach (var room in roomInstances.Values)
                {
                    if (!room.isRevealedOnServer)
                    {
                        foreach (var player in PlayerSpawner.MultiplayerList)
                        {
                            var position = player.transform.position;
                            // The bounds test is inclusive on all four edges. A player standing
                            // exactly on the room's border counts as inside.
                            if (position.x >= room.bottomLeft.x && position.x <= room.topRight.x
                            && position.y >= room.bottomLeft.y && position.y <= room.topRight.y)
                            {
                                // Reveal is one-way. A revealed room is never checked again, and
                                // the first player found inside is enough, so the player loop
                                // breaks.
                                room.isRevealedOnServer = true;
                                // The base class's reveal table is keyed by the room's bottom-left
                                // corner shifted by one unit on each axis.
                                revealedAreas[room.bottomLeft + Vector2.one] = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    public override GameObject GetFloorNodePrefab(int randomSeed)
        => floorNodePrefab;

    /// <summary>
    /// Each step depends on the one before it. Layouts must load before rooms are built. All rooms
    /// must be in the spatial hash before passages are resolved. Passages must be known before
    /// drawing. The yields spread file loading and room drawing over frames, one item per frame.
    /// </summary>
    protected override IEnumerator GenerateInner()
    {
        bakedRooms.Clear();
        roomSpatialHash.Clear();

        // Loads every TextAsset under the preset folder and imports each into a baked layout keyed
        // by its file name. Dictionary.Add throws if two files share a name.
        var files = Resources.LoadAll<TextAsset>("Rooms/" + presetDirectory);
        foreach(var file in files)
        {
            var loadedRoom = ProceduralFloorMetadataBaker.ImportFromTextAsset(file);
            bakedRooms.Add(file.name, loadedRoom);
            yield return null;
        }

        int totalIndex = 0;
        foreach(var puzzle in placedRooms)
        {
            // A placed room whose name has no loaded layout makes this indexer throw
            // KeyNotFoundException, which ends the coroutine.
            var metadata = bakedRooms[puzzle.name];
            
            Vector2 tileSize = GridDungeonGenerator.GetTileSizeFromType(metadata.type); 
            // The grid cell is scaled by the 26-by-18 cell size to get a local offset. For
            // example, position (2,-1) gives (52,-18). The room's world bounds are that offset
            // plus the generator's position, extended by the type's tile size.
            Vector2 center = new Vector2(puzzle.position.x * 26f, puzzle.position.y * 18f);
            Vector2 end = center + new Vector2(tileSize.x, tileSize.y);

            TileBasedRoomInstance roomInstance = new TileBasedRoomInstance(metadata);
            roomInstance.pos = puzzle.position;
            // Passage bits start empty and are set only in the next pass, after every room is in
            // the spatial hash.
            roomInstance.passage = 0;
            roomInstance.size = GridDungeonGenerator.GetSizeFromType(metadata.type);
            roomInstance.bottomLeft = (Vector2)this.transform.position + center;
            roomInstance.topRight = (Vector2)this.transform.position + end;
            // Ids follow placedRooms order starting at 0, so they are stable for a given list.
            roomInstance.id = totalIndex++;

            roomInstances[roomInstance.pos] = roomInstance;
            // A room claims size.x by size.y cells from its origin. A 2-by-1 room at (3,0) claims
            // (3,0) and (4,0). A later room overlapping those cells overwrites them.
            for(int x = 0; x < roomInstance.size.x; ++x)
            {
                for(int y = 0; y < roomInstance.size.y; ++y)
                {
                    roomSpatialHash[roomInstance.pos + new Vector2Int(x, y)] = roomInstance;
                }
            }
        }

        // A passage opens when the layout defines it and the grid cell it leads to is covered by
        // any room. Only occupancy is tested, not whether the neighbour has a matching passage.
        foreach(var pair in roomInstances)
        {
            var metadata = pair.Value.Metadata;
            for(int passage = 0; passage < GridDungeonGenerator.GetPassageCount(metadata.type); ++passage)
            {
                if(metadata.hasPassage[passage])
                {
                    var connect = GridDungeonGenerator.GetConnectedPosition(metadata.type, passage);
                    if(roomSpatialHash.ContainsKey(pair.Value.pos + connect))
                    {
                        pair.Value.passage |= Passage[passage];
                    }
                }
            }
        }
        // Drawing reads the passage bits and the spatial hash, so it runs only after both are
        // complete.
        foreach(var pair in roomInstances)
        {
            DrawRoomInstance(pair.Value);
            yield return null;
        }

        StageEntity stageEntity = null;

        if (isServer)
        {
            // All random choices for the server-side spawns come from this one seeded generator in
            // a fixed order, so the same seed and room list give the same spawners.
            System.Random random = new System.Random(seed);
            int hardModeDifficulty = 0;
            if (DungeonManager.Instance.generatedFloors.TryGetValue(this.guid, out var floorData))
            {
                hardModeDifficulty = floorData.difficulty;

                // Player count raises the stage difficulty: 2 or 3 players add 1, and 4 or more
                // add 2. For example, base difficulty 5 with 4 players gives 7, and DIFFICULTY_UP
                // adds one more for 8.
                int additionalDifficulty = 0;
                if (PlayerSpawner.MultiplayerList.Count > 3)
                    additionalDifficulty += 2;
                else if (PlayerSpawner.MultiplayerList.Count > 1)
                    ++additionalDifficulty;

                stageEntity = DungeonManager.Instance.FindStage(floorData.stageName);
                if (stageEntity)
                {
                    // The DIFFICULTY_UP hard-battle mode adds one extra level on top of the
                    // player-count bonus when the stage builds its spawn data.
                    if(currentHardBattleMode == "DIFFICULTY_UP")
                    {
                        monsterSpawnPool = stageEntity.GenerateMonsterSpawnData(floorData.difficulty + additionalDifficulty + 1);
                        hardModeDifficulty += additionalDifficulty + 1;
                    }
                    else
                    {
                        monsterSpawnPool = stageEntity.GenerateMonsterSpawnData(floorData.difficulty + additionalDifficulty);
                        hardModeDifficulty += additionalDifficulty;
                    }
                        
                }
            }

            if(stageEntity)
            {
                // Every pre-placed enemy spawner gets the stage's bonuses. Its defense also
                // includes the hard-mode defense bonus for this stage.
                foreach(var enemySpawner in allEnemySpawners)
                {
                    var additionalDefense = DungeonManager.Instance.GetHardModeDefense(stageEntity.name);
                    enemySpawner.SetStage(stageEntity.additionalEXP, stageEntity.additionalHP, stageEntity.additionalATK, stageEntity.additionalDEF + additionalDefense);
                }
            }

            // The saved flag defaults to true and is cleared as soon as it is read as true. Only
            // the first server generation that sees it gives its random spawners the aggressive
            // greeting.
            var aggressiveGreeting = false;
            if(SaveManager.Current.GetBool("AggressiveGreetingOnFirstFloor", true))
            {
                aggressiveGreeting = true;
                SaveManager.Current.SetBool("AggressiveGreetingOnFirstFloor", false);
            }

            int proliferateCount = 0;
            if (DungeonManager.Instance)
            {
                // PROLIFERATE from the hard-mode environment is passed to phase generation. It
                // stays 0 when no dungeon manager exists or the key is absent.
                proliferateCount = DungeonManager.Instance.hardModeEnvironment.GetValueOrDefault("PROLIFERATE", 0);
            }

            // Random spawners are added only when there is a pool to draw from, and only in rooms
            // whose layout asks for monsters.
            if (monsterSpawnPool.Length > 0)
            {
                foreach (var room in roomInstances.Values)
                {
                    if (room.Metadata.spawnMonster)
                    {
                        Vector2 center = new Vector2(room.pos.x * 26f, room.pos.y * 18f);
                        var tileSize = GridDungeonGenerator.GetTileSizeFromType(room.Metadata.type);
                        Vector3 localPos;

                        // Picks random local points with a one-tile margin on each side of the
                        // room, then retries while a radius-0.5 circle there hits the blocking
                        // layer. With a 26-by-18 tile size, x falls in [1,25) and y in [1,17).
                        do
                        {
                            localPos = new Vector3((float)random.NextDouble() * (tileSize.x - 2) + 1f, (float)random.NextDouble() * (tileSize.y - 2) + 1f);
                        }
                        while (Physics2D.CircleCast((Vector2)(transform.position + localPos + (Vector3)center), 0.5f, Vector2.zero, CombatManager.BlockCharacterLayerMask));

                        // The spawner prop is placed at the chosen free point in world space, then
                        // tracked as a floor object and spawned to clients.
                        GameObject spawnerObject = Instantiate(PropDatabase.FindPropById("RandomEnemyPhaseSpawner").propPrefab, this.transform.position + localPos + (Vector3)center, Quaternion.identity);

                        floorRelatedNetworkObjects.Add(spawnerObject);
                        NetworkServer.Spawn(spawnerObject);

                        // Every IRandomID component on the spawner gets the next number from the
                        // seeded generator, so these IDs also follow the seed.
                        foreach (IRandomID obj in spawnerObject.GetComponents<IRandomID>())
                            obj.SetRandomID(random.Next());

                        RandomEnemyPhaseSpawner spawner = spawnerObject.GetComponent<RandomEnemyPhaseSpawner>();
                        // Detection covers the room's full tile-size rectangle. Spawning uses the
                        // layout's custom rectangle, offset from the room origin, when that is
                        // enabled, and otherwise the same full rectangle.
                        spawner.InitializeDetectArea((Vector2)this.transform.position + center, (Vector2)this.transform.position + center + (Vector2)tileSize);
                        spawner.assignAggressiveGreeting = aggressiveGreeting;

                        if (room.Metadata.isCustomSpawnAreaEnabled)
                            spawner.InitializeSpawnArea(((Vector2)this.transform.position + center + room.Metadata.customSpawnArea_LB), ((Vector2)this.transform.position + center + room.Metadata.customSpawnArea_RT));
                        else
                            spawner.InitializeSpawnArea((Vector2)this.transform.position + center, (Vector2)this.transform.position + center + (Vector2)tileSize);

                        // Modifiers stack in the same order as for battle zones: stage bonuses
                        // plus hard-mode defense first, then this generator's own flat values.
                        if (stageEntity)
                        {
                            spawner.expBonus += stageEntity.additionalEXP;
                            spawner.additionalHPPercent += stageEntity.additionalHP;
                            spawner.additionalAtkPercent += stageEntity.additionalATK;
                            var additionalDefense = DungeonManager.Instance.GetHardModeDefense(stageEntity.name);
                            spawner.additionalDefense += stageEntity.additionalDEF + additionalDefense;
                        }

                        spawner.expBonus += this.expBonus;
                        spawner.additionalHPPercent += this.additionalHPPercent;
                        spawner.additionalAtkPercent += this.additionalAtkPercent;
                        spawner.additionalDefense += this.additionalDefense;
                        spawner.hardBattleParameter = this.currentHardBattleMode;

                        // Each spawner draws one random template from the pool and builds phases
                        // for the current player count and proliferate count. These phases are
                        // always marked as an ambush.
                        spawner.spawnPhases = monsterSpawnPool.GetRandom(random).GeneratePhaseData(PlayerSpawner.MultiplayerList.Count, proliferateCount);
                        spawner.spawnPhases.ambush = true;
                    }
                }
            }

            // Each battle zone gets phaseCount independently drawn phase sets, plus the same
            // stacked modifiers the random spawners receive, all computed in locals and passed in
            // one call.
            foreach(var battleZone in allBattleZones)
            {
                List<MonsterSpawnPhases> spawnPhases = new List<MonsterSpawnPhases>();
                for (int phase = 0; phase < battleZone.phaseCount; phase++)
                {
                    spawnPhases.Add(monsterSpawnPool.GetRandom(random).GeneratePhaseData(PlayerSpawner.MultiplayerList.Count, proliferateCount));
                }

                int expBonus = 0; float additionalHPPercent = 0f, additionalAtkPercent = 0f; int additionalDefense = 0;
                if (stageEntity)
                {
                    expBonus += stageEntity.additionalEXP;
                    additionalHPPercent += stageEntity.additionalHP;
                    additionalAtkPercent += stageEntity.additionalATK;
                    var hardModeDefense = DungeonManager.Instance.GetHardModeDefense(stageEntity.name);
                    additionalDefense += stageEntity.additionalDEF + hardModeDefense;
                }

                expBonus += this.expBonus;
                additionalHPPercent += this.additionalHPPercent;
                additionalAtkPercent += this.additionalAtkPercent;
                additionalDefense += this.additionalDefense;

                battleZone.SetSpawnData(this, spawnPhases, currentHardBattleMode, expBonus, additionalHPPercent, additionalAtkPercent, additionalDefense);
            }
            // One final yield after the server-side spawning, so it finishes in its own frame.
            yield return null;
        }
    }

    /// <summary>
    /// Adds one map icon per room, spanning the room's full cell rectangle, size times 26 by 18.
    /// The room's teleport point is passed as an offset from the room origin.
    /// </summary>
    protected override void GenerateMapUIInner(UI_Map mapTransform)
    {
        foreach (var room in roomInstances.Values)
        {
            Vector2Int roomPos = new Vector2Int(room.pos.x * 26, room.pos.y * 18);
            Vector2Int roomDims = new Vector2Int(room.size.x * 26, room.size.y * 18);

            UI_Map_EnhancedProceduralDungeonRoom_Room iconObject = Instantiate(mapRoomIconPrefab, mapTransform.contentsChild);
            iconObject.SetRect(mapTransform, (Vector2)this.transform.position + roomPos + room.TeleportPoint, (Vector2)this.transform.position + roomPos, (Vector2)this.transform.position + roomPos + roomDims);
            iconObject.Connect(room);
            // Icons start hidden. The room is connected to its icon so other code can show it
            // later.
            iconObject.gameObject.SetActive(false);
            
            mapTransform.AddRoom(iconObject);
        }
    }

    /// <summary>
    /// Returns the live collection of per-room minimap data, or null when HUD map generation is
    /// turned off.
    /// </summary>
    public override IEnumerable<HUDMapData> CreateHUDMapUI()
        => generateHUDMap ? hudMap.Values : null;

    /// <summary>
    /// Paints one room's tiles, its open passages, outline walls on every unconnected side and
    /// corner, and its props. It also builds a minimap texture with one pixel per tile and
    /// registers it in hudMap. It relies on passage bits and roomSpatialHash already being
    /// complete.
    /// </summary>
    private void DrawRoomInstance(TileBasedRoomInstance instance)
    {
        Vector3Int pos = new Vector3Int(26 * instance.pos.x, 18 * instance.pos.y, 0);
        Vector3 worldPos = (Vector3)pos;
        Vector2Int newDims = new Vector2Int(instance.size.x * 26, instance.size.y * 18);
        // Point filtering keeps each tile pixel sharp when the small texture is scaled up on the
        // HUD.
        Texture2D texture = new Texture2D(newDims.x, newDims.y, TextureFormat.RGBA32, false, false);
        texture.filterMode = FilterMode.Point;

        // Per-tile classification for the minimap: 0 means no ground, 1 means ground, and 2 means
        // pit or water. It is filled while tiles are painted and turned into pixels at the end.
        int[][] drawMap = new int[newDims.x][];
        for(int i = 0; i < newDims.x; ++i)
        {
            drawMap[i] = new int[newDims.y];
        }

        List<Vector2Int[]> links = new List<Vector2Int[]>();

        for(int x = 0; x < newDims.x; ++x)
        {
            for(int y = 0; y < newDims.y; ++y)
            {
                Vector3Int curPos = pos + new Vector3Int(x, y, 0);
                bool isPit = false;

                // Both the ground and upper-ground layers can mark a tile as pit. Either layer
                // being pit or water type wins over plain ground.
                TileBase groundTile = instance.Metadata.mainLayer.GetGroundTile(x, y);
                SetGroundTile(curPos, groundTile);
                if(groundTile)
                {
                    var tile = TileDatabase.FindGroundTile(groundTile);
                    if(tile)
                    {
                        if(tile.type == GroundTileEntity.Type.Pit || tile.type == GroundTileEntity.Type.Water)
                        {
                            isPit = true;
                        }
                    }
                }
                
                TileBase upperTile = instance.Metadata.mainLayer.GetUpperGroundTile(x, y);
                SetUpperGroundTile(curPos, upperTile);
                if(upperTile)
                {
                    var tile = TileDatabase.FindGroundTile(upperTile);
                    if(tile)
                    {
                        if(tile.type == GroundTileEntity.Type.Pit || tile.type == GroundTileEntity.Type.Water)
                        {
                            isPit = true;
                        }
                    }
                }

                TileBase wallTile = instance.Metadata.mainLayer.GetWallTile(x, y);
                SetWallTile(curPos, wallTile);
                TileBase cliffTile = instance.Metadata.mainLayer.GetCliffTile(x, y);
                SetCliffTile(curPos, cliffTile);

                // A tile counts as ground only when it has a base ground tile. A tile with only an
                // upper layer that is not pit stays 0.
                if(isPit) drawMap[x][y] = 2;
                else if(groundTile) drawMap[x][y] = 1;
                else drawMap[x][y] = 0;
            }
        }

        var type = instance.Metadata.type;
        int passageCount = GridDungeonGenerator.GetPassageCount(type);
        int outlineSize = 10;
        for(int passage = 0; passage < passageCount; ++passage)
        {
            // An open passage overwrites the main-layer tiles inside its rectangle with the
            // passage layer, using the same local tile coordinates and the same pit
            // classification.
            if((instance.passage & Passage[passage]) == Passage[passage])
            {
                if(instance.Metadata.hasPassage[passage])
                {
                    for(int x = instance.Metadata.passageArea[passage].x; x < instance.Metadata.passageArea[passage].x + instance.Metadata.passageArea[passage].width; ++x)
                    {
                        for(int y = instance.Metadata.passageArea[passage].y; y < instance.Metadata.passageArea[passage].y + instance.Metadata.passageArea[passage].height; ++y)
                        {
                            bool isPit = false;
                            Vector3Int curPos = pos + new Vector3Int(x, y, 0);

                            TileBase groundTile = instance.Metadata.passageLayer[passage].GetGroundTile(x, y);
                            SetGroundTile(curPos, groundTile);
                            if(groundTile)
                            {
                                var tile = TileDatabase.FindGroundTile(groundTile);
                                if(tile)
                                {
                                    if(tile.type == GroundTileEntity.Type.Pit || tile.type == GroundTileEntity.Type.Water)
                                    {
                                        isPit = true;
                                    }
                                }
                            }
                
                            TileBase upperTile = instance.Metadata.passageLayer[passage].GetUpperGroundTile(x, y);
                            SetUpperGroundTile(curPos, upperTile);
                            if(upperTile)
                            {
                                var tile = TileDatabase.FindGroundTile(upperTile);
                                if(tile)
                                {
                                    if(tile.type == GroundTileEntity.Type.Pit || tile.type == GroundTileEntity.Type.Water)
                                    {
                                        isPit = true;
                                    }
                                }
                            }

                            SetWallTile(curPos, instance.Metadata.passageLayer[passage].GetWallTile(x, y));
                            SetCliffTile(curPos, instance.Metadata.passageLayer[passage].GetCliffTile(x, y));

                            if(isPit) drawMap[x][y] = 2;
                            else if(groundTile) drawMap[x][y] = 1;
                            else drawMap[x][y] = 0;
                        }
                    }
                }
            }
            else
            {
                // A closed side whose neighbouring cell is empty gets a solid roof and wall band
                // inside that neighbouring cell, 10 tiles deep against the shared edge. A closed
                // side facing an occupied cell gets nothing.
                var connect = GridDungeonGenerator.GetConnectedPosition(type, passage);
                Vector2Int connectPos = instance.pos + connect;
                if(!roomSpatialHash.ContainsKey(connectPos))
                {
                    // 연결된 통로가 없다면
                    Vector3Int localOffset = new Vector3Int(connect.x * 26, connect.y * 18, 0);
                    var passageDir = GridDungeonGenerator.GetPassageDir(type, passage);
                    // Each direction fills the strip of the neighbouring cell that touches this
                    // room. Up fills that cell's bottom rows 0 to 9. Down fills its top rows 8 to
                    // 17. Left fills its right columns 16 to 25. Right fills its left columns 0 to
                    // 9.
                    switch(passageDir)
                    {
                        case EGridRoomPassageDir.Up:
                            for(int x = 0; x < 26; ++x)
                            {
                                for(int y = 0; y < outlineSize; ++y)
                                {
                                    roof.SetTile(pos + localOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                                    wall.SetTile(pos + localOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                                }
                            }
                            break;
                        case EGridRoomPassageDir.Down:
                            for(int x = 0; x < 26; ++x)
                            {
                                for(int y = 18 - outlineSize; y < 18; ++y)
                                {
                                    roof.SetTile(pos + localOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                                    wall.SetTile(pos + localOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                                }
                            }
                            break;
                        case EGridRoomPassageDir.Left:
                            for(int x = 26 - outlineSize; x < 26; ++x)
                            {
                                for(int y = 0; y < 18; ++y)
                                {
                                    roof.SetTile(pos + localOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                                    wall.SetTile(pos + localOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                                }
                            }
                            break;
                        case EGridRoomPassageDir.Right:
                            for(int x = 0; x < outlineSize; ++x)
                            {
                                for(int y = 0; y < 18; ++y)
                                {
                                    roof.SetTile(pos + localOffset + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                                    wall.SetTile(pos + localOffset + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                                }
                            }
                            break;
                    }
                }
            }
        }

        // Each diagonal corner cell that no room covers gets a 10-by-10 outline block in its
        // corner nearest this room. This closes the gaps that the side bands leave.
        var cornerUL = GridDungeonGenerator.GetEdgePosition(instance.Metadata.type, ERoomCornerType.UpLeft);
        Vector3Int cornerULPos = new Vector3Int(26 * cornerUL.x, 18 * cornerUL.y, 0);
        if(!roomSpatialHash.ContainsKey(instance.pos + cornerUL))
        {
            for(int x = 26 - outlineSize; x < 26; ++x)
            {
                for(int y = 0; y < outlineSize; ++y)
                {
                    roof.SetTile(pos + cornerULPos + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                    wall.SetTile(pos + cornerULPos + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                }
            }
        }
        var cornerUR = GridDungeonGenerator.GetEdgePosition(instance.Metadata.type, ERoomCornerType.UpRight);
        Vector3Int cornerURPos = new Vector3Int(26 * cornerUR.x, 18 * cornerUR.y, 0);
        if(!roomSpatialHash.ContainsKey(instance.pos + cornerUR))
        {
            for(int x = 0; x < outlineSize; ++x)
            {
                for(int y = 0; y < outlineSize; ++y)
                {
                    roof.SetTile(pos + cornerURPos + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                    wall.SetTile(pos + cornerURPos + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                }
            }
        }
        var cornerDL = GridDungeonGenerator.GetEdgePosition(instance.Metadata.type, ERoomCornerType.DownLeft);
        Vector3Int cornerDLPos = new Vector3Int(26 * cornerDL.x, 18 * cornerDL.y, 0);
        if(!roomSpatialHash.ContainsKey(instance.pos + cornerDL))
        {
            for(int x = 26 - outlineSize; x < 26; ++x)
            {
                for(int y = 18 - outlineSize; y < 18; ++y)
                {
                    roof.SetTile(pos + cornerDLPos + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                    wall.SetTile(pos + cornerDLPos + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                }
            }
        }
        var cornerDR = GridDungeonGenerator.GetEdgePosition(instance.Metadata.type, ERoomCornerType.DownRight);
        Vector3Int cornerDRPos = new Vector3Int(26 * cornerDR.x, 18 * cornerDR.y, 0);
        if(!roomSpatialHash.ContainsKey(instance.pos + cornerDR))
        {
            for(int x = 0; x < outlineSize; ++x)
            {
                for(int y = 18 - outlineSize; y < 18; ++y)
                {
                    roof.SetTile(pos + cornerDRPos + new Vector3Int(x, y, 0), defaultOutlineRoofTile);
                    wall.SetTile(pos + cornerDRPos + new Vector3Int(x, y, 0), defaultOutlineWallTile);
                }
            }
        }

        // This generator is built anew from the same seed for every room, so prop random IDs
        // depend only on the seed and each prop's order within its room.
        System.Random random = new System.Random(seed);

        foreach(ProceduralFloorMetadataBaker.TestPropMetadata propMeta in instance.Metadata.mainProps)
        {
            bool isBlocked = false;
            for(int passage = 0; passage < passageCount; ++passage)
            {
                // A main-layer prop is skipped when it lies inside the rectangle of any open
                // passage. The passage layer's own props take its place there.
                if((instance.passage & Passage[passage]) == Passage[passage] && instance.Metadata.hasPassage[passage])
                {
                    if(GridDungeonGenerator.CheckPropInRect(new Vector3(propMeta.x, propMeta.y), instance.Metadata.passageArea[passage]))
                    {
                        isBlocked = true;
                        break;
                    }
                }
            }

            if(!isBlocked)
            {
                var propEntity = PropDatabase.FindPropById(propMeta.id);
                var localPos = new Vector3(propMeta.x, propMeta.y);
                var options = propMeta.options;
            
                CreateProp(random.Next(), propEntity, this.transform.position + localPos + worldPos, Vector3.one, options);
            }
        }

        // Props that belong to a passage layer are created only for passages that are actually
        // open.
        for(int passage = 0; passage < passageCount; ++passage)
        {
            if((instance.passage & Passage[passage]) == Passage[passage] && instance.Metadata.hasPassage[passage])
            {
                foreach(ProceduralFloorMetadataBaker.TestPropMetadata propMeta in instance.Metadata.passageProps[passage])
                {
                    var propEntity = PropDatabase.FindPropById(propMeta.id);
                    var localPos = new Vector3(propMeta.x, propMeta.y);
                    var options = propMeta.options;  
                    CreateProp(random.Next(), propEntity, this.transform.position + localPos + worldPos, Vector3.one, options);
                }
            }
        }

        // Converts the tile classification to pixels. Pits are gray and ground is a translucent
        // dark blue. An empty tile that touches any non-empty tile among its eight neighbours
        // becomes a white outline. Other empty tiles are transparent.
        for(int x = 0; x < newDims.x; ++x)
        {
            for(int y = 0; y < newDims.y; ++y)
            {
                if(drawMap[x][y] == 2)
                {
                    texture.SetPixel(x, y, new Color(Color.gray.r, Color.gray.g, Color.gray.b, Color.gray.a)); // pit
                }
                else if(drawMap[x][y] == 1)
                {
                    texture.SetPixel(x, y, new Color(0.1f, 0.1f, 0.25f, 0.6f)); // ground
                }
                else
                {
                    bool tryFly = false;
                    for(int i = -1; i <= 1; ++i)
                    {
                        for(int j = -1; j <= 1; ++j)
                        {
                            if(i == 0 && j == 0) continue;
                            // Neighbours outside the texture are ignored, so edge tiles are judged
                            // only by the neighbours that exist.
                            if(x + i >= 0 && x + i < newDims.x && y + j >= 0 && y + j < newDims.y)
                            {
                                if(drawMap[x + i][y + j] != 0)
                                {
                                    tryFly = true;
                                    break;
                                }
                            }
                        }
                        if(tryFly) break;
                    }
                    if(tryFly)
                    {
                        texture.SetPixel(x, y, new Color(Color.white.r, Color.white.g, Color.white.b, Color.white.a));
                    }
                    else
                    {
                        texture.SetPixel(x, y, new Color(Color.clear.r, Color.clear.g, Color.clear.b, Color.clear.a));
                    }
                }
            }
        }
        foreach(var link in links)
        {
            foreach(var tile in link)
            {
                texture.SetPixel(tile.x, tile.y, new Color(Color.green.r, Color.green.g, Color.green.b, Color.green.a));
            }
        }
        // Apply uploads the pixel changes to the GPU. Without it, the SetPixel calls would not
        // show.
        texture.Apply();
        // The texture is tracked so OnDestroy can free it.
        managedTextures.Add(texture);

        // The minimap entry spans the room's full cell rectangle in world space, matching the
        // texture's one-pixel-per-tile size.
        HUDMapData data = new HUDMapData
        {
            name = instance.Metadata.name,
            bottomLeft = (Vector2)this.transform.position + (Vector2)worldPos,
            topRight = (Vector2)this.transform.position + (Vector2)worldPos + (Vector2)newDims,
            sprite = texture
        };
        hudMap.Add(instance, data);
    }
}
