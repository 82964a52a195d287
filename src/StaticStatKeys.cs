/// <summary>
/// Keys of the per-item stats kept in DungeonManager's global item stat table.
/// </summary>
public static class StaticStatKeys
{
    /// <summary>Enchant level of an item instance.</summary>
    public const string Enchant = "Enchant";
}
