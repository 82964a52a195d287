using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A prop into which charms of one rarity are chosen from the inventory panel.
/// </summary>
[RequireComponent(typeof(Interactable))]
public class MysticPot : MonoBehaviour
{
    [Header("Selection")]
    public int maxSelectedItems = 3;

    private readonly List<NewItemOwnInstance> selectedItems = new List<NewItemOwnInstance>();

    public IReadOnlyList<NewItemOwnInstance> SelectedItems => selectedItems;

    private void Awake()
    {
        var interactable = GetComponent<Interactable>();
        if (interactable) interactable.OnInteraction += HandleInteraction;
    }

    /// <summary>
    /// E on the pot: the pot's panel opens with the camera's player's inventory beside it, bound to this pot in its
    /// MysticPot mode (the charms clicked there are chosen into the pot).
    /// </summary>
    private void HandleInteraction(GameObject actor)
    {
        if (!actor || actor != GameCamera.Instance.Observer.gameObject) return;
        var characterPanel = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
        UIManager.Instance.GetElement<UI_MysticPotPanel>().Open();
        characterPanel.Open();
        characterPanel.MysticPotBinding = this;
        characterPanel.SetInventoryMode(UI_CharacterStatusPanel.EInventoryMode.MysticPot);
    }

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
