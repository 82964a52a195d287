using Mirror;
using UnityEngine;

public class Unit_DeepCaveNpc : UnitAvatar
{
}
