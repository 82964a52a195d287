/*
 * Item availability states; Default is 0, the value of a zero-initialized field.
 */
using UnityEngine;

public enum EItemActiveType
{
    Default = 0,
    Locked,
    Hidden,
    Disabled,
    PocketDimensionShop,
}
