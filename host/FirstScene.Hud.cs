// The start: the first scene built in code (see FirstScene.cs): the HUD the player sees all along (the HP bar, the dash
// bar, the item notifications, the system message line, the minimap, the level-up and hard-mode badges, the menu's
// journal and hard-mode buttons), the floor map (and its icons) and the world map, the hard-mode panel, and the world
// map's node of the first floor.
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>The HUD's standing parts, and the map and hard-mode panels, closed at the start.</summary>
    static void Hud(GameObject hud)
    {
        var hp = Child(hud, "PlayerHP", typeof(RectTransform), typeof(UI_PlayerHP)).GetComponent<UI_PlayerHP>();
        hp.pingText = Text(hp.gameObject, "Ping");
        hp.hpBar = Child(hp.gameObject, "HPBar", typeof(RectTransform), typeof(UI_HPBar)).GetComponent<UI_HPBar>();
        GameObject bar = hp.hpBar.gameObject;
        hp.hpBar.backgroundImage = Rect(bar, "Background");
        hp.hpBar.valueImage = Img(bar, "Value");
        hp.hpBar.shieldValueImage = Img(bar, "ShieldValue");
        hp.hpBar.valueText = Text(bar, "ValueText");
        hp.hpBar.carrotHeartImage = Img(bar, "CarrotHeart");
        hp.hpBar.carrotHeartImage.gameObject.SetActive(false);
        hp.hpBar.spareHpZone = Img(bar, "SpareHpZone");
        hp.hpBar.spareHpValue = Text(hp.hpBar.spareHpZone.gameObject, "Value");
        hp.hpBar.spareHpZone.gameObject.SetActive(false);

        var dash = Child(hud, "MiniDashBar", typeof(RectTransform), typeof(UI_MiniDashBar)).GetComponent<UI_MiniDashBar>();
        dash.dashBarBackgroundImage = Rect(dash.gameObject, "Background");
        dash.dashBarValueImage = Img(dash.gameObject, "Value");
        dash.lastDashImage = Img(dash.gameObject, "LastDash");

        // The card of the last item received (a single element the notifications replace), and what posts to it.
        var holder = Child(hud, "NotificationHolder", typeof(RectTransform), typeof(UI_NotificationHolder)).GetComponent<UI_NotificationHolder>();
        var element = Child(holder.gameObject, "Notification", typeof(RectTransform), typeof(Animator), typeof(UI_NotificationElement)).GetComponent<UI_NotificationElement>();
        element.animator = element.GetComponent<Animator>();
        element.icon = Img(element.gameObject, "Icon");
        element.subIcon = Img(element.gameObject, "SubIcon");
        element.title = Text(element.gameObject, "Title");
        element.context = Text(element.gameObject, "Context");
        element.gameObject.SetActive(false);
        holder.elementObject = element;
        Child(hud, "GameNotificationReceiver", typeof(UI_GameNotificationReceiver)).GetComponent<UI_GameNotificationReceiver>().notificationHolder = holder;

        var message = ClosedPanel<UI_SystemMessage>(hud, "SystemMessage");
        message.messageText = Text(message.gameObject, "Message");

        // The floor map M opens, with the player's cursor over it.
        var map = Panel<UI_MapPanel>(hud, "MapPanel");
        map.playerCursor = Img(map.gameObject, "PlayerCursor").rectTransform;
        // A blank icon for each name the code shows on it: the items lying on the ground and the reward crystal.
        foreach (string name in new[] { "Item_Potion", "Item_Charm", "Item_StoneTablet", "Sephirite" })
            map.iconPrefabs.Add(EngineLoop.CreatePrefab(name, typeof(RectTransform), typeof(UI_MinimapElement)).GetComponent<UI_MinimapElement>());
        var minimap = Child(hud, "HUDMapViewer", typeof(RectTransform), typeof(UI_HUDMapViewer)).GetComponent<UI_HUDMapViewer>();
        minimap.mapContent = Rect(minimap.gameObject, "Map");
        minimap.characterContent = Rect(minimap.gameObject, "Characters");

        var levelUp = Child(hud, "LevelUpIndicator", typeof(RectTransform), typeof(UI_LevelUpIndicator)).GetComponent<UI_LevelUpIndicator>();
        levelUp.indicator = Rect(levelUp.gameObject, "Indicator").gameObject;
        levelUp.countText = Text(levelUp.indicator, "Count");
        levelUp.indicator.SetActive(false);
        // The hard mode badge sits under the minimap while it shows, on top otherwise.
        var hardMode = Child(hud, "HardModeIndicator", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_HardModeIndicator)).GetComponent<UI_HardModeIndicator>();
        hardMode.canvasGroup = hardMode.GetComponent<CanvasGroup>();
        hardMode.position_top = Rect(hardMode.gameObject, "Top");
        hardMode.position_bottom = Rect(hardMode.gameObject, "Bottom");
        hardMode.indicator = Rect(hardMode.position_top.gameObject, "Indicator");
        hardMode.stageText = Text(hardMode.indicator.gameObject, "Stage");
        hardMode.indicator.gameObject.SetActive(false);

        WorldMapPanel(hud);
        var hardModePanel = HardModePanel(hud);
        // The HUD's menu: the inventory, stats and passive buttons, and the journal and hard mode buttons that open their panels.
        var menu = HudMenu(hud, hud, "HUDMenu");
        Button(menu.gameObject, "JournalButton", hud.GetComponentInChildren<UI_JournalPanel>(true).Open);
        Button(menu.gameObject, "HardModeButton", hardModePanel.Open);
    }

    /// <summary>A HUD menu: its inventory (with the red dot), stats and passive buttons, to the HUD's panels they open.</summary>
    static UI_HUDMenu HudMenu(GameObject parent, GameObject hud, string name)
    {
        var menu = Child(parent, name, typeof(RectTransform), typeof(CanvasGroup), typeof(UI_HUDMenu)).GetComponent<UI_HUDMenu>();
        menu.canvasGroup = menu.GetComponent<CanvasGroup>();
        menu.characterPanel = hud.GetComponentInChildren<UI_CharacterStatusPanel>(true);
        menu.statsPanel = hud.GetComponentInChildren<UI_StatsPanel>(true);
        menu.inventoryButton = Button(menu.gameObject, "InventoryButton", menu.OpenInventoryUI);
        menu.inventoryReddot = Img(menu.inventoryButton.gameObject, "Reddot").gameObject;
        menu.statsButton = Button(menu.gameObject, "StatsButton", menu.OpenStatsUI);
        menu.passiveButton = Button(menu.gameObject, "PassiveButton", menu.OpenPassiveUI);
        menu.passivePanel = hud.GetComponentInChildren<UI_PassivePanel>(true);
        return menu;
    }

    /// <summary>
    /// The world map a stair down opens: its content (the stages' areas, the floors' nodes and the lines between them),
    /// the party's mark and cursors, the stage's label and paper, and the mask whose close plays before the panel closes.
    /// </summary>
    static void WorldMapPanel(GameObject hud)
    {
        var panel = Panel<UI_NewWorldMapPanel>(hud, "NewWorldMapPanel");
        GameObject go = panel.gameObject;
        panel.scrollRect = Child(go, "Scroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        panel.bgPaper = Img(panel.scrollRect.gameObject, "BGPaper");
        panel.bgContent = Rect(panel.scrollRect.gameObject, "Content");
        panel.scrollRect.content = panel.bgContent;
        panel.player = Img(panel.bgContent.gameObject, "Party").rectTransform;
        panel.cursorPool = Rect(panel.bgContent.gameObject, "Cursors");
        panel.hostCursor = Img(panel.bgContent.gameObject, "HostCursor").rectTransform;
        panel.hostCursorAnimator = panel.hostCursor.gameObject.AddComponent<Animator2D_UI>();
        panel.hostCursor.gameObject.SetActive(false);
        panel.center = Rect(go, "Center");
        panel.tooltipParent = Rect(go, "Tooltips");
        panel.label = Child(go, "Label", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        panel.labelText = Text(panel.label.gameObject, "Text");
        panel.floorClickSoundEvent = go.AddComponent<FMODUnity.StudioEventEmitter>();
        // The move sounds, a stair's moveSoundIdx picking one.
        panel.moveSoundEvents = new[] { Child(go, "MoveSound", typeof(FMODUnity.StudioEventEmitter)).GetComponent<FMODUnity.StudioEventEmitter>() };
        panel.worldMapLinePrefab = EngineLoop.CreatePrefab("WorldMapLine", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
        panel.worldMapChoiceLinePrefab = EngineLoop.CreatePrefab("WorldMapChoiceLine", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();

        // The mask plays its close, whose last frame closes the panel.
        var mask = Img(go, "Mask").gameObject.AddComponent<Animator2D_UI>();
        mask.animationSet = ScriptableObject.CreateInstance<AnimationSet>();
        mask.animationSet.sprites.Add(new AnimationSet.StateInfo { state = "IDLE" });
        var close = new AnimationSet.StateInfo { state = "CLOSE", fps = 12, repeat = false };
        close.timeline.Add(new AnimationSet.StateInfo.SpriteKeyFrame { frameIdx = 3 });
        close.frameEvents.Add(new AnimationSet.StateInfo.FrameEvent
        {
            frame = 3,
            events = { new AnimationSet.StateInfo.Event { componentName = nameof(UI_NewWorldMapPanel), methodName = nameof(UI_NewWorldMapPanel.CloseAnimation) } }
        });
        mask.animationSet.sprites.Add(close);
        panel.maskAnimator = mask;
    }

    /// <summary>A floor's node on the world map: its button (clicking it picks the floor), event and threat marks, merchants, the cleared screen.</summary>
    static GameObject FloorNode()
    {
        GameObject prefab = EngineLoop.CreatePrefab("FloorNode", typeof(RectTransform), typeof(UI_WorldMapStageElement));
        var node = prefab.GetComponent<UI_WorldMapStageElement>();
        node.buttonBase = Button(prefab, "Button", node.Click);
        node.eventIconImage = Img(prefab, "EventIcon");
        node.eventThreatImage = Img(prefab, "ThreatIcon");
        node.merchantImage = Img(prefab, "Merchant").gameObject;
        node.redMerchantImage = Img(prefab, "RedMerchant").gameObject;
        node.clearScreen = Rect(prefab, "ClearScreen");
        node.whiteOverlayImage = Img(prefab, "WhiteOverlay");
        node.whiteOverlayImage.color = Color.clear;
        return prefab;
    }

    /// <summary>
    /// The hard mode panel: a column of shard icons for each shard type (their level marks made from a mark a type),
    /// the chosen shard's tooltip with its level marks and the buttons lowering and raising its level, the try stage
    /// against the next reward, and the reward list.
    /// </summary>
    static UI_HardModePanel HardModePanel(GameObject hud)
    {
        var panel = Panel<UI_HardModePanel>(hud, "HardModePanel");
        GameObject go = panel.gameObject;
        (panel.demonShardContent, panel.demonContentIndicator, panel.demonScrollRect) = ShardColumn(go, "Demon");
        (panel.worldShardContent, panel.worldContentIndicator, panel.worldScrollRect) = ShardColumn(go, "World");
        (panel.planShardContent, panel.planContentIndicator, panel.planScrollRect) = ShardColumn(go, "Plan");

        GameObject prefab = EngineLoop.CreatePrefab("HardModeShardIcon", typeof(RectTransform), typeof(UI_HardModeShardIcon));
        var icon = prefab.GetComponent<UI_HardModeShardIcon>();
        icon.shardButton = Button(prefab, "Button", null);
        icon.backgroundImage = icon.shardButton.GetComponent<Image>();
        GameObject nameScroll = Child(prefab, "NameScroll", typeof(RectTransform), typeof(ScrollRect), typeof(AutoScrollRect));
        nameScroll.GetComponent<ScrollRect>().content = Rect(nameScroll, "Content");
        icon.autoScrollRect = nameScroll.GetComponent<AutoScrollRect>();
        icon.shardNameText = Text(nameScroll.GetComponent<ScrollRect>().content.gameObject, "Name");
        icon.displayLevelText = Text(prefab, "Level");
        icon.demonSprites = BlankSprites(2);
        icon.worldSprites = BlankSprites(2);
        icon.planSprites = BlankSprites(2);
        icon.levelIconParent = Rect(prefab, "LevelIcons");
        // A level mark a shard type (in EHardModeShardType's order), lit by its child.
        icon.levelIconOrigins = new GameObject[3];
        for (int i = 0; i < icon.levelIconOrigins.Length; i++)
        {
            icon.levelIconOrigins[i] = Img(prefab, "LevelIcon" + i).gameObject;
            Img(icon.levelIconOrigins[i], "Lit");
            icon.levelIconOrigins[i].SetActive(false);
        }
        panel.shardIconPrefab = icon;

        panel.tooltip = Rect(go, "Tooltip").gameObject;
        panel.shardNameText = Text(panel.tooltip, "Name");
        panel.shardTypeText = Text(panel.tooltip, "Type");
        panel.shardDescriptionText = Text(panel.tooltip, "Description");
        panel.shardLevelText = Text(panel.tooltip, "Level");
        panel.shardLevelIcons = new GameObject[5];
        for (int i = 0; i < panel.shardLevelIcons.Length; i++)
        {
            panel.shardLevelIcons[i] = Img(panel.tooltip, "LevelIcon" + i).gameObject;
            Img(panel.shardLevelIcons[i], "Lit");
        }
        UnityEventTools.AddIntPersistentListener(Button(panel.tooltip, "LevelDownButton", null).onClick, panel.ChangeShardLevel, -1);
        UnityEventTools.AddIntPersistentListener(Button(panel.tooltip, "LevelUpButton", null).onClick, panel.ChangeShardLevel, 1);
        panel.tooltip.SetActive(false);

        panel.stageWrapper = Rect(go, "Stage").gameObject;
        panel.stageValueFillImage = Img(panel.stageWrapper, "Fill");
        panel.nextRewardImage = Img(panel.stageWrapper, "NextReward");
        panel.stageValueText = Text(panel.stageWrapper, "Value");
        panel.needMoreStepText = Text(panel.stageWrapper, "NeedMoreStep");
        panel.nextRewardText = Text(panel.stageWrapper, "NextRewardText");
        panel.nextRewardOverText = Text(panel.stageWrapper, "NextRewardOver");
        panel.completeStageWrapper = Rect(go, "CompleteStage").gameObject;
        panel.clearRewardText = Text(panel.completeStageWrapper, "ClearReward");

        panel.rewardListPanel = Child(go, "RewardList", typeof(RectTransform), typeof(LayoutElement)).GetComponent<RectTransform>();
        panel.rewardListScrollRect = Child(panel.rewardListPanel.gameObject, "Scroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        panel.rewardListContent = panel.rewardListScrollRect.content = Rect(panel.rewardListScrollRect.gameObject, "Content");
        Button(go, "RewardListButton", panel.OpenHardModeRewardList);
        GameObject reward = EngineLoop.CreatePrefab("HardModeRewardListIcon", typeof(RectTransform), typeof(UI_HardModeRewardListIcon));
        var rewardIcon = reward.GetComponent<UI_HardModeRewardListIcon>();
        rewardIcon.stepText = Text(reward, "Step");
        rewardIcon.rewardText = Text(reward, "Reward");
        rewardIcon.clearStateBackground = Rect(reward, "ClearBackground").gameObject;
        rewardIcon.clearStateOverlay = Rect(reward, "ClearOverlay").gameObject;
        rewardIcon.clearIcon = Img(reward, "ClearIcon").gameObject;
        rewardIcon.limitStateBackground = Rect(reward, "LimitBackground").gameObject;
        rewardIcon.preRewardNotice = Rect(reward, "PreRewardNotice").gameObject;
        panel.rewardListIconPrefab = rewardIcon;
        return panel;
    }

    /// <summary>A shard type's column: its scroll view, the content the icons go in, and the arrow shown while more is below.</summary>
    static (Transform, Image, ScrollRect) ShardColumn(GameObject panel, string type)
    {
        var scroll = Child(panel, type + "Shards", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        scroll.viewport = Rect(scroll.gameObject, "Viewport");
        scroll.content = Rect(scroll.viewport.gameObject, "Content");
        return (scroll.content, Img(scroll.gameObject, "MoreIndicator"), scroll);
    }
}
