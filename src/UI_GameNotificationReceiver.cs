/*
 * Shows an item-acquired notification whenever the connected player's inventory reports a new
 * item. Connect subscribes to the inventory event, and Disconnect must follow to unsubscribe.
 */
using UnityEngine;

public class UI_GameNotificationReceiver : MonoBehaviour, IUIPlayerSettable
{
    public UI_NotificationHolder notificationHolder;

    public LocalizedString skillAcquired = new LocalizedString("UI_Notification_ItemAcquired");
    public LocalizedString itemAcquired = new LocalizedString("UI_Notification_ItemAcquired");
    public LocalizedString weaponEquipped = new LocalizedString("UI_Notification_WeaponEquipped");

    private UnitAvatar unitAvatar;

    public void Connect(GameObject playerObject)
    {
        unitAvatar = playerObject.GetComponent<UnitAvatar>();
        unitAvatar.Inventory.OnItemAddedForClient += AddItemNotification;
    }

    public void Disconnect()
    {
        // Needs a prior Connect, since it reads unitAvatar.
        unitAvatar.Inventory.OnItemAddedForClient -= AddItemNotification;
        unitAvatar = null;
    }

    private void AddItemNotification(NewItemOwnInstance item)
    {
        Sprite itemImage = null;
        Vector2 itemImageOffset = new Vector2();
        // Charms with sub icons add their first sub icon and its offset to the notification; other
        // items pass no image and a zero offset.
        if(item.Entity.resourcePrefab && item.Entity.resourcePrefab.TryGetComponent(out Charm_Basic charm) && charm.GetSubIconCount() > 0)
        {
            itemImage = charm.GetSubIconImage(new ItemPosition(), false, 0);
            itemImageOffset = charm.GetSubIconImageOffset(0);
        }

        notificationHolder.AddNotification(new Notification(item.Entity.Icon, itemAcquired.ToString(), item.Entity.Name, ItemDatabase.GetColorViaItemRarity(item.Entity.rarity), itemImage, itemImageOffset));
    }
}
