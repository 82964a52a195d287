/*
 * Weapon types from SwordAndShield at 0 to Golem at 6.
 */
using UnityEngine;

public enum EWeaponType
{
    SwordAndShield = 0,
    GreatSword,
    Dagger,
    Crossbow,
    Staff,
    Katana,
    Golem,
}
