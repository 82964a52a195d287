/*
 * Loads and caches grassland room layouts. GetPreset reads every XML text asset under Resources at
 * Rooms/{floor}/{x},{y} for each chunk coordinate of the world. It parses each asset with
 * ImportFromXml into an AreaMetadata and groups the results by coordinate in a MetadataContainer
 * cached per floor name. ImportFromXml reads room options from the root's attributes, then the
 * ground, upperGround and wall tile grids as space-separated numbers with X for empty, then the
 * prop list. Instance is a scene singleton set in Awake.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GrasslandFloorMetadataBaker : MonoBehaviour
{
    public static GrasslandFloorMetadataBaker Instance { get; private set; }
    void Awake()
    {
        Instance = this;
    }
    /// <summary>
    /// Clears Instance only if it still points to this object, so destroying an older copy does not
    /// wipe a newer one.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Cache keyed by floor name, kept for the lifetime of this component.
    /// </summary>
    readonly Dictionary<string, MetadataContainer> baked = new Dictionary<string, MetadataContainer>();
    /// <summary>
    /// Only the first call for a floorName loads anything; later calls return the cached container
    /// even if they pass a different chunkSize or worldSize.
    /// </summary>
    public MetadataContainer GetPreset(string floorName, Vector2Int chunkSize, Vector2Int worldSize)
    {
        if (!baked.ContainsKey(floorName))
        {
            baked.Add(floorName, new MetadataContainer());
            for(int x = 0; x < worldSize.x; x++)
            {
                for(int y = 0; y < worldSize.y; y++)
                {
                    // A coordinate folder may hold several room variants, and all are added to
                    // that coordinate's list; coordinates with no assets get no entry.
                    foreach (var i in Resources.LoadAll<TextAsset>($"Rooms/{floorName}/{x},{y}"))
                    {
                        var doc = XDocument.Parse(i.text);
                        var data = ImportFromXml(doc, chunkSize);
                        // The room name comes from the asset's name, not from the XML.
                        data.name = i.name;
                        if (!baked[floorName].dataByPosition.ContainsKey(new Vector2Int(x,y)))
                        {
                            baked[floorName].dataByPosition[new Vector2Int(x, y)] = new();
                        }
                        baked[floorName].dataByPosition[new Vector2Int(x, y)].Add(data);
                    }
                }
            }
        }
        return baked[floorName];
    }

    public class AreaMetadata
    {
        public string name;
        public Vector2 teleportablePositionOffset = new Vector2(10, 10);
        /// <summary>
        /// Flat grids in parse order: the bottom text row first, left to right.
        /// </summary>
        public int[] ground;
        public int[] upperGround;
        public int[] wall;
        
        /// <summary>
        /// Indexed [x][y], with y = 0 being the last line of the XML text; -1 marks an empty cell.
        /// </summary>
        public int[][] ground2D;
        public int[][] upperGround2D;
        public int[][] wall2D;
        public PropMetadata[] props;
        public bool spawnMonster = false;
        public float monsterCountAmplitude = 1f;
        public Faction mainFaction;

        public Sprite roomIcon;
        public string roomIconPath = "";
        
        public bool wayUp;
        public bool wayDown;
        public bool wayLeft;
        public bool wayRight;
    }

    public class PropMetadata
    {
        public string id;
        public float x;
        public float y;
        public XElement options;
    }

    public class MetadataContainer
    {
        public Dictionary<Vector2Int, List<AreaMetadata>> dataByPosition = new();

        public List<AreaMetadata> Find(Vector2Int position)
        {
            // Returns null, not an empty list, when no room exists at the position.
            if (dataByPosition.ContainsKey(position)) return dataByPosition[position];
            else return null;
        }
    }

    public static AreaMetadata ImportFromXml(XDocument document, Vector2Int chunkSize)
    {

        var chunk = new AreaMetadata();
        var chunkRootTeleportablePositionOffsetAttr = document.Root.Attribute("teleportablePositionOffset");
        
        if (chunkRootTeleportablePositionOffsetAttr!=null)
        {
            chunk.teleportablePositionOffset = BratavexUtility.ParseToVector2(chunkRootTeleportablePositionOffsetAttr.Value);
        }
        else
        {
            // Same default as the field initializer.
            chunk.teleportablePositionOffset = new Vector2(10,10);
        }
 
        var chunkRootRoomIconPathAttr = document.Root.Attribute("roomIconPath");

        if (chunkRootRoomIconPathAttr != null)
        {
            chunk.roomIconPath = chunkRootRoomIconPathAttr.Value;
            // The icon is loaded from RoomsIcon/ plus the path; without the attribute, roomIcon
            // stays null.
            chunk.roomIcon = Resources.Load<Sprite>("RoomsIcon/"+chunk.roomIconPath);
        }
        else
        {
            chunk.roomIconPath = "";
        }
        
        var chunkRootSpawnMonsterAttr = document.Root.Attribute("spawnMonster");
        
        if (chunkRootSpawnMonsterAttr!=null)
        {
            // 1 means true and any other integer false; a value that is not an integer throws.
            chunk.spawnMonster = int.Parse(chunkRootSpawnMonsterAttr.Value)==1;
        }

        var chunkRootWayUpAttr = document.Root.Attribute("wayUp");
        // A missing attribute means false; a present one must be text bool.Parse accepts, such as
        // true or false, or it throws.
        chunk.wayUp = chunkRootWayUpAttr != null && bool.Parse(chunkRootWayUpAttr.Value);
        
        var chunkRootWayDownAttr = document.Root.Attribute("wayDown");
        chunk.wayDown = chunkRootWayDownAttr != null && bool.Parse(chunkRootWayDownAttr.Value);
        
        var chunkRootWayLeftAttr = document.Root.Attribute("wayLeft");
        chunk.wayLeft = chunkRootWayLeftAttr != null && bool.Parse(chunkRootWayLeftAttr.Value);
        
        var chunkRootWayRightAttr = document.Root.Attribute("wayRight");
        chunk.wayRight = chunkRootWayRightAttr != null && bool.Parse(chunkRootWayRightAttr.Value);

        var chunkRootMonsterCountAmplitudeAttr = document.Root.Attribute("monsterCountAmplitude");
        
        if (chunkRootMonsterCountAmplitudeAttr!=null)
        {
            // Invariant culture so 1.5 parses the same under any system locale.
            chunk.monsterCountAmplitude = float.Parse(chunkRootMonsterCountAmplitudeAttr.Value, CultureInfo.InvariantCulture);
        }
        var chunkRootMainFactionAttr = document.Root.Attribute("mainFaction");

        if (chunkRootMainFactionAttr != null)
        {
            chunk.mainFaction = FactionDatabase.FindFactionByName(chunkRootMainFactionAttr.Value);
        }

        var chunkCanvasSize = new Vector2Int(chunkSize.x,chunkSize.y);

        // Flat arrays hold width * height cells; entries never written stay 0.
        chunk.ground = new int[(chunkCanvasSize.x * chunkCanvasSize.y)];
        chunk.upperGround = new int[(chunkCanvasSize.x * chunkCanvasSize.y)];
        chunk.wall = new int[(chunkCanvasSize.x * chunkCanvasSize.y)];

        chunk.ground2D = new int[chunkCanvasSize.x][];
        chunk.upperGround2D = new int[chunkCanvasSize.x][];
        chunk.wall2D = new int[chunkCanvasSize.x][];

        for (int x = 0; x < chunkCanvasSize.x; x++)
        {
            chunk.ground2D[x] = new int[chunkCanvasSize.y];
            chunk.upperGround2D[x] = new int[chunkCanvasSize.y];
            chunk.wall2D[x] = new int[chunkCanvasSize.y];
        }

        // The ground, upperGround and wall elements must exist, or reading Value throws.
        var groundValues = document.Root.Element("ground").Value.Split('\n');
        var chIndex = 0;
        // Lines are read from last to first, and line y is stored at row Length - 1 - y. For
        // example, with height 3, the last line (y = 2) becomes row 0. Lines past the chunk height
        // and columns past its width are skipped, and missing top rows stay 0.
        for (int y = groundValues.Length - 1; y >= 0; y--)
        {
            string[] tmp = groundValues[y].Split(' ');
            for(int x = 0; x < tmp.Length; x++)
            {
                if (x < chunk.ground2D.Length && y < chunk.ground2D[x].Length)
                {
                    if (tmp[x] == "X")
                    {
                        chunk.ground2D[x][chunk.ground2D[x].Length - 1 - y] = -1;
                        chunk.ground[chIndex] = -1;
                    }
                    else
                    {
                        var xx = int.Parse(tmp[x]);
                        chunk.ground2D[x][chunk.ground2D[x].Length - 1 - y] = xx;
                        chunk.ground[chIndex] = xx;
                    }
                    chIndex += 1;
                }
            }
        }
        
        // Same layout and X handling as the ground grid.
        var upperGroundValues = document.Root.Element("upperGround").Value.Split('\n');
        chIndex = 0;
        for (int y = upperGroundValues.Length - 1; y >= 0; y--)
        {
            string[] tmp = upperGroundValues[y].Split(' ');
            for(int x = 0; x < tmp.Length; x++)
            {
                if (x < chunk.upperGround2D.Length && y < chunk.upperGround2D[x].Length)
                {
                    if (tmp[x] == "X")
                    {
                        chunk.upperGround2D[x][chunk.upperGround2D[x].Length - 1 - y] = -1;
                        chunk.upperGround[chIndex] = -1;
                    }
                    else
                    {
                        var xx = int.Parse(tmp[x]);
                        chunk.upperGround2D[x][chunk.upperGround2D[x].Length - 1 - y] = xx;
                        chunk.upperGround[chIndex] = xx;
                    }
                    chIndex += 1;
                }
            }
        }
        
        // Same layout and X handling as the ground grid.
        var wallValues = document.Root.Element("wall").Value.Split('\n');
        chIndex = 0;
        for (int y = wallValues.Length - 1; y >= 0; y--)
        {
            string[] tmp = wallValues[y].Split(' ');
            for(int x = 0; x < tmp.Length; x++)
            {
                if (x < chunk.wall2D.Length && y < chunk.wall2D[x].Length)
                {
                    if (tmp[x] == "X")
                    {
                        chunk.wall2D[x][chunk.wall2D[x].Length - 1 - y] = -1;
                        chunk.wall[chIndex] = -1;
                    }
                    else
                    {
                        var xx = int.Parse(tmp[x]);
                        chunk.wall2D[x][chunk.wall2D[x].Length - 1 - y] = xx;
                        chunk.wall[chIndex] = xx;
                    }
                    chIndex += 1;
                }
            }
        }

        var propXElements = document.Root.Element("props");

        if (propXElements!=null)
        {
            List<PropMetadata> tmpl = new();
            foreach (var i in propXElements.Elements())
            {

                var p = new PropMetadata();

                // Each prop element must have id and position attributes, or this throws.
                var id = i.Attribute("id").Value;

                p.id = id;
                var position = BratavexUtility.ParseToVector2(i.Attribute("position").Value);
                p.x = position.x;
                p.y = position.y;


                // The options element is kept as raw XML; it is null when absent.
                var options = i.Element("options");

                if (options != null)
                    p.options = options;
                else p.options = null;

                tmpl.Add(p);
            }
            chunk.props = tmpl.ToArray();
        }
        else
        {
            // An empty array, not null, when the props element is missing.
            chunk.props = new PropMetadata[0];
        }

        return chunk;
    }
}
