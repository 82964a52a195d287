using Mirror;
using UnityEngine;

public class Unit_RootDemonPart : UnitAvatar
{
}
