using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Room presets of the library floors, read from the XML text assets under Resources/Rooms/&lt;folder&gt;
/// and cached per folder. Unlike grid rooms, a library room has any size in tiles and lists the
/// points on its edge where a passage may leave it.
///
/// Layout of a preset:
/// &lt;room size="w,h" tag="" spawnMonster="1" customSpawnAreaLB="x,y" customSpawnAreaRT="x,y"&gt;
///   &lt;main&gt; ground, upperGround, wall, cliff grids, props &lt;/main&gt;
///   &lt;passagePoints&gt; &lt;point position="x,y" dir="0"/&gt; ... &lt;/passagePoints&gt;
/// &lt;/room&gt;
/// Grids and props are read as in ProceduralFloorMetadataBaker; dir is 0 up, 1 right, 2 down, 3 left.
/// </summary>
public class LibraryFloorMetadataBaker
{
    public static LibraryFloorMetadataBaker Instance { get; } = new LibraryFloorMetadataBaker();

    private readonly Dictionary<string, List<RoomMetadata>> baked = new();

    public class PassagePoint
    {
        public Vector2Int position;
        public int dir;
    }

    public class RoomMetadata
    {
        public string name;
        public string tag = "";
        public Vector2Int size;
        public bool spawnMonster;
        public bool isCustomSpawnAreaEnabled;
        public Vector2 customSpawnArea_LB;
        public Vector2 customSpawnArea_RT;
        public ProceduralFloorMetadataBaker.TestLayerMetadata mainLayer = new();
        public List<ProceduralFloorMetadataBaker.TestPropMetadata> mainProps = new();
        public List<PassagePoint> passagePoints = new();
    }

    /// <summary>All presets of the folder (an empty list when there are none).</summary>
    public List<RoomMetadata> GetPreset(string directory)
    {
        if (!baked.TryGetValue(directory, out var list))
        {
            list = new List<RoomMetadata>();
            foreach (var file in Resources.LoadAll<TextAsset>("Rooms/" + directory))
            {
                var room = ImportFromXml(XDocument.Parse(file.text));
                room.name = file.name;
                list.Add(room);
            }
            baked[directory] = list;
        }
        return list;
    }

    public static RoomMetadata ImportFromXml(XDocument document)
    {
        var root = document.Root;
        var room = new RoomMetadata();
        room.size = BratavexUtility.ParseToVector2Int(root.Attribute("size").Value);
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

        var main = root.Element("main");
        if (main != null)
        {
            room.mainLayer = ProceduralFloorMetadataBaker.ReadLayer(main, room.size);
            room.mainProps = ProceduralFloorMetadataBaker.ReadProps(main);
        }

        var points = root.Element("passagePoints");
        if (points != null)
        {
            foreach (var point in points.Elements())
            {
                room.passagePoints.Add(new PassagePoint
                {
                    position = BratavexUtility.ParseToVector2Int(point.Attribute("position").Value),
                    dir = int.Parse(point.Attribute("dir").Value),
                });
            }
        }
        return room;
    }
}
