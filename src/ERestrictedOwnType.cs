/*
 * Ownership restriction kinds: None at 0, or StartingItem.
 */
using UnityEngine;

public enum ERestrictedOwnType
{
    None = 0,
    StartingItem,
}
