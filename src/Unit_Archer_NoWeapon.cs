/*
 * Adds nothing to UnitAvatar and behaves exactly like it.
 */
using UnityEngine;

public class Unit_Archer_NoWeapon : UnitAvatar
{

}
