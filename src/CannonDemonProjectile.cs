using Mirror;
using UnityEngine;

public class CannonDemonProjectile : MonoBehaviour
{
}
