using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of the quick slot bar: the icon and quantity of the item in a quick slot.
/// </summary>
public class UI_QuickSlotElement : MonoBehaviour
{
    public Image iconImage;
    public TextMeshProUGUI quantityText;

    /// <summary>
    /// The inventory index of the slot's item (-1 for none).
    /// </summary>
    public int itemIdx = -1;

    public void Initialize(ItemController.QuickSlot slot)
    {
        itemIdx = slot.idx;

        ItemEntity item = slot.idx == -1 ? null : ItemDatabase.FindItemById(slot.entityId);
        iconImage.gameObject.SetActive(item);
        iconImage.sprite = item ? item.Icon : null;
        quantityText.gameObject.SetActive(item);
        quantityText.text = slot.quantity.ToString();
    }
}
