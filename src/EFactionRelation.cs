/// <summary>
/// Relation tiers as RuntimeFactionManager numbers them (RelationValutToTier), from the worst
/// relation (Enemy, 0) to the best (Ally, 4). The values index its tier text, colour and icon.
/// </summary>
public static class EFactionRelation
{
    public const int Enemy = 0;
}
