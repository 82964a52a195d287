/*
 * Personality traits numbered from Gentle at 0 to Inclusive at 4.
 */
using UnityEngine;

public enum EPersonality
{
    Gentle = 0,
    Rational,
    Aggressive,
    Exclusive,
    Inclusive,
}
