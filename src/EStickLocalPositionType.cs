/*
 * Attached local position mode: fixed at 0, or relative to body ratio.
 */
using UnityEngine;

public enum EStickLocalPositionType
{
    Fixed = 0,
    RelatedBodyRatio,
}
