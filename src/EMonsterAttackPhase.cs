/*
 * Monster attack phases from Ready at 0; None is -1.
 */
using UnityEngine;

public enum EMonsterAttackPhase
{
    None = -1,

    Ready = 0,
    Fire,
    EndOfAttack,
}
