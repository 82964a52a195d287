using Mirror;
using UnityEngine;

public class Unit_Askard_Chapter2 : UnitAvatar
{
}
