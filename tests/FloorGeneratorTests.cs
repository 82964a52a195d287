using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;
using static DungeonTests;

// The floor generators besides the grid ones: the library floor grows rooms of any size from their passage points,
// the fully designed floor wires up the props placed by hand, and the grassland presets are read from XML.
[Collection("Engine")]
public class FloorGeneratorTests : System.IDisposable
{
    public FloorGeneratorTests()
    {
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
    }

    // ---- jobs ----

    [Fact]
    public void LibraryFloorGrowsReachableRoomsWithStartStairAndSpawnersTheSameFromItsSeed()
    {
        StartHost();
        var player = Object.Instantiate(EngineLoop.CreatePrefab("Player", typeof(NetworkIdentity), typeof(NetworkPlayer)));
        NetworkServer.AddPlayerForConnection(NetworkServer.localConnection, player);
        var prefab = LibraryFloorPrefab("FloorTestsLibrary/", new[] { "CombatA", "CombatB", "CombatC" });
        prefab.doorPrefab_H = EngineLoop.CreatePrefab("DoorH", typeof(NetworkIdentity), typeof(RoomDoor)).GetComponent<RoomDoor>();
        prefab.doorPrefab_V = EngineLoop.CreatePrefab("DoorV", typeof(NetworkIdentity), typeof(RoomDoor)).GetComponent<RoomDoor>();
        var floor = Generate(prefab, 5, Vector3.zero);

        // Entrance, three combat rooms and the exit, all reached on foot from the start point in the entrance.
        var rooms = floor.CreateHUDMapUI().ToList();
        Assert.Equal(5, rooms.Count);
        var start = floor.FindSpawnPoint("FLOORSTARTING");
        Assert.NotNull(start);
        Assert.Equal("Entrance", rooms.Single(r => Inside(r, start.transform.position)).name);
        var reached = Walkable(floor, Cell(start.transform.position));
        foreach (HUDMapData room in rooms)
            Assert.Contains(Cell(room.bottomLeft + Vector2.one * 5f), reached);
        var stair = (DungeonStair)floor.FindSpawnPoint("STAIR_DOWN");
        Assert.Equal("Exit", rooms.Single(r => Inside(r, stair.transform.position)).name);
        Assert.Contains(Cell(stair.transform.position), reached);

        // Each combat room gets a spawner watching it: the weak one from the weak pool without ambush, the others ambush.
        var spawners = Object.FindObjectsOfType<RandomEnemyPhaseSpawner>();
        Assert.Equal(3, spawners.Length);
        Assert.All(spawners, s => Assert.StartsWith("Combat", rooms.Single(r => Inside(r, s.transform.position)).name));
        Assert.Single(spawners, s => !s.spawnPhases.ambush);
        // The four passages of the tree get a door at each end, on the edge of its room.
        var doors = Object.FindObjectsOfType<RoomDoor>();
        Assert.Equal(8, doors.Length);
        Assert.All(doors, d => Assert.Contains(rooms, r => OnEdge(r, d.transform.position)));

        // The same seed lays out the same floor; another seed another.
        string layout = Tiles(floor);
        Assert.Equal(layout, Tiles(Generate(prefab, 5, new Vector3(500f, 0f, 0f))));
        Assert.NotEqual(layout, Tiles(Generate(prefab, 6, new Vector3(1000f, 0f, 0f))));
    }

    // With the default passage length (4, too short for a random shortening) each room hangs a passage's length off its
    // parent, so no two rooms of the floor overlap.
    [Fact]
    public void LibraryFloorPlacesItsRoomsAPassageApartWithoutOverlap()
    {
        StartHost();
        var prefab = LibraryFloorPrefab("FloorTestsApart/", new[] { "CombatA", "CombatB", "CombatC" });
        var rooms = Generate(prefab, 5, Vector3.zero).CreateHUDMapUI().ToList();
        Assert.Equal(5, rooms.Count);
        foreach (var a in rooms)
            foreach (var b in rooms.Where(r => r != a))
                Assert.False(a.bottomLeft.x < b.topRight.x && b.bottomLeft.x < a.topRight.x && a.bottomLeft.y < b.topRight.y && b.bottomLeft.y < a.topRight.y, $"{a.name} overlaps {b.name}");
    }

    [Fact]
    public void DesignedFloorWiresItsPlacedPropsFromTheSeed()
    {
        StartHost();
        var prefab = EngineLoop.CreatePrefab("Designed", typeof(NetworkIdentity), typeof(FullyDesignedFloorGenerator)).GetComponent<FullyDesignedFloorGenerator>();
        var start = new GameObject("Start", typeof(DungeonCustomSpawnPoint), typeof(PropIdentification));
        start.GetComponent<DungeonCustomSpawnPoint>().spawnPointId = "FLOORSTARTING";
        start.GetComponent<PropIdentification>().id = "Gate";
        var zone = new GameObject("Zone", typeof(RandomEnemyPhaseSpawner), typeof(BattleZone));
        zone.GetComponent<BattleZone>().spawner = zone.GetComponent<RandomEnemyPhaseSpawner>();
        zone.GetComponent<BattleZone>().phaseCount = 3;
        foreach (var prop in new[] { start, zone })
        {
            prop.transform.SetParent(prefab.transform, false);
            prefab.props.Add(prop);
        }
        var phases = new MonsterSpawnPhases();
        phases.phases.Add(new MonsterSpawnPhase());
        prefab.monsterSpawnPool = new[] { phases };
        prefab.generateHUDMap = true;

        var floor = Generate(prefab, 3, new Vector3(100f, 0f, 0f));
        Assert.Same(floor.props[0], floor.FindSpawnPoint("FLOORSTARTING").gameObject);
        Assert.Same(floor.props[0], floor.SearchPropById("Gate"));
        Assert.Equal(3, floor.props[1].GetComponent<RandomEnemyPhaseSpawner>().spawnPhases.phases.Count);
        var map = Assert.Single(floor.CreateHUDMapUI());
        Assert.Equal(new Vector2(90f, -10f), map.bottomLeft);
        Assert.Equal(new Vector2(110f, 10f), map.topRight);

        // The random ids of the props come from the seed alone.
        int id = floor.props[1].GetComponent<RandomEnemyPhaseSpawner>().RandomID;
        Assert.Equal(id, Generate(prefab, 3, Vector3.zero).props[1].GetComponent<RandomEnemyPhaseSpawner>().RandomID);
        Assert.NotEqual(id, Generate(prefab, 4, Vector3.zero).props[1].GetComponent<RandomEnemyPhaseSpawner>().RandomID);
    }

    // ---- rules ----

    [Fact]
    public void LibraryFloorPutsATaggedExitAtItsDepthAndUsesEachCombatPresetOnceWithAtMostAllWeak()
    {
        StartHost();
        // Three combat rooms asked for, two presets: two rooms, both weak as more weak rooms are asked for. The exit,
        // tagged for depth 2, hangs off a room two rooms from the entrance, so the way from the start to the stair
        // leads through both combat rooms.
        var prefab = LibraryFloorPrefab("FloorTestsTagged/", new[] { "CombatA", "CombatB" }, "Deep");
        prefab.tagOptions.Add(new LibraryFloorGenerator.TagData { tag = "Deep", targetLevel = 2 });
        prefab.weakCombatRoomCount = 3;
        var floor = Generate(prefab, 11, Vector3.zero);

        var rooms = floor.CreateHUDMapUI().ToList();
        Assert.Equal(new[] { "CombatA", "CombatB", "Entrance", "Exit" }, rooms.Select(r => r.name).OrderBy(n => n));
        Vector3Int start = Cell(floor.FindSpawnPoint("FLOORSTARTING").transform.position);
        Vector3Int stair = Cell(floor.FindSpawnPoint("STAIR_DOWN").transform.position);
        Assert.Contains(stair, Walkable(floor, start));
        foreach (var combat in rooms.Where(r => r.name.StartsWith("Combat")))
            Assert.DoesNotContain(stair, Walkable(floor, start, combat));
        var spawners = Object.FindObjectsOfType<RandomEnemyPhaseSpawner>();
        Assert.Equal(2, spawners.Length);
        Assert.All(spawners, s => Assert.False(s.spawnPhases.ambush));
    }

    [Fact]
    public void GrasslandPresetsAreReadPerCellTopLineAsTopRowWithEmptyCellsAndDefaults()
    {
        var area = GrasslandFloorMetadataBaker.ImportFromXml(XDocument.Parse(
            "<area wayUp=\"true\" wayLeft=\"False\" spawnMonster=\"1\" monsterCountAmplitude=\"1.5\">" +
            "<ground>1 2 3\n4 X 6</ground><upperGround>X X X\nX X X</upperGround><wall>7 X X\nX X 8</wall></area>"), new Vector2Int(3, 2));

        Assert.Equal(new[] { 4, -1, 6, 1, 2, 3 }, area.ground);
        Assert.Equal(new[] { 4, 1 }, area.ground2D[0]);
        Assert.Equal(new[] { -1, 2 }, area.ground2D[1]);
        Assert.Equal(new[] { -1, 7 }, area.wall2D[0]);
        Assert.Equal(new[] { 8, -1 }, area.wall2D[2]);
        Assert.True(area.wayUp);
        Assert.False(area.wayLeft || area.wayDown || area.wayRight);
        Assert.True(area.spawnMonster);
        Assert.Equal(1.5f, area.monsterCountAmplitude);
        Assert.Equal(new Vector2(10, 10), area.teleportablePositionOffset);
        Assert.Empty(area.props);

        // The baker reads each cell's variants from Rooms/<floor>/<x>,<y>; a cell without any has none.
        const string Layout = "<area><ground>1 1 1\n1 1 1</ground><upperGround>X X X\nX X X</upperGround><wall>X X X\nX X X</wall></area>";
        Resources.Register("Rooms/FloorTestsGrass/1,0/Pond", new TextAsset(Layout) { name = "Pond" });
        var baker = new GameObject("Baker").AddComponent<GrasslandFloorMetadataBaker>();
        var preset = GrasslandFloorMetadataBaker.Instance.GetPreset("FloorTestsGrass", new Vector2Int(3, 2), new Vector2Int(2, 1));
        Assert.Same(baker, GrasslandFloorMetadataBaker.Instance);
        Assert.Equal("Pond", Assert.Single(preset.Find(new Vector2Int(1, 0))).name);
        Assert.Null(preset.Find(Vector2Int.zero));
    }

    // ---- set-up ----

    class TestTile : TileBase { }

    static void StartHost()
    {
        var managerObject = new GameObject("NetworkManager");
        managerObject.SetActive(false);
        var manager = managerObject.AddComponent<NetworkManager>();
        manager.autoCreatePlayer = false;
        managerObject.SetActive(true);
        manager.StartHost();
        NetworkServer.Spawn(Object.Instantiate(EngineLoop.CreatePrefab("DungeonManager", typeof(NetworkIdentity), typeof(DungeonManager))));
    }

    /// <summary>A w x h library room preset with its tag: ground, a wall ring, the props, the given passage points on its edge.</summary>
    static string RoomPreset(int w, int h, bool monsters, string tag, string props, params string[] points)
    {
        var ground = new StringBuilder();
        var wall = new StringBuilder();
        for (int line = 0; line < h; line++)
        {
            ground.AppendLine(string.Join(" ", Enumerable.Repeat("1", w)));
            wall.AppendLine(string.Join(" ", Enumerable.Range(0, w).Select(x => line == 0 || line == h - 1 || x == 0 || x == w - 1 ? "1" : "X")));
        }
        var passage = new Dictionary<string, string> { ["up"] = $"{w / 2},{h - 1}\" dir=\"0", ["right"] = $"{w - 1},{h / 2 + 1}\" dir=\"1", ["down"] = $"{w / 2},0\" dir=\"2", ["left"] = $"0,{h / 2 + 1}\" dir=\"3" };
        string pointList = string.Concat(points.Select(p => $"<point position=\"{passage[p]}\"/>"));
        return $"<room size=\"{w},{h}\" tag=\"{tag}\" spawnMonster=\"{(monsters ? 1 : 0)}\"><main><ground>{ground}</ground><wall>{wall}</wall><props>{props}</props></main><passagePoints>{pointList}</passagePoints></room>";
    }

    static string Prop(string id, int x, int y, string options) => $"<prop id=\"{id}\" position=\"{x},{y}\"><options>{options}</options></prop>";

    /// <summary>Tiles, props and presets in Resources; a library floor prefab of an entrance, three combat rooms and the exit.</summary>
    static LibraryFloorGenerator LibraryFloorPrefab(string dir, string[] combatRooms, string exitTag = "")
    {
        var groundTile = Asset<TestTile>("TileAssets/Ground", _ => { });
        var wallTile = Asset<TestTile>("TileAssets/Wall", _ => { });
        var outline = Asset<TestTile>("TileAssets/Outline", _ => { });
        Asset<GroundTileEntity>("Tile/Ground1", t => { t.id = 1; t.tile = groundTile; });
        Asset<WallRoofTileEntity>("Tile/Wall1", t => { t.id = 1; t.wallTile = wallTile; t.roofTile = wallTile; });
        Asset<WallRoofTileEntity>("Tile/Wall1000", t => { t.id = 1000; t.wallTile = outline; t.roofTile = outline; });
        TileDatabase.Initialize();
        Asset<PropEntity>("DungeonProp/StartPoint", p => { p.id = "StartPoint"; p.propPrefab = EngineLoop.CreatePrefab("StartPoint", typeof(DungeonCustomSpawnPoint)); });
        Asset<PropEntity>("DungeonProp/Stair", p => { p.id = "Stair"; p.propPrefab = EngineLoop.CreatePrefab("Stair", typeof(Interactable), typeof(DungeonStair)); });
        Asset<PropEntity>("DungeonProp/RandomEnemyPhaseSpawner", p => { p.id = "RandomEnemyPhaseSpawner"; p.propPrefab = EngineLoop.CreatePrefab("Spawner", typeof(NetworkIdentity), typeof(RandomEnemyPhaseSpawner)); });
        PropDatabase.Initialize();

        // The baker caches presets per folder for the whole run, so this folder is this test's own.
        Resources.Register("Rooms/" + dir + "Entrance/Entrance", new TextAsset(RoomPreset(12, 10, false, "", Prop("StartPoint", 6, 5, "<customSpawnPoint><spawnPointId>FLOORSTARTING</spawnPointId></customSpawnPoint>"), "up", "right", "down", "left")) { name = "Entrance" });
        foreach (string combat in combatRooms)
            Resources.Register("Rooms/" + dir + "Combat/" + combat, new TextAsset(RoomPreset(14, 10, true, "", "", "up", "right", "down", "left")) { name = combat });
        Resources.Register("Rooms/" + dir + "Exit/Exit", new TextAsset(RoomPreset(10, 10, false, exitTag, Prop("Stair", 5, 5, "<stair><target>STAIR_DOWN</target></stair>"), "up", "right", "down", "left")) { name = "Exit" });

        var floor = EngineLoop.CreatePrefab("Library", typeof(NetworkIdentity), typeof(LibraryFloorGenerator)).GetComponent<LibraryFloorGenerator>();
        foreach (var field in typeof(LibraryFloorGenerator).GetFields().Where(f => f.Name.StartsWith("presetDirectory_") && f.FieldType == typeof(string)))
            field.SetValue(floor, dir + field.Name.Substring("presetDirectory_".Length));
        floor.presetDirectory_Hidden = new string[0];
        floor.combatRoomCount = 3;
        floor.weakCombatRoomCount = 1;
        floor.weakMonsterSpawnPool = new[] { new MonsterSpawnPhases() };
        floor.monsterSpawnPool = new[] { new MonsterSpawnPhases(), new MonsterSpawnPhases() };
        WithTilemaps(floor, outline).passageFloorTile = groundTile;
        floor.passageWallTile = wallTile;
        return floor;
    }

    /// <summary>A live copy of the prefab at the position, spawned with the seed, generated as the game asks it to.</summary>
    static T Generate<T>(T prefab, int seed, Vector3 position) where T : FloorGenerator
    {
        var floor = Object.Instantiate(prefab.gameObject, position, Quaternion.identity).GetComponent<T>();
        floor.seed = seed;
        floor.guid = System.Guid.NewGuid().ToString();
        NetworkServer.Spawn(floor.gameObject);
        floor.requestGeneration = true;
        for (int frame = 0; frame < 2000 && !floor.GenerateSuccess; frame++)
            EngineLoop.Step(0.05f);
        Assert.True(floor.GenerateSuccess);
        return floor;
    }

    static bool Inside(HUDMapData room, Vector3 point) =>
        point.x >= room.bottomLeft.x && point.x < room.topRight.x && point.y >= room.bottomLeft.y && point.y < room.topRight.y;

    static bool OnEdge(HUDMapData room, Vector3 p) =>
        p.x >= room.bottomLeft.x && p.x <= room.topRight.x && p.y >= room.bottomLeft.y && p.y <= room.topRight.y &&
        (p.x == room.bottomLeft.x || p.x == room.topRight.x || p.y == room.bottomLeft.y || p.y == room.topRight.y);

    static Vector3Int Cell(Vector3 world) => new Vector3Int(Mathf.FloorToInt(world.x), Mathf.FloorToInt(world.y), 0);

    /// <summary>World cells walkable from the start cell: ground without wall, stepping four ways.</summary>
    static HashSet<Vector3Int> Walkable(TileFloorGenerator floor, Vector3Int start, HUDMapData avoid = null)
    {
        Vector3Int origin = Cell(floor.transform.position);
        bool Open(Vector3Int c) => floor.ground.GetTile(c - origin) && !floor.wall.GetTile(c - origin) && (avoid == null || !Inside(avoid, c));
        var reached = new HashSet<Vector3Int>();
        var open = new Queue<Vector3Int>();
        if (Open(start)) { reached.Add(start); open.Enqueue(start); }
        while (open.Count > 0)
        {
            var c = open.Dequeue();
            foreach (var d in new[] { Vector3Int.up, Vector3Int.down, Vector3Int.left, Vector3Int.right })
                if (Open(c + d) && reached.Add(c + d)) open.Enqueue(c + d);
        }
        return reached;
    }

    /// <summary>The floor's ground and wall tiles over a square around its origin.</summary>
    static string Tiles(TileFloorGenerator floor)
    {
        var text = new StringBuilder();
        for (int y = -100; y < 100; y++)
        {
            for (int x = -100; x < 100; x++)
            {
                var cell = new Vector3Int(x, y, 0);
                text.Append(floor.wall.GetTile(cell) ? '#' : floor.ground.GetTile(cell) ? '.' : ' ');
            }
            text.Append('\n');
        }
        return text.ToString();
    }
}
