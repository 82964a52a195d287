/// <summary>
/// Pairs an elemental damage type with a float damage amount.
/// </summary>
public struct DealData
{
    public EDamageElementalType elemental;
    public float damage;
}
