/*
 * Dagger variant with no code of its own; all its behaviour comes from Weapon_Dagger.
 */
using UnityEngine;

public class Weapon_Dagger_Tier3_C : Weapon_Dagger
{
}
