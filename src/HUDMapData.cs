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
}
