using UnityEngine;

public class DroppedInventory : MonoBehaviour
{
}
