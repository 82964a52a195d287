/*
 * Skill-use check result; both Succeeded values come before every Failed value.
 */
using UnityEngine;

public enum ECanUseSkillResult
{
    Succeeded = 0,
    Succeeded_SequenceAction,

    Failed_Common,
    Failed_NotEnoughMana,
    Failed_Town,
    Failed_NotYet,
}
