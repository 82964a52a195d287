/*
 * Outcome of applying damage: Success is 0, then each failure reason.
 */
using UnityEngine;

public enum EApplyDamageResult
{
    Success = 0,
    Fail_Absolute,
    Fail_Block,
    Fail_Dodge,
    Fail_Pass,

}
