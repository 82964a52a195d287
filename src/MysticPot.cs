using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A prop into which charms of one rarity are chosen from the inventory panel.
/// </summary>
public class MysticPot : MonoBehaviour
{
    [Header("Selection")]
    public int maxSelectedItems = 3;

    private readonly List<NewItemOwnInstance> selectedItems = new List<NewItemOwnInstance>();

    public IReadOnlyList<NewItemOwnInstance> SelectedItems => selectedItems;

    /// <summary>
    /// Toggles the item: true when it is now selected, false when it was deselected (or the pot is full).
    /// </summary>
    public bool SetSelectedItem(NewItemOwnInstance item)
    {
        if (item == null) return false;
        if (selectedItems.Remove(item)) return false;
        if (selectedItems.Count >= maxSelectedItems) return false;
        selectedItems.Add(item);
        return true;
    }

    public void ClearSelectedItems()
    {
        selectedItems.Clear();
    }
}
