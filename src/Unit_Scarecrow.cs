/*
 * Declares a unit avatar type that adds no members to its UnitAvatar base.
 */
using UnityEngine;


public class Unit_Scarecrow : UnitAvatar
{
}
