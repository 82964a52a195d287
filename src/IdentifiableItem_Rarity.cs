/// <summary>
/// Identifiable item variant holding a rarity, which seeds its request's randomness with the item's
/// instance ID.
/// </summary>
public class IdentifiableItem_Rarity : IdentifiableItem
{
    public EItemRarity rarity;

    public override ItemEntity RequestItem()
    {
        var random = new System.Random(Item.InstanceID);
        return null;
    }
}
