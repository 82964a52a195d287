using System;

/// <summary>
/// An item as it travels between inventories, saves and the network: which instance, of which entity,
/// how many. The instance ID keeps per-item state (enchant, ...) across moves.
/// </summary>
[Serializable]
public struct ItemMetadata : ITooltip, IItemEntity, IItemInstance
{
    public int instanceID;
    public int entityID;
    public int quantity;

    public ItemMetadata(int instanceID, int entityID, int quantity = 1)
    {
        this.instanceID = instanceID;
        this.entityID = entityID;
        this.quantity = quantity;
    }

    public ItemMetadata(int instanceID, ItemEntity entity, int quantity = 1)
        : this(instanceID, entity ? entity.id : -1, quantity)
    {
    }

    public ItemEntity Entity => ItemDatabase.FindItemById(entityID);

    public string Name => Entity ? Entity.Name : "";
    public string Context => Entity ? Entity.Context : "";
    public int IEntityID => entityID;
    public int IUID => instanceID;
}
