/*
 * Follow AI modes: JustFollow at 0, then Front and Rear.
 */
using UnityEngine;

public enum EFollowAIType
{
    JustFollow = 0,
    Front,
    Rear,
}
