using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;
using static DungeonTests;

// The story as a player meets it in the first scene: an NPC's name card, destiny quest marker and conversation, the
// quest it gives shown on the HUD; an NPC that won't talk; the quest board's side stages; the quest choice and accept
// panels; lore from a conversation in the journal; the HUD's HP bar and notifications; the floor map and the minimap
// of a procedural floor; the world map a stair opens; the hard mode panel.
public class StorySceneTests : FirstSceneTest
{
    const string Villagers = "Villager";

    static void Click(Component button) => button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

    /// <summary>The villagers' faction, registered before the new game sets the factions' layers.</summary>
    static void VillagerFaction()
    {
        var faction = ScriptableObject.CreateInstance<Faction>();
        faction.name = Villagers;
        faction.aName = new LocalizedString("Faction_Villager_Name");
        Resources.Register("Faction/" + Villagers, faction);
    }

    /// <summary>An NPC's role graph (registered under Role/), its conversation starting at its entry node.</summary>
    static RoleGraph Role(string name, out ConversationEntryNode entry)
    {
        var graph = ScriptableObject.CreateInstance<RoleGraph>();
        graph.name = name;
        entry = graph.AddNode<ConversationEntryNode>();
        Resources.Register("Role/" + name, graph);
        return graph;
    }

    /// <summary>
    /// An NPC of the villagers (a unit made as the tests' monsters, with its brain and its talk) spawned by a social avatar
    /// spawner next to the player: its social ID gives its name, faction, temperament and role.
    /// </summary>
    static UnitAI_NewBasic Npc(string socialId, EPersonality personality, RoleGraph role, Vector3 position)
    {
        var social = ScriptableObject.CreateInstance<SocialIDEntity>();
        social.name = socialId;
        social.avatarPrefab = MonsterPrefab(socialId, typeof(UnitAvatar), typeof(UnitAI_NewBasic), typeof(Interactable_NPC));
        social.aName = new LocalizedString(socialId + "_Name");
        social.startingFaction = Resources.Load<Faction>("Faction/" + Villagers);
        social.personality = personality;
        social.npcRole = role;
        Reload(typeof(SocialIDDatabase), "roles");
        GameObject spawner = Object.Instantiate(EngineLoop.CreatePrefab("Spawner_" + socialId, typeof(NetworkIdentity), typeof(SocialAvatarSpawer)), position, Quaternion.identity);
        spawner.GetComponent<SocialAvatarSpawer>().socialID = social;
        NetworkServer.Spawn(spawner);
        return spawner.GetComponent<SocialAvatarSpawer>().SpawnedCharacter;
    }

    static void StepUntil(System.Func<bool> done, int frames = 600)
    {
        for (int frame = 0; frame < frames && !done(); frame++) Step();
        Assert.True(done());
    }

    // E next to a friendly villager: its card shows its name and its faction's relation, and its mark of a destiny quest
    // stands over it; the talk opens its conversation, whose two choices are offered; taking the first accepts the
    // destiny quest, which the player then holds and whose banner the HUD shows once the talk is over; clearing the
    // quest's chain takes the mark away.
    [Fact]
    public void AFriendlyNpcOffersItsDestinyQuestInItsConversation()
    {
        VillagerFaction();
        PlayerAvatar player = StartOnFirstFloor();
        RoleGraph role = Role("Role_Baker", out ConversationEntryNode entry);
        var phase = role.AddNode<ChoicePhaseNode>();
        var accept = role.AddNode<ChoiceNode>();
        accept.choiceName = new LocalizedString("Choice_Accept");
        var decline = role.AddNode<ChoiceNode>();
        decline.choiceName = new LocalizedString("Choice_Decline");
        decline.position = new Vector2(0f, 100f);
        var give = role.AddNode<FunctionNode_AcceptDestinyQuest>();
        var end = role.AddNode<EndRoleNode>();
        Link(entry, "to", phase, "from");
        Link(phase, "choices", accept, "fromSelector");
        Link(phase, "choices", decline, "fromSelector");
        Link(accept, "nextNode", give, "from");
        Link(give, "to", end, "from");
        Link(decline, "nextNode", end, "from");
        var quest = ScriptableObject.CreateInstance<DestinyQuestEntity>();
        quest.id = "Destiny_Bread";
        quest.questName = new LocalizedString("Destiny_Bread_Name");
        quest.npcSocialID = "Baker";
        quest.npcRoleForQuest = role;
        var objective = EngineLoop.CreatePrefab("BreadBaked", typeof(QuestCheckMethod_Switch)).GetComponent<QuestCheckMethod_Switch>();
        objective.targetSwitch = "T21_BreadBaked";
        quest.objectives = new QuestCheckMethod[] { objective };
        give.destinyQuestEntity = quest;
        Resources.Register("DestinyQuest/Destiny_Bread", quest);
        Reload(typeof(QuestDatabase), "mainQuestNodes");

        UnitAI_NewBasic baker = Npc("Baker", EPersonality.Gentle, role, player.transform.position + Vector3.right);
        Step(5);
        var card = Element<UI_SingleUnitSelectionInformation>();
        Assert.True(card.IsOpened);
        Assert.Equal("Baker_Name", card.avatarNameText.text);
        Assert.Equal("Faction_System_Relation_2", card.factionImageLabel.text.text);

        Interact();
        DestinyQuestMarker marker = Object.FindObjectOfType<DestinyQuestMarker>();
        Assert.NotNull(marker);
        Assert.Equal(baker.transform.position.x, marker.transform.position.x);
        var conversation = Element<UI_ConversationPanel>();
        Assert.True(conversation.IsOpened);
        Assert.True(conversation.ParentRoot.IsVisible);
        Assert.Equal("Baker_Name", conversation.avatarNameText.text);
        var choices = conversation.conversationChoicePanel.contentsZone.GetComponentsInChildren<UI_ConversationChoiceIcon>();
        Assert.Equal(new[] { "Choice_Accept", "Choice_Decline" }, choices.Select(c => c.nameText.text));
        Click(choices[0]);
        StepUntil(() => !conversation.IsOpened);

        Assert.True(player.GetComponent<QuestController>().IsDoingQuest("Destiny_Bread"));
        var banner = Element<UI_QuestAcceptNotification>();
        Assert.True(banner.IsOpened);
        Assert.Equal("Destiny_Bread_Name", banner.nameText.text);
        StepUntil(() => banner.canvasGroup.alpha == 1f);
        Assert.True(marker != null);

        SwitchManager.SetSwitch("T21_BreadBaked", true);
        Step(5);
        Assert.True(SaveManager.Current.GetBool("DestinyQuest_Destiny_Bread_Cleared"));
        Assert.True(marker == null);
        Assert.Empty(Exceptions);
    }

    // E next to a villager who is not friendly to the player (a rational one, neutral to strangers): no conversation,
    // the system message line says the NPC won't talk.
    [Fact]
    public void ANonFriendlyNpcRefusesToTalk()
    {
        VillagerFaction();
        PlayerAvatar player = StartOnFirstFloor();
        RoleGraph role = Role("Role_Guard", out ConversationEntryNode entry);
        Link(entry, "to", role.AddNode<EndRoleNode>(), "from");
        Npc("Guard", EPersonality.Rational, role, player.transform.position + Vector3.right);
        Step(5);

        Interact();
        Assert.False(Element<UI_ConversationPanel>().IsOpened);
        var message = Element<UI_SystemMessage>();
        Assert.True(message.IsOpened);
        Assert.StartsWith("SystemMessage_Npc_NonFriendly_", message.messageText.text);
        Assert.Empty(Exceptions);
    }

    // E at the quest board lists the side stages of the main quests, one an element showing the quest's objectives.
    [Fact]
    public void EAtTheQuestBoardOpensTheSideStagePanel()
    {
        var quest = ScriptableObject.CreateInstance<MainQuestNodeEntity>();
        quest.id = "Main_Well";
        quest.objectiveNames = new[] { new LocalizedString("Main_Well_Objective") };
        quest.relatedSideStoryStages = new[] { "OldWell", "DryWell" };
        Resources.Register("MainQuest/Main_Well", quest);
        Reload(typeof(QuestDatabase), "mainQuestNodes");
        PlayerAvatar player = StartOnFirstFloor();
        var board = new GameObject("QuestBoard", typeof(BoxCollider2D), typeof(Interactable), typeof(QuestSelectionBoard));
        board.transform.position = player.transform.position + Vector3.right;
        // The board's interaction event, as its prefab's serialized listener calls it.
        board.GetComponent<Interactable>().DoInteraction.AddListener(board.GetComponent<QuestSelectionBoard>().OpenQuestSelectionBoard);
        Step(2);

        Interact();
        var panel = Element<UI_SideStageSelectionPanel>();
        Assert.True(panel.IsOpened);
        var stages = panel.contentsZone.GetComponentsInChildren<UI_SideStageSelectionElement>();
        Assert.Equal(new[] { "OldWell", "DryWell" }, stages.Select(s => s.stageName));
        Assert.All(stages, s => Assert.StartsWith("Main_Well_Objective", s.titleText.text));
        Assert.Empty(Exceptions);
    }

    // The quest board greys out the side stage of a main quest the player has cleared and keeps the others' open.
    [Fact]
    public void TheQuestBoardMarksOnlyAClearedQuestsSideStageComplete()
    {
        foreach (string id in new[] { "Main_Well", "Main_Mill" })
        {
            var quest = ScriptableObject.CreateInstance<MainQuestNodeEntity>();
            (quest.id, quest.clearDestinySwitch, quest.relatedSideStoryStages) = (id, id + "_Clear", new[] { id + "_Side" });
            Resources.Register("MainQuest/" + id, quest);
        }
        Reload(typeof(QuestDatabase), "mainQuestNodes");
        PlayerAvatar player = StartOnFirstFloor();
        SaveManager.Current.SetBool("DestinySwitch_Main_Well_Clear", true);
        var board = new GameObject("QuestBoard", typeof(BoxCollider2D), typeof(Interactable), typeof(QuestSelectionBoard));
        board.transform.position = player.transform.position + Vector3.right;
        board.GetComponent<Interactable>().DoInteraction.AddListener(board.GetComponent<QuestSelectionBoard>().OpenQuestSelectionBoard);
        Step(2);

        Interact();
        var stages = Element<UI_SideStageSelectionPanel>().contentsZone.GetComponentsInChildren<UI_SideStageSelectionElement>();
        Assert.False(stages.Single(s => s.stageName == "Main_Well_Side").button.interactable);
        Assert.True(stages.Single(s => s.stageName == "Main_Mill_Side").button.interactable);
        Assert.Empty(Exceptions);
    }

    // Two quests offered on the quest choice panel: the second's details open the accept panel with its name, whose
    // accept button gives the player that quest and not the other.
    [Fact]
    public void TheQuestChoicePanelOffersTwoQuestsAndOneIsAcceptedThroughTheAcceptPanel()
    {
        PlayerAvatar player = StartOnFirstFloor();
        IQuest Offer(string id)
        {
            var entity = ScriptableObject.CreateInstance<QuestEntity>();
            entity.id = id;
            entity.questName = new LocalizedString(id + "_Name");
            entity.objectives = new QuestCheckMethod[] { EngineLoop.CreatePrefab(id + "Objective", typeof(QuestCheckMethod_Switch)).GetComponent<QuestCheckMethod_Switch>() };
            entity.rewards = new[] { new QuestReward { type = QuestReward.Type.Gold, goldValue = 10 } };
            return QuestDatabase.GenerateQuestInstance(entity, null);
        }
        var choices = Element<UI_QuestChoicePanel>();
        IQuest taken = null;
        choices.SetQuests(new[] { Offer("Q_Herbs"), Offer("Q_Wolves") }, q => { taken = q; choices.Close(); });
        choices.Open();
        Step(2);
        var offered = choices.contentsZone.GetComponentsInChildren<UI_QuestChoiceElement>();
        Assert.Equal(new[] { "Q_Herbs_Name", "Q_Wolves_Name" }, offered.Select(e => e.nameText.text));
        Assert.All(offered, e => Assert.Single(e.rewardIconContentsZone.GetComponentsInChildren<UI_QuestRewardIcon>()));

        Click(offered[1].GetComponentsInChildren<UI_BratavexButton>().Single(b => b.name == "DetailsButton"));
        Step(2);
        var accept = Element<UI_QuestAcceptPanel>();
        Assert.True(accept.IsOpened);
        Assert.Equal("Q_Wolves_Name", accept.questNameText.text);
        Click(accept.GetComponentsInChildren<UI_BratavexButton>().Single(b => b.name == "AcceptButton"));
        Step(2);
        Assert.False(accept.IsOpened);
        Assert.False(choices.IsOpened);
        Assert.Equal("Q_Wolves", taken.ID);
        Assert.True(player.GetComponent<QuestController>().IsDoingQuest("Q_Wolves"));
        Assert.False(player.GetComponent<QuestController>().IsDoingQuest("Q_Herbs"));
        Assert.Empty(Exceptions);
    }

    // A villager's talk unlocks a lore entry: the HUD's lore indicator shows, and the journal (the HUD menu's button)
    // lists it in its lore tab, its title and text shown.
    [Fact]
    public void LoreUnlockedInAConversationShowsInTheJournal()
    {
        VillagerFaction();
        var lore = ScriptableObject.CreateInstance<LoreEntity>();
        lore.key = "T21_OldWell";
        lore.journalTitle = new LocalizedString("Lore_OldWell_Title");
        lore.journalDescription = new LocalizedString("Lore_OldWell_Text");
        Resources.Register("Lore/OldWell", lore);
        LoreDatabase.Destroy();
        PlayerAvatar player = StartOnFirstFloor();
        RoleGraph role = Role("Role_Elder", out ConversationEntryNode entry);
        var tell = role.AddNode<FunctionNode_LoreActivate>();
        tell.loreEntity = lore;
        Link(entry, "to", tell, "from");
        Link(tell, "to", role.AddNode<EndRoleNode>(), "from");
        Npc("Elder", EPersonality.Gentle, role, player.transform.position + Vector3.right);
        Step(5);

        Tap("Interactive");
        StepUntil(() => Element<UI_LoreUpdateIndicator>().IsOpened);
        Assert.True(lore.IsViewed());
        StepUntil(() => !Element<UI_ConversationPanel>().IsOpened);

        var menu = UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).GetComponentsInChildren<UI_HUDMenu>().Single(m => m.name == "HUDMenu");
        Click(menu.transform.Find("JournalButton"));
        Step(2);
        var journal = Element<UI_JournalPanel>();
        Assert.True(journal.IsOpened);
        Click(journal.tab.tabButtons[3]);
        Step(2);
        var entries = journal.loreJournalContent.loreListContainer.GetComponentsInChildren<UI_JournalPanel_LoreIcon>();
        Assert.Equal("Lore_OldWell_Title", Assert.Single(entries).text.text);
        Assert.Equal("Lore_OldWell_Text", journal.loreJournalContent.descriptionText.text);
        Assert.True(lore.IsRead());
        Assert.Empty(Exceptions);
    }

    // The HUD follows the player: a monster's hit takes HP off the HP bar, and an item received shows its notification.
    [Fact]
    public void TheHudShowsTheHpFallingOnAHitAndAnItemsNotification()
    {
        DataItem(5021, EItemType.Misc).aName = new LocalizedString("Item_Bread_Name");
        PlayerAvatar player = StartOnFirstFloor();
        var bar = UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).GetComponentInChildren<UI_PlayerHP>().hpBar;
        Step(2);
        Assert.Equal("100/100", bar.valueText.text);
        var claw = Monster("Claw", player.transform.position + Vector3.right * 3f, typeof(UnitAvatar)).GetComponent<UnitAvatar>();
        player.ApplyDamage(DamageInstance.GetDamage(claw, "Test", player.transform.position, -1L, 30f, EDamageType.Slice,
            EDamageFromType.DirectAttack, Vector2.left));
        Step(2);
        Assert.Equal("70/100", bar.valueText.text);
        Assert.Equal(0.7f, bar.valueImage.fillAmount, 3);

        player.Inventory.AddItem(new ItemMetadata(1001, 5021, 1));
        Step(2);
        var notification = UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).GetComponentInChildren<UI_NotificationElement>();
        Assert.NotNull(notification);
        Assert.Equal("UI_Notification_ItemAcquired", notification.title.text);
        Assert.Equal("Item_Bread_Name", notification.context.text);
        Assert.Empty(Exceptions);
    }

    // The HUD menu's hard mode button opens the panel with the shipped shard and reward; the chosen shard's buttons raise
    // and lower its level within 0 and its most, which the profile keeps and the icon shows.
    [Fact]
    public void TheHardModePanelChangesAShardsLevel()
    {
        HardModeDatebase.Initialize();
        StartOnFirstFloor();
        var menu = UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).GetComponentsInChildren<UI_HUDMenu>().Single(m => m.name == "HUDMenu");
        Click(menu.transform.Find("HardModeButton"));
        Step(2);
        var panel = Element<UI_HardModePanel>();
        Assert.True(panel.IsOpened);
        Assert.Equal("2", Assert.Single(panel.rewardListContent.GetComponentsInChildren<UI_HardModeRewardListIcon>()).stepText.text);
        var icon = Assert.Single(panel.demonShardContent.GetComponentsInChildren<UI_HardModeShardIcon>());
        Assert.Equal("HardModeShard_TENACIOUSBODY_Name", icon.shardNameText.text);
        Click(icon.shardButton);
        Step();
        Assert.True(panel.tooltip.activeSelf);

        var levelUp = panel.tooltip.transform.Find("LevelUpButton");
        var levelDown = panel.tooltip.transform.Find("LevelDownButton");
        Click(levelUp);
        Click(levelUp);
        Click(levelUp);
        Assert.Equal(2, SaveManager.Current.GetInt("HardModeShard_TENACIOUSBODY_Level"));
        Assert.Equal("2", icon.displayLevelText.text);
        Assert.Equal("2", panel.stageValueText.text);
        Click(levelDown);
        Click(levelDown);
        Click(levelDown);
        Assert.Equal(0, SaveManager.Current.GetInt("HardModeShard_TENACIOUSBODY_Level"));
        Assert.Equal("1", icon.displayLevelText.text);
        Assert.Empty(Exceptions);
    }

    class WarrenTile : TileBase { }

    /// <summary>A 26 x 18 room preset: ground everywhere in a wall ring, the prop given, open onto ground on every side.</summary>
    static string RoomPreset(string prop)
    {
        var ground = new System.Text.StringBuilder();
        var wall = new System.Text.StringBuilder();
        for (int line = 0; line < 18; line++)
        {
            ground.AppendLine(string.Join(" ", Enumerable.Repeat("1", 26)));
            wall.AppendLine(string.Join(" ", Enumerable.Range(0, 26).Select(x => line == 0 || line == 17 || x == 0 || x == 25 ? "1" : "X")));
        }
        string passages = string.Concat(Enumerable.Range(0, 4).Select(i => $"<passage index=\"{i}\"><ground>{ground}</ground></passage>"));
        return $"<room type=\"ONE\"><main><ground>{ground}</ground><wall>{wall}</wall><props>{prop}</props></main>{passages}</room>";
    }

    /// <summary>A designed floor whose one prop is its start, its node on the world map the first floor's.</summary>
    static FloorGenerator DesignedFloor(string name)
    {
        GameObject floor = EngineLoop.CreatePrefab(name, typeof(NetworkIdentity), typeof(FullyDesignedFloorGenerator));
        var start = new GameObject("Start", typeof(DungeonCustomSpawnPoint));
        start.transform.SetParent(floor.transform, false);
        start.GetComponent<DungeonCustomSpawnPoint>().spawnPointId = "FLOORSTARTING";
        var generator = floor.GetComponent<FullyDesignedFloorGenerator>();
        generator.props.Add(start);
        generator.floorNodePrefab = Resources.Load<GameObject>("TheRabbittown").GetComponent<FullyDesignedFloorGenerator>().floorNodePrefab;
        NetworkManager.singleton.spawnPrefabs.Add(floor);
        return generator;
    }

    /// <summary>
    /// The run's chapter made anew (chapter 7, past the prologue) with this content: the lobby (the first floor and, off the map, "Warren", a
    /// procedural floor of an entrance, three combat rooms and an exit), then the town "Meadow" (its gate, a quest board
    /// with one event leading to "Festival", its boss floor); the player is brought to the floor named.
    /// </summary>
    static FloorData Chapter(PlayerAvatar player, string floorName)
    {
        var ground = Asset<WarrenTile>("TileAssets/WarrenGround", _ => { });
        var wall = Asset<WarrenTile>("TileAssets/WarrenWall", _ => { });
        Asset<GroundTileEntity>("Tile/WarrenGround", t => { t.id = 1; t.tile = ground; });
        Asset<WallRoofTileEntity>("Tile/WarrenWall", t => { t.id = 1; t.wallTile = wall; t.roofTile = wall; });
        TileDatabase.Initialize();
        string start = "<prop id=\"WarrenStart\" position=\"5,9\"><options><customSpawnPoint><spawnPointId>FLOORSTARTING</spawnPointId></customSpawnPoint></options></prop>";
        Resources.Register("Rooms/Warren/Entrance/Hall", new TextAsset(RoomPreset(start)) { name = "Hall" });
        foreach (string room in new[] { "Den", "Nest", "Burrow" })
            Resources.Register("Rooms/Warren/Combat/" + room, new TextAsset(RoomPreset("")) { name = room });
        Resources.Register("Rooms/Warren/Exit/Stairs", new TextAsset(RoomPreset("<prop id=\"WarrenStair\" position=\"13,9\"><options><stair><target>STAIR_DOWN</target></stair></options></prop>")) { name = "Stairs" });
        Asset<PropEntity>("DungeonProp/WarrenStart", p => { p.id = "WarrenStart"; p.propPrefab = EngineLoop.CreatePrefab("WarrenStart", typeof(DungeonCustomSpawnPoint)); });
        Asset<PropEntity>("DungeonProp/WarrenStair", p => { p.id = "WarrenStair"; p.propPrefab = EngineLoop.CreatePrefab("WarrenStair", typeof(Interactable), typeof(DungeonStair)); });
        PropDatabase.Initialize();
        var warren = EngineLoop.CreatePrefab("Warren", typeof(NetworkIdentity), typeof(EnhancedProceduralFloorGenerator)).GetComponent<EnhancedProceduralFloorGenerator>();
        (warren.combatRoomCount, warren.weakCombatRoomCount) = (3, 0);
        foreach (var field in typeof(EnhancedProceduralFloorGenerator).GetFields().Where(f => f.Name.StartsWith("presetDirectory_") && f.FieldType == typeof(string)))
            field.SetValue(warren, "Warren/" + field.Name.Substring("presetDirectory_".Length));
        warren.presetDirectory_Hidden = new string[0];
        foreach (string layer in new[] { "Ground", "Wall", "Roof" })
        {
            var tilemap = new GameObject(layer, typeof(Tilemap));
            tilemap.transform.SetParent(warren.transform, false);
            typeof(TileFloorGenerator).GetField(layer.ToLower()).SetValue(warren, tilemap.GetComponent<Tilemap>());
        }
        warren.defaultOutlineWallTile = warren.defaultOutlineRoofTile = wall;
        warren.mapRoomIconPrefab = EngineLoop.CreatePrefab("MapRoom", typeof(RectTransform), typeof(UI_Map_EnhancedProceduralDungeonRoom_Room)).GetComponent<UI_Map_EnhancedProceduralDungeonRoom_Room>();
        warren.mapRoadIconPrefab = EngineLoop.CreatePrefab("MapRoad", typeof(RectTransform), typeof(UI_Map_EnhancedProceduralDungeonRoom_Road)).GetComponent<UI_Map_EnhancedProceduralDungeonRoom_Road>();
        warren.doorPrefab_H = EngineLoop.CreatePrefab("DoorH", typeof(NetworkIdentity), typeof(BoxCollider2D), typeof(RoomDoor)).GetComponent<RoomDoor>();
        warren.doorPrefab_V = EngineLoop.CreatePrefab("DoorV", typeof(NetworkIdentity), typeof(BoxCollider2D), typeof(RoomDoor)).GetComponent<RoomDoor>();
        NetworkManager.singleton.spawnPrefabs.Add(warren.gameObject);

        var lobby = ScriptableObject.CreateInstance<StageEntity_Lobby>();
        lobby.name = "PrologueLobby";
        lobby.firstFloor = Resources.Load<GameObject>("TheRabbittown").GetComponent<FloorGenerator>();
        lobby.lobbyFloorDatas = new[] { new StageEntity_Lobby.LobbyFloorData { prefab = warren } };
        GameObject board = EngineLoop.CreatePrefab("QuestBoard", typeof(RectTransform), typeof(UI_NewWorldMapStageBoard));
        var boardUI = board.GetComponent<UI_NewWorldMapStageBoard>();
        boardUI.content = boardUI.eventCountParent = board.GetComponent<RectTransform>();
        boardUI.eventClearPrefab = EngineLoop.CreatePrefab("EventClear", typeof(RectTransform));
        boardUI.eventUnclearPrefab = EngineLoop.CreatePrefab("EventUnclear", typeof(RectTransform));
        GameObject card = EngineLoop.CreatePrefab("BoardEvent", typeof(RectTransform), typeof(UI_BratavexButton), typeof(UI_NewWorldMapStageBoardEvent));
        var cardUI = card.GetComponent<UI_NewWorldMapStageBoardEvent>();
        cardUI.buttonBase = card.GetComponent<UI_BratavexButton>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(card.GetComponent<UI_BratavexButton>().onClick, cardUI.Click);
        GameObject Part(System.Type type) { var part = new GameObject(type.Name, typeof(RectTransform), type); part.transform.SetParent(card.transform, false); return part; }
        (cardUI.eventNameText, cardUI.eventDescriptionText) = (Part(typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>(), Part(typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
        (cardUI.eventIconImage, cardUI.eventThreatImage, cardUI.whiteOverlayImage) = (Part(typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>(),
            Part(typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>(), Part(typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>());
        (cardUI.merchantImage, cardUI.redMerchantImage) = (Part(typeof(UnityEngine.UI.Image)), Part(typeof(UnityEngine.UI.Image)));
        cardUI.clearScreen = Part(typeof(UnityEngine.UI.Image)).GetComponent<RectTransform>();
        var festival = ScriptableObject.CreateInstance<GrasslandTownEventEntity>();
        (festival.id, festival.isEssential, festival.floorPrefab) = ("Festival", true, DesignedFloor("Festival"));
        festival.eventName = new LocalizedString("TownEvent_Festival_Name");
        var town = ScriptableObject.CreateInstance<StageEntity_GrasslandTown>();
        town.name = "Meadow";
        town.firstFloor = DesignedFloor("MeadowGate");
        (town.nodeEvents, town.eventCount, town.eventCountToClear) = (new[] { festival }, 1, 1);
        town.mainEventTypes = new[] { EFloorMainEventType.Money };
        town.townRewardFloors = new[] { DesignedFloor("MeadowReward") };
        town.bossFloors = new[] { DesignedFloor("MeadowBoss") };
        (town.questSelectionBoardPrefab, town.questSelectionBoardEventPrefab) = (board, card);
        Asset<RaceEntity>("Race/Meadow", r => { r.id = 7; r.lobbyStage = lobby; r.stages = new StageEntity[] { town }; r.defaultRelation = Resources.Load<FactionRelationEntity>("FactionRelation/Prologue"); });
        RaceDatabase.Initialize();

        SaveManager.CurrentRun.SetInt("CurrentGame", 7);
        SaveManager.CurrentRun.SetString("GeneratedFloors", "");
        DungeonManager dungeon = DungeonManager.Instance;
        dungeon.LoadDungeon();
        FloorData floor = dungeon.FindFloorByName(floorName);
        dungeon.MoveFloor(player, floor.guid, "FLOORSTARTING");
        StepUntil(() => !dungeon.IsHostTraveling && player.loadingScreenType == -1 && player.currentFloorGuid == floor.guid
            && FloorGenerator.FindByGuid(floor.guid) && FloorGenerator.FindByGuid(floor.guid).GenerateSuccess);
        return floor;
    }

    // On a procedural floor the minimap shows its rooms, an image a room; M opens the floor map on the player's floor,
    // the player's cursor, a charm dropped and the player's reward crystal over it, and M again closes it.
    [Fact]
    public void MOpensTheFloorMapAndTheMinimapShowsAProceduralFloorsRooms()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var minimap = Element<UI_HUDMapViewer>();
        Assert.False(minimap.IsVisible);
        FloorData warren = Chapter(player, "Warren");
        var floor = FloorGenerator.FindByGuid(warren.guid);
        Step(2);
        Assert.True(minimap.IsVisible);
        Assert.Equal(floor.CreateHUDMapUI().Count(), minimap.mapContent.GetComponentsInChildren<UnityEngine.UI.RawImage>().Length);
        Assert.Equal(5, floor.CreateHUDMapUI().Count());

        InventorySceneTests.Drop(11, 1, player.transform.position + Vector3.left);
        RewardSceneTests.Crystal(player);
        var map = Element<UI_MapPanel>();
        Assert.False(map.IsOpened);
        Tap("OpenMapPanel");
        Assert.True(map.IsOpened);
        Assert.NotNull(map.CurrentMap);
        Assert.True(map.CurrentMap.gameObject.activeSelf);
        Assert.True(map.playerCursor.gameObject.activeSelf);
        Assert.Equal(new[] { "Item_Charm(Clone)", "Sephirite(Clone)" }, map.GetComponentsInChildren<UI_MinimapElement>().Select(i => i.name));
        Tap("OpenMapPanel");
        Assert.False(map.IsOpened);
        Assert.Empty(Exceptions);
    }

    // E at a stair down on the town's gate opens the world map: the floors' nodes of the lobby and the town (its gate
    // and boss floor) and the quest board's event; clicking the event moves the party to its floor.
    [Fact]
    public void AStairDownOpensTheWorldMapWhoseNodeClickMovesTheParty()
    {
        PlayerAvatar player = StartOnFirstFloor();
        Chapter(player, "MeadowGate");
        GameObject stair = Object.Instantiate(EngineLoop.CreatePrefab("StairDown", typeof(BoxCollider2D), typeof(Interactable), typeof(DungeonStair)),
            player.transform.position + Vector3.right, Quaternion.identity);
        stair.GetComponent<DungeonStair>().stairDir = EStairDir.Down;
        Step(2);

        Tap("Interactive");
        Step(5);
        var worldMap = Element<UI_NewWorldMapPanel>();
        Assert.True(worldMap.IsOpened);
        var nodes = worldMap.bgContent.GetComponentsInChildren<UI_WorldMapStageElement>();
        Assert.Equal(new[] { "PrologueLobby", "Meadow", "Meadow" }, nodes.Select(n => n.floor.stageName));
        Assert.Equal(new[] { "TheRabbittown", "MeadowGate", "MeadowBoss" }, nodes.Select(n => n.floor.name));
        var boardEvent = Assert.Single(worldMap.bgContent.GetComponentsInChildren<UI_NewWorldMapStageBoardEvent>());
        Assert.Equal("TownEvent_Festival_Name", boardEvent.eventNameText.text);
        Assert.True(boardEvent.buttonBase.interactable);

        Click(boardEvent.buttonBase);
        FloorData festival = DungeonManager.Instance.FindFloorByName("Festival");
        StepUntil(() => player.currentFloorGuid == festival.guid && !DungeonManager.Instance.IsHostTraveling);
        Assert.Equal(festival.guid, DungeonManager.Instance.eachPlayersPosition[player.netId]);
        StepUntil(() => !worldMap.IsOpened);
        Assert.Empty(Exceptions);
    }
}
