/*
 * Dodge invincibility source: none at 0, then dodge, counter or parry.
 */
using UnityEngine;

public enum EDodgeInvincibleType
{
    None = 0,
    Dodge,
    Counter,
    Parry,
}
