/*
 * Adds nothing, so it behaves exactly like the block-and-sweep sub-action.
 */
using UnityEngine;

public class WeaponSkillSubAction_BlockAndSweep_FireBullet : WeaponSkillSubAction_BlockAndSweep
{
    
}
