using UnityEngine;

/// <summary>
/// A room placed on a library floor: its preset, its bottom-left tile position, the room it
/// branches from (null for the entrance) and how many rooms lie between it and the entrance.
/// </summary>
public class LibraryFloorRoomInstance
{
    public LibraryFloorMetadataBaker.RoomMetadata Metadata { get; }

    public Vector2Int pos;
    public int id;
    public int roomLevel;
    public LibraryFloorRoomInstance parent;
    public bool isRevealedOnServer;
    /// <summary>The monsters the room's spawner fights (null for a room without monsters).</summary>
    public MonsterSpawnPhases SpawnPhases { get; private set; }

    public LibraryFloorRoomInstance(LibraryFloorMetadataBaker.RoomMetadata metadata)
    {
        Metadata = metadata;
    }

    public void SetMonsterSpawnData(MonsterSpawnPhases spawnPhases)
    {
        SpawnPhases = spawnPhases;
    }

    /// <summary>Size in tiles.</summary>
    public Vector2Int Size => Metadata != null ? Metadata.size : Vector2Int.one;

    /// <summary>Where a map teleport lands, from the room's bottom left: its middle.</summary>
    public Vector2 TeleportPoint => (Vector2)Size * 0.5f;
}
