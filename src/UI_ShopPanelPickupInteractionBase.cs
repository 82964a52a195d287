/*
 * Sells the item the player is holding when it is dropped on, or clicked onto, the shop panel
 * area. Both handlers check for a held grid item first and a held draggable second. They sell
 * through parentPanel only when the item's inventory is the panel's Buyer, and release the held
 * item either way. OnDrop reads the UI_NewItemPicker element, and OnPointerDown reads the
 * UI_NewItemPicker_Controller element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_ShopPanelPickupInteractionBase : MonoBehaviour, IDropHandler, IPointerDownHandler
{    
    public UI_ShopPanel parentPanel;

    public void OnDrop(PointerEventData eventData)
    {
        var picker = UIManager.Instance.GetElement<UI_NewItemPicker>();
        if (picker.CurrentPickedUp)
        {
            if (picker.CurrentPickedUp.Inventory == parentPanel.Buyer)
            {
                parentPanel.SellToShop(picker.CurrentPickedUp.X, picker.CurrentPickedUp.Y);
            }
            // Releasing after the sale check means an item from any other inventory is simply let
            // go, not sold.
            picker.PickItemIcon(null);
            return;
        }
        if (picker.CurrentDraggable)
        {
            if (picker.CurrentDraggable.Inventory == parentPanel.Buyer)
            {
                // Draggables are sold by instance id, entity id and quantity rather than by grid
                // position.
                parentPanel.SellToShopDraggable(picker.CurrentDraggable.InstanceID, picker.CurrentDraggable.EntityID, picker.CurrentDraggable.Quantity);
            }
            picker.PickDraggable(null);
            return;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        var picker = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>();
        if (picker.CurrentPickedUp)
        {
            if (picker.CurrentPickedUp.Inventory == parentPanel.Buyer)
            {
                parentPanel.SellToShop(picker.CurrentPickedUp.X, picker.CurrentPickedUp.Y);
            }
            picker.PickItemIcon(null);
            return;
        }
        if (picker.CurrentDraggable)
        {
            if (picker.CurrentDraggable.Inventory == parentPanel.Buyer)
            {
                parentPanel.SellToShopDraggable(picker.CurrentDraggable.InstanceID, picker.CurrentDraggable.EntityID, picker.CurrentDraggable.Quantity);
            }
            picker.PickDraggable(null);
            return;
        }
    }
}
