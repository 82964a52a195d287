/*
 * Weapon fire kinds: Melee at 0, or Bullet.
 */
using UnityEngine;

public enum EWeaponFireType
{
    Melee = 0,
    Bullet,
}
