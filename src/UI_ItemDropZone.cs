using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Area around the inventory where items are thrown away: an item dropped on it (or thrown with
/// the controller) leaves the inventory and lies on the ground at its owner's feet. Items that
/// cannot be thrown stay, with a message. The zone narrows while another panel stands beside the
/// inventory.
/// </summary>
public class UI_ItemDropZone : UIBase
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
    /// An inventory icon dragged onto the zone throws its whole stack.
    /// </summary>
    public void HandleDrop(UI_NewInventoryIcon icon, PointerEventData eventData)
    {
        if (!icon || icon.Item == null)
            return;

        DropItem(icon.transform.position, icon.Inventory, icon.Item, icon.X, icon.Y, (sbyte)icon.Item.Quantity);
    }

    /// <summary>
    /// Throws quantity of the item in cell (x, y) of the inventory. position is where it left the
    /// UI. The inventories change on the server, so this acts where the inventory is served.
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

        if (inventory.DecreaseItemQuantity(x, y, quantity) != ItemDeletionResult.Success)
            return;

        GameObject prefab = Resources.Load<GameObject>("LootableItem");
        if (!prefab)
            return;

        GameObject go = Instantiate(prefab, inventory.transform.position, Quaternion.identity);
        go.GetComponent<Item>().Initialize(item.InstanceID, item.EntityID, quantity);
        Mirror.NetworkServer.Spawn(go);
    }
}
