/*
 * Spawn phase clear condition: CLEAR at 0, or FEWREMAINING.
 */
using UnityEngine;

public enum SpawnPhaseClearType
{
    CLEAR = 0,
    FEWREMAINING
}
