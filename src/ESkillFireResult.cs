/*
 * Skill fire result: Succeeded at 0, otherwise Failed.
 */
using UnityEngine;

public enum ESkillFireResult
{
    Succeeded = 0,
    Failed,
}
