// The start: the first scene built in code (see FirstScene.cs): the boxes every part asks through (the message box holder
// and its yes, yes/no, input and paged tutorial boxes, each answering through its buttons), the screen flash, and the
// item, charm and stone tablet tooltips.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>The HUD's boxes, flash and tooltips, closed at the start; the pages of the player's tutorials.</summary>
    static void Boxes(GameObject hud, PlayerSpawner playerPrefab)
    {
        var holder = Child(hud, "MessageBoxHolder", typeof(RectTransform), typeof(UI_MessageBoxHolder)).GetComponent<UI_MessageBoxHolder>();
        holder.gameObject.SetActive(false);

        var yes = Panel<UI_MessageBox_Yes>(hud, "MessageBox_Yes");
        yes.text = Text(yes.gameObject, "Text");
        yes.yesButton = Button(yes.gameObject, "YesButton", null);
        holder.yesBox = yes;
        holder.yesNoBox = YesNo<UI_MessageBox_YesNo>(hud, "MessageBox_YesNo");
        holder.yesNoNegativeBox = YesNo<UI_MessageBox_YesNo_Negative>(hud, "MessageBox_YesNo_Negative");

        var input = Panel<UI_MessageBox_InputYesNo>(hud, "MessageBox_InputYesNo");
        GameObject box = input.gameObject;
        input.text = Text(box, "Text");
        input.input = Child(box, "Input", typeof(RectTransform), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        input.input.textComponent = Text(input.input.gameObject, "Text");
        input.placeHolder = Text(input.input.gameObject, "Placeholder");
        input.yesButton = Button(box, "YesButton", null);
        input.noButton = Button(box, "NoButton", null);
        input.randomButton = Button(box, "RandomButton", null);
        input.randomButton.gameObject.SetActive(false);
        input.defaultSelectable = input.input.gameObject;
        holder.inputYesNoBox = input;

        // The paged box: the page's image and text zones, the page count, and the confirm button held down to answer.
        var pages = Panel<UI_MessageBox_MultiImageYes>(hud, "MessageBox_MultiImageYes");
        box = pages.gameObject;
        pages.titleText = Text(box, "Title");
        pages.imageZone = Rect(box, "ImageZone");
        pages.panelZone = Rect(box, "PanelZone");
        pages.progressArea = Rect(box, "Progress");
        pages.progressText = Text(pages.progressArea.gameObject, "Text");
        UI_BratavexButton confirm = Button(box, "ConfirmButton", pages.ClickYes);
        pages.confirmButton = confirm.gameObject.AddComponent<UI_DelayedButtonClickAction>();
        pages.confirmButton.progressBar = Img(confirm.gameObject, "Progress");
        holder.multiImageYesBox = pages;
        // The spell and stone tablet tutorials the player's first pick-up opens in it: a page each.
        playerPrefab.magicTutorialImagePrefab = new[] { TutorialPage("MagicTutorialImage") };
        playerPrefab.magicTutorialTextPrefab = new[] { TutorialPage("MagicTutorialText") };
        playerPrefab.tabletTutorialImages = new[] { TutorialPage("TabletTutorialImage") };
        playerPrefab.tabletTutorialTexts = new[] { TutorialPage("TabletTutorialText") };

        var flash = Child(hud, "FlashScreen", typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(UI_FlashScreen)).GetComponent<UI_FlashScreen>();
        flash.flashImage = flash.GetComponent<Image>();
        flash.gameObject.SetActive(false);

        ItemTooltip(hud);
        CharmTooltip(hud);
        StoneTabletTooltip(hud);
    }

    static T YesNo<T>(GameObject hud, string name) where T : UI_MessageBox_YesNo
    {
        var box = Panel<T>(hud, name);
        box.text = Text(box.gameObject, "Text");
        box.yesButton = Button(box.gameObject, "YesButton", null);
        box.noButton = Button(box.gameObject, "NoButton", null);
        return box;
    }

    static RectTransform TutorialPage(string name)
    {
        return EngineLoop.CreatePrefab(name, typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
    }

    /// <summary>A tooltip, closed, kept inside the HUD.</summary>
    static T Tooltip<T>(GameObject hud, string name) where T : UI_BaseTooltip
    {
        GameObject go = Child(hud, name, typeof(RectTransform), typeof(CanvasGroup), typeof(T));
        go.SetActive(false);
        return go.GetComponent<T>();
    }

    /// <summary>Blank children of type T (a text is a TextMeshProUGUI) in the named fields of a part, as its prefab holds them.</summary>
    static void Parts<T>(Component part, params string[] fields) where T : Component
    {
        System.Type type = typeof(T) == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : typeof(T);
        foreach (string field in fields)
        {
            Component child = Child(part.gameObject, field, typeof(RectTransform), type).GetComponent(type);
            FieldOf(part, field).SetValue(part, child);
        }
    }

    static System.Reflection.FieldInfo FieldOf(Component part, string field)
    {
        for (System.Type type = part.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (info != null) return info;
        }
        throw new System.MissingFieldException(part.GetType().Name, field);
    }

    static void ItemTooltip(GameObject hud)
    {
        var tooltip = Tooltip<UI_ItemTooltip>(hud, "ItemTooltip");
        Parts<TextMeshProUGUI>(tooltip, "categoryText", "nameText", "flavorText", "identificationCostText", "effectText");
        Parts<Image>(tooltip, "iconImage");
        Parts<RectTransform>(tooltip, "identificationBG", "priceWrapper", "sephiriteSelectGuide", "interactionGuide", "throwGuide", "buyGuide", "sellGuide");
        Parts<TMP_Text>(tooltip, "priceText");
    }

    /// <summary>
    /// The charm tooltip: name, type, flavour, level and its tier pips, icon and the spell's sub icon, the category
    /// elements and viewer, the keywords, price, criteria and effect texts, the spell's and companion's zones, penalty and guides.
    /// </summary>
    static void CharmTooltip(GameObject hud)
    {
        var tooltip = Tooltip<UI_CharmTooltip>(hud, "CharmTooltip");
        GameObject go = tooltip.gameObject;
        Parts<TMP_Text>(tooltip, "nameText", "typeText", "flavorText", "levelText", "sephiriteCriteriaText", "effectText", "penaltyText");
        Parts<Image>(tooltip, "iconImage");
        FieldOf(tooltip, "subIconImages").SetValue(tooltip, new[] { Img(go, "SubIcon") });
        Parts<RectTransform>(tooltip, "emptySpaceTransform", "categoryContainer", "priceWrapper", "sephiriteDisableScreen", "magicZone", "companionZone",
            "sephiriteSelectGuide", "buyGuide", "sellGuide", "enchantGuide", "enchantSelectGuide", "skillQuickSlotGuide", "skillQuickSlotGuideJoystick",
            "throwGuide", "favorGuide");
        Parts<TMP_Text>(tooltip, "priceText");
        Parts<Image>(tooltip, "magicIconImage", "companionIconImage");
        Parts<TMP_Text>(tooltip, "magicNameText", "magicCooldownValueText", "magicMpCostText", "magicParamHeaderText", "magicDescriptionText",
            "magicParamValueText", "companionNameText", "companionParamHeaderText", "companionParamValueText", "companionDescriptionText");

        // The category element copied for each of the charm's categories (the origin stays hidden).
        var category = Child(go, "CategoryElement", typeof(RectTransform), typeof(UI_CharmTooltipCategoryElement)).GetComponent<UI_CharmTooltipCategoryElement>();
        category.icon = Img(category.gameObject, "Icon");
        category.nameText = Text(category.gameObject, "Name");
        FieldOf(tooltip, "categoryElementOrigin").SetValue(tooltip, category);
        var viewer = Child(go, "CategoryViewer", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(UI_ItemCategoryViewer)).GetComponent<UI_ItemCategoryViewer>();
        viewer.verticalLayoutGroup = viewer.GetComponent<VerticalLayoutGroup>();
        viewer.categoryTextPrefab = Text(viewer.gameObject, "CategoryText");
        viewer.categoryTextPrefab.gameObject.SetActive(false);
        FieldOf(tooltip, "categoryViewer").SetValue(tooltip, viewer);

        tooltip.keywordPrefab = Button(go, "KeywordButton", null);
        tooltip.keywordPrefab.gameObject.SetActive(false);
        tooltip.keywordViewer = KeywordViewer(go);

        var tier = Child(go, "Tier", typeof(RectTransform), typeof(UI_CharmTierDisplay)).GetComponent<UI_CharmTierDisplay>();
        tier.pipContainer = Rect(tier.gameObject, "Pips");
        tier.pipPrefab = EngineLoop.CreatePrefab("Pip", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        FieldOf(tooltip, "tierDisplay").SetValue(tooltip, tier);
    }

    /// <summary>The keywords' viewer of a tooltip or panel: its contents and the hidden keyword element (name, effect) it copies.</summary>
    static UI_CharmTooltipKeyword KeywordViewer(GameObject parent)
    {
        var keywords = Child(parent, "Keywords", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(UI_CharmTooltipKeyword)).GetComponent<UI_CharmTooltipKeyword>();
        keywords.verticalLayoutGroup = keywords.GetComponent<VerticalLayoutGroup>();
        keywords.contentsParent = Rect(keywords.gameObject, "Contents");
        keywords.prefab = Child(keywords.gameObject, "Keyword", typeof(RectTransform), typeof(UI_CharmTooltipKeywordElement)).GetComponent<UI_CharmTooltipKeywordElement>();
        keywords.prefab.keywordNameText = Text(keywords.prefab.gameObject, "Name");
        keywords.prefab.keywordEffectText = Text(keywords.prefab.gameObject, "Effect");
        keywords.prefab.gameObject.SetActive(false);
        return keywords;
    }

    /// <summary>
    /// The stone tablet tooltip: name, type, icon, the rotation restriction, price, the criteria text (each criterion
    /// the conditions name: any item, a charm, the tablet's own cell), the effect cells around the icon, and the guides.
    /// </summary>
    static void StoneTabletTooltip(GameObject hud)
    {
        var tooltip = Tooltip<UI_StoneTabletTooltip>(hud, "StoneTabletTooltip");
        GameObject go = tooltip.gameObject;
        tooltip.nameText = Text(go, "Name");
        tooltip.typeText = Text(go, "Type");
        tooltip.iconImage = Img(go, "Icon");
        tooltip.rotateRestriction = Rect(go, "RotateRestriction");
        Parts<RectTransform>(tooltip, "priceWrapper", "buyGuide", "sellGuide", "sephiriteSelectGuide", "engravingGuide", "throwGuide", "favorGuide");
        Parts<TMP_Text>(tooltip, "priceText");
        tooltip.criteriaTextWrapper = Rect(go, "CriteriaText").gameObject;
        tooltip.positionCriteriaText = Text(tooltip.criteriaTextWrapper, "Text");
        tooltip.criteriaLocalizations = new[]
        {
            Criteria("ITEM", "UI_StoneTabletTooltip_Criteria_Item"),
            Criteria("CHARM", "UI_StoneTabletTooltip_Criteria_Charm"),
            Criteria("PLACED", "UI_StoneTabletTooltip_Criteria_Placed"),
        };

        tooltip.elementsZone = Rect(go, "Elements");
        tooltip.elementsLayout = tooltip.elementsZone.gameObject.AddComponent<LayoutElement>();
        tooltip.iconWrapperInElements = Img(tooltip.elementsZone.gameObject, "IconWrapper");
        tooltip.iconImageInElements = Img(tooltip.iconWrapperInElements.gameObject, "Icon");
        var cell = EngineLoop.CreatePrefab("TabletCell", typeof(RectTransform), typeof(UI_StoneTabletTooltipSlotElement)).GetComponent<UI_StoneTabletTooltipSlotElement>();
        cell.levelText = Text(cell.gameObject, "Level");
        cell.frameImage = Img(cell.gameObject, "Frame");
        cell.ignoreCriteriaObject = Rect(cell.gameObject, "IgnoreCriteria");
        cell.disableObject = Rect(cell.gameObject, "Disable");
        cell.criteriaPlacedObject = Img(cell.gameObject, "CriteriaPlaced");
        cell.criteriaCharmObject = Rect(cell.gameObject, "CriteriaCharm");
        cell.criteriaAnyItemObject = Rect(cell.gameObject, "CriteriaAnyItem");
        tooltip.elementPrefab = cell;

        tooltip.rotateGuide = Rect(go, "RotateGuide");
        // A guide for each kind of cell the tablet shows.
        var types = (UI_StoneTabletTooltip.EGuideType[])System.Enum.GetValues(typeof(UI_StoneTabletTooltip.EGuideType));
        var guides = new UI_StoneTabletTooltip.GuidePair[types.Length];
        for (int i = 0; i < types.Length; i++)
            guides[i] = new UI_StoneTabletTooltip.GuidePair { type = types[i], target = Rect(go, "Guide_" + types[i]) };
        FieldOf(tooltip, "guidePairs").SetValue(tooltip, guides);
    }

    static UI_StoneTabletTooltip.ReadableCriteriaMatch Criteria(string key, string text)
    {
        return new UI_StoneTabletTooltip.ReadableCriteriaMatch { key = key, localized = new LocalizedString(text) };
    }
}
