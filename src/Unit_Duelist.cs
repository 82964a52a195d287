/*
 * Declares a UnitAvatar subclass that adds no members of its own.
 */
#region

using Mirror;
using UnityEngine;

#endregion

public class Unit_Duelist : UnitAvatar
{
}
