using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Base of the floors drawn on tilemaps (procedural, fixed and library floors). It owns the
/// tilemaps, draws tiles (a wall tile brings its roof tile along), places room props by id and keeps
/// the battle zones and enemy spawners those props bring. Size and Center follow the drawn ground.
/// Passage[i] is the bit of a room's passage mask for passage i; PassageReverse[i] clears it.
/// </summary>
public abstract class TileFloorGenerator : FloorGenerator
{
    public static readonly int[] Passage = Enumerable.Range(0, 8).Select(i => 1 << i).ToArray();
    public static readonly int[] PassageReverse = Passage.Select(p => ~p).ToArray();

    [Header("Tilemaps")]
    public Tilemap ground;
    public Tilemap upperGround;
    public Tilemap wall;
    public Tilemap roof;
    public Tilemap cliff;
    public Tilemap cliffBackground;
    /// <summary>Invisible blocking tiles (see SetCliffCollider).</summary>
    public Tilemap cliffCollider;

    [Header("Default Tiles")]
    public TileBase defaultGroundTile;
    public TileBase defaultOutlineWallTile;
    public TileBase defaultOutlineRoofTile;
    public TileBase cliffColliderTile;
    /// <summary>Empty cells around the rooms block movement like a cliff.</summary>
    public bool useTransCliffTile;

    [Header("Hidden Room")]
    public EHiddenRoomTileType hiddenRoomTileType = EHiddenRoomTileType.None;

    [Header("Props")]
    public List<BattleZone> allBattleZones = new();
    public List<CommonEnemySpawner> allEnemySpawners = new();

    private bool hasBounds;
    private Vector3Int boundsMin, boundsMax;

    public override Vector2 Size => hasBounds ? (Vector2)(Vector3)(boundsMax - boundsMin + Vector3Int.one) : Vector2.zero;
    public override Vector2 Center => hasBounds ? ((Vector2)(Vector3)boundsMin + (Vector2)(Vector3)(boundsMax + Vector3Int.one)) * 0.5f : Vector2.zero;

    protected override void Awake()
    {
        base.Awake();
        allBattleZones.AddRange(GetComponentsInChildren<BattleZone>(true).Where(z => !allBattleZones.Contains(z)));
        allEnemySpawners.AddRange(GetComponentsInChildren<CommonEnemySpawner>(true).Where(s => !allEnemySpawners.Contains(s)));
    }

    private void Grow(Vector3Int pos)
    {
        if (!hasBounds)
        {
            hasBounds = true;
            boundsMin = boundsMax = pos;
            return;
        }
        boundsMin = new Vector3Int(Mathf.Min(boundsMin.x, pos.x), Mathf.Min(boundsMin.y, pos.y), 0);
        boundsMax = new Vector3Int(Mathf.Max(boundsMax.x, pos.x), Mathf.Max(boundsMax.y, pos.y), 0);
    }

    public void SetGroundTile(Vector3Int pos, TileBase tile)
    {
        ground.SetTile(pos, tile);
        if (tile) Grow(pos);
    }

    public void SetUpperGroundTile(Vector3Int pos, TileBase tile)
    {
        if (!upperGround) return;
        upperGround.SetTile(pos, tile);
        if (tile) Grow(pos);
    }

    /// <summary>Sets the wall and the roof that belongs to that wall tile (none for an unknown tile).</summary>
    public void SetWallTile(Vector3Int pos, TileBase tile)
    {
        wall.SetTile(pos, tile);
        if (roof)
        {
            var entity = TileDatabase.FindWallTile(tile);
            roof.SetTile(pos, entity ? entity.roofTile : null);
        }
        if (tile) Grow(pos);
    }

    public void SetCliffTile(Vector3Int pos, TileBase tile)
    {
        if (!cliff) return;
        cliff.SetTile(pos, tile);
        if (tile) Grow(pos);
    }

    public void SetCliffCollider(Vector3Int pos, bool on)
    {
        if (!cliffCollider) return;
        cliffCollider.SetTile(pos, on ? cliffColliderTile : null);
    }

    /// <summary>
    /// Places the prop at the position. Networked props are made and spawned by the server only
    /// (null elsewhere) and are removed with the floor; others are made on every peer as a child of
    /// the floor. The prop gets the random id, its options and this floor; its battle zones and
    /// enemy spawners join the floor's lists.
    /// </summary>
    public GameObject CreateProp(int randomId, PropEntity prop, Vector3 position, Vector3 scale, XElement options = null)
    {
        if (!prop || !prop.propPrefab) return null;
        bool networked = prop.propPrefab.GetComponent<NetworkIdentity>() != null;
        if (networked && !isServer) return null;

        GameObject obj = networked
            ? Instantiate(prop.propPrefab, position, Quaternion.identity)
            : Instantiate(prop.propPrefab, position, Quaternion.identity, transform);
        obj.transform.localScale = scale;

        foreach (var random in obj.GetComponents<IRandomID>()) random.SetRandomID(randomId);
        if (options != null)
        {
            foreach (var xml in obj.GetComponents<IXml>()) xml.Import(options);
        }
        foreach (var floorProp in obj.GetComponentsInChildren<IFloorProp>(true)) floorProp.SetFloorGeneratorServer(this);
        allBattleZones.AddRange(obj.GetComponentsInChildren<BattleZone>(true));
        allEnemySpawners.AddRange(obj.GetComponentsInChildren<CommonEnemySpawner>(true));
        if (obj.TryGetComponent(out AreaSpawnPointProp spawnPoint)) spawnPoints.Add(spawnPoint);

        if (networked)
        {
            NetworkServer.Spawn(obj);
            floorRelatedNetworkObjects.Add(obj);
        }
        return obj;
    }

    /// <summary>Removes a prop made by CreateProp (a networked one through the server).</summary>
    public void DestroyProp(GameObject prop)
    {
        if (!prop) return;
        allBattleZones.RemoveAll(z => !z || z.transform.IsChildOf(prop.transform));
        allEnemySpawners.RemoveAll(s => !s || s.transform.IsChildOf(prop.transform));
        if (prop.TryGetComponent(out AreaSpawnPointProp spawnPoint)) spawnPoints.Remove(spawnPoint);

        if (prop.GetComponent<NetworkIdentity>() && NetworkServer.active)
        {
            floorRelatedNetworkObjects.Remove(prop);
            NetworkServer.Destroy(prop);
        }
        else
        {
            Destroy(prop);
        }
    }
}
