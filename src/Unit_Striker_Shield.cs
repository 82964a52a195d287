/*
 * Unit with no behaviour of its own beyond what UnitAvatar provides.
 */
using UnityEngine;

public class Unit_Striker_Shield : UnitAvatar
{
}
