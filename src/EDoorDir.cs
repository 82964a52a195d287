/*
 * Door sides clockwise from TOP at 0 through LEFT at 3.
 */
using UnityEngine;

public enum EDoorDir
{
    TOP = 0,
    RIGHT  = 1 ,
    BOTTOM  = 2,
    LEFT  = 3,
}
