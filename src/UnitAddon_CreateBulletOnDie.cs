using Mirror;
using UnityEngine;

public class UnitAddon_CreateBulletOnDie : MonoBehaviour
{
}
