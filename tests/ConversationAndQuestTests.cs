/*
 * Each test resets the engine loop, builds the game objects it needs from prefabs made on the
 * spot, and then advances the game frame by frame with Steps before checking what changed. The
 * conversation tests share BuildWorld, which registers one faction, adds the scene managers and a
 * camera, and builds a minimal UI plus an NPC and a player. The quest tests build QuestEntity
 * assets with Quest and Objective, accept them on a QuestController, and watch its events. The
 * conversation and cut scene tests wire graph nodes together with Link. The number of frames
 * stepped is part of each test's meaning, because later assertions depend on how many frames a
 * node or quest needs to act.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Node graphs (an NPC's conversation, cut scenes) walked by the game's players, and quests run by
// the QuestController from acceptance to the follow-up quest.
[Collection("Engine")]
public class ConversationAndQuestTests
{
    // The conversation panel walks the bound copy of the role graph from its entry; the choice
    // phase lists its options top to bottom by graph height (not by link order), and the clicked
    // one's branch is taken (here: accepting a quest) before the end node closes the talk.
    [Theory]
    [InlineData(0, true)]
    [InlineData(1, false)]
    public void ConversationTakesTheClickedBranchToItsEnd(int clicked, bool accepted)
    {
        // Reset comes first in every test, before any object is made.
        EngineLoop.Reset();
        BuildWorld(out UI_ConversationPanel panel, out UnitAI_NewBasic npc, out UnitAvatar player);

        var graph = ScriptableObject.CreateInstance<RoleGraph>();
        var entry = graph.AddNode<ConversationEntryNode>();
        var phase = graph.AddNode<ChoicePhaseNode>();
        var decline = graph.AddNode<ChoiceNode>();
        var accept = graph.AddNode<ChoiceNode>();
        var give = graph.AddNode<FunctionNode_AcceptQuest>();
        var end = graph.AddNode<EndRoleNode>();
        // Decline is linked first, but it sits lower in the graph (y 100) than accept (y 0).
        // Accept is therefore icon 0 and decline icon 1: clicking 0 accepts Q1, and clicking 1
        // goes straight to the end node.
        decline.position = new Vector2(0, 100);
        // The quest node gives its quest to the player, so acceptance is checked on the player's
        // QuestController.
        give.questAcceptor = player;
        give.questEntity = Quest("Q1", Objective<QuestCheckMethod_Switch>());
        Link(entry, "to", phase, "from");
        Link(phase, "choices", decline, "fromSelector");
        Link(phase, "choices", accept, "fromSelector");
        Link(accept, "nextNode", give, "from");
        Link(give, "to", end, "from");
        Link(decline, "nextNode", end, "from");

        // The panel walks the bound copy, not the original asset, so the talking-panel assertions
        // read from the copy.
        var copied = graph.Copy() as RoleGraph;
        copied.Bind(npc);
        panel.SetTalkingBehaviours(copied, npc, player);
        panel.Open();
        // Three frames let the panel open and walk from the entry node to the choice phase, so its
        // icons exist before they are counted.
        Steps(3);
        Assert.Same(panel, copied.CurrentTalkingPanel);
        var icons = panel.conversationChoicePanel.contentsZone.GetComponentsInChildren<UI_ConversationChoiceIcon>();
        Assert.Equal(2, icons.Length);
        icons[clicked].Click();
        // Sixty frames give the chosen branch time to run, including the quest node, and for the
        // end node to close the talk.
        Steps(60);

        Assert.Equal(accepted, player.GetComponent<QuestController>().IsDoingQuest("Q1"));
        Assert.Null(copied.CurrentTalkingPanel);
        Assert.False(panel.IsOpened);
    }

    // A choice switched off is listed hidden; the controller's first selection is the first
    // choice shown, not the hidden one above it.
    [Fact]
    public void ChoicesSelectTheFirstShownChoiceForTheController()
    {
        EngineLoop.Reset();
        BuildWorld(out UI_ConversationPanel panel, out UnitAI_NewBasic npc, out UnitAvatar player);
        var choices = panel.conversationChoicePanel;

        // The bool marks whether a choice is shown: the first choice is hidden and the second is
        // shown. The selection callback is left empty.
        choices.SetChoices(new List<ConversationChoice>
        {
            new ConversationChoice(new LocalizedString(""), false, null),
            new ConversationChoice(new LocalizedString(""), true, null),
        }, idx => { });
        choices.Open();
        Steps(1);
        // Passing true includes inactive objects, so the hidden icon is found too and the list
        // keeps both icons in order.
        var icons = choices.contentsZone.GetComponentsInChildren<UI_ConversationChoiceIcon>(true);
        Assert.Equal(new[] { false, true }, icons.Select(i => i.gameObject.activeSelf));
        // The default selectable skips the hidden icon 0 and lands on icon 1.
        Assert.Same(icons[1].gameObject, choices.defaultSelectable);
    }

    // A cut scene clip runs its graph from the entry on the engine's clock: a node's wait holds
    // the next node back, and an output left unconnected ends the scene.
    [Fact]
    public void CutScenePlaysNodesInOrderOnTheClock()
    {
        EngineLoop.Reset();
        // A new save and its temporary copy exist before any switch is set or read.
        NewSave();
        var graph = ScriptableObject.CreateInstance<CutSceneGraph>();
        var entry = graph.AddNode<CutSceneEntryNode>();
        var first = graph.AddNode<CutSceneSetSwitchNode>();
        var wait = graph.AddNode<CutSceneWaitForSecondsNode>();
        var second = graph.AddNode<CutSceneSetSwitchNode>();
        first.switchName = "T5_First";
        // The assertions bound the clock: 30 steps fall short of this one-second wait, and 65
        // steps in total reach it.
        wait.waitTime = 1f;
        second.switchName = "T5_Second";
        Link(entry, "to", first, "from");
        Link(first, "to", wait, "from");
        // The second node's output is never linked, which is what ends the scene.
        Link(wait, "to", second, "from");

        GameObject prefab = EngineLoop.CreatePrefab("CutScene", typeof(CutSceneClip_Basic));
        prefab.GetComponent<CutSceneClip_Basic>().graph = graph;
        var clip = Object.Instantiate(prefab).GetComponent<CutSceneClip_Basic>();
        bool ended = false;
        // The scene is wrapped so that the flag is set only after the whole scene has finished.
        clip.StartCoroutine(Then(clip.CutScene(), () => ended = true));
        Steps(30);
        Assert.True(SwitchManager.GetSwitch("T5_First"));
        Assert.False(SwitchManager.GetSwitch("T5_Second"));
        Steps(35);
        Assert.True(SwitchManager.GetSwitch("T5_Second"));
        Assert.True(ended);
    }

    /// <summary>
    /// Yielding the scene's enumerator runs it as a nested coroutine, so done is called only once
    /// that coroutine has run to its end.
    /// </summary>
    private static IEnumerator Then(IEnumerator scene, System.Action done)
    {
        yield return scene;
        done();
    }

    // An accepted quest makes its objectives from their prefabs; a broken prop counted in the run
    // save moves the objective on, the last break archives it, and on the next frame the quest
    // is cleared: its objectives go, its reward is granted and the next quest is taken up.
    [Fact]
    public void QuestIsProgressedClearedRewardedAndHandsOn()
    {
        EngineLoop.Reset();
        NewSave();
        var barrels = Objective<QuestCheckMethod_DestroyProp>();
        // The prop's id is set to the same value, so each break of that prop counts toward this
        // objective. With a goal of two, the second break completes it.
        barrels.propID = "T5Barrel";
        barrels.goal = 2;
        QuestEntity first = Quest("Q1", barrels);
        // The reward sets a destiny switch without a notification, and the test checks that switch
        // after clearing.
        first.rewards = new[] { new QuestReward { type = QuestReward.Type.DestinyChange, destinyChangeKey = "T5_Rewarded", destinyChangeValue = true, destinyChangeNotify = false } };
        first.nextQuest = Quest("Q2", Objective<QuestCheckMethod_Switch>());
        var controller = Object.Instantiate(EngineLoop.CreatePrefab("Player", typeof(QuestController))).GetComponent<QuestController>();
        GameObject propPrefab = EngineLoop.CreatePrefab("Barrel", typeof(BreakableProp));
        propPrefab.GetComponent<BreakableProp>().id = "T5Barrel";
        // One frame lets the controller start before any quest is accepted.
        EngineLoop.Step();

        IQuest quest = QuestDatabase.GenerateQuestInstance(first, null);
        controller.AcceptQuest(quest);
        // Accepting made exactly one objective instance, from the single objective prefab.
        QuestCheckMethod objective = Assert.Single(controller.GetObjectiveInstances(quest));
        int progressed = 0;
        // The counter is subscribed after acceptance, so it counts only the two breaks: 1 after
        // the first and 2 after the second.
        objective.OnProgressUpdated += _ => progressed++;
        IQuest cleared = null;
        controller.OnQuestCleared += q => cleared = q;

        Object.Instantiate(propPrefab).GetComponent<BreakableProp>().BreakForce();
        Steps(2);
        Assert.Equal(1, progressed);
        Assert.False(objective.IsArchived);
        Object.Instantiate(propPrefab).GetComponent<BreakableProp>().BreakForce();
        // Three frames cover the break being counted, the objective archiving, and the quest
        // clearing on the following frame.
        Steps(3);

        Assert.Equal(2, progressed);
        Assert.Same(quest, cleared);
        Assert.False(controller.IsDoingQuest("Q1"));
        // Unity's overloaded == reports a destroyed object as equal to null. Assert.Null would not
        // see this, because the reference itself is still set.
        Assert.True(objective == null);
        Assert.True(SwitchManager.GetDestinySwitch("T5_Rewarded"));
        Assert.True(controller.IsDoingQuest("Q2"));
    }

    // A quest whose ID is already running is not taken twice: no second set of objectives.
    [Fact]
    public void QuestAlreadyAcceptedIsNotTakenAgain()
    {
        EngineLoop.Reset();
        var controller = Object.Instantiate(EngineLoop.CreatePrefab("Player", typeof(QuestController))).GetComponent<QuestController>();
        QuestEntity entity = Quest("Q1", Objective<QuestCheckMethod_Switch>());
        int accepted = 0;
        controller.OnQuestAccepted += (q, continued) => accepted++;
        IQuest quest = QuestDatabase.GenerateQuestInstance(entity, null);
        // The three calls accept the same instance, then a fresh instance of the same entity, then
        // the first instance again. Only the first call counts, so a new instance with the same ID
        // is refused as well.
        controller.AcceptQuest(quest);
        controller.AcceptQuest(QuestDatabase.GenerateQuestInstance(entity, null));
        controller.AcceptQuest(quest);

        Assert.Equal(1, accepted);
        Assert.Single(controller.GetObjectiveInstances(quest));
        // Objective instances are created under the controller's object, so counting components
        // under it shows that no second set was made.
        Assert.Single(controller.GetComponentsInChildren<QuestCheckMethod>());
    }

    // A fail criterion that archives fails the whole quest: its objectives go, and neither the
    // reward nor the next quest is handed on.
    [Fact]
    public void QuestFailCriterionFailsWithoutReward()
    {
        EngineLoop.Reset();
        NewSave();
        var trap = Objective<QuestCheckMethod_Switch>();
        trap.targetSwitch = "T5_Failed";
        // Q2 has no objectives; it only serves to show that no next quest is taken up after a
        // failure.
        QuestEntity entity = Quest("Q1", Objective<QuestCheckMethod_Switch>());
        entity.failCriterias = new QuestCheckMethod[] { trap };
        entity.nextQuest = Quest("Q2");
        var controller = Object.Instantiate(EngineLoop.CreatePrefab("Player", typeof(QuestController))).GetComponent<QuestController>();
        IQuest failed = null, cleared = null;
        controller.OnQuestFailed += q => failed = q;
        controller.OnQuestCleared += q => cleared = q;
        IQuest quest = QuestDatabase.GenerateQuestInstance(entity, null);
        controller.AcceptQuest(quest);
        // Two frames pass with the trap switch still off, so the quest must not have failed yet.
        Steps(2);
        Assert.Null(failed);

        // Turning on the trap's switch archives the fail criterion, and three frames let the quest
        // fail and its objectives be removed.
        SwitchManager.SetSwitch("T5_Failed", true);
        Steps(3);
        Assert.Same(quest, failed);
        Assert.Null(cleared);
        Assert.False(controller.IsDoingQuest("Q1"));
        Assert.False(controller.IsDoingQuest("Q2"));
        Assert.Empty(controller.GetComponentsInChildren<QuestCheckMethod>());
    }

    // An objective and a fail criterion met on the same frame: the quest is cleared first, and its
    // queued failure then finds it gone and is dropped quietly, on this frame and the next.
    [Fact]
    public void QuestClearedAndFailedOnOneFrameStaysClearedWithoutErrors()
    {
        EngineLoop.Reset();
        NewSave();
        var goal = Objective<QuestCheckMethod_Switch>();
        goal.targetSwitch = "T5_Both";
        var trap = Objective<QuestCheckMethod_Switch>();
        // The goal and the trap watch the same switch, so a single SetSwitch meets both on the
        // same frame.
        trap.targetSwitch = "T5_Both";
        QuestEntity entity = Quest("Q1", goal);
        entity.failCriterias = new QuestCheckMethod[] { trap };
        var controller = Object.Instantiate(EngineLoop.CreatePrefab("Player", typeof(QuestController))).GetComponent<QuestController>();
        IQuest failed = null, cleared = null;
        controller.OnQuestFailed += q => failed = q;
        controller.OnQuestCleared += q => cleared = q;
        IQuest quest = QuestDatabase.GenerateQuestInstance(entity, null);
        controller.AcceptQuest(quest);
        Steps(2);
        var exceptions = new System.Collections.Generic.List<string>();
        // Only messages logged as exceptions are collected; warnings and errors are ignored.
        Application.LogCallback onLog = (condition, stack, type) => { if (type == LogType.Exception) exceptions.Add(condition); };
        Application.logMessageReceived += onLog;
        try
        {
            SwitchManager.SetSwitch("T5_Both", true);
            // Four frames cover the frame on which both conditions are met and the one after it,
            // when the queued failure is handled.
            Steps(4);
        }
        finally
        {
            // The handler is removed in finally, so it does not outlive the test even if a step
            // throws.
            Application.logMessageReceived -= onLog;
        }
        Assert.Same(quest, cleared);
        Assert.Null(failed);
        Assert.False(controller.IsDoingQuest("Q1"));
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// The faction is registered before the faction database is initialized. The managers, camera
    /// and UI all exist before the units are made, and one final frame lets everything start.
    /// </summary>
    private static void BuildWorld(out UI_ConversationPanel panel, out UnitAI_NewBasic npc, out UnitAvatar player)
    {
        var faction = ScriptableObject.CreateInstance<Faction>();
        faction.name = "Village";
        faction.aName = new LocalizedString("");
        Resources.Register("Faction/Village", faction);
        FactionDatabase.Initialize();
        new GameObject("Dungeon").AddComponent<DungeonManager>();
        new GameObject("Combat").AddComponent<CombatManager>();
        new GameObject("Factions").AddComponent<RuntimeFactionManager>();
        var cam = new GameObject("Camera", typeof(Camera));
        cam.AddComponent<GameCamera>().targetTracker = cam.AddComponent<TargetTracker>();
        panel = BuildUI();
        npc = Unit(typeof(UnitAvatar), typeof(UnitAI_NewBasic)).GetComponent<UnitAI_NewBasic>();
        player = Unit(typeof(UnitAvatar), typeof(QuestController)).GetComponent<UnitAvatar>();
        EngineLoop.Step();
    }

    private static GameObject Unit(params System.Type[] parts)
    {
        // The prefab is named after the second part type. The rendering metadata is added in front
        // of the given parts, so every unit has it. Callers pass UnitAvatar among the parts,
        // because the next line sets its faction.
        GameObject prefab = EngineLoop.CreatePrefab(parts[1].Name, parts.Prepend(typeof(TopdownActorRenderingMetadata)).ToArray());
        prefab.GetComponent<UnitAvatar>().faction = "Village";
        prefab.GetComponent<TopdownActorRenderingMetadata>().createCustomShadow = true;
        return Object.Instantiate(prefab);
    }

    private static UI_ConversationPanel BuildUI()
    {
        var ui = new GameObject("UI");
        // One HUD root is created for each pooling parent type.
        foreach (var type in new[] { EUIObjectPoolingParent.HUD, EUIObjectPoolingParent.DynamicHUD })
        {
            var r = new GameObject(type.ToString());
            r.transform.SetParent(ui.transform);
            r.AddComponent<UIRoot>().rootType = type;
        }
        var root = new GameObject("Panels");
        root.transform.SetParent(ui.transform);
        // The panels' root keeps the default root type.
        root.AddComponent<UIRoot>();

        GameObject iconPrefab = EngineLoop.CreatePrefab("Icon", typeof(RectTransform), typeof(UI_ConversationChoiceIcon), typeof(TextMeshProUGUI));
        var icon = iconPrefab.GetComponent<UI_ConversationChoiceIcon>();
        icon.nameText = iconPrefab.GetComponent<TextMeshProUGUI>();
        icon.selectKeyglyph = new GameObject("Glyph");
        icon.selectKeyglyph.transform.SetParent(iconPrefab.transform);

        var choices = UIElement<UI_ConversationChoicePanel>(root);
        choices.iconPrefab = icon;
        choices.contentsZone = choices.GetComponent<RectTransform>();
        var box = UIElement<UI_EventLetterBox>(root);
        box.canvasGroup = box.GetComponent<CanvasGroup>();
        // The top and bottom images of the letter box share one Image component.
        box.topImage = box.bottomImage = box.gameObject.AddComponent<Image>();
        var panel = UIElement<UI_ConversationPanel>(root);
        panel.conversationChoicePanel = choices;
        panel.avatarImageWrapper = panel.GetComponent<RectTransform>();
        panel.avatarImage = panel.gameObject.AddComponent<Image>();
        panel.avatarNameText = new GameObject("Name").AddComponent<TextMeshProUGUI>();
        panel.factionText = new GameObject("Faction").AddComponent<TextMeshProUGUI>();
        // UIManager is added last, after every element it may look up already exists.
        ui.AddComponent<UIManager>();
        return panel;
    }

    /// <summary>
    /// The object is made inactive before the component is added. Its Awake is therefore held back
    /// until activation, after BuildUI has filled in its fields.
    /// </summary>
    private static T UIElement<T>(GameObject root) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup));
        go.SetActive(false);
        go.transform.SetParent(root.transform);
        return go.AddComponent<T>();
    }

    private static void NewSave()
    {
        SaveManager.CreateNew("T5");
        SaveManager.CreateNewTMP("T5");
    }

    private static void Link(XNode.Node from, string output, XNode.Node to, string input)
    {
        from.GetOutputPort(output).Connect(to.GetInputPort(input));
    }

    /// <summary>
    /// The component is returned from the prefab itself, not from an instance; the controller
    /// creates the instances when a quest is accepted.
    /// </summary>
    private static T Objective<T>() where T : QuestCheckMethod
    {
        return EngineLoop.CreatePrefab(typeof(T).Name, typeof(T)).GetComponent<T>();
    }

    /// <summary>
    /// With no objectives passed, params gives an empty array, as it does for Q2.
    /// </summary>
    private static QuestEntity Quest(string id, params QuestCheckMethod[] objectives)
    {
        var quest = ScriptableObject.CreateInstance<QuestEntity>();
        quest.id = id;
        quest.objectives = objectives;
        return quest;
    }

    /// <summary>
    /// A count of zero or less steps nothing.
    /// </summary>
    private static void Steps(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Step();
    }
}
