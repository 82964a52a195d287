/*
 * Renders one shop replenishment slot. SetItem resolves the slot's item from the shop's
 * replenishment list and fills in the name, rarity colour and background, icon, charm sub-icons,
 * buy price, tablet material and purchased marker. The input callbacks forward selection,
 * right-click and controller pick to delegates assigned from outside. Dragging hands the icon to
 * the mouse item picker instead. OnDisable and OnEndDrag release the icon from the pickers, so a
 * hidden or dropped slot does not stay picked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UI_ReplenishmentIcon : MonoBehaviour,
                                    ISelectHandler,
                                    IDeselectHandler,
                                    IUITooltipOpener,

                                    IPointerDownHandler,
                                    IPointerUpHandler,
                                    IPointerClickHandler,

                                    IBeginDragHandler,
                                    IDragHandler,
                                    IEndDragHandler
{
    private RectTransform _rectTransform;

    public RectTransform rectTransform
    {
        get
        {
            // The cast is cached on first use. If the object has no RectTransform, the cast gives
            // null and the lookup repeats on each access.
            if (!_rectTransform)
            {
                _rectTransform = transform as RectTransform;
            }
            return _rectTransform;
        }
    }

    public UnitAI_NewBasic Shop { get; private set; }
    /// <summary>
    /// Stays -1 until the first successful SetItem. An early return in SetItem keeps the previous
    /// Shop, index and Entity.
    /// </summary>
    public int ReplenishmentIdx { get; private set; } = -1;
    public ItemEntity Entity { get; private set; }

    public Button button;
    public TextMeshProUGUI nameText;
    public Image icon;
    public Image[] subIcons = Array.Empty<Image>();
    public GameObject purchasedObject;
    public int rotation;


    public TextMeshProUGUI priceText;
 

    [Header("Rarity BG")]
    public Image bgImage;
    public Sprite commonBGSprite;
    public Sprite uncommonBGSprite;
    public Sprite rareBGSprite;
    public Sprite legendBGSprite;

    [Header("Colorblind mode for tablet")]
    public Material tabletMaterial;
    public Material tabletMaterial_Colorblind;

    public bool Showing { get; set; }

    /// <summary> 마우스 포인터 등을 이용해 Tooltip을 띄운 경우 참조를 저장해둡니다.</summary>
    public UI_BaseTooltip LastTooltip { get; set; }


    /// <summary>
    /// Assigned by whoever owns the icon. Each one is invoked with this icon as its argument.
    /// </summary>
    public Action<UI_ReplenishmentIcon> OnSelected;
    /// <summary> 우클릭할 경우 해당 아이템을 Trade UI에 바로 연결</summary>
    public Action<UI_ReplenishmentIcon> OnClickForTrade;
    public Action<UI_ReplenishmentIcon> OnClickForPickup;


    private void OnDisable()
    {
        Showing = false;

        // Either picker may be holding this icon. Passing null to PickReplenishment releases it,
        // so the picker does not keep a disabled slot.
        if (UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentReplenishment == this)
        {
            UIManager.Instance.GetElement<UI_NewItemPicker>().PickReplenishment(null);
        }

        if (UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentReplenishment == this)
        {
            UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickReplenishment(null);
        }
    }

    private void OnDestroy()
    {
        OnSelected = null;
    }

    public void SetItem(UnitAI_NewBasic shop, int replenishmentIdx, UnitAvatar buyer)
    {
        // Bad indices are logged and ignored, and the icon keeps its previous contents.
        if (replenishmentIdx < 0 || replenishmentIdx >= shop.replenishments.Count)
        {
            Debug.LogError("SetItem : replenishmentIdx is out of range");
            return;
        }

        UnitAI_NewBasic.ReplenishmentItem replenishItem = shop.replenishments[replenishmentIdx];
        if (replenishItem == null)
        {
            Debug.LogError("SetItem : item is null");
            return;
        }

        // An unknown entity id returns silently. Unlike the two checks above, nothing is logged.
        ItemEntity entity = ItemDatabase.FindItemById(replenishItem.entityID);
        if (!entity)
        {
            return;
        }

        Shop = shop;
        ReplenishmentIdx = replenishmentIdx;
        Entity = entity;

        nameText.text = entity.Name;
        nameText.color = ItemDatabase.GetColorViaItemRarity(entity.rarity);

        icon.sprite = entity.icon;
        // The icon is sized to the sprite's native pixel rect, so a 32x48 sprite gets a sizeDelta
        // of (32, 48). A missing sprite collapses the icon to zero size.
        if (icon.sprite)
        {
            icon.rectTransform.sizeDelta = new Vector2(icon.sprite.rect.width, icon.sprite.rect.height);
        }
        else
        {
            icon.rectTransform.sizeDelta = new Vector2(0, 0);
        }

        // Every sub-icon is cleared first, so an item that is not a charm shows none left over
        // from an earlier SetItem.
        foreach (var subIcon in subIcons)
        {
            subIcon.sprite = null;
        }

        // Setting Charm SubIcon
        if(entity.type == EItemType.Charm)
        {
            // Shop items have no placed instance, so sub-icons come from the charm component on
            // the item's prefab, using a default ItemPosition.
            if(entity.resourcePrefab.TryGetComponent(out Charm_Basic charm))
            {
                for(int i = 0; i < charm.GetSubIconCount(); ++i)
                {
                    subIcons[i].sprite = charm.GetSubIconImage(new ItemPosition(), false, i);
                    subIcons[i].rectTransform.anchoredPosition = charm.GetSubIconImageOffset(i);
                }
            }
        }

        foreach(var subIcon in subIcons)
        {
            subIcon.rectTransform.sizeDelta = new Vector2(subIcon.preferredWidth, subIcon.preferredHeight);
        }

        // Any rarity not listed here, including Common, falls back to the common background.
        bgImage.sprite = entity.rarity switch
        {
            EItemRarity.Uncommon => uncommonBGSprite,
            EItemRarity.Rare => rareBGSprite,
            EItemRarity.Legend => legendBGSprite,
            _ => commonBGSprite
        };
		
        // The price depends on both the shop avatar's and the buyer's Negotiation stat.
        int price = ItemDatabase.GetItemBuyPrice(entity, shop.Avatar.GetCustomStat(ECustomStat.Negotiation), buyer.GetCustomStat(ECustomStat.Negotiation));
        priceText.text = price.ToString();

        if(entity && entity.type == EItemType.StoneTablet)
        {
            // The ColorblindMode option is read with a default of 0. Any nonzero value selects the
            // colorblind tablet material.
            if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
            {
                icon.material = tabletMaterial;
            }
            else
            {
                icon.material = tabletMaterial_Colorblind;
            }
        }
        else
        {
            // Items that are not tablets get the image's default material, which drops a tablet
            // material left by an earlier item.
            icon.material = icon.defaultMaterial;
        }

        purchasedObject.SetActive(replenishItem.purchased);
    }

    // CONTROLLER

    public void PickController()
    {
        OnClickForPickup?.Invoke(this);
    }


    // IPointer Callbacks

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected?.Invoke(this);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }

    // Drag & Drop callbacks
    public void OnPointerDown(PointerEventData eventData) { }
    public void OnPointerUp(PointerEventData eventData) { }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only right clicks are handled. Other buttons do nothing here.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnClickForTrade?.Invoke(this);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        UIManager.Instance.GetElement<UI_NewItemPicker>().PickReplenishment(null);
    }

    public void OnDrag(PointerEventData eventData) { }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // A mouse drag does not start while the controller picker already holds a replenishment.
        if (UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentReplenishment)
        {
            return;
        }

        UIManager.Instance.GetElement<UI_NewItemPicker>().PickReplenishment(this);
    }
}
