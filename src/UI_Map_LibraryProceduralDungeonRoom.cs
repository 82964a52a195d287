using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Map icon of a room of a library floor: shown once the room is revealed.
/// </summary>
public class UI_Map_LibraryProceduralDungeonRoom : UI_Map.RoomIcon
{
    /// <summary>
    /// Call after <see cref="UI_Map.RoomIcon.SetRect"/>, whose min is the room's world bottom left.
    /// </summary>
    public void Connect(LibraryFloorRoomInstance room, List<LibraryFloorGenerator.PassageData> passages)
    {
        revealKeys.Clear();
        // The library floor marks a revealed room under its world bottom left plus (1, 1).
        revealKeys.Add(WorldRect.min + Vector2.one);
    }
}
