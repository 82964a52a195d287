using System.Collections.Generic;
using System.Linq;
using Mirror;
using Pathfinding;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static CombatTests;

// Enemy AI: a spawner brings enemies in when a player enters its area; their brain finds the hostile player,
// walks the A* path around walls and attacks once it sees its target; a boss spends its lives before it dies.
// UI: the manager finds panels by type and keeps the control stack of the opened panels; message boxes call
// back the caller's choice; system messages wait their turn.
[Collection("Engine")]
public class AIAndUITests : System.IDisposable
{
    // The options (and any save) go to the user's documents: each test gets a home of its own.
    readonly string home = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ai-ui-tests-" + System.Guid.NewGuid().ToString("N"));
    readonly string oldHome = System.Environment.GetEnvironmentVariable("HOME");

    public AIAndUITests()
    {
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(home, "Documents"));
        System.Environment.SetEnvironmentVariable("HOME", home);
        Application.persistentDataPath = home;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        System.Environment.SetEnvironmentVariable("HOME", oldHome);
        Application.streamingAssetsPath = null;
        try { System.IO.Directory.Delete(home, true); } catch (System.IO.IOException) { } // a background save may still be writing
    }

    /// <summary>The managers (combat, factions, options, UI with its HUD root), "Hero" and "Beast" hostile to
    /// each other, and the host started with a "Hero" player at the origin.</summary>
    internal static PlayerAvatar Arena()
    {
        EngineLoop.Reset();
        DamageInstance.Initialize();
        foreach (string name in new[] { "Hero", "Beast", "Villager" })
        {
            var faction = ScriptableObject.CreateInstance<Faction>();
            faction.name = name;
            Resources.Register("Faction/" + name, faction);
        }
        FactionDatabase.Initialize();
        Resources.Register("ParticleFx/Blood", EngineLoop.CreatePrefab("Blood", typeof(ParticleFx)));

        var managers = new GameObject("Managers");
        Child(managers, "CombatManager", typeof(CombatManager));
        Child(managers, "RuntimeFactionManager", typeof(RuntimeFactionManager));
        Child(managers, "OptionsBinding", typeof(OptionsBinding));
        GameObject ui = Child(managers, "UIManager", typeof(UIManager));
        Child(ui, "HUD", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(UIRoot))
            .GetComponent<UIRoot>().rootType = EUIObjectPoolingParent.HUD;
        // The UI manager prefab's pooled damage numbers and attack warnings.
        var pooling = (List<UI_ObjectPoolable>)typeof(UIManager).GetField("poolingPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(ui.GetComponent<UIManager>());
        pooling.Add(EngineLoop.CreatePrefab("DamageParticle", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(UI_DamageParticle)).GetComponent<UI_DamageParticle>());
        GameObject warningPrefab = EngineLoop.CreatePrefab("AttackLine", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_AOEWarning_MeleeAttackLine));
        var warning = warningPrefab.GetComponent<UI_AOEWarning_MeleeAttackLine>();
        Image Line(string name) => Child(warningPrefab, name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        (warning.leftLineImage, warning.leftLineImage_Sub, warning.rightLineImage, warning.rightLineImage_Sub) = (Line("L"), Line("LS"), Line("R"), Line("RS"));
        pooling.Add(warning);

        GameObject player = EngineLoop.CreatePrefab("Player", typeof(NetworkIdentity), typeof(PlayerAvatar), typeof(TopdownActorRenderingMetadata));
        player.GetComponent<TopdownActorRenderingMetadata>().body = Child(player, "Body").transform;
        player.GetComponent<TopdownActorRenderingMetadata>().createCustomShadow = true;
        player.GetComponent<PlayerAvatar>().faction = "Hero";
        Hitbox(player, player.GetComponent<PlayerAvatar>());
        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        network.playerPrefab = player;
        network.StartHost();
        EngineLoop.Step();

        var relation = ScriptableObject.CreateInstance<FactionRelationEntity>();
        Faction hero = FactionDatabase.FindFactionByName("Hero"), beast = FactionDatabase.FindFactionByName("Beast");
        relation.metadata.Add(new FactionRelationEntity.RelationMetadata(hero, beast, 0));
        relation.metadata.Add(new FactionRelationEntity.RelationMetadata(beast, hero, 0));
        RuntimeFactionManager.Instance.CreateNewRelation(relation);
        var local = NetworkClient.localPlayer.GetComponent<PlayerAvatar>();
        CombatManager.Instance.SetCurrentPlayer(local);
        return local;
    }

    internal static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (System.Type type in components) go.AddComponent(type);
        return go;
    }

    internal static void Hitbox(GameObject unit, UnitAvatar avatar)
    {
        GameObject hitbox = Child(unit, "Hitbox", typeof(CircleCollider2D), typeof(Hitbox));
        hitbox.layer = LayerMask.NameToLayer("TopdownWorld_1F");
        hitbox.GetComponent<Hitbox>().combatBehaviour = avatar;
    }

    static Animator2D_Basic Animator(GameObject go)
    {
        go.AddComponent<SpriteRenderer>();
        return go.AddComponent<Animator2D_SpriteRenderer>();
    }

    /// <summary>A wall tile collider (the box from min to max) and the A* grid over the arena scanned around it.</summary>
    static void Walls(Vector2 min, Vector2 max)
    {
        GameObject wall = new GameObject("Wall", typeof(BoxCollider2D));
        wall.layer = LayerMask.NameToLayer("Tile");
        wall.transform.position = (min + max) / 2f;
        wall.GetComponent<BoxCollider2D>().size = max - min;
        var astar = new GameObject("A*").AddComponent<AstarPath>();
        var grid = (GridGraph)astar.graphs[0];
        grid.center = Vector3.zero;
        grid.SetDimensions(40, 40, 0.5f);
        grid.Scan();
    }

    /// <summary>A unit as its prefab is made, with the components given: movement body and collider, rendering
    /// metadata with a body and animator, a hitbox; in "Beast". Unit spawns a copy on the server at the position.</summary>
    static GameObject Unit(string name, Vector2 position, params System.Type[] components)
    {
        GameObject go = Object.Instantiate(UnitPrefab(name, components), position, Quaternion.identity);
        NetworkServer.Spawn(go);
        return go;
    }

    static GameObject UnitPrefab(string name, params System.Type[] components)
    {
        var types = new List<System.Type> { typeof(NetworkIdentity), typeof(NetworkTransformReliable), typeof(TopdownRigidbody), typeof(CircleCollider2D), typeof(TopdownActorRenderingMetadata) };
        types.AddRange(components);
        GameObject prefab = EngineLoop.CreatePrefab(name, types.ToArray());
        prefab.GetComponent<CircleCollider2D>().radius = 0.4f;
        var actor = prefab.GetComponent<TopdownActorRenderingMetadata>();
        actor.body = Child(prefab, "Body").transform;
        actor.createCustomShadow = true;
        actor.animator = Animator(actor.body.gameObject);
        var unit = prefab.GetComponent<UnitAvatar>();
        unit.faction = "Beast";
        unit.maxHp = 100;
        Hitbox(prefab, unit);
        return prefab;
    }

    /// <summary>The golem cow as its prefab is made: the unit with its unlit animator and charge attack, its brain
    /// with a seeker.</summary>
    static GameObject GolemCowPrefab()
    {
        GameObject prefab = UnitPrefab("GolemCow", typeof(Unit_GolemCow), typeof(Seeker), typeof(UnitAI_GolemCow));
        var cow = prefab.GetComponent<Unit_GolemCow>();
        cow.unlitAnimator = Animator(Child(prefab, "Unlit"));
        var charge = ScriptableObject.CreateInstance<NewWeaponFireData_MeleeAttack>();
        charge.projectilePrefab = EngineLoop.CreatePrefab("Charge", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));
        cow.chargedFireData = charge;
        prefab.GetComponent<UnitAI_GolemCow>().sightRadius = 10f;
        return prefab;
    }

    /// <summary>A wave: count units of the prefab (in "Beast") at the spawner's offset.</summary>
    static MonsterSpawnPhase Wave(SpawnPhaseClearType clearType, GameObject unitPrefab, int count, Vector2 offset)
    {
        var entity = ScriptableObject.CreateInstance<AvatarSpawnEntity>();
        entity.spawnTargets = new[] { unitPrefab.GetComponent<UnitAvatar>() };
        entity.faction = FactionDatabase.FindFactionByName("Beast");
        var phase = new MonsterSpawnPhase { clearType = clearType };
        phase.spawnDatas.Add(new MonsterSpawnData(entity, count, offset, 0, EMonsterType.Normal));
        return phase;
    }

    /// <summary>A spawner at the origin whose detect and prevent areas span 9 units each way, spawned by the server.</summary>
    static CommonEnemySpawner Spawner(params MonsterSpawnPhase[] phases)
    {
        GameObject prefab = EngineLoop.CreatePrefab("Spawner", typeof(NetworkIdentity), typeof(CommonEnemySpawner));
        var spawner = prefab.GetComponent<CommonEnemySpawner>();
        spawner.useDetectArea = true;
        spawner.detectArea_lb = spawner.playerPreventArea_lb = new Vector2(-9, -9);
        spawner.detectArea_rt = spawner.playerPreventArea_rt = new Vector2(9, 9);
        spawner.spawnDatasByPhase.AddRange(phases);
        GameObject go = Object.Instantiate(prefab);
        NetworkServer.Spawn(go);
        return go.GetComponent<CommonEnemySpawner>();
    }

    // The player stands in the spawner's area: the golem cow it brings in beyond a wall finds the player, follows the
    // A* path round the wall (never through it) and, once it sees the player, starts its charge with its warning.
    [Fact]
    public void SpawnedEnemyWalksAroundTheWallToItsTargetAndAttacks()
    {
        PlayerAvatar player = Arena();
        Walls(new Vector2(2.5f, -3f), new Vector2(3.5f, 3f));

        Spawner(Wave(SpawnPhaseClearType.CLEAR, GolemCowPrefab(), 1, new Vector2(6, 0)));

        Unit_GolemCow cow = null;
        bool crossedWall = false, wentAround = false;
        for (int frame = 0; frame < 600 && !(cow && cow.IsAttacking); frame++)
        {
            EngineLoop.Step();
            cow ??= Object.FindObjectOfType<Unit_GolemCow>();
            if (!cow) continue;
            Vector2 p = cow.transform.position;
            if (p.x > 2.2f && p.x < 3.8f && Mathf.Abs(p.y) < 3f) crossedWall = true;
            if (Mathf.Abs(p.y) > 3f) wentAround = true;
        }

        Assert.NotNull(cow);
        var ai = cow.GetComponent<UnitAI_GolemCow>();
        Assert.Same(player, ai.CurrentTarget);
        Assert.True(cow.IsAttacking);
        Assert.Single(Object.FindObjectsOfType<UI_AOEWarning_MeleeAttackLine>());
        Assert.True(wentAround);
        Assert.False(crossedWall);
        Assert.True(cow.transform.position.x < 3.5f);
    }

    [Fact]
    public void BossLosesASpareLifeAtZeroHpInsteadOfDying()
    {
        PlayerAvatar player = Arena();
        GameObject mole = Unit("MoleChieftain", new Vector2(2, 0), typeof(Unit_MoleChieftain), typeof(UnitAI_MoleChieftain));
        var ai = mole.GetComponent<UnitAI_MoleChieftain>();
        var boss = mole.GetComponent<UnitAvatar>();
        int begun = 0;
        ai.ActivateDramaticDie(new GameObject("Arena").AddComponent<BossEnvironment>(), () => begun++, null);
        EngineLoop.Step();

        // The mole's one spare life: emptied, it keeps 1 hp under life invincibility and leaves the fight.
        Assert.Equal(EApplyDamageResult.Success, boss.ApplyDamage(Hit(player, boss, 500)));
        Assert.False(boss.IsDead);
        Assert.Equal(1f, boss.hp);
        Assert.Equal(0, ai.CurrentLife);
        Assert.True(ai.IsLifeDecreased);
        Assert.False(ai.IsDramaticDying);
        Assert.Equal(0, begun);
        Assert.False(boss.canBeTarget.IsTrue());
        Assert.Equal(EApplyDamageResult.Fail_Absolute, boss.ApplyDamage(Hit(player, boss, 10)));

        // Its brain brings it back healed and vulnerable, now on its last life.
        for (int i = 0; i < 120 && !boss.canBeTarget.IsTrue(); i++) EngineLoop.Step(0.05f);
        Assert.True(boss.canBeTarget.IsTrue());
        Assert.False(boss.IsLifeInvincibleApplied);
        Assert.Equal(100f, boss.hp);
    }

    [Fact]
    public void BossOnItsLastLifeDiesOnlyWhenItsDramaticDeathHasPlayed()
    {
        PlayerAvatar player = Arena();
        GameObject guard = Unit("LibraryGuard", new Vector2(2, 0), typeof(Unit_LibraryGuard), typeof(UnitAI_LibraryGuard));
        var ai = guard.GetComponent<UnitAI_LibraryGuard>();
        var boss = guard.GetComponent<UnitAvatar>();
        int begun = 0, ended = 0;
        ai.ActivateDramaticDie(new GameObject("Arena").AddComponent<BossEnvironment>(), () => begun++, () => ended++);
        EngineLoop.Step();

        boss.ApplyDamage(Hit(player, boss, 500));
        Assert.True(ai.IsDramaticDying);
        Assert.Equal(1, begun);
        Assert.False(boss.IsDead);
        Assert.Equal(1f, boss.hp);
        Assert.False(boss.canBeTarget.IsTrue());
        Assert.Equal(EApplyDamageResult.Fail_Absolute, boss.ApplyDamage(Hit(player, boss, 10)));

        for (int i = 0; i < 50; i++) EngineLoop.Step(0.05f);
        Assert.False(boss.IsDead);
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.05f);
        Assert.True(boss.IsDead);
        Assert.Equal(0, ended);
        for (int i = 0; i < 30; i++) EngineLoop.Step(0.05f);
        Assert.Equal(1, ended);
        ai.SkipDramaticDie();
        Assert.Equal(1, ended);
        Assert.Equal(1, begun);
    }

    // A spawner's battle starts when a player enters its area; a wave that may leave a few (FEWREMAINING) lets the
    // next one in once two or fewer stand; the last wave must be cleared, and clearing it ends the battle once.
    [Fact]
    public void SpawnerSendsTheNextWaveWhenTheCurrentOneIsBeaten()
    {
        PlayerAvatar player = Arena();
        player.transform.position = new Vector3(-20, 0);
        GameObject slime = UnitPrefab("Slime", typeof(UnitAvatar));
        CommonEnemySpawner spawner = Spawner(Wave(SpawnPhaseClearType.FEWREMAINING, slime, 3, new Vector2(4, 0)),
            Wave(SpawnPhaseClearType.FEWREMAINING, slime, 2, new Vector2(-4, 0)));
        int starts = 0, waves = 0, clears = 0;
        spawner.OnStart += () => starts++;
        spawner.OnNextPhase += () => waves++;
        spawner.OnClear += () => clears++;

        for (int i = 0; i < 60; i++) EngineLoop.Step(0.05f);
        Assert.Empty(Object.FindObjectsOfType<UnitAvatar>().Where(u => !(u is PlayerAvatar)));
        player.transform.position = Vector3.zero;
        for (int i = 0; i < 30; i++) EngineLoop.Step(0.05f);
        List<UnitAvatar> wave = Object.FindObjectsOfType<UnitAvatar>().Where(u => !(u is PlayerAvatar)).ToList();
        Assert.Equal(1, starts);
        Assert.Equal(3, wave.Count);

        wave[0].ForceDie();
        for (int i = 0; i < 60; i++) EngineLoop.Step(0.05f);
        Assert.Equal(1, waves);
        List<UnitAvatar> alive = Object.FindObjectsOfType<UnitAvatar>().Where(u => !(u is PlayerAvatar) && !u.IsDead).ToList();
        Assert.Equal(4, alive.Count);

        // Two may not remain of the last wave: everyone must fall.
        foreach (UnitAvatar unit in alive.Take(3)) unit.ForceDie();
        for (int i = 0; i < 30; i++) EngineLoop.Step(0.05f);
        Assert.Equal(0, clears);
        alive[3].ForceDie();
        for (int i = 0; i < 30; i++) EngineLoop.Step(0.05f);
        Assert.Equal(1, clears);
        Assert.True(spawner.isMapElementUsed);
        Assert.Equal(1, starts);
    }

    // Whom a brain takes as its target: a hostile in sight (and fights it), but not one out of sight, invulnerable,
    // untargetable or dead; a friend turns to a player only inside its shorter friend sight, without fighting.
    [Theory]
    [InlineData("Beast", 3f, "", true, true)]
    [InlineData("Beast", 5f, "", false, false)]
    [InlineData("Beast", 3f, "invulnerable", false, false)]
    [InlineData("Beast", 3f, "untargetable", false, false)]
    [InlineData("Beast", 3f, "dead", false, false)]
    [InlineData("Hero", 3f, "", true, false)]
    [InlineData("Hero", 4.2f, "", false, false)]
    public void BrainTargetsWhatItSees(string faction, float distance, string state, bool targets, bool fights)
    {
        PlayerAvatar player = Arena();
        switch (state)
        {
            case "invulnerable": player.StartInvulnerable(); break;
            case "untargetable": player.NetworkcanBeTarget--; break;
            case "dead": player.ForceDie(); break;
        }
        GameObject go = Unit("Brain", new Vector2(distance, 0), typeof(UnitAvatar), typeof(UnitAI_NewBasic));
        go.GetComponent<UnitAvatar>().faction = faction;
        for (int i = 0; i < 5; i++) EngineLoop.Step();

        var ai = go.GetComponent<UnitAI_NewBasic>();
        Assert.Equal(targets ? player : null, ai.CurrentTarget);
        Assert.Equal(fights, go.GetComponent<UnitAvatar>().IsInBattle);
    }

    // A neutral (rational) unit that is hit holds the attacker's faction as a temporary enemy and turns on the attacker.
    [Fact]
    public void HitNeutralTurnsOnItsAttacker()
    {
        PlayerAvatar player = Arena();
        GameObject go = Unit("Villager", new Vector2(3, 0), typeof(UnitAvatar), typeof(UnitAI_NewBasic));
        var villager = go.GetComponent<UnitAvatar>();
        villager.faction = "Villager";
        villager.ChangeAttackableTargetSelector(EPersonality.Rational);
        var ai = go.GetComponent<UnitAI_NewBasic>();
        for (int i = 0; i < 5; i++) EngineLoop.Step();
        Assert.NotEqual(ERelationBehaviour.Hostile, ai.GetRelation(player));
        Assert.False(villager.IsInBattle);

        villager.ApplyDamage(Hit(player, villager, 10));
        for (int i = 0; i < 5; i++) EngineLoop.Step();
        Assert.Equal(ERelationBehaviour.Hostile, ai.GetRelation(player));
        Assert.Same(player, ai.CurrentTarget);
        Assert.True(villager.IsInBattle);
    }

    // A follower with no path to its far leader (no seeker here) stands, then warps to a free spot beside the leader.
    [Fact]
    public void FollowerWithoutAPathWarpsToItsLeader()
    {
        PlayerAvatar player = Arena();
        GameObject go = Unit("Bat", new Vector2(6, 0), typeof(UnitAvatar), typeof(UnitAI_NewBasic));
        var bat = go.GetComponent<UnitAvatar>();
        bat.faction = "Hero";
        bat.SetLeader(player);

        for (int i = 0; i < 10; i++) EngineLoop.Step(0.1f);
        Assert.Equal(6f, bat.transform.position.x, 3);
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.1f);
        float distance = Vector2.Distance(bat.transform.position, player.transform.position);
        Assert.InRange(distance, 0.1f, 1.5f);
    }

    /// <summary>The options and the UI manager with its HUD root holding, closed as in the scene, the options panel
    /// (with its key bindings), the message box holder and its yes/no box, the pause panel and the system message
    /// bar; the manager's cancel action is bound to a key.</summary>
    UIManager Screen(InputActionAsset actions)
    {
        EngineLoop.Reset();
        string folder = System.IO.Path.Combine(home, "StreamingAssets");
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, "Localization"));
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "Localization", "en-US.json"), "{ \"UI_Options_ResetKeybindings\": \"Reset all keys?\" }");
        Application.streamingAssetsPath = folder;
        var managers = new GameObject("Managers");
        managers.SetActive(false);
        Child(managers, "Localization", typeof(InitializeLocalization));
        Child(managers, "GameTimeManager", typeof(GameTimeManager));
        Child(managers, "OptionsBinding", typeof(OptionsBinding)).GetComponent<OptionsBinding>().actionAsset = actions;
        GameObject ui = Child(managers, "UIManager", typeof(UIManager));
        GameObject hud = Child(ui, "HUD", typeof(RectTransform), typeof(Canvas), typeof(UIRoot));
        hud.GetComponent<UIRoot>().rootType = EUIObjectPoolingParent.HUD;

        Panel<UI_OptionsPanel>(hud, typeof(UI_Tab)).GetComponent<UI_OptionsPanel>().actions = actions;
        Panel<UI_MessageBoxHolder>(hud);
        GameObject yesNo = Panel<UI_MessageBox_YesNo>(hud);
        var box = yesNo.GetComponent<UI_MessageBox_YesNo>();
        box.text = Text(yesNo);
        box.yesButton = Child(yesNo, "Yes", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        box.noButton = Child(yesNo, "No", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        GameObject pauseObject = Panel<UI_PausePanel>(hud, typeof(Animator));
        var pause = pauseObject.GetComponent<UI_PausePanel>();
        pause.animator = pauseObject.GetComponent<Animator>();
        pause.starImage = Child(pauseObject, "Star", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        pause.multiplayerButton = Child(pauseObject, "Multiplayer");
        pause.giveupButton = Child(pauseObject, "Giveup");
        GameObject bar = Panel<UI_SystemMessage>(hud);
        bar.GetComponent<UI_SystemMessage>().messageText = Text(bar);
        typeof(UIManager).GetField("cancelAction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(ui.GetComponent<UIManager>(), InputActionReference.Create(new InputAction("Cancel", "<Keyboard>/quote")));
        managers.SetActive(true);
        EngineLoop.Step();
        return ui.GetComponent<UIManager>();
    }

    static TMPro.TextMeshProUGUI Text(GameObject parent)
    {
        return Child(parent, "Text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
    }

    static GameObject Panel<T>(GameObject root, params System.Type[] more) where T : UIBase
    {
        var types = new List<System.Type> { typeof(RectTransform), typeof(CanvasGroup) };
        types.AddRange(more);
        types.Add(typeof(T));
        GameObject go = Child(root, typeof(T).Name);
        go.SetActive(false);
        foreach (System.Type type in types) go.AddComponent(type);
        var panel = go.GetComponent<T>();
        panel.hasControl = !(panel is UI_MessageBoxHolder || panel is UI_SystemMessage);
        if (panel is UI_OptionsPanel options) options.tab = go.GetComponent<UI_Tab>();
        return go;
    }

    static InputActionAsset KeyBindings()
    {
        var actions = ScriptableObject.CreateInstance<InputActionAsset>();
        actions.AddActionMap("Player").AddAction("Dash", "<Keyboard>/space");
        actions.LoadBindingOverridesFromJson("{\"bindings\":[{\"action\":\"Player/Dash\",\"index\":0,\"path\":\"<Keyboard>/shift\"}]}");
        return actions;
    }

    [Fact]
    public void OpenedPanelsStackAndTheMessageBoxAnswersItsCaller()
    {
        InputActionAsset actions = KeyBindings();
        UIManager ui = Screen(actions);
        var options = ui.GetElement<UI_OptionsPanel>();
        Assert.NotNull(options);
        Assert.False(options.IsOpened);

        options.Open();
        Assert.Single(ui.AllControlStack);
        Assert.True(options.IsControlEnabled);

        // Resetting the key bindings asks first: the yes/no box stacks over the panel and takes the control.
        options.ResetKeybindings();
        var box = ui.GetElement<UI_MessageBox_YesNo>();
        Assert.True(box.IsOpened);
        Assert.Equal("Reset all keys?", box.text.text);
        Assert.Equal(2, ui.AllControlStack.Count);
        Assert.Same(box, ui.CurrentControlStack[0]);
        Assert.True(box.IsControlEnabled);
        Assert.False(options.IsControlEnabled);
        Assert.Equal(2, ui.doingUIThingValue);

        box.noButton.OnSubmit(null);
        Assert.False(box.IsOpened);
        Assert.Single(ui.AllControlStack);
        Assert.True(options.IsControlEnabled);
        Assert.Contains("shift", actions.SaveBindingOverridesAsJson());

        options.ResetKeybindings();
        box.yesButton.OnSubmit(null);
        Assert.False(box.IsOpened);
        Assert.True(options.IsControlEnabled);
        Assert.DoesNotContain("shift", actions.SaveBindingOverridesAsJson());
        Assert.Equal("", OptionsBinding.Instance.Options.GetString("KeyRebinds"));

        options.Close();
        Assert.Empty(ui.AllControlStack);
        Assert.Equal(0, ui.doingUIThingValue);
        Assert.Equal(actions.SaveBindingOverridesAsJson(), OptionsBinding.Instance.Options.GetString("KeyRebinds"));
    }

    // An answer may ask the next question in the same box (a miracle is picked after the warning that the bag is
    // full): the next question shows and is answered in turn.
    [Fact]
    public void AnswerCanAskTheNextQuestion()
    {
        UIManager ui = Screen(KeyBindings());
        var holder = ui.GetElement<UI_MessageBoxHolder>();
        bool picked = false;
        holder.OpenYesNo("The bag is full. Pick anyway?", () => holder.OpenYesNo("Take the miracle?", () => picked = true));
        var box = ui.GetElement<UI_MessageBox_YesNo>();

        box.yesButton.OnSubmit(null);
        Assert.True(box.IsOpened);
        Assert.Equal("Take the miracle?", box.text.text);
        Assert.Single(ui.AllControlStack);
        Assert.False(picked);
        box.yesButton.OnSubmit(null);
        Assert.True(picked);
        Assert.False(box.IsOpened);
        Assert.Empty(ui.AllControlStack);
    }

    // Messages opened while one shows wait their turn, a text showing or waiting is not repeated.
    [Fact]
    public void SystemMessagesWaitTheirTurn()
    {
        UIManager ui = Screen(KeyBindings());
        var bar = ui.GetElement<UI_SystemMessage>();
        bar.Open("Not enough money", 1f);
        bar.Open("Quest cleared", 1f);
        bar.Open("Not enough money", 1f);
        Assert.Equal("Not enough money", bar.CurrentMessage);

        for (int i = 0; i < 6; i++) EngineLoop.Step(0.2f);
        Assert.True(bar.IsOpened);
        Assert.Equal("Quest cleared", bar.CurrentMessage);
        for (int i = 0; i < 6; i++) EngineLoop.Step(0.2f);
        Assert.False(bar.IsOpened);

        // One not queued replaces the one showing and those waiting; the bar runs on real time, also while paused.
        Time.timeScale = 0f;
        bar.Open("Saved", 1f);
        bar.Open("Loaded", 1f);
        bar.Open("Cannot use that now", 1f, false);
        Assert.Equal("Cannot use that now", bar.CurrentMessage);
        for (int i = 0; i < 6; i++) EngineLoop.Step(0.2f);
        Assert.False(bar.IsOpened);
    }

    static void PressCancel()
    {
        Keyboard.current.quoteKey.SetPressed(true);
        EngineLoop.Step();
        Keyboard.current.quoteKey.SetPressed(false);
        EngineLoop.Step();
    }

    // Cancel closes the most recent UI of the top group that lets itself be closed so; with no UI open it opens the
    // pause panel (which stops game time), unless a cut scene forbids it.
    [Fact]
    public void CancelClosesTheTopPanelOrOpensThePause()
    {
        UIManager ui = Screen(KeyBindings());
        var options = ui.GetElement<UI_OptionsPanel>();
        var pause = ui.GetElement<UI_PausePanel>();
        options.Open();
        options.ResetKeybindings();
        var box = ui.GetElement<UI_MessageBox_YesNo>();

        box.canCloseControlWithESC = false;
        PressCancel();
        Assert.True(box.IsOpened);
        box.canCloseControlWithESC = true;
        PressCancel();
        Assert.False(box.IsOpened);
        Assert.True(options.IsControlEnabled);
        PressCancel();
        Assert.False(options.IsOpened);
        Assert.False(pause.IsOpened);

        PressCancel();
        Assert.True(pause.IsOpened);
        Assert.Equal(0f, Time.timeScale);
        pause.Close();
        Assert.Equal(1f, Time.timeScale);
        ui.SetAllowPausePanelOpening(false);
        PressCancel();
        Assert.False(pause.IsOpened);
    }
}
