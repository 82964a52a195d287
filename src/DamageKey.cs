/*
 * An immutable key that pairs a string id with an elemental type. Value equality and a combined
 * hash let it serve as a dictionary key, and it converts to and from a text form.
 */
using System;

public readonly struct DamageKey : IEquatable<DamageKey>
{
    public readonly string Id;
    public readonly EDamageElementalType ElementalType;

    public DamageKey(string id, EDamageElementalType elementalType)
    {
        Id = id;
        ElementalType = elementalType;
    }

    public bool Equals(DamageKey other)
    {
        return Id == other.Id && 
               ElementalType == other.ElementalType;
    }

    public override bool Equals(object obj)
    {
        return obj is DamageKey key && Equals(key);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Id, ElementalType);
    }

    // 직렬화/역직렬화를 위한 추가 메서드
    public string Serialize()
    {
        return $"{Id}|{(int)ElementalType}";
    }

    /// <summary>
    /// This splits on '|', so an id that contains '|' gives more than two parts and throws, and a
    /// non-numeric second part makes int.Parse throw. Example: "fire|2" gives id "fire" and
    /// elemental type 2.
    /// </summary>
    public static DamageKey Deserialize(string serialized)
    {
        var parts = serialized.Split('|');
        if (parts.Length != 2)
            throw new ArgumentException("Invalid serialized DamageKey format");

        string id = parts[0];
        EDamageElementalType elementalType = (EDamageElementalType)int.Parse(parts[1]);

        return new DamageKey(id, elementalType);
    }
}
