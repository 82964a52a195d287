/// <summary>
/// A stack of one item kind held in a slot of an <see cref="InventoryInstance"/>.
/// </summary>
public class ItemOwnInstance
{
    public ItemEntity entity;
    public int quantity;

    public ItemOwnInstance(ItemEntity entity, int quantity)
    {
        this.entity = entity;
        this.quantity = quantity;
    }
}
