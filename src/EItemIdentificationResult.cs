using UnityEngine;

/// <summary>
/// Identification outcome: success, not enough money, or a full inventory.
/// </summary>
public enum EItemIdentificationResult
{
    Success = 0,

    NotEnoughMoney,
    InventoryFull,
}
