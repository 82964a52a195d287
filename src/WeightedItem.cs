/// <summary>
/// An item with its chance weight in a <see cref="WeightedItemSelector"/>.
/// </summary>
public class WeightedItem
{
    public ItemEntity item;
    public int weight;

    public WeightedItem(ItemEntity item, int weight)
    {
        this.item = item;
        this.weight = weight;
    }
}
