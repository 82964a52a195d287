using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static AIAndUITests;

// Combat between units: the damage path (ApplyDamage with a DamageInstance, melee areas and bullets hitting hitboxes
// through Physics2D), death, revival and the corpse, the HP bar, stagger and stun, factions deciding who can be hit,
// debuffs ticking damage or lowering stats, and the rules that turn a hit away (invulnerability, guard, parry, dodge,
// evasion) or change its size.
[Collection("Engine")]
public class CombatTests : System.IDisposable
{
    // The options the managers load and save go to the user's documents: each test gets a home of its own.
    readonly string home = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "combat-tests-" + System.Guid.NewGuid().ToString("N"));
    readonly string oldHome = System.Environment.GetEnvironmentVariable("HOME");

    public CombatTests()
    {
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(home, "Documents"));
        System.Environment.SetEnvironmentVariable("HOME", home);
        Application.persistentDataPath = home;
    }

    public void Dispose()
    {
        if (NetworkManager.singleton) NetworkManager.singleton.StopHost();
        EngineLoop.Reset();
        System.Environment.SetEnvironmentVariable("HOME", oldHome);
        try { System.IO.Directory.Delete(home, true); } catch (System.IO.IOException) { } // a background save may still be writing
    }

    /// <summary>The managers the network manager prefab carries (combat, factions, options, UI with its HUD root)
    /// and the dungeon it spawns, and the faction table, with the host started: "Hero" and "Beast"
    /// hostile to each other, "Villager" friendly with "Hero".</summary>
    static void Arena()
    {
        EngineLoop.Reset();
        foreach (string name in new[] { "Hero", "Beast", "Villager" })
        {
            var faction = ScriptableObject.CreateInstance<Faction>();
            faction.name = name;
            Resources.Register("Faction/" + name, faction);
        }
        FactionDatabase.Initialize(); // this test's factions, not those an earlier test loaded
        Resources.Register("ParticleFx/Blood", EngineLoop.CreatePrefab("Blood", typeof(ParticleFx)));

        GameObject managers = EngineLoop.CreatePrefab("Managers");
        var combat = Child(managers, "CombatManager", typeof(CombatManager)).GetComponent<CombatManager>();
        combat.parryFxPrefab = EngineLoop.CreatePrefab("ParryFx", typeof(SpriteRenderer));
        combat.superArmorFxPrefab = EngineLoop.CreatePrefab("SuperArmorFx", typeof(SpriteRenderer));
        Child(managers, "RuntimeFactionManager", typeof(RuntimeFactionManager));
        Child(managers, "OptionsBinding", typeof(OptionsBinding)).GetComponent<OptionsBinding>().actionAsset =
            ScriptableObject.CreateInstance<UnityEngine.InputSystem.InputActionAsset>();
        GameObject ui = Child(managers, "UIManager", typeof(UIManager));
        Child(ui, "HUD", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(UIRoot))
            .GetComponent<UIRoot>().rootType = EUIObjectPoolingParent.HUD;
        // The UI manager's pooling prefabs that combat shows: the guard arc and the floating damage text.
        GameObject arc = EngineLoop.CreatePrefab("ShieldDefenseRange", typeof(RectTransform), typeof(UI_ShieldDefenseRange));
        arc.GetComponent<UI_ShieldDefenseRange>().l = Child(arc, "L", typeof(Image)).GetComponent<Image>();
        arc.GetComponent<UI_ShieldDefenseRange>().r = Child(arc, "R", typeof(Image)).GetComponent<Image>();
        var pooling = (System.Collections.Generic.List<UI_ObjectPoolable>)typeof(UIManager)
            .GetField("poolingPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ui.GetComponent<UIManager>());
        pooling.Add(arc.GetComponent<UI_ShieldDefenseRange>());
        pooling.Add(EngineLoop.CreatePrefab("DamageParticle", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(UI_DamageParticle))
            .GetComponent<UI_DamageParticle>());
        Object.Instantiate(managers);
        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        network.autoCreatePlayer = false;
        network.StartHost();
        NetworkServer.Spawn(Object.Instantiate(EngineLoop.CreatePrefab("DungeonManager", typeof(NetworkIdentity), typeof(DungeonManager), typeof(HardModeManager))));
        EngineLoop.Step();

        var relation = ScriptableObject.CreateInstance<FactionRelationEntity>();
        Faction hero = FactionDatabase.FindFactionByName("Hero"), beast = FactionDatabase.FindFactionByName("Beast");
        relation.metadata.Add(new FactionRelationEntity.RelationMetadata(hero, beast, 0));
        relation.metadata.Add(new FactionRelationEntity.RelationMetadata(beast, hero, 0));
        Faction villager = FactionDatabase.FindFactionByName("Villager");
        relation.metadata.Add(new FactionRelationEntity.RelationMetadata(hero, villager, 4));
        relation.metadata.Add(new FactionRelationEntity.RelationMetadata(villager, hero, 4));
        RuntimeFactionManager.Instance.CreateNewRelation(relation);
    }

    /// <summary>A unit as its prefab is made: the avatar, its rendering metadata with a body, and a hitbox child
    /// on the 1F world layer; spawned by the server with the faction.</summary>
    static UnitAvatar Spawn(string faction, Vector2 position, float maxHp = 100f)
    {
        GameObject prefab = EngineLoop.CreatePrefab("Unit", typeof(NetworkIdentity), typeof(UnitAvatar), typeof(TopdownActorRenderingMetadata));
        var actor = prefab.GetComponent<TopdownActorRenderingMetadata>();
        actor.body = Child(prefab, "Body").transform;
        actor.createCustomShadow = true;
        GameObject hitbox = Child(prefab, "Hitbox", typeof(CircleCollider2D), typeof(Hitbox));
        hitbox.layer = LayerMask.NameToLayer("TopdownWorld_1F");
        var unit = prefab.GetComponent<UnitAvatar>();
        hitbox.GetComponent<Hitbox>().combatBehaviour = unit;
        unit.faction = faction;
        unit.maxHp = maxHp;

        GameObject go = Object.Instantiate(prefab, position, Quaternion.identity);
        NetworkServer.Spawn(go);
        return go.GetComponent<UnitAvatar>();
    }

    internal static DamageInstance Hit(UnitAvatar from, UnitAvatar to, float damage, EDamageType type = EDamageType.Slice)
    {
        return DamageInstance.GetDamage(from, "Test", to.transform.position, from.GetHostileFactionLayers(), damage, type,
            EDamageFromType.DirectAttack, (Vector2)(to.transform.position - from.transform.position));
    }

    [Fact]
    public void HitLowersHpKillsAtZeroAndReviveRestores()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0));
        DamageInstance died = null;
        UnitAvatar killed = null;
        int clientDeaths = 0;
        beast.OnDie += d => died = d;
        hero.OnKillUnit += (victim, d) => killed = victim;
        beast.OnDieClientside += () => clientDeaths++;

        Assert.Equal(EApplyDamageResult.Success, beast.ApplyDamage(Hit(hero, beast, 30)));
        Assert.Equal(70f, beast.hp);
        Assert.False(beast.IsDead);

        DamageInstance last = Hit(hero, beast, 500);
        Assert.Equal(EApplyDamageResult.Success, beast.ApplyDamage(last));
        Assert.Equal(70, last.damageResult);
        Assert.True(beast.IsDead);
        Assert.Equal(0f, beast.hp);
        Assert.Same(last, died);
        Assert.Same(beast, killed);
        Assert.Equal(1, clientDeaths);
        Assert.Equal(EApplyDamageResult.Fail_Absolute, beast.ApplyDamage(Hit(hero, beast, 10)));

        beast.Revive(40);
        Assert.False(beast.IsDead);
        Assert.Equal(40f, beast.hp);
    }

    [Fact]
    public void AdditionalLifeTakesTheFirstDeathAtSixtyPercent()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0));
        beast.NetworkadditionalLife = 1;
        int deaths = 0;
        beast.OnDie += d => deaths++;

        beast.ApplyDamage(Hit(hero, beast, 500));
        Assert.False(beast.IsDead);
        Assert.Equal(60f, beast.hp, 3);
        Assert.Equal(EApplyDamageResult.Fail_Absolute, beast.ApplyDamage(Hit(hero, beast, 500)));
        for (int i = 0; i < 70; i++) EngineLoop.Step();
        beast.ApplyDamage(Hit(hero, beast, 500));
        Assert.True(beast.IsDead);
        Assert.Equal(1, deaths);
    }

    [Fact]
    public void CorpseOfAUnitThatHidesItIsRemovedFromTheWorld()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0));
        beast.hideCorpseAfterDead = true;
        Assert.Contains(beast, CombatManager.Instance.AllCreatures);

        beast.ApplyDamage(Hit(hero, beast, 500));
        for (int i = 0; i < 60; i++) EngineLoop.Step();
        Assert.True(beast != null);
        for (int i = 0; i < 75; i++) EngineLoop.Step();
        Assert.True(beast == null);
        Assert.DoesNotContain(beast, CombatManager.Instance.AllCreatures);
    }

    // A unit's HP bar (under the world UI canvas) stays hidden until the unit is first hurt, then shows its HP, the
    // lost part trailing behind for a moment; death hides it.
    [Fact]
    public void HpBarShowsOnTheFirstHurtFollowsHpAndHidesAtDeath()
    {
        Arena();
        GameObject canvas = EngineLoop.CreatePrefab("AppWorldUI", typeof(RectTransform), typeof(Canvas), typeof(SingletonObject));
        canvas.GetComponent<SingletonObject>().singletonGUID = "AppWorldUI";
        Object.Instantiate(canvas);
        GameObject bar = EngineLoop.CreatePrefab("UnitHPBar", typeof(RectTransform), typeof(UI_UnitHPBar));
        bar.GetComponent<UI_UnitHPBar>().valueImage = Child(bar, "Value", typeof(Image)).GetComponent<Image>();
        bar.GetComponent<UI_UnitHPBar>().lostValueImage = Child(bar, "Lost", typeof(Image)).GetComponent<Image>();
        CombatManager.Instance.unitHpBarPrefab = bar.GetComponent<UI_UnitHPBar>();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0));
        EngineLoop.Step();
        Assert.False(beast.HPBar.gameObject.activeSelf);

        beast.ApplyDamage(Hit(hero, beast, 40));
        EngineLoop.Step();
        Assert.True(beast.HPBar.gameObject.activeSelf);
        Assert.Equal(0.6f, beast.HPBar.valueImage.fillAmount, 3);
        Assert.Equal(1f, beast.HPBar.lostValueImage.fillAmount, 3);
        for (int i = 0; i < 40; i++) EngineLoop.Step();
        Assert.Equal(0.6f, beast.HPBar.lostValueImage.fillAmount, 3);

        beast.ForceDie();
        Assert.False(beast.HPBar.gameObject.activeSelf);
    }

    // Factions decide who can be hit: the attacker's hostile layers come from the relation tiers (and temporary
    // enmities), traps hit every faction, and a faction change moves the unit between the combat manager's lists.
    [Fact]
    public void FactionsDecideWhoCanBeHit()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var villager = Spawn("Villager", new Vector2(1, 0));
        var beast = Spawn("Beast", new Vector2(-1, 0));
        RuntimeFactionManager factions = RuntimeFactionManager.Instance;

        long hostile = hero.GetHostileFactionLayers();
        Assert.NotEqual(0, hostile & factions.FindFactionLayer("Beast"));
        Assert.Equal(0, hostile & factions.FindFactionLayer("Villager"));
        Assert.Equal(0, hostile & factions.FindFactionLayer("Hero"));
        Assert.Equal(RuntimeFactionManager.AllDamagedLayer, hero.GetHostileFactionLayers(EDamageFromType.Trap));
        Assert.Equal(EApplyDamageResult.Fail_Absolute, villager.ApplyDamage(Hit(hero, villager, 10)));

        factions.SetTempEnemyRelation("Hero", "Villager");
        Assert.Equal(EApplyDamageResult.Success, villager.ApplyDamage(Hit(hero, villager, 10)));
        Assert.Equal(EApplyDamageResult.Success, hero.ApplyDamage(Hit(villager, hero, 10)));
        factions.RemoveTempEnemyRelation("Hero", "Villager");
        Assert.Equal(EApplyDamageResult.Fail_Absolute, villager.ApplyDamage(Hit(hero, villager, 10)));

        beast.ChangeFaction("Villager");
        Assert.Equal(EApplyDamageResult.Fail_Absolute, beast.ApplyDamage(Hit(hero, beast, 10)));
        Assert.DoesNotContain(beast, CombatManager.Instance.GetAllCreatureInFaction("Beast"));
        Assert.Contains(beast, CombatManager.Instance.GetAllCreatureInFaction("Villager"));
        beast.monsterType = EMonsterType.Dummy;
        Assert.Equal(EApplyDamageResult.Success, beast.ApplyDamage(Hit(hero, beast, 10)));
    }

    [Fact]
    public void MeleeSwingHitsOnlyHostileHitboxesInItsAreaOnce()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var ally = Spawn("Hero", new Vector2(1, 0));
        var beast = Spawn("Beast", new Vector2(1.5f, 0));
        var farBeast = Spawn("Beast", new Vector2(6, 0));
        GameObject prefab = EngineLoop.CreatePrefab("Swing", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));

        MeleeCollision swing = MeleeCollision.Pool.Spawn(prefab, hero.transform.position, false, EDamageFromType.DirectAttack, "Swing", 25, 1, 0,
            hero, hero.GetHostileFactionLayers(), 0, new Vector2(0.5f, 0), new Vector2(2, 0));
        for (int i = 0; i < 10; i++) EngineLoop.Step();

        Assert.Equal(75f, beast.hp);
        Assert.Equal(100f, hero.hp);
        Assert.Equal(100f, ally.hp);
        Assert.Equal(100f, farBeast.hp);
        Assert.Equal(1, swing.HitCount);
        for (int i = 0; i < 20; i++) EngineLoop.Step();
        Assert.True(swing == null);
    }

    // A rectangular swing turns with its direction, so its box stays in front of the swing.
    [Fact]
    public void RectangleSwingTurnsItsBoxToTheSwingDirection()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var above = Spawn("Beast", new Vector2(0, 3));
        var right = Spawn("Beast", new Vector2(3, 0));
        GameObject prefab = EngineLoop.CreatePrefab("Thrust", typeof(NetworkIdentity), typeof(MeleeCollision_Rectangle));
        var thrust = prefab.GetComponent<MeleeCollision_Rectangle>();
        // Laid out facing up (the game's angle 0).
        thrust.size = new Vector2(1, 4);
        thrust.offset = new Vector2(0, 2);

        MeleeCollision.Pool.Spawn(prefab, hero.transform.position, false, EDamageFromType.DirectAttack, "Thrust", 25, 1, 0,
            hero, hero.GetHostileFactionLayers(), 0, Vector2.zero, new Vector2(2, 0));
        EngineLoop.Step();

        Assert.Equal(75f, right.hp);
        Assert.Equal(100f, above.hp);
    }

    [Fact]
    public void BulletFliesPastAlliesAndDodgesIntoTheFirstHostileAndIsSpentThere()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var ally = Spawn("Hero", new Vector2(1.5f, 0));
        var dodger = Spawn("Beast", new Vector2(2.2f, 0));
        dodger.StartDodgeInvincible(EDodgeInvincibleType.Dodge);
        var beast = Spawn("Beast", new Vector2(3.4f, 0));
        var beastBehind = Spawn("Beast", new Vector2(4.6f, 0));
        GameObject prefab = EngineLoop.CreatePrefab("Arrow", typeof(NetworkIdentity), typeof(Bullet), typeof(BulletMoveModule_UniformVector2),
            typeof(BulletDestroyModule), typeof(CircleCollider2D));
        var arrow = prefab.GetComponent<Bullet>();
        arrow.MoveModule = prefab.GetComponent<BulletMoveModule_UniformVector2>();
        arrow.DestroyModule = prefab.GetComponent<BulletDestroyModule>();
        arrow.attackingCollider = prefab.GetComponent<CircleCollider2D>();
        prefab.GetComponent<CircleCollider2D>().radius = 0.2f;

        Bullet shot = Bullet.Pool.Spawn(prefab, hero.transform.position, false, EDamageFromType.DirectAttack, "Arrow", 20, 1, 0,
            hero, hero.GetHostileFactionLayers(), 0, Vector2.zero, new Vector2(1, 0));
        for (int i = 0; i < 60; i++) EngineLoop.Step();

        Assert.Equal(100f, ally.hp);
        Assert.Equal(100f, dodger.hp);
        Assert.Equal(80f, beast.hp);
        Assert.Equal(100f, beastBehind.hp);
        Assert.True(shot == null);
    }

    [Fact]
    public void BulletBouncingOffAWallFliesOnAlongTheReflection()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        // A wall tile to the right of the hero, its face at x 5.
        GameObject wall = new GameObject("Wall", typeof(BoxCollider2D));
        wall.layer = LayerMask.NameToLayer("Tile");
        wall.transform.position = new Vector2(5.5f, 0);
        wall.GetComponent<BoxCollider2D>().size = new Vector2(1, 40);
        GameObject prefab = EngineLoop.CreatePrefab("Orb", typeof(NetworkIdentity), typeof(Bullet), typeof(BulletMoveModule_AccelerationVector3),
            typeof(BulletDestroyModule), typeof(CircleCollider2D));
        var orb = prefab.GetComponent<Bullet>();
        var move = prefab.GetComponent<BulletMoveModule_AccelerationVector3>();
        orb.MoveModule = move;
        orb.DestroyModule = prefab.GetComponent<BulletDestroyModule>();
        orb.attackingCollider = prefab.GetComponent<CircleCollider2D>();
        move.startSpeed = move.maxSpeed = 10f;
        move.lookAtDirection = false;

        // Shot up and to the right; it bounces off the wall's face, so it goes on up and to the left.
        Bullet shot = Bullet.Pool.Spawn(prefab, hero.transform.position, false, EDamageFromType.DirectAttack, "Orb", 20, 1, 0,
            hero, hero.GetHostileFactionLayers(), 0, Vector2.zero, new Vector2(1, 1));
        EngineLoop.Step();
        shot.Bounce(Physics2D.CircleCast(shot.transform.position, 0.33f, Vector2.right, 10f, CombatManager.TileLayerMask));
        Vector3 before = shot.transform.position;
        for (int i = 0; i < 10; i++) EngineLoop.Step();

        Vector3 moved = shot.transform.position - before;
        Assert.True(moved.x < -1f, $"moved {moved}");
        Assert.Equal(-moved.x, moved.y, 2);
    }

    [Fact]
    public void PoisonTicksDamageUntilItsDurationEnds()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0));
        GameObject prefab = EngineLoop.CreatePrefab("Poison", typeof(NetworkIdentity), typeof(CharacterDebuff_Poison));
        var poison = prefab.GetComponent<CharacterDebuff_Poison>();
        poison.damage = 10;
        poison.defaultDuration = 5;
        // The attacker's debuff duration bonus stretches the 5 s to 6 s.
        hero.AddCustomStat(ECustomStat.DebuffDuration, 20);

        beast.ApplyDebuff(poison, hero);
        // Each tick deals 10 plus the 10% poison bonus the debuff gives its attacker while it lasts.
        Assert.Equal(10, hero.GetCustomStatUnsafe("POISONDEBUFFDAMAGEBONUS"));
        for (int i = 0; i < 4; i++) EngineLoop.Step(0.25f);
        Assert.Equal(89f, beast.hp, 3);
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.25f);
        Assert.Equal(34f, beast.hp, 3);
        for (int i = 0; i < 12; i++) EngineLoop.Step(0.25f);
        Assert.Equal(34f, beast.hp, 3);
        Assert.Equal(0, hero.GetCustomStatUnsafe("POISONDEBUFFDAMAGEBONUS"));
        Assert.Empty(Object.FindObjectsOfType<CharacterDebuff_Poison>());
    }

    // What turns a hit away before it lands, and the result each state reports; only a hit that lands costs HP.
    [Theory]
    [InlineData("none", EApplyDamageResult.Success)]
    [InlineData("invulnerable", EApplyDamageResult.Fail_Absolute)]
    [InlineData("tempInvulnerable", EApplyDamageResult.Fail_Absolute)]
    [InlineData("revived", EApplyDamageResult.Fail_Absolute)]
    [InlineData("hitInvincible", EApplyDamageResult.Fail_Absolute)]
    [InlineData("peaceMode", EApplyDamageResult.Fail_Absolute)]
    [InlineData("leader", EApplyDamageResult.Fail_Absolute)]
    [InlineData("follower", EApplyDamageResult.Fail_Absolute)]
    [InlineData("protected", EApplyDamageResult.Fail_Block)]
    [InlineData("dodging", EApplyDamageResult.Fail_Dodge)]
    [InlineData("parrying", EApplyDamageResult.Fail_Block)]
    [InlineData("countering", EApplyDamageResult.Fail_Block)]
    [InlineData("evasion", EApplyDamageResult.Fail_Block)]
    [InlineData("guardFacing", EApplyDamageResult.Fail_Block)]
    [InlineData("guardBehind", EApplyDamageResult.Success)]
    // A tick of an elemental effect (burn, poison) passes what only turns blows away.
    [InlineData("protected", EApplyDamageResult.Success, EDamageType.ElementalEffectDamage)]
    [InlineData("dodging", EApplyDamageResult.Success, EDamageType.ElementalEffectDamage)]
    [InlineData("evasion", EApplyDamageResult.Success, EDamageType.ElementalEffectDamage)]
    [InlineData("guardFacing", EApplyDamageResult.Success, EDamageType.ElementalEffectDamage)]
    [InlineData("invulnerable", EApplyDamageResult.Fail_Absolute, EDamageType.ElementalEffectDamage)]
    public void StatesTurnHitsAway(string state, EApplyDamageResult expected, EDamageType type = EDamageType.Slice)
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0));
        beast.Networkmp = 50;
        switch (state)
        {
            case "invulnerable": beast.StartInvulnerable(); break;
            case "tempInvulnerable": beast.StartTempInvulnerable(); break;
            case "revived": beast.ForceDie(); beast.Revive(100); break;
            case "hitInvincible": beast.hasHitInvincible = true; beast.ApplyDamage(Hit(hero, beast, 0)); break;
            case "peaceMode": CombatManager.Instance.PeaceMode = true; break;
            case "leader": beast.SetLeader(hero); break;
            case "follower": hero.SetLeader(beast); break;
            case "protected": beast.StartProtect(); break;
            case "dodging": beast.StartDodgeInvincible(EDodgeInvincibleType.Dodge); break;
            case "parrying": beast.StartDodgeInvincible(EDodgeInvincibleType.Parry); break;
            case "countering": beast.StartDodgeInvincible(EDodgeInvincibleType.Counter); break;
            case "evasion": beast.AddCustomStatUnsafe("ABSOLUTEEVASION", 100); break;
            case "guardFacing": beast.ForceAimToPosition(hero.transform.position); beast.ActivateGuard(); break;
            case "guardBehind": beast.ForceAimToPosition(new Vector2(3, 0)); beast.ActivateGuard(); break;
        }

        DamageInstance hit = Hit(hero, beast, 30, type);
        Assert.Equal(expected, beast.ApplyDamage(hit));
        Assert.Equal(expected == EApplyDamageResult.Success ? 70f : 100f, beast.hp);
        if (state == "guardFacing" && expected == EApplyDamageResult.Fail_Block)
        {
            Assert.Equal(EDamageFailType.Block, hit.failed);
            Assert.Equal(40, beast.mp);
        }
        if (state == "parrying")
        {
            // A parry also makes the unit untouchable for a moment, even once the parry itself is over.
            beast.StopDodgeInvincible(EDodgeInvincibleType.Parry);
            Assert.Equal(EApplyDamageResult.Fail_Absolute, beast.ApplyDamage(Hit(hero, beast, 30)));
        }
        if (state is "tempInvulnerable" or "revived" or "hitInvincible" or "parrying")
        {
            // These states run out on the server's clock.
            for (int i = 0; i < 70; i++) EngineLoop.Step();
            Assert.Equal(EApplyDamageResult.Success, beast.ApplyDamage(Hit(hero, beast, 30)));
        }
    }

    // The size of a landed hit of 100: the attacker's bonuses, the victim's reduction (a log curve that ignoring
    // defence scales down), true damage after it, toughness with a floor of 1, shields, super armor (35% off), and
    // what flows back to an attacker at 50 HP (thorns, HP steal).
    [Theory]
    [InlineData("", "", 100f, 0f)]
    [InlineData("ALLDAMAGEBONUS=50", "", 150f, 0f)]
    [InlineData("CRITICAL=10000", "", 150f, 0f)]
    [InlineData("CRITICAL=20000,EXECUTION=1", "", 200f, 0f)]
    [InlineData("", "DAMAGEREDUCTION=40", 69.16f, 0f)]
    [InlineData("IGNOREDEFENSE=50", "DAMAGEREDUCTION=40", 84.58f, 0f)]
    [InlineData("TRUEDAMAGE=5", "DAMAGEREDUCTION=40", 74.16f, 0f)]
    [InlineData("", "DAMAGEREDUCTION=-20", 120f, 0f)]
    [InlineData("", "TOUGHNESS=200", 1f, 0f)]
    [InlineData("", "SHIELD=30", 70f, 0f)]
    [InlineData("", "SUPERARMOR=150", 65f, 0f)]
    [InlineData("", "DAMAGEREDUCTION=40,THORNS=50", 69.16f, -20f)]
    [InlineData("HPSTEAL=100", "", 100f, 10f)]
    public void LandedHitSize(string attackerStats, string victimStats, float victimLoss, float attackerChange)
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0), maxHp: 1000);
        hero.Networkhp = 50;
        foreach (var (unit, stats) in new[] { (hero, attackerStats), (beast, victimStats) })
        {
            foreach (string stat in stats.Split(',', System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = stat.Split('=');
                if (kv[0] == "SHIELD") unit.AddShield(int.Parse(kv[1]), "Test");
                else if (kv[0] == "SUPERARMOR") unit.TurnOnSuperArmor(int.Parse(kv[1]));
                else unit.AddCustomStatUnsafe(kv[0], int.Parse(kv[1]));
            }
        }

        Assert.Equal(EApplyDamageResult.Success, beast.ApplyDamage(Hit(hero, beast, 100)));
        Assert.Equal(1000f - victimLoss, beast.hp, 1);
        Assert.Equal(50f + attackerChange, hero.hp, 1);
    }

    // A hit that breaks a monster's super armor shows the public "GUARD BREAK" to every player, while the damage
    // number of a fight between two others stays hidden.
    [Fact]
    public void BrokenSuperArmorShowsItsPublicNumber()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0), maxHp: 1000);
        beast.TurnOnSuperArmor(50);

        beast.ApplyDamage(Hit(hero, beast, 100));
        var shown = Object.FindObjectsOfType<UI_DamageParticle>().Where(p => p.isActiveAndEnabled).ToArray();
        Assert.Equal("GUARD BREAK", Assert.Single(shown).GetComponent<TMPro.TextMeshProUGUI>().text);
    }

    // A direct hit of an attacker with DIRECTATTACKBURN sets the combat manager's burn on the victim; the same
    // attacker's next hit adds a stack to it, each stack burns for the attacker's fire damage share, and the burn
    // ends with its target's death.
    [Fact]
    public void BurnFromDirectHitsStacksAndEndsWithItsTarget()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0), maxHp: 200);
        GameObject prefab = EngineLoop.CreatePrefab("Burn", typeof(NetworkIdentity), typeof(CharacterDebuff_Burn));
        CombatManager.Instance.burnDebuffPrefab = prefab.GetComponent<CharacterDebuff_Burn>();
        hero.AddCustomStatUnsafe("DIRECTATTACKBURN", 100);
        hero.AddCustomStat(ECustomStat.FireDamage, 50);

        beast.ApplyDamage(Hit(hero, beast, 10));
        beast.ApplyDamage(Hit(hero, beast, 10));
        var burn = Assert.Single(Object.FindObjectsOfType<CharacterDebuff_Burn>());
        Assert.Equal(2, burn.CurrentStack);
        Assert.Equal(180f, beast.hp);
        for (int i = 0; i < 2; i++) EngineLoop.Step(0.25f);
        Assert.Equal(160f, beast.hp, 3);

        beast.ForceDie();
        EngineLoop.Step();
        Assert.True(burn.IsEndBuff);
        for (int i = 0; i < 40; i++) EngineLoop.Step();
        Assert.True(burn == null);
    }

    // Each guarded hit costs MP; when MP runs out the guard breaks: it drops, the unit is briefly untouchable,
    // and guarding is unavailable until it restores.
    [Fact]
    public void GuardBreaksWhenMpRunsOut()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0));
        beast.Networkmp = 15;
        beast.ForceAimToPosition(hero.transform.position);
        beast.ActivateGuard();

        Assert.Equal(EApplyDamageResult.Fail_Block, beast.ApplyDamage(Hit(hero, beast, 30)));
        Assert.True(beast.IsAvailableGuard);
        Assert.Equal(EApplyDamageResult.Fail_Block, beast.ApplyDamage(Hit(hero, beast, 30)));
        Assert.False(beast.IsAvailableGuard);
        Assert.False(beast.isGuardEnabled);
        Assert.Equal(EApplyDamageResult.Fail_Absolute, beast.ApplyDamage(Hit(hero, beast, 30)));
        for (int i = 0; i < 40; i++) EngineLoop.Step();
        beast.ActivateGuard();
        Assert.False(beast.isGuardEnabled);
        Assert.Equal(EApplyDamageResult.Success, beast.ApplyDamage(Hit(hero, beast, 30)));
        Assert.Equal(70f, beast.hp);
    }

    // A debuff that lowers a stat (the game's DEFENSE, the damage reduction stat) makes hits land harder while it
    // lasts, and its end gives the stat back.
    [Fact]
    public void DefenceDebuffRaisesDamageTakenUntilItEnds()
    {
        Arena();
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0), maxHp: 1000);
        GameObject prefab = EngineLoop.CreatePrefab("Weakness", typeof(NetworkIdentity), typeof(CharacterDebuff_StatusInstance));
        var weakness = prefab.GetComponent<CharacterDebuff_StatusInstance>();
        weakness.add = new[] { new CharacterDebuff_StatusInstance.Status { id = "DEFENSE", value = -20 } };
        weakness.defaultDuration = 2;

        beast.ApplyDebuff(weakness, hero);
        beast.ApplyDamage(Hit(hero, beast, 100));
        Assert.Equal(880f, beast.hp, 3);
        for (int i = 0; i < 10; i++) EngineLoop.Step(0.25f);
        beast.ApplyDamage(Hit(hero, beast, 100));
        Assert.Equal(780f, beast.hp, 3);
    }

    // A staggering hit stops the unit until it recovers; a stunning hit holds it for the stun's time first;
    // a death keeps it down until it is revived.
    [Fact]
    public void StaggerAndStunStopTheUnitUntilTheyWearOff()
    {
        Arena();
        Resources.Register("SpriteFx/CCStunFx", EngineLoop.CreatePrefab("CCStunFx", typeof(SpriteFx)));
        var hero = Spawn("Hero", Vector2.zero);
        var beast = Spawn("Beast", new Vector2(1, 0), maxHp: 1000);

        DamageInstance stagger = Hit(hero, beast, 10);
        stagger.staggeringLevel = 25;
        beast.ApplyDamage(stagger);
        Assert.True(beast.hitStuck);
        Assert.False(beast.CanMove);
        for (int i = 0; i < 30; i++) EngineLoop.Step();
        Assert.True(beast.CanMove);

        DamageInstance stun = Hit(hero, beast, 10);
        stun.stun = true;
        beast.ApplyDamage(stun);
        Assert.True(beast.isInStun);
        for (int i = 0; i < 60; i++) EngineLoop.Step();
        Assert.False(beast.CanMove);
        for (int i = 0; i < 40; i++) EngineLoop.Step();
        Assert.False(beast.isInStun);
        Assert.True(beast.CanMove);

        beast.ForceDie();
        for (int i = 0; i < 120; i++) EngineLoop.Step();
        Assert.False(beast.CanMove);
        beast.Revive(10);
        Assert.True(beast.CanMove);
    }
}
