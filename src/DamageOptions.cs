/*
 * Serializable bundle of a damage multiplier, a staggering level and an external force power,
 * filled in by the constructor.
 */
using UnityEngine;

[System.Serializable]
public struct DamageOptions
{
    public float damageMultiplier;
    public int staggeringLevel;
    public float externalForcePower;

    public DamageOptions (float damageMultiplier, int staggeringLevel, float externalForcePower)
    {
        this.damageMultiplier = damageMultiplier;
        this.staggeringLevel = staggeringLevel;
        this.externalForcePower = externalForcePower;
    }

    /// <summary>
    /// Default sets all three values to one.
    /// </summary>
    public static DamageOptions Default => new DamageOptions(1, 1, 1);
}
