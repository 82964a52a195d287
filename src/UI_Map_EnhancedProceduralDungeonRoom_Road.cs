using UnityEngine;

/// <summary>
/// Map icon of a corridor cell of a grid floor: shown once the corridor is revealed (corridors
/// are revealed like rooms).
/// </summary>
public class UI_Map_EnhancedProceduralDungeonRoom_Road : UI_Map.RoomIcon
{
    public void Connect(TileBasedRoomInstance road)
    {
        revealKeys.Clear();
        revealKeys.Add(road.bottomLeft + Vector2.one);
    }
}
