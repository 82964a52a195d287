using Mirror;
using UnityEngine;

public class HPOrb : NetworkBehaviour
{
}
