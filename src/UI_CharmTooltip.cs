using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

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

  private List<UI_CharmTooltipCategoryElement> categoryElements
      = new List<UI_CharmTooltipCategoryElement>();

  [HeaderAttribute("Keyword")]
  public UI_BratavexButton keywordPrefab;

  public UI_CharmTooltipKeyword keywordViewer;

  public List<UI_BratavexButton> instantiatedKeywords = new List<UI_BratavexButton>();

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

  private int level;

  [HeaderAttribute("Dimension Pocket")]
  [SerializeField]
  private LocalizedString cannotBringToTownHiddenItemString = new LocalizedString("UI_CharmTooltip_CannotBringToTown_HiddenItem");

  [SerializeField]
  private LocalizedString cannotBringToTownStartingItemString = new LocalizedString("UI_CharmTooltip_CannotBringToTown_StartingItem");

  public ItemEntity currentEntity;

  private PlayerAvatar playerAvatar;

  private WaitForEndOfFrame wff = new WaitForEndOfFrame();

  private WaitForSecondsRealtime wfs = new WaitForSecondsRealtime(0.3f);

  public bool ignoreAvatarStatus;

  /// <summary>
  /// Polls the tab actions every frame so the player can page the previewed level while the tooltip
  /// is open. The keyboard and gamepad action sets are read separately because each scheme binds
  /// its own tab actions.
  /// </summary>
  private void Update() {
    if ((bool)(Object)UIInputModule.current) {
      bool flag = false;
      bool flag2 = false;
      if (ControlsChangeHandler.Current.IsUsingKeyboardAndMouse) {
        flag = UIInputModule.current.prevTabAction.action.WasPressedThisFrame();
        flag2 = UIInputModule.current.nextTabAction.action.WasPressedThisFrame();
      }
      else {
        flag = UIInputModule.current.prevTabUIAction.action.WasPressedThisFrame();
        flag2 = UIInputModule.current.nextTabUIAction.action.WasPressedThisFrame();
      }
      if (flag) {
        int num3 = 0;
        int num4 = 0;
        NewItemOwnInstance newItemOwnInstance = TooltipObject as NewItemOwnInstance;
        if (newItemOwnInstance != null && (bool)(Object)newItemOwnInstance.Charm) {
          // For an owned charm the upward wrap target is the distance from the displayed level to
          // maxLevel, so the preview can land exactly on the top level.
          num3 = newItemOwnInstance.Charm.maxLevel - newItemOwnInstance.Charm.DisplayedLevel;
          num4 = newItemOwnInstance.Charm.DisplayedLevel;
        }
        else {
          ITooltip tooltip = TooltipObject;
          if (tooltip is ItemMetadata) {
            ItemMetadata itemMetadata = (ItemMetadata)tooltip;
            int num5;
            // Metadata items carry their enchant level as a global stat string; a missing or
            // non-numeric value, or one of 0 or less, leaves the base at 0.
            if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(itemMetadata.instanceID, "Enchant"), out num5) && num5 > 0) {
              num4 = num5;
            }

            ItemEntity itemEntity = ItemDatabase.FindItemById(itemMetadata.entityID);
            if ((bool)(Object)itemEntity) {
              // The wrap target is maxLevel minus the enchant level, so base plus offset still
              // tops out at maxLevel.
              num3 = itemEntity.resourcePrefab.GetComponent<Charm_Basic>().maxLevel - num4;
            }
          }
        }

        // Prev-tab steps the preview offset down until the shown level (num4 + level) reaches 0,
        // then wraps to num3, the offset that shows maxLevel. Example: displayed 2, max 5, level 0
        // gives offset -1, then -2 (level 0), then wraps to +3 (level 5).
        if (num4 + level > 0) {
          level--;
        }
        else {
          level = num3;
        }

        UpdateData(TooltipObject, level);
      }

      if (flag2) {
        int num6 = 0;
        int num7 = 0;
        NewItemOwnInstance newItemOwnInstance2 = TooltipObject as NewItemOwnInstance;
        if (newItemOwnInstance2 != null && (bool)(Object)newItemOwnInstance2.Charm) {
          // This check repeats the one just above, so the else branch below never runs here.
          if ((bool)(Object)newItemOwnInstance2.Charm) {
            num6 = newItemOwnInstance2.Charm.DisplayedLevel;
            num7 = newItemOwnInstance2.Charm.maxLevel;
          }
          else {
            num7 = newItemOwnInstance2.Entity.resourcePrefab.GetComponent<Charm_Basic>().maxLevel;
          }
        }
        else {
          ItemEntity itemEntity2 = TooltipObject as ItemEntity;
          if (itemEntity2 != null) {
            num7 = itemEntity2.resourcePrefab.GetComponent<Charm_Basic>().maxLevel;
          }
          else {
            ITooltip tooltip2 = TooltipObject;
            if (tooltip2 is ItemMetadata) {
              ItemMetadata itemMetadata2 = (ItemMetadata)tooltip2;
              ItemEntity itemEntity3 = ItemDatabase.FindItemById(itemMetadata2.entityID);
              if ((bool)(Object)itemEntity3) {
                num7 = itemEntity3.resourcePrefab.GetComponent<Charm_Basic>().maxLevel;
              }

              int num8;
              if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(itemMetadata2.instanceID, "Enchant"), out num8) && num8 > 0) {
                num6 = num8;
              }
            }
          }
        }

        // Next-tab steps the offset up until num6 + level reaches num7 (maxLevel), then wraps to
        // -num6 so the shown level becomes 0. Example: displayed 2, max 5: offsets 1, 2, 3, then
        // -2.
        if (num6 + level < num7) {
          level++;
        }
        else {
          level = -num6;
        }

        UpdateData(TooltipObject, level);
      }

      if (UIInputModule.current.showDetailTooltipAction.action.IsPressed()) {
        Debug.Log((object)"showDetailTooltipAction");
      }
    }
  }

  /// <summary>
  /// Moves the category viewer beside the tooltip. It goes to the side with at least 120 units of
  /// free room and is shifted up when it would run past the top of the root.
  /// </summary>
  protected override void SetPositionToTarget() {
    base.SetPositionToTarget();
    float num = 0f;
    // num2 is the distance from the tooltip's anchored position to the top edge of the root; a
    // UI-attached tooltip is centred, so half its height is subtracted.
    float num2 = tooltipRoot.sizeDelta.y - rectTransform.anchoredPosition.y;//anchoredPosition：相对于锚点的位置。
    if ((bool)(Object)attachedUITarget) {
      num2 -= rectTransform.sizeDelta.y * 0.5f;
    }

    float preferredHeight = ((LayoutGroup)categoryViewer.verticalLayoutGroup).preferredHeight;
    // When the viewer is taller than the whole root it is shifted by the full gap. Otherwise it is
    // shifted only by the part that overflows. Example: root 1000, gap 300, viewer 800 gives a
    // shift of 100.
    if (preferredHeight >= tooltipRoot.sizeDelta.y) {
      num = num2;
    }
    else if (num2 + preferredHeight >= tooltipRoot.sizeDelta.y) {
      num = num2 + preferredHeight - tooltipRoot.sizeDelta.y;
    }

    // World-attached tooltips keep the viewer aligned with their top edge.
    if ((bool)(Object)attachedWorldTarget) {
      num = 0f;
    }

    // flag tests for 120 units of room to the right, flag2 for room to the left; the side that is
    // checked follows flipX.
    bool flag = rectTransform.anchoredPosition.x + rectTransform.sizeDelta.x + 120f <= tooltipRoot.sizeDelta.x;
    bool flag2 = rectTransform.anchoredPosition.x - 120f >= 0f;
    bool flag3;
    if (!flipX) {
      flag3 = flag;
    }
    else {
      flag3 = flag2;
    }

    RectTransform viewerTransform = categoryViewer.rectTransform;
    // XOR puts the viewer on the right when not flipped and the right side fits, or when flipped
    // and the left side does not fit; otherwise it goes on the left.
    if (flipX ^ flag3) {
      viewerTransform.anchorMin = new Vector2(1f, 1f);
      viewerTransform.anchorMax = new Vector2(1f, 1f);
      viewerTransform.pivot = new Vector2(0f, 1f);
      viewerTransform.anchoredPosition = new Vector2(2f, num);
    }
    else {
      viewerTransform.anchorMin = new Vector2(0f, 1f);
      viewerTransform.anchorMax = new Vector2(0f, 1f);
      viewerTransform.pivot = new Vector2(1f, 1f);
      viewerTransform.anchoredPosition = new Vector2(-2f, num);
    }
  }

  /// <summary>
  /// Keeps the avatar used for unique-pair, weapon and cost lookups. The category template is
  /// hidden so only the clones made in UpdateData show.
  /// </summary>
  public void Connect(GameObject playerObject) {
    playerAvatar = playerObject.GetComponent<PlayerAvatar>();
    ((Component)categoryElementOrigin).gameObject.SetActive(false);
  }

  public void Disconnect() {
    playerAvatar = null;
  }

  /// <summary>
  /// Rebuilds every section for one of three data shapes: an owned instance (NewItemOwnInstance),
  /// an entity reference, or neither, which is logged. virtualLevelOffset is added to the base
  /// level to preview other levels.
  /// </summary>
  private void UpdateData(ITooltip data, int virtualLevelOffset) {
    PlayerAvatar player = playerAvatar;
    // flag is true when the inventory has unique pairs; each effect text then gets the
    // forced-unique header even if the charm is not unique itself.
    bool flag = player != null && player.Inventory.uniquePairCount > 0;
    // Sub-icons are cleared first because each branch fills only as many slots as the charm
    // reports.
    foreach (Image image in subIconImages) {
      image.sprite = null;
    }

    int num = 0;
    IItemInstance itemInstance = data as IItemInstance;
    if (itemInstance != null) {
      int num2;
      // num is the enchant level read from the global stat; it also decides whether the star is
      // appended to the name.
      if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(itemInstance.IUID, "Enchant"), out num2) && num2 > 0) {
        num = num2;
      }
    }

    ItemEntity itemEntity = null;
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

    string text = "";
    if (num > 0) {
      text = " ★";
    }

    NewItemOwnInstance newItemOwnInstance = data as NewItemOwnInstance;
    if (newItemOwnInstance != null) {
      ItemEntity entity = newItemOwnInstance.Entity;
      currentEntity = entity;
      string text2 = "";
      // The live charm component's type is checked first; the prefab is the fallback when no
      // instance charm exists or it gives no label.
      if ((bool)(Object)newItemOwnInstance.Charm) {
        if (newItemOwnInstance.Charm is Charm_Magic) {
          text2 = "(" + Loc._("ItemType_Charm_Magic") + ")";
        }
        else if (newItemOwnInstance.Charm is Charm_WeaponSkill) {
          text2 = "(" + Loc._("ItemType_Charm_WeaponSkill") + ")";
        }
      }

      if (string.IsNullOrEmpty(text2) && (bool)(Object)entity.resourcePrefab) {
        if (entity.resourcePrefab.TryGetComponent<Charm_Magic>(out Charm_Magic charm_Magic)) {
          text2 = "(" + Loc._("ItemType_Charm_Magic") + ")";
        }
        else if (entity.resourcePrefab.TryGetComponent<Charm_WeaponSkill>(out Charm_WeaponSkill charm_WeaponSkill)) {
          text2 = "(" + Loc._("ItemType_Charm_WeaponSkill") + ")";
        }
      }

      // World-attached tooltips hide the type line. In pt-BR the item type comes before the
      // rarity; the dual keyword, when the item is dual, always sits in the middle.
      if (!(bool)(Object)attachedWorldTarget) {
        string text3 = Loc._("#SeparatorSpace");
        // "BOND" is shown only when the dual keyword entity cannot be found.
        string text4 = "BOND";
        ((Component)typeText).gameObject.SetActive(true);
        string text5 = ItemDatabase.GetItemRarityName(entity.rarity).ToString();
        string text6 = ItemDatabase.GetItemTypeName(entity.type).ToString();
        bool flag2 = LocalizationManager.Instance.CurrentLanguage == "pt-BR";
        if (entity.isDual) {
          KeywordEntity entity2 = KeywordDatabase.GetEntity("ItemRarity_Dual");
          if ((Object)entity2 != (Object)null) {
            text4 = entity2.Convert(true, false);
          }

          if (flag2) {
            ((TMP_Text)typeText).text = text6 + text3 + text4 + text3 + text5 + text2;
          }
          else {
            ((TMP_Text)typeText).text = text5 + text3 + text4 + text3 + text6 + text2;
          }
        }
        else if (flag2) {
          ((TMP_Text)typeText).text = text6 + text3 + text5 + text2;
        }
        else {
          ((TMP_Text)typeText).text = text5 + text3 + text6 + text2;
        }
      }
      else {
        ((Component)typeText).gameObject.SetActive(false);
      }

      // Category clones from the previous call are destroyed before new ones are made, so repeated
      // updates do not stack them.
      foreach (UI_CharmTooltipCategoryElement charmTooltipElement in categoryElements) {
        Object.Destroy((Object)((Component)charmTooltipElement).gameObject);
      }

      categoryElements.Clear();
      if ((Object)newItemOwnInstance.Charm != (Object)null) {
        foreach (string text7 in newItemOwnInstance.Charm.GetItemCategory()) {
          UI_CharmTooltipCategoryElement charmTooltipCategoryElement = Object.Instantiate(categoryElementOrigin, (Transform)categoryContainer);
          ((Component)charmTooltipCategoryElement).gameObject.SetActive(true);
          charmTooltipCategoryElement.SetCategory(text7);
          categoryElements.Add(charmTooltipCategoryElement);
        }
      }

      // Dual items get a vertical gradient from the rarity colour on top to the dual keyword
      // colour below. The base colour is white so the gradient is not tinted.
      if (entity.isDual) {
        KeywordEntity entity3 = KeywordDatabase.GetEntity("ItemRarity_Dual");
        if ((Object)entity3 != (Object)null) {
          Color colorViaItemRarity = ItemDatabase.GetColorViaItemRarity(entity.rarity);
          VertexGradient colorGradient = new VertexGradient(colorViaItemRarity, colorViaItemRarity, entity3.textColor, entity3.textColor);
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

      string text8 = entity.Name + text;
      ((TMP_Text)nameText).text = text8;
      iconImage.sprite = entity.Icon;
      ((Graphic)iconImage).rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth
          , iconImage.preferredHeight);
      if ((bool)(Object)newItemOwnInstance.Charm) {
        // Assumes subIconImages has at least GetSubIconCount() entries; a shorter array throws
        // here.
        for (int j = 0; j < newItemOwnInstance.Charm.GetSubIconCount(); j++) {
          subIconImages[j].sprite = newItemOwnInstance.Charm.GetSubIconImage(newItemOwnInstance.Position
              , (bool)(Object)newItemOwnInstance.Charm, j);
          ((Graphic)subIconImages[j]).rectTransform.anchoredPosition = newItemOwnInstance.Charm
              .GetSubIconImageOffset(j);
        }
      }
      else if ((bool)(Object)entity.resourcePrefab) {
        Charm_Basic component = entity.resourcePrefab.GetComponent<Charm_Basic>();
        if ((bool)(Object)component) {
          for (int k = 0; k < component.GetSubIconCount(); k++) {
            subIconImages[k].sprite = component.GetSubIconImage(default(ItemPosition), false, k);
            ((Graphic)subIconImages[k]).rectTransform.anchoredPosition = component
                .GetSubIconImageOffset(k);
          }
        }
      }

      StringBuilder stringBuilder = new StringBuilder();
      // The weapon-related line is white when the current weapon type matches the charm's related
      // weapon, and red otherwise, including when there is no player or weapon.
      if ((bool)(Object)newItemOwnInstance.Charm && newItemOwnInstance.Charm.isWeaponRelatedCharm) {
        bool flag3 = false;
        WeaponControllerSimple weaponControllerSimple = (bool)(Object)player
            ? ((Component)player).GetComponent<WeaponControllerSimple>()
            : null;
        if ((bool)(Object)weaponControllerSimple && (bool)(Object)weaponControllerSimple.currentWeapon
            && weaponControllerSimple.currentWeapon.weaponType == newItemOwnInstance.Charm.relatedWeapon) {
          flag3 = true;
        }

        EWeaponType relatedWeapon = newItemOwnInstance.Charm.relatedWeapon;
        string text9;
        if (flag3) {
          text9 = "<color=white>" + Loc.Convert(weaponRelatedEffectString.ToString(), "WEAPON"
              , WeaponDatabase.GetWeaponTypeName(relatedWeapon), true) + "</color>\n";
        }
        else {
          text9 = "<color=red>" + Loc.Convert(weaponRelatedEffectString.ToString(), "WEAPON"
              , WeaponDatabase.GetWeaponTypeName(relatedWeapon), true) + "</color>\n";
        }

        stringBuilder.AppendLine(text9);
      }

      if (!(bool)(Object)attachedWorldTarget) {
        // Entity 5000's flavor text takes the player's name in place of {NAME}; "..." is used when
        // there is no player.
        if (entity.id == 5000) {
          string text10 = ((bool)(Object)player ? player.Name : "...");
          stringBuilder.AppendLine(entity.aFlavorText.ToString()
              .Replace("{NAME}", "<color=red>" + text10 + "</color>"));
        }
        else if ((bool)(Object)newItemOwnInstance.Charm) {
          string text11;
          if (newItemOwnInstance.Charm is Charm_Magic charm_Magic2 && (bool)(Object)charm_Magic2.ContainedMagic) {
            text11 = Loc.Convert(entity.aFlavorText.ToString(), "MAGIC_NAME", charm_Magic2.ContainedMagic.aName.ToString()
                    , true);
          }
          else {
            text11 = entity.aFlavorText.ToString();
          }

          stringBuilder.AppendLine(text11);
        }

        // Test mode appends internal names and IDs for debugging.
        if ((bool)(Object)ScreenFader.Instance && ScreenFader.Instance.IsTestMode) {
          stringBuilder.AppendLine("EntityName:" + ((Object)entity).name + "\nInstanceID:" + newItemOwnInstance.InstanceID.ToString());
        }
      }

      // Trim drops the trailing newlines added by AppendLine; an empty builder hides the flavor
      // box.
      if (stringBuilder.Length > 0) {
        ((Component)flavorText).gameObject.SetActive(true);
        ((TMP_Text)flavorText).text = ((object)stringBuilder).ToString().Trim();
      }
      else {
        ((Component)flavorText).gameObject.SetActive(false);
      }

      if ((Object)newItemOwnInstance.Charm != (Object)null) {
        string text12 = "";
        int num3 = 0;
        StringBuilder stringBuilder2 = new StringBuilder();
        // The highlighted level is clamped to maxLevel, so an over-levelled charm highlights the
        // top entry.
        int num4 = Mathf.Min(newItemOwnInstance.Charm.DisplayedLevel, newItemOwnInstance.Charm.maxLevel);
        // Builds a list such as "0 / 1 / 2" from 0 through maxLevel. Only the current level is
        // yellow; every other entry stays inside one grey colour tag.
        for (int num5 = 0; num5 <= newItemOwnInstance.Charm.maxLevel; num5++) {
          if (num3++ > 0) {
            stringBuilder2.Append(" / ");
          }

          string text13 = ((num5 == num4) ? "yellow" : "#707070");
          if (text13 != text12) {
            if (text12 != "") {
              stringBuilder2.Append("</color>");
            }

            stringBuilder2.Append("<color=" + text13 + ">");
            text12 = text13;
          }

          stringBuilder2.Append(num5);
          // After the yellow entry the tag is closed and grey is reopened at once, so the next
          // entry does not open a tag of its own.
          if (text12 != "#707070") {
            stringBuilder2.Append("</color><color=#707070>");
            text12 = "#707070";
          }
        }

        stringBuilder2.Append("</color>");
        string text14 = "";
        int num6 = 0;
        // When the displayed level is over maxLevel, a warning shows the excess, e.g. displayed 7
        // with max 5 gives "+2". num6 carries that excess into BuildEffectString.
        if (newItemOwnInstance.Charm.DisplayedLevel > newItemOwnInstance.Charm.maxLevel) {
          int num7 = newItemOwnInstance.Charm.DisplayedLevel - newItemOwnInstance.Charm.maxLevel;
          text14 = " <sprite=\"Keyword\" name=\"Warning\"> "
              + Loc.Convert(overLevelString.ToString(), "OVERFLOW", num7.ToString("+0;-#"), true);
          num6 = newItemOwnInstance.Charm.DisplayedLevel - newItemOwnInstance.Charm.maxLevel;
        }

        tierDisplay.SetTier(newItemOwnInstance.Charm.maxLevel, newItemOwnInstance.Charm.DisplayedLevel
            , virtualLevelOffset, num);
        ((TMP_Text)levelText).text = Loc.Convert(maxLevelString.ToString(), "LEVEL", ((object)stringBuilder2).ToString()
                , true) + text14;
        // Disabled effects are greyed. overrideColorTags makes the inactive colour win over any
        // colour tags in the text.
        if (newItemOwnInstance.Charm.IsEffectEnabled) {
          ((Graphic)effectText).color = Color.white;
          ((TMP_Text)effectText).overrideColorTags = false;
        }
        else {
          ((TMP_Text)effectText).overrideColorTags = true;
          ((Graphic)effectText).color = inactiveColor;
        }

        string text15;
        if (newItemOwnInstance.Charm.isUniqueEffect) {
          // The level passed is the displayed level plus the preview offset; the offset argument
          // also includes the overflow num6.
          text15 = "<color=#ffb86dff>[" + uniqudEffectString.ToString() + "]</color>\n"
              + newItemOwnInstance.Charm.BuildEffectString(player, "- <indent=6.6666>", "</indent>"
              , newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset, virtualLevelOffset + num6
              , false, ignoreAvatarStatus);
        }
        else if (flag) {
          text15 = "<color=#ffb86dff>[" + uniqudEffectStringWithForce.ToString() + "]</color>\n"
              + newItemOwnInstance.Charm.BuildEffectString(player, "- <indent=6.6666>", "</indent>"
              , newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset, virtualLevelOffset + num6
              , false, ignoreAvatarStatus);
        }
        else {
          text15 = newItemOwnInstance.Charm.BuildEffectString(player, "- <indent=6.6666>", "</indent>"
              , newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset, virtualLevelOffset + num6
              , false, ignoreAvatarStatus);
        }

        ((TMP_Text)effectText).text = text15;
        IMagicCharm magicCharm = newItemOwnInstance.Charm as IMagicCharm;
        if (magicCharm != null) {
          // The quick-slot hint shows only for an active magic charm while the shop is closed.
          // Only the input scheme in use gets its hint.
          if (newItemOwnInstance.Charm.IsEffectEnabled && !UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened) {
            if (ControlsChangeHandler.Current.IsUsingKeyboardAndMouse) {
              ((Component)skillQuickSlotGuide).gameObject.SetActive(true);
            }
            else {
              ((Component)skillQuickSlotGuideJoystick).gameObject.SetActive(true);
            }
          }

          ((Component)magicZone).gameObject.SetActive(true);
          ActiveSkill component2 = magicCharm.ContainedMagic.magicPrefab.GetComponent<ActiveSkill>();
          magicIconImage.sprite = magicCharm.ContainedMagic.icon;
          // The magic cost goes through LevelToIdx, while the spec header and value take the raw
          // previewed level.
          int num8 = newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset;
          ((TMP_Text)magicCooldownValueText).text = magicCharm.ContainedMagic.cooldownTime.ToString();
          ((TMP_Text)magicNameText).text = magicCharm.ContainedMagic.Name;
          ((TMP_Text)magicMpCostText).text = magicCharm.GetCost(player, newItemOwnInstance.Charm.LevelToIdx(num8)
                  , ignoreAvatarStatus).ToString()
              + " MP";
          ((TMP_Text)magicDescriptionText).text = component2.GetEffectString(false, 0f);
          ((TMP_Text)magicParamHeaderText).text = component2.GetSpecsHeader(num8);
          ((TMP_Text)magicParamValueText).text = component2.GetSpecsValue(num8);
        }
        else {
          ((Component)magicZone).gameObject.SetActive(false);
        }

        ICompanionCharm companionCharm = newItemOwnInstance.Charm as ICompanionCharm;
        if (companionCharm != null) {
          // Companion data is indexed by LevelToIdx of the previewed level.
          int num9 = newItemOwnInstance.Charm.LevelToIdx(newItemOwnInstance.Charm.DisplayedLevel + virtualLevelOffset
              );
          ((Component)companionZone).gameObject.SetActive(true);
          companionIconImage.sprite = companionCharm.GetCompanionIcon(num9);
          ((Graphic)companionIconImage).rectTransform.sizeDelta = (((Object)companionIconImage.sprite != (Object)null)
              ? new Vector2(companionIconImage.preferredWidth, companionIconImage.preferredHeight)
              : Vector2.zero);
          ((TMP_Text)companionNameText).text = companionCharm.GetCompanionName(num9);
          ((TMP_Text)companionDescriptionText).text = companionCharm.GetCompanionDescription(num9);
          ((TMP_Text)companionParamHeaderText).text = companionCharm.GetCompanionParamHeader(num9);
          ((TMP_Text)companionParamValueText).text = companionCharm.GetCompanionParamValue(num9);
        }
        else {
          ((Component)companionZone).gameObject.SetActive(false);
        }

        // For an inactive charm, the disable screen lists each reason that applies: a failed
        // position criterion, or a level below 0. It stays hidden when no reason applies.
        if (newItemOwnInstance.Charm.IsEffectEnabled) {
          ((Component)sephiriteDisableScreen).gameObject.SetActive(false);
        }
        else {
          StringBuilder stringBuilder3 = new StringBuilder();
          if ((Object)newItemOwnInstance.Charm.criteria != (Object)null && !newItemOwnInstance.Charm.criteria.IsActivePosition(newItemOwnInstance
              , newItemOwnInstance.Charm.Inventory, new ItemPosition(newItemOwnInstance.XIdx, newItemOwnInstance
              .YIdx))) {
            stringBuilder3.AppendLine(((object)newItemOwnInstance.Charm.criteria).ToString());
          }

          if (newItemOwnInstance.Charm.DisplayedLevel < 0) {
            stringBuilder3.AppendLine(minusLevelCriteriaString.ToString());
          }

          if (stringBuilder3.Length > 0) {
            ((TMP_Text)sephiriteCriteriaText).text = string.Format("<color=red><{0}></color>\n"
                    , (object)criteriaString) + ((object)stringBuilder3).ToString().Trim();
          }
          else {
            ((TMP_Text)sephiriteCriteriaText).text = "";
          }

          ((Component)sephiriteDisableScreen).gameObject.SetActive(stringBuilder3.Length > 0);
        }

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
        // With no charm instance the prefab is used, and the highlight follows virtualLevelOffset
        // alone, since the preview offset is the level in that case.
        Charm_Basic charm_Basic = entity.resourcePrefab.GetComponent<Charm_Basic>();
        if ((bool)(Object)charm_Basic) {
          string text16 = "";
          int num10 = 0;
          StringBuilder stringBuilder4 = new StringBuilder();
          int num11 = Mathf.Min(virtualLevelOffset, charm_Basic.maxLevel);
          for (int l = 0; l <= charm_Basic.maxLevel; l++) {
            if (num10++ > 0) {
              stringBuilder4.Append(" / ");
            }

            string text17 = ((l == num11) ? "yellow" : "#707070");
            if (text17 != text16) {
              if (text16 != "") {
                stringBuilder4.Append("</color>");
              }

              stringBuilder4.Append("<color=" + text17 + ">");
              text16 = text17;
            }

            stringBuilder4.Append(l);
            if (text16 != "#707070") {
              stringBuilder4.Append("</color><color=#707070>");
              text16 = "#707070";
            }
          }

          stringBuilder4.Append("</color>");
          tierDisplay.SetTier(charm_Basic.maxLevel, num, virtualLevelOffset, num);
          ((TMP_Text)levelText).text = Loc.Convert(maxLevelString.ToString(), "LEVEL", ((object)stringBuilder4).ToString()
                  , true);
          string text18;
          if (charm_Basic.isUniqueEffect) {
            text18 = "<color=#ffb86dff>[" + uniqudEffectString.ToString() + "]</color>\n"
                + charm_Basic.BuildEffectString(player, "- <indent=6.6666>", "</indent>", num + virtualLevelOffset
                , virtualLevelOffset, false, ignoreAvatarStatus);
          }
          else if (flag) {
            text18 = "<color=#ffb86dff>[" + uniqudEffectStringWithForce.ToString() + "]</color>\n"
                + charm_Basic.BuildEffectString(player, "- <indent=6.6666>", "</indent>", num + virtualLevelOffset
                , virtualLevelOffset, false, ignoreAvatarStatus);
          }
          else {
            text18 = charm_Basic.BuildEffectString(player, "- <indent=6.6666>", "</indent>", num + virtualLevelOffset
                , virtualLevelOffset, false, ignoreAvatarStatus);
          }

          ((TMP_Text)effectText).text = text18;
          ((Graphic)effectText).color = Color.white;
          ((TMP_Text)effectText).overrideColorTags = false;
          IMagicCharm magicCharm2 = charm_Basic as IMagicCharm;
          if (magicCharm2 != null) {
            ((Component)magicZone).gameObject.SetActive(true);
            ActiveSkill component3 = magicCharm2.ContainedMagic.magicPrefab.GetComponent<ActiveSkill>();
            magicIconImage.sprite = magicCharm2.ContainedMagic.icon;
            ((TMP_Text)magicCooldownValueText).text = magicCharm2.ContainedMagic.cooldownTime.ToString();
            ((TMP_Text)magicNameText).text = magicCharm2.ContainedMagic.Name;
            ((TMP_Text)magicMpCostText).text = magicCharm2.GetCost(player, virtualLevelOffset, ignoreAvatarStatus)
                    .ToString()
                + " MP";
            ((TMP_Text)magicDescriptionText).text = component3.GetEffectString(false, 0f);
            ((TMP_Text)magicParamHeaderText).text = component3.GetSpecsHeader(virtualLevelOffset);
            ((TMP_Text)magicParamValueText).text = component3.GetSpecsValue(virtualLevelOffset);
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

          // Without a live instance, activation cannot be checked, so the criteria screen shows
          // whenever the prefab has criteria.
          if ((Object)charm_Basic.criteria != (Object)null) {
            ((Component)sephiriteDisableScreen).gameObject.SetActive(true);
            ((TMP_Text)sephiriteCriteriaText).text = string.Format("<color=red><{0}></color>\n", (object)criteriaString)
                + ((object)charm_Basic.criteria).ToString();
          }
          else {
            ((Component)sephiriteDisableScreen).gameObject.SetActive(false);
          }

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
    else if ((bool)(Object)itemEntity) {
      // Entity path: all data comes from the prefab's Charm_Basic, and categories come from the
      // entity list instead of the charm.
      ItemEntity entity4 = itemEntity;
      currentEntity = entity4;
      string text19 = "";
      Charm_Basic charm_Basic2 = entity4.resourcePrefab.GetComponent<Charm_Basic>();
      if ((bool)(Object)charm_Basic2) {
        if (charm_Basic2 is Charm_Magic) {
          text19 = "(" + Loc._("ItemType_Charm_Magic") + ")";
        }
        else if (charm_Basic2 is Charm_WeaponSkill) {
          text19 = "(" + Loc._("ItemType_Charm_WeaponSkill") + ")";
        }
      }

      if (!(bool)(Object)attachedWorldTarget) {
        string text20 = Loc._("#SeparatorSpace");
        string text21 = "BOND";
        ((Component)typeText).gameObject.SetActive(true);
        string text22 = ItemDatabase.GetItemRarityName(entity4.rarity).ToString();
        string text23 = ItemDatabase.GetItemTypeName(entity4.type).ToString();
        bool flag4 = LocalizationManager.Instance.CurrentLanguage == "pt-BR";
        if (entity4.isDual) {
          KeywordEntity entity5 = KeywordDatabase.GetEntity("ItemRarity_Dual");
          if ((Object)entity5 != (Object)null) {
            text21 = entity5.Convert(true, false);
          }

          if (flag4) {
            ((TMP_Text)typeText).text = text23 + text20 + text21 + text20 + text22 + text19;
          }
          else {
            ((TMP_Text)typeText).text = text22 + text20 + text21 + text20 + text23 + text19;
          }
        }
        else if (flag4) {
          ((TMP_Text)typeText).text = text23 + text20 + text22 + text19;
        }
        else {
          ((TMP_Text)typeText).text = text22 + text20 + text23 + text19;
        }
      }
      else {
        ((Component)typeText).gameObject.SetActive(false);
      }

      foreach (UI_CharmTooltipCategoryElement charmTooltipElement2 in categoryElements) {
        Object.Destroy((Object)((Component)charmTooltipElement2).gameObject);
      }

      categoryElements.Clear();
      foreach (string text24 in entity4.categories) {
        UI_CharmTooltipCategoryElement charmTooltipCategoryElement2 = Object.Instantiate(categoryElementOrigin, (Transform)categoryContainer);
        ((Component)charmTooltipCategoryElement2).gameObject.SetActive(true);
        charmTooltipCategoryElement2.SetCategory(text24);
        categoryElements.Add(charmTooltipCategoryElement2);
      }

      // charm_Basic3 is used below without a null check, so prefabs reaching this path are
      // expected to carry Charm_Basic.
      Charm_Basic charm_Basic3 = entity4.resourcePrefab.GetComponent<Charm_Basic>();
      if (entity4.isDual) {
        KeywordEntity entity6 = KeywordDatabase.GetEntity("ItemRarity_Dual");
        if ((Object)entity6 != (Object)null) {
          Color colorViaItemRarity2 = ItemDatabase.GetColorViaItemRarity(entity4.rarity);
          VertexGradient colorGradient2 = new VertexGradient(colorViaItemRarity2, colorViaItemRarity2, entity6.textColor, entity6.textColor);
          ((Graphic)nameText).color = Color.white;
          ((TMP_Text)nameText).colorGradient = colorGradient2;
          ((TMP_Text)nameText).enableVertexGradient = true;
        }
        else {
          ((Graphic)nameText).color = ItemDatabase.GetColorViaItemRarity(entity4.rarity);
          ((TMP_Text)nameText).enableVertexGradient = false;
        }
      }
      else {
        ((Graphic)nameText).color = ItemDatabase.GetColorViaItemRarity(entity4.rarity);
        ((TMP_Text)nameText).enableVertexGradient = false;
      }

      string text25 = entity4.Name + text;
      ((TMP_Text)nameText).text = text25;
      iconImage.sprite = entity4.Icon;
      ((Graphic)iconImage).rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth
          , iconImage.preferredHeight);
      for (int m = 0; m < charm_Basic3.GetSubIconCount(); m++) {
        subIconImages[m].sprite = charm_Basic3.GetSubIconImage(default(ItemPosition), false, m);
        ((Graphic)subIconImages[m]).rectTransform.anchoredPosition = charm_Basic3.GetSubIconImageOffset(m);
      }

      StringBuilder stringBuilder5 = new StringBuilder();
      if ((bool)(Object)charm_Basic3 && charm_Basic3.isWeaponRelatedCharm) {
        bool flag5 = false;
        WeaponControllerSimple weaponControllerSimple2 = (bool)(Object)player
            ? ((Component)player).GetComponent<WeaponControllerSimple>()
            : null;
        if ((bool)(Object)weaponControllerSimple2 && (bool)(Object)weaponControllerSimple2.currentWeapon
            && weaponControllerSimple2.currentWeapon.weaponType == charm_Basic3.relatedWeapon) {
          flag5 = true;
        }

        EWeaponType relatedWeapon2 = charm_Basic3.relatedWeapon;
        string text26;
        if (flag5) {
          text26 = "<color=white>" + Loc.Convert(weaponRelatedEffectString.ToString(), "WEAPON"
              , WeaponDatabase.GetWeaponTypeName(relatedWeapon2), true) + "</color>\n";
        }
        else {
          text26 = "<color=red>" + Loc.Convert(weaponRelatedEffectString.ToString(), "WEAPON"
              , WeaponDatabase.GetWeaponTypeName(relatedWeapon2), true) + "</color>\n";
        }

        stringBuilder5.AppendLine(text26);
      }

      if (!(bool)(Object)attachedWorldTarget) {
        if (entity4.id == 5000) {
          string text27 = ((bool)(Object)player ? player.Name : "...");
          stringBuilder5.AppendLine(entity4.aFlavorText.ToString()
              .Replace("{NAME}", "<color=red>" + text27 + "</color>"));
        }
        else if ((bool)(Object)charm_Basic3) {
          string text28;
          if (charm_Basic3 is Charm_Magic charm_Magic3 && (bool)(Object)charm_Magic3.ContainedMagic) {
            text28 = Loc.Convert(entity4.aFlavorText.ToString(), "MAGIC_NAME", charm_Magic3.ContainedMagic.aName.ToString()
                    , true);
          }
          else {
            text28 = entity4.aFlavorText.ToString();
          }

          stringBuilder5.AppendLine(text28);
        }

        if ((bool)(Object)ScreenFader.Instance && ScreenFader.Instance.IsTestMode) {
          stringBuilder5.AppendLine("EntityName:" + ((Object)entity4).name);
        }
      }

      if (stringBuilder5.Length > 0) {
        ((Component)flavorText).gameObject.SetActive(true);
        ((TMP_Text)flavorText).text = ((object)stringBuilder5).ToString().Trim();
      }
      else {
        ((Component)flavorText).gameObject.SetActive(false);
      }

      if ((bool)(Object)charm_Basic3) {
        string text29 = "";
        int num12 = 0;
        StringBuilder stringBuilder6 = new StringBuilder();
        // The highlight and the effect level use the enchant base num plus the preview offset;
        // showAllLevel is honored only in this path.
        int num13 = Mathf.Min(virtualLevelOffset, charm_Basic3.maxLevel);
        for (int n = 0; n <= charm_Basic3.maxLevel; n++) {
          if (num12++ > 0) {
            stringBuilder6.Append(" / ");
          }

          string text30 = ((n == num13) ? "yellow" : "#707070");
          if (text30 != text29) {
            if (text29 != "") {
              stringBuilder6.Append("</color>");
            }

            stringBuilder6.Append("<color=" + text30 + ">");
            text29 = text30;
          }

          stringBuilder6.Append(n);
          if (text29 != "#707070") {
            stringBuilder6.Append("</color><color=#707070>");
            text29 = "#707070";
          }
        }

        stringBuilder6.Append("</color>");
        tierDisplay.SetTier(charm_Basic3.maxLevel, num, virtualLevelOffset, num);
        ((TMP_Text)levelText).text = Loc.Convert(maxLevelString.ToString(), "LEVEL", ((object)stringBuilder6).ToString()
                , true);
        string text31;
        if (charm_Basic3.isUniqueEffect) {
          text31 = "<color=#ffb86dff>[" + uniqudEffectString.ToString() + "]</color>\n" + charm_Basic3.BuildEffectString(player
                  , "- <indent=6.6666>", "</indent>", num + virtualLevelOffset, virtualLevelOffset, showAllLevel
                  , ignoreAvatarStatus);
        }
        else if (flag) {
          text31 = "<color=#ffb86dff>[" + uniqudEffectStringWithForce.ToString() + "]</color>\n" + charm_Basic3.BuildEffectString(player
                  , "- <indent=6.6666>", "</indent>", num + virtualLevelOffset, virtualLevelOffset, showAllLevel
                  , ignoreAvatarStatus);
        }
        else {
          text31 = charm_Basic3.BuildEffectString(player, "- <indent=6.6666>", "</indent>", num + virtualLevelOffset
              , virtualLevelOffset, showAllLevel, ignoreAvatarStatus);
        }

        ((TMP_Text)effectText).text = text31;
        ((Graphic)effectText).color = Color.white;
        ((TMP_Text)effectText).overrideColorTags = false;
        IMagicCharm magicCharm3 = charm_Basic3 as IMagicCharm;
        if (magicCharm3 != null) {
          ((Component)magicZone).gameObject.SetActive(true);
          ActiveSkill component4 = magicCharm3.ContainedMagic.magicPrefab.GetComponent<ActiveSkill>();
          magicIconImage.sprite = magicCharm3.ContainedMagic.icon;
          ((TMP_Text)magicCooldownValueText).text = magicCharm3.ContainedMagic.cooldownTime.ToString();
          ((TMP_Text)magicNameText).text = magicCharm3.ContainedMagic.Name;
          ((TMP_Text)magicMpCostText).text = magicCharm3.GetCost(player, virtualLevelOffset, ignoreAvatarStatus)
                  .ToString()
              + " MP";
          ((TMP_Text)magicDescriptionText).text = component4.GetEffectString(false, 0f);
          ((TMP_Text)magicParamHeaderText).text = component4.GetSpecsHeader(virtualLevelOffset);
          ((TMP_Text)magicParamValueText).text = component4.GetSpecsValue(virtualLevelOffset);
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
      Debug.LogError((object)("Unknown tooltip data type: " + data.GetType().Name));
    }

    // Sub-icons are resized after every branch so cleared slots collapse to their sprite-less
    // preferred size.
    foreach (Image image2 in subIconImages) {
      ((Graphic)image2).rectTransform.sizeDelta = new Vector2(image2.preferredWidth, image2.preferredHeight);
    }

    // Old keyword buttons and any pending keyword coroutine are dropped before a rebuild, so a
    // fast page change cannot add stale keywords.
    foreach (UI_BratavexButton bratavexButton in instantiatedKeywords) {
      Object.Destroy((Object)((Component)bratavexButton).gameObject);
    }

    instantiatedKeywords.Clear();
    keywordViewer.ClearKeyword();
    if (openKeywordsCoroutine != null) {
      StopCoroutine(openKeywordsCoroutine);
      openKeywordsCoroutine = null;
    }

    if (!(bool)(Object)attachedWorldTarget) {
      openKeywordsCoroutine = StartCoroutine(OpenKeywordsCoroutine(player));
    }

    ((Component)emptySpaceTransform).gameObject.SetActive(!(bool)(Object)attachedWorldTarget);
  }

  /// <summary>
  /// Waits one frame and then 0.3 s of real time, so TMP has built the link info and paging does
  /// not flicker. It stops if the tooltip became world-attached in the meantime.
  /// </summary>
  private IEnumerator OpenKeywordsCoroutine(PlayerAvatar currentPlayerAvatar) {
    yield return wff;
    yield return wfs;
    if ((bool)(Object)attachedWorldTarget) {
      openKeywordsCoroutine = null;
      yield break;
    }

    HashSet<string> openingKeywords = new HashSet<string>();
    // Uses currentPlayerAvatar.Inventory without a null check, so showCategory requires a
    // connected player.
    if (showCategory) {
      categoryViewer
          .Initialize(currentEntity, currentPlayerAvatar.Inventory, showCategoryWithExpectAddition
          , currentPlayerAvatar && currentPlayerAvatar.Inventory.uniquePairCount > 0, openingKeywords);
    }

    // Every link in the effect text opens its keyword. Keywords named in <tag=...> markup inside
    // connected descriptions are added too, but only when they allow details. The HashSet removes
    // duplicates.
    for (int i = 0; i < effectText.textInfo.linkCount; i++) {
      TMP_LinkInfo tmp_LinkInfo = effectText.textInfo.linkInfo[i];
      openingKeywords.Add(tmp_LinkInfo.GetLinkID());
      foreach (KeywordEntity keywordEntity in KeywordDatabase.GetConnecteDetailEntity(tmp_LinkInfo.GetLinkID
          ())) {
        MatchCollection matchCollection = Regex.Matches(keywordEntity.description.ToString()
            , "<tag=(.*?)>");
        List<string> list = new List<string>();
        foreach (object obj in matchCollection) {
          Match match = (Match)obj;
          if (match.Groups.Count > 1) {
            list.Add(((Capture)match.Groups[1]).Value);
          }
        }

        foreach (string text in list) {
          KeywordEntity entity = KeywordDatabase.GetEntity(text);
          if ((Object)entity != (Object)null && entity.displayDetails) {
            openingKeywords.Add(entity.keyword);
          }
        }
      }
    }

    foreach (string text2 in openingKeywords) {
      KeywordEntity entity2 = KeywordDatabase.GetEntity(text2);
      if ((Object)entity2 != (Object)null) {
        keywordViewer.AddKeyword(entity2.Convert(false, false), KeywordDatabase.Convert(entity2
            .Context, false, false));
      }
    }

    openKeywordsCoroutine = null;
    yield break;
  }

  /// <summary>
  /// World-attached tooltips are compact, so type, flavor and the spacer are hidden.
  /// </summary>
  public override void AttachToWorldTarget(Transform target, Vector2 pivot, Vector3 offset) {
    base.AttachToWorldTarget(target, pivot, offset);
    ((Component)typeText).gameObject.SetActive(false);
    ((Component)flavorText).gameObject.SetActive(false);
    ((Component)emptySpaceTransform).gameObject.SetActive(false);
  }

  /// <summary>
  /// Resets the toggles and guides before building, so flags set for the previous item do not carry
  /// over. Callers turn them on again after Open returns.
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
    // showCategory is cleared here, so ActivateCategorySet has to be called after Open to take
    // effect in the pending coroutine.
    showCategory = false;
    showCategoryWithExpectAddition = false;
    level = 0;
    NewItemOwnInstance newItemOwnInstance = TooltipObject as NewItemOwnInstance;
    if (newItemOwnInstance != null && (bool)(Object)newItemOwnInstance.Charm) {
      // The starting offset brings an out-of-range level into view: over max starts at max (offset
      // negative), and below 0 starts at 0.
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
    // Reset after UpdateData, so ActivateIgnoreAvatarStatus affects only later refreshes, such as
    // paging.
    ignoreAvatarStatus = false;
  }

  public override void OnClosed() {
    base.OnClosed();
    ((Component)priceWrapper).gameObject.SetActive(false);
    showAllLevel = false;
  }

  public void ActivateSephiriteSelectGuide() {
    ((Component)sephiriteSelectGuide).gameObject.SetActive(true);
  }

  public void ActivateBuyGuide() { }

  public void ActivateSellGuide() { }

  /// <summary>
  /// Read by the keyword coroutine, which runs at least one frame after Open.
  /// </summary>
  public void ActivateCategorySet(bool expectAddition) {
    showCategory = true;
    showCategoryWithExpectAddition = expectAddition;
  }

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

  public void ShowPrice(string price) {
    ((Component)priceWrapper).gameObject.SetActive(true);
    ((TMP_Text)priceText).text = price;
  }

  public void ActivateIgnoreAvatarStatus() {
    ignoreAvatarStatus = true;
  }
}
