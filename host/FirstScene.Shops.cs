// The start: the first scene built in code (see FirstScene.cs): the shops and the panels the props open: the merchant's
// trade panel with its restock, the tree shop the game over label opens (its purchase screen and unlock previewer),
// the miracle, fruit skewer, farm, weapon enhancement and mystic pot panels, and the tooltips they open.
using FMODUnity;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>The HUD's shop and prop panels and their tooltips, closed at the start.</summary>
    static void Shops(GameObject hud)
    {
        ShopPanel(hud);
        Panel<UI_MysticPotPanel>(hud, "MysticPotPanel");
        TreeShopPanel(hud);
        MiraclePanel(hud);
        FruitSkewerPanel(hud);
        FarmPanel(hud);
        WeaponEnhancementPanel(hud);
    }

    /// <summary>
    /// The trade panel a merchant opens: the shop's slots (an icon and its price a cell of the merchant's grid), both
    /// sides' names, money and chips, the negotiation bars and their tooltip; the restock: the zone of offered items, its
    /// cost, the sapphires, the button, its flash and sounds, and the tutorial's pages.
    /// </summary>
    static void ShopPanel(GameObject hud)
    {
        var panel = Panel<UI_ShopPanel>(hud, "ShopPanel");
        GameObject go = panel.gameObject;
        panel.shopInventoryZone = Rect(go, "ShopInventory");
        for (int i = 0; i < GridInventory.DefaultWidth * 3; i++)
        {
            UI_NewInventoryIcon icon = InventoryIcon(panel.shopInventoryZone.gameObject, "Slot" + i);
            panel.shopInventoryIconList.Add(icon);
            panel.shopPriceTextList.Add(Text(icon.gameObject, "Price"));
        }
        Parts<TextMeshProUGUI>(panel, "titleNameText", "buyerGoldNameText", "shopGoldNameText", "buyerGoldText", "shopGoldText",
            "shopNegotiationRatioText", "buyerNegotiationRatioText", "replenishmentCostText", "sapphireText");
        Parts<Image>(panel, "playerBackgroundChipImage", "shopBackgroundChipImage");
        Parts<RectTransform>(panel, "shopNegotiationBar", "buyerNegotiationBar", "replenishmentZone");
        Parts<UI_NegotiationTooltipOpener>(panel, "negoTooltipOpener");
        // The plain tooltip the negotiation bar opens: a title and a text.
        Parts<TextMeshProUGUI>(Tooltip<UI_CommonTooltip>(hud, "CommonTooltip"), "titleText", "flavorText");
        Parts<StudioEventEmitter>(panel, "notEnoughSapphireSoundEvent", "rerollSoundEvent");
        panel.replenishmentButton = Button(go, "ReplenishmentButton", panel.DoReplenishment).gameObject;
        panel.currentSapphire = Rect(go, "CurrentSapphire").gameObject;
        panel.replenishmentFlash = Child(go, "ReplenishmentFlash", typeof(RectTransform), typeof(Image), typeof(SimpleAnimator2D_UI)).GetComponent<SimpleAnimator2D_UI>();
        panel.replenishmentFlash.gameObject.SetActive(false);
        panel.replenishmentTutorialImagePrefab = new[] { TutorialPage("ReplenishmentTutorialImage") };
        panel.replenishmentTutorialTextPrefab = new[] { TutorialPage("ReplenishmentTutorialText") };

        // A restock tile: its button (pressed, it picks the tile up), name, icon and sub icon, price, rarity background, bought mark.
        var tile = EngineLoop.CreatePrefab("ReplenishmentIcon", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_ReplenishmentIcon))
            .GetComponent<UI_ReplenishmentIcon>();
        tile.button = tile.GetComponent<UI_BratavexButton>();
        UnityEventTools.AddPersistentListener(tile.button.onClick, tile.PickController);
        Parts<TextMeshProUGUI>(tile, "nameText", "priceText");
        Parts<Image>(tile, "icon", "bgImage");
        tile.subIcons = new[] { Img(tile.gameObject, "SubIcon") };
        tile.purchasedObject = Rect(tile.gameObject, "Purchased").gameObject;
        panel.replenishmentIconPrefab = tile;
    }

    /// <summary>
    /// The tree shop: a node a tree shop item (connected to its entity, as the prefab's nodes are) in its scrolled
    /// contents, the selected node's tooltip, the hold-to-pay progress, the sapphires and the first visit's tutorial; the
    /// screen a purchase shows and the previewer of the items a node unlocks.
    /// </summary>
    static void TreeShopPanel(GameObject hud)
    {
        var panel = Panel<UI_TreeShopPanel>(hud, "TreeShopPanel");
        GameObject go = panel.gameObject;
        panel.scrollRect = Child(go, "Scroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        panel.treeShopContents = Rect(panel.scrollRect.gameObject, "Contents");
        panel.scrollRect.content = panel.treeShopContents;
        foreach (TreeShopItemEntity entity in TreeShopItemDatabase.GetAll())
        {
            Child(panel.treeShopContents.gameObject, "Item" + entity.id, typeof(RectTransform), typeof(UI_TreeShopItem)).GetComponent<UI_TreeShopItem>().connected = entity;
        }
        panel.tooltipContentGroup = Child(go, "Tooltip", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        Parts<TextMeshProUGUI>(panel, "tooltipCategoryText", "tooltipNameText", "tooltipDescriptionText", "tooltipCostText",
            "tooltipDisabledText_Locked_DestinySwitch_Text", "addedEffectText", "sapphireText");
        Parts<Image>(panel, "tooltipIconImage", "purchaseProgressImage");
        Parts<RectTransform>(panel, "tooltipLockedLabel", "tooltipUnlockedLabel", "tooltipDisabledPanel", "tooltipDisabledText_Locked",
            "tooltipDisabledText_WIP", "tooltipDisabledText_Locked_DestinySwitch");
        panel.tutorialImagePrefab = TutorialPage("SapphireTutorialImage");
        panel.tutorialTextPrefab = TutorialPage("SapphireTutorialText");

        var purchase = Panel<UI_TreeShopPurchasePanel>(hud, "TreeShopPurchasePanel");
        Parts<TextMeshProUGUI>(purchase, "nameText", "descriptionText");
        Parts<Image>(purchase, "backgrounImage", "iconImage");
        Parts<RectTransform>(purchase, "itemUnlockZone", "itemIconContentZone");
        purchase.tempSelectable = Rect(purchase.gameObject, "TempSelectable").gameObject;
        purchase.button = Button(purchase.gameObject, "CloseButton", purchase.Close);
        purchase.itemIconPrefab = ItemIcon(EngineLoop.CreatePrefab("UnlockedItemIcon", typeof(RectTransform), typeof(UI_ItemIcon)));

        var previewer = Panel<UI_UnlockItemPreviewer>(hud, "UnlockItemPreviewer");
        previewer.itemIconContentZone = Rect(previewer.gameObject, "Items");
        previewer.itemIconPrefab = ItemIcon(EngineLoop.CreatePrefab("PreviewItemIcon", typeof(RectTransform), typeof(UI_ItemIcon)));
    }

    /// <summary>The miracle panel a shrine opens: a card a miracle offered (its button takes it), and the reroll button with its dice count.</summary>
    static void MiraclePanel(GameObject hud)
    {
        var panel = Panel<UI_MiraclePanel>(hud, "MiraclePanel");
        panel.iconZone = Rect(panel.gameObject, "Miracles");
        panel.rerollButton = Button(panel.gameObject, "RerollButton", panel.RequestReroll).gameObject;
        panel.rerollButtonText = Text(panel.rerollButton, "Text");

        // A card: the button, the miracle's icon, name, effect and categories, and the items it gives.
        var card = EngineLoop.CreatePrefab("MiracleElement", typeof(RectTransform), typeof(UI_MiracleElement)).GetComponent<UI_MiracleElement>();
        card.button = Button(card.gameObject, "Button", card.HandleClick);
        Parts<Image>(card, "icon");
        Parts<TextMeshProUGUI>(card, "titleText", "effectText", "categoryText");
        Parts<RectTransform>(card, "itemLabel", "itemIconsZone");
        for (int i = 0; i < card.itemIcons.Length; i++)
            card.itemIcons[i] = ItemIcon(Child(card.itemIconsZone.gameObject, "Item" + i, typeof(RectTransform), typeof(UI_ItemIcon)));
        panel.prefab = card;
    }

    /// <summary>
    /// The fruit skewer panel: a category's fruit buttons (plus and minus), the fruits on the skewer (a click takes one
    /// off), the effect a category gets, the fruit count, reset and eat buttons, the adaptive drop bonus buttons and
    /// messages, the sapphire bonus message, and the tutorial's pages.
    /// </summary>
    static void FruitSkewerPanel(GameObject hud)
    {
        var panel = Panel<UI_FruitSkewerPanel>(hud, "FruitSkewerPanel");
        GameObject go = panel.gameObject;
        panel.maxSelectedFruitCountMessage = new LocalizedString("UI_FruitSkewerPanel_MaxSelectedFruitCountMessage");
        Parts<RectTransform>(panel, "tooltipPosition", "fruitIconContainer", "selectedFruitContainer_Plus", "selectedFruitContainer_Minus", "effectInfoContainer");
        Parts<TextMeshProUGUI>(panel, "fruitCountText", "sapphireBonusEnabledMessageText");
        panel.resetButtonObj = Button(go, "ResetButton", panel.ResetFruitSkewer).gameObject;
        Button(go, "EatButton", panel.EatFruitSkewer);
        panel.adaptiveItemDropBonusOnButton = Button(go, "AdaptiveBonusOnButton", panel.AdaptiveItemDropBonusActivate);
        panel.adaptiveItemDropBonusOffButton = Button(go, "AdaptiveBonusOffButton", panel.AdaptiveItemDropBonusDeactivate);
        panel.adaptiveItemDropBonusSelectedButtonObj = Button(go, "AdaptiveBonusOnSkewer", panel.AdaptiveItemDropBonusDeactivate).gameObject;
        panel.adaptiveItemDropBonusEnabledMessageObj = Rect(go, "AdaptiveBonusEnabledMessage").gameObject;
        panel.adaptiveItemDropBonusSelectLimitMessageObj = Rect(go, "AdaptiveBonusLimitMessage").gameObject;
        panel.quickSelectGuide = Rect(go, "QuickSelectGuide").gameObject;
        panel.fruitSkewerTutorialImagePrefab = new[] { TutorialPage("FruitSkewerTutorialImage") };
        panel.fruitSkewerTutorialTextPrefab = new[] { TutorialPage("FruitSkewerTutorialText") };

        var category = EngineLoop.CreatePrefab("FruitCategory", typeof(RectTransform), typeof(UI_FruitSkewerCategoryIcon)).GetComponent<UI_FruitSkewerCategoryIcon>();
        Parts<Image>(category, "categoryIcon");
        Parts<TextMeshProUGUI>(category, "categoryNameText", "plusCountText", "minusCountText");
        category.plusButton = Button(category.gameObject, "PlusButton", null);
        category.minusButton = Button(category.gameObject, "MinusButton", null);
        category.limitMessageBox = Rect(category.gameObject, "LimitMessage").gameObject;
        category.sapphireBonusObj = Rect(category.gameObject, "SapphireBonus").gameObject;
        panel.fruitIconPrefab = category;

        var fruit = EngineLoop.CreatePrefab("SelectedFruit", typeof(RectTransform), typeof(LayoutElement), typeof(UI_BratavexButton), typeof(UI_FruitSkewerSelectedIcon))
            .GetComponent<UI_FruitSkewerSelectedIcon>();
        UnityEventTools.AddPersistentListener(fruit.GetComponent<UI_BratavexButton>().onClick, fruit.DeselectFruit);
        fruit.icon = Img(fruit.gameObject, "Icon");
        fruit.layoutElement = fruit.GetComponent<LayoutElement>();
        fruit.pooledContainer = Rect(fruit.gameObject, "Pooled");
        fruit.categoryInfoObj = Rect(fruit.gameObject, "CategoryInfo").gameObject;
        fruit.categoryIcon = Img(fruit.categoryInfoObj, "Icon");
        fruit.categoryNameText = Text(fruit.categoryInfoObj, "Name");
        var sparkle = EngineLoop.CreatePrefab("SapphireBonusFx", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI), typeof(UI_CursorFx)).GetComponent<UI_CursorFx>();
        sparkle.animator = sparkle.GetComponent<Animator2D_UI>();
        sparkle.animator.image = sparkle.GetComponent<Image>();
        fruit.randomSapphireBonusFxPrefab = sparkle.gameObject;
        panel.selectedFruitPrefab = fruit;

        var effect = EngineLoop.CreatePrefab("FruitEffect", typeof(RectTransform), typeof(UI_FruitSkewerEffectInfo)).GetComponent<UI_FruitSkewerEffectInfo>();
        effect.categoryIcon = Img(effect.gameObject, "Icon");
        effect.effectText = Text(effect.gameObject, "Effect");
        panel.effectInfoPrefab = effect;
    }

    /// <summary>
    /// The farm panel: an element a farm ability (its button reports the click, its cursor marks the chosen), big ones and
    /// small ones apart; the farm ability tooltip a selected element opens.
    /// </summary>
    static void FarmPanel(GameObject hud)
    {
        var panel = Panel<UI_FarmPanel>(hud, "FarmPanel");
        panel.mainContentsZone = Rect(panel.gameObject, "Main");
        panel.subContentsZone = Rect(panel.gameObject, "Sub");
        var element = EngineLoop.CreatePrefab("FarmElement", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_FarmElement)).GetComponent<UI_FarmElement>();
        UnityEventTools.AddPersistentListener(element.GetComponent<UI_BratavexButton>().onClick, element.OnClick);
        element.image = element.GetComponent<Image>();
        element.selectedCursor = Rect(element.gameObject, "SelectedCursor");
        panel.elementPrefab = element;

        // The farm ability's tooltip a selected element opens: its tier stars, effect, icon, exp bar and the demo's screen.
        var tooltip = Tooltip<UI_FarmAbilityTooltip>(hud, "FarmAbilityTooltip");
        tooltip.tiers = new[] { Img(tooltip.gameObject, "Tier0"), Img(tooltip.gameObject, "Tier1"), Img(tooltip.gameObject, "Tier2") };
        Parts<TextMeshProUGUI>(tooltip, "effectText", "expTargetText");
        Parts<Image>(tooltip, "iconImage", "expBarImage");
        Parts<RectTransform>(tooltip, "demoMsgScreen");
    }

    /// <summary>
    /// The weapon enhancement panel an anvil opens: a button an enhancement offered (a crossbow's shows its magazine,
    /// reload and rate too), the keywords of the selected one, the reroll button with its dice texts.
    /// </summary>
    static void WeaponEnhancementPanel(GameObject hud)
    {
        var panel = Panel<UI_WeaponEnhancementPanel>(hud, "WeaponEnhancementPanel");
        GameObject go = panel.gameObject;
        panel.tableZone = Rect(go, "Table");
        panel.buttonPrefab = EnhancementButton<UI_WeaponEnhancementButton>();
        var crossbow = EnhancementButton<UI_WeaponEnhancementButton_Crossbow>();
        crossbow.crossbowInfoObject = Rect(crossbow.gameObject, "CrossbowInfo").gameObject;
        Parts<TextMeshProUGUI>(crossbow, "crossbowAmmoText", "crossbowMagazineText", "crossbowReloadText", "crossbowFireIntervalText");
        panel.buttonPrefab_Crossbow = crossbow;

        panel.keywordViewer = KeywordViewer(go);

        panel.rerollButtonGroup = Child(go, "Reroll", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        Button(panel.rerollButtonGroup.gameObject, "RerollButton", panel.Reroll);
        panel.rerollGuideText = Text(panel.rerollButtonGroup.gameObject, "Guide");
        panel.rerollCountGuideText = Text(panel.rerollButtonGroup.gameObject, "Count");
    }

    /// <summary>An enhancement button: its button asks to enhance, the weapon's icon and name, the effects, where the keywords show.</summary>
    static T EnhancementButton<T>() where T : UI_WeaponEnhancementButton
    {
        var button = EngineLoop.CreatePrefab(typeof(T).Name, typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(T)).GetComponent<T>();
        UnityEventTools.AddPersistentListener(button.GetComponent<UI_BratavexButton>().onClick, button.Click);
        Parts<Image>(button, "weaponIconImage");
        Parts<TextMeshProUGUI>(button, "weaponNameText", "effectText");
        Parts<RectTransform>(button, "keywordTooltipPosition");
        return button;
    }

    /// <summary>An item icon's parts: the item's image, the spell book's sub icon, the rarity background.</summary>
    static UI_ItemIcon ItemIcon(GameObject go)
    {
        var icon = go.GetComponent<UI_ItemIcon>();
        icon.iconImage = Img(go, "Icon");
        icon.subIconImages = new[] { Img(go, "SubIcon") };
        icon.bgImage = Img(go, "Bg");
        return icon;
    }
}
