/*
 * Farm ability equip outcome: success, slot limit reached, or system failure.
 */
using UnityEngine;

public enum EFarmAbilityEquipResult
{
    Success = 0,
    Fail_MaxSlot,
    Fail_System,
}
