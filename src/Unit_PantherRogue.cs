using Mirror;
using UnityEngine;

public class Unit_PantherRogue : UnitAvatar
{
}
