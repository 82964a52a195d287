/*
 * Item types with Misc at 0, the value of an unset field.
 */
using UnityEngine;

public enum EItemType
{
    Misc = 0,

    ThrowingWeapon,
    Potion,
    Food,
    Scroll,
    Charm,
    StoneTablet,
    Identifiable,
}
