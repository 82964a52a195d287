/*
 * Great sword variant with no code of its own; all its behaviour comes from Weapon_GreatSword.
 */
using UnityEngine;

public class Weapon_GreatSword_Tier3_B : Weapon_GreatSword
{
}
