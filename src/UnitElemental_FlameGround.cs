using Mirror;
using UnityEngine;

public class UnitElemental_FlameGround : NetworkBehaviour
{
}
