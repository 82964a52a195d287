/*
 * Shows one inventory item as an icon slot: SetItem looks up the item's entity by id, fills the
 * main icon and any charm sub-icons, resizes them to their sprites' preferred size, picks a
 * material and a rarity background, and stores the click callback. SetItemToUnkown instead masks
 * the slot with a placeholder sprite and remembers the tooltip setting, so the next SetItem
 * restores it. Selecting the slot opens the tooltip that matches the item type through UIManager.
 * Pointer clicks, and the ClickButton path for other input, forward to the OnClick callback. Item
 * must be set before selection or UpdateRarityBG, since both read Item.entityID.
 */
using HeathenEngineering.SteamworksIntegration.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_ItemIcon : UIBase, ISelectHandler, IDeselectHandler, IUITooltipOpener,
  IPointerClickHandler
{
  public Image iconImage;
  public Image[] subIconImages;

  public bool showTooltip = true;
  public bool showCategory = true;

  public RectTransform tooltipPosition;

  public bool ignoreAvatarStatus;

  [Header("Colorblind mode for tablet")]
  public Material tabletMaterial;
  public Material tabletMaterial_Colorblind;

  [Header("Rarity BG")]
  public Image bgImage;
  public Sprite commonBGSprite;
  public Sprite uncommonBGSprite;
  public Sprite rareBGSprite;
  public Sprite legendBGSprite;
  [Header("Rarity Dual Charm")]
  public bool useRarityDualBG;
  public Sprite commonBGSpriteDual;
  public Sprite uncommonBGSpriteDual;
  public Sprite rareBGSpriteDual;
  public Sprite legendBGSpriteDual;
  /// <summary>
  /// Background sprite captured in Awake from bgImage; SetItemToUnkown puts it back to hide the
  /// item's rarity.
  /// </summary>
  private Sprite defaultBGSprite;
  private bool isUnknown;
  /// <summary>
  /// isUnknown guards this value, so masking twice in a row does not overwrite the saved setting
  /// with the already forced false.
  /// </summary>
  private bool showTooltipBeforeUnknown;

  [Header("Favorite Icon")]
  public GameObject favoriteIcon;
  public ItemMetadata Item { get; private set; }
  public bool Showing { get; set; }
  public UI_BaseTooltip LastTooltip { get; set; }

  public bool showFavorGuide;

  #region System

  public event System.Action<PointerEventData.InputButton, UI_ItemIcon> OnClick;

  protected override void Awake()
  {
    base.Awake();

    // Captures the background assigned in the scene or prefab before any rarity update replaces
    // it.
    if (bgImage != null)
    {
      defaultBGSprite = bgImage.sprite;
    }
  }

  private void OnDisable()
  {
    Showing = false;
  }

  private void OnDestroy()
  {
    // Dropping subscribers on destroy stops the event from holding references to the callers'
    // handlers.
    OnClick = null;
  }

  #endregion System

  public void OnSelect(BaseEventData eventData)
  {
    if (!showTooltip)
    {
      return;
    }

    // The lookup uses the item assigned by SetItem; if the id resolves to no entity, no tooltip
    // opens.
    ItemEntity entity = ItemDatabase.FindItemById(Item.entityID);

    if (entity == null)
    {
      return;
    }

    // Charms and stone tablets get their own tooltip types with extra options; every other type
    // falls back to the generic item tooltip, which only honours tooltipPosition.
    switch (entity.type)
    {
      case EItemType.Charm:

        UIManager.Instance.GetElement<UI_CharmTooltip>()
          .Open(this, rectTransform, new Vector2(15, 14), entity);

        if (showCategory)
        {
          UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateCategorySet(true);
        }

        if (tooltipPosition != null)
        {
          UIManager.Instance.GetElement<UI_CharmTooltip>().AttachToUITarget(tooltipPosition);
        }

        if (showFavorGuide)
        {
          UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateFavorGuide();
        }

        if (ignoreAvatarStatus)
        {
          UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateIgnoreAvatarStatus();
        }

        break;

      case EItemType.StoneTablet:
        UIManager.Instance.GetElement<UI_StoneTabletTooltip>()
          .Open(this, rectTransform, new Vector2(15, 14), entity);

        if (tooltipPosition != null)
        {
          UIManager.Instance.GetElement<UI_StoneTabletTooltip>().AttachToUITarget(tooltipPosition);
        }

        if (showFavorGuide)
        {
          UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ActivateFavorGuide();
        }
        break;

      default:

        UIManager.Instance.GetElement<UI_ItemTooltip>()
          .Open(this, rectTransform, new Vector2(15, 14), entity);

        if (tooltipPosition != null)
        {
          UIManager.Instance.GetElement<UI_ItemTooltip>().AttachToUITarget(tooltipPosition);
        }
        break;
    }
  }

  public void OnDeselect(BaseEventData eventData)
  {
    Showing = false;
  }

  public void SetFavorite(bool isFavorite, bool playAnimation = true)
  {
    if (favoriteIcon != null)
    {
      favoriteIcon.SetActive(isFavorite);

      // If there is animation to play
      if (isFavorite && playAnimation)
      {
        favoriteIcon.GetComponent<AutoSinScaler>().Activate();
      }
    }
  }

  /// <summary>
  /// Masks the slot by disabling and clearing every sub-icon, resetting the background to the
  /// default, turning tooltips off and dropping any tablet material.
  /// </summary>
  public void SetItemToUnkown(Sprite unknownItemSprite)
  {
    if (!isUnknown)
    {
      showTooltipBeforeUnknown = showTooltip;
      isUnknown = true;
    }
    // Forced off on every call, while the original value is saved only on the first call.
    showTooltip = false;
    iconImage.sprite = unknownItemSprite;

    foreach (var img in subIconImages)
    {
      img.enabled = false;
      img.sprite = null;
    }

    if (bgImage != null)
    {
      bgImage.sprite = defaultBGSprite;
    }

    UpdateIconSizes();

    UpdateIconMaterial(true);
  }

  public void SetItem(ItemMetadata item, System.Action<PointerEventData.InputButton, UI_ItemIcon> onClick = null)
  {
    // Only the sprites are cleared, so sub-icon slots beyond the new charm's count lose their
    // image but keep their enabled state.
    ClearSubIcons();

    if (isUnknown)
    {
      showTooltip = showTooltipBeforeUnknown;
      isUnknown = false;
    }

    Item = item;

    // Replaces any earlier handler rather than adding to it; passing null leaves the slot with no
    // click handling.
    OnClick = onClick;

    // Update Item sprite.
    ItemEntity entity = ItemDatabase.FindItemById(Item.entityID);
    if (entity != null)
    {
      iconImage.sprite = entity.Icon;

      // Set Sub Icons.
      if (entity.resourcePrefab && entity.resourcePrefab.TryGetComponent<Charm_Basic>
        (out Charm_Basic ResourceCharm))
      {
        // Sub-icon i takes the charm's i-th image and offset, so a charm reporting 2 sub-icons
        // fills slots 0 and 1; the count must not exceed subIconImages.Length.
        for (int i = 0; i < ResourceCharm.GetSubIconCount(); i++)
        {
          subIconImages[i].sprite = ResourceCharm.GetSubIconImage(new ItemPosition(0, 0), false, i);
          subIconImages[i].enabled = true;
          subIconImages[i].rectTransform.anchoredPosition = ResourceCharm.GetSubIconImageOffset(i);
        }
      }
    }

    // Sizes follow the sprites just assigned, so this must run after them.
    UpdateIconSizes();

    UpdateIconMaterial(false);

    if (bgImage != null)
    {
      UpdateRarityBG();
    }

    if (favoriteIcon != null)
    {
      // The favorite marker starts hidden; callers show it afterward with SetFavorite.
      favoriteIcon.SetActive(false);
    }
  }

  public void UpdateRarityBG()
  {
    ItemEntity entity = ItemDatabase.FindItemById(Item.entityID);
    if (entity != null)
    {
      // Dual items use the dual sprite set only when useRarityDualBG is on. In that set an
      // unmatched rarity falls back to common, while the normal set gives null for any rarity not
      // listed.
      if (entity.isDual && useRarityDualBG)
      {
        // Update BG Color.
        bgImage.sprite = entity.rarity switch
        {
          EItemRarity.Uncommon => uncommonBGSpriteDual,
          EItemRarity.Rare => rareBGSpriteDual,
          EItemRarity.Legend => legendBGSpriteDual,
          _ => commonBGSpriteDual,
        };
      }
      else
      {
        // Update BG Color.
        bgImage.sprite = entity.rarity switch
        {
          EItemRarity.Common => commonBGSprite,
          EItemRarity.Uncommon => uncommonBGSprite,
          EItemRarity.Rare => rareBGSprite,
          EItemRarity.Legend => legendBGSprite,
          _ => null,
        };
      }
    }
  }

  void ClearSubIcons()
  {
    foreach (var img in subIconImages)
    {
      img.sprite = null;
    }
  }

  void UpdateIconSizes()
  {
    foreach (var img in subIconImages)
    {
      img.rectTransform.sizeDelta = new Vector2(img.preferredWidth, img.preferredHeight);
    }

    iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
  }

  void UpdateIconMaterial(bool unknown)
  {
    // Comparing a material to false uses Unity's object check, so an unassigned or destroyed
    // material skips all material changes.
    if (tabletMaterial == false || tabletMaterial_Colorblind == false)
    {
      return;
    }

    ItemEntity entity = unknown ? null : ItemDatabase.FindItemById(Item.entityID);

    if (!unknown && entity && entity.type == EItemType.StoneTablet == true)
    {
      // A ColorblindMode option of 0 picks the normal tablet material; any other value, such as 1,
      // picks the colorblind one.
      int cb = OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0);

      if (cb == 0)
      {
        iconImage.material = tabletMaterial;
      }
      else
      {
        iconImage.material = tabletMaterial_Colorblind;
      }
    }
    else
    {
      // Unknown slots and non-tablet items go back to the image's default material.
      iconImage.material = iconImage.defaultMaterial;
    }
  }

  public void ClickButton()
  {
    // Reports a left click only when keyboard and mouse are not the current input; mouse clicks
    // arrive through OnPointerClick instead.
    if (!ControlsChangeHandler.Current.IsUsingKeyboardAndMouse)
    {
      OnClick?.Invoke(PointerEventData.InputButton.Left, this);
    }
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    // Passes on which button was pressed, so the handler can tell a left click from a right click.
    OnClick?.Invoke(eventData.button, this);
  }
}
