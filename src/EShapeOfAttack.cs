/*
 * Attack shape: Directional at 0, or aimed at a Point.
 */
using UnityEngine;

public enum EShapeOfAttack
{
    Directional = 0,
    Point,
}
