/*
 * Builds and edits a tile-based room preset in the Unity editor. CreateRoom instantiates the
 * origin prefab, caches its floor, wall and roof tilemaps and fills a default layout. After that,
 * the SetTile methods, the passage flags and ImportXML all work on those cached tilemaps.
 * IsInitialize holds back gizmo drawing, refreshing and importing until CreateRoom has run. Eight
 * passage flags are shared by the gizmo colouring, the bitmask getter and the XML import, which
 * decodes a saved mask back into them, while imported props are spawned under the object pool
 * child that CreateRoom creates.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GridRoomPresetEditor : MonoBehaviour
{
    /// <summary>
    /// Bit value for each passage slot (1 &lt;&lt; i), so the eight flags pack into one int from 0
    /// to 255.
    /// </summary>
    private readonly int[] Passage = { 1, 2, 4, 8, 16, 32, 64, 128 };

    /// <summary>
    /// Size in tiles of one room cell; TWO_H, TWO_V and FOUR rooms multiply these by 2 on the
    /// relevant axes.
    /// </summary>
    public int roomTileCount_X = 26;
    public int roomTileCount_Y = 18;

    public GameObject originPrefab;
    public bool onRoadPreset;

    public TileBase defaultFloorTile;
    public TileBase defaultWallTile;
    public TileBase defaultRoofTile;

    /// <summary>
    /// Type the tiles were last built or imported with, which the gizmos draw from; roomType is
    /// only the selection used by the next CreateRoom.
    /// </summary>
    [HideInInspector] public EGridRoomType roomType_Cur;

    public EGridRoomType roomType;

    [Space(5)]
    public ERandomSpawnGroup randomSpawnGroupType;

    /// <summary>
    /// One flag per passage slot, indexed the same way as the gizmo marker arrays in OnDrawGizmos.
    /// </summary>
    private bool[] showPassage = new bool[8];

    [Space(5)] //================================
    private Tilemap floorTilemap;
    private Tilemap wallTilemap;
    private Tilemap roofTilemap;
    private Transform objectPoolTransform;

    /// <summary>
    /// Keyed by each PropEntity's id; rebuilt on every import and used to resolve object ids to
    /// prefabs.
    /// </summary>
    private Dictionary<string, PropEntity> propIDs;

    /// <summary>
    /// Loads every PropEntity under the Resources folder "DungeonProp"; Dictionary.Add throws if
    /// two entities share an id.
    /// </summary>
    public void PropDataPoolInitialize()
    {
        propIDs = new Dictionary<string, PropEntity>();
        PropEntity[] temp = Resources.LoadAll<PropEntity>("DungeonProp");

        foreach (var entity in temp)
        {
            propIDs.Add(entity.id, entity);
        }
    }

    public void TileListDataInitialize()
    {
    }

    public Transform GetObjectPoolTransform()
    {
        return objectPoolTransform;
    }

    /// <summary>
    /// True only once CreateRoom has cached all three tilemaps.
    /// </summary>
    public bool IsInitialize
    {
        get { return floorTilemap != null && wallTilemap != null && roofTilemap != null; }
    }

    #region Unity Editor

    /// <summary>
    /// Draws a 6x1 or 1x6 marker at each possible passage on the room's outer edge, green when that
    /// slot's flag is set and white otherwise, first as a wire outline and then as a 25% alpha
    /// fill.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (IsInitialize == false) return;

        Color firstColor = Color.green;
        Color firstColorFill = Color.green;
        firstColorFill.a = 0.25f;
        Color passageColor = Color.white;
        Color passageColorFill = Color.white;
        passageColorFill.a = 0.25f;

        int size = 6;

        Vector2[] centers;
        bool[] horizontal;

        // Marker centres run clockwise from the top-left top edge. For ONE with 26x18 the top
        // marker sits at (13, 17.5), half a tile inside the top row; a ONE room uses only slots 0
        // to 3.
        switch (roomType_Cur)
        {
            case EGridRoomType.ONE:
            {
                centers = new Vector2[]
                {
                    new Vector2(roomTileCount_X * 0.5f, roomTileCount_Y - 0.5f),
                    new Vector2(roomTileCount_X - 0.5f, roomTileCount_Y * 0.5f),
                    new Vector2(roomTileCount_X * 0.5f, 0.5f),
                    new Vector2(0.5f, roomTileCount_Y * 0.5f),
                };
                // Top and bottom markers lie along the edge (horizontal), side markers stand
                // upright.
                horizontal = new bool[] { true, false, true, false };
                break;
            }
            case EGridRoomType.TWO_H:
            {
                centers = new Vector2[]
                {
                    new Vector2(roomTileCount_X * 0.5f, roomTileCount_Y - 0.5f),
                    new Vector2(roomTileCount_X + roomTileCount_X * 0.5f, roomTileCount_Y - 0.5f),
                    new Vector2(roomTileCount_X * 2 - 0.5f, roomTileCount_Y * 0.5f),
                    new Vector2(roomTileCount_X + roomTileCount_X * 0.5f, 0.5f),
                    new Vector2(roomTileCount_X * 0.5f, 0.5f),
                    new Vector2(0.5f, roomTileCount_Y * 0.5f),
                };
                horizontal = new bool[] { true, true, false, true, true, false };
                break;
            }
            case EGridRoomType.TWO_V:
            {
                centers = new Vector2[]
                {
                    new Vector2(roomTileCount_X * 0.5f, roomTileCount_Y + roomTileCount_Y - 0.5f),
                    new Vector2(roomTileCount_X - 0.5f, roomTileCount_Y + roomTileCount_Y * 0.5f),
                    new Vector2(roomTileCount_X - 0.5f, roomTileCount_Y * 0.5f),
                    new Vector2(roomTileCount_X * 0.5f, 0.5f),
                    new Vector2(0.5f, roomTileCount_Y * 0.5f),
                    new Vector2(0.5f, roomTileCount_Y + roomTileCount_Y * 0.5f),
                };
                horizontal = new bool[] { true, false, false, true, false, false };
                break;
            }
            case EGridRoomType.FOUR:
            {
                centers = new Vector2[]
                {
                    new Vector2(roomTileCount_X * 0.5f, roomTileCount_Y + roomTileCount_Y - 0.5f),
                    new Vector2(roomTileCount_X + roomTileCount_X * 0.5f, roomTileCount_Y + roomTileCount_Y - 0.5f),
                    new Vector2(roomTileCount_X * 2 - 0.5f, roomTileCount_Y + roomTileCount_Y * 0.5f),
                    new Vector2(roomTileCount_X * 2 - 0.5f, roomTileCount_Y * 0.5f),
                    new Vector2(roomTileCount_X + roomTileCount_X * 0.5f, 0.5f),
                    new Vector2(roomTileCount_X * 0.5f, 0.5f),
                    new Vector2(0.5f, roomTileCount_Y * 0.5f),
                    new Vector2(0.5f, roomTileCount_Y + roomTileCount_Y * 0.5f),
                };
                horizontal = new bool[] { true, true, false, false, true, true, false, false };
                break;
            }
            // Unknown types draw nothing, which also skips the flag lookups below.
            default:
                return;
        }

        for (int i = 0; i < centers.Length; i++)
        {
            // GetPassage(i) has no bounds check, so centres never has more than eight entries,
            // matching showPassage.
            Gizmos.color = GetPassage(i) == true ? firstColor : passageColor;
            Gizmos.DrawWireCube(centers[i], horizontal[i] ? new Vector2(size, 1) : new Vector2(1, size));
        }

        for (int i = 0; i < centers.Length; i++)
        {
            Gizmos.color = GetPassage(i) == true ? firstColorFill : passageColorFill;
            Gizmos.DrawCube(centers[i], horizontal[i] ? new Vector2(size, 1) : new Vector2(1, size));
        }
    }

    public bool FindRoomFromChild()
    {
        return false;
    }

    /// <summary>
    /// Rebuilds the room from scratch, and must run before any other tile, passage or import call
    /// because it is what assigns the tilemaps.
    /// </summary>
    public bool CreateRoom()
    {
        // The i-- keeps i at 0, so child 0 is destroyed each pass until childCount reaches 0,
        // which removes the old room and old object pool.
        for (int i = 0; i < transform.childCount; i++)
        {
            DestroyImmediate(transform.GetChild(i--).gameObject);
        }

        for (int i = 0; i < 8; i++)
        {
            showPassage[i] = false;
        }

        GameObject pool = new GameObject("Objects");
        pool.transform.parent = this.transform;
        objectPoolTransform = pool.transform;

        GameObject room = Instantiate(originPrefab, this.transform);
        // Relies on the prefab's first three children being the floor, wall and roof tilemaps in
        // that order.
        floorTilemap = room.transform.GetChild(0).GetComponent<Tilemap>();
        wallTilemap = room.transform.GetChild(1).GetComponent<Tilemap>();
        roofTilemap = room.transform.GetChild(2).GetComponent<Tilemap>();

        // An unknown type gives a zero multiplier, so both fill loops below run zero times and the
        // room is left empty.
        Vector2Int multiply = roomType switch
        {
            EGridRoomType.ONE => Vector2Int.one,
            EGridRoomType.TWO_H => new Vector2Int(2, 1),
            EGridRoomType.TWO_V => new Vector2Int(1, 2),
            EGridRoomType.FOUR => new Vector2Int(2, 2),
            _ => Vector2Int.zero,
        };
        roomType_Cur = roomType;

        // Floor fills the interior from 1 to size-2 on each axis except its four corner cells. For
        // ONE at 26x18 that is x 1..24 and y 1..16, leaving (1,1), (1,16), (24,1) and (24,16)
        // bare.
        for (int i = 1; i < roomTileCount_X * multiply.x - 1; i++)
        {
            for (int j = 1; j < roomTileCount_Y * multiply.y - 1; j++)
            {
                if ((i == 1 && j == 1) == false)
                {
                    if ((i == 1 && j == roomTileCount_Y * multiply.y - 2) == false)
                    {
                        if ((i == roomTileCount_X * multiply.x - 2 && j == 1) == false)
                        {
                            if ((i == roomTileCount_X * multiply.x - 2 && j == roomTileCount_Y * multiply.y - 2) ==
                                false)
                            {
                                Vector3Int tilePosition = new Vector3Int(i, j, 0);
                                floorTilemap.SetTile(tilePosition, defaultFloorTile);
                            }
                        }
                    }
                }
            }
        }

        // Every cell in the full bounds without floor gets both wall and roof, namely the outer
        // ring plus the four inner corners, so each cell ends up either floor or wall-and-roof.
        for (int i = 0; i < roomTileCount_X * multiply.x; i++)
        {
            for (int j = 0; j < roomTileCount_Y * multiply.y; j++)
            {
                Vector3Int tilePosition = new Vector3Int(i, j, 0);
                TileBase checkTile = floorTilemap.GetTile(tilePosition);

                if (checkTile == null)
                {
                    wallTilemap.SetTile(tilePosition, defaultWallTile);
                    roofTilemap.SetTile(tilePosition, defaultRoofTile);
                }
            }
        }

        RefreshTileMap();

        return true;
    }

    /// <summary>
    /// Keeps the same either-floor-or-wall rule by clearing wall and roof where floor is placed; it
    /// does not check IsInitialize, so it needs CreateRoom first.
    /// </summary>
    public void SetTile_DefaultFloor(Vector2Int pos)
    {
        Vector3Int tilePosition = new Vector3Int(pos.x, pos.y, 0);

        floorTilemap.SetTile(tilePosition, defaultFloorTile);
        wallTilemap.SetTile(tilePosition, null);
        roofTilemap.SetTile(tilePosition, null);

        RefreshTileMap();
    }

    /// <summary>
    /// Mirror of SetTile_DefaultFloor: places wall and roof and clears the floor at that cell.
    /// </summary>
    public void SetTile_DefaultWall(Vector2Int pos)
    {
        Vector3Int tilePosition = new Vector3Int(pos.x, pos.y, 0);

        wallTilemap.SetTile(tilePosition, defaultWallTile);
        roofTilemap.SetTile(tilePosition, defaultRoofTile);
        floorTilemap.SetTile(tilePosition, null);

        RefreshTileMap();
    }

    public Tilemap[] GetTileMapArray()
    {
        Tilemap[] tempArray = new Tilemap[] { floorTilemap, wallTilemap, roofTilemap };
        return tempArray;
    }

    /// <summary>
    /// Refreshes all three tilemaps so rule tiles re-evaluate their neighbours after edits.
    /// </summary>
    public void RefreshTileMap()
    {
        if (IsInitialize == false) return;

        wallTilemap.RefreshAllTiles();
        roofTilemap.RefreshAllTiles();
        floorTilemap.RefreshAllTiles();

        // Toggling the collider off and on makes it regenerate from the refreshed tiles; the floor
        // and wall tilemaps must carry a TilemapCollider2D or this throws, and the roof is not
        // toggled.
        TilemapCollider2D tempCollider = floorTilemap.GetComponent<TilemapCollider2D>();
        tempCollider.enabled = false;
        tempCollider.enabled = true;

        tempCollider = wallTilemap.GetComponent<TilemapCollider2D>();
        tempCollider.enabled = false;
        tempCollider.enabled = true;
    }

    public void SetPassage(int index, bool set)
    {
        // Indices outside 0 to 7 are ignored silently.
        if (index < 0 || index > 7) return;
        showPassage[index] = set;
    }

    /// <summary>
    /// Callers must pass 0 to 7; anything else throws IndexOutOfRangeException.
    /// </summary>
    public bool GetPassage(int index)
    {
        return showPassage[index];
    }

    /// <summary>
    /// Packs the flags into a mask: slots 0 and 2 set give 1 + 4 = 5.
    /// </summary>
    public int GetPassage()
    {
        int result = 0;

        for (int i = 0; i < 8; i++)
        {
            if (showPassage[i] == true) result += Passage[i];
        }

        return result;
    }

    #endregion

    #region Import / Export XML

    public void ExportToXML(string path)
    {
    }

    /// <summary>
    /// Replaces the current room contents with the layout in the XML file at path, and needs
    /// CreateRoom to have run first so the tilemaps and object pool exist.
    /// </summary>
    public void ImportXML(string path)
    {
        if (IsInitialize == false)
        {
            Debug.LogError("초기화 되지 않았음");
            return;
        }

        PropDataPoolInitialize();
        TileListDataInitialize();

        floorTilemap.ClearAllTiles();
        wallTilemap.ClearAllTiles();
        roofTilemap.ClearAllTiles();

        // Same index-0 deletion loop as CreateRoom; passing true also permits destroying assets.
        for (int i = 0; i < objectPoolTransform.childCount; i++)
        {
            DestroyImmediate(objectPoolTransform.GetChild(i--).gameObject, true);
        }

        XDocument saveDocument;
        IEnumerable<XElement> saveData;

        saveDocument = XDocument.Load(path);
        saveData = saveDocument.Root.Elements();

        // Sets both fields so the inspector selection and the gizmos agree with the loaded type;
        // Enum.Parse throws if the Type text is not a member name.
        roomType = roomType_Cur = (EGridRoomType)System.Enum.Parse(typeof(EGridRoomType),
            saveDocument.Root.Attribute("Type").Value);

        int passage = int.Parse(saveDocument.Root.Attribute("Passage").Value);
        // Decodes the mask the same way GetPassage packs it: 5 sets slots 0 and 2 and clears the
        // rest.
        for (int i = 0; i < 8; i++)
        {
            showPassage[i] = (passage & Passage[i]) == Passage[i];
        }

        // GroupType is optional, and files without it load as NONE.
        XAttribute attribute = saveDocument.Root.Attribute("GroupType");
        ERandomSpawnGroup groupType = ERandomSpawnGroup.NONE;
        if (attribute != null)
        {
            groupType = (ERandomSpawnGroup)System.Enum.Parse(typeof(ERandomSpawnGroup), attribute.Value);
        }

        randomSpawnGroupType = groupType;

        // Each root child is a group whose name attribute selects how its own children are read:
        // "object" for props, anything else for tiles.
        foreach (var data in saveData)
        {
            string classification = data.Attribute("name").Value;

            foreach (var child in data.Elements())
            {
                if (classification.Equals("object"))
                {
                    string name = child.Attribute("id").Value;
                    // Positions are parsed with the invariant culture so decimal points read the
                    // same on every locale.
                    float x = float.Parse(child.Element("x").Value, CultureInfo.InvariantCulture);
                    float y = float.Parse(child.Element("y").Value, CultureInfo.InvariantCulture);

                    GameObject prefab = null;
                    // An unknown id is logged and that entry skipped rather than aborting the
                    // whole import.
                    if (propIDs.ContainsKey(name))
                        prefab = propIDs[name].propPrefab;
                    else
                        Debug.LogError($"불러오기 오류 : ID={name} 없음");

                    if (prefab == null) continue;
                    GameObject temp = Instantiate(prefab, new Vector2(x, y),
                        Quaternion.identity, objectPoolTransform);

                    if (temp == null) continue;
                    // Only props with an IXml component and an options element receive the saved
                    // options.
                    IXml tempIXml = temp.GetComponent<IXml>();
                    if (tempIXml == null) continue;
                    var options = child.Element("options");
                    if (options == null) continue;
                    tempIXml.Import(options);
                }
                else
                {
                    // Tile entries carry an index attribute and integer x and y elements.
                    int index = int.Parse(child.Attribute("index").Value);
                    int x = int.Parse(child.Element("x").Value);
                    int y = int.Parse(child.Element("y").Value);
                    Vector3Int tilePosition = new Vector3Int(x, y, 0);
                    TileBase tempTile = null;

                    if (tempTile == null) continue;

                    // Group names other than floor, roof and wall are skipped.
                    if (classification.Equals("floor")) floorTilemap.SetTile(tilePosition, tempTile);
                    else if (classification.Equals("roof")) roofTilemap.SetTile(tilePosition, tempTile);
                    else if (classification.Equals("wall")) wallTilemap.SetTile(tilePosition, tempTile);
                }
            }
        }

        // Refreshed once after all entries are placed, rather than per tile.
        RefreshTileMap();
    }

    public void ChangeOldXMLData(string path)
    {
    }

    #endregion

    /// <summary>
    /// Renames the first Grid found on this object or its children, and does nothing if there is
    /// none.
    /// </summary>
    public void SetName(string name)
    {
        Grid grid = this.transform.GetComponentInChildren<Grid>();
        if (grid == null) return;
        grid.name = name;
    }
}
