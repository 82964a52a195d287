using Mirror;
using UnityEngine;

public class Unit_KnightDemon : UnitAvatar
{
}
