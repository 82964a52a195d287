/// <summary>
/// Same record as <see cref="ItemAdditionErrorState"/>, kept for the second transfer path of UnitAvatar.
/// </summary>
public struct ItemAdditionErrorStateAlt
{
    public bool error;
    public int errorItemEntityID;
    public ItemAdditionCheckResult errorResult;
}
