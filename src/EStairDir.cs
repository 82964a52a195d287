/*
 * Stair direction: Up at 0, Down at 1.
 */
using UnityEngine;

public enum EStairDir
{
    Up = 0,
    Down 
}
