using System;

/// <summary>
/// One reward offered by a Sephirite: the item instance that will be created and its entity.
/// </summary>
[Serializable]
public struct SephiriteRewardMetadata
{
    public int instanceID;
    public int entityID;

    public SephiriteRewardMetadata(int instanceID, int entityID)
    {
        this.instanceID = instanceID;
        this.entityID = entityID;
    }
}
