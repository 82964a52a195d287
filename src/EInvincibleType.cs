/*
 * Invincibility kinds: Normal at 0, or Fall.
 */
using UnityEngine;

public enum EInvincibleType
{
    Normal = 0,
    Fall,
}
