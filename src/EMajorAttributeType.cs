/*
 * Major attributes from STR at 0 through FOC at 4; None is -1.
 */
using UnityEngine;

public enum EMajorAttributeType
{
    None = -1,
    STR = 0,
    DEX,
    INT,
    CON,
    FOC,
}
