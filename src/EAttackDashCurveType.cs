/*
 * Speed curve for an attack dash: decelerating or uniform.
 */
using UnityEngine;

public enum EAttackDashCurveType
{
    Deceleration,
    Uniform,
}
