/*
 * Hard mode shard kinds Demon, World and Plan, numbered from 0.
 */
using UnityEngine;

public enum EHardModeShardType
{
    Demon = 0,
    World,
    Plan
}
