/*
 * Builds and edits a room preset made of three tilemap layers (floor, wall, roof) plus an
 * "Objects" container of placed props, and saves or loads it as XML. CreateBigRoom must run first:
 * it sets the tilemap references that IsInitialize, RefreshTileMap, ExportToXML and ImportXML
 * depend on. The size fields hold a pending size and an applied size. OnDrawGizmos draws the
 * applied size, and also the pending size when the two differ. ChangeOldXMLData rewrites a file
 * from a "ground"/"wall" layout into the floor/wall/roof/object layout that ImportXML reads.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BigRoomPresetEditor : MonoBehaviour
{
    /// <summary>
    /// Pending half-extents in cells. The room spans from -bigRoomSizeX to bigRoomSizeX, so a value
    /// of 20 gives a room 40 cells wide.
    /// </summary>
    public int bigRoomSizeX = 20;
    public int bigRoomSizeY = 15;
    /// <summary>
    /// Half-extents currently applied to the tilemaps. They are copied from the pending values by
    /// CreateBigRoom, ChangeRoomSize and ImportXML, and IsChange compares the two pairs.
    /// </summary>
    public int bigRoomSizeX_Cur = 20;
    public int bigRoomSizeY_Cur = 15;


    /// <summary>
    /// Must have floor, wall and roof Tilemaps as its children 0, 1 and 2 in that order, because
    /// CreateBigRoom reads them by index.
    /// </summary>
    public GameObject originPrefab;
    public TileBase defaultFloorTile;
    public TileBase defaultWallTile;
    public TileBase defaultRoofTile;

    /// <summary>
    /// These are set only in CreateBigRoom. They stay null until it runs, which keeps IsInitialize
    /// false.
    /// </summary>
    Tilemap floorTilemap;
    Tilemap wallTilemap;
    Tilemap roofTilemap;
    Transform objectPoolTransform;

    //Data Pool
    [Header("통맵")]
    public Sprite groundSprite;


    /// <summary>
    /// Maps each PropEntity id to its entity so that ImportXML can turn an object's "id" attribute
    /// into a prefab.
    /// </summary>
    private Dictionary<string, PropEntity> propIDs;
    public void PropDataPoolInitialize()
    {
        // A new dictionary is built on each call. Dictionary.Add throws if two loaded PropEntity
        // assets share an id.
        propIDs = new Dictionary<string, PropEntity>();
        foreach (PropEntity entity in Resources.LoadAll<PropEntity>("DungeonProp"))
        {
            propIDs.Add(entity.id, entity);
        }
    }

    private int FindIdByData(TileBase tile)
    {
        return -1;
    }

    private TileBase FindDataById(int id)
    {
        return null;
    }

    /// <summary>
    /// 타일맵 프리셋을 담고 있는 모든 오브젝트가 에디터상에서 편집할 수 있도록 하는 게터, 내부 작동 관련 기능 구현 시 반드시 사용
    /// </summary>
    /// <returns></returns>
    public Transform GetObjectPoolTransform()
    {
        return objectPoolTransform;
    }

    /// <summary>
    /// 각 참조 값을 초기화 했는지에 대한 게터
    /// </summary>
    public bool IsInitialize
    {
        get => floorTilemap != null && wallTilemap != null && roofTilemap != null;
    }

    /// <summary>
    /// 변경 사항이 있는지에 대한 게터
    /// </summary>
    public bool IsChange
    {
        get => (bigRoomSizeX != bigRoomSizeX_Cur || bigRoomSizeY != bigRoomSizeY_Cur);
    }

    private void OnDrawGizmos()
    {
        // Skipped until CreateBigRoom has run.
        if (!IsInitialize) return;

        // Half-extents are doubled to full sizes centred on the transform: 20 by 15 gives a 40 by
        // 30 box.
        Vector2 cur = new Vector2(bigRoomSizeX * 2, bigRoomSizeY * 2);
        Vector2 appliedSize = new Vector2(bigRoomSizeX_Cur * 2, bigRoomSizeY_Cur * 2);
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(transform.position, appliedSize * 0.99999f);
        // The magenta box appears only while the pending size differs from the applied one, which
        // is the same condition IsChange tests.
        if ((appliedSize - cur).magnitude >= Mathf.Epsilon)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireCube(transform.position, cur * 0.99999f);
        }
    }

    public bool FindRoomFromChild()
    {
        return false;
    }

    /// <summary>
    /// 새로운 빅방을 생성
    /// </summary>
    public bool CreateBigRoom()
    {
        // GetChild(i--) sends i back to -1 after each removal, and the loop's i++ returns it to 0.
        // So child 0 is destroyed repeatedly until childCount reaches 0.
        for (int i = 0; i < transform.childCount; i++)
        {
            DestroyImmediate(transform.GetChild(i--).gameObject, true);
        }

        // The container is parented before the room is instantiated, so it becomes child 0 and the
        // room prefab becomes child 1.
        GameObject emptyPrefab = new GameObject("Objects");
        emptyPrefab.transform.parent = transform;
        objectPoolTransform = emptyPrefab.transform;

        GameObject room = Instantiate(originPrefab, transform);
        floorTilemap = room.transform.GetChild(0).GetComponent<Tilemap>();
        wallTilemap = room.transform.GetChild(1).GetComponent<Tilemap>();
        roofTilemap = room.transform.GetChild(2).GetComponent<Tilemap>();

        // The upper bound is exclusive, so the floor covers x from -20 to 19 and y from -15 to 14
        // for sizes 20 and 15.
        for (int x = -bigRoomSizeX; x < bigRoomSizeX; x++)
        {
            for (int y = -bigRoomSizeY; y < bigRoomSizeY; y++)
            {
                var pos = new Vector3Int(x, y, 0);
                floorTilemap.SetTile(pos, defaultFloorTile);
            }
        }

        bigRoomSizeX_Cur = bigRoomSizeX;
        bigRoomSizeY_Cur = bigRoomSizeY;
        RefreshTileMap();
        return true;
    }

    /// <summary>
    /// 터일 방 크기 변경점 적용
    /// </summary>
    public void ChangeRoomSize()
    {
        // Only records the pending size as applied. No tiles are added or removed here.
        bigRoomSizeX_Cur = bigRoomSizeX;
        bigRoomSizeY_Cur = bigRoomSizeY;
    }

    /// <summary>
    /// 매개변수 위치에 기본 바닥 타일을 생성
    /// </summary>
    /// <param name="pos">타일 위치</param>
    public void SetTile_DefaultFloor(Vector2Int pos)
    {
        var p = (Vector3Int)pos;
        floorTilemap.SetTile(p, defaultFloorTile);
        // Clearing wall and roof leaves the cell with only a floor tile, which is the mirror image
        // of SetTile_DefaultWall.
        wallTilemap.SetTile(p, null);
        roofTilemap.SetTile(p, null);

        // Every single-cell edit refreshes all three tilemaps and both colliders.
        RefreshTileMap();
    }

    /// <summary>
    /// 매개변수 위치에 기본 벽 타일을 생성
    /// </summary>
    /// <param name="pos">타일 위치</param>
    public void SetTile_DefaultWall(Vector2Int pos)
    {
        var p = (Vector3Int)pos;
        // A wall cell always gets a roof tile at the same position, and its floor is removed.
        wallTilemap.SetTile(p, defaultWallTile);
        roofTilemap.SetTile(p, defaultRoofTile);
        floorTilemap.SetTile(p, null);

        RefreshTileMap();
    }

    /// <summary>
    /// 방의 타일맵 3개 모두 배열에 담아서 리턴
    /// </summary>
    /// <returns></returns>
    public Tilemap[] GetTileMapArray()
    {
        // Order is floor, wall, roof. The entries are null before CreateBigRoom.
        return new Tilemap[] { floorTilemap, wallTilemap, roofTilemap };
    }

    /// <summary>
    /// 새로운 타일이 생성되었다는 사실을 갱신시킴
    /// </summary>
    public void RefreshTileMap()
    {
        if (!IsInitialize) return;

        //마우스 드로잉 관련 에러인지는 알 수 없으나, 타일맵 프리픽을 찍은 후 즉시 콜라이더를 갱신하지 않으면 수집 오브젝트 상호 작용시 에러가 발생함
        wallTilemap.RefreshAllTiles();
        roofTilemap.RefreshAllTiles();
        floorTilemap.RefreshAllTiles();

        //콜라이더 새로 고침
        var floorCollider = floorTilemap.GetComponent<TilemapCollider2D>();
        floorCollider.enabled = false;
        floorCollider.enabled = true;

        var wallCollider = wallTilemap.GetComponent<TilemapCollider2D>();
        wallCollider.enabled = false;
        wallCollider.enabled = true;
        //바닥 타일맵 갱신시 프리팹으로 놓은 타일의 바닥여부에 대한 판별만 갱신되기 때문에 발생한 콜라이더 갱신 현상
    }

    /// <summary>
    /// XML 문서화
    /// </summary>
    /// <param name="path">저장 경로</param>
    public void ExportToXML(string path)
    {
        if (!IsInitialize)
        {
            Debug.LogError("초기화 되지 않았음");
            return;
        }

        // Output layout: a Room element with x and y attributes, holding Layer elements named
        // floor, wall, roof and object. Each tile is a TileData element with an "index" attribute
        // and x and y child elements, which is the same shape ImportXML parses.
        System.Xml.Linq.XDocument Doc = new System.Xml.Linq.XDocument(new System.Xml.Linq.XDeclaration("1.0", "UTF-16", null));

        System.Xml.Linq.XElement root = new System.Xml.Linq.XElement("Room", new XAttribute("x", bigRoomSizeX_Cur.ToString()), new XAttribute("y", bigRoomSizeY_Cur.ToString()));
        Doc.Add(root);

        XElement floorLayer = new System.Xml.Linq.XElement("Layer", new XAttribute("name", "floor"));
        XElement tileData;

        root.Add(floorLayer);

        // Both bounds are inclusive, so this scans one more column and row on the positive side
        // than CreateBigRoom fills.
        for (int x = -bigRoomSizeX_Cur; x <= bigRoomSizeX_Cur; x++)
        {
            for (int y = -bigRoomSizeY_Cur; y <= bigRoomSizeY_Cur; y++)
            {
                var pos = new Vector3Int(x, y, 0);
                var tile = floorTilemap.GetTile(pos);
                if (tile == null) continue;

                int data = FindIdByData(tile);
                // A tile is written only when FindIdByData gives an id other than -1. Other tiles
                // are left out of the file.
                if (data != -1)
                {
                    tileData = new System.Xml.Linq.XElement("TileData",
                        new XAttribute("index", data),
                        new XElement("x", pos.x.ToString()),
                        new XElement("y", pos.y.ToString())
                        );
                    floorLayer.Add(tileData);
                }
            }
        }

        XElement wallLayer = new System.Xml.Linq.XElement("Layer", new XAttribute("name", "wall"));
        root.Add(wallLayer);
        for (int x = -bigRoomSizeX_Cur; x <= bigRoomSizeX_Cur; x++)
        {
            for (int y = -bigRoomSizeY_Cur; y <= bigRoomSizeY_Cur; y++)
            {
                var pos = new Vector3Int(x, y, 0);
                var tile = wallTilemap.GetTile(pos);
                if (tile == null) continue;

                int data = FindIdByData(tile);
                if (data != -1)
                {
                    tileData = new System.Xml.Linq.XElement("TileData",
                        new XAttribute("index", data),
                        new XElement("x", pos.x.ToString()),
                        new XElement("y", pos.y.ToString())
                        );
                    wallLayer.Add(tileData);
                }
            }
        }

        XElement roofLayer = new System.Xml.Linq.XElement("Layer", new XAttribute("name", "roof"));
        root.Add(roofLayer);
        for (int x = -bigRoomSizeX_Cur; x <= bigRoomSizeX_Cur; x++)
        {
            for (int y = -bigRoomSizeY_Cur; y <= bigRoomSizeY_Cur; y++)
            {
                var pos = new Vector3Int(x, y, 0);
                var tile = roofTilemap.GetTile(pos);
                if (tile == null) continue;

                int data = FindIdByData(tile);
                if (data != -1)
                {
                    tileData = new System.Xml.Linq.XElement("TileData",
                        new XAttribute("index", data),
                        new XElement("x", pos.x.ToString()),
                        new XElement("y", pos.y.ToString())
                        );
                    roofLayer.Add(tileData);
                }
            }
        }

        XElement objectLayer = new System.Xml.Linq.XElement("Layer", new XAttribute("name", "object"));
        root.Add(objectLayer);

        for (int i = 0; i < objectPoolTransform.childCount; i++)
        {
        }

        // Overwrites any existing file at path.
        Doc.Save(path);
    }

    /// <summary>
    /// XML 파일 열기
    /// </summary>
    /// <param name="path">로드할 XML 파일 경로</param>
    public void ImportXML(string path)
    {
        if (!IsInitialize)
        {
            Debug.LogError("초기화 되지 않았음");
            return;
        }


        // Rebuilds the prop lookup before any object element is resolved.
        PropDataPoolInitialize();
        // Clears the existing tiles and props first, so the loaded file replaces the room rather
        // than merging with it.
        floorTilemap.ClearAllTiles();
        wallTilemap.ClearAllTiles();
        roofTilemap.ClearAllTiles();

        for (int i = 0; i < objectPoolTransform.childCount; i++)
        {
            // Uses the same i-- pattern as CreateBigRoom, repeatedly destroying child 0 of the
            // object container.
            DestroyImmediate(objectPoolTransform.GetChild(i--).gameObject, true);
        }


        XDocument xDoc = LoadXmlSafely(path);

        var layer = xDoc.Root.Elements();

        // Sets both the pending and applied sizes, so IsChange is false right after a load. A
        // missing attribute throws a NullReferenceException, and a non-numeric value throws a
        // FormatException.
        bigRoomSizeX = bigRoomSizeX_Cur = int.Parse(xDoc.Root.Attribute("x").Value);
        bigRoomSizeY = bigRoomSizeY_Cur = int.Parse(xDoc.Root.Attribute("y").Value);

        foreach (var tileLayer in layer)
        {
            // Each Layer element must carry a name attribute. Tile layers with names other than
            // floor, wall or roof are read but place nothing.
            string layerName = tileLayer.Attribute("name").Value;
            foreach (var data in tileLayer.Elements())
            {
                if (!layerName.Equals("object"))
                {
                    int id = int.Parse(data.Attribute("index").Value);
                    int x = int.Parse(data.Element("x").Value);
                    int y = int.Parse(data.Element("y").Value);

                    Vector3Int pos = new Vector3Int(x, y, 0);
                    // Cells whose index FindDataById cannot resolve to a tile are skipped without
                    // an error.
                    TileBase tile = FindDataById(id);

                    if (tile == null) continue;
                    if (layerName.Equals("floor"))
                    {
                        floorTilemap.SetTile(pos, tile);
                    }
                    else if (layerName.Equals("roof"))
                    {
                        roofTilemap.SetTile(pos, tile);
                    }
                    else if (layerName.Equals("wall"))
                    {
                        wallTilemap.SetTile(pos, tile);
                    }
                }
                else
                {

                    string id = data.Attribute("id").Value;
                    // Prop coordinates are world-space floats parsed with the invariant culture,
                    // so "1.5" reads the same under any system locale.
                    float x = float.Parse(data.Element("x").Value, System.Globalization.CultureInfo.InvariantCulture);
                    float y = float.Parse(data.Element("y").Value, System.Globalization.CultureInfo.InvariantCulture);

                    GameObject prefab = null;
                    if (propIDs.ContainsKey(id))
                    {
                        prefab = propIDs[id].propPrefab;
                    }
                    else
                    {
                        Debug.LogError("불러오기 오류 : ID=" + id + " 없음");
                    }

                    // Unknown ids are logged and skipped, so one bad entry does not stop the rest
                    // of the import.
                    if (prefab == null) continue;

                    GameObject obj = Instantiate(prefab, new Vector2(x, y), Quaternion.identity, objectPoolTransform);

                    if (obj != null)
                    {
                        IXml xmlComponent = obj.GetComponent<IXml>();
                        if (xmlComponent != null)
                        {
                            // Only props with an IXml component receive their "options" element,
                            // and only when that element is present.
                            var ele = data.Element("options");
                            if (ele != null)
                                xmlComponent.Import(ele);
                        }
                    }
                }
            }

        }
        // Refreshes once at the end so the colliders match the loaded tiles.
        RefreshTileMap();
    }

    /// <summary>
    /// Reads a file whose tile layers are named "ground" and "wall" and whose tiles use a "data"
    /// attribute, then saves the converted form back to the same path. It does not check
    /// IsInitialize.
    /// </summary>
    public void ChangeOldXMLData(string path)
    {
        PropDataPoolInitialize();

        XDocument xDoc = LoadXmlSafely(path);

        var layer = xDoc.Root.Elements();
        int x2 = int.Parse(xDoc.Root.Attribute("x").Value);
        int y2 = int.Parse(xDoc.Root.Attribute("y").Value);

        List<Vector2Int> groundList = new List<Vector2Int>();
        List<Vector2Int> wallList = new List<Vector2Int>();
        List<XElement> objectList = new List<XElement>();

        foreach (var tileLayer in layer)
        {
            string layerName = tileLayer.Attribute("name").Value;
            foreach (var data in tileLayer.Elements())
            {
                if (!layerName.Equals("object"))
                {
                    uint type = uint.Parse(data.Attribute("data").Value);
                    int x = int.Parse(data.Element("x").Value);
                    int y = int.Parse(data.Element("y").Value);

                    Vector2Int pos = new Vector2Int(x, y);

                    if (layerName.Equals("ground"))
                    {
                        groundList.Add(pos);
                    }
                    else if (layerName.Equals("wall"))
                    {
                        wallList.Add(pos);
                    }
                }
                else
                {
                    objectList.Add(data);
                }

            }

        }

        // A cell listed as both ground and wall is kept as wall only. List.Remove drops just one
        // matching entry per wall position, so a ground position listed twice keeps one copy.
        foreach (Vector2Int pos in wallList)
        {
            if (groundList.Contains(pos)) groundList.Remove(pos);
        }


        XDocument save = new System.Xml.Linq.XDocument(new System.Xml.Linq.XDeclaration("1.0", "UTF-16", null));

        XElement root = new System.Xml.Linq.XElement("Room", new XAttribute("x", x2.ToString()), new XAttribute("y", y2.ToString()));
        save.Add(root);

        XElement floorLayer = new System.Xml.Linq.XElement("Layer", new XAttribute("name", "floor"));
        XElement tileData;


        root.Add(floorLayer);
        // Every converted floor cell gets the same index, the one looked up for defaultFloorTile.
        int id = FindIdByData(defaultFloorTile);
        foreach (Vector2Int pos in groundList)
        {

            tileData = new System.Xml.Linq.XElement("TileData",
                new XAttribute("index", id),
                new XElement("x", pos.x.ToString()),
                new XElement("y", pos.y.ToString())
                );
            floorLayer.Add(tileData);
        }

        XElement wallLayer = new System.Xml.Linq.XElement("Layer", new XAttribute("name", "wall"));
        root.Add(wallLayer);
        id = FindIdByData(defaultWallTile);
        foreach (Vector2Int pos in wallList)
        {

            tileData = new System.Xml.Linq.XElement("TileData",
                new XAttribute("index", id),
                new XElement("x", pos.x.ToString()),
                new XElement("y", pos.y.ToString())
                );
            wallLayer.Add(tileData);
        }

        XElement roofLayer = new System.Xml.Linq.XElement("Layer", new XAttribute("name", "roof"));
        root.Add(roofLayer);
        id = FindIdByData(defaultRoofTile);
        // Each wall position also produces a roof entry at the same cell, matching what
        // SetTile_DefaultWall does.
        foreach (Vector2Int pos in wallList)
        {
            tileData = new System.Xml.Linq.XElement("TileData",
                new XAttribute("index", id),
                new XElement("x", pos.x.ToString()),
                new XElement("y", pos.y.ToString())
                );
            roofLayer.Add(tileData);
        }

        XElement objectLayer = new System.Xml.Linq.XElement("Layer", new XAttribute("name", "object"));
        root.Add(objectLayer);

        // Object elements are copied over unchanged, so they must already use the id, x, y and
        // options shape that ImportXML expects.
        foreach (XElement ele in objectList)
        {
            objectLayer.Add(ele);
        }

        save.Save(path);
    }

    private static XDocument LoadXmlSafely(string path)
    {
        // Any document containing a DTD makes the reader throw an XmlException. With a null
        // resolver, no external resources are fetched.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using (XmlReader reader = XmlReader.Create(path, settings))
        {
            return XDocument.Load(reader);
        }
    }
}
