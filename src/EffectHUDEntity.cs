using UnityEngine;

/// <summary>
/// An effect icon of the player HUD (buffs, debuffs, charm counters): its id and the prefab shown.
/// </summary>
[CreateAssetMenu(fileName = "New Effect HUD", menuName = "EffectHUD")]
public class EffectHUDEntity : ScriptableObject
{
    public string id = "";
    public GameObject hudPrefab;
}
