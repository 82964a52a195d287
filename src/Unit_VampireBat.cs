using Mirror;
using UnityEngine;

public class Unit_VampireBat : UnitAvatar
{
}
