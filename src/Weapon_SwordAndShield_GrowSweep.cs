/*
 * Sword-and-shield variant with no code of its own; all its behaviour comes from
 * Weapon_SwordAndShield.
 */
using UnityEngine;

public class Weapon_SwordAndShield_GrowSweep : Weapon_SwordAndShield
{
}
