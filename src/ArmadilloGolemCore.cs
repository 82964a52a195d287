using Mirror;
using UnityEngine;

public class ArmadilloGolemCore : NetworkBehaviour
{
}
