/*
 * Passage directions clockwise from Up at 0; None is -1, outside that range.
 */
using UnityEngine;

public enum EGridRoomPassageDir
{
    None = -1,
    Up = 0,
    Right = 1,
    Down = 2,
    Left = 3,
}
