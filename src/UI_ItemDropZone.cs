using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Area beside the inventory where items are thrown away: an item dropped on it (or thrown with
/// the controller) leaves the grid for the inventory's temporary storage and lies there as a
/// discarded item (<see cref="UI_DraggableTempItemIcon"/>) until it is put back in a cell or the
/// inventory closes, which throws it on the ground. Items that cannot be thrown stay, with a
/// message. The zone narrows while another panel stands beside the inventory.
/// </summary>
public class UI_ItemDropZone : UIBase, IDropHandler
{
    public LocalizedString cannotThrowItemString = new LocalizedString("SystemMessage_CannotThrowItem");

    private float defaultWidth = -1f;

    public void SetSize(float width)
    {
        if (defaultWidth < 0f)
            defaultWidth = rectTransform.sizeDelta.x;

        rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
    }

    public void ResetSize()
    {
        if (defaultWidth >= 0f)
            rectTransform.sizeDelta = new Vector2(defaultWidth, rectTransform.sizeDelta.y);
    }

    /// <summary>
    /// An inventory icon dragged onto the zone throws its whole stack where it was let go.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        UI_NewInventoryIcon icon = UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentPickedUp;
        if (icon && icon.Item != null)
            DropItem(eventData.position, icon.Inventory, icon.Item, icon.X, icon.Y, (sbyte)icon.Item.Quantity);
    }

    /// <summary>
    /// Something other than an inventory icon was let go over the cell of icon: a discarded item
    /// held with the mouse goes into that cell.
    /// </summary>
    public void HandleDrop(UI_NewInventoryIcon icon, PointerEventData eventData)
    {
        UI_DraggableTempItemIcon draggable = UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentDraggable;
        if (icon && draggable && draggable.Inventory == icon.Inventory)
            draggable.Inventory.CmdTempStorageToInventory(draggable.InstanceID, icon.X, icon.Y, draggable.Rotation);
    }

    /// <summary>
    /// Throws quantity of the item in cell (x, y) of the inventory into its temporary storage; its
    /// discarded icon lies at position (where it left the UI). The inventories change on the
    /// server, so this acts where the inventory is served.
    /// </summary>
    public void DropItem(Vector3 position, GridInventory inventory, NewItemOwnInstance item, sbyte x, sbyte y, sbyte quantity = 1)
    {
        if (!inventory || item == null || quantity <= 0 || !inventory.isServer)
            return;

        ItemEntity entity = item.Entity;
        if (entity && entity.cannotThrow)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotThrowItemString.ToString(), 3f);
            return;
        }

        ItemMetadata thrown = new ItemMetadata(item.InstanceID, item.EntityID, quantity);
        if (inventory.DecreaseItemQuantity(x, y, quantity) != ItemDeletionResult.Success)
            return;

        // The inventory panel draws the discarded icon where it finds the item's position.
        UI_CharacterStatusPanel panel = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
        if (panel && panel.draggableItemZone)
            panel.tempPositions[item.InstanceID] = panel.draggableItemZone.InverseTransformPoint(position);

        inventory.temporaryInventory.Add(thrown);
    }
}
