/*
 * Result codes for item addition checks, additions and deletions, each starting with Success at 0.
 */
using UnityEngine;

public enum ItemAdditionCheckResult
{
    Success = 0,
    /// <summary>
    /// Success_Stack is 1, so a test for Success alone misses it.
    /// </summary>
    Success_Stack,

    Full,
    LimitQuantity,
    
    HasSameUnique,
    TypeMatchFail,
    UniquePairLevelOver,
    HasConnectedUniqueItem,
}

public enum ItemAdditionResult
{
    Success = 0,
    Full,
    LimitQuantity,
    PermissionDenied,
    IdxOutOfBound,
}

public enum ItemDeletionResult
{
    Success = 0,
    NotEnoughQuantity,
    EmptySlot,
    PermissionDenied,
    IdxOutOfBound,
}
