/*
 * The four room corners, upper pair first, numbered 0 to 3.
 */
using UnityEngine;

public enum ERoomCornerType
{
    UpLeft = 0,
    UpRight,
    DownLeft,
    DownRight,
}
