using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A node of the tree shop panel, connected to its entity in the prefab. It shows the entity's
/// icon and how often it was bought, reports selection (pointer or controller) to the panel, and
/// is hidden, shown locked or shown unlocked as the panel decides.
/// </summary>
public class UI_TreeShopItem : MonoBehaviour, ISelectHandler, IPointerEnterHandler
{
    public enum EVisibleState
    {
        NONE = 0,
        SHOW_LOCKED,
        SHOW_UNLOCKED,
    }

    public TreeShopItemEntity connected;

    [Header("View")]
    public Image iconImage;
    public TextMeshProUGUI countText;
    public GameObject lockedObject;
    public GameObject completedObject;
    public GameObject selectedObject;

    private RectTransform _rectTransform;

    public RectTransform rectTransform
    {
        get
        {
            if (!_rectTransform) _rectTransform = GetComponent<RectTransform>();
            return _rectTransform;
        }
    }

    public event Action<UI_TreeShopItem> OnSelected;

    /// <summary>
    /// Shows the connected entity and its purchase count from the current save.
    /// </summary>
    public void Initialize(PlayerLocalDataStorage player)
    {
        if (!connected)
            return;

        if (iconImage)
            iconImage.sprite = connected.icon;

        int count = Mathf.Min(SaveManager.Current.GetInt($"TreeShopItem_{connected.id}_PurchasedCount", 0), connected.maxQuantity);
        if (countText)
            countText.text = connected.maxQuantity > 1 ? $"{count}/{connected.maxQuantity}" : "";
        if (completedObject)
            completedObject.SetActive(count >= connected.maxQuantity);

        Deselect();
    }

    public void SetVisible(EVisibleState state)
    {
        gameObject.SetActive(state != EVisibleState.NONE);
        if (lockedObject)
            lockedObject.SetActive(state == EVisibleState.SHOW_LOCKED);
    }

    public void Select()
    {
        if (selectedObject)
            selectedObject.SetActive(true);
    }

    public void Deselect()
    {
        if (selectedObject)
            selectedObject.SetActive(false);
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected?.Invoke(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnSelected?.Invoke(this);
    }
}
