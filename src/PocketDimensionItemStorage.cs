using System.Collections.Generic;
using Mirror;

/// <summary>
/// The items a player keeps in the pocket dimension during a run. Every player's storage registers
/// itself, so a new run can empty them all at once.
/// </summary>
public class PocketDimensionItemStorage : NetworkBehaviour
{
    private static readonly List<PocketDimensionItemStorage> storages = new List<PocketDimensionItemStorage>();

    public readonly SyncList<ItemMetadata> items = new SyncList<ItemMetadata>();

    private void OnEnable()
    {
        storages.Add(this);
    }

    private void OnDisable()
    {
        storages.Remove(this);
    }

    /// <summary>Empties the pocket dimension storage of every player.</summary>
    public static void ClearAllPlayer()
    {
        foreach (var storage in storages)
        {
            if (storage) storage.items.Clear();
        }
    }
}
