/*
 * Looping effect kinds: a sprite effect at 0, or elemental particles.
 */
using UnityEngine;

public enum ELoopFxType
{
    SpriteFx = 0,
    ElementalParticle,
}
