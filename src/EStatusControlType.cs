/*
 * Status effect categories: crowd control at 0, or continuous damage.
 */
using UnityEngine;

public enum EStatusControlType
{
    CrowdControl = 0,
    ContinousDamage,
}
