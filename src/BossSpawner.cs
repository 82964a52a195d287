using Mirror;
using UnityEngine;

public class BossSpawner : NetworkBehaviour
{
}
