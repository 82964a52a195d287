/// <summary>
/// Keys of the texts in SwitchDatabase that are looked up by code.
/// </summary>
public static class SwitchKeys
{
    public const string SystemMessage_ItemLimitQuantity = "SystemMessage_ItemLimitQuantity";
    public const string SystemMessage_UniqueEffectOverlapped = "SystemMessage_UniqueEffectOverlapped";
    public const string SystemMessage_InventoryIsFull = "SystemMessage_InventoryIsFull";
    public const string SystemMessage_UniquePairLevelOver = "SystemMessage_UniquePairLevelOver";
    public const string SystemMessage_HasConnectedUniqueItem = "SystemMessage_HasConnectedUniqueItem";
}
