/*
 * Defines a shop slot selection with grid coordinates, quantity and item, and a pointer element
 * that shows one. The pointer raises OnClick only for right clicks.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A plain data holder; the constructor copies all four values as given.
/// </summary>
public class ItemSelection
{
    public int x;
    public int y;
    public int quantity;
    public ItemEntity entity;

    public ItemSelection(int x, int y, int quantity, ItemEntity entity)
    {
        this.x = x;
        this.y = y;
        this.quantity = quantity;
        this.entity = entity;
    }
}

public class UI_ShopItemPointer : UIBase, IPointerClickHandler
{
    public ItemSelection Selection { get; private set; }

    public Image iconImage;
    public Text quantityText;

    public event Action<UI_ShopItemPointer> OnClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        // Left and middle clicks are ignored.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnClick?.Invoke(this);
        }
    }

    public void SetItem(ItemSelection selection)
    {
        Selection = selection;

        // A non-null selection leaves the icon and quantity unchanged, so callers set them through
        // UpdateSprite and UpdateQuantity.
        if (Selection == null)
        {
            UpdateSprite(null);
            UpdateQuantity(0);
        }
    }

    public void UpdateSprite(Sprite icon)
    {
        iconImage.sprite = icon;
        // Sizes the image to the sprite's preferred size.
        iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
    }

    public void UpdateQuantity(int quantity)
    {
        // Counts below 2, including 0 and negatives, show no number, so a single item appears
        // without a count.
        if (quantity < 2)
        {
            quantityText.text = "";
            return;
        }

        quantityText.text = quantity.ToString();
    }
}
