// The start: the first scene built in code (see FirstScene.cs): the HUD's quick slot bar, the chat line, the stats and character status panels with their inventory icons.
using FMODUnity;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>The HUD's quick slot bar: a slot a quick slot, a slot a weapon button, and the cast mode's selection mark.</summary>
    static void QuickSlotBar(GameObject hud)
    {
        GameObject barObject = Child(hud, "SkillQuickSlotBar", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_SkillQuickSlotBar));
        var bar = barObject.GetComponent<UI_SkillQuickSlotBar>();
        bar.allSkillSlotCanvasGroup = Child(barObject, "AllSkillSlots", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        bar.selectedSlotImage = Child(barObject, "SelectedSlot", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
        bar.selectedSlotImage.gameObject.SetActive(false);
        bar.pool = new UI_SkillQuickSlotElement[IntegratedActionController.QUICK_SLOT_COUNT];
        for (int i = 0; i < bar.pool.Length; i++) bar.pool[i] = QuickSlot(barObject, "Slot" + i, i);
        bar.poolWeapon = new UI_SkillQuickSlotElement[IntegratedActionController.QUICK_SLOT_WEAPON_COUNT];
        for (int i = 0; i < bar.poolWeapon.Length; i++) bar.poolWeapon[i] = QuickSlot(barObject, "WeaponSlot" + i, i);
    }

    /// <summary>The chat line the chat key opens: its input field.</summary>
    static void ChatInput(GameObject hud)
    {
        var chat = Panel<UI_ChatInput>(hud, "ChatInput");
        chat.inputField = Child(chat.gameObject, "InputField", typeof(RectTransform), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
    }

    /// <summary>The stats panel the stats key opens: name, level, the equipped weapon's icon, the EXP bar, rename, the ability and miracle zones.</summary>
    static void StatsPanel(GameObject hud)
    {
        var panel = Panel<UI_StatsPanel>(hud, "StatsPanel");
        GameObject panelObject = panel.gameObject;
        panel.characterNameText = Child(panelObject, "CharacterName", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        panel.levelText = Child(panelObject, "Level", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        panel.tab = Child(panelObject, "Tab", typeof(RectTransform), typeof(UI_Tab)).GetComponent<UI_Tab>();
        panel.weaponIcon = Child(panelObject, "WeaponIcon", typeof(RectTransform), typeof(UI_WeaponIcon)).GetComponent<UI_WeaponIcon>();
        panel.weaponIcon.weaponIconImage = Img(panel.weaponIcon.gameObject, "Icon");
        panel.expBar = Child(panelObject, "EXPBar", typeof(RectTransform), typeof(UI_EXPButton)).GetComponent<UI_EXPButton>();
        panel.renameButton = Child(panelObject, "RenameButton", typeof(RectTransform), typeof(UI_BratavexButton), typeof(UI_RenameButton)).GetComponent<UI_RenameButton>();
        panel.miracleContentsZone = Rect(panelObject, "Miracles");
        panel.miracleButtonPrefab = EngineLoop.CreatePrefab("MiracleButton", typeof(RectTransform), typeof(UI_MiracleButton)).GetComponent<UI_MiracleButton>();
        panel.miracleButtonPrefab.iconImage = Img(panel.miracleButtonPrefab.gameObject, "Icon");
        panel.ability = Rect(panelObject, "Ability").gameObject;
        panel.abilityContentsZone = Rect(panel.ability, "Abilities");
        panel.abilityIconPrefab = EngineLoop.CreatePrefab("AbilityIcon", typeof(RectTransform), typeof(UI_AbilityIcon)).GetComponent<UI_AbilityIcon>();
    }

    /// <summary>
    /// The character status panel the character key opens: the inventory grid (a slot made from its slot prefab for
    /// each storage cell), the potion slots, the weapon buttons, the cast slot numbers, the set effect and skill zones.
    /// </summary>
    static void CharacterStatusPanel(GameObject hud)
    {
        var panel = Panel<UI_CharacterStatusPanel>(hud, "CharacterStatusPanel");
        GameObject root = panel.gameObject;
        panel.inventoryParent = Rect(root, "Inventory");
        panel.inventoryScrollParent = Rect(panel.inventoryParent.gameObject, "Scroll");
        panel.inventoryZone = Rect(panel.inventoryScrollParent.gameObject, "Zone");
        panel.potionZone = Rect(panel.inventoryScrollParent.gameObject, "Potions");
        panel.tooltipsParent = Rect(root, "Tooltips");
        panel.itemDropZone = Child(root, "ItemDropZone", typeof(RectTransform), typeof(UI_ItemDropZone)).GetComponent<UI_ItemDropZone>();
        // Where the throw key drops the selected item (around it).
        panel.itemDropPositionOnController = Rect(panel.itemDropZone.gameObject, "DropPosition");
        // The covers over the grid and the potion row, and the screen naming what to choose, in the panel's modes.
        panel.inventoryCover = Rect(panel.inventoryZone.gameObject, "Cover");
        panel.potionStorageCover = Rect(panel.potionZone.gameObject, "Cover");
        panel.identificationScreen = Rect(root, "IdentificationScreen");
        panel.identificationScreen.gameObject.SetActive(false);
        panel.selectItemScreenText = Text(panel.identificationScreen.gameObject, "Text");
        // An identified item's cursor (its icon and sub icons, fading) and flash.
        panel.identifiedCursorGroup = Child(root, "IdentifiedCursor", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        panel.identifiedCursor = Img(panel.identifiedCursorGroup.gameObject, "Icon");
        panel.identifiedSubCursors = new[] { Img(panel.identifiedCursor.gameObject, "SubIcon") };
        panel.identifyFx = Child(root, "IdentifyFx", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI), typeof(UI_ReusableSpriteFX)).GetComponent<UI_ReusableSpriteFX>();
        panel.identifyFx.gameObject.SetActive(false);
        // The fill over a stone tablet while the engrave key is held, and the engraving's sound.
        panel.engravingImagePrefab = EngineLoop.CreatePrefab("EngravingImage", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        panel.engravingSoundEvent = root.AddComponent<StudioEventEmitter>();
        // The items the temporary storage holds (a full inventory's), lying beside the grid to be put back.
        panel.draggableItemZone = Rect(root, "DiscardedItems");
        panel.draggableItemIconPrefab = EngineLoop.CreatePrefab("DraggableTempItemIcon", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_DraggableTempItemIcon)).GetComponent<UI_DraggableTempItemIcon>();
        panel.draggableItemIconPrefab.iconImage = Img(panel.draggableItemIconPrefab.gameObject, "Icon");
        panel.setAndSkillParent = Rect(root, "SetAndSkill");
        panel.setEffectPanel = Child(panel.setAndSkillParent.gameObject, "SetEffect", typeof(RectTransform), typeof(UI_BratavexSelectable)).GetComponent<RectTransform>();
        panel.setEffectZone = Rect(panel.setEffectPanel.gameObject, "Zone");
        panel.skillPanel = Rect(panel.setAndSkillParent.gameObject, "Skills");
        panel.skillIconZone = Rect(panel.skillPanel.gameObject, "Zone");
        // The element made for each combo effect the player's items apply: its category's icon over the tier's background, name and count.
        var setEffect = EngineLoop.CreatePrefab("SetEffectElement", typeof(RectTransform), typeof(UI_SetEffectElement)).GetComponent<UI_SetEffectElement>();
        (setEffect.iconBGImage, setEffect.iconImage) = (Img(setEffect.gameObject, "IconBG"), Img(setEffect.gameObject, "Icon"));
        (setEffect.categoryNameText, setEffect.currentEffectText) = (Text(setEffect.gameObject, "Name"), Text(setEffect.gameObject, "Effect"));
        setEffect.tierBG = BlankSprites(5);
        panel.setEffectElementPrefab = setEffect;

        var slot = EngineLoop.CreatePrefab("InventorySlot", typeof(RectTransform), typeof(UI_InventoryIconMergedData)).GetComponent<UI_InventoryIconMergedData>();
        slot.icon = InventoryIcon(slot.gameObject, "Icon");
        slot.stoneTabletFrame = Child(slot.gameObject, "StoneTabletFrame", typeof(RectTransform), typeof(UI_StoneTabletAppliedFrame)).GetComponent<UI_StoneTabletAppliedFrame>();
        var tablet = slot.stoneTabletFrame;
        tablet.lvUpImage = Img(tablet.gameObject, "LvUp");
        tablet.lvDownImage = Img(tablet.gameObject, "LvDown");
        tablet.criteriaPlacedImage = Img(tablet.gameObject, "CriteriaPlaced");
        tablet.criteriaAnyItemImage = Img(tablet.gameObject, "CriteriaAnyItem");
        tablet.criteriaCharmImage = Img(tablet.gameObject, "CriteriaCharm");
        slot.charmCriteriaFrame = Child(slot.gameObject, "CharmCriteriaFrame", typeof(RectTransform), typeof(UI_CharmCriteriaFrame)).GetComponent<UI_CharmCriteriaFrame>();
        slot.inventoryLevelFrame = Child(slot.gameObject, "LevelFrame", typeof(RectTransform), typeof(UI_InventoryLevelFrame)).GetComponent<UI_InventoryLevelFrame>();
        slot.inventoryLevelFrame.icon = slot.icon;
        slot.inventoryLevelFrame.frameObject = Rect(slot.inventoryLevelFrame.gameObject, "Frame").gameObject;
        slot.inventoryLevelFrame.levelText = Child(slot.inventoryLevelFrame.gameObject, "Level", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        slot.itemIconCanvas = slot.icon.gameObject.AddComponent<Canvas>();
        slot.itemReddot = Rect(slot.gameObject, "Reddot").gameObject;
        slot.categoryFrame = Rect(slot.gameObject, "CategoryFrame").gameObject;
        panel.itemIconPrefab = slot;

        // The potion slots a belt can open (a quest opens two).
        panel.potionIcons = new UI_NewInventoryIcon[4];
        for (int i = 0; i < panel.potionIcons.Length; i++) panel.potionIcons[i] = InventoryIcon(panel.potionZone.gameObject, "Potion" + i);
        for (int i = 0; i < panel.weaponIcons.Length; i++)
        {
            panel.weaponIcons[i] = Child(panel.skillPanel.gameObject, "Weapon" + i, typeof(RectTransform), typeof(UI_PlayerSkillIcon)).GetComponent<UI_PlayerSkillIcon>();
            panel.weaponIcons[i].bg = Img(panel.weaponIcons[i].gameObject, "Bg");
            panel.weaponIcons[i].icon = Img(panel.weaponIcons[i].gameObject, "Icon");
        }
        // The icon made for each spell and active the player holds.
        panel.skillIconPrefab = EngineLoop.CreatePrefab("SkillIcon", typeof(RectTransform), typeof(UI_PlayerSkillIcon)).GetComponent<UI_PlayerSkillIcon>();
        panel.skillIconPrefab.bg = Img(panel.skillIconPrefab.gameObject, "Bg");
        panel.skillIconPrefab.icon = Img(panel.skillIconPrefab.gameObject, "Icon");
        panel.uniquePairHighlightIcon = Rect(panel.inventoryZone.gameObject, "UniquePairHighlight");
        panel.beltImage = Img(root, "Belt");
        panel.showWeaponToggle = Child(panel.skillPanel.gameObject, "ShowWeapon", typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>();
        panel.castQuickSlotImages = new UI_SkillQuickSlotNumberImage[IntegratedActionController.QUICK_SLOT_COUNT];
        panel.castQuickSlotImagesWeapon = new UI_SkillQuickSlotNumberImage[IntegratedActionController.QUICK_SLOT_WEAPON_COUNT];
        for (int i = 0; i < panel.castQuickSlotImages.Length; i++)
            panel.castQuickSlotImages[i] = Child(panel.skillPanel.gameObject, "CastSlot" + i, typeof(RectTransform), typeof(UI_SkillQuickSlotNumberImage)).GetComponent<UI_SkillQuickSlotNumberImage>();
        for (int i = 0; i < panel.castQuickSlotImagesWeapon.Length; i++)
            panel.castQuickSlotImagesWeapon[i] = Child(panel.skillPanel.gameObject, "WeaponCastSlot" + i, typeof(RectTransform), typeof(UI_SkillQuickSlotNumberImage)).GetComponent<UI_SkillQuickSlotNumberImage>();
    }

    /// <summary>An inventory slot's icon: its button, the item's images and texts, the lock, chain and selection marks.</summary>
    static UI_NewInventoryIcon InventoryIcon(GameObject parent, string name)
    {
        var icon = Child(parent, name, typeof(RectTransform), typeof(UI_BratavexButton), typeof(UI_NewInventoryIcon)).GetComponent<UI_NewInventoryIcon>();
        GameObject go = icon.gameObject;
        // The slot's button: a click picks the item up or puts the held one down (the panel's click handling).
        UnityEventTools.AddPersistentListener(go.GetComponent<UI_BratavexButton>().onClick, icon.OnButtonClick);
        icon.bgImage = Img(go, "Bg");
        icon.iconImage = Img(go, "Icon");
        icon.whiteIconImage = Img(go, "WhiteIcon");
        // The sub icon a charm may show over its own (a spell book's spell).
        icon.subIconImages = new[] { Img(go, "SubIcon") };
        icon.powerText = Child(go, "Power", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        icon.multiplyText = Child(go, "Multiply", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        icon.quantityText = Child(go, "Quantity", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        icon.ignoreCriteriaVisual = Rect(go, "IgnoreCriteria");
        icon.conditionImage = Child(go, "Condition", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI)).GetComponent<Animator2D_UI>();
        icon.chainTiedUpImage = Child(go, "Chain", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI)).GetComponent<Animator2D_UI>();
        icon.selectedImage = Child(go, "Selected", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI)).GetComponent<Animator2D_UI>();
        // The marks' animators draw on their images (read before the closed panel's icons wake).
        foreach (Animator2D_UI mark in new[] { icon.conditionImage, icon.chainTiedUpImage, icon.selectedImage }) mark.image = mark.GetComponent<Image>();
        return icon;
    }

    static void Picker<T>(GameObject hud, string name) where T : UI_NewItemPicker
    {
        var picker = Child(hud, name, typeof(RectTransform), typeof(T)).GetComponent<T>();
        picker.pickedImage = Img(picker.gameObject, "Picked");
        picker.pickedImage.gameObject.SetActive(false);
    }

    static UI_SkillQuickSlotElement QuickSlot(GameObject bar, string name, int buttonIndex)
    {
        GameObject slotObject = Child(bar, name, typeof(RectTransform), typeof(UI_SkillQuickSlotElement));
        var slot = slotObject.GetComponent<UI_SkillQuickSlotElement>();
        slot.buttonIndex = buttonIndex;
        slot.cooldownImage = Child(slotObject, "Cooldown", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        slot.iconImage = Child(slotObject, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        slot.ammoImage = Child(slotObject, "Ammo", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        slot.ammoValueImage = Child(slot.ammoImage.gameObject, "AmmoValue", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        return slot;
    }
}
