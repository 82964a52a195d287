using Mirror;
using UnityEngine;

public class DropItemOnDie : MonoBehaviour
{
}
