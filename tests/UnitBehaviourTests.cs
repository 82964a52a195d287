using System.Collections.Generic;
using Mirror;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static AIAndUITests;
using static CombatTests;

// Enemy units with rules of their own, spawned on the host and run by their brains on the engine clock: ranged units
// that throw only in range and sight or keep their distance, a bomb demon that explodes instead of dying, a totem's
// timed volleys, a doctor healing the most hurt ally, a huge skeleton choosing its attack, a knight demon's swing and
// the lizard demon's dash.
[Collection("Engine")]
public class UnitBehaviourTests : System.IDisposable
{
    // The options go to the user's documents: each test gets a home of its own.
    readonly string home = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unit-tests-" + System.Guid.NewGuid().ToString("N"));
    readonly string oldHome = System.Environment.GetEnvironmentVariable("HOME");

    public UnitBehaviourTests()
    {
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(home, "Documents"));
        System.Environment.SetEnvironmentVariable("HOME", home);
        Application.persistentDataPath = home;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        System.Environment.SetEnvironmentVariable("HOME", oldHome);
        try { System.IO.Directory.Delete(home, true); } catch (System.IO.IOException) { }
    }

    /// <summary>The combat and faction managers, "Hero" and "Beast" hostile, and the host started with a "Hero"
    /// player at the origin.</summary>
    static PlayerAvatar Arena()
    {
        PlayerAvatar local = AIAndUITests.Arena();
        var pooling = (List<UI_ObjectPoolable>)typeof(UIManager).GetField("poolingPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(UIManager.Instance);
        var circle = EngineLoop.CreatePrefab("Circle", typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(Animator2D_UI), typeof(UI_AOEWarning_Circle)).GetComponent<UI_AOEWarning_Circle>();
        (circle.animator, circle.areaImage) = (circle.GetComponent<Animator2D_UI>(), circle.GetComponent<Image>());
        pooling.Add(circle);
        pooling.Add(EngineLoop.CreatePrefab("Line", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_AOEWarning_RangeAttackLine)).GetComponent<UI_AOEWarning_RangeAttackLine>());
        return local;
    }

    /// <summary>A unit prefab as the game makes it (movement body, rendering metadata with an animator, hitbox, the
    /// unit and its brain with a seeker, in "Beast"), set up by setup, then a live copy spawned at the position.</summary>
    static GameObject Unit<TUnit, TAI>(Vector2 position, System.Action<GameObject> setup = null) where TUnit : UnitAvatar where TAI : UnitAI_NewBasic
    {
        GameObject prefab = EngineLoop.CreatePrefab(typeof(TUnit).Name, typeof(NetworkIdentity), typeof(NetworkTransformReliable), typeof(TopdownRigidbody),
            typeof(CircleCollider2D), typeof(TopdownActorRenderingMetadata), typeof(TUnit), typeof(Seeker), typeof(TAI));
        prefab.GetComponent<CircleCollider2D>().radius = 0.4f;
        var actor = prefab.GetComponent<TopdownActorRenderingMetadata>();
        actor.body = Child(prefab, "Body").transform;
        actor.createCustomShadow = true;
        actor.body.gameObject.AddComponent<SpriteRenderer>();
        actor.animator = actor.body.gameObject.AddComponent<Animator2D_SpriteRenderer>();
        var unit = prefab.GetComponent<UnitAvatar>();
        unit.faction = "Beast";
        unit.maxHp = 100;
        Hitbox(prefab, unit);
        prefab.GetComponent<TAI>().sightRadius = 30f;
        setup?.Invoke(prefab);
        GameObject go = Object.Instantiate(prefab, position, Quaternion.identity);
        NetworkServer.Spawn(go);
        return go;
    }

    /// <summary>A wall tile 1 wide and 6 high standing at x.</summary>
    static void Wall(float x)
    {
        GameObject tile = new GameObject("Wall", typeof(BoxCollider2D));
        tile.layer = LayerMask.NameToLayer("Tile");
        tile.transform.position = new Vector3(x, 0);
        tile.GetComponent<BoxCollider2D>().size = new Vector2(1f, 6f);
    }

    // A grenadier stops and throws at a target within its throwing range and in sight; one farther off it walks
    // toward, one behind a wall it does not throw at.
    [Theory]
    [InlineData(4f, false, true)]
    [InlineData(9f, false, false)]
    [InlineData(4f, true, false)]
    public void GrenadierThrowsOnlyAtATargetInRangeAndInSight(float distance, bool wall, bool throws)
    {
        Arena();
        if (wall) Wall(distance / 2f);
        GameObject go = Unit<Unit_Grenadier, UnitAI_Grenadier>(new Vector2(distance, 0), p => p.GetComponent<Unit_Grenadier>().showAttackWarning = false);
        var grenadier = go.GetComponent<Unit_Grenadier>();
        go.GetComponent<UnitAI_Grenadier>().tryAttackTimer.Ratio = 1f;

        for (int i = 0; i < 10 && !grenadier.IsAttacking; i++) EngineLoop.Step(0.05f);

        Assert.Equal(throws, grenadier.IsAttacking);
        if (throws) Assert.Equal(EMonsterAttackPhase.Ready, grenadier.attackPhase);
        else if (!wall) Assert.True(go.transform.position.x < distance - 0.1f);
    }

    // A lethal hit does not kill a bomb demon: it keeps a sliver of hp, becomes invulnerable and untargetable, slows
    // down and shows its blast area; its explosion animation then blows it up, hurting the player next to it.
    [Fact]
    public void LethalHitMakesTheBombDemonExplodeInsteadOfDying()
    {
        PlayerAvatar player = Arena();
        GameObject camera = new GameObject("GameCamera", typeof(Camera), typeof(TargetTracker));
        camera.AddComponent<GameCamera>().targetTracker = camera.GetComponent<TargetTracker>();
        GameObject go = Unit<Unit_BombDemon, UnitAI_BombDemon>(new Vector2(1, 0), p =>
        {
            p.GetComponent<TopdownActorRenderingMetadata>().animator.animationSet = ExplodeAnimation();
            p.GetComponent<UnitAvatar>().attack = 10;
        });
        var bomb = go.GetComponent<Unit_BombDemon>();
        EngineLoop.Step();

        float speed = bomb.moveSpeedMultiplier;
        bomb.ApplyDamage(Hit(player, bomb, 500));
        Assert.True(bomb.IsExploding);
        Assert.False(bomb.IsDead);
        Assert.True(bomb.hp > 0f);
        Assert.True(bomb.IsInvulnerable);
        Assert.False(bomb.canBeTarget.IsTrue());
        Assert.Equal(speed * 0.5f, bomb.moveSpeedMultiplier);
        Assert.Single(Object.FindObjectsOfType<UI_AOEWarning_Circle>());
        Assert.Equal(player.maxHp, player.hp);

        for (int i = 0; i < 10 && !bomb.IsDead; i++) EngineLoop.Step(0.05f);
        Assert.True(bomb.IsDead);
        Assert.True(player.hp < player.maxHp);
    }

    /// <summary>The bomb demon's explosion states, one frame each; the last calls Explode.</summary>
    static AnimationSet ExplodeAnimation()
    {
        var set = ScriptableObject.CreateInstance<AnimationSet>();
        foreach (string state in new[] { "IDLE", "EXPLODE", "EXPLODE_PHASE1", "EXPLODE_PHASE2" })
            set.sprites.Add(new AnimationSet.StateInfo { state = state, repeat = state == "IDLE" });
        var explode = new AnimationSet.StateInfo.Event { componentName = nameof(Unit_BombDemon), methodName = nameof(Unit_BombDemon.Explode) };
        set.sprites[3].frameEvents.Add(new AnimationSet.StateInfo.FrameEvent { events = { explode } });
        return set;
    }

    // A bomb demon starts tracking a target that comes within five units, or that hits it from afar; ten seconds
    // of tracking later it sets itself off.
    [Theory]
    [InlineData(3f, false)]
    [InlineData(20f, true)]
    public void TrackingBombDemonExplodesAfterTenSeconds(float distance, bool hit)
    {
        PlayerAvatar player = Arena();
        GameObject go = Unit<Unit_BombDemon, UnitAI_BombDemon>(new Vector2(distance, 0));
        var bomb = go.GetComponent<Unit_BombDemon>();
        EngineLoop.Step();
        if (hit) bomb.ApplyDamage(Hit(player, bomb, 10));

        for (int i = 0; i < 180; i++) EngineLoop.Step(0.05f);
        Assert.False(bomb.IsExploding);
        for (int i = 0; i < 40 && !bomb.IsExploding; i++) EngineLoop.Step(0.05f);
        Assert.True(bomb.IsExploding);
        Assert.False(bomb.IsDead);
    }

    // An oink totem holds its fire for its first delay, then sends a flame each way round it after its warning
    // lines; when it dies its flames go with it.
    [Fact]
    public void OinkTotemFiresItsFlamesRoundItselfAfterItsFirstDelayAndTakesThemAlongInDeath()
    {
        Arena();
        GameObject go = Unit<Unit_OinkTotem, UnitAI_OinkTotem>(new Vector2(3, 0), p =>
        {
            var prefabTotem = p.GetComponent<Unit_OinkTotem>();
            prefabTotem.firePoint = Child(p, "FirePoint").transform;
            prefabTotem.bulletPrefab = EngineLoop.CreatePrefab("Flame", typeof(NetworkIdentity), typeof(Bullet), typeof(BulletMoveModule_UniformVector2), typeof(BulletDestroyModule), typeof(CircleCollider2D));
            var flame = prefabTotem.bulletPrefab.GetComponent<Bullet>();
            flame.MoveModule = flame.GetComponent<BulletMoveModule_UniformVector2>();
            flame.DestroyModule = flame.GetComponent<BulletDestroyModule>();
            flame.attackingCollider = flame.GetComponent<CircleCollider2D>();
            p.GetComponent<UnitAI_OinkTotem>().tryAttackTimer.time = 0.01f;
        });
        var totem = go.GetComponent<Unit_OinkTotem>();

        for (int i = 0; i < 75; i++) EngineLoop.Step(0.05f);
        Assert.False(totem.IsAttacking);
        Assert.Empty(Object.FindObjectsOfType<Bullet>());
        for (int i = 0; i < 10 && !totem.IsAttacking; i++) EngineLoop.Step(0.05f);
        Assert.True(totem.IsAttacking);
        Assert.Equal(4, Object.FindObjectsOfType<UI_AOEWarning_RangeAttackLine>().Length);
        Assert.Empty(Object.FindObjectsOfType<Bullet>());
        for (int i = 0; i < 11; i++) EngineLoop.Step(0.05f);
        Assert.Equal(4, Object.FindObjectsOfType<Bullet>().Length);

        totem.ForceDie();
        EngineLoop.Step();
        Assert.Empty(Object.FindObjectsOfType<Bullet>());
    }

    // A hand bomber keeps its target at throwing distance: too close (under 1) it backs off to 5.5, too far (over 6)
    // it closes in to 4, in between it holds its ground.
    [Theory]
    [InlineData(0.5f, 5.5f)]
    [InlineData(10f, 4f)]
    [InlineData(3f, 3f)]
    public void HandBomberKeepsItsTargetAtThrowingDistance(float start, float kept)
    {
        Arena();
        GameObject go = Unit<Unit_HandBomber, UnitAI_HandBomber>(new Vector2(start, 0), p => p.GetComponent<UnitAI_HandBomber>().tryAttackTimer.time = 1000f);

        for (int i = 0; i < 200; i++) EngineLoop.Step(0.05f);

        Assert.InRange(go.transform.position.x, kept - 0.4f, kept + 0.4f);
    }

    // A doctor goes to the most hurt of its allies (not the nearer healthy one) and heals it with its swing.
    [Fact]
    public void DoctorHealsItsMostHurtAlly()
    {
        Arena();
        GameObject healthy = Unit<Unit_Bat, UnitAI_Bat>(new Vector2(5, 1.5f), p => p.GetComponent<UnitAI_Bat>().enabled = false);
        GameObject hurt = Unit<Unit_Bat, UnitAI_Bat>(new Vector2(9, 0), p => p.GetComponent<UnitAI_Bat>().enabled = false);
        var wounded = hurt.GetComponent<UnitAvatar>();
        wounded.hp = 30;
        GameObject go = Unit<Unit_Doctor, UnitAI_Doctor>(new Vector2(5, 0), p =>
        {
            var prefabDoctor = p.GetComponent<Unit_Doctor>();
            prefabDoctor.shoulder = Child(p, "Shoulder", typeof(WeaponShoulder)).GetComponent<WeaponShoulder>();
            prefabDoctor.shoulder.swingPoint = Child(prefabDoctor.shoulder.gameObject, "Swing").transform;
            prefabDoctor.healFxPrefab = EngineLoop.CreatePrefab("HealFx", typeof(SpriteFx));
            prefabDoctor.healSuccessFxPrefab = EngineLoop.CreatePrefab("HealedFx", typeof(SpriteFx));
            var set = ScriptableObject.CreateInstance<AnimationSet>();
            set.sprites.Add(new AnimationSet.StateInfo { state = "IDLE" });
            var heal = new AnimationSet.StateInfo { state = "HEAL", repeat = false, timeline = { new AnimationSet.StateInfo.SpriteKeyFrame { frameIdx = 2 } } };
            string[] events = { nameof(Unit_Doctor.BeginHealAnimation), nameof(Unit_Doctor.StartFireHealAnimation), nameof(Unit_Doctor.EndHealAnimation) };
            for (int i = 0; i < 3; i++)
                heal.frameEvents.Add(new AnimationSet.StateInfo.FrameEvent { frame = i, events = { new AnimationSet.StateInfo.Event { componentName = nameof(Unit_Doctor), methodName = events[i] } } });
            set.sprites.Add(heal);
            p.GetComponent<TopdownActorRenderingMetadata>().animator.animationSet = set;
        });

        for (int i = 0; i < 200 && wounded.hp < 100; i++) EngineLoop.Step(0.05f);

        Assert.Equal(100f, wounded.hp);
        Assert.True(Vector2.Distance(go.transform.position, hurt.transform.position) < 1.5f);
    }

    // A huge skeleton standing its ground swings at a target within 5, stomps with its hands on one farther off in
    // sight, and does neither to one behind a wall or beyond 15.
    [Theory]
    [InlineData(3f, false, Unit_HugeSkeleton.EState.MeleeAttack)]
    [InlineData(10f, false, Unit_HugeSkeleton.EState.HandStomp)]
    [InlineData(10f, true, Unit_HugeSkeleton.EState.None)]
    [InlineData(18f, false, Unit_HugeSkeleton.EState.None)]
    public void HugeSkeletonPicksItsAttackByDistanceAndSight(float distance, bool wall, Unit_HugeSkeleton.EState attack)
    {
        Arena();
        if (wall) Wall(distance / 2f);
        GameObject go = Unit<Unit_HugeSkeleton, UnitAI_HugeSkeleton>(new Vector2(distance, 0));
        var skeleton = go.GetComponent<Unit_HugeSkeleton>();
        go.GetComponent<UnitAI_HugeSkeleton>().tryAttackTimer.Ratio = 1f;

        for (int i = 0; i < 8 && skeleton.currentAction == Unit_HugeSkeleton.EState.None; i++) EngineLoop.Step(0.05f);

        Assert.Equal(attack, skeleton.currentAction);
        Assert.Equal(attack == Unit_HugeSkeleton.EState.HandStomp, skeleton.IsHandStompFiring);
    }

    // A knight demon closes in on its target once its attack is ready, stops within reach and swings: the target
    // takes the swing.
    [Fact]
    public void KnightDemonClosesInAndStrikesItsTarget()
    {
        PlayerAvatar player = Arena();
        GameObject go = Unit<Unit_KnightDemon, UnitAI_KnightDemon>(new Vector2(8, 0), p =>
        {
            var prefabKnight = p.GetComponent<Unit_KnightDemon>();
            prefabKnight.attack = 10;
            var swing = ScriptableObject.CreateInstance<NewWeaponFireData_MeleeAttack>();
            swing.projectilePrefab = EngineLoop.CreatePrefab("Swing", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));
            prefabKnight.attackFireData = swing;
            p.GetComponent<UnitAI_KnightDemon>().knightDemon = prefabKnight;
        });
        var knight = go.GetComponent<Unit_KnightDemon>();
        go.GetComponent<UnitAI_KnightDemon>().tryAttackTimer.Ratio = 1f;

        bool attacked = false;
        for (int i = 0; i < 100 && player.hp == player.maxHp; i++)
        {
            EngineLoop.Step(0.05f);
            attacked |= knight.IsAttacking;
        }

        Assert.True(attacked);
        Assert.Equal(player.maxHp - 10, player.hp);
        Assert.True(Vector2.Distance(go.transform.position, player.transform.position) < 1.5f);
    }

    // A duck smith's hammer swing, played by its attack animation, hits the player it aims at.
    [Fact]
    public void DuckSmithsSwingHitsItsTarget()
    {
        PlayerAvatar player = Arena();
        GameObject go = Unit<Unit_DuckSmith, UnitAI_NewBasic>(new Vector2(1.5f, 0), p =>
        {
            p.GetComponent<UnitAI_NewBasic>().enabled = false; // the attack is started here
            var prefabDuck = p.GetComponent<Unit_DuckSmith>();
            prefabDuck.attack = 10;
            prefabDuck.hammerFxAnimator = Child(p, "HammerFx", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<Animator2D_SpriteRenderer>();
            var swing = ScriptableObject.CreateInstance<NewWeaponFireData_MeleeAttack>();
            swing.projectilePrefab = EngineLoop.CreatePrefab("Swing", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));
            prefabDuck.attackFireData = swing;
            var set = ScriptableObject.CreateInstance<AnimationSet>();
            set.sprites.Add(new AnimationSet.StateInfo { state = "IDLE" });
            var attack = new AnimationSet.StateInfo { state = "ATTACK", repeat = false, timeline = { new AnimationSet.StateInfo.SpriteKeyFrame { frameIdx = 2 } } };
            string[] events = { nameof(Unit_DuckSmith.BeginFireAnimation), nameof(Unit_DuckSmith.EndFireAnimation), nameof(Unit_DuckSmith.EndAttackAnimation) };
            for (int i = 0; i < 3; i++)
                attack.frameEvents.Add(new AnimationSet.StateInfo.FrameEvent { frame = i, events = { new AnimationSet.StateInfo.Event { componentName = nameof(Unit_DuckSmith), methodName = events[i] } } });
            set.sprites.Add(attack);
            p.GetComponent<TopdownActorRenderingMetadata>().animator.animationSet = set;
        });
        var duck = go.GetComponent<Unit_DuckSmith>();
        EngineLoop.Step();

        duck.ForceAimToPosition(player.transform.position);
        duck.StartAttack(0);
        for (int i = 0; i < 20 && duck.IsAttacking; i++) EngineLoop.Step(0.05f);

        Assert.False(duck.IsAttacking);
        Assert.Equal(player.maxHp - 10, player.hp);
    }

    // The lizard demon's attacking dash cuts each body it runs through once, however many frames it overlaps it;
    // the next dash cuts again.
    [Fact]
    public void LizardDemonDashCutsEachBodyOncePerDash()
    {
        PlayerAvatar player = Arena();
        GameObject go = Unit<Unit_LizardDemon, UnitAI_LizardDemon>(new Vector2(-4, 0), p =>
        {
            p.GetComponent<UnitAI_LizardDemon>().enabled = false; // its patterns need the boss arena; the dash is driven here
            p.GetComponent<UnitAvatar>().attack = 10;
        });
        var lizard = go.GetComponent<Unit_LizardDemon>();
        EngineLoop.Step();

        lizard.Dash(new Vector3(4, 0), false, true);
        for (int i = 0; i < 40 && lizard.currentAction != Unit_LizardDemon.EAction.None; i++) EngineLoop.Step(0.02f);
        Assert.Equal(Unit_LizardDemon.EAction.None, lizard.currentAction);
        Assert.Equal(4f, go.transform.position.x, 2);
        Assert.Equal(player.maxHp - 10, player.hp);

        lizard.Dash(new Vector3(-4, 0), false, true);
        for (int i = 0; i < 40 && lizard.currentAction != Unit_LizardDemon.EAction.None; i++) EngineLoop.Step(0.02f);
        Assert.Equal(player.maxHp - 20, player.hp);
    }

    // The Oink King's gravity ball gun, cancelled while it fires, stops: its balls are gone and it throws nothing
    // on the ticks that follow.
    [Fact]
    public void OinkKingsCancelledGravityBallGunStopsQuietly()
    {
        PlayerAvatar player = Arena();
        GameObject go = Unit<Unit_OinkKing, UnitAI_OinkKing>(new Vector2(4, 0), p =>
        {
            p.GetComponent<UnitAI_OinkKing>().enabled = false; // its patterns need the boss arena; the gun is driven here
            GameObject ball = EngineLoop.CreatePrefab("GravityBall", typeof(NetworkIdentity), typeof(Bullet), typeof(BulletMoveModule_UniformVector2), typeof(BulletDestroyModule), typeof(CircleCollider2D));
            var bullet = ball.GetComponent<Bullet>();
            (bullet.MoveModule, bullet.DestroyModule, bullet.attackingCollider) = (ball.GetComponent<BulletMoveModule_UniformVector2>(), ball.GetComponent<BulletDestroyModule>(), ball.GetComponent<CircleCollider2D>());
            p.GetComponent<Unit_OinkKing>().gravityBallPrefab = ball;
        });
        var king = go.GetComponent<Unit_OinkKing>();
        // A ball's removal is broadcast through the dungeon.
        NetworkServer.Spawn(Object.Instantiate(EngineLoop.CreatePrefab("DungeonManager", typeof(NetworkIdentity), typeof(DungeonManager), typeof(HardModeManager))));
        var thrown = new List<string>();
        Application.LogCallback onLog = (condition, stack, type) => { if (type == LogType.Exception) thrown.Add(condition); };
        Application.logMessageReceived += onLog;
        try
        {
            EngineLoop.Step();
            // CreateGravityBall's windmill warning needs UI the arena lacks: its count is set as it sets it.
            typeof(Unit_OinkKing).GetField("gravityBallCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(king, 3);
            king.CreateGravityBallAnimation();
            Assert.Equal(3, king.summonedGravityBalls.Count);
            king.EndGravityBallAnimation();
            king.GravityBallGun(player.transform);
            king.GravityBallGunAnimation();
            Assert.True(king.GravityBallGunActivated);

            king.CancelCurrentAction();
            for (int i = 0; i < 60; i++) EngineLoop.Step(0.05f);
        }
        finally { Application.logMessageReceived -= onLog; }

        Assert.Empty(thrown);
        Assert.False(king.GravityBallGunActivated);
        Assert.Equal(0, king.summonedGravityBalls.Count);
    }

    // The Oink King's gravity explosion asked for three blasts on its target sets off three, one every 1.5 s.
    [Fact]
    public void OinkKingsGravityExplosionBlastsAsOftenAsAsked()
    {
        PlayerAvatar player = Arena();
        var pooling = (List<UI_ObjectPoolable>)typeof(UIManager).GetField("poolingPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(UIManager.Instance);
        var ellipse = EngineLoop.CreatePrefab("Ellipse", typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(Animator2D_UI), typeof(UI_AOEWarning_Ellipse)).GetComponent<UI_AOEWarning_Ellipse>();
        (ellipse.animator, ellipse.areaImage) = (ellipse.GetComponent<Animator2D_UI>(), ellipse.GetComponent<Image>());
        pooling.Add(ellipse);
        GameObject go = Unit<Unit_OinkKing, UnitAI_OinkKing>(new Vector2(4, 0), p =>
        {
            p.GetComponent<UnitAI_OinkKing>().enabled = false; // its patterns need the boss arena; the explosion is driven here
            GameObject blast = EngineLoop.CreatePrefab("GravityBlast", typeof(NetworkIdentity), typeof(Bullet), typeof(BulletMoveModule_UniformVector2), typeof(BulletDestroyModule), typeof(CircleCollider2D));
            var bullet = blast.GetComponent<Bullet>();
            (bullet.MoveModule, bullet.DestroyModule, bullet.attackingCollider) = (blast.GetComponent<BulletMoveModule_UniformVector2>(), blast.GetComponent<BulletDestroyModule>(), blast.GetComponent<CircleCollider2D>());
            p.GetComponent<Unit_OinkKing>().gravityBallExplosionPrefab = blast;
        });
        var king = go.GetComponent<Unit_OinkKing>();
        EngineLoop.Step();

        var blasts = new HashSet<Bullet>();
        king.GravityBallExplosion(3, player);
        for (int i = 0; i < 100; i++)
        {
            EngineLoop.Step(0.05f);
            foreach (Bullet b in Object.FindObjectsOfType<Bullet>()) blasts.Add(b);
        }
        Assert.Equal(3, blasts.Count);
    }
}
