// The start: the first scene built in code (see FirstScene.cs): the story's parts. The conversation, its choices and the
// cut scenes' conversation on a root of their own (they hide the HUD while they play); an NPC's name card, its destiny
// quest marker and the faction relation tiers it shows; the quest choice and accept panels and the accepted quest's
// banner; the empty panel a network cut scene holds the control with; the quest board's side stages; the lore update
// indicator and the journal with its item and lore tabs.
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>The story's panels (closed at the start), the name card, the destiny quest marker and the relation tiers.</summary>
    static void Story(GameObject root, GameObject uiManager, GameObject hud)
    {
        GameObject events = Root(uiManager, "Conversation", EUIObjectPoolingParent.None);
        ConversationPanel(events);
        var cutScene = Panel<UI_CutSceneConversationEventPanel>(events, "CutSceneConversationEventPanel");
        cutScene.hud = hud.GetComponent<UIRoot>();
        cutScene.letterBox = hud.GetComponentInChildren<UI_EventLetterBox>(true);

        NameCard(hud);
        // The mark over an NPC offering a destiny quest (UnitAI_NewBasic.FindDestinyQuest).
        root.GetComponentInChildren<CombatManager>(true).destinyQuestAcceptMarkerPrefab =
            EngineLoop.CreatePrefab("DestinyQuestMarker", typeof(SpriteRenderer), typeof(DestinyQuestMarker));
        // A relation tier's text, icon and colour, from hostile (0) to allied (4).
        var factions = root.GetComponentInChildren<RuntimeFactionManager>(true);
        Color[] tierColors = { Color.red, new Color(1f, 0.5f, 0f), Color.white, Color.cyan, Color.green };
        Sprite[] tierIcons = BlankSprites(tierColors.Length);
        for (int tier = 0; tier < tierColors.Length; tier++)
        {
            factions.relationTierText.Add(new LocalizedString("Faction_System_Relation_" + tier));
            factions.relationTierIcon.Add(tierIcons[tier]);
            factions.relationTierColor.Add(tierColors[tier]);
        }

        QuestPanels(hud);
        Panel<UI_EmptyPanel>(hud, "EmptyPanel");
        SideStagePanel(hud);
        Child(hud, "LoreUpdateIndicator", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_LoreUpdateIndicator)).SetActive(false);
        JournalPanel(hud);
    }

    /// <summary>The conversation: the speaker's face, name and faction, and the choice panel with an icon a choice.</summary>
    static void ConversationPanel(GameObject root)
    {
        var panel = Panel<UI_ConversationPanel>(root, "ConversationPanel");
        GameObject go = panel.gameObject;
        panel.avatarImageWrapper = Rect(go, "AvatarWrapper");
        panel.avatarImage = Img(panel.avatarImageWrapper.gameObject, "Avatar");
        panel.avatarNameText = Text(go, "Name");
        panel.factionText = Text(go, "Faction");

        var choices = Panel<UI_ConversationChoicePanel>(root, "ConversationChoicePanel");
        choices.contentsZone = Rect(choices.gameObject, "Contents");
        GameObject prefab = EngineLoop.CreatePrefab("ConversationChoiceIcon", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_ConversationChoiceIcon));
        var icon = prefab.GetComponent<UI_ConversationChoiceIcon>();
        icon.nameText = Text(prefab, "Name");
        icon.selectKeyglyph = Img(prefab, "SelectKeyglyph").gameObject;
        icon.selectKeyglyph.SetActive(false);
        UnityEventTools.AddPersistentListener(prefab.GetComponent<UI_BratavexButton>().onClick, icon.Click);
        choices.iconPrefab = icon;
        panel.conversationChoicePanel = choices;
    }

    /// <summary>The card of the NPC next to the player: its face, name, faction and the faction's relation to the player.</summary>
    static void NameCard(GameObject hud)
    {
        GameObject go = Child(hud, "SingleUnitSelectionInformation", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_SingleUnitSelectionInformation));
        var card = go.GetComponent<UI_SingleUnitSelectionInformation>();
        card.avatarImage = Img(go, "Avatar");
        card.avatarNameText = Text(go, "Name");
        card.factionImage = Img(go, "FactionIcon");
        card.factionNameText = Text(go, "FactionName");
        card.factionImageLabel = Child(go, "Relation", typeof(RectTransform), typeof(UI_ImageLabel)).GetComponent<UI_ImageLabel>();
        card.factionImageLabel.image = Img(card.factionImageLabel.gameObject, "Icon");
        card.factionImageLabel.text = Text(card.factionImageLabel.gameObject, "Text");
        go.SetActive(false);
    }

    /// <summary>
    /// The quests offered to choose from (an element a quest, its details button opening the accept panel), the accept
    /// panel (the quest's name, description and rewards, its accept button) and the banner of an accepted quest.
    /// </summary>
    static void QuestPanels(GameObject hud)
    {
        GameObject rewardIcon = EngineLoop.CreatePrefab("QuestRewardIcon", typeof(RectTransform), typeof(UI_BratavexButton), typeof(UI_QuestRewardIcon));
        rewardIcon.GetComponent<UI_QuestRewardIcon>().iconImage = Img(rewardIcon, "Icon");
        rewardIcon.GetComponent<UI_QuestRewardIcon>().goldSprite = BlankSprites(1)[0];

        var choices = Panel<UI_QuestChoicePanel>(hud, "QuestChoicePanel");
        choices.contentsZone = Rect(choices.gameObject, "Contents");
        GameObject prefab = EngineLoop.CreatePrefab("QuestChoiceElement", typeof(RectTransform), typeof(UI_QuestChoiceElement));
        var element = prefab.GetComponent<UI_QuestChoiceElement>();
        element.nameText = Text(prefab, "Name");
        element.descriptionText = Text(prefab, "Description");
        element.rewardIconContentsZone = Rect(prefab, "Rewards");
        element.questRewardIconPrefab = rewardIcon;
        Button(prefab, "DetailsButton", element.DetailsButton);
        choices.prefab = element;

        var accept = Panel<UI_QuestAcceptPanel>(hud, "QuestAcceptPanel");
        accept.questNameText = Text(accept.gameObject, "Name");
        accept.questDescriptionText = Text(accept.gameObject, "Description");
        accept.rewardIconContentZone = Rect(accept.gameObject, "Rewards");
        accept.questRewardIconPrefab = rewardIcon;
        Button(accept.gameObject, "AcceptButton", accept.AcceptQuest);
        Button(accept.gameObject, "CancelButton", accept.Close);

        var banner = Child(hud, "QuestAcceptNotification", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_QuestAcceptNotification)).GetComponent<UI_QuestAcceptNotification>();
        banner.canvasGroup = banner.GetComponent<CanvasGroup>();
        banner.nameLabelImage = Img(banner.gameObject, "NameLabel");
        banner.nameText = Text(banner.nameLabelImage.gameObject, "Name");
        banner.subNameText = Text(banner.gameObject, "SubName");
        banner.gameObject.SetActive(false);
    }

    /// <summary>The quest board's list: an element a side stage of the main quests, its button going to the stage.</summary>
    static void SideStagePanel(GameObject hud)
    {
        var panel = Panel<UI_SideStageSelectionPanel>(hud, "SideStageSelectionPanel");
        panel.titleText = Text(panel.gameObject, "Title");
        panel.contentsZone = Rect(panel.gameObject, "Contents");
        GameObject prefab = EngineLoop.CreatePrefab("SideStageSelectionElement", typeof(RectTransform), typeof(UI_SideStageSelectionElement));
        var element = prefab.GetComponent<UI_SideStageSelectionElement>();
        element.button = Button(prefab, "Button", element.GoToStage);
        element.titleText = Text(element.button.gameObject, "Title");
        element.iconImage = Img(element.button.gameObject, "Icon");
        panel.prefab = element;
    }

    /// <summary>
    /// The journal: its tabs (item, weapon, miracle, lore; a button a tab), the item tab's category buttons and item and
    /// combo icons, the lore tab's list of the lore seen and the chosen entry's title, text and image.
    /// </summary>
    static void JournalPanel(GameObject hud)
    {
        var panel = Panel<UI_JournalPanel>(hud, "JournalPanel");
        GameObject go = panel.gameObject;
        panel.tab = Child(go, "Tab", typeof(RectTransform), typeof(UI_Tab)).GetComponent<UI_Tab>();
        string[] pages = { "Item", "Weapon", "Miracle", "Lore" };
        panel.tab.tabButtons = new UI_TabButton[pages.Length];
        for (int i = 0; i < pages.Length; i++)
        {
            Button button = Button(panel.tab.gameObject, pages[i] + "TabButton", null);
            UnityEventTools.AddIntPersistentListener(button.onClick, panel.SelectTab, i);
            panel.tab.tabButtons[i] = button.gameObject.AddComponent<UI_TabButton>();
            panel.tab.tabButtons[i].butttonImage = button.GetComponent<Image>();
        }

        var items = Child(go, "ItemContent", typeof(RectTransform), typeof(UI_JournalContent_Item)).GetComponent<UI_JournalContent_Item>();
        items.categoryButtonContainer = Rect(items.gameObject, "Categories");
        GameObject category = EngineLoop.CreatePrefab("SearchOptionButton", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_JournalPanel_SearchOptionButton));
        var option = category.GetComponent<UI_JournalPanel_SearchOptionButton>();
        option.button = category.GetComponent<UI_BratavexButton>();
        option.image = category.GetComponent<Image>();
        option.selectedImage = Img(category, "Selected");
        option.text = Text(category, "Text");
        items.categoryButtonPrefab = option;
        items.contentsContainer = Rect(items.gameObject, "Contents");
        items.tooltipAnchor = Rect(items.gameObject, "TooltipAnchor");
        GameObject itemIcon = EngineLoop.CreatePrefab("JournalItemIcon", typeof(RectTransform), typeof(UI_BratavexButton), typeof(UI_ItemIcon));
        itemIcon.GetComponent<UI_ItemIcon>().iconImage = Img(itemIcon, "Icon");
        itemIcon.GetComponent<UI_ItemIcon>().bgImage = Img(itemIcon, "Bg");
        items.itemIconPrefab = itemIcon.GetComponent<UI_ItemIcon>();
        GameObject combo = EngineLoop.CreatePrefab("JournalComboIcon", typeof(RectTransform), typeof(UI_BratavexButton), typeof(UI_JournalSetEffectIcon));
        combo.GetComponent<UI_JournalSetEffectIcon>().iconImage = Img(combo, "Icon");
        combo.GetComponent<UI_JournalSetEffectIcon>().categoryNameText = Text(combo, "Name");
        items.comboIconPrefab = combo.GetComponent<UI_JournalSetEffectIcon>();
        panel.itemJournalContent = items;

        var lore = Child(go, "LoreContent", typeof(RectTransform), typeof(UI_JournalContent_Lore)).GetComponent<UI_JournalContent_Lore>();
        lore.loreListContainer = Rect(lore.gameObject, "List");
        GameObject loreIcon = EngineLoop.CreatePrefab("LoreIcon", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_JournalPanel_LoreIcon));
        loreIcon.GetComponent<UI_JournalPanel_LoreIcon>().text = Text(loreIcon, "Text");
        loreIcon.GetComponent<UI_JournalPanel_LoreIcon>().backgroundImage = loreIcon.GetComponent<Image>();
        lore.loreIconPrefab = loreIcon.GetComponent<UI_JournalPanel_LoreIcon>();
        lore.titleText = Text(lore.gameObject, "Title");
        lore.descriptionText = Text(lore.gameObject, "Description");
        lore.imageContainer = Rect(lore.gameObject, "Image");
        lore.gameObject.SetActive(false);
        panel.loreJournalContent = lore;
        panel.tab.tabContents = new[] { items.gameObject, null, null, lore.gameObject };
    }
}
