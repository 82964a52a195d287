using Mirror;
using UnityEngine;

public class Unit_LibraryGhost_Melee : UnitAvatar
{
}
