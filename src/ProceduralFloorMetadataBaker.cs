using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Room presets of the grid floors, read from the XML text assets under Resources/Rooms/&lt;folder&gt;
/// and cached per folder. A preset is one grid room (EGridRoomType): the tiles and props of its main
/// layer, and for each doorway it may open (passage index) a layer drawn over the doorway's area
/// when that doorway is connected.
///
/// Layout of a preset (same conventions as GrasslandFloorMetadataBaker):
/// &lt;room type="ONE" tag="" spawnMonster="1" customSpawnAreaLB="x,y" customSpawnAreaRT="x,y"&gt;
///   &lt;main&gt; ground, upperGround, wall, cliff grids, props &lt;/main&gt;
///   &lt;passage index="0" area="x,y,w,h"&gt; the same elements &lt;/passage&gt; ...
/// &lt;/room&gt;
/// A grid is lines of tile ids separated by spaces, top line first; "X" is no tile. Ground and upper
/// ground ids are GroundTileEntity ids, wall ids WallRoofTileEntity ids, cliff ids CliffTileEntity
/// ids. A prop is &lt;prop id="..." position="x,y"&gt; with optional &lt;options&gt;. A passage without an
/// area uses GridDungeonGenerator.GetDefaultPassageArea.
/// </summary>
public class ProceduralFloorMetadataBaker
{
    public static ProceduralFloorMetadataBaker Instance { get; } = new ProceduralFloorMetadataBaker();

    private readonly Dictionary<string, List<TestRoomMetadata>> baked = new();

    /// <summary>The tiles of one layer of a room, indexed [x][y] from the room's bottom left.</summary>
    public class TestLayerMetadata
    {
        public TileBase[][] ground, upperGround, wall, cliff;

        private static TileBase Get(TileBase[][] grid, int x, int y)
        {
            return grid != null && x >= 0 && x < grid.Length && y >= 0 && y < grid[x].Length ? grid[x][y] : null;
        }

        public TileBase GetGroundTile(int x, int y) => Get(ground, x, y);
        public TileBase GetUpperGroundTile(int x, int y) => Get(upperGround, x, y);
        public TileBase GetWallTile(int x, int y) => Get(wall, x, y);
        public TileBase GetCliffTile(int x, int y) => Get(cliff, x, y);
    }

    public class TestPropMetadata
    {
        public string id;
        public float x;
        public float y;
        public XElement options;
    }

    public class TestRoomMetadata
    {
        public string name;
        public string tag = "";
        public EGridRoomType type;
        public bool spawnMonster;
        public bool isCustomSpawnAreaEnabled;
        public Vector2 customSpawnArea_LB;
        public Vector2 customSpawnArea_RT;

        public TestLayerMetadata mainLayer = new TestLayerMetadata();
        public List<TestPropMetadata> mainProps = new List<TestPropMetadata>();

        public bool[] hasPassage = new bool[8];
        public RectInt[] passageArea = new RectInt[8];
        public TestLayerMetadata[] passageLayer = new TestLayerMetadata[8];
        public List<TestPropMetadata>[] passageProps = new List<TestPropMetadata>[8];
    }

    /// <summary>All presets of the folder (an empty list when there are none).</summary>
    public List<TestRoomMetadata> GetPreset(string directory)
    {
        if (!baked.TryGetValue(directory, out var list))
        {
            list = new List<TestRoomMetadata>();
            foreach (var file in Resources.LoadAll<TextAsset>("Rooms/" + directory))
            {
                list.Add(ImportFromTextAsset(file));
            }
            baked[directory] = list;
        }
        return list;
    }

    public static TestRoomMetadata ImportFromTextAsset(TextAsset asset)
    {
        var room = ImportFromXml(XDocument.Parse(asset.text));
        room.name = asset.name;
        return room;
    }

    public static TestRoomMetadata ImportFromXml(XDocument document)
    {
        var root = document.Root;
        var room = new TestRoomMetadata();

        var typeAttr = root.Attribute("type");
        if (typeAttr != null) room.type = (EGridRoomType)System.Enum.Parse(typeof(EGridRoomType), typeAttr.Value);
        room.tag = root.Attribute("tag")?.Value ?? "";
        var spawnMonsterAttr = root.Attribute("spawnMonster");
        room.spawnMonster = spawnMonsterAttr != null && int.Parse(spawnMonsterAttr.Value) == 1;

        var lbAttr = root.Attribute("customSpawnAreaLB");
        var rtAttr = root.Attribute("customSpawnAreaRT");
        if (lbAttr != null && rtAttr != null)
        {
            room.isCustomSpawnAreaEnabled = true;
            room.customSpawnArea_LB = BratavexUtility.ParseToVector2(lbAttr.Value);
            room.customSpawnArea_RT = BratavexUtility.ParseToVector2(rtAttr.Value);
        }

        Vector2Int size = GridDungeonGenerator.GetTileSizeFromType(room.type);
        var main = root.Element("main");
        if (main != null)
        {
            room.mainLayer = ReadLayer(main, size);
            room.mainProps = ReadProps(main);
        }

        for (int i = 0; i < 8; i++)
        {
            room.passageLayer[i] = new TestLayerMetadata();
            room.passageProps[i] = new List<TestPropMetadata>();
        }
        int passageCount = GridDungeonGenerator.GetPassageCount(room.type);
        foreach (var passage in root.Elements("passage"))
        {
            int index = int.Parse(passage.Attribute("index").Value);
            if (index < 0 || index >= passageCount) continue;
            room.hasPassage[index] = true;
            var areaAttr = passage.Attribute("area");
            if (areaAttr != null)
            {
                var v = areaAttr.Value.Split(',');
                room.passageArea[index] = new RectInt(int.Parse(v[0]), int.Parse(v[1]), int.Parse(v[2]), int.Parse(v[3]));
            }
            else
            {
                room.passageArea[index] = GridDungeonGenerator.GetDefaultPassageArea(room.type, index, out _);
            }
            room.passageLayer[index] = ReadLayer(passage, size);
            room.passageProps[index] = ReadProps(passage);
        }
        return room;
    }

    internal static TestLayerMetadata ReadLayer(XElement element, Vector2Int size)
    {
        return new TestLayerMetadata
        {
            ground = ReadGrid(element.Element("ground"), size, id => TileDatabase.GetGroundTile(id)?.tile),
            upperGround = ReadGrid(element.Element("upperGround"), size, id => TileDatabase.GetGroundTile(id)?.tile),
            wall = ReadGrid(element.Element("wall"), size, id => TileDatabase.GetWallTile(id)?.wallTile),
            cliff = ReadGrid(element.Element("cliff"), size, id => TileDatabase.GetCliffTile(id)?.tile),
        };
    }

    /// <summary>Reads a grid whose first text line is the top row; a missing grid has no tiles.</summary>
    private static TileBase[][] ReadGrid(XElement element, Vector2Int size, System.Func<int, TileBase> toTile)
    {
        var grid = new TileBase[size.x][];
        for (int x = 0; x < size.x; x++) grid[x] = new TileBase[size.y];
        if (element == null) return grid;

        var lines = element.Value.Trim().Split('\n');
        for (int line = 0; line < lines.Length; line++)
        {
            int y = lines.Length - 1 - line;
            if (y >= size.y) continue;
            var tokens = lines[line].Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            for (int x = 0; x < tokens.Length && x < size.x; x++)
            {
                if (tokens[x] == "X") continue;
                grid[x][y] = toTile(int.Parse(tokens[x], CultureInfo.InvariantCulture));
            }
        }
        return grid;
    }

    internal static List<TestPropMetadata> ReadProps(XElement element)
    {
        var props = new List<TestPropMetadata>();
        var propsElement = element.Element("props");
        if (propsElement == null) return props;
        foreach (var p in propsElement.Elements())
        {
            var position = BratavexUtility.ParseToVector2(p.Attribute("position").Value);
            props.Add(new TestPropMetadata
            {
                id = p.Attribute("id").Value,
                x = position.x,
                y = position.y,
                options = p.Element("options"),
            });
        }
        return props;
    }
}
