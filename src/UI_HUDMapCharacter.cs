using UnityEngine;

/// <summary>
/// Marker of a character on the HUD minimap; the viewer keeps it over its character.
/// </summary>
public class UI_HUDMapCharacter : MonoBehaviour
{
    public RectTransform rectTransform => transform as RectTransform;
}
