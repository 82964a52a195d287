using System;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

// The weapons and spells as the first scene's keys run them: the fire, sub fire and quick-cast keys, the mouse's aim;
// the swings, guards and casts happen through the animation events of the player's body animator.
public class AnimationAndInputTests : FirstSceneTest
{
    public override void Dispose()
    {
        base.Dispose();
        WeaponDatabase.Destroy();
        ItemDatabase.Initialize();
    }

    /// <summary>A weapon of the game's class (database id 7) whose swings are melee circles of radius 1.</summary>
    internal static WeaponEntity Weapon(Type weapon, EWeaponType type, Action<GameObject> setup = null)
    {
        GameObject melee = EngineLoop.CreatePrefab("Swing", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));
        melee.GetComponent<MeleeCollision_Circle>().radius = 1f;
        GameObject prefab = EngineLoop.CreatePrefab(weapon.Name, typeof(NetworkIdentity), weapon);
        var simple = prefab.GetComponent<WeaponSimple>();
        simple.weaponType = type;
        simple.basicComboAttacks = Swings(melee, 3);
        simple.dashAttacks = Swings(melee, 1);
        simple.specialAttacks = Swings(melee, 1);
        setup?.Invoke(prefab);
        var entity = ScriptableObject.CreateInstance<WeaponEntity>();
        entity.id = 7;
        entity.mainWeaponPrefab = prefab;
        Resources.Register("Weapon/" + weapon.Name, entity);
        WeaponDatabase.Initialize();
        return entity;
    }

    /// <summary>The Weapon equipped by the player.</summary>
    internal static WeaponSimple Equip(PlayerAvatar player, Type weapon, EWeaponType type, Action<GameObject> setup = null)
    {
        var controller = player.GetComponent<WeaponControllerSimple>();
        controller.EquipWeapon(true, Weapon(weapon, type, setup).id);
        Step();
        return controller.currentWeapon;
    }

    static NewWeaponFireData[] Swings(GameObject melee, int count)
    {
        var swings = new NewWeaponFireData[count];
        for (int i = 0; i < count; i++)
        {
            var swing = ScriptableObject.CreateInstance<NewWeaponFireData_MeleeAttack>();
            swing.projectilePrefab = melee;
            swings[i] = swing;
        }
        return swings;
    }

    /// <summary>The first floor's player, with MP for a few casts.</summary>
    internal static PlayerAvatar StartFighting()
    {
        PlayerAvatar player = StartOnFirstFloor();
        player.NetworkmaxMp = 100;
        player.Networkmp = 100;
        return player;
    }

    internal static UnitAvatar MonsterAt(PlayerAvatar player, float x)
    {
        return Monster("Goblin", player.transform.position + new Vector3(x, 0f), typeof(UnitAvatar)).GetComponent<UnitAvatar>();
    }

    /// <summary>The mouse over a point of the world, seen from the next frame.</summary>
    internal static void AimAt(Vector3 world)
    {
        Mouse.current.position.SetValue(GameCamera.Instance.Camera.WorldToScreenPoint(world));
        Step(2);
    }

    // The fire key swings the weapon toward the mouse through its attack animation's events: the monster on the aimed
    // side is hurt and not the one behind; aimed left, the swing lands on the left.
    [Theory]
    [InlineData(typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield)]
    [InlineData(typeof(WeaponSimple_Dagger), EWeaponType.Dagger)]
    [InlineData(typeof(WeaponSimple_Katana), EWeaponType.Katana)]
    [InlineData(typeof(WeaponSimple_GreatSword), EWeaponType.GreatSword)]
    public void FireSwingsTheWeaponTowardTheMouse(Type weapon, EWeaponType type)
    {
        PlayerAvatar player = StartFighting();
        Equip(player, weapon, type);
        UnitAvatar right = MonsterAt(player, 1f), left = MonsterAt(player, -1f);

        AimAt(right.transform.position);
        Tap("Fire");
        Step(30);
        Assert.Equal((right.MaxHp - 10, left.MaxHp), (right.hp, left.hp));

        AimAt(left.transform.position);
        Tap("Fire");
        Step(30);
        Assert.Equal((right.MaxHp - 10, left.MaxHp - 10), (right.hp, left.hp));
        Assert.Empty(Exceptions);
    }

    // The right button raises the shield while held (its guard animation starts the unit's guard) and lowers it on release.
    [Fact]
    public void SubFireGuardsWithTheShield()
    {
        PlayerAvatar player = StartFighting();
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield);

        Press("SubFire");
        Step(5);
        Assert.True(player.isGuardEnabled);
        Release("SubFire");
        Step(5);
        Assert.False(player.isGuardEnabled);
        Assert.Empty(Exceptions);
    }

    /// <summary>
    /// What a spell book in the inventory needs beside the scene's icons: the magic tutorial seen already (a spell book's
    /// first pick-up opens it over the game otherwise).
    /// </summary>
    internal static void SpellIcons() => SaveManager.Current.SetBool("MagicTutorial_New", false);

    /// <summary>A spell book (item id) holding the skill whose prefab carries T, cast with its casting animation.</summary>
    internal static void SpellBook<T>(PlayerAvatar player, int id, Action<T> setup) where T : ActiveSkill
    {
        var skill = ScriptableObject.CreateInstance<ActiveSkillEntity>();
        skill.id = id;
        skill.mpCostsByLevel = new[] { 10 };
        skill.ammo = 1;
        skill.cooldownTime = 1f;
        skill.requireCastingAnimation = true;
        skill.magicDashSpeed = 0f;
        skill.castingCircleOverride = "Circle";
        skill.chagingFxByTier = new[] { EngineLoop.CreatePrefab("Charge") };
        skill.magicPrefab = EngineLoop.CreatePrefab(typeof(T).Name, typeof(NetworkIdentity), typeof(T));
        setup(skill.magicPrefab.GetComponent<T>());
        DataItem(id, EItemType.Charm, typeof(Charm_Magic)).resourcePrefab.GetComponent<Charm_Magic>().skill = skill;
        player.Inventory.AddItem(new ItemMetadata(1, id));
    }

    // Spells in the quick slots, cast from their keys through the casting animation's events: a bolt hurts the monster
    // it is aimed at, a heal heals the caster.
    [Fact]
    public void QuickCastKeysCastTheSpellsInTheirSlots()
    {
        PlayerAvatar player = StartFighting();
        SpellIcons();
        Resources.Register("SpriteFx/Circle", EngineLoop.CreatePrefab("Circle", typeof(SpriteFx)));
        GameObject bolt = EngineLoop.CreatePrefab("Bolt", typeof(NetworkIdentity), typeof(Bullet), typeof(BulletMoveModule_UniformVector2),
            typeof(BulletDestroyModule), typeof(CircleCollider2D));
        bolt.GetComponent<Bullet>().MoveModule = bolt.GetComponent<BulletMoveModule_UniformVector2>();
        bolt.GetComponent<Bullet>().DestroyModule = bolt.GetComponent<BulletDestroyModule>();
        bolt.GetComponent<Bullet>().attackingCollider = bolt.GetComponent<CircleCollider2D>();
        SpellBook<ActiveSkill_Bolt>(player, 310, b => b.boltBulletPrefab = bolt);
        SpellBook<ActiveSkill_HealSelf>(player, 311, h => h.healTableByLevel = new[] { 5f });
        // The mouse aims while a weapon is held.
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield);
        Step(90);
        UnitAvatar monster = MonsterAt(player, 2f);
        player.Networkhp = 50;

        AimAt(monster.transform.position);
        Tap("QuickCast1");
        Step(60);
        Assert.True(monster.hp < monster.MaxHp, $"monster at {monster.hp}");
        Tap("QuickCast2");
        Step(60);
        Assert.True(player.hp > 50, $"player at {player.hp}");
        Assert.Empty(Exceptions);
    }

    // A weapon that names its own animator layer (one synced to the base layer) swings with that layer's clips instead
    // of the default ones: here an attack whose clip strikes twice, its second strike on a fresh target list.
    [Fact]
    public void AWeaponsOwnLayerReplacesTheDefaultClips()
    {
        PlayerAvatar player = StartFighting();
        var controller = (UnityEditor.Animations.AnimatorController)player.GetComponent<WeaponControllerSimple>().animator.runtimeAnimatorController;
        var own = new UnityEditor.Animations.AnimatorControllerLayer { name = "Twice", syncedLayerIndex = 0 };
        var clip = new AnimationClip { length = 0.25f };
        clip.AddEvent(new AnimationEvent { time = 0f, functionName = "BeginAttackAnimation" });
        clip.AddEvent(new AnimationEvent { time = 0.05f, functionName = "CreateBasicAttackProjectile" });
        clip.AddEvent(new AnimationEvent { time = 0.1f, functionName = "ResetSharedTargetList" });
        clip.AddEvent(new AnimationEvent { time = 0.15f, functionName = "CreateBasicAttackProjectile" });
        clip.AddEvent(new AnimationEvent { time = 0.25f, functionName = "EndAttackAnimation" });
        own.SetOverrideMotion(Array.Find(controller.layers[0].stateMachine.states, s => s.state.name == "Attack0").state, clip);
        controller.AddLayer(own);
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield, w => w.GetComponent<WeaponSimple>().animatorLayer = controller.layers.Length - 1);
        UnitAvatar monster = MonsterAt(player, 1f);

        AimAt(monster.transform.position);
        Tap("Fire");
        Step(30);
        Assert.Equal(monster.MaxHp - 20, monster.hp);
        Assert.Empty(Exceptions);
    }

    // The crossbow shoots in its own code, one bolt a click (its own layer's Attack clips raise no bolt of their own),
    // and again on the next click, however short: two taps, two bolts.
    [Fact]
    public void TheCrossbowShootsOneBoltATap()
    {
        PlayerAvatar player = StartFighting();
        var crossbow = (WeaponSimple_Crossbow)Equip(player, typeof(WeaponSimple_Crossbow), EWeaponType.Crossbow, w =>
            (w.GetComponent<WeaponSimple>().animatorLayer, w.GetComponent<WeaponSimple_Crossbow>().defaultMagazineCapacity) = (1, 5));
        int bolts = 0;
        player.GetComponent<WeaponControllerSimple>().OnBaisAttackSwing += idx => bolts++;
        AimAt(player.transform.position + Vector3.right);

        Tap("Fire", 0);
        Step(30);
        Assert.Equal((1, 4), (bolts, crossbow.ammoInCurrentMagazine));
        Tap("Fire", 0);
        Step(30);
        Assert.Equal((2, 3), (bolts, crossbow.ammoInCurrentMagazine));
        Assert.Empty(Exceptions);
    }

    // The dagger's right button with a fury stored plays the fury attack (on the dagger's own layer 2), which spends the
    // fury and hurts the monster in front; the great sword taken next dashes and its dash attack is its own, not the fury.
    [Fact]
    public void TheDaggersSubFireSpendsItsFury()
    {
        PlayerAvatar player = StartFighting();
        var dagger = (WeaponSimple_Dagger)Equip(player, typeof(WeaponSimple_Dagger), EWeaponType.Dagger, w => w.GetComponent<WeaponSimple>().animatorLayer = 2);
        dagger.NetworkcurrentFury = 1;
        UnitAvatar monster = MonsterAt(player, 1f);

        AimAt(monster.transform.position);
        Tap("SubFire");
        Step(30);
        Assert.Equal((0, monster.MaxHp - 10), (dagger.currentFury, monster.hp));

        var weapons = player.GetComponent<WeaponControllerSimple>();
        Resources.Load<WeaponEntity>("Weapon/WeaponSimple_Dagger").id = 8;
        WeaponDatabase.Destroy();
        Equip(player, typeof(WeaponSimple_GreatSword), EWeaponType.GreatSword);
        int dashAttacks = 0;
        weapons.OnBeginDashAttackAnimation += () => dashAttacks++;
        UnitAvatar ahead = MonsterAt(player, 3f);
        AimAt(ahead.transform.position);
        Tap("Dash");
        Tap("Fire");
        Step(30);
        Assert.Equal((1, ahead.MaxHp - 10), (dashAttacks, ahead.hp));
        Assert.Empty(Exceptions);
    }
}
