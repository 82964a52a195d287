using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marker of a character on the HUD minimap; the viewer keeps it over its character.
/// </summary>
public class UI_HUDMapCharacter : MonoBehaviour
{
    public Image markerImage;

    public RectTransform rectTransform => transform as RectTransform;
}
