/*
 * Builds a charm item's tooltip from either a placed item instance or an item entity: name, type
 * line, category tags, level list, effect text, magic or companion details, activation criteria
 * and penalty. Open resets guides and flags, picks a starting preview offset in level, and calls
 * UpdateData, which branches on the kind of data it receives. Update lets the previous and next
 * tab inputs shift that offset and rebuild the view. Each UpdateData run destroys earlier keyword
 * buttons and category clones and restarts OpenKeywordsCoroutine, which waits before reading the
 * links in the laid-out effect text. SetPositionToTarget then places the category viewer beside
 * the tooltip on a side that has room.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player avatar comes from Connect; without one, hasUniquePairs is false, weapon lines are
/// red, the {NAME} placeholder becomes "..." and effect strings and costs are built with a null
/// player.
/// </summary>
public class UI_CharmTooltip : UI_BaseTooltip, IUIPlayerSettable {
  [HeaderAttribute("BG")]
  public RectTransform emptySpaceTransform;

  [HeaderAttribute("Info")]
  [SerializeField]
  private TMP_Text nameText;

  [SerializeField]
  private TMP_Text typeText;

  [SerializeField]
  private TMP_Text flavorText;

  [SerializeField]
  private TMP_Text levelText;

  [SerializeField]
  private Image iconImage;

  [SerializeField]
  private Image[] subIconImages = new Image[0];

  [HeaderAttribute("Category Info")]
  [SerializeField]
  private UI_CharmTooltipCategoryElement categoryElementOrigin;

  [SerializeField]
  private RectTransform categoryContainer;

  [HeaderAttribute("Show Category")]
  public bool showCategory;

  public bool showCategoryWithExpectAddition;

  [SerializeField]
  private UI_ItemCategoryViewer categoryViewer;

  /// <summary>
  /// Clones owned by this tooltip; each UpdateData run destroys all of them and clears the list
  /// before adding the new item's categories.
  /// </summary>
  private List<UI_CharmTooltipCategoryElement> categoryElements
      = new List<UI_CharmTooltipCategoryElement>();

  [HeaderAttribute("Keyword")]
  public UI_BratavexButton keywordPrefab;

  public UI_CharmTooltipKeyword keywordViewer;

  /// <summary>
  /// Destroyed and cleared at the end of each UpdateData run.
  /// </summary>
  public List<UI_BratavexButton> instantiatedKeywords = new List<UI_BratavexButton>();

  /// <summary>
  /// Handle of the pending keyword coroutine; it is stopped before a new one starts, so an older
  /// run cannot add keywords for effect text that has since been replaced, and it is set back to
  /// null when a run finishes.
  /// </summary>
  private Coroutine openKeywordsCoroutine;

  [SerializeField]
  private LocalizedString maxLevelString = new LocalizedString("UI_CharmTooltip_MaxLevel");

  [SerializeField]
  private LocalizedString overLevelString = new LocalizedString("UI_CharmTooltip_OverLevel");

  [HeaderAttribute("Colors")]
  [SerializeField]
  private Color inactiveColor = new Color(0.5f, 0.5f, 0.5f);

  [SerializeField]
  private Color criteriaColor = (Color)new Color32((byte)245, (byte)228, (byte)142, (byte)255);

  [SerializeField]
  private Color effectTitleColor = (Color)new Color32((byte)237, (byte)177, (byte)46, (byte)255);

  [SerializeField]
  private LocalizedString criteriaString = new LocalizedString("UI_CharmTooltip_Effect");

  [SerializeField]
  private LocalizedString minusLevelCriteriaString = new LocalizedString("UI_CharmTooltip_Criteria_MinusLevel");

  [HeaderAttribute("Level")]
  [SerializeField]
  private UI_CharmTierDisplay tierDisplay;

  [HeaderAttribute("Price")]
  [SerializeField]
  private RectTransform priceWrapper;

  [SerializeField]
  private TMP_Text priceText;

  [HeaderAttribute("Criteria")]
  [SerializeField]
  private RectTransform sephiriteDisableScreen;

  [SerializeField]
  private TMP_Text sephiriteCriteriaText;

  [SerializeField]
  private TMP_Text effectText;

  [HeaderAttribute("Effect")]
  [SerializeField]
  private LocalizedString effectTextBoxTitleString = new LocalizedString("UI_CharmTooltip_Effect");

  [SerializeField]
  private LocalizedString uniqueEffectRestrictionTitleString = new LocalizedString("UI_CharmTooltip_UniqueEffectRestriction");

  [SerializeField]
  private LocalizedString uniqudEffectString = new LocalizedString("UI_CharmTooltip_UniqueEffect");

  [SerializeField]
  private LocalizedString uniqudEffectStringWithForce = new LocalizedString("UI_CharmTooltip_UniqueEffectWithForce");

  public LocalizedString weaponRelatedEffectString = new LocalizedString("UI_CharmTooltip_WeaponRelatedEffect");

  [HeaderAttribute("Penalty")]
  [SerializeField]
  private LocalizedString penaltyTextBoxTitleString = new LocalizedString("UI_CharmTooltip_Penalty");

  [HeaderAttribute("Magic")]
  [SerializeField]
  private RectTransform magicZone;

  [SerializeField]
  private Image magicIconImage;

  [SerializeField]
  private TMP_Text magicNameText;

  [SerializeField]
  private TMP_Text magicCooldownValueText;

  [SerializeField]
  private TMP_Text magicMpCostText;

  [SerializeField]
  private TMP_Text magicParamHeaderText;

  [SerializeField]
  private TMP_Text magicDescriptionText;

  [SerializeField]
  private TMP_Text magicParamValueText;

  [HeaderAttribute("Companion")]
  [SerializeField]
  private RectTransform companionZone;

  [SerializeField]
  private Image companionIconImage;

  [SerializeField]
  private TMP_Text companionNameText;

  [SerializeField]
  private TMP_Text companionParamHeaderText;

  [SerializeField]
  private TMP_Text companionParamValueText;

  [SerializeField]
  private TMP_Text companionDescriptionText;

  [SerializeField]
  private TMP_Text penaltyText;

  [HeaderAttribute("Sephirite Select Guide")]
  [SerializeField]
  private RectTransform sephiriteSelectGuide;

  [HeaderAttribute("Trade Guide")]
  [SerializeField]
  private RectTransform buyGuide;

  [SerializeField]
  private RectTransform sellGuide;

  [HeaderAttribute("Enchant Guide")]
  [SerializeField]
  private RectTransform enchantGuide;

  [SerializeField]
  private RectTransform enchantSelectGuide;

  [HeaderAttribute("SkillQuickSlot Guide")]
  [SerializeField]
  private RectTransform skillQuickSlotGuide;

  [SerializeField]
  private RectTransform skillQuickSlotGuideJoystick;

  [HeaderAttribute("Throw Guide")]
  [SerializeField]
  private RectTransform throwGuide;

  [HeaderAttribute("Favor Guide")]
  [SerializeField]
  private RectTransform favorGuide;

  [HeaderAttribute("Level")]
  public bool showAllLevel;

  /// <summary>
  /// Preview offset added to the base level; Open gives it a starting value and the tab inputs in
  /// Update step it.
  /// </summary>
  private int level;

  [HeaderAttribute("Dimension Pocket")]
  [SerializeField]
  private LocalizedString cannotBringToTownHiddenItemString = new LocalizedString("UI_CharmTooltip_CannotBringToTown_HiddenItem");

  [SerializeField]
  private LocalizedString cannotBringToTownStartingItemString = new LocalizedString("UI_CharmTooltip_CannotBringToTown_StartingItem");

  /// <summary>
  /// Set by UpdateData and cleared by Open; OpenKeywordsCoroutine hands it to the category viewer.
  /// </summary>
  public ItemEntity currentEntity;

  private PlayerAvatar playerAvatar;

  /// <summary>
  /// Yield instructions cached in fields and reused by every keyword coroutine run; the realtime
  /// wait still elapses when the time scale is zero.
  /// </summary>
  private WaitForEndOfFrame wff = new WaitForEndOfFrame();

  private WaitForSecondsRealtime wfs = new WaitForSecondsRealtime(0.3f);

  /// <summary>
  /// Passed to BuildEffectString and GetCost. Open clears it after its own UpdateData call, so a
  /// call to ActivateIgnoreAvatarStatus made before Open affects that build only, and one made
  /// after Open affects later tab rebuilds until the next Open.
  /// </summary>
  public bool ignoreAvatarStatus;

  /// <summary>
  /// Runs every frame: reads the tab presses from the keyboard-and-mouse actions or the UI actions,
  /// depending on the active control scheme, and rebuilds the tooltip at the new offset. Nothing
  /// happens while UIInputModule.current is missing.
  /// </summary>
  private void Update() {
    if (UIInputModule.current) {
      bool prevTabPressed = false;
      bool nextTabPressed = false;
      if (ControlsChangeHandler.Current.IsUsingKeyboardAndMouse) {
        prevTabPressed = UIInputModule.current.prevTabAction.action.WasPressedThisFrame();
        nextTabPressed = UIInputModule.current.nextTabAction.action.WasPressedThisFrame();
      }
      else {
        prevTabPressed = UIInputModule.current.prevTabUIAction.action.WasPressedThisFrame();
        nextTabPressed = UIInputModule.current.nextTabUIAction.action.WasPressedThisFrame();
      }
      if (prevTabPressed) {
        // maxLevelOffset is the offset that reaches maxLevel. For an ItemMetadata the base is its
        // positive Enchant stat, or 0, and the offset stays 0 if its entity is not found. For any
        // other tooltip object both stay 0, so prev-tab walks level down to 0 and then holds it
        // there.
        int maxLevelOffset = 0;
        int baseLevel = 0;
        NewItemOwnInstance newItemOwnInstance = TooltipObject as NewItemOwnInstance;
        if (newItemOwnInstance != null && newItemOwnInstance.Charm) {
          maxLevelOffset = newItemOwnInstance.Charm.maxLevel - newItemOwnInstance.Charm.DisplayedLevel;
          baseLevel = newItemOwnInstance.Charm.DisplayedLevel;
        }
        else {
          ITooltip tooltip = TooltipObject;
          if (tooltip is ItemMetadata) {
            ItemMetadata itemMetadata = (ItemMetadata)tooltip;
            int enchant;
            if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(itemMetadata.instanceID, "Enchant"), out enchant) && enchant > 0) {
              baseLevel = enchant;
            }

            ItemEntity itemEntity = ItemDatabase.FindItemById(itemMetadata.entityID);
            if (itemEntity) {
              maxLevelOffset = itemEntity.resourcePrefab.GetComponent<Charm_Basic>().maxLevel - baseLevel;
            }
          }
        }

        // Prev-tab steps the preview offset down until the shown level (baseLevel + level) reaches
        // 0, then wraps to maxLevelOffset, the offset that shows maxLevel. Example: displayed 2,
        // max 5, level 0 gives offset -1, then -2 (level 0), then wraps to +3 (level 5).
        if (baseLevel + level > 0) {
          level--;
        }
        else {
          level = maxLevelOffset;
        }

        UpdateData(TooltipObject, level);
      }

      if (nextTabPressed) {
        // maxLevel comes from the live charm, the ItemEntity's prefab Charm_Basic, or the
        // metadata's database entity. baseLevel is the displayed level, the positive Enchant stat,
        // or 0 for a plain ItemEntity, so for a plain entity level runs 1 to maxLevel and then
        // wraps to 0.
        int baseLevel = 0;
        int maxLevel = 0;
        NewItemOwnInstance newItemOwnInstance2 = TooltipObject as NewItemOwnInstance;
        if (newItemOwnInstance2 != null && newItemOwnInstance2.Charm) {
          if (newItemOwnInstance2.Charm) {
            baseLevel = newItemOwnInstance2.Charm.DisplayedLevel;
            maxLevel = newItemOwnInstance2.Charm.maxLevel;
          }
          else {
            maxLevel = newItemOwnInstance2.Entity.resourcePrefab.GetComponent<Charm_Basic>().maxLevel;
          }
        }
        else {
          ItemEntity itemEntity2 = TooltipObject as ItemEntity;
          if (itemEntity2 != null) {
            maxLevel = itemEntity2.resourcePrefab.GetComponent<Charm_Basic>().maxLevel;
          }
          else {
            ITooltip tooltip2 = TooltipObject;
            if (tooltip2 is ItemMetadata) {
              ItemMetadata itemMetadata2 = (ItemMetadata)tooltip2;
              ItemEntity itemEntity3 = ItemDatabase.FindItemById(itemMetadata2.entityID);
              if (itemEntity3) {
                maxLevel = itemEntity3.resourcePrefab.GetComponent<Charm_Basic>().maxLevel;
              }

              int enchant;
              if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(itemMetadata2.instanceID, "Enchant"), out enchant) && enchant > 0) {
                baseLevel = enchant;
              }
            }
          }
        }

        // Next-tab steps the offset up until baseLevel + level reaches maxLevel, then wraps to
        // -baseLevel so the shown level becomes 0. Example: displayed 2, max 5: offsets 1, 2, 3,
        // then -2.
        if (baseLevel + level < maxLevel) {
          level++;
        }
        else {
          level = -baseLevel;
        }

        UpdateData(TooltipObject, level);
      }

      if (UIInputModule.current.showDetailTooltipAction.action.IsPressed()) {
        Debug.Log((object)"showDetailTooltipAction");
      }
    }
  }

  /// <summary>
  /// After the base placement, moves the category viewer: vertically so it stays within
  /// tooltipRoot's height, and horizontally to a side of the tooltip that has room.
  /// </summary>
  protected override void SetPositionToTarget() {
    base.SetPositionToTarget();
    float viewerShiftY = 0f;
    // gapToTop is the distance from the tooltip's anchored position to the top edge of the root;
    // a UI-attached tooltip is centred, so half its height is subtracted.
    float gapToTop = tooltipRoot.sizeDelta.y - rectTransform.anchoredPosition.y;//anchoredPosition：相对于锚点的位置。
    if (attachedUITarget) {
      gapToTop -= rectTransform.sizeDelta.y * 0.5f;
    }

    // Example: root height 1080, gapToTop 700 and viewer height 500 give 700 + 500 = 1200 ≥ 1080,
    // so viewerShiftY = 120, which lifts the viewer by the amount it would run past the root. A
    // viewer at least as tall as the root is lifted by the whole gapToTop instead.
    float preferredHeight = ((LayoutGroup)categoryViewer.verticalLayoutGroup).preferredHeight;
    if (preferredHeight >= tooltipRoot.sizeDelta.y) {
      viewerShiftY = gapToTop;
    }
    else if (gapToTop + preferredHeight >= tooltipRoot.sizeDelta.y) {
      viewerShiftY = gapToTop + preferredHeight - tooltipRoot.sizeDelta.y;
    }

    // Tooltips on world targets get no vertical shift at all.
    if (attachedWorldTarget) {
      viewerShiftY = 0f;
    }

    // fitsRight tests for 120 units of room to the right, fitsLeft for room to the left; the side
    // that is checked follows flipX.
    bool fitsRight = rectTransform.anchoredPosition.x + rectTransform.sizeDelta.x + 120f <= tooltipRoot.sizeDelta.x;
    bool fitsLeft = rectTransform.anchoredPosition.x - 120f >= 0f;
    bool fitsOnCheckedSide;
    if (!flipX) {
      fitsOnCheckedSide = fitsRight;
    }
    else {
      fitsOnCheckedSide = fitsLeft;
    }

    // Case by case: flipX false with room on the right puts the viewer to the right (top-right
    // anchor, top-left pivot, 2 units out), and without room it goes to the left. flipX true with
    // room on the left puts it to the left, and without room it goes to the right.
    RectTransform viewerTransform = categoryViewer.rectTransform;
    if (flipX ^ fitsOnCheckedSide) {
      viewerTransform.anchorMin = new Vector2(1f, 1f);
      viewerTransform.anchorMax = new Vector2(1f, 1f);
      viewerTransform.pivot = new Vector2(0f, 1f);
      viewerTransform.anchoredPosition = new Vector2(2f, viewerShiftY);
    }
    else {
      viewerTransform.anchorMin = new Vector2(0f, 1f);
      viewerTransform.anchorMax = new Vector2(0f, 1f);
      viewerTransform.pivot = new Vector2(1f, 1f);
      viewerTransform.anchoredPosition = new Vector2(-2f, viewerShiftY);
    }
  }

  /// <summary>
  /// Stores the avatar used for unique pairs, weapon matching, name replacement and effect strings,
  /// and hides the category template so that only its clones appear.
  /// </summary>
  public void Connect(GameObject playerObject) {
    playerAvatar = playerObject.GetComponent<PlayerAvatar>();
    ((Component)categoryElementOrigin).gameObject.SetActive(false);
  }

  /// <summary>
  /// After this call the player-dependent branches in UpdateData behave as if no player exists.
  /// </summary>
  public void Disconnect() {
    playerAvatar = null;
  }

  /// <summary>
  /// Rebuilds every field from data at preview offset virtualLevelOffset. It handles three cases: a
  /// NewItemOwnInstance, using its live charm or, without one, its entity's prefab Charm_Basic; an
  /// IItemEntity resolved by id, or an ItemEntity used directly; and anything else, which only logs
  /// an error. In every case the shared sub-icon resizing and keyword reset at the end still run.
  /// </summary>
  private void UpdateData(ITooltip data, int virtualLevelOffset) {
    PlayerAvatar player = playerAvatar;
    // When the inventory has unique pairs, each effect text gets the forced-unique header even if
    // the charm is not unique itself.
    bool hasUniquePairs = player != null && player.Inventory.uniquePairCount > 0;
    // Clearing the sprites first keeps icons from the previous item from staying on screen when
    // the new charm has fewer sub-icons.
    foreach (Image image in subIconImages) {
      image.sprite = null;
    }

    int enchantLevel = 0;
    // Only IItemInstance data carries an enchant level; entity data keeps 0, so no star is
    // appended and tiers get 0.
    IItemInstance itemInstance = data as IItemInstance;
    if (itemInstance != null) {
      int enchant;
      // enchantLevel is read from the global stat; it also decides whether the star is appended to
      // the name.
      if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(itemInstance.IUID, "Enchant"), out enchant) && enchant > 0) {
        enchantLevel = enchant;
      }
    }

    ItemEntity itemEntity = null;
    // IItemEntity is tested before ItemEntity and is resolved through the database by id; if the
    // lookup fails, itemEntity stays null and non-instance data falls through to the error log.
    IItemEntity itemEntity2 = data as IItemEntity;
    if (itemEntity2 != null) {
      itemEntity = ItemDatabase.FindItemById(itemEntity2.IEntityID);
    }
    else {
      ItemEntity itemEntity3 = data as ItemEntity;
      if (itemEntity3 != null) {
        itemEntity = itemEntity3;
      }
    }

    string enchantStar = "";
    if (enchantLevel > 0) {
      enchantStar = " ★";
    }

    NewItemOwnInstance newItemOwnInstance = data as NewItemOwnInstance;
    if (newItemOwnInstance != null) {
      ItemEntity entity = newItemOwnInstance.Entity;
      currentEntity = entity;
      // The live charm's type decides the suffix. The prefab is consulted only when that gave
      // none, including when there is no live charm. Charm_Magic is tested before
      // Charm_WeaponSkill in both places.
      string typeSuffix = "";
      if (newItemOwnInstance.Charm) {
        if (newItemOwnInstance.Charm is Charm_Magic) {
          typeSuffix = "(" + Loc._("ItemType_Charm_Magic") + ")";
        }
        else if (newItemOwnInstance.Charm is Charm_WeaponSkill) {
          typeSuffix = "(" + Loc._("ItemType_Charm_WeaponSkill") + ")";
        }
      }

      if (string.IsNullOrEmpty(typeSuffix) && entity.resourcePrefab) {
        if (entity.resourcePrefab.TryGetComponent<Charm_Magic>(out Charm_Magic charm_Magic)) {
          typeSuffix = "(" + Loc._("ItemType_Charm_Magic") + ")";
        }
        else if (entity.resourcePrefab.TryGetComponent<Charm_WeaponSkill>(out Charm_WeaponSkill charm_WeaponSkill)) {
          typeSuffix = "(" + Loc._("ItemType_Charm_WeaponSkill") + ")";
        }
      }

      // Word order follows the language: pt-BR puts the type name first and the rarity last, and
      // other languages do the reverse. A dual item adds the dual keyword's text, or the literal
      // "BOND" when that keyword is missing, between the two names. The type suffix ends the line
      // in every branch.
      if (!attachedWorldTarget) {
        string separator = Loc._("#SeparatorSpace");
        string dualName = "BOND";
        ((Component)typeText).gameObject.SetActive(true);
        string rarityName = ItemDatabase.GetItemRarityName(entity.rarity).ToString();
        string typeName = ItemDatabase.GetItemTypeName(entity.type).ToString();
        bool isPtBr = LocalizationManager.Instance.CurrentLanguage == "pt-BR";
        if (entity.isDual) {
          KeywordEntity dualKeyword = KeywordDatabase.GetEntity("ItemRarity_Dual");
          if ((Object)dualKeyword != (Object)null) {
            dualName = dualKeyword.Convert(true, false);
          }

          if (isPtBr) {
            ((TMP_Text)typeText).text = typeName + separator + dualName + separator + rarityName + typeSuffix;
          }
          else {
            ((TMP_Text)typeText).text = rarityName + separator + dualName + separator + typeName + typeSuffix;
          }
        }
        else if (isPtBr) {
          ((TMP_Text)typeText).text = typeName + separator + rarityName + typeSuffix;
        }
        else {
          ((TMP_Text)typeText).text = rarityName + separator + typeName + typeSuffix;
        }
      }
      else {
        ((Component)typeText).gameObject.SetActive(false);
      }

      // Object.Destroy only takes effect at the end of the frame, so the list is cleared
      // separately right away.
      foreach (UI_CharmTooltipCategoryElement charmTooltipElement in categoryElements) {
        Object.Destroy((Object)((Component)charmTooltipElement).gameObject);
      }

      categoryElements.Clear();
      // On this path categories come from the live charm's GetItemCategory; without a live charm
      // no category clones are made.
      if ((Object)newItemOwnInstance.Charm != (Object)null) {
        foreach (string category in newItemOwnInstance.Charm.GetItemCategory()) {
          UI_CharmTooltipCategoryElement charmTooltipCategoryElement = Object.Instantiate(categoryElementOrigin, (Transform)categoryContainer);
          ((Component)charmTooltipCategoryElement).gameObject.SetActive(true);
          charmTooltipCategoryElement.SetCategory(category);
          categoryElements.Add(charmTooltipCategoryElement);
        }
      }

      // TMP's VertexGradient takes top-left, top-right, bottom-left and bottom-right colors, so a
      // dual name fades from the rarity color at the top to the dual keyword's color at the
      // bottom. The base color is set to white so that it does not tint the gradient.
      if (entity.isDual) {
        KeywordEntity dualKeyword = KeywordDatabase.GetEntity("ItemRarity_Dual");
        if ((Object)dualKeyword != (Object)null) {
          Color colorViaItemRarity = ItemDatabase.GetColorViaItemRarity(entity.rarity);
          VertexGradient colorGradient = new VertexGradient(colorViaItemRarity, colorViaItemRarity, dualKeyword.textColor, dualKeyword.textColor);
          ((Graphic)nameText).color = Color.white;
          ((TMP_Text)nameText).colorGradient = colorGradient;
          ((TMP_Text)nameText).enableVertexGradient = true;
        }
        else {
          ((Graphic)nameText).color = ItemDatabase.GetColorViaItemRarity(entity.rarity);
          ((TMP_Text)nameText).enableVertexGradient = false;
        }
      }
      else {
        ((Graphic)nameText).color = ItemDatabase.GetColorViaItemRarity(entity.rarity);
        ((TMP_Text)nameText).enableVertexGradient = false;
      }

      // The star is added only when the Enchant stat parsed above is positive.
      string displayName = entity.Name + enchantStar;
      ((TMP_Text)nameText).text = displayName;
      iconImage.sprite = entity.Icon;
      ((Graphic)iconImage).rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth
          , iconImage.preferredHeight);
      // Sub-icons come from the live charm and its position in the grid; otherwise they come from
      // the prefab's Charm_Basic with a default position.
      if (newItemOwnInstance.Charm) {
        for (int j = 0; j < newItemOwnInstance.Charm.GetSubIconCount(); j++) {
          subIconImages[j].sprite = newItemOwnInstance.Charm.GetSubIconImage(newItemOwnInstance.Position
              , (bool)newItemOwnInstance.Charm, j);
          ((Graphic)subIconImages[j]).rectTransform.anchoredPosition = newItemOwnInstance.Charm
              .GetSubIconImageOffset(j);
        }
      }
      else if (entity.resourcePrefab) {
        Charm_Basic component = entity.resourcePrefab.GetComponent<Charm_Basic>();
        if (component) {
          for (int k = 0; k < component.GetSubIconCount(); k++) {
            subIconImages[k].sprite = component.GetSubIconImage(default(ItemPosition), false, k);
            ((Graphic)subIconImages[k]).rectTransform.anchoredPosition = component
                .GetSubIconImageOffset(k);
          }
        }
      }

      StringBuilder flavorBuilder = new StringBuilder();
      // The line is white when the player's current weapon type equals relatedWeapon, and red
      // otherwise, including when there is no player or no weapon. The line already ends in a
      // newline and AppendLine adds another, so a blank line separates it from the flavor line.
      if (newItemOwnInstance.Charm && newItemOwnInstance.Charm.isWeaponRelatedCharm) {
        bool weaponMatches = false;
        WeaponControllerSimple weaponControllerSimple = player
            ? ((Component)player).GetComponent<WeaponControllerSimple>()
            : null;
        if (weaponControllerSimple && weaponControllerSimple.currentWeapon
            && weaponControllerSimple.currentWeapon.weaponType == newItemOwnInstance.Charm.relatedWeapon) {
          weaponMatches = true;
        }

        EWeaponType relatedWeapon = newItemOwnInstance.Charm.relatedWeapon;
        string weaponRelatedLine;
        if (weaponMatches) {
          weaponRelatedLine = "<color=white>" + Loc.Convert(weaponRelatedEffectString.ToString(), "WEAPON"
              , WeaponDatabase.GetWeaponTypeName(relatedWeapon), true) + "</color>\n";
        }
        else {
          weaponRelatedLine = "<color=red>" + Loc.Convert(weaponRelatedEffectString.ToString(), "WEAPON"
              , WeaponDatabase.GetWeaponTypeName(relatedWeapon), true) + "</color>\n";
        }

        flavorBuilder.AppendLine(weaponRelatedLine);
      }

      // Flavor text is added only for tooltips attached to UI. The entity with id 5000 gets {NAME}
      // replaced by the player's name in red. A magic charm with contained magic fills MAGIC_NAME
      // in its flavor text.
      if (!attachedWorldTarget) {
        if (entity.id == 5000) {
          string playerName = (player ? player.Name : "...");
          flavorBuilder.AppendLine(entity.aFlavorText.ToString()
              .Replace("{NAME}", "<color=red>" + playerName + "</color>"));
        }
        else if (newItemOwnInstance.Charm) {
          string flavorLine;
          if (newItemOwnInstance.Charm is Charm_Magic charm_Magic2 && charm_Magic2.ContainedMagic) {
            flavorLine = Loc.Convert(entity.aFlavorText.ToString(), "MAGIC_NAME", charm_Magic2.ContainedMagic.aName.ToString()
                    , true);
          }
          else {
            flavorLine = entity.aFlavorText.ToString();
          }

          flavorBuilder.AppendLine(flavorLine);
        }

        // In test mode the entity's asset name and the instance id are appended for inspection.
        if (ScreenFader.Instance && ScreenFader.Instance.IsTestMode) {
          flavorBuilder.AppendLine("EntityName:" + ((Object)entity).name + "\nInstanceID:" + newItemOwnInstance.InstanceID.ToString());
        }
      }

      // Trim drops the trailing newline added by AppendLine; an empty builder hides flavorText
      // entirely.
      if (flavorBuilder.Length > 0) {
        ((Component)flavorText).gameObject.SetActive(true);
        ((TMP_Text)flavorText).text = ((object)flavorBuilder).ToString().Trim();
      }
      else {
        ((Component)flavorText).gameObject.SetActive(false);
      }

      if ((Object)newItemOwnInstance.Charm != (Object)null) {
        string currentColor = "";
        int entryCount = 0;
        StringBuilder levelListBuilder = new StringBuilder();
        // Capped with Mathf.Min, so an over-level charm highlights maxLevel; a negative displayed
        // level matches no entry, and every number stays grey.
        int highlightedLevel = Mathf.Min(newItemOwnInstance.Charm.DisplayedLevel, newItemOwnInstance.Charm.maxLevel);
        // Builds a list with only the highlighted number in yellow. Example: maxLevel 3, highlight
        // 1 gives "<color=#707070>0 / </color><color=yellow>1</color><color=#707070> / 2 /
        // 3</color>"; after the yellow entry the grey tag is reopened at once, so only one entry
        // is ever wrapped in yellow.
        for (int entryLevel = 0; entryLevel <= newItemOwnInstance.Charm.maxLevel; entryLevel++) {
          if (entryCount++ > 0) {
            levelListBuilder.Append(" / ");
          }

          string entryColor = ((entryLevel == highlightedLevel) ? "yellow" : "#707070");
          if (entryColor != currentColor) {
            if (currentColor != "") {
              levelListBuilder.Append("</color>");
            }

            levelListBuilder.Append("<color=" + entryColor + ">");
            currentColor = entryColor;
          }

          levelListBuilder.Append(entryLevel);
          if (currentColor != "#707070") {
            levelListBuilder.Append("</color><color=#707070>");
            currentColor = "#707070";
          }
        }

        levelListBuilder.Append("</color>");
        string overLevelWarning = "";
        int overLevel = 0;
        // When the displayed level is over maxLevel, a warning shows the excess, e.g. displayed 7
        // with max 5 gives "+2". overLevel carries that excess into BuildEffectString.
        if (newItemOwnInstance.Charm.DisplayedLevel > newItemOwnInstance.Charm.maxLevel) {
          int excess = newItemOwnInstance.Charm.DisplayedLevel - newItemOwnInstance.Charm.maxLevel;
          overLevelWarning = " <sprite=\"Keyword\" name=\"Warning\"> "
              + Loc.Convert(overLevelString.ToString(), "OVERFLOW", excess.ToString("+0;-#"), true);
          overLevel = newItemOwnInstance.Charm.DisplayedLevel - newItemOwnInstance.Charm.maxLevel;
        }

        // The live path passes the displayed level as the current tier, and the entity paths pass
        // enchantLevel in that position.
        tierDisplay.SetTier(newItemOwnInstance.Charm.maxLevel, newItemOwnInstance.Charm.DisplayedLevel
            , virtualLevelOffset, enchantLevel);
        ((TMP_Text)levelText).text = Loc.Convert(maxLevelString.ToString(), "LEVEL", ((object)levelListBuilder).ToString()
                , true) + overLevelWarning;
        // When the effect is off, overrideColorTags forces inactiveColor over every color tag in
        // the effect text; otherwise the tags keep their own colors over white.
        if (newItemOwnInstance.Charm.IsEffectEnabled) {
          ((Graphic)effectText).color = Color.white;
          ((TMP_Text)effectText).overrideColorTags = false;
        }
        else {
          ((TMP_Text)effectText).overrideColorTags = true;
          ((Graphic)effectText).color = inactiveColor;
        }

        string effectString;
        // The own-unique header takes priority over the forced header used when the inventory has
        // unique pairs. Example: displayed 7, max 5 and offset -2 give level 5 and an offset
        // argument of -2 + 2 = 0.
        if (newItemOwnInstance.Charm.isUniqueEffect) {
          // The level passed is the displayed level plus the preview offset; the offset argument
          // also includes the overflow, overLevel.
          effectString = "<color=#ffb86dff>[" + uniqudEffectString.ToString() + "]</color>\n"
              + newItemOwnInstance.Charm.BuildEffectString(player, "- <indent=6.6666>", "</indent>"
              , newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset, virtualLevelOffset + overLevel
              , false, ignoreAvatarStatus);
        }
        else if (hasUniquePairs) {
          effectString = "<color=#ffb86dff>[" + uniqudEffectStringWithForce.ToString() + "]</color>\n"
              + newItemOwnInstance.Charm.BuildEffectString(player, "- <indent=6.6666>", "</indent>"
              , newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset, virtualLevelOffset + overLevel
              , false, ignoreAvatarStatus);
        }
        else {
          effectString = newItemOwnInstance.Charm.BuildEffectString(player, "- <indent=6.6666>", "</indent>"
              , newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset, virtualLevelOffset + overLevel
              , false, ignoreAvatarStatus);
        }

        ((TMP_Text)effectText).text = effectString;
        // For a magic charm whose effect is on and while the shop panel is closed, the quick slot
        // guide for the active control scheme is shown. Open hides both guides before it rebuilds,
        // but tab rebuilds never hide them.
        IMagicCharm magicCharm = newItemOwnInstance.Charm as IMagicCharm;
        if (magicCharm != null) {
          if (newItemOwnInstance.Charm.IsEffectEnabled && !UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened) {
            if (ControlsChangeHandler.Current.IsUsingKeyboardAndMouse) {
              ((Component)skillQuickSlotGuide).gameObject.SetActive(true);
            }
            else {
              ((Component)skillQuickSlotGuideJoystick).gameObject.SetActive(true);
            }
          }

          ((Component)magicZone).gameObject.SetActive(true);
          ActiveSkill activeSkill = magicCharm.ContainedMagic.magicPrefab.GetComponent<ActiveSkill>();
          magicIconImage.sprite = magicCharm.ContainedMagic.icon;
          // MP cost is looked up through LevelToIdx(previewLevel), while the skill specs receive
          // previewLevel itself.
          int previewLevel = newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset;
          ((TMP_Text)magicCooldownValueText).text = magicCharm.ContainedMagic.cooldownTime.ToString();
          ((TMP_Text)magicNameText).text = magicCharm.ContainedMagic.Name;
          ((TMP_Text)magicMpCostText).text = magicCharm.GetCost(player, newItemOwnInstance.Charm.LevelToIdx(previewLevel)
                  , ignoreAvatarStatus).ToString()
              + " MP";
          ((TMP_Text)magicDescriptionText).text = activeSkill.GetEffectString(false, 0f);
          ((TMP_Text)magicParamHeaderText).text = activeSkill.GetSpecsHeader(previewLevel);
          ((TMP_Text)magicParamValueText).text = activeSkill.GetSpecsValue(previewLevel);
        }
        else {
          ((Component)magicZone).gameObject.SetActive(false);
        }

        // Companion data is indexed through LevelToIdx of the previewed level. An icon without a
        // sprite gets zero size, so it takes no space.
        ICompanionCharm companionCharm = newItemOwnInstance.Charm as ICompanionCharm;
        if (companionCharm != null) {
          int companionIdx = newItemOwnInstance.Charm.LevelToIdx(newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset
              );
          ((Component)companionZone).gameObject.SetActive(true);
          companionIconImage.sprite = companionCharm.GetCompanionIcon(companionIdx);
          ((Graphic)companionIconImage).rectTransform.sizeDelta = (((Object)companionIconImage.sprite != (Object)null)
              ? new Vector2(companionIconImage.preferredWidth, companionIconImage.preferredHeight)
              : Vector2.zero);
          ((TMP_Text)companionNameText).text = companionCharm.GetCompanionName(companionIdx);
          ((TMP_Text)companionDescriptionText).text = companionCharm.GetCompanionDescription(companionIdx);
          ((TMP_Text)companionParamHeaderText).text = companionCharm.GetCompanionParamHeader(companionIdx);
          ((TMP_Text)companionParamValueText).text = companionCharm.GetCompanionParamValue(companionIdx);
        }
        else {
          ((Component)companionZone).gameObject.SetActive(false);
        }

        // A disabled effect lists its reasons: criteria that are not met at the instance's grid
        // cell (XIdx, YIdx), and a negative displayed level. The disable screen and the criteria
        // header appear only if at least one reason was added.
        if (newItemOwnInstance.Charm.IsEffectEnabled) {
          ((Component)sephiriteDisableScreen).gameObject.SetActive(false);
        }
        else {
          StringBuilder criteriaBuilder = new StringBuilder();
          if ((Object)newItemOwnInstance.Charm.criteria != (Object)null && !newItemOwnInstance.Charm.criteria.IsActivePosition(newItemOwnInstance
              , newItemOwnInstance.Charm.Inventory, new ItemPosition(newItemOwnInstance.XIdx, newItemOwnInstance
              .YIdx))) {
            criteriaBuilder.AppendLine(((object)newItemOwnInstance.Charm.criteria).ToString());
          }

          if (newItemOwnInstance.Charm.DisplayedLevel < 0) {
            criteriaBuilder.AppendLine(minusLevelCriteriaString.ToString());
          }

          if (criteriaBuilder.Length > 0) {
            ((TMP_Text)sephiriteCriteriaText).text = string.Format("<color=red><{0}></color>\n"
                    , (object)criteriaString) + ((object)criteriaBuilder).ToString().Trim();
          }
          else {
            ((TMP_Text)sephiriteCriteriaText).text = "";
          }

          ((Component)sephiriteDisableScreen).gameObject.SetActive(criteriaBuilder.Length > 0);
        }

        // The penalty box appears only for a non-empty penalty string, tinted white or
        // inactiveColor depending on IsPenaltyEnabled.
        string penaltyString = newItemOwnInstance.Charm.GetPenaltyString();
        if (!string.IsNullOrEmpty(penaltyString)) {
          ((Component)penaltyText).gameObject.SetActive(true);
          if (newItemOwnInstance.Charm.IsPenaltyEnabled) {
            ((Graphic)penaltyText).color = Color.white;
          }
          else {
            ((Graphic)penaltyText).color = inactiveColor;
          }

          ((TMP_Text)penaltyText).text = string.Format("<color=red>{0} :</color>{1}", (object)penaltyTextBoxTitleString
              , (object)penaltyString);
        }
        else {
          ((Component)penaltyText).gameObject.SetActive(false);
        }
      }
      else {
        // Without a live charm the prefab's Charm_Basic is used: the highlight is the offset
        // capped at maxLevel, the effect level is enchantLevel plus the offset, and the effect is
        // always drawn as enabled.
        Charm_Basic charm_Basic = entity.resourcePrefab.GetComponent<Charm_Basic>();
        if (charm_Basic) {
          string currentColor = "";
          int entryCount = 0;
          StringBuilder levelListBuilder = new StringBuilder();
          int highlightedLevel = Mathf.Min(virtualLevelOffset, charm_Basic.maxLevel);
          for (int entryLevel = 0; entryLevel <= charm_Basic.maxLevel; entryLevel++) {
            if (entryCount++ > 0) {
              levelListBuilder.Append(" / ");
            }

            string entryColor = ((entryLevel == highlightedLevel) ? "yellow" : "#707070");
            if (entryColor != currentColor) {
              if (currentColor != "") {
                levelListBuilder.Append("</color>");
              }

              levelListBuilder.Append("<color=" + entryColor + ">");
              currentColor = entryColor;
            }

            levelListBuilder.Append(entryLevel);
            if (currentColor != "#707070") {
              levelListBuilder.Append("</color><color=#707070>");
              currentColor = "#707070";
            }
          }

          levelListBuilder.Append("</color>");
          // The prefab path has no displayed level of its own, so enchantLevel fills both tier
          // positions.
          tierDisplay.SetTier(charm_Basic.maxLevel, enchantLevel, virtualLevelOffset, enchantLevel);
          ((TMP_Text)levelText).text = Loc.Convert(maxLevelString.ToString(), "LEVEL", ((object)levelListBuilder).ToString()
                  , true);
          string effectString;
          if (charm_Basic.isUniqueEffect) {
            effectString = "<color=#ffb86dff>[" + uniqudEffectString.ToString() + "]</color>\n"
                + charm_Basic.BuildEffectString(player, "- <indent=6.6666>", "</indent>", enchantLevel + virtualLevelOffset
                , virtualLevelOffset, false, ignoreAvatarStatus);
          }
          else if (hasUniquePairs) {
            effectString = "<color=#ffb86dff>[" + uniqudEffectStringWithForce.ToString() + "]</color>\n"
                + charm_Basic.BuildEffectString(player, "- <indent=6.6666>", "</indent>", enchantLevel + virtualLevelOffset
                , virtualLevelOffset, false, ignoreAvatarStatus);
          }
          else {
            effectString = charm_Basic.BuildEffectString(player, "- <indent=6.6666>", "</indent>", enchantLevel + virtualLevelOffset
                , virtualLevelOffset, false, ignoreAvatarStatus);
          }

          ((TMP_Text)effectText).text = effectString;
          ((Graphic)effectText).color = Color.white;
          ((TMP_Text)effectText).overrideColorTags = false;
          // On the prefab paths cost and specs are indexed by virtualLevelOffset directly rather
          // than through LevelToIdx, and no quick slot guide is shown.
          IMagicCharm magicCharm2 = charm_Basic as IMagicCharm;
          if (magicCharm2 != null) {
            ((Component)magicZone).gameObject.SetActive(true);
            ActiveSkill activeSkill = magicCharm2.ContainedMagic.magicPrefab.GetComponent<ActiveSkill>();
            magicIconImage.sprite = magicCharm2.ContainedMagic.icon;
            ((TMP_Text)magicCooldownValueText).text = magicCharm2.ContainedMagic.cooldownTime.ToString();
            ((TMP_Text)magicNameText).text = magicCharm2.ContainedMagic.Name;
            ((TMP_Text)magicMpCostText).text = magicCharm2.GetCost(player, virtualLevelOffset, ignoreAvatarStatus)
                    .ToString()
                + " MP";
            ((TMP_Text)magicDescriptionText).text = activeSkill.GetEffectString(false, 0f);
            ((TMP_Text)magicParamHeaderText).text = activeSkill.GetSpecsHeader(virtualLevelOffset);
            ((TMP_Text)magicParamValueText).text = activeSkill.GetSpecsValue(virtualLevelOffset);
          }
          else {
            ((Component)magicZone).gameObject.SetActive(false);
          }

          ICompanionCharm companionCharm2 = charm_Basic as ICompanionCharm;
          if (companionCharm2 != null) {
            ((Component)companionZone).gameObject.SetActive(true);
            companionIconImage.sprite = companionCharm2.GetCompanionIcon(virtualLevelOffset);
            ((Graphic)companionIconImage).rectTransform.sizeDelta = (((Object)companionIconImage.sprite != (Object)null)
                ? new Vector2(companionIconImage.preferredWidth, companionIconImage.preferredHeight)
                : Vector2.zero);
            ((TMP_Text)companionNameText).text = companionCharm2.GetCompanionName(virtualLevelOffset);
            ((TMP_Text)companionDescriptionText).text = companionCharm2.GetCompanionDescription(virtualLevelOffset);
            ((TMP_Text)companionParamHeaderText).text = companionCharm2.GetCompanionParamHeader(virtualLevelOffset);
            ((TMP_Text)companionParamValueText).text = companionCharm2.GetCompanionParamValue(virtualLevelOffset);
          }
          else {
            ((Component)companionZone).gameObject.SetActive(false);
          }

          // With no grid position to test, the criteria box is shown whenever the charm defines
          // any criteria.
          if ((Object)charm_Basic.criteria != (Object)null) {
            ((Component)sephiriteDisableScreen).gameObject.SetActive(true);
            ((TMP_Text)sephiriteCriteriaText).text = string.Format("<color=red><{0}></color>\n", (object)criteriaString)
                + ((object)charm_Basic.criteria).ToString();
          }
          else {
            ((Component)sephiriteDisableScreen).gameObject.SetActive(false);
          }

          // The penalty is always drawn white on this path, since there is no live charm to report
          // whether it is enabled.
          string penaltyString2 = charm_Basic.GetPenaltyString();
          if (!string.IsNullOrEmpty(penaltyString2)) {
            ((Component)penaltyText).gameObject.SetActive(true);
            ((Graphic)penaltyText).color = Color.white;
            ((TMP_Text)penaltyText).text = string.Format("<color=red>{0} :</color>{1}", (object)penaltyTextBoxTitleString
                , (object)penaltyString2);
          }
          else {
            ((Component)penaltyText).gameObject.SetActive(false);
          }
        }
      }
    }
    else if (itemEntity) {
      // Entity data with no instance: the charm comes from the resource prefab, and enchantLevel
      // stays 0 unless the same object is also an IItemInstance.
      ItemEntity entity = itemEntity;
      currentEntity = entity;
      string typeSuffix = "";
      Charm_Basic charm_Basic2 = entity.resourcePrefab.GetComponent<Charm_Basic>();
      if (charm_Basic2) {
        if (charm_Basic2 is Charm_Magic) {
          typeSuffix = "(" + Loc._("ItemType_Charm_Magic") + ")";
        }
        else if (charm_Basic2 is Charm_WeaponSkill) {
          typeSuffix = "(" + Loc._("ItemType_Charm_WeaponSkill") + ")";
        }
      }

      if (!attachedWorldTarget) {
        string separator = Loc._("#SeparatorSpace");
        string dualName = "BOND";
        ((Component)typeText).gameObject.SetActive(true);
        string rarityName = ItemDatabase.GetItemRarityName(entity.rarity).ToString();
        string typeName = ItemDatabase.GetItemTypeName(entity.type).ToString();
        bool isPtBr = LocalizationManager.Instance.CurrentLanguage == "pt-BR";
        if (entity.isDual) {
          KeywordEntity dualKeyword = KeywordDatabase.GetEntity("ItemRarity_Dual");
          if ((Object)dualKeyword != (Object)null) {
            dualName = dualKeyword.Convert(true, false);
          }

          if (isPtBr) {
            ((TMP_Text)typeText).text = typeName + separator + dualName + separator + rarityName + typeSuffix;
          }
          else {
            ((TMP_Text)typeText).text = rarityName + separator + dualName + separator + typeName + typeSuffix;
          }
        }
        else if (isPtBr) {
          ((TMP_Text)typeText).text = typeName + separator + rarityName + typeSuffix;
        }
        else {
          ((TMP_Text)typeText).text = rarityName + separator + typeName + typeSuffix;
        }
      }
      else {
        ((Component)typeText).gameObject.SetActive(false);
      }

      foreach (UI_CharmTooltipCategoryElement charmTooltipElement2 in categoryElements) {
        Object.Destroy((Object)((Component)charmTooltipElement2).gameObject);
      }

      categoryElements.Clear();
      // Categories here come from the entity's own categories list rather than from a charm.
      foreach (string category in entity.categories) {
        UI_CharmTooltipCategoryElement charmTooltipCategoryElement2 = Object.Instantiate(categoryElementOrigin, (Transform)categoryContainer);
        ((Component)charmTooltipCategoryElement2).gameObject.SetActive(true);
        charmTooltipCategoryElement2.SetCategory(category);
        categoryElements.Add(charmTooltipCategoryElement2);
      }

      Charm_Basic charm_Basic3 = entity.resourcePrefab.GetComponent<Charm_Basic>();
      if (entity.isDual) {
        KeywordEntity dualKeyword = KeywordDatabase.GetEntity("ItemRarity_Dual");
        if ((Object)dualKeyword != (Object)null) {
          Color colorViaItemRarity2 = ItemDatabase.GetColorViaItemRarity(entity.rarity);
          VertexGradient colorGradient2 = new VertexGradient(colorViaItemRarity2, colorViaItemRarity2, dualKeyword.textColor, dualKeyword.textColor);
          ((Graphic)nameText).color = Color.white;
          ((TMP_Text)nameText).colorGradient = colorGradient2;
          ((TMP_Text)nameText).enableVertexGradient = true;
        }
        else {
          ((Graphic)nameText).color = ItemDatabase.GetColorViaItemRarity(entity.rarity);
          ((TMP_Text)nameText).enableVertexGradient = false;
        }
      }
      else {
        ((Graphic)nameText).color = ItemDatabase.GetColorViaItemRarity(entity.rarity);
        ((TMP_Text)nameText).enableVertexGradient = false;
      }

      string displayName = entity.Name + enchantStar;
      ((TMP_Text)nameText).text = displayName;
      iconImage.sprite = entity.Icon;
      ((Graphic)iconImage).rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth
          , iconImage.preferredHeight);
      for (int m = 0; m < charm_Basic3.GetSubIconCount(); m++) {
        subIconImages[m].sprite = charm_Basic3.GetSubIconImage(default(ItemPosition), false, m);
        ((Graphic)subIconImages[m]).rectTransform.anchoredPosition = charm_Basic3.GetSubIconImageOffset(m);
      }

      StringBuilder flavorBuilder = new StringBuilder();
      if (charm_Basic3 && charm_Basic3.isWeaponRelatedCharm) {
        bool weaponMatches = false;
        WeaponControllerSimple weaponControllerSimple2 = player
            ? ((Component)player).GetComponent<WeaponControllerSimple>()
            : null;
        if (weaponControllerSimple2 && weaponControllerSimple2.currentWeapon
            && weaponControllerSimple2.currentWeapon.weaponType == charm_Basic3.relatedWeapon) {
          weaponMatches = true;
        }

        EWeaponType relatedWeapon2 = charm_Basic3.relatedWeapon;
        string weaponRelatedLine;
        if (weaponMatches) {
          weaponRelatedLine = "<color=white>" + Loc.Convert(weaponRelatedEffectString.ToString(), "WEAPON"
              , WeaponDatabase.GetWeaponTypeName(relatedWeapon2), true) + "</color>\n";
        }
        else {
          weaponRelatedLine = "<color=red>" + Loc.Convert(weaponRelatedEffectString.ToString(), "WEAPON"
              , WeaponDatabase.GetWeaponTypeName(relatedWeapon2), true) + "</color>\n";
        }

        flavorBuilder.AppendLine(weaponRelatedLine);
      }

      if (!attachedWorldTarget) {
        if (entity.id == 5000) {
          string playerName = (player ? player.Name : "...");
          flavorBuilder.AppendLine(entity.aFlavorText.ToString()
              .Replace("{NAME}", "<color=red>" + playerName + "</color>"));
        }
        else if (charm_Basic3) {
          string flavorLine;
          if (charm_Basic3 is Charm_Magic charm_Magic3 && charm_Magic3.ContainedMagic) {
            flavorLine = Loc.Convert(entity.aFlavorText.ToString(), "MAGIC_NAME", charm_Magic3.ContainedMagic.aName.ToString()
                    , true);
          }
          else {
            flavorLine = entity.aFlavorText.ToString();
          }

          flavorBuilder.AppendLine(flavorLine);
        }

        if (ScreenFader.Instance && ScreenFader.Instance.IsTestMode) {
          flavorBuilder.AppendLine("EntityName:" + ((Object)entity).name);
        }
      }

      if (flavorBuilder.Length > 0) {
        ((Component)flavorText).gameObject.SetActive(true);
        ((TMP_Text)flavorText).text = ((object)flavorBuilder).ToString().Trim();
      }
      else {
        ((Component)flavorText).gameObject.SetActive(false);
      }

      if (charm_Basic3) {
        string currentColor = "";
        int entryCount = 0;
        StringBuilder levelListBuilder = new StringBuilder();
        // The highlight and the effect level use enchantLevel plus the preview offset; showAllLevel
        // is honored only in this path.
        int highlightedLevel = Mathf.Min(virtualLevelOffset, charm_Basic3.maxLevel);
        // Example: with maxLevel 5 and offset 2, "2" is highlighted; next-tab presses move the
        // highlight to 3, 4 and 5, and then it wraps back to 0.
        for (int entryLevel = 0; entryLevel <= charm_Basic3.maxLevel; entryLevel++) {
          if (entryCount++ > 0) {
            levelListBuilder.Append(" / ");
          }

          string entryColor = ((entryLevel == highlightedLevel) ? "yellow" : "#707070");
          if (entryColor != currentColor) {
            if (currentColor != "") {
              levelListBuilder.Append("</color>");
            }

            levelListBuilder.Append("<color=" + entryColor + ">");
            currentColor = entryColor;
          }

          levelListBuilder.Append(entryLevel);
          if (currentColor != "#707070") {
            levelListBuilder.Append("</color><color=#707070>");
            currentColor = "#707070";
          }
        }

        levelListBuilder.Append("</color>");
        // Tier display and effect levels on this path start from enchantLevel, which is 0 for pure
        // entity data.
        tierDisplay.SetTier(charm_Basic3.maxLevel, enchantLevel, virtualLevelOffset, enchantLevel);
        ((TMP_Text)levelText).text = Loc.Convert(maxLevelString.ToString(), "LEVEL", ((object)levelListBuilder).ToString()
                , true);
        string effectString;
        // Only this path forwards showAllLevel; the other BuildEffectString calls pass false.
        if (charm_Basic3.isUniqueEffect) {
          effectString = "<color=#ffb86dff>[" + uniqudEffectString.ToString() + "]</color>\n" + charm_Basic3.BuildEffectString(player
                  , "- <indent=6.6666>", "</indent>", enchantLevel + virtualLevelOffset, virtualLevelOffset, showAllLevel
                  , ignoreAvatarStatus);
        }
        else if (hasUniquePairs) {
          effectString = "<color=#ffb86dff>[" + uniqudEffectStringWithForce.ToString() + "]</color>\n" + charm_Basic3.BuildEffectString(player
                  , "- <indent=6.6666>", "</indent>", enchantLevel + virtualLevelOffset, virtualLevelOffset, showAllLevel
                  , ignoreAvatarStatus);
        }
        else {
          effectString = charm_Basic3.BuildEffectString(player, "- <indent=6.6666>", "</indent>", enchantLevel + virtualLevelOffset
              , virtualLevelOffset, showAllLevel, ignoreAvatarStatus);
        }

        ((TMP_Text)effectText).text = effectString;
        ((Graphic)effectText).color = Color.white;
        ((TMP_Text)effectText).overrideColorTags = false;
        // As on the prefab path above, cost and specs use the raw offset as the level index.
        IMagicCharm magicCharm3 = charm_Basic3 as IMagicCharm;
        if (magicCharm3 != null) {
          ((Component)magicZone).gameObject.SetActive(true);
          ActiveSkill activeSkill = magicCharm3.ContainedMagic.magicPrefab.GetComponent<ActiveSkill>();
          magicIconImage.sprite = magicCharm3.ContainedMagic.icon;
          ((TMP_Text)magicCooldownValueText).text = magicCharm3.ContainedMagic.cooldownTime.ToString();
          ((TMP_Text)magicNameText).text = magicCharm3.ContainedMagic.Name;
          ((TMP_Text)magicMpCostText).text = magicCharm3.GetCost(player, virtualLevelOffset, ignoreAvatarStatus)
                  .ToString()
              + " MP";
          ((TMP_Text)magicDescriptionText).text = activeSkill.GetEffectString(false, 0f);
          ((TMP_Text)magicParamHeaderText).text = activeSkill.GetSpecsHeader(virtualLevelOffset);
          ((TMP_Text)magicParamValueText).text = activeSkill.GetSpecsValue(virtualLevelOffset);
        }
        else {
          ((Component)magicZone).gameObject.SetActive(false);
        }

        ICompanionCharm companionCharm3 = charm_Basic3 as ICompanionCharm;
        if (companionCharm3 != null) {
          ((Component)companionZone).gameObject.SetActive(true);
          companionIconImage.sprite = companionCharm3.GetCompanionIcon(virtualLevelOffset);
          ((Graphic)companionIconImage).rectTransform.sizeDelta = (((Object)companionIconImage.sprite != (Object)null)
              ? new Vector2(companionIconImage.preferredWidth, companionIconImage.preferredHeight)
              : Vector2.zero);
          ((TMP_Text)companionNameText).text = companionCharm3.GetCompanionName(virtualLevelOffset);
          ((TMP_Text)companionDescriptionText).text = companionCharm3.GetCompanionDescription(virtualLevelOffset);
          ((TMP_Text)companionParamHeaderText).text = companionCharm3.GetCompanionParamHeader(virtualLevelOffset);
          ((TMP_Text)companionParamValueText).text = companionCharm3.GetCompanionParamValue(virtualLevelOffset);
        }
        else {
          ((Component)companionZone).gameObject.SetActive(false);
        }

        // As on the prefab path above, criteria are shown whenever they exist, because no grid
        // position is available.
        if ((Object)charm_Basic3.criteria != (Object)null) {
          ((Component)sephiriteDisableScreen).gameObject.SetActive(true);
          ((TMP_Text)sephiriteCriteriaText).text = string.Format("<color=red><{0}></color>\n", (object)criteriaString)
              + ((object)charm_Basic3.criteria).ToString();
        }
        else {
          ((Component)sephiriteDisableScreen).gameObject.SetActive(false);
        }

        string penaltyString3 = charm_Basic3.GetPenaltyString();
        if (!string.IsNullOrEmpty(penaltyString3)) {
          ((Component)penaltyText).gameObject.SetActive(true);
          ((Graphic)penaltyText).color = Color.white;
          ((TMP_Text)penaltyText).text = string.Format("<color=red>{0} :</color>{1}", (object)penaltyTextBoxTitleString
              , (object)penaltyString3);
        }
        else {
          ((Component)penaltyText).gameObject.SetActive(false);
        }
      }
    }
    else {
      // Unrecognised data changes none of the fields above, but the sub-icon and keyword reset
      // below still run.
      Debug.LogError((object)("Unknown tooltip data type: " + data.GetType().Name));
    }

    // A null sprite gives an Image a preferred size of 0, so sub-icons cleared at the start and
    // not refilled collapse.
    foreach (Image image2 in subIconImages) {
      ((Graphic)image2).rectTransform.sizeDelta = new Vector2(image2.preferredWidth, image2.preferredHeight);
    }

    // Old keyword buttons and viewer entries are removed, and any pending coroutine is stopped
    // before a new one reads the new effect text.
    foreach (UI_BratavexButton bratavexButton in instantiatedKeywords) {
      Object.Destroy((Object)((Component)bratavexButton).gameObject);
    }

    instantiatedKeywords.Clear();
    keywordViewer.ClearKeyword();
    if (openKeywordsCoroutine != null) {
      StopCoroutine(openKeywordsCoroutine);
      openKeywordsCoroutine = null;
    }

    // Keyword explanations are gathered only for tooltips attached to UI.
    if (!attachedWorldTarget) {
      openKeywordsCoroutine = StartCoroutine(OpenKeywordsCoroutine(player));
    }

    ((Component)emptySpaceTransform).gameObject.SetActive(!attachedWorldTarget);
  }

  /// <summary>
  /// Waits for the end of the frame and then 0.3 s of real time, so the new effect text has been
  /// rendered and its link info is current. It then gathers keyword ids into a set and adds one
  /// viewer entry for each id that resolves.
  /// </summary>
  private IEnumerator OpenKeywordsCoroutine(PlayerAvatar currentPlayerAvatar) {
    yield return wff;
    yield return wfs;
    // Checked again after the wait, because the tooltip may have been attached to a world target
    // in the meantime.
    if (attachedWorldTarget) {
      openKeywordsCoroutine = null;
      yield break;
    }

    // The set collapses duplicates, so a keyword named both by the category viewer and by a link
    // appears only once.
    HashSet<string> openingKeywords = new HashSet<string>();
    // The category viewer receives the same set and can add keywords to it before the links are
    // scanned.
    if (showCategory) {
      categoryViewer
          .Initialize(currentEntity, currentPlayerAvatar.Inventory, showCategoryWithExpectAddition
          , currentPlayerAvatar && currentPlayerAvatar.Inventory.uniquePairCount > 0, openingKeywords);
    }

    // Every link id in the effect text is added, and so are the tag targets named in the
    // descriptions of its connected detail keywords. The lazy pattern makes "<tag=A><tag=B>" yield
    // "A" and "B" rather than one long capture. A tag target is added only if it exists and has
    // displayDetails set.
    for (int i = 0; i < effectText.textInfo.linkCount; i++) {
      TMP_LinkInfo tmp_LinkInfo = effectText.textInfo.linkInfo[i];
      openingKeywords.Add(tmp_LinkInfo.GetLinkID());
      foreach (KeywordEntity keywordEntity in KeywordDatabase.GetConnecteDetailEntity(tmp_LinkInfo.GetLinkID
          ())) {
        MatchCollection matchCollection = Regex.Matches(keywordEntity.description.ToString()
            , "<tag=(.*?)>");
        List<string> tagIds = new List<string>();
        foreach (object obj in matchCollection) {
          Match match = (Match)obj;
          if (match.Groups.Count > 1) {
            tagIds.Add(((Capture)match.Groups[1]).Value);
          }
        }

        foreach (string tagId in tagIds) {
          KeywordEntity tagKeyword = KeywordDatabase.GetEntity(tagId);
          if ((Object)tagKeyword != (Object)null && tagKeyword.displayDetails) {
            openingKeywords.Add(tagKeyword.keyword);
          }
        }
      }
    }

    // Link ids with no matching keyword entity are skipped here; each one that is found adds its
    // converted title and context.
    foreach (string keywordId in openingKeywords) {
      KeywordEntity keyword = KeywordDatabase.GetEntity(keywordId);
      if ((Object)keyword != (Object)null) {
        keywordViewer.AddKeyword(keyword.Convert(false, false), KeywordDatabase.Convert(keyword
            .Context, false, false));
      }
    }

    // Clearing the handle marks the run as finished, so the next UpdateData has nothing to stop.
    openKeywordsCoroutine = null;
    yield break;
  }

  /// <summary>
  /// A world-attached tooltip hides the type line, flavor and empty space at once; UpdateData keeps
  /// them hidden and skips keywords.
  /// </summary>
  public override void AttachToWorldTarget(Transform target, Vector2 pivot, Vector3 offset) {
    base.AttachToWorldTarget(target, pivot, offset);
    ((Component)typeText).gameObject.SetActive(false);
    ((Component)flavorText).gameObject.SetActive(false);
    ((Component)emptySpaceTransform).gameObject.SetActive(false);
  }

  /// <summary>
  /// Order matters here: the pending coroutine is stopped and guides and flags are reset, then the
  /// starting offset is chosen and UpdateData runs. The enchant, favor and throw guides are hidden
  /// afterwards, so their Activate calls must come after Open, and ignoreAvatarStatus is cleared
  /// last. The quick slot guides are hidden before UpdateData because it may show them.
  /// </summary>
  public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset
      , ITooltip data) {
    base.Open(target, attached, offset, data);
    if (openKeywordsCoroutine != null) {
      StopCoroutine(openKeywordsCoroutine);
      openKeywordsCoroutine = null;
    }

    currentEntity = null;
    ((Component)skillQuickSlotGuide).gameObject.SetActive(false);
    ((Component)skillQuickSlotGuideJoystick).gameObject.SetActive(false);
    ((Component)sephiriteSelectGuide).gameObject.SetActive(false);
    ((Component)sephiriteDisableScreen).gameObject.SetActive(false);
    ((Component)sellGuide).gameObject.SetActive(false);
    ((Component)buyGuide).gameObject.SetActive(false);
    keywordViewer.ClearKeyword();
    categoryViewer.Clear();
    showCategory = false;
    showCategoryWithExpectAddition = false;
    level = 0;
    // The starting offset moves an out-of-range charm into range. Example: displayed 7 with max 5
    // gives level -2, so the preview shows 5. Displayed -1 gives level 1, so the preview shows 0.
    // The offset is computed from TooltipObject, while UpdateData receives data.
    NewItemOwnInstance newItemOwnInstance = TooltipObject as NewItemOwnInstance;
    if (newItemOwnInstance != null && newItemOwnInstance.Charm) {
      if (newItemOwnInstance.Charm.DisplayedLevel > newItemOwnInstance.Charm.maxLevel) {
        level = newItemOwnInstance.Charm.maxLevel - newItemOwnInstance.Charm.DisplayedLevel;
      }
      else if (newItemOwnInstance.Charm.DisplayedLevel < 0) {
        level = -newItemOwnInstance.Charm.DisplayedLevel;
      }
    }

    UpdateData(data, level);
    ((Component)enchantGuide).gameObject.SetActive(false);
    ((Component)enchantSelectGuide).gameObject.SetActive(false);
    ((Component)favorGuide).gameObject.SetActive(false);
    ((Component)throwGuide).gameObject.SetActive(false);
    ignoreAvatarStatus = false;
  }

  /// <summary>
  /// The price box and showAllLevel survive repeated Open calls and are reset only here.
  /// </summary>
  public override void OnClosed() {
    base.OnClosed();
    ((Component)priceWrapper).gameObject.SetActive(false);
    showAllLevel = false;
  }

  /// <summary>
  /// The guide stays visible until the next Open hides it.
  /// </summary>
  public void ActivateSephiriteSelectGuide() {
    ((Component)sephiriteSelectGuide).gameObject.SetActive(true);
  }

  public void ActivateBuyGuide() { }

  public void ActivateSellGuide() { }

  /// <summary>
  /// Takes effect only if called before the pending keyword coroutine reads the flags; otherwise
  /// the next rebuild, such as a tab press, uses it.
  /// </summary>
  public void ActivateCategorySet(bool expectAddition) {
    showCategory = true;
    showCategoryWithExpectAddition = expectAddition;
  }

  /// <summary>
  /// Both enchant guides stay visible until the next Open hides them.
  /// </summary>
  public void ActivateEnchantGuide() {
    ((Component)enchantGuide).gameObject.SetActive(true);
    ((Component)enchantSelectGuide).gameObject.SetActive(true);
  }

  public void ActivateThrowGuide() {
    ((Component)throwGuide).gameObject.SetActive(true);
  }

  public void ActivateFavorGuide() {
    ((Component)favorGuide).gameObject.SetActive(true);
  }

  /// <summary>
  /// The price stays visible across later Open calls until OnClosed hides it.
  /// </summary>
  public void ShowPrice(string price) {
    ((Component)priceWrapper).gameObject.SetActive(true);
    ((TMP_Text)priceText).text = price;
  }

  /// <summary>
  /// Holds until the end of the next Open, which clears the flag after its own rebuild.
  /// </summary>
  public void ActivateIgnoreAvatarStatus() {
    ignoreAvatarStatus = true;
  }
}
