/*
 * Item categories: Charm at 0, then StoneTablet, Misc and Combo.
 */
using UnityEngine;

public enum EItemCategory
{
    Charm = 0,
    StoneTablet,
    Misc,
    Combo,
}
