using System;

/// <summary>
/// An item of a saved run with the cell it was saved in, so loading puts it back in the same place.
/// </summary>
[Serializable]
public struct ItemMetadataWithPosition
{
    public ItemMetadata metadata;
    public ItemPosition position;

    public ItemMetadataWithPosition(int instanceID, int entityID, sbyte quantity, sbyte x, sbyte y)
    {
        metadata = new ItemMetadata(instanceID, entityID, quantity);
        position = new ItemPosition(x, y);
    }
}
