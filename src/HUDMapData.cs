using UnityEngine;

/// <summary>
/// One area of a floor on the HUD minimap: its name, world rectangle and the texture drawn over
/// it (one texel per tile). Floors hand these to UI_HUDMapViewer.
/// </summary>
public class HUDMapData
{
    public string name;
    public Vector2 bottomLeft;
    public Vector2 topRight;
    public Texture2D sprite;
    /// <summary>Difficulty and index (in the stage's normal pool, -1 if none) of the monsters of the area.</summary>
    public int difficulty;
    public int monsterIdx = -1;
}
