using UnityEngine;

/// <summary>
/// A prop whose colliders change the walkable area (a door that opens...). UpdateAstarPath rescans
/// the A* graph over the bounds of its colliders.
/// </summary>
public class UpdateAstarProp : MonoBehaviour
{
    public float padding = 0.5f;

    public void UpdateAstarPath()
    {
        if (!AstarPath.active) return;
        foreach (var col in GetComponentsInChildren<Collider2D>(true))
        {
            var bounds = col.bounds;
            bounds.Expand(padding);
            AstarPath.active.UpdateGraphs(bounds);
        }
    }
}
