using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using Xunit;
using Object = UnityEngine.Object;
using static WeaponSkillTests;

// The first scene's pooled UI, fight panels and boxes as a player meets them: the guard's range, the game over and its
// restart button, Esc's pause panel and its give up, a boss's intro and death, an ambush's alert, a mole chieftain's
// last words, the first spell book's tutorial, the inventory's tooltips, the rename box.
public class PanelSceneTests : FirstSceneTest
{
    // The guard (as the shield's guard event raises it) shows its range on the ground around the player, filled by the
    // guard's angle; the hits it blocks spend MP until the guard breaks, and the range goes with it.
    [Fact]
    public void GuardShowsItsRangeUntilItBreaks()
    {
        PlayerAvatar player = StartOnFirstFloor();
        player.NetworkmaxMp = 100;
        player.Networkmp = 15;
        var claw = Monster("Claw", player.transform.position + Vector3.right, typeof(UnitAvatar)).GetComponent<UnitAvatar>();
        player.aimObject.transform.position = claw.transform.position;

        player.ActivateGuard();
        Step(10); // past the perfect guard's window
        UI_ShieldDefenseRange range = Object.FindObjectsOfType<UI_ShieldDefenseRange>().Single();
        Assert.True(range.IsSpawned);
        Assert.Equal(player.guardAngle / 360f, range.l.fillAmount, 3);
        Assert.Equal(player.transform.position, range.transform.position);

        Assert.Equal(EApplyDamageResult.Fail_Block, player.ApplyDamage(Hit(claw, player, 30)));
        Assert.Equal(EApplyDamageResult.Fail_Block, player.ApplyDamage(Hit(claw, player, 30)));
        Step(2);
        Assert.False(player.isGuardEnabled);
        Assert.False(range.IsSpawned);
        Assert.False(range.gameObject.activeSelf);
        Assert.Equal(0f, range.l.fillAmount);
        Assert.Empty(Exceptions);
    }

    // A player past the prologue falls: the game over label opens over the run, shows the defeat and the run's
    // results, then its restart button; the button starts a new run on the first floor with the player up again.
    [Fact]
    public void DeathShowsTheGameOverLabelWhoseRestartButtonStartsANewRun()
    {
        PlayerAvatar player = StartOnFirstFloor();
        SwitchManager.SetDestinySwitch("EnableTowntreePortal", true);
        var claw = Monster("Claw", player.transform.position + Vector3.right, typeof(UnitAvatar)).GetComponent<UnitAvatar>();

        player.ApplyDamage(Hit(claw, player, 5000));
        Step();
        var label = Element<UI_GameOverLabel>();
        Assert.True(player.IsDead);
        Assert.True(label.IsOpened);
        Assert.False(label.button.gameObject.activeSelf);
        Step(60 * 5);
        Assert.True(label.titleLabel_Defeat.gameObject.activeSelf);
        Assert.Equal(1f, label.canvasGroup.alpha);
        Step(60 * 5);
        Assert.True(label.button.gameObject.activeSelf);
        Assert.True(label.hudButtons.gameObject.activeSelf);

        label.button.onClick.Invoke();
        Step(60 * 2);
        player = NetworkClient.localPlayer.GetComponent<PlayerAvatar>();
        Assert.False(label.IsOpened);
        Assert.False(player.IsDead);
        Assert.Equal(new Vector3(3f, 2f, 0f), player.transform.position);
        Assert.Empty(Exceptions);
    }

    // The first death of the prologue shows no results and no button: the label restarts the run by itself.
    [Fact]
    public void FirstDeathInThePrologueRestartsTheRunByItself()
    {
        PlayerAvatar player = StartOnFirstFloor();
        player.ForceDie();
        Step(60 * 3);
        var label = Element<UI_GameOverLabel>();
        Assert.True(label.IsOpened);
        Assert.False(label.titleLabel_Defeat.gameObject.activeSelf);

        Step(60 * 4);
        Assert.False(label.IsOpened);
        Assert.False(label.button.gameObject.activeSelf);
        Assert.False(NetworkClient.localPlayer.GetComponent<PlayerAvatar>().IsDead);
        Assert.True(SaveManager.Current.GetBool("FirstDeathCutScene", false));
        Assert.Empty(Exceptions);
    }

    // Esc opens the pause panel, which stops the game's time; Esc again closes it and the time goes on. Giving up from
    // it asks first: no keeps the run, yes fells every player and the game is over.
    [Fact]
    public void EscPausesAndTheGiveUpItOffersAsksFirst()
    {
        StartOnFirstFloor();
        var pause = Element<UI_PausePanel>();
        TapUI("Cancel");
        Assert.True(pause.IsOpened);
        Assert.Equal(0f, Time.timeScale);
        TapUI("Cancel");
        Assert.False(pause.IsOpened);
        Assert.Equal(1f, Time.timeScale);

        // Give up is offered once the run is closed to joiners in its dungeon.
        BratavexNetworkAuthenticator.AccessDeny_InDungeon = true;
        try
        {
            TapUI("Cancel");
            Assert.True(pause.giveupButton.activeSelf);
            pause.giveupButton.GetComponent<UI_BratavexButton>().onClick.Invoke();
            var box = Element<UI_MessageBox_YesNo>();
            Assert.True(box.IsOpened);
            box.noButton.onClick.Invoke();
            Assert.False(box.IsOpened);
            Assert.True(pause.IsOpened);
            Assert.False(NetworkClient.localPlayer.GetComponent<PlayerAvatar>().IsDead);

            pause.giveupButton.GetComponent<UI_BratavexButton>().onClick.Invoke();
            box.yesButton.onClick.Invoke();
            Step();
            Assert.False(pause.IsOpened);
            Assert.True(NetworkClient.localPlayer.GetComponent<PlayerAvatar>().IsDead);
            Assert.True(Element<UI_GameOverLabel>().IsOpened);
            Assert.Empty(Exceptions);
        }
        finally
        {
            BratavexNetworkAuthenticator.AccessDeny_InDungeon = false;
        }
    }

    // A hit's damage number floats up over the monster, holds a third of a second, then fades and goes back to the pool.
    [Fact]
    public void DamageNumbersFadeWithinASecond()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var monster = Monster("Slime", player.transform.position + Vector3.right, typeof(UnitAvatar)).GetComponent<UnitAvatar>();

        monster.ApplyDamage(Hit(player, monster, 10));
        Step();
        Assert.NotEmpty(Object.FindObjectsOfType<UI_DamageParticle>());
        Step(55);
        Assert.Empty(Object.FindObjectsOfType<UI_DamageParticle>());
        Assert.Empty(Exceptions);
    }

    // E at a boss altar calls its boss out at the altar's offset, untouchable and its brain off, the player held in the
    // arena: its intro plays under the boss panel and the letterbox, where Esc opens no pause; then the fight is on, and
    // the boss's death plays under the panel again until the encounter ends.
    [Fact]
    public void BossIntroAndDeathPlayUnderTheBossPanelAndLetterbox()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var social = ScriptableObject.CreateInstance<SocialIDEntity>();
        social.name = "Boss_LibraryGuard";
        social.avatarPrefab = MonsterPrefab("LibraryGuard", typeof(Unit_LibraryGuard), typeof(UnitAI_LibraryGuard));
        GameObject prefab = EngineLoop.CreatePrefab("BossAltar", typeof(NetworkIdentity), typeof(BoxCollider2D), typeof(Interactable), typeof(BossSpawner));
        var spawner = prefab.GetComponent<SeedBossSpawner>();
        spawner.bossSocialID = social;
        spawner.spawnOffset = new Vector2(3, 0);
        spawner.environment = new GameObject("Environment", typeof(BossEnvironment)).GetComponent<BossEnvironment>();
        spawner.environment.transform.SetParent(prefab.transform, false);
        spawner.playerPreventArea_lb = new Vector2(-8, -8);
        spawner.playerPreventArea_rt = new Vector2(8, 8);
        GameObject go = Object.Instantiate(prefab, player.transform.position + Vector3.right, Quaternion.identity);
        NetworkServer.Spawn(go);
        spawner = go.GetComponent<SeedBossSpawner>();
        // The altar's interaction event, as its prefab's serialized listener calls it.
        go.GetComponent<Interactable>().DoInteraction.AddListener(spawner.SpawnBoss);
        Step(2);

        Interact();
        Assert.Equal(go.transform.position + new Vector3(3f, 0f), spawner.bossObject.transform.position);
        Assert.True(spawner.bossObject.IsInvulnerable);
        Assert.False(spawner.bossAI.enabled);
        Assert.True(spawner.playerPrevent);
        Assert.True(Element<UI_BossPanel>().IsOpened);
        Assert.True(Element<UI_EventLetterBox>().IsOpened);
        TapUI("Cancel");
        Assert.False(Element<UI_PausePanel>().IsOpened);
        Step(60 * 3);
        Assert.False(Element<UI_BossPanel>().IsOpened);
        Assert.False(Element<UI_EventLetterBox>().IsOpened);
        Assert.True(spawner.bossAI.enabled);

        UnitAvatar boss = spawner.bossObject;
        boss.ApplyDamage(Hit(player, boss, 500));
        Step();
        Assert.True(Element<UI_BossPanel>().IsOpened);
        Assert.True(Element<UI_EventLetterBox>().IsOpened);
        Step(60 * 8);
        Assert.True(boss == null || boss.IsDead);
        Assert.False(Element<UI_BossPanel>().IsOpened);
        Assert.False(Element<UI_EventLetterBox>().IsOpened);
        Assert.Empty(Exceptions);
    }

    // A player walks into an ambush room: the battle alert shows, then the first wave comes; beating it brings the
    // second, and beating that clears the room. The alert closes by itself.
    [Fact]
    public void AmbushRoomAlertsThenSpawnsItsWaves()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var entity = ScriptableObject.CreateInstance<AvatarSpawnEntity>();
        entity.spawnTargets = new[] { MonsterPrefab("Ambusher", typeof(UnitAvatar)).GetComponent<UnitAvatar>() };
        GameObject prefab = EngineLoop.CreatePrefab("AmbushRoom", typeof(NetworkIdentity), typeof(RandomEnemyPhaseSpawner));
        var room = prefab.GetComponent<RandomEnemyPhaseSpawner>();
        room.spawnPhases.ambush = true;
        for (int wave = 0; wave < 2; wave++)
        {
            var phase = new MonsterSpawnPhase { clearType = SpawnPhaseClearType.CLEAR };
            phase.spawnDatas.Add(new MonsterSpawnData(entity, 2, Vector2.zero, 0, EMonsterType.Normal));
            room.spawnPhases.phases.Add(phase);
        }
        (room.detectArea_lb, room.detectArea_rt) = (new Vector2(5, -5), new Vector2(15, 5));
        (room.spawnArea_lb, room.spawnArea_rt) = (new Vector2(8, -3), new Vector2(12, 3));
        GameObject go = Object.Instantiate(prefab);
        NetworkServer.Spawn(go);
        room = go.GetComponent<RandomEnemyPhaseSpawner>();
        UnitAvatar[] Ambushers() => Object.FindObjectsOfType<UnitAvatar>().Where(u => u.name.StartsWith("Ambusher") && !u.IsDead).ToArray();
        Step(60); // the loading screen fades out
        Assert.False(Element<UI_BattleAlert>().IsOpened);

        player.transform.position = new Vector3(10, 0, 0);
        Step(5);
        Assert.True(Element<UI_BattleAlert>().IsOpened);
        Step(30);
        Assert.Equal(2, Ambushers().Length);
        foreach (UnitAvatar unit in Ambushers()) unit.ForceDie();
        Step(30);
        Assert.Equal(2, Ambushers().Length);
        Assert.False(room.isCleared);
        foreach (UnitAvatar unit in Ambushers()) unit.ForceDie();
        Step(30);
        Assert.True(room.isCleared);
        Step(40);
        Assert.False(Element<UI_BattleAlert>().IsOpened);
        Assert.Empty(Exceptions);
    }

    // A mole chieftain emptied on its last life screams in a speech bubble over it as its dramatic death begins.
    [Fact]
    public void MoleChieftainScreamsOnItsLastLife()
    {
        PlayerAvatar player = StartOnFirstFloor();
        GameObject mole = Monster("MoleChieftain", player.transform.position + Vector3.right * 2, typeof(Unit_MoleChieftain), typeof(UnitAI_MoleChieftain));
        var ai = mole.GetComponent<UnitAI_MoleChieftain>();
        ai.tempStageScreamSpeech = new LocalizedString("MoleChieftain_Scream");
        var boss = mole.GetComponent<UnitAvatar>();
        ai.ActivateDramaticDie(new GameObject("Arena").AddComponent<BossEnvironment>(), null, null);
        Step();
        boss.ApplyDamage(Hit(player, boss, 500));
        for (int frame = 0; frame < 400 && !boss.canBeTarget.IsTrue(); frame++) Step();
        Assert.DoesNotContain(Object.FindObjectsOfType<UI_SpeechBubble>(), b => b.IsSpawned);

        boss.ApplyDamage(Hit(player, boss, 500));
        Step();
        UI_SpeechBubble bubble = Object.FindObjectsOfType<UI_SpeechBubble>().Single(b => b.IsSpawned);
        Assert.Equal("MoleChieftain_Scream", bubble.talkingText.text);
        Assert.Equal(mole.transform.position, bubble.transform.position);
        Assert.True(ai.IsDramaticDying);
        Assert.Empty(Exceptions);
    }

    /// <summary>A spell book (item 300) holding a self-heal that costs 5 MP, charged a second after it is picked up.</summary>
    static void SpellBook()
    {
        var skill = ScriptableObject.CreateInstance<ActiveSkillEntity>();
        skill.mpCostsByLevel = new[] { 5 };
        skill.cooldownTime = 1f;
        skill.chagingFxByTier = new[] { EngineLoop.CreatePrefab("Charge") };
        skill.magicPrefab = EngineLoop.CreatePrefab("Heal", typeof(NetworkIdentity), typeof(ActiveSkill_HealSelf));
        skill.magicPrefab.GetComponent<ActiveSkill_HealSelf>().healTableByLevel = new[] { 5f };
        DataItem(300, EItemType.Charm, typeof(Charm_Magic)).resourcePrefab.GetComponent<Charm_Magic>().skill = skill;
    }

    // The first spell book the player gets opens the spell tutorial in the paged box; holding Enter a second confirms
    // it, and the book casts from its key. A second book opens none.
    [Fact]
    public void FirstSpellBookOpensTheSpellTutorialOnce()
    {
        PlayerAvatar player = StartOnFirstFloor();
        SpellBook();

        player.Inventory.AddItem(new ItemMetadata(1, 300));
        Step(2);
        var box = Element<UI_MessageBox_MultiImageYes>();
        Assert.True(box.IsOpened);
        Assert.Equal("TutorialMessageBoxTitle_Magic", box.titleText.text);
        Assert.NotNull(box.imageObject);
        Assert.True(box.confirmButton.gameObject.activeSelf);
        TapUI("Submit", 30);
        Assert.True(box.IsOpened);
        TapUI("Submit", 65);
        Assert.False(box.IsOpened);

        player.Inventory.AddItem(new ItemMetadata(2, 300));
        Step(2);
        Assert.False(box.IsOpened);

        // Then, a weapon in hand, the book casts from its quick slot's key.
        AnimationAndInputTests.Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield);
        player.Networkhp = 50;
        Tap("QuickCast1");
        Step(60);
        Assert.True(player.hp > 50, $"player at {player.hp}");
        Assert.Empty(Exceptions);
    }

    // In the open inventory, the selected spell book shows the charm tooltip with its spell's MP cost; the selected stone
    // tablet shows the tablet tooltip (the charm's closes) with the criterion its condition names.
    [Fact]
    public void SelectedInventoryItemShowsItsTooltip()
    {
        PlayerAvatar player = StartOnFirstFloor();
        SpellBook();
        var tablet = DataItem(301, EItemType.StoneTablet, typeof(StoneTablet)).resourcePrefab.GetComponent<StoneTablet>();
        (tablet.query, tablet.conditionQuery) = ("O +1", "O PLACED");
        SaveManager.Current.SetBool("MagicTutorial_New", false);
        SaveManager.Current.SetBool("StoneTableTutorial", false);
        player.Inventory.AddItem(new ItemMetadata(1, 300));
        player.Inventory.AddItem(new ItemMetadata(2, 301));
        Tap("OpenCharacterStatusPanel");
        UI_NewInventoryIcon[] icons = Element<UI_CharacterStatusPanel>().GetComponentsInChildren<UI_NewInventoryIcon>().Where(i => i.Item != null).ToArray();

        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(icons.Single(i => i.Item.Charm).gameObject);
        Step(2);
        var charmTooltip = Element<UI_CharmTooltip>();
        Assert.True(charmTooltip.IsOpened);
        Assert.Contains("5 MP", charmTooltip.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));

        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(icons.Single(i => i.Item.StoneTablet).gameObject);
        Step(2);
        Assert.False(charmTooltip.IsOpened);
        var tabletTooltip = Element<UI_StoneTabletTooltip>();
        Assert.True(tabletTooltip.IsOpened);
        Assert.Contains("UI_StoneTabletTooltip_Criteria_Placed", tabletTooltip.positionCriteriaText.text);
        Assert.Empty(Exceptions);
    }

    // The stats panel's rename button asks the name in the input box: an empty name is refused and the box stays; a
    // name is taken trimmed.
    [Fact]
    public void RenameAsksTheNameAndRefusesAnEmptyOne()
    {
        PlayerAvatar player = StartOnFirstFloor();
        Tap("OpenStatsPanel");
        Element<UI_StatsPanel>().renameButton.GetComponent<UI_BratavexButton>().onClick.Invoke();
        var box = Element<UI_MessageBox_InputYesNo>();
        Assert.True(box.IsOpened);
        Assert.Equal(player.playerNameSource, box.input.text);

        box.input.text = "  ";
        box.yesButton.onClick.Invoke();
        Assert.True(box.IsOpened);
        box.input.text = " Bun ";
        box.yesButton.onClick.Invoke();
        Step();
        Assert.False(box.IsOpened);
        Assert.Equal("Bun", player.playerNameSource);
        Assert.Empty(Exceptions);
    }
}
