using UnityEngine;

/// <summary>
/// An item placed in a cell of a <see cref="GridInventory"/>: the instance, its entity, how many, where,
/// and the objects spawned for it from the entity's resource prefab (charm, stone tablet, ...).
/// </summary>
public class NewItemOwnInstance : ITooltip, IItemEntity, IItemInstance
{
    public int InstanceID { get; private set; }
    public int EntityID { get; private set; }
    public int Quantity { get; internal set; }
    public sbyte XIdx { get; internal set; }
    public sbyte YIdx { get; internal set; }

    /// <summary>The object spawned from the entity's resource prefab; null when it has none.</summary>
    public GameObject Resource { get; internal set; }
    public Charm_Basic Charm { get; internal set; }
    public StoneTablet StoneTablet { get; internal set; }

    public NewItemOwnInstance(ItemMetadata metadata, ItemPosition position)
    {
        InstanceID = metadata.instanceID;
        EntityID = metadata.entityID;
        Quantity = metadata.quantity;
        XIdx = position.x;
        YIdx = position.y;
    }

    public ItemPosition Position => new ItemPosition(XIdx, YIdx);
    public ItemEntity Entity => ItemDatabase.FindItemById(EntityID);
    public ItemMetadata Metadata => new ItemMetadata(InstanceID, EntityID, Quantity);

    public string Name => Entity ? Entity.Name : "";
    public string Context => Entity ? Entity.Context : "";
    public int IEntityID => EntityID;
    public int IUID => InstanceID;
}
