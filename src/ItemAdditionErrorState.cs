/// <summary>
/// The first item that could not be added during a multi-item transfer, and why.
/// </summary>
public struct ItemAdditionErrorState
{
    public bool error;
    public int errorItemEntityID;
    public ItemAdditionCheckResult errorResult;
}
