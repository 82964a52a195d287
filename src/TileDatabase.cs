/*
 * Builds five lookup dictionaries from the tile entities in Resources folder "Tile": ground and
 * wall/roof entities are keyed by both tile and id, cliff entities by id only. Every public lookup
 * first calls EnsureLoaded, then reads a single dictionary and returns null when the key is
 * absent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// The tile settings of the dungeon (Resources/Tile): ground tiles, wall/roof pairs and cliff
/// tiles, found by their tile or their id. Loaded on first use.
/// </summary>
public static class TileDatabase
{
    private static Dictionary<TileBase, GroundTileEntity> groundByTile;
    private static Dictionary<int, GroundTileEntity> groundById;
    private static Dictionary<TileBase, WallRoofTileEntity> wallByTile;
    private static Dictionary<int, WallRoofTileEntity> wallById;
    private static Dictionary<int, CliffTileEntity> cliffById;

    /// <summary>
    /// Each call builds fresh dictionaries, so calling it again reloads everything. Indexer
    /// assignment lets a later asset with the same id or tile replace an earlier one.
    /// </summary>
    public static void Initialize()
    {
        groundByTile = new Dictionary<TileBase, GroundTileEntity>();
        groundById = new Dictionary<int, GroundTileEntity>();
        wallByTile = new Dictionary<TileBase, WallRoofTileEntity>();
        wallById = new Dictionary<int, WallRoofTileEntity>();
        cliffById = new Dictionary<int, CliffTileEntity>();

        foreach (var entity in Resources.LoadAll<GroundTileEntity>("Tile"))
        {
            // An entity without a tile can still be found by id, but FindGroundTile never returns
            // it.
            if (entity.tile) groundByTile[entity.tile] = entity;
            groundById[entity.id] = entity;
        }
        foreach (var entity in Resources.LoadAll<WallRoofTileEntity>("Tile"))
        {
            if (entity.wallTile) wallByTile[entity.wallTile] = entity;
            wallById[entity.id] = entity;
        }
        foreach (var entity in Resources.LoadAll<CliffTileEntity>("Tile"))
        {
            cliffById[entity.id] = entity;
        }
    }

    private static void EnsureLoaded()
    {
        // Checking groundByTile alone is enough, because Initialize creates all five dictionaries
        // together.
        if (groundByTile == null) Initialize();
    }

    public static GroundTileEntity FindGroundTile(TileBase tile)
    {
        EnsureLoaded();
        // A null or destroyed tile returns null before TryGetValue, which would throw on a null
        // key.
        return tile && groundByTile.TryGetValue(tile, out var entity) ? entity : null;
    }

    public static GroundTileEntity GetGroundTile(int id)
    {
        EnsureLoaded();
        return groundById.TryGetValue(id, out var entity) ? entity : null;
    }

    public static WallRoofTileEntity FindWallTile(TileBase tile)
    {
        EnsureLoaded();
        return tile && wallByTile.TryGetValue(tile, out var entity) ? entity : null;
    }

    public static WallRoofTileEntity GetWallTile(int id)
    {
        EnsureLoaded();
        return wallById.TryGetValue(id, out var entity) ? entity : null;
    }

    public static CliffTileEntity GetCliffTile(int id)
    {
        EnsureLoaded();
        return cliffById.TryGetValue(id, out var entity) ? entity : null;
    }
}
