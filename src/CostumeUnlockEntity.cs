using UnityEngine;

public class CostumeUnlockEntity : MonoBehaviour
{
}
