/*
 * Casting modes: a single shot at 0, or a charged cast.
 */
using UnityEngine;

public enum ECastingType
{
    SingleShot = 0,
    Charge,
}
