using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;

// The dungeon of a chapter: the stages lay out their floors from the run seed, DungeonManager keeps them in the run
// save and brings a player to a floor, whose generator draws its preset rooms and opens the passages between them.
// The data (race, stages, floor prefabs, tiles, room presets, props) is built here the way the game loads it.
[Collection("Engine")]
public class DungeonTests : System.IDisposable
{
    const string Slot = "DungeonTests";
    readonly string home = Path.Combine(Path.GetTempPath(), "dungeon-tests-" + System.Guid.NewGuid().ToString("N"));
    readonly string oldHome = System.Environment.GetEnvironmentVariable("HOME");

    public DungeonTests()
    {
        EngineLoop.Reset();
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        System.Environment.SetEnvironmentVariable("HOME", home);
        SaveManager.CreateNew(Slot);
        SaveManager.CreateNewTMP(Slot);
    }

    public void Dispose()
    {
        while (SaveManager.IsSaving == SaveManager.ESaveState.Saving) Thread.Sleep(10);
        EngineLoop.Reset();
        System.Environment.SetEnvironmentVariable("HOME", oldHome);
        try { Directory.Delete(home, true); } catch (IOException) { } // a background save may still be writing
    }

    // ---- jobs ----

    [Fact]
    public void StageLaysOutTheSameFloorsForTheSameSeed()
    {
        var stage = TownStage();
        FloorData[] a = stage.GenerateStage(null, 7, 1, true, true, false);
        FloorData[] b = stage.GenerateStage(null, 7, 1, true, true, false);

        Assert.Equal(Layout(a), Layout(b));
        Assert.NotEqual(Layout(a), Layout(stage.GenerateStage(null, 8, 1, true, true, false)));
        Assert.Equal(a.Length + b.Length, a.Concat(b).Select(f => f.guid).Distinct().Count());

        // First floor, three event nodes each with its hidden reward room, the boss floor.
        Assert.Equal(8, a.Length);
        Assert.Equal("TownSquare", a[0].name);
        Assert.Contains(a, f => f.questBoardEventId == "Essential");
        var nodes = a.Where(f => f.questBoardEventId != "").ToList();
        Assert.Equal(3, nodes.Count);
        Assert.Equal(3, nodes.Select(f => f.mainEventType).Distinct().Count());
        foreach (var node in nodes)
        {
            var reward = a.Single(f => f.guid == node.connectionToOtherFloors.Single());
            Assert.True(reward.isHidden);
            Assert.Equal(node.seed, reward.seed);
        }
        Assert.Single(a, f => f.hasTraveler);
        Assert.Single(a, f => f.generateMerchantType == FloorData.GenerateMerchantType.Blue);
    }

    [Fact]
    public void LoadDungeonBuildsTheChapterAndReloadsItsSavedFloors()
    {
        var (_, _, dungeon) = StartDungeon(seed: 42);
        Assert.Equal(new[] { "Lobby", "Town" }, dungeon.sortedStages.ToArray());
        Assert.Equal(3, dungeon.GetAllFloorInStage("Lobby").Count);
        Assert.Equal(8, dungeon.GetAllFloorInStage("Town").Count);
        var first = dungeon.generatedFloors.Values.ToDictionary(f => f.guid, Describe);

        // The same run loads its saved floors (guids kept); a new run with the same seed makes the same floors anew.
        dungeon.LoadDungeon();
        Assert.Equal(first, dungeon.generatedFloors.Values.ToDictionary(f => f.guid, Describe));

        SaveManager.CreateNewTMP(Slot);
        SaveManager.CurrentRun.SetInt("CurrentGame", 7);
        SaveManager.CurrentRun.SetInt("Seed", 42);
        dungeon.LoadDungeon();
        Assert.Empty(dungeon.generatedFloors.Keys.Intersect(first.Keys));
        Assert.Equal(first.Values.OrderBy(s => s), dungeon.generatedFloors.Values.Select(Describe).OrderBy(s => s));
    }

    [Fact]
    public void MoveFloorBuildsTheFloorItsRoomsAndPassagesAndPutsThePlayerOnItsStart()
    {
        var (race, player, dungeon) = StartDungeon(seed: 42);
        FloorData data = dungeon.FindFloorByName(race.startingFloorName);
        dungeon.MoveFloor(player, data.guid, race.startingSpawnPoint);
        var floor = (FixedFloorGenerator)StepUntilArrived(dungeon, player);

        Assert.Equal(data.guid, floor.guid);
        Assert.Equal(new Vector3(data.globalX * dungeon.floorSpacing, -data.globalY * dungeon.floorSpacing, 0f), floor.transform.position);
        Assert.Equal(floor.transform.position + new Vector3(5f, 9f, 0f), player.transform.position);
        Assert.Equal(data.guid, player.currentFloorGuid);
        Assert.Equal(data.guid, SaveManager.CurrentRun.GetString("LastFloorGuid"));

        // Rooms at cells (0,0) and (1,0): ground over both. The west room's east edge is wall (with its roof) except
        // in the doorway to the east room, which both rooms open.
        Assert.Equal(new Vector2(52f, 18f), floor.Size);
        RectInt door = GridDungeonGenerator.GetDefaultPassageArea(EGridRoomType.ONE, 1, out _);
        Assert.NotNull(floor.roof.GetTile(new Vector3Int(25, door.y - 1, 0)));
        Assert.Null(floor.wall.GetTile(new Vector3Int(25, door.y + 1, 0)));
        Assert.Null(floor.wall.GetTile(new Vector3Int(26, door.y + 1, 0)));
        // Its north doorway leads nowhere: it stays shut and the empty cell above gets the outline wall.
        Assert.NotNull(floor.wall.GetTile(new Vector3Int(12, 17, 0)));
        Assert.Same(floor.defaultOutlineWallTile, floor.wall.GetTile(new Vector3Int(12, 18, 0)));
    }

    [Fact]
    public void ProceduralFloorConnectsEveryRoomToTheStartAndIsRemadeTheSameFromItsSeed()
    {
        var (race, player, dungeon) = StartDungeon(seed: 42);
        FloorData burrow = dungeon.FindFloorByName("Burrow");
        dungeon.MoveFloor(player, burrow.guid, "FLOORSTARTING");
        var floor = (TileFloorGenerator)StepUntilArrived(dungeon, player);

        // Entrance, three combat rooms and the exit: walking on ground from the start reaches each of them and the stair.
        Vector3Int start = Cell(player.transform.position - floor.transform.position);
        var reached = Walkable(floor, start);
        var rooms = floor.CreateHUDMapUI().ToList();
        Assert.Equal(5, rooms.Count);
        foreach (HUDMapData room in rooms)
        {
            Vector2 local = room.bottomLeft - (Vector2)floor.transform.position;
            Assert.Contains(new Vector3Int((int)local.x + 13, (int)local.y + 9, 0), reached);
        }
        var stair = (DungeonStair)floor.FindSpawnPoint("STAIR_DOWN");
        Assert.Contains(Cell(stair.transform.position - floor.transform.position), reached);

        // Left empty it is removed; coming back makes it again from its seed, the same.
        string layout = Tiles(floor);
        dungeon.MoveFloor(player, dungeon.FindFloorByName(race.startingFloorName).guid, "FLOORSTARTING");
        StepUntilArrived(dungeon, player);
        EngineLoop.Step();
        Assert.True(floor == null);
        dungeon.MoveFloor(player, burrow.guid, "FLOORSTARTING");
        Assert.Equal(layout, Tiles((TileFloorGenerator)StepUntilArrived(dungeon, player)));
    }

    [Fact]
    public void StairLeadsOnAndTheFloorLeftEmptyIsRemoved()
    {
        var (race, player, dungeon) = StartDungeon(seed: 42);
        FloorData town = dungeon.FindFloorByName(race.startingFloorName);
        FloorData cellar = dungeon.FindFloorByName("Cellar");
        dungeon.MoveFloor(player, town.guid, race.startingSpawnPoint);
        FloorGenerator first = StepUntilArrived(dungeon, player);

        // The east room's stair (a networked prop) leads to the cellar's start; nobody is left in the town, so it goes
        // with its props.
        GameObject townStair = first.floorRelatedNetworkObjects.Single(o => o.GetComponent<DungeonStairCustom>());
        townStair.GetComponent<Interactable>().Interactive(player.gameObject);
        for (int frame = 0; frame < 10; frame++) EngineLoop.Step();
        FloorGenerator second = StepUntilArrived(dungeon, player);
        Assert.Equal(cellar.guid, second.guid);
        Assert.Equal(second.transform.position + new Vector3(5f, 9f, 0f), player.transform.position);
        Assert.True(first == null);
        Assert.True(townStair == null);
        Assert.Same(second.floorRelatedNetworkObjects.Single(), Object.FindObjectOfType<DungeonStairCustom>().gameObject);

        // An unknown spawn point falls back to the floor's start; a kept floor stays.
        dungeon.MoveFloor(player, town.guid, "NO_SUCH_POINT", keepPrevFloor: true);
        FloorGenerator third = StepUntilArrived(dungeon, player);
        Assert.Equal(third.transform.position + new Vector3(5f, 9f, 0f), player.transform.position);
        Assert.True(second != null);
        Assert.Equal(new[] { town.guid, cellar.guid, town.guid }, player.floorTravelHistory.ToArray());
    }

    // A new run (the host starting) loads the chapter the profile's destiny switches have reached.
    [Theory]
    [InlineData(false, false, 0)]
    [InlineData(true, false, 6)]
    [InlineData(true, true, 7)]
    public void NewGameLoadsTheChapterTheProfileHasReached(bool prologueClear, bool firstDeath, int chapter)
    {
        foreach (int id in new[] { 0, 6, 7 })
        {
            var lobby = ScriptableObject.CreateInstance<StageEntity_Lobby>();
            lobby.name = "Lobby" + id;
            lobby.firstFloor = FloorPrefab<FixedFloorGenerator>("Start" + id);
            // The prologue's in place of the shipped one.
            Asset<RaceEntity>(id == 0 ? "Race/Prologue" : "Race/Chapter" + id, r => { r.id = id; r.lobbyStage = lobby; r.defaultRelation = ScriptableObject.CreateInstance<FactionRelationEntity>(); });
        }
        RaceDatabase.Initialize();
        FactionDatabase.Initialize();
        if (prologueClear) SwitchManager.SetDestinySwitch("PrologueClear", true, false);
        SaveManager.Current.SetBool("FirstDeathCutScene", firstDeath);

        var prefab = EngineLoop.CreatePrefab("NetworkManager", typeof(BratavexNetworkManager), typeof(RuntimeFactionManager));
        var manager = prefab.GetComponent<BratavexNetworkManager>();
        manager.autoCreatePlayer = false;
        manager.dungeonPrefab = EngineLoop.CreatePrefab("DungeonManager", typeof(NetworkIdentity), typeof(DungeonManager), typeof(HardModeManager)).GetComponent<DungeonManager>();
        Object.Instantiate(prefab).GetComponent<BratavexNetworkManager>().StartHost();

        Assert.Equal(chapter, DungeonManager.Instance.raceId);
        Assert.Equal(chapter, SaveManager.CurrentRun.GetInt("CurrentGame", -1));
        Assert.Equal(new[] { "Lobby" + chapter }, DungeonManager.Instance.sortedStages.ToArray());
    }

    [Fact]
    public void RunSwitchesEndWithTheRunAndDestinySwitchesStayInTheProfile()
    {
        SwitchManager.SetSwitch("GateOpened", true);
        SwitchManager.SetDestinySwitch("PrologueClear", true, false);
        Assert.True(SwitchManager.GetSwitch("GateOpened"));
        Assert.False(SwitchManager.GetDestinySwitch("GateOpened"));
        Assert.False(SwitchManager.GetSwitch("PrologueClear"));
        // The profile list reads this key straight from the profile (UI_SaveProfileButton).
        Assert.True(SaveManager.Current.HasKey("DestinySwitch_PrologueClear"));

        SaveManager.Save(true, false);
        while (SaveManager.IsSaving == SaveManager.ESaveState.Saving) Thread.Sleep(10);
        SaveManager.CreateNewTMP(Slot);
        Assert.True(SaveManager.Load(Slot));
        Assert.False(SwitchManager.GetSwitch("GateOpened"));
        Assert.True(SwitchManager.GetDestinySwitch("PrologueClear"));
    }

    // ---- helpers: the dungeon's data built as the game loads it ----

    class TestTile : TileBase { }

    static string Layout(FloorData[] floors)
    {
        return string.Join("\n", floors.Select(f => Describe(f) + ">" + string.Join(",", f.connectionToOtherFloors.Select(g => System.Array.FindIndex(floors, o => o.guid == g)))));
    }

    static Vector3Int Cell(Vector3 local) => new Vector3Int(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.y), 0);

    /// <summary>The floor-local cells reachable from the start over ground, through no wall.</summary>
    static System.Collections.Generic.HashSet<Vector3Int> Walkable(TileFloorGenerator floor, Vector3Int start)
    {
        var reached = new System.Collections.Generic.HashSet<Vector3Int> { start };
        var open = new System.Collections.Generic.Queue<Vector3Int>(reached);
        while (open.Count > 0)
        {
            Vector3Int cell = open.Dequeue();
            foreach (var next in new[] { cell + Vector3Int.up, cell + Vector3Int.down, cell + Vector3Int.left, cell + Vector3Int.right })
            {
                if (floor.ground.GetTile(next) && !floor.wall.GetTile(next) && reached.Add(next)) open.Enqueue(next);
            }
        }
        return reached;
    }

    /// <summary>The floor's ground and wall tiles, row by row over its drawn area.</summary>
    static string Tiles(TileFloorGenerator floor)
    {
        Vector2 min = floor.Center - floor.Size * 0.5f;
        var text = new StringBuilder($"{min} {floor.Size}\n");
        for (int y = (int)min.y; y < min.y + floor.Size.y; y++)
        {
            for (int x = (int)min.x; x < min.x + floor.Size.x; x++)
            {
                var cell = new Vector3Int(x, y, 0);
                text.Append(floor.wall.GetTile(cell) ? '#' : floor.ground.GetTile(cell) ? '.' : ' ');
            }
            text.Append('\n');
        }
        return text.ToString();
    }

    static string Describe(FloorData f)
    {
        return $"{f.stageName}/{f.name} s{f.seed} x{f.globalX} y{f.globalY} p{f.nodeProgress} ({f.nodeAnchoredPositionX},{f.nodeAnchoredPositionY}) d{f.difficulty} {f.mainEventType} {f.threatType} '{f.disturbance}' q'{f.questBoardEventId}' h{f.isHidden} t{f.hasTraveler} m{f.generateMerchantType}";
    }

    static FloorGenerator FloorPrefab<T>(string name) where T : FloorGenerator
    {
        return EngineLoop.CreatePrefab(name, typeof(NetworkIdentity), typeof(T)).GetComponent<T>();
    }

    static GrasslandTownEventEntity Event(string id, bool essential = false)
    {
        var e = ScriptableObject.CreateInstance<GrasslandTownEventEntity>();
        e.id = id;
        e.isEssential = essential;
        e.threatType = essential ? EFloorThreatType.Battle : EFloorThreatType.HardBattle;
        e.floorPrefab = FloorPrefab<EnhancedProceduralFloorGenerator>("Event" + id);
        return e;
    }

    static StageEntity_GrasslandTown TownStage()
    {
        var stage = ScriptableObject.CreateInstance<StageEntity_GrasslandTown>();
        stage.name = "Town";
        stage.firstFloor = FloorPrefab<FixedFloorGenerator>("TownSquare");
        stage.eventCount = 3;
        stage.firstDifficulty = 1;
        stage.lastDifficulty = 9;
        stage.mainEventTypes = new[] { EFloorMainEventType.Merchant };
        stage.subEventTypes = new[] { EFloorMainEventType.Money, EFloorMainEventType.EXP, EFloorMainEventType.HP, EFloorMainEventType.Charm };
        stage.nodeEvents = new[] { Event("Essential", true), Event("A"), Event("B"), Event("C"), Event("D") };
        stage.townRewardFloors = new[] { FloorPrefab<FixedFloorGenerator>("RewardA"), FloorPrefab<FixedFloorGenerator>("RewardB") };
        stage.bossFloors = new[] { FloorPrefab<FixedFloorGenerator>("BossA"), FloorPrefab<FixedFloorGenerator>("BossB") };
        return stage;
    }

    /// <summary>A fixed floor with two rooms side by side from the presets "West" and "East" in Rooms/Test.</summary>
    static FixedFloorGenerator FixedFloorPrefab(string name, TileBase outlineWall)
    {
        var floor = (FixedFloorGenerator)FloorPrefab<FixedFloorGenerator>(name);
        floor.presetDirectory = "Test";
        floor.placedRooms.Add(new FixedFloorGenerator.Puzzle { name = "West", position = new Vector2Int(0, 0) });
        floor.placedRooms.Add(new FixedFloorGenerator.Puzzle { name = "East", position = new Vector2Int(1, 0) });
        return WithTilemaps(floor, outlineWall);
    }

    /// <summary>A procedural floor of the entrance, three combat rooms and the exit (with the stair), all four-way rooms.</summary>
    static EnhancedProceduralFloorGenerator ProceduralFloorPrefab(string name, TileBase outlineWall)
    {
        var floor = (EnhancedProceduralFloorGenerator)FloorPrefab<EnhancedProceduralFloorGenerator>(name);
        floor.combatRoomCount = 3;
        floor.weakCombatRoomCount = 0;
        foreach (var field in typeof(EnhancedProceduralFloorGenerator).GetFields().Where(f => f.Name.StartsWith("presetDirectory_") && f.FieldType == typeof(string)))
            field.SetValue(floor, "Burrow/" + field.Name.Substring("presetDirectory_".Length));
        floor.presetDirectory_Hidden = new string[0];
        return WithTilemaps(floor, outlineWall);
    }

    /// <summary>The floor's ground, wall and roof tilemaps, and its outline tile.</summary>
    internal static T WithTilemaps<T>(T floor, TileBase outlineWall) where T : TileFloorGenerator
    {
        Tilemap Layer(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(floor.transform, false);
            return go.AddComponent<Tilemap>();
        }
        floor.ground = Layer("Ground");
        floor.wall = Layer("Wall");
        floor.roof = Layer("Roof");
        floor.defaultOutlineWallTile = floor.defaultOutlineRoofTile = outlineWall;
        return floor;
    }

    /// <summary>A data asset of the game's class, named after its path's last part, filled and registered there.</summary>
    internal static T Asset<T>(string path, System.Action<T> fill) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = path.Split('/').Last();
        fill(asset);
        Resources.Register(path, asset);
        return asset;
    }

    /// <summary>A prop of a room preset, at x,9 tiles from the room's corner, with its options.</summary>
    static string Prop(string id, int x, string options) => $"<prop id=\"{id}\" position=\"{x},9\"><options>{options}</options></prop>";

    static readonly string StartPoint = Prop("StartPoint", 5, "<customSpawnPoint><spawnPointId>FLOORSTARTING</spawnPointId></customSpawnPoint>");

    /// <summary>A 26 x 18 room preset: ground everywhere, a wall ring, the props, the doorways given open onto ground.</summary>
    static string RoomPreset(string props, params int[] doorways)
    {
        var ground = new StringBuilder();
        var wall = new StringBuilder();
        for (int line = 0; line < 18; line++)
        {
            ground.AppendLine(string.Join(" ", Enumerable.Repeat("1", 26)));
            wall.AppendLine(string.Join(" ", Enumerable.Range(0, 26).Select(x => line == 0 || line == 17 || x == 0 || x == 25 ? "1" : "X")));
        }
        string passages = string.Concat(doorways.Select(i => $"<passage index=\"{i}\"><ground>{ground}</ground></passage>"));
        return $"<room type=\"ONE\"><main><ground>{ground}</ground><wall>{wall}</wall><props>{props}</props></main>{passages}</room>";
    }

    /// <summary>
    /// Chapter 7: a lobby stage whose first floor is the race's starting floor (plus one hidden floor), then the town
    /// stage; tiles, presets and the start point prop in Resources. The host runs; the dungeon is spawned and loaded
    /// for a run with the seed, and a player joins.
    /// </summary>
    static (RaceEntity, PlayerAvatar, DungeonManager) StartDungeon(int seed)
    {
        var groundTile = Asset<TestTile>("TileAssets/Ground", _ => { });
        var wallTile = Asset<TestTile>("TileAssets/Wall", _ => { });
        var roofTile = Asset<TestTile>("TileAssets/Roof", _ => { });
        var outline = Asset<TestTile>("TileAssets/Outline", _ => { });
        Asset<GroundTileEntity>("Tile/Ground1", t => { t.id = 1; t.tile = groundTile; });
        Asset<WallRoofTileEntity>("Tile/Wall1", t => { t.id = 1; t.wallTile = wallTile; t.roofTile = roofTile; });
        TileDatabase.Initialize();
        Resources.Register("Rooms/Test/West", new TextAsset(RoomPreset(StartPoint, 0, 1)) { name = "West" });
        Resources.Register("Rooms/Test/East", new TextAsset(RoomPreset(Prop("CellarStair", 20, "<stairCustom><floorName>Cellar</floorName><spawnPoint>FLOORSTARTING</spawnPoint></stairCustom>"), 3)) { name = "East" });
        var cellarStair = EngineLoop.CreatePrefab("CellarStair", typeof(NetworkIdentity), typeof(Interactable), typeof(DungeonStairCustom));
        Asset<PropEntity>("DungeonProp/CellarStair", p => { p.id = "CellarStair"; p.propPrefab = cellarStair; });
        Resources.Register("Rooms/Burrow/Entrance/Hall", new TextAsset(RoomPreset(StartPoint, 0, 1, 2, 3)) { name = "Hall" });
        foreach (string combat in new[] { "CombatA", "CombatB", "CombatC" })
            Resources.Register("Rooms/Burrow/Combat/" + combat, new TextAsset(RoomPreset("", 0, 1, 2, 3)) { name = combat });
        Resources.Register("Rooms/Burrow/Exit/Stairs", new TextAsset(RoomPreset(Prop("Stair", 13, "<stair><target>STAIR_DOWN</target></stair>"), 0, 1, 2, 3)) { name = "Stairs" });
        var stair = EngineLoop.CreatePrefab("Stair", typeof(Interactable), typeof(DungeonStair));
        Asset<PropEntity>("DungeonProp/Stair", p => { p.id = "Stair"; p.propPrefab = stair; });
        var startPoint = EngineLoop.CreatePrefab("StartPoint", typeof(DungeonCustomSpawnPoint));
        Asset<PropEntity>("DungeonProp/StartPoint", p => { p.id = "StartPoint"; p.propPrefab = startPoint; });
        PropDatabase.Initialize();

        var lobby = ScriptableObject.CreateInstance<StageEntity_Lobby>();
        lobby.name = "Lobby";
        lobby.firstFloor = FixedFloorPrefab("TheRabbittown", outline);
        lobby.lobbyFloorDatas = new[]
        {
            new StageEntity_Lobby.LobbyFloorData { prefab = FixedFloorPrefab("Cellar", outline) },
            new StageEntity_Lobby.LobbyFloorData { prefab = ProceduralFloorPrefab("Burrow", outline) },
        };
        var town = TownStage();
        var race = Asset<RaceEntity>("Race/Chapter7", r => { r.id = 7; r.startingSpawnPoint = "FLOORSTARTING"; r.lobbyStage = lobby; r.stages = new StageEntity[] { town }; });
        RaceDatabase.Initialize();

        var managerObject = new GameObject("NetworkManager");
        managerObject.SetActive(false);
        var manager = managerObject.AddComponent<NetworkManager>();
        manager.autoCreatePlayer = false;
        manager.spawnPrefabs.Add(lobby.firstFloor.gameObject);
        manager.spawnPrefabs.AddRange(lobby.lobbyFloorDatas.Select(d => d.prefab.gameObject));
        managerObject.SetActive(true);
        manager.StartHost();

        var dungeon = Object.Instantiate(EngineLoop.CreatePrefab("DungeonManager", typeof(NetworkIdentity), typeof(DungeonManager)));
        NetworkServer.Spawn(dungeon);
        SaveManager.CurrentRun.SetInt("CurrentGame", 7);
        SaveManager.CurrentRun.SetInt("Seed", seed);
        DungeonManager.Instance.LoadDungeon();

        var player = Object.Instantiate(EngineLoop.CreatePrefab("Player", typeof(NetworkIdentity), typeof(PlayerAvatar)));
        NetworkServer.AddPlayerForConnection(NetworkServer.localConnection, player);
        EngineLoop.Step();
        return (race, player.GetComponent<PlayerAvatar>(), DungeonManager.Instance);
    }

    static FloorGenerator StepUntilArrived(DungeonManager dungeon, PlayerAvatar player)
    {
        for (int frame = 0; frame < 600; frame++)
        {
            EngineLoop.Step();
            if (!dungeon.IsHostTraveling && player.loadingScreenType == -1 && dungeon.eachPlayersPosition.TryGetValue(player.netId, out string guid))
            {
                var floor = FloorGenerator.FindByGuid(guid);
                if (floor && floor.GenerateSuccess) return floor;
            }
        }
        Assert.Fail("the player did not arrive on a generated floor");
        return null;
    }
}
