/*
 * Spawns a combo-effect notification under elementParent each time the connected player's
 * GridInventory raises its client-side combo message, passing along the category name and the
 * effect count.
 */
using UnityEngine;

public class UI_ComboEffectNoti : UIBase, IUIPlayerSettable
{
    public RectTransform elementParent;
    public UI_ComboEffectNotiElement elementPrefab;
    
    GridInventory inventory;
    UnitAvatar avatar;

    public void Connect(GameObject playerObject)
    {
        inventory = playerObject.GetComponent<GridInventory>();
        inventory.OnComboEffectMessageReceivedClientside += OnComboEffectMessageReceived;
        avatar = playerObject.GetComponent<UnitAvatar>();
    }

    public void Disconnect()
    {
        // This must follow Connect, because it unsubscribes from the inventory that Connect
        // stored.
        inventory.OnComboEffectMessageReceivedClientside -= OnComboEffectMessageReceived;
        inventory = null;
        avatar = null;
    }

    private void OnComboEffectMessageReceived(string arg1, int arg2)
    {
        Instantiate(elementPrefab, elementParent).Initialize(avatar, arg1, arg2);
    }
}
