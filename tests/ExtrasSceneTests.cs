using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;
using static AnimationAndInputTests;

// The rest of the first scene as a player meets it: the weapon, miracle and synergy tooltips of the stats and character
// panels, the passive panel, a sign's message, the training school door's list box, the destiny change HUD, the hit
// warning, and the game over's damage statistics.
public class ExtrasSceneTests : FirstSceneTest
{
    /// <summary>The databases loaded again without this test's assets.</summary>
    public override void Dispose()
    {
        base.Dispose();
        WeaponDatabase.Destroy();
        ItemDatabase.Initialize();
        MiracleDatabase.Initialize();
        Reload(typeof(PassiveDatabase), "passives");
        Reload(typeof(SwitchDatabase), "destinyPairs");
        Reload(typeof(QuestDatabase), "mainQuestNodes");
    }

    static void Select(Component target)
    {
        EventSystem.current.SetSelectedGameObject(target ? target.gameObject : null);
        Step(2);
    }

    // C's stats panel: selecting the equipped weapon's icon shows the weapon tooltip with its name and skill (its command's
    // mouse glyph), a miracle's button shows the miracle tooltip; deselected, the tooltip goes.
    [Fact]
    public void TheStatsPanelsWeaponAndMiracleShowTheirTooltips()
    {
        PlayerAvatar player = StartOnFirstFloor();
        WeaponSimple weapon = Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield, prefab =>
            prefab.GetComponent<WeaponSimple>().actions = new[] { new MicroActionInformation(new LocalizedString("Skill_Bash"), new LocalizedString("Skill_Bash_Desc"), null, new LocalizedString("L")) });
        Miracle("A");
        MiracleDatabase.Initialize();
        player.GetComponent<MiracleController>().AddMiracle("A");

        Tap("OpenStatsPanel");
        var stats = Element<UI_StatsPanel>();
        Assert.True(stats.IsOpened);
        Select(stats.weaponIcon);
        var tooltip = Element<UI_WeaponTooltip>();
        Assert.True(tooltip.IsOpened);
        Assert.Equal(WeaponDatabase.FindWeaponById(weapon.entityId).aName.ToString(), tooltip.weaponNameText.text);
        Assert.Equal("Skill_Bash", tooltip.actionElements[0].nameText.text);
        Assert.True(tooltip.actionElements[0].commandGlyphs[0].gameObject.activeSelf);

        Select(stats.generatedMiracleButtons.Single());
        Assert.False(tooltip.IsOpened);
        Assert.True(Element<UI_MiracleTooltip>().IsOpened);
        Assert.Equal("Miracle_A", Element<UI_MiracleTooltip>().titleText.text);
        Select(null);
        Assert.False(Element<UI_MiracleTooltip>().IsOpened);
        Assert.Empty(Exceptions);
    }

    // Without the controls change handler (the PlayerInput's object gone), a skill's mouse glyph still wakes with the
    // weapon tooltip and goes with it.
    [Fact]
    public void ASkillsGlyphWakesAndGoesWithoutTheControlsChangeHandler()
    {
        PlayerAvatar player = StartOnFirstFloor();
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield, prefab =>
            prefab.GetComponent<WeaponSimple>().actions = new[] { new MicroActionInformation(new LocalizedString("Skill_Bash"), new LocalizedString("Skill_Bash_Desc"), null, new LocalizedString("L")) });
        Object.Destroy(ControlsChangeHandler.Current);
        Step(2);

        Tap("OpenStatsPanel");
        Select(Element<UI_StatsPanel>().weaponIcon);
        var tooltip = Element<UI_WeaponTooltip>();
        Assert.True(tooltip.actionElements[0].commandGlyphs[0].gameObject.activeSelf);
        Object.Destroy(tooltip.actionElements[0].gameObject);
        Step(2);
        Assert.Empty(Exceptions);
    }

    // Two charms of a combo's category: Tab's character panel shows the set effect, whose selection shows the synergy
    // tooltip with the category and its tiers.
    [Fact]
    public void ASetEffectShowsItsSynergyTooltip()
    {
        PlayerAvatar player = StartOnFirstFloor();
        CombatJoinTests.ComboCharm<ComboEffectBase>(322, "GUARD").addStatByCombo = new[] { new ComboEffectBase.ComboStat { comboCount = 2, status = new[] { "DEFENSE/10" } } };
        player.Inventory.AddItemAtPosition(new ItemMetadata(1, 322), new ItemPosition(0, 0));
        player.Inventory.AddItemAtPosition(new ItemMetadata(2, 322), new ItemPosition(1, 0));
        Step(5);

        Tap("OpenCharacterStatusPanel");
        var panel = Element<UI_CharacterStatusPanel>();
        Assert.True(panel.IsOpened);
        UI_SetEffectElement element = panel.setEffectZone.GetComponentsInChildren<UI_SetEffectElement>().Single();
        Assert.Equal("2 / 2", System.Text.RegularExpressions.Regex.Replace(element.currentEffectText.text, "<.*?>", ""));
        Select(element);
        var tooltip = Element<UI_SynergyTooltip>();
        Assert.True(tooltip.IsOpened);
        Assert.Equal(ItemDatabase.FindItemCategory("GUARD").Name, tooltip.titleText.text);
        Assert.NotEqual("", tooltip.effectText.text);
        Assert.Empty(Exceptions);
    }

    // P opens nothing until the home is rebuilt (its destiny switch); then it opens the passive panel, whose row's +1
    // spends the player's one point.
    [Fact]
    public void POpensThePassivePanelOnceTheHomeIsRebuiltAndAPointIsSpent()
    {
        var passive = ScriptableObject.CreateInstance<PassiveEntity>();
        (passive.id, passive.isDefault, passive.aName) = (1, true, new LocalizedString("Passive_Strength"));
        Resources.Register("Passive/Strength", passive);
        Reload(typeof(PassiveDatabase), "passives");
        PlayerAvatar player = StartOnFirstFloor();
        player.NetworkmaxPassivePoint = 1;
        var panel = Element<UI_PassivePanel>();

        Tap("OpenPassivePanel");
        Assert.False(panel.IsOpened);
        SwitchManager.SetDestinySwitch("RebuildHomeClear", true, false);
        Tap("OpenPassivePanel");
        Assert.True(panel.IsOpened);
        UI_PassiveElement row = panel.contentsZone.GetComponentsInChildren<UI_PassiveElement>().Single();
        Assert.Equal("Passive_Strength", row.nameText.text);
        Assert.Equal("1", panel.pointText.text);
        row.add1ButtonImage.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Step(2);
        Assert.Equal(1, player.GetPassiveStat(1));
        Assert.Equal(("1", "0"), (row.pointText.text, panel.pointText.text));
        Assert.Empty(Exceptions);
    }

    // Next to a sign its message stands over it; away from it, the message goes.
    [Fact]
    public void ASignShowsItsMessageToThePlayerNextToIt()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var prop = new GameObject("Sign", typeof(BoxCollider2D), typeof(TopdownActorRenderingMetadata), typeof(Sign));
        prop.GetComponent<TopdownActorRenderingMetadata>().body = new GameObject("Body", typeof(SpriteRenderer)).transform;
        prop.GetComponent<TopdownActorRenderingMetadata>().body.SetParent(prop.transform, false);
        prop.GetComponent<Sign>().message = new LocalizedString("Sign_Welcome");
        prop.transform.position = player.transform.position + Vector3.right;
        Step(2);
        var message = Element<UI_SignMessage>();
        Assert.True(message.IsOpened);
        Assert.Equal("Sign_Welcome", message.signText.text);

        prop.transform.position += Vector3.right * 10f;
        Step(3);
        Assert.False(message.IsOpened);
        Assert.Empty(Exceptions);
    }

    // E at the training school door lists the training areas the player has unlocked and a cancel, which closes the list.
    [Fact]
    public void TheTrainingSchoolDoorListsTheUnlockedAreas()
    {
        PlayerAvatar player = StartOnFirstFloor();
        SwitchManager.SetDestinySwitch("DaggerUnlocked", true, false);
        var door = Prop<TrainingSchoolDoor>(player);
        FloorGenerator Training(string name) => EngineLoop.CreatePrefab(name, typeof(Mirror.NetworkIdentity), typeof(FullyDesignedFloorGenerator)).GetComponent<FloorGenerator>();
        (door.greatswordTraining, door.daggerTraining, door.crossbowTraining, door.katanaTraining) = (Training("Greatsword"), Training("Dagger"), Training("Crossbow"), Training("Katana"));
        door.daggerTraining.aName = new LocalizedString("Floor_DaggerTraining_Name");

        Interact();
        var list = Element<UI_MessageBox_List>();
        Assert.True(list.IsOpened);
        var buttons = list.content.GetComponentsInChildren<UnityEngine.UI.Button>();
        Assert.Equal(new[] { "Floor_DaggerTraining_Name", "UI_MessageBox_Cancel" }, buttons.Select(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
        buttons[1].onClick.Invoke();
        Step(2);
        Assert.False(list.IsOpened);
        Assert.Empty(Exceptions);
    }

    // A starting destiny quest whose reward changes a destiny: cleared, the destiny change HUD shows the destiny's text,
    // then goes by itself.
    [Fact]
    public void AChangedDestinyShowsTheDestinyChangeHud()
    {
        var texts = ScriptableObject.CreateInstance<LocalizationKeyValuePairEntity>();
        texts.pairs.Add(new LocalizationKeyValuePairEntity.Pair { key = "BakeryOpened", value = new LocalizedString("Destiny_BakeryOpened") });
        Resources.Register("Switch/Destiny", texts);
        Reload(typeof(SwitchDatabase), "destinyPairs");
        var quest = ScriptableObject.CreateInstance<DestinyQuestEntity>();
        (quest.id, quest.isStartingQuest) = ("Destiny_Bakery", true);
        var objective = EngineLoop.CreatePrefab("Baked", typeof(QuestCheckMethod_Switch)).GetComponent<QuestCheckMethod_Switch>();
        objective.targetSwitch = "BakeryBuilt";
        quest.objectives = new QuestCheckMethod[] { objective };
        quest.rewards = new[] { new QuestReward { type = QuestReward.Type.DestinyChange, destinyChangeKey = "BakeryOpened", destinyChangeValue = true } };
        Resources.Register("DestinyQuest/Destiny_Bakery", quest);
        Reload(typeof(QuestDatabase), "mainQuestNodes");
        PlayerAvatar player = StartOnFirstFloor();
        Assert.True(player.GetComponent<QuestController>().IsDoingQuest("Destiny_Bakery"));

        SwitchManager.SetSwitch("BakeryBuilt", true);
        Step(5);
        var hud = Element<UI_DestinyChangeHUD>();
        Assert.True(hud.IsOpened);
        Assert.Equal("Destiny_BakeryOpened", hud.contextLabel.text);
        Step(60 * 6);
        Assert.False(hud.IsOpened);
        Assert.True(SwitchManager.GetDestinySwitch("BakeryOpened"));
        Assert.Empty(Exceptions);
    }

    // A monster's hit on the player flashes the hit warning, which fades away.
    [Fact]
    public void AHitOnThePlayerFlashesTheHitWarning()
    {
        PlayerAvatar player = StartOnFirstFloor();
        UnitAvatar claw = Monster("Claw", player.transform.position + Vector3.right, typeof(UnitAvatar)).GetComponent<UnitAvatar>();
        player.ApplyDamage(DamageInstance.GetDamage(claw, "Claw", player.transform.position, -1L, 1, EDamageType.Slice, EDamageFromType.DirectAttack, Vector2.left));
        Step();
        var warning = Element<UI_HitWarning>();
        Assert.True(warning.IsOpened);
        Step(30);
        Assert.False(warning.IsOpened);
        Assert.Empty(Exceptions);
    }

    // The run's swings counted: after the player falls, the game over's statistics button shows the damage dealt.
    [Fact]
    public void TheGameOversStatisticsShowTheDamageDealt()
    {
        PlayerAvatar player = StartFighting();
        SwitchManager.SetDestinySwitch("EnableTowntreePortal", true, false);
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield);
        UnitAvatar monster = MonsterAt(player, 1f);
        AimAt(monster.transform.position);
        Tap("Fire");
        Step(30);
        Assert.Equal(monster.MaxHp - 10, monster.hp);

        player.ApplyDamage(DamageInstance.GetDamage(monster, "Claw", player.transform.position, -1L, 5000, EDamageType.Slice, EDamageFromType.DirectAttack, Vector2.left));
        Step(60 * 10);
        var label = Element<UI_GameOverLabel>();
        Assert.True(label.statisticsButton.activeSelf);
        label.statisticsButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        var stats = Element<UI_DamageStatsUI>();
        Assert.True(stats.IsOpened);
        Assert.Equal("10", stats.totalDealDamageValueText.text);
        Assert.Single(stats.dealLabels);
        Assert.Empty(Exceptions);
    }
}
