/*
 * Item colors Red, Green and Blue; None is 0.
 */
using UnityEngine;

public enum EItemColor
{
    None = 0,
    Red,
    Green,
    Blue,
}
