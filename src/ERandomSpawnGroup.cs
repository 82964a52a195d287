/*
 * Spawn groups A to D take 0 to 3; NONE comes last, at 4.
 */
using UnityEngine;

public enum ERandomSpawnGroup
{
    A = 0, 
    B, 
    C, 
    D, 
    NONE
}
