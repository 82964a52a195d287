using Mirror;
using UnityEngine;

public class Unit_ArmadilloGolem : UnitAvatar
{
}
