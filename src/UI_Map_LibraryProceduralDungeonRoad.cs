using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Map icon of a passage between two rooms of a library floor: shown once one of the two rooms is
/// revealed, a hidden passage only once both are.
/// </summary>
public class UI_Map_LibraryProceduralDungeonRoad : UI_Map.RoomIcon
{
    public LibraryFloorGenerator.PassageData Passage { get; private set; }

    /// <summary>
    /// Call after <see cref="UI_Map.RoomIcon.SetRect"/>, whose teleport point is the parent room's
    /// world bottom left.
    /// </summary>
    public void Connect(LibraryFloorGenerator.PassageData passage)
    {
        Passage = passage;
        revealKeys.Clear();

        // World position of the floor: the parent room's world corner less its floor position.
        Vector2 floorPosition = TeleportPoint - (Vector2)passage.parent.pos;
        revealKeys.Add(floorPosition + passage.parent.pos + Vector2.one);
        if (passage.connect != null)
            revealKeys.Add(floorPosition + passage.connect.pos + Vector2.one);
    }

    public override bool IsRevealed(IReadOnlyDictionary<Vector2, bool> revealedAreas)
    {
        if (Passage == null || !Passage.isHiddenPassage)
            return base.IsRevealed(revealedAreas);

        foreach (Vector2 key in revealKeys)
        {
            if (!revealedAreas.TryGetValue(key, out bool revealed) || !revealed)
                return false;
        }

        return true;
    }
}
