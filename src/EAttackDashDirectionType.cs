/*
 * Whether an attack dash follows the aimed direction or the input direction.
 */
using UnityEngine;

public enum EAttackDashDirectionType
{
    AimedDirection = 0,
    InputDirection,
}
