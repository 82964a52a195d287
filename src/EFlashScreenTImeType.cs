/*
 * Chooses scaled or unscaled time for screen flashes.
 */
using UnityEngine;

public enum EFlashScreenTImeType
{
    SCALED,
    UNSCALED
}
