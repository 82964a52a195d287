/*
 * Peaceful AI behaviours: Wander at 0, then StayPosition, Nothing, LookAround.
 */
using UnityEngine;

public enum EPeacefulAITYpe
{
    Wander = 0,
    StayPosition,
    Nothing,
    LookAround,
}
