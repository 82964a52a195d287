/*
 * Shield change kinds: added, removed, or damaged; Add is 0.
 */
using UnityEngine;

public enum EShieldResult
{
    Add = 0, 
    Remove,
    Damaged,
}
