/*
 * Three summable character stats with componentwise adding, subtracting and integer scaling.
 * Default starts at 100 maxHp with no MP and no attack.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct Status
{
    public float maxHp;
    public int maxMp;
    public int attack;

    public static Status Default { get => new Status(100, 0, 0); }

    public Status(float maxHp, int maxMp, int attack)
    {
        this.maxHp = maxHp;
        this.maxMp = maxMp;
        this.attack = attack;
    }

    public static Status operator +(Status a, Status b)
    {
        return new Status(a.maxHp + b.maxHp, a.maxMp + b.maxMp, a.attack + b.attack);
    }

    public static Status operator -(Status a, Status b)
    {
        return new Status(a.maxHp - b.maxHp, a.maxMp - b.maxMp, a.attack - b.attack);
    }

    /// <summary>
    /// maxHp is a float, so scaling keeps fractions; for example, 12.5 * 2 gives 25.
    /// </summary>
    public static Status operator *(Status a, int b)
    {
        return new Status(a.maxHp * b, a.maxMp * b, a.attack * b);
    }
}
