using UnityEngine;

/// <summary>
/// Map icon of a room of a grid floor (EnhancedProceduralFloorGenerator, FixedFloorGenerator):
/// shown once the room is revealed.
/// </summary>
public class UI_Map_EnhancedProceduralDungeonRoom_Room : UI_Map.RoomIcon
{
    public void Connect(TileBasedRoomInstance room)
    {
        revealKeys.Clear();
        // The floors mark a revealed room under its bottom left corner plus (1, 1).
        revealKeys.Add(room.bottomLeft + Vector2.one);
    }
}
