/// <summary>
/// Outcome of <see cref="GridInventory.Identify"/>: Success when the identifiable item was replaced by its reward.
/// </summary>
public enum IdentifyResult
{
    Success = 0,
    NotIdentifiable,
    ItemNotFound,
    NotEnoughMoney,
}
