using UnityEngine;

/// <summary>
/// The items a unit left behind (UnitAvatar keeps a reference to it); holds nothing else yet.
/// </summary>
public class DroppedInventory : MonoBehaviour
{
}
