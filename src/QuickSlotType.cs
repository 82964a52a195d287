/*
 * Quick slot contents; Empty is 0, so a zero-initialized value reads as Empty.
 */
using UnityEngine;

public enum QuickSlotType
{
    Empty = 0,
    Magic,
    Active,
    Weapon_Basic,
    Weapon_Special,
    Weapon_Reload,
}
