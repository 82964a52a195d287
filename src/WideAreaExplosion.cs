using Mirror;
using UnityEngine;

public class WideAreaExplosion : MonoBehaviour
{
}
