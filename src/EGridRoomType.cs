/*
 * Grid room types with explicit values, ONE at 0 through FOUR at 3.
 */
using UnityEngine;

public enum EGridRoomType
{
    ONE = 0,
    TWO_H = 1,
    TWO_V = 2,
    FOUR = 3,
}
