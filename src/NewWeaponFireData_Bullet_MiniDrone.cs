/*
 * Adds nothing to NewWeaponFireData, so its attacks only apply the dash.
 */
using Mirror;
using UnityEngine;

public class NewWeaponFireData_Bullet_MiniDrone : NewWeaponFireData
{
}
