// The start: the first scene built in code (see FirstScene.cs): the fake title with its buttons, the options panel with
// its tabs and option rows, the language panel and the costume panel. A button's click is wired as the inspector saves
// it (a persistent call, which a copy of the prefab keeps, pointing at the copy's objects).
using System;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

static partial class FirstScene
{
    static readonly string[] OptionOffOn = { "UI_Options_Off", "UI_Options_On" };
    static readonly string[] OptionLevels = { "UI_Options_Off", "UI_Options_Low", "UI_Options_Medium", "UI_Options_High" };

    /// <summary>The fake title a new game opens (PlayerSpawner.Update): start, options and quit.</summary>
    static void FakeTitleLobby(GameObject hud)
    {
        var lobby = ClosedPanel<UI_FakeTitleLobby>(hud, "FakeTitleLobby");
        Button(lobby.gameObject, "StartButton", lobby.StartGame);
        Button(lobby.gameObject, "OptionsButton", lobby.OpenOptionPanel);
        Button(lobby.gameObject, "QuitButton", lobby.QuitGame);
    }

    /// <summary>
    /// The options panel: a tab a page (game, display, keys), each page's rows for the options the game reads, the
    /// key bindings' reset and the panel's close button (closing saves the options).
    /// </summary>
    static void OptionsPanel(GameObject hud, InputActionAsset actions)
    {
        var panel = Panel<UI_OptionsPanel>(hud, "OptionsPanel");
        panel.actions = actions;
        panel.tab = Child(panel.gameObject, "Tab", typeof(RectTransform), typeof(UI_Tab)).GetComponent<UI_Tab>();
        string[] pages = { "Game", "Display", "Keys" };
        panel.tab.tabButtons = new UI_TabButton[pages.Length];
        panel.tab.tabContents = new GameObject[pages.Length];
        for (int i = 0; i < pages.Length; i++)
        {
            Button button = Button(panel.tab.gameObject, pages[i] + "TabButton", null);
            UnityEventTools.AddIntPersistentListener(button.onClick, panel.SelectTab, i);
            var tabButton = button.gameObject.AddComponent<UI_OptionTabButton>();
            tabButton.butttonImage = button.GetComponent<Image>();
            panel.tab.tabButtons[i] = tabButton;
            panel.tab.tabContents[i] = Rect(panel.gameObject, pages[i]).gameObject;
        }

        GameObject game = panel.tab.tabContents[0];
        var language = OptionRow<UI_LanguageBox>(game, "Language", 1, out _);
        language.box = language.GetComponent<UI_HorizontalSelectionBox>();
        IntegerOption(game, "CameraShake", 3, OptionLevels);
        // The followers' transparency follows the FX options as they change.
        foreach (var (key, defaultValue) in new[] { ("PartyMemberFX", 1), ("MyFX", 0) })
        {
            var fx = IntegerOption(game, key, defaultValue, OptionLevels).gameObject.AddComponent<UI_OptionBox_UpdateFxTransparency>();
            UnityEventTools.AddVoidPersistentListener(fx.GetComponent<UI_HorizontalSelectionBox>().ValueChangedCallback, fx.UpdateFxTransparency);
        }
        IntegerOption(game, "ColorblindMode", 0, OptionOffOn);
        IntegerOption(game, "CastModeInputType", 0, OptionOffOn);
        IntegerOption(game, "KeyboardAimSupport", 0, OptionOffOn);
        IntegerOption(game, "GamepadAimSupport", 1, OptionOffOn);
        var damage = OptionRow<UI_OptionBox_PartyMemberDamage>(game, "PartyMemberDamage", 2, out UI_LocalizationStringText damageText);
        (damage.box, damage.valueText, damage.valueDescriptions) = (damage.GetComponent<UI_HorizontalSelectionBox>(), damageText, LocalizedTexts(OptionOffOn));
        var agreement = OptionRow<UI_DataCollectionAgreementBox>(game, "DataCollectionAgreement", 2, out UI_LocalizationStringText agreementText);
        (agreement.box, agreement.valueText, agreement.valueDescriptions) = (agreement.GetComponent<UI_HorizontalSelectionBox>(), agreementText, LocalizedTexts(OptionOffOn));

        // The frame rate limit is kept as its index in DisplayManager.limitFPSValues, which it is read back as.
        var fps = OptionRow<UI_OptionBox_LimitFPS>(panel.tab.tabContents[1], "LimitFPS", DisplayManager.limitFPSValues.Length, out UI_LocalizationStringText fpsText);
        (fps.box, fps.valueText, fps.valueLimits) = (fps.GetComponent<UI_HorizontalSelectionBox>(), fpsText, new[] { 0, 1, 2, 3, 4 });
        fps.valueDescriptions = LocalizedTexts("UI_Options_Off", "60", "120", "144", "240");

        Button(panel.tab.tabContents[2], "ResetKeybindingsButton", panel.ResetKeybindings);
        Button(panel.gameObject, "CloseButton", panel.Close);
    }

    /// <summary>An option row of an integer option: its selection box, one text a value.</summary>
    static UI_OptionBox_Common_Integer IntegerOption(GameObject page, string key, int defaultValue, string[] valueKeys)
    {
        var option = OptionRow<UI_OptionBox_Common_Integer>(page, key, valueKeys.Length, out UI_LocalizationStringText text);
        (option.optionKey, option.defaultValue, option.box, option.valueText) = (key, defaultValue, option.GetComponent<UI_HorizontalSelectionBox>(), text);
        option.valueDescriptions = LocalizedTexts(valueKeys);
        return option;
    }

    /// <summary>A row: a selection box of so many choices with its value's text, and the option's component.</summary>
    static T OptionRow<T>(GameObject page, string name, int choices, out UI_LocalizationStringText valueText) where T : Component
    {
        GameObject row = Child(page, name, typeof(RectTransform), typeof(UI_HorizontalSelectionBox));
        row.GetComponent<UI_HorizontalSelectionBox>().numberOfElements = choices;
        valueText = Child(row, "Value", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(UI_LocalizationStringText)).GetComponent<UI_LocalizationStringText>();
        return row.AddComponent<T>();
    }

    static LocalizedString[] LocalizedTexts(params string[] keys)
    {
        return Array.ConvertAll(keys, k => new LocalizedString(k));
    }

    /// <summary>The language panel: its container and a button prefab whose click chooses its language.</summary>
    static UI_LanguagePanel LanguagePanel(GameObject parent)
    {
        var panel = ClosedPanel<UI_LanguagePanel>(parent, "LanguagePanel");
        panel.buttonContainer = Rect(panel.gameObject, "Buttons");
        GameObject prefab = EngineLoop.CreatePrefab("LanguageButton", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_LanguageButton));
        var button = prefab.GetComponent<UI_LanguageButton>();
        button.text = Child(prefab, "Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        UnityEventTools.AddPersistentListener(prefab.GetComponent<UI_BratavexButton>().onClick, button.SelectLanguage);
        panel.buttonPrefab = button;
        return panel;
    }

    /// <summary>
    /// The costume panel: the list (an element prefab whose click equips its costume), the tooltip of the highlighted
    /// costume, the skin icons and the starting items' icons.
    /// </summary>
    static void CostumePanel(GameObject hud)
    {
        var panel = Panel<UI_CostumePanel>(hud, "CostumePanel");
        GameObject root = panel.gameObject;
        panel.equipSound = Child(root, "EquipSound", typeof(FMODUnity.StudioEventEmitter)).GetComponent<FMODUnity.StudioEventEmitter>();
        panel.purchaseSound = Child(root, "PurchaseSound", typeof(FMODUnity.StudioEventEmitter)).GetComponent<FMODUnity.StudioEventEmitter>();
        panel.contentsZone = Rect(root, "List");
        GameObject element = EngineLoop.CreatePrefab("CostumeListElement", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_CostumeListElement));
        var listElement = element.GetComponent<UI_CostumeListElement>();
        listElement.button = element.GetComponent<UI_BratavexButton>();
        listElement.nameText = Text(element, "Name");
        listElement.iconImage = Img(element, "Icon");
        listElement.equippedCursor = Rect(element, "EquippedCursor");
        listElement.backgroundImage = element.GetComponent<Image>();
        listElement.hardModeBackgroundImage = Img(element, "HardModeBackground");
        UnityEventTools.AddPersistentListener(listElement.button.onClick, listElement.OnClick);
        panel.costumeListElementPrefab = listElement;

        GameObject tooltip = Rect(root, "Tooltip").gameObject;
        panel.tooltipBackgroundImage = tooltip.AddComponent<Image>();
        panel.tooltipNameText = Text(tooltip, "Name");
        panel.tooltipFlavortextText = Text(tooltip, "Flavortext");
        panel.tooltipEffectText = Text(tooltip, "Effect");
        panel.tooltipIconImage = Img(tooltip, "Icon");
        panel.tooltipEquippedCursor = Rect(tooltip, "EquippedCursor");
        panel.tooltipLocked = Rect(tooltip, "Locked").gameObject;
        panel.tooltipUnlockConditionText = Text(panel.tooltipLocked, "UnlockCondition");
        panel.hardModeValue = Rect(tooltip, "HardModeValue").gameObject;
        panel.hardModeValueText = Text(panel.hardModeValue, "Value");
        panel.startingItem = Rect(tooltip, "StartingItem");
        panel.startingItemContentsZone = Rect(panel.startingItem.gameObject, "Items");
        panel.startingItemIcon = EngineLoop.CreatePrefab("StartingItemIcon", typeof(RectTransform), typeof(UI_ItemIcon)).GetComponent<UI_ItemIcon>();
        panel.startingItemIcon.iconImage = Img(panel.startingItemIcon.gameObject, "Icon");
        panel.startingItemIcon.subIconImages = new Image[0];

        panel.skinContentsZone = Rect(tooltip, "Skins");
        GameObject skin = EngineLoop.CreatePrefab("CostumeSkinIcon", typeof(RectTransform), typeof(UI_BratavexButton), typeof(UI_CostumeSkinIcon));
        var skinIcon = skin.GetComponent<UI_CostumeSkinIcon>();
        skinIcon.icon = Img(skin, "Icon");
        skinIcon.equippedObject = Rect(skin, "Equipped").gameObject;
        skinIcon.purchaseObject = Rect(skin, "Purchase").gameObject;
        skinIcon.purchaseObjectImage = Img(skinIcon.purchaseObject, "Icon");
        skinIcon.purchasePriceText = Text(skinIcon.purchaseObject, "Price");
        UnityEventTools.AddPersistentListener(skin.GetComponent<UI_BratavexButton>().onClick, skinIcon.OnClick);
        panel.skinIconPrefab = skinIcon;
    }

    /// <summary>A UI that does not take the control, closed (inactive) until its caller opens it.</summary>
    static T ClosedPanel<T>(GameObject parent, string name) where T : UIBase
    {
        GameObject panel = Child(parent, name, typeof(RectTransform), typeof(CanvasGroup), typeof(T));
        panel.SetActive(false);
        return panel.GetComponent<T>();
    }
}
