/*
 * Effectiveness levels: Weak is 0, so the neutral None is 1.
 */
using UnityEngine;

public enum EEffectivenessType
{
    Weak= 0,
    None,
    Effective,
}
