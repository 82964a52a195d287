using Mirror;
using UnityEngine;

public class Unit_CrystalDemon : UnitAvatar
{
}
