/*
 * Five integer character stats held as a value type, with enum-keyed reading and adding, per-stat
 * arithmetic, a requirement test and several text formats. Because it is a struct, assigning it
 * copies all five values, and AddAttribute changes only the copy it is called on. The operators
 * build new values field by field, so stats from several sources can be summed or scaled without
 * changing the operands.
 */
using UnityEngine;
using System;

/// <summary>
/// 캐릭터의 기본 스텟
/// </summary>
[System.Serializable]
public struct MajorAttributes
{
    /// <summary>
    /// 힘
    /// </summary>
    public int strength;
    /// <summary>
    /// 민첩
    /// </summary>
    public int dexterity;
    /// <summary>
    /// 지능
    /// </summary>
    public int intelligence;
    /// <summary>
    /// 건강
    /// </summary>
    public int constituition;
    /// <summary>
    /// 집중
    /// </summary>
    public int focus;

    /// <summary>
    /// Each of these properties builds a new value on every read, so changing a returned value
    /// never changes what the next read gives.
    /// </summary>
    public static MajorAttributes Default { get => new MajorAttributes(5, 5, 5, 5, 5); }
    public static MajorAttributes Zero { get => new MajorAttributes(0, 0, 0, 0, 0); }
    public static MajorAttributes One { get => new MajorAttributes(1, 1, 1, 1, 1); }

    public MajorAttributes(int strength, int dexterity, int intelligence, int constituition, int focus)
    {
        this.strength = strength;
        this.dexterity = dexterity;
        this.intelligence = intelligence;
        this.constituition = constituition;
        this.focus = focus;
    }

    /// <summary>
    /// Any enum value outside the five handled cases reads as 0 instead of throwing.
    /// </summary>
    public int GetAttribute(EMajorAttributeType stat)
    {
        switch (stat)
        {
            case EMajorAttributeType.STR:
                return strength;
            case EMajorAttributeType.DEX:
                return dexterity;
            case EMajorAttributeType.INT:
                return intelligence;
            case EMajorAttributeType.CON:
                return constituition;
            case EMajorAttributeType.FOC:
                return focus;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Adds in place, and a negative value subtracts. An unhandled stat type leaves every field
    /// unchanged. When called on a copy, such as a value returned by a property, the change is lost
    /// with that copy.
    /// </summary>
    public void AddAttribute(EMajorAttributeType stat, int value)
    {
        switch (stat)
        {
            case EMajorAttributeType.STR:
                this.strength += value;
                break;
            case EMajorAttributeType.DEX:
                this.dexterity += value;
                break;
            case EMajorAttributeType.INT:
                this.intelligence += value;
                break;
            case EMajorAttributeType.CON:
                this.constituition += value;
                break;
            case EMajorAttributeType.FOC:
                this.focus += value;
                break;
        }
    }

    /// <summary>
    /// Empty means all five stats are exactly zero. A negative stat counts as non-empty, so (0, -1,
    /// 0, 0, 0) returns false.
    /// </summary>
    public bool IsEmpty()
    {
        if (strength != 0 || dexterity != 0 || intelligence != 0 || constituition != 0 || focus != 0)
            return false;
        return true;
    }

    public override string ToString()
    {
        return $"STR {strength}, DEX {dexterity}, INT {intelligence}, CON {constituition}, FOC {focus}";
    }

    /// <summary>
    /// A space follows the separator, so passing ',' gives the same text as the parameterless
    /// ToString.
    /// </summary>
    public string ToString(char separator)
    {
        return $"STR {strength}{separator} DEX {dexterity}{separator} INT {intelligence}{separator} CON {constituition}{separator} FOC {focus}";
    }

    /// <summary>
    /// With values true, only positive stats are listed, and the separator goes between entries
    /// with no space. count records whether an entry has already been written. For (3, 0, 2, 0, 0)
    /// and '/', the result is "STR 3/INT 2", and a value with no positive stat gives an empty
    /// string.
    /// </summary>
    public string ToString(bool values, char separator)
    {
        string text = "";
        if (values)
        {
            int count = 0;

            if (strength > 0)
            {
                text += $"STR {strength}";
                count++;
            }
            if (dexterity > 0)
            {
                if (count > 0)
                    text += separator;
                text += $"DEX {dexterity}";
                count++;
            }
            if (intelligence > 0)
            {
                if (count > 0)
                    text += separator;
                text += $"INT {intelligence}";
                count++;
            }
            if (constituition > 0)
            {
                if (count > 0)
                    text += separator;
                text += $"CON {constituition}";
                count++;
            }
            if (focus > 0)
            {
                if (count > 0)
                    text += separator;
                text += $"FOC {focus}";
                count++;
            }
        }
        else
        {
            text = ToString(separator);
        }

        return text;
    }

    /// <summary>
    /// Treats a as the minimum needed and returns false at the first stat of this that is below the
    /// matching stat of a. Equal values pass, and (5, 5, 5, 5, 5) against (6, 0, 0, 0, 0) fails on
    /// strength.
    /// </summary>
    public bool CompareRequirements(MajorAttributes a)
    {
        if (this.strength < a.strength) return false;
        if (this.dexterity < a.dexterity) return false;
        if (this.intelligence < a.intelligence) return false;
        if (this.constituition < a.constituition) return false;
        if (this.focus < a.focus) return false;
        return true;
    }

    public static MajorAttributes operator +(MajorAttributes a, MajorAttributes b)
    {
        return new MajorAttributes(a.strength + b.strength, a.dexterity + b.dexterity, a.intelligence + b.intelligence, a.constituition + b.constituition, a.focus + b.focus);
    }

    public static MajorAttributes operator -(MajorAttributes a, MajorAttributes b)
    {
        return new MajorAttributes(a.strength - b.strength, a.dexterity - b.dexterity, a.intelligence - b.intelligence, a.constituition - b.constituition, a.focus - b.focus);
    }

    /// <summary>
    /// Scales every stat by b. Default * 2 gives 10 in each field, and a negative b flips every
    /// sign.
    /// </summary>
    public static MajorAttributes operator *(MajorAttributes a, int b)
    {
        return new MajorAttributes(a.strength * b, a.dexterity * b, a.intelligence * b, a.constituition * b, a.focus * b);
    }
}
