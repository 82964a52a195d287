using Mirror;
using UnityEngine;

public class Unit_LibraryGuard : UnitAvatar
{
}
