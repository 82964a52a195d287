/*
 * Hard mode reward kinds: passive points at 0, or a statue instance.
 */
using UnityEngine;

public enum EHardModeRewardType
{
    PassivePoint = 0,
    StatueInstance
}
