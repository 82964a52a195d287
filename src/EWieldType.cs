/*
 * Wield mode: by swing at 0, or by trigger.
 */
using UnityEngine;

public enum EWieldType
{
    BySwing = 0,
    ByTrigger,
}
