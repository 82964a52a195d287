using UnityEngine;

/// <summary>
/// A room (or, without metadata, a corridor cell) placed on a grid floor: its preset, its cell
/// position and size in cells, the bit mask of its open passages (TileFloorGenerator.Passage), its
/// world rectangle and its distance in rooms from the entrance.
/// </summary>
public class TileBasedRoomInstance
{
    public ProceduralFloorMetadataBaker.TestRoomMetadata Metadata => metadata;
    private ProceduralFloorMetadataBaker.TestRoomMetadata metadata;

    public Vector2Int pos;
    public Vector2Int size = Vector2Int.one;
    public int passage;
    public Vector2 bottomLeft;
    public Vector2 topRight;
    public int id;
    public int roomLevel;
    public bool isRevealedOnServer;

    public TileBasedRoomInstance(ProceduralFloorMetadataBaker.TestRoomMetadata metadata)
    {
        this.metadata = metadata;
    }

    /// <summary>A corridor gets its preset once the floor picks one that fits its passages.</summary>
    public void SetMetadata(ProceduralFloorMetadataBaker.TestRoomMetadata metadata)
    {
        this.metadata = metadata;
    }

    /// <summary>Where a map teleport lands in the room, from its bottom left: the middle of the room.</summary>
    public Vector2 TeleportPoint => new Vector2(size.x * GridDungeonGenerator.TileLengthX, size.y * GridDungeonGenerator.TileLengthY) * 0.5f;
}
