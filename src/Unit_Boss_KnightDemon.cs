using Mirror;
using UnityEngine;

public class Unit_Boss_KnightDemon : UnitAvatar
{
}
