using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One rail piece on a one-unit grid, with the sides it connects to. Railcars follow the pieces;
/// a rail switch rotates the open sides.
/// </summary>
public class Rail : MonoBehaviour
{
    public static readonly List<Rail> All = new();

    public bool hasUpRail;
    public bool hasDownRail;
    public bool hasLeftRail;
    public bool hasRightRail;

    private void OnEnable() => All.Add(this);
    private void OnDisable() => All.Remove(this);

    /// <summary>Whether the piece opens toward the unit direction (up, down, left or right).</summary>
    public bool HasRail(Vector2Int dir)
    {
        if (dir == Vector2Int.up) return hasUpRail;
        if (dir == Vector2Int.down) return hasDownRail;
        if (dir == Vector2Int.left) return hasLeftRail;
        if (dir == Vector2Int.right) return hasRightRail;
        return false;
    }

    /// <summary>The piece whose centre is at the position (within a quarter unit), or null.</summary>
    public static Rail Find(Vector2 position)
    {
        foreach (var rail in All)
        {
            if (rail && ((Vector2)rail.transform.position - position).sqrMagnitude < 0.0625f) return rail;
        }
        return null;
    }
}
