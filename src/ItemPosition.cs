using System;
using UnityEngine;

/// <summary>
/// A cell of a grid inventory. The coordinates are sbytes (the inventory is small); the eat storage
/// row uses y = <see cref="EStorageType.Eat"/>.
/// </summary>
[Serializable]
public struct ItemPosition : IEquatable<ItemPosition>
{
    public sbyte x;
    public sbyte y;

    public ItemPosition(int x, int y)
    {
        this.x = (sbyte)x;
        this.y = (sbyte)y;
    }

    public bool Equals(ItemPosition other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is ItemPosition other && Equals(other);
    public override int GetHashCode() => (x << 8) ^ (byte)y;
    public override string ToString() => $"({x}, {y})";

    public static bool operator ==(ItemPosition a, ItemPosition b) => a.Equals(b);
    public static bool operator !=(ItemPosition a, ItemPosition b) => !a.Equals(b);
    public static implicit operator Vector2Int(ItemPosition p) => new Vector2Int(p.x, p.y);
    public static ItemPosition operator +(ItemPosition a, ItemPosition b) => new ItemPosition(a.x + b.x, a.y + b.y);
}
