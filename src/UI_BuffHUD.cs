using UnityEngine;

/// <summary>
/// Icon of a buff in the player's buff HUD (<see cref="UI_PlayerBuffHUD"/> keeps one per buff).
/// </summary>
public class UI_BuffHUD : MonoBehaviour
{
}
