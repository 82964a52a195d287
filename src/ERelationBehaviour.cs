/*
 * Relation toward others, Hostile at 0 to Friendly at 2; None is -1.
 */
using UnityEngine;

public enum ERelationBehaviour
{
    None = -1, 

    Hostile = 0,
    Neutral = 1,
    Friendly = 2,
}
