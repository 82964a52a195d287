/*
 * Chooses scaled or unscaled time for 2D animator frame movement.
 */
using UnityEngine;

public enum EAnimator2DFrameMoveType
{
    SCALED,
    UNSCALED
}
