/*
 * Weapon secondary functions from Reload at 0; None is -1.
 */
using UnityEngine;

public enum EWeaponSecondFunctionType
{
    None = -1,
    Reload = 0,
    ChargeAttack,
    Block,
}
