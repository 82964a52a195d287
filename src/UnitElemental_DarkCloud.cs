using Mirror;
using UnityEngine;

public class UnitElemental_DarkCloud : NetworkBehaviour
{
}
