using Mirror;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Events with a real player (the first scene, FirstSceneTest): a cut scene player holds the
// avatar's input while it plays, once; a boss spawner brings its boss in when the player steps up, opens its panel and
// hp bar, and ends the encounter at the boss's death; a floor event runs its scenario once the players stand in place.
public class EventsAndBossesTests : FirstSceneTest
{
    static void Steps(int count, float dt = 0.05f)
    {
        for (int i = 0; i < count; i++) EngineLoop.Step(dt);
    }

    /// <summary>A cut scene graph that waits a second, then sets the switch.</summary>
    static CutSceneGraph Graph(string switchName)
    {
        var graph = ScriptableObject.CreateInstance<CutSceneGraph>();
        var entry = graph.AddNode<CutSceneEntryNode>();
        var wait = graph.AddNode<CutSceneWaitForSecondsNode>();
        var mark = graph.AddNode<CutSceneSetSwitchNode>();
        wait.waitTime = 1f;
        mark.switchName = switchName;
        Link(entry, "to", wait, "from");
        Link(wait, "to", mark, "from");
        return graph;
    }

    /// <summary>A cut scene player (as its prefab is made) with one clip playing Graph(switchName).</summary>
    static CutScenePlayer CutScene(string switchName)
    {
        GameObject prefab = EngineLoop.CreatePrefab("CutScene", typeof(CutScenePlayer), typeof(CutSceneClip_Basic));
        prefab.GetComponent<CutSceneClip_Basic>().graph = Graph(switchName);
        prefab.GetComponent<CutScenePlayer>().clips = new CutSceneClip_Basic[] { prefab.GetComponent<CutSceneClip_Basic>() };
        return Object.Instantiate(prefab).GetComponent<CutScenePlayer>();
    }

    // A cut scene played through its player as the player walks into its trigger: peace and blocked avatar input while
    // its clip waits, control back and the end callback at the end; it plays once, though the player stays inside.
    [Fact]
    public void CutScenePlayerBlocksInputWhilePlayingOnceAndGivesControlBack()
    {
        PlayerAvatar player = StartOnFirstFloor();
        CutScenePlayer cutScene = CutScene("T11_Played");
        int ended = 0;
        cutScene.onEndCutscene = () => ended++;
        GameObject prefab = EngineLoop.CreatePrefab("Trigger", typeof(BoxCollider2D), typeof(CutSceneTriggerCollider));
        prefab.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        prefab.GetComponent<CutSceneTriggerCollider>().cutScenePlayer = cutScene;
        Object.Instantiate(prefab, player.transform.position + new Vector3(4f, 0f, 0f), Quaternion.identity);
        Steps(5);
        Assert.False(cutScene.IsPlaying);

        player.transform.position += new Vector3(4f, 0f, 0f);
        Steps(5);
        Assert.True(cutScene.IsPlaying);
        Assert.Same(cutScene, CutScenePlayer.Current);
        Assert.True(PlayerInputController.Instance.BlockAvatarInput);
        Assert.True(CombatManager.Instance.PeaceMode);
        Assert.False(SwitchManager.GetSwitch("T11_Played"));

        Steps(30);
        Assert.True(SwitchManager.GetSwitch("T11_Played"));
        Assert.False(cutScene.IsPlaying);
        Assert.Null(CutScenePlayer.Current);
        Assert.False(PlayerInputController.Instance.BlockAvatarInput);
        Assert.False(CombatManager.Instance.PeaceMode);
        Assert.Equal(1, ended);

        SwitchManager.SetSwitch("T11_Played", false);
        Steps(30);
        Assert.False(SwitchManager.GetSwitch("T11_Played"));
        Assert.False(PlayerInputController.Instance.BlockAvatarInput);
        Assert.Equal(1, ended);
    }

    // One cut scene at a time: a second asked for while the first plays is dropped without counting as its play, so
    // it can still play afterwards; the first keeps input blocked until its own end.
    [Fact]
    public void CutSceneAskedForWhileAnotherPlaysIsDroppedUncounted()
    {
        StartOnFirstFloor();
        CutScenePlayer first = CutScene("T11_First"), second = CutScene("T11_Second");
        first.PlayCutScene();
        Steps(5);
        second.PlayCutScene();
        Steps(30);
        Assert.True(SwitchManager.GetSwitch("T11_First"));
        Assert.False(SwitchManager.GetSwitch("T11_Second"));
        Assert.True(second.IsPlayable);

        second.PlayCutScene();
        Steps(5);
        Assert.True(PlayerInputController.Instance.BlockAvatarInput);
        Steps(30);
        Assert.True(SwitchManager.GetSwitch("T11_Second"));
        Assert.False(PlayerInputController.Instance.BlockAvatarInput);
    }

    // A floor's network cut scene: the player walking into its area starts its graph (found by name) on the server;
    // every client holds its avatar's input under the letterbox while it plays, and gets control back at its end. The
    // played switch keeps it from starting again while the player stays. The scene's empty panel holds the control meanwhile.
    [Fact]
    public void NetworkCutSceneStartsInItsAreaBlocksInputWhilePlayingAndPlaysOnce()
    {
        PlayerAvatar player = StartOnFirstFloor();
        CutSceneGraph graph = Graph("T11_NetworkPlayed");
        graph.name = "T11_Graph";
        Resources.Register("CutScene/T11_Graph", graph);
        Reload(typeof(SocialIDDatabase), "cutScenes");
        GameObject prefab = EngineLoop.CreatePrefab("NetworkCutScene", typeof(NetworkIdentity), typeof(NetworkCutScenePlayer));
        var cutScene = prefab.GetComponent<NetworkCutScenePlayer>();
        cutScene.graphName = "T11_Graph";
        cutScene.playSwitchName = "T11_NetworkCutScene";
        GameObject go = Object.Instantiate(prefab, player.transform.position + new Vector3(0f, 5f, 0f), Quaternion.identity);
        NetworkServer.Spawn(go);
        cutScene = go.GetComponent<NetworkCutScenePlayer>();
        Steps(10);
        Assert.False(cutScene.isPlaying);

        player.transform.position += new Vector3(0f, 4f, 0f);
        Steps(10);
        Assert.True(cutScene.isPlaying);
        Assert.True(PlayerInputController.Instance.BlockAvatarInput);
        Assert.True(Element<UI_EventLetterBox>().IsOpened);
        Assert.Contains(Element<UI_EmptyPanel>(), UIManager.Instance.CurrentControlStack);
        Assert.True(SwitchManager.GetSwitch("T11_NetworkCutScene"));

        Steps(25);
        Assert.True(SwitchManager.GetSwitch("T11_NetworkPlayed"));
        Assert.False(cutScene.isPlaying);
        Assert.False(PlayerInputController.Instance.BlockAvatarInput);
        Assert.False(Element<UI_EventLetterBox>().IsOpened);
        Assert.False(Element<UI_EmptyPanel>().IsOpened);
        SwitchManager.SetSwitch("T11_NetworkPlayed", false);
        Steps(40);
        Assert.False(SwitchManager.GetSwitch("T11_NetworkPlayed"));
    }

    // A floor's network cut scene whose graph is not found ends at once: the player walking into its area gets its
    // input back and the letterbox closes.
    [Fact]
    public void NetworkCutSceneWithoutItsGraphGivesControlBack()
    {
        PlayerAvatar player = StartOnFirstFloor();
        GameObject prefab = EngineLoop.CreatePrefab("NetworkCutScene", typeof(NetworkIdentity), typeof(NetworkCutScenePlayer));
        var cutScene = prefab.GetComponent<NetworkCutScenePlayer>();
        cutScene.graphName = "T11_NoGraph";
        cutScene.playSwitchName = "T11_NoGraphCutScene";
        GameObject go = Object.Instantiate(prefab, player.transform.position + new Vector3(0f, 5f, 0f), Quaternion.identity);
        NetworkServer.Spawn(go);
        cutScene = go.GetComponent<NetworkCutScenePlayer>();
        player.transform.position += new Vector3(0f, 4f, 0f);
        Steps(10);
        Assert.True(SwitchManager.GetSwitch("T11_NoGraphCutScene"));
        Assert.False(cutScene.isPlaying);
        Assert.False(PlayerInputController.Instance.BlockAvatarInput);
        Assert.False(Element<UI_EventLetterBox>().IsOpened);
    }

    // A floor's switch-bound prop (the host-only one too) hides its stair and shows its wall while the switch is off,
    // and opens the stair, removing the wall, once an event sets the switch.
    [Theory]
    [InlineData(typeof(SwitchRelatedProp))]
    [InlineData(typeof(SwitchRelatedProp_Host))]
    public void SwitchBoundPropOpensItsStairWhenTheSwitchIsSet(System.Type type)
    {
        StartOnFirstFloor();
        GameObject prefab = EngineLoop.CreatePrefab("SwitchProp", typeof(NetworkIdentity), type);
        dynamic prop = prefab.GetComponent(type);
        prop.relatedSwitch = "T11_StairOpen";
        prop.isDestinySwitch = false;
        prop.targetObject = Child(prefab, "Stair", typeof(Interactable), typeof(DungeonStairCustom));
        prop.targetObject.SetActive(false);
        prop.oppositeObject = Child(prefab, "Wall");
        GameObject go = Object.Instantiate(prefab);
        NetworkServer.Spawn(go);
        GameObject stair = go.transform.Find("Stair").gameObject, wall = go.transform.Find("Wall").gameObject;
        Steps(15);
        Assert.False(stair.activeSelf);
        Assert.True(wall.activeSelf);

        SwitchManager.SetSwitch("T11_StairOpen", true);
        Steps(15);
        Assert.True(stair.activeSelf);
        Assert.False(wall.activeSelf);
    }

    // A host-only switch prop whose stair stands open in its prefab closes it, and shows its wall, while its switch is off.
    [Fact]
    public void HostSwitchPropClosesItsOpenStairWhileTheSwitchIsOff()
    {
        StartOnFirstFloor();
        GameObject prefab = EngineLoop.CreatePrefab("SwitchProp", typeof(NetworkIdentity), typeof(SwitchRelatedProp_Host));
        var prop = prefab.GetComponent<SwitchRelatedProp_Host>();
        (prop.relatedSwitch, prop.isDestinySwitch, prop.targetObject) = ("T11_StairOpen", false, Child(prefab, "Stair"));
        prop.oppositeObject = Child(prefab, "Wall");
        prop.oppositeObject.SetActive(false);
        GameObject go = Object.Instantiate(prefab);
        NetworkServer.Spawn(go);
        Steps(15);
        Assert.False(go.transform.Find("Stair").gameObject.activeSelf);
        Assert.True(go.transform.Find("Wall").gameObject.activeSelf);
    }

    // A host-only switch prop standing in the scene starts with the host's server, before the host's player is in; it
    // still follows its switch, opening its stair once an event sets it.
    [Fact]
    public void HostSwitchPropInTheSceneOpensItsStairWhenTheSwitchIsSet()
    {
        SwitchRelatedProp_Host prop = null;
        System.Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> addProp = null;
        addProp = (scene, mode) =>
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= addProp;
            prop = new GameObject("SwitchProp", typeof(NetworkIdentity), typeof(SwitchRelatedProp_Host)).GetComponent<SwitchRelatedProp_Host>();
            (prop.relatedSwitch, prop.isDestinySwitch, prop.targetObject) = ("T11_StairOpen", false, Child(prop.gameObject, "Stair"));
        };
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += addProp;
        StartOnFirstFloor();
        Steps(15);
        Assert.False(prop.targetObject.activeSelf);

        SwitchManager.SetSwitch("T11_StairOpen", true);
        Steps(15);
        Assert.True(prop.targetObject.activeSelf);
    }

    // A custom stair takes the player who uses it to its floor's spawn point; one with no spawn point can't be used,
    // and one to a floor the dungeon doesn't have leaves the player where it stands.
    [Fact]
    public void CustomStairTakesThePlayerToItsFloorsSpawnPoint()
    {
        PlayerAvatar player = StartOnFirstFloor();
        GameObject prefab = EngineLoop.CreatePrefab("Stair", typeof(Interactable), typeof(DungeonStairCustom));
        GameObject go = Object.Instantiate(prefab, new Vector3(8f, 0f, 0f), Quaternion.identity);
        var interactable = go.GetComponent<Interactable>();
        var stair = go.GetComponent<DungeonStairCustom>();
        stair.spawnPointId = " ";
        Assert.False(interactable.IsInteractable(player.gameObject));

        stair.spawnPointId = "STARTINGPOINT";
        stair.floorName = "Nowhere";
        player.transform.position = new Vector3(8f, 0f, 0f);
        interactable.Interactive(player.gameObject);
        Steps(60);
        Assert.Equal(new Vector3(8f, 0f, 0f), player.transform.position);

        stair.floorName = "TheRabbittown";
        Assert.True(interactable.IsInteractable(player.gameObject));
        interactable.Interactive(player.gameObject);
        Steps(200);
        Assert.Equal(new Vector3(3f, 2f, 0f), player.transform.position);
        Assert.False(DungeonManager.Instance.IsHostTraveling);
    }

    /// <summary>A boss spawner (a BossSpawner unless another type is given) as its prefab is made, 2 units right of the
    /// player, spawned by the server: the library guard's social ID, the arena, the hp bar and an inactive reward.</summary>
    static SeedBossSpawner BossSpawner(PlayerAvatar player, System.Type type = null)
    {
        var social = ScriptableObject.CreateInstance<SocialIDEntity>();
        social.name = "Boss_LibraryGuard";
        social.avatarPrefab = MonsterPrefab("LibraryGuard", typeof(Unit_LibraryGuard), typeof(UnitAI_LibraryGuard));
        GameObject prefab = EngineLoop.CreatePrefab("BossSpawner", typeof(NetworkIdentity), type ?? typeof(BossSpawner));
        var spawner = prefab.GetComponent<SeedBossSpawner>();
        spawner.bossSocialID = social;
        spawner.spawnOffset = new Vector2(3, 0);
        spawner.environment = Child(prefab, "Environment", typeof(BossEnvironment)).GetComponent<BossEnvironment>();
        spawner.playerPreventArea_lb = new Vector2(-8, -8);
        spawner.playerPreventArea_rt = new Vector2(8, 8);
        spawner.bossHpBarPrefab = EngineLoop.CreatePrefab("BossHPBar", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_BossHPBar)).GetComponent<UI_BossHPBar>();
        GameObject image = Child(spawner.bossHpBarPrefab.gameObject, "Value", typeof(RectTransform), typeof(UnityEngine.UI.Image));
        spawner.bossHpBarPrefab.valueImage = image.GetComponent<UnityEngine.UI.Image>();
        spawner.chapter3RewardObject = Child(prefab, "Reward");
        spawner.chapter3RewardObject.SetActive(false);
        GameObject go = Object.Instantiate(prefab, player.transform.position + Vector3.right * 2, Quaternion.identity);
        NetworkServer.Spawn(go);
        return go.GetComponent<SeedBossSpawner>();
    }

    // The player steps up to the boss: the boss comes in untouchable under the boss panel and letterbox; after its
    // entrance the panel closes, the hp bar shows it and the fight is on. Its death plays under the panel again, then the
    // encounter ends: the hp bar goes, the player is free to leave the arena, gets its sapphires and the reward is shown.
    [Fact]
    public void BossSpawnerRunsTheEncounterFromEntranceToReward()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var playerSpawner = player.GetComponent<PlayerSpawner>();
        int sapphires = playerSpawner.sapphireInRun;
        SeedBossSpawner spawner = BossSpawner(player);
        EngineLoop.Step();

        spawner.SpawnBoss(player.gameObject);
        EngineLoop.Step();
        UnitAvatar boss = spawner.bossObject;
        Assert.NotNull(boss);
        Assert.Equal(spawner.transform.position + Vector3.right * 3, boss.transform.position);
        Assert.True(Element<UI_BossPanel>().IsOpened);
        Assert.True(Element<UI_EventLetterBox>().IsOpened);
        Assert.False(boss.canBeTarget.IsTrue());
        Assert.False(spawner.bossAI.enabled);
        Assert.True(spawner.playerPrevent);

        Steps(50); // 0.5 s, the guard's 1.5 s entrance, 0.15 s
        Assert.False(Element<UI_BossPanel>().IsOpened);
        Assert.True(boss.canBeTarget.IsTrue());
        Assert.True(spawner.bossAI.enabled);
        UI_BossHPBar bar = Object.FindObjectOfType<UI_BossHPBar>();
        Assert.NotNull(bar);
        Assert.Equal(1f, bar.valueImage.fillAmount);
        Assert.True(spawner.hasPlayerPrevented);
        Assert.True(SaveManager.Current.GetBool("BossMet_Boss_LibraryGuard", false));

        boss.ApplyDamage(DamageInstance.GetDamage(player, "Test", boss.transform.position, -1L, 40, EDamageType.Slice));
        EngineLoop.Step();
        Assert.Equal(0.6f, bar.valueImage.fillAmount, 3);
        boss.ApplyDamage(DamageInstance.GetDamage(player, "Test", boss.transform.position, -1L, 500, EDamageType.Slice));
        EngineLoop.Step();
        Assert.True(Element<UI_BossPanel>().IsOpened);
        Assert.False(spawner.chapter3RewardObject.activeSelf);

        Steps(200);
        Assert.Equal(sapphires + spawner.sapphireRewardAmount, playerSpawner.sapphireInRun);
        Assert.True(boss == null || boss.IsDead);
        Assert.False(Element<UI_BossPanel>().IsOpened);
        Assert.False(Element<UI_EventLetterBox>().IsOpened);
        Assert.True(bar == null);
        Assert.False(spawner.playerPrevent);
        Assert.False(spawner.hasPlayerPrevented);
        Assert.True(spawner.chapter3RewardObject.activeSelf);
    }

    /// <summary>The chapter's end event as its floor holds it, at the origin, with its seed room named after the first
    /// floor: actors, rooms, effects.</summary>
    static Desert_EndEvent DesertEndEvent()
    {
        GameObject prefab = EngineLoop.CreatePrefab("Desert_EndEvent", typeof(NetworkIdentity), typeof(Desert_EndEvent));
        var endEvent = prefab.GetComponent<Desert_EndEvent>();
        endEvent.seedRoomName = "TheRabbittown";
        endEvent.cameraTarget = Child(prefab, "CameraTarget").transform;
        endEvent.seed = Child(prefab, "Seed").transform;
        endEvent.seedRoom = Child(prefab, "SeedRoom");
        endEvent.treeRoom = Child(prefab, "TreeRoom");
        endEvent.treeRoom.SetActive(false);
        endEvent.askard = Child(prefab, "Askard", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<Animator2D_SpriteRenderer>();
        endEvent.askardShadow = Child(prefab, "AskardShadow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        endEvent.askardCatchFxObj = Child(prefab, "Catch", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<Animator2D_SpriteRenderer>();
        endEvent.askardExplosionFxObj = Child(prefab, "Explosion", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<Animator2D_SpriteRenderer>();
        endEvent.askardCatchFxObj.gameObject.SetActive(false);
        endEvent.askardExplosionFxObj.gameObject.SetActive(false);
        endEvent.drainFxPrefab = EngineLoop.CreatePrefab("DrainFx", typeof(AskardExecutionFx)).GetComponent<AskardExecutionFx>();
        GameObject go = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        NetworkServer.Spawn(go);
        return go.GetComponent<Desert_EndEvent>();
    }

    // The chapter's end: once the players stand in the seed room past the event's line (not in its first 2 s), the
    // victory is set and the scenario plays for everyone: the chapter is marked cleared, the boss panel opens and the
    // players are snared, the seed drains them, the rooms flicker, Askard rises, and at the end every player dies.
    [Fact]
    public void DesertEndEventPlaysItsScenarioOnceThePlayersStandInTheSeedRoom()
    {
        PlayerAvatar player = StartOnFirstFloor();
        player.transform.position = new Vector3(3f, -2f, 0f);
        Desert_EndEvent endEvent = DesertEndEvent();
        Steps(60);
        Assert.Equal(0, endEvent.cutScenePhase);

        player.transform.position = new Vector3(3f, 2f, 0f);
        Steps(10);
        Assert.Equal(1, endEvent.cutScenePhase);
        Assert.Equal(2, DungeonManager.Instance.victoryType);
        Assert.True(SwitchManager.GetDestinySwitch("Chapter1Clear"));
        Assert.True(Element<UI_BossPanel>().IsOpened);
        Steps(40);
        Assert.True(player.isSnared);

        Steps(160);
        Assert.Equal(2, endEvent.cutScenePhase);
        Assert.NotNull(Object.FindObjectOfType<AskardExecutionFx>());
        Steps(100);
        Assert.Equal(3, endEvent.cutScenePhase);
        Assert.False(endEvent.askard.gameObject.activeSelf);
        Steps(100);
        Assert.True(endEvent.askard.gameObject.activeSelf);
        Assert.False(player.IsDead);

        Steps(500);
        Assert.True(player.IsDead);
        Assert.False(player.isSnared);
        Assert.False(Element<UI_BossPanel>().IsOpened);
    }

    static int Bosses() => Object.FindObjectsOfType<UnitAI_BossBasic>().Length;

    // The fight starts only with the whole party near the spawner (within 10 units), and only once: a later request
    // brings no second boss.
    [Fact]
    public void BossFightStartsOnlyWithThePartyNearAndOnlyOnce()
    {
        PlayerAvatar player = StartOnFirstFloor();
        SeedBossSpawner spawner = BossSpawner(player);
        player.transform.position = spawner.transform.position + new Vector3(-11f, 0f, 0f);
        EngineLoop.Step();
        spawner.SpawnBoss(player.gameObject);
        Steps(5);
        Assert.Equal(0, Bosses());
        Assert.False(Element<UI_BossPanel>().IsOpened);

        player.transform.position = spawner.transform.position + new Vector3(-9f, 0f, 0f);
        EngineLoop.Step();
        spawner.SpawnBoss(player.gameObject);
        Steps(5);
        spawner.SpawnBoss(player.gameObject);
        Steps(60);
        Assert.Equal(1, Bosses());
    }

    // The arena holds the player in while the fight runs; the fight is lost when every player has fallen: the hp bar
    // goes and the arena lets the fallen player go.
    [Fact]
    public void BossFightEndsWhenEveryPlayerHasFallen()
    {
        PlayerAvatar player = StartOnFirstFloor();
        SeedBossSpawner spawner = BossSpawner(player);
        EngineLoop.Step();
        spawner.SpawnBoss(player.gameObject);
        Steps(50);
        UI_BossHPBar bar = Object.FindObjectOfType<UI_BossHPBar>();
        Assert.NotNull(bar);
        float arenaLeft = spawner.transform.position.x + spawner.playerPreventArea_lb.x;
        for (int i = 0; i < 30; i++) player.TopdownRigidbody.Move(new Vector2(-0.5f, 0f), 0);
        Assert.InRange(player.transform.position.x, arenaLeft - 0.5f, arenaLeft + 0.5f);

        player.ForceDie();
        Steps(40);
        Assert.True(bar == null);
        Assert.False(spawner.hasPlayerPrevented);
        Assert.False(spawner.bossObject.IsDead);
        for (int i = 0; i < 4; i++) player.TopdownRigidbody.Move(new Vector2(-0.5f, 0f), 0);
        Assert.True(player.transform.position.x < arenaLeft - 1f);
    }

    // The hp bar marks each loss: a piece as wide as the lost part breaks off the bar, with the small effect for a loss
    // of 5% or less and the big one above that.
    [Fact]
    public void BossHpBarBreaksOffEachLossWithAnEffectByItsSize()
    {
        PlayerAvatar player = StartOnFirstFloor();
        SeedBossSpawner spawner = BossSpawner(player);
        UI_BossHPBar prefab = spawner.bossHpBarPrefab;
        prefab.valueImage.rectTransform.sizeDelta = new Vector2(200f, 10f);
        Animator2D_UI Fx(string name) => Child(prefab.gameObject, name, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(Animator2D_UI)).GetComponent<Animator2D_UI>();
        prefab.hpLostFx = Fx("Lost");
        prefab.hpLostBigFx = Fx("LostBig");
        prefab.hpLostFx.gameObject.SetActive(false);
        prefab.hpLostBigFx.gameObject.SetActive(false);
        prefab.hpLostBarFxPool = new[] { Child(prefab.gameObject, "Piece", typeof(RectTransform), typeof(UI_BossHPLostFx)).GetComponent<UI_BossHPLostFx>() };
        prefab.hpLostBarFxPool[0].gameObject.SetActive(false);
        EngineLoop.Step();
        spawner.SpawnBoss(player.gameObject);
        Steps(50);
        UI_BossHPBar bar = Object.FindObjectOfType<UI_BossHPBar>();
        UnitAvatar boss = spawner.bossObject;

        boss.ApplyDamage(DamageInstance.GetDamage(player, "Test", boss.transform.position, -1L, 4, EDamageType.Slice));
        EngineLoop.Step();
        Assert.True(bar.hpLostFx.gameObject.activeSelf);
        Assert.False(bar.hpLostBigFx.gameObject.activeSelf);
        Assert.True(bar.hpLostBarFxPool[0].gameObject.activeSelf);
        Assert.Equal(8f, bar.hpLostBarFxPool[0].rectTransform.sizeDelta.x, 3);

        Steps(20);
        boss.ApplyDamage(DamageInstance.GetDamage(player, "Test", boss.transform.position, -1L, 30, EDamageType.Slice));
        EngineLoop.Step();
        Assert.True(bar.hpLostBigFx.gameObject.activeSelf);
        Assert.Equal(60f, bar.hpLostBarFxPool[0].rectTransform.sizeDelta.x, 3);
    }

    // The library's boss (the armadillo met before) starts with the hp the armadillo kept: half its loss is taken off,
    // never below half.
    [Theory]
    [InlineData(100, 100f)]
    [InlineData(40, 70f)]
    [InlineData(0, 50f)]
    public void LibraryBossStartsWithTheHpTheArmadilloKept(int armadilloHp, float startingHp)
    {
        PlayerAvatar player = StartOnFirstFloor();
        SaveManager.CurrentRun.SetInt("ArmadilloHP", armadilloHp);
        SeedBossSpawner library = BossSpawner(player, typeof(LibraryBossSpawner));
        EngineLoop.Step();
        library.SpawnBoss(player.gameObject);
        Steps(5);
        Assert.Equal(100f, library.bossObject.MaxHp);
        Assert.Equal(startingHp, library.bossObject.hp, 3);
        Steps(50);
        Assert.Equal(startingHp, library.bossObject.hp, 3);
    }
}
