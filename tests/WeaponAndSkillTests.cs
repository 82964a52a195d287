using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static AIAndUITests;

// The player's weapons, spells and charms as the player's controllers run them, and the sprite animator's state machine.
[Collection("Engine")]
public class WeaponAndSkillTests : IDisposable
{
    // The weapons and items registered here leave the databases as the shipped data alone would fill them.
    public void Dispose()
    {
        EngineLoop.Reset();
        WeaponDatabase.Destroy();
        ItemDatabase.Initialize();
    }

    // ---------- scene built in code, as the editor's prefabs would hold it ----------

    internal static PlayerAvatar StartWithPlayer()
    {
        EngineLoop.Reset();
        Resources.Register("Shadow", EngineLoop.CreatePrefab("Shadow", typeof(SpriteRenderer), typeof(Shadow)));
        Resources.Register("ParticleFx/Blood", EngineLoop.CreatePrefab("Blood", typeof(ParticleFx)));
        GameObject managers = new GameObject("Managers", typeof(CombatManager), typeof(RuntimeFactionManager), typeof(UIManager));
        GameObject camera = new GameObject("GameCamera", typeof(Camera), typeof(TargetTracker));
        camera.AddComponent<GameCamera>().targetTracker = camera.GetComponent<TargetTracker>();

        GameObject player = EngineLoop.CreatePrefab("Player",
            typeof(NetworkIdentity), typeof(CircleCollider2D), typeof(PlayerAvatar), typeof(GridInventory),
            typeof(SkillController), typeof(WeaponControllerSimple), typeof(TopdownRigidbody), typeof(TopdownActorRenderingMetadata));
        player.GetComponent<PlayerAvatar>().Inventory = player.GetComponent<GridInventory>();
        player.GetComponent<TopdownActorRenderingMetadata>().body = Child(player, "Body").transform;
        player.GetComponent<SkillController>().castPoint = Child(player, "CastPoint").transform;
        var controller = player.GetComponent<WeaponControllerSimple>();
        controller.animator = player.AddComponent<Animator>();
        controller.mainWeaponParent = Child(player, "MainWeaponParent").transform;
        controller.subWeaponParent = Child(player, "SubWeaponParent").transform;
        controller.shoulder = Child(player, "Shoulder").AddComponent<WeaponShoulder>();
        controller.shoulder.swingPoint = Child(controller.shoulder.gameObject, "SwingPoint").transform;
        controller.subShoulder = Child(player, "SubShoulder").AddComponent<WeaponShoulder>();
        controller.subShoulder.swingPoint = Child(controller.subShoulder.gameObject, "SwingPoint").transform;

        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        network.playerPrefab = player;
        network.StartHost();
        EngineLoop.Step();
        return NetworkClient.localPlayer.GetComponent<PlayerAvatar>();
    }

    internal static UnitAvatar SpawnEnemy(Vector3 position)
    {
        RuntimeFactionManager.Instance.factionLayers["Monster"] = 1;
        GameObject prefab = EngineLoop.CreatePrefab("Slime", typeof(NetworkIdentity), typeof(UnitAvatar), typeof(TopdownActorRenderingMetadata));
        prefab.GetComponent<TopdownActorRenderingMetadata>().body = Child(prefab, "Body").transform;
        prefab.GetComponent<UnitAvatar>().faction = "Monster";
        GameObject hitbox = Child(prefab, "Hitbox");
        hitbox.layer = CombatManager.Topdown1FLayer;
        hitbox.AddComponent<CircleCollider2D>().radius = 0.25f;
        hitbox.AddComponent<Hitbox>().combatBehaviour = prefab.GetComponent<UnitAvatar>();
        GameObject enemy = Object.Instantiate(prefab, position, Quaternion.identity);
        NetworkServer.Spawn(enemy);
        return enemy.GetComponent<UnitAvatar>();
    }

    /// <summary>A great sword whose combo swings are melee circles of radius 1, in the weapon database as id 7.</summary>
    static WeaponSimple_GreatSword EquipGreatSword(WeaponControllerSimple controller)
    {
        const int swings = 3;
        GameObject melee = EngineLoop.CreatePrefab("Swing", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));
        melee.GetComponent<MeleeCollision_Circle>().radius = 1f;
        var combo = new NewWeaponFireData[swings];
        for (int i = 0; i < swings; i++)
        {
            var swing = ScriptableObject.CreateInstance<NewWeaponFireData_MeleeAttack>();
            swing.projectilePrefab = melee;
            combo[i] = swing;
        }
        GameObject weapon = EngineLoop.CreatePrefab("GreatSword", typeof(NetworkIdentity), typeof(WeaponSimple_GreatSword));
        weapon.GetComponent<WeaponSimple_GreatSword>().basicComboAttacks = combo;
        weapon.GetComponent<WeaponSimple_GreatSword>().weaponType = EWeaponType.GreatSword;
        var entity = ScriptableObject.CreateInstance<WeaponEntity>();
        entity.id = 7;
        entity.mainWeaponPrefab = weapon;
        Resources.Register("Weapon/GreatSword", entity);
        WeaponDatabase.Initialize();
        controller.EquipWeapon(true, entity.id);
        return (WeaponSimple_GreatSword)controller.currentWeapon;
    }

    /// <summary>An item (id) whose resource prefab carries the charm; the item database is reloaded.</summary>
    internal static T CharmItem<T>(int id, Action<T> setup) where T : Charm_Basic
    {
        GameObject prefab = EngineLoop.CreatePrefab(typeof(T).Name, typeof(NetworkIdentity), typeof(T));
        setup(prefab.GetComponent<T>());
        var item = ScriptableObject.CreateInstance<ItemEntity>();
        item.id = id;
        item.type = EItemType.Charm;
        item.resourcePrefab = prefab;
        Resources.Register("Item/" + typeof(T).Name, item);
        ItemDatabase.Initialize();
        return prefab.GetComponent<T>();
    }

    /// <summary>A spell book holding a self-heal that costs `cost` MP, charges `ammo` times and recharges in `cooldown` s.</summary>
    static Charm_Magic EquipHealSpell(PlayerAvatar player, int cost, int ammo, float cooldown)
    {
        Resources.Register("SpriteFx/Circle", EngineLoop.CreatePrefab("Circle", typeof(SpriteFx)));
        var skill = ScriptableObject.CreateInstance<ActiveSkillEntity>();
        skill.mpCostsByLevel = new[] { cost };
        skill.ammo = ammo;
        skill.cooldownTime = cooldown;
        skill.requireCastingAnimation = false;
        skill.magicDashSpeed = 0f;
        skill.castingCircleOverride = "Circle";
        skill.chagingFxByTier = new[] { EngineLoop.CreatePrefab("Charge") };
        skill.magicPrefab = EngineLoop.CreatePrefab("Heal", typeof(NetworkIdentity), typeof(ActiveSkill_HealSelf));
        skill.magicPrefab.GetComponent<ActiveSkill_HealSelf>().healTableByLevel = new[] { 5f };
        CharmItem<Charm_Magic>(300, c => c.skill = skill);
        player.Inventory.AddItem(new ItemMetadata(1, 300));
        EngineLoop.Step();
        return (Charm_Magic)player.Inventory.FindItem(0, 0).Charm;
    }

    /// <summary>One attack animation as its events run it: begin, the swing events, then the end after the swings' time.</summary>
    static void AttackAnimation(WeaponControllerSimple controller, int swingEvents = 1)
    {
        controller.BeginAttackAnimation(0);
        for (int i = 0; i < swingEvents; i++)
        {
            controller.CreateBasicAttackSwing(0);
            EngineLoop.Step();
        }
        StepFor(0.5f);
        controller.EndAttckAnimation();
    }

    internal static void StepFor(float seconds)
    {
        for (float t = 0f; t < seconds - 1e-4f; t += EngineLoop.FrameTime) EngineLoop.Step();
    }

    // ---------- jobs ----------

    // An attack pressed on the player's controller asks the animator for the swing; the swing event creates the
    // melee collision through its pool, which damages the enemy in front by the player's physical damage stat.
    [Fact]
    public void AttackSwingDamagesEnemyInFront()
    {
        PlayerAvatar player = StartWithPlayer();
        player.AddCustomStatUnsafe("PHYSICALDAMAGE", 10);
        var controller = player.GetComponent<WeaponControllerSimple>();
        EquipGreatSword(controller);
        UnitAvatar front = SpawnEnemy(new Vector3(1f, 0.5f));
        UnitAvatar behind = SpawnEnemy(new Vector3(-3f, 0.5f));
        var created = new List<bool>();
        controller.OnSwingCreated += (finisher, projectile) => created.Add(finisher && projectile is MeleeCollision);
        EngineLoop.Step();

        controller.AttackButtonDown(Vector2.right);
        Assert.True(controller.animator.GetBool(AnimHashContainer.Instance.AttackHash));
        controller.BeginAttackAnimation(0);
        controller.CreateBasicAttackSwing(0);
        StepFor(0.5f);
        controller.EndAttckAnimation();

        Assert.Equal(new[] { false }, created);
        Assert.Equal(front.MaxHp - 10, front.hp);
        Assert.Equal(behind.MaxHp, behind.hp);
    }

    // A spell cast from the quick slot spends its MP and its charge, and the book is ready again once its cooldown
    // has passed on the engine clock.
    [Fact]
    public void SpellCastSpendsCostAndRechargesAfterCooldown()
    {
        PlayerAvatar player = StartWithPlayer();
        player.NetworkmaxMp = 100;
        player.Networkmp = 100;
        Charm_Magic book = EquipHealSpell(player, cost: 20, ammo: 1, cooldown: 1f);
        var skills = player.GetComponent<SkillController>();
        StepFor(1f);
        Assert.Equal(1, book.currentAmmo);

        ActiveSkill cast = null;
        book.OnCreateMagic += (charm, skill) => cast = skill;
        skills.CastStart(book, player.transform.position + Vector3.right);
        Assert.IsType<ActiveSkill_HealSelf>(cast);
        Assert.Equal(80, player.MP);
        Assert.Equal(0, book.currentAmmo);
        Assert.Equal(ECanUseSkillResult.Failed_NotYet, book.CanCast(player));

        StepFor(0.9f);
        Assert.Equal(0, book.currentAmmo);
        Assert.InRange(book.CooldownRatio, 0.05f, 0.15f);
        StepFor(0.15f);
        Assert.Equal(1, book.currentAmmo);
        Assert.Equal(ECanUseSkillResult.Succeeded, book.CanCast(player));
    }

    // A charm in the inventory applies its effect to its holder; taking it out removes the effect.
    [Fact]
    public void CharmEffectFollowsTheInventory()
    {
        PlayerAvatar player = StartWithPlayer();
        CharmItem<Charm_IncreaseMP>(301, c => c.addMPByLevel = new[] { 30, 40, 50, 60, 70, 80 });
        int before = player.MaxMp;

        player.Inventory.AddItem(new ItemMetadata(2, 301));
        Charm_Basic charm = player.Inventory.FindItem(0, 0).Charm;
        Assert.True(charm.IsEffectEnabled);
        Assert.Equal(before + 30, player.MaxMp);

        Assert.Equal(ItemDeletionResult.Success, player.Inventory.DecreaseItemQuantity(0, 0, 1));
        Assert.False(charm.IsEffectEnabled);
        Assert.Equal(before, player.MaxMp);
    }

    /// <summary>Receives the animation's frame events (an [AnimatorEvent] method found by component and method name).</summary>
    class FrameEventProbe : MonoBehaviour
    {
        public int hits;
        void Hit() { hits++; }
    }

    static AnimationSet.StateInfo State(string name, bool repeat, params Sprite[] frames)
    {
        var state = new AnimationSet.StateInfo { state = name, repeat = repeat, fps = 10 };
        for (int i = 0; i < frames.Length; i++) state.timeline.Add(new AnimationSet.StateInfo.SpriteKeyFrame { frameIdx = i, sprite = frames[i] });
        return state;
    }

    // A casting circle: BEGIN plays to its end before LOOP (wait-for-end), LOOP repeats until EndRequest moves it to END
    // at once (trigger), END plays to its end and exits, which returns the effect to its pool; frames put their sprite
    // on the renderer and raise their events.
    [Fact]
    public void AnimatorWalksItsTransitionsAndRaisesEvents()
    {
        EngineLoop.Reset();
        Sprite[] sprites = new Sprite[2];
        for (int i = 0; i < 2; i++) sprites[i] = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        var set = ScriptableObject.CreateInstance<AnimationSet>();
        AnimationSet.StateInfo begin = State("BEGIN", false, sprites);
        begin.frameEvents.Add(new AnimationSet.StateInfo.FrameEvent { frame = 1, events = { new AnimationSet.StateInfo.Event { componentName = nameof(FrameEventProbe), methodName = "Hit" } } });
        set.sprites.Add(begin);
        set.sprites.Add(State("LOOP", true, sprites));
        set.sprites.Add(State("END", false, sprites));

        GameObject prefab = EngineLoop.CreatePrefab("Circle", typeof(SpriteFx), typeof(SpriteFxAnimation_MagicCircle), typeof(FrameEventProbe));
        GameObject body = Child(prefab, "Body");
        body.AddComponent<SpriteRenderer>();
        var animator = body.AddComponent<Animator2D_SpriteRenderer>();
        animator.animationSet = set;
        animator.entryState = "BEGIN";
        var fx = prefab.GetComponent<SpriteFx>();
        fx.animator2D = animator;
        fx.overrideAnimationTransition = prefab.GetComponent<SpriteFxAnimation_MagicCircle>();

        SpriteFx circle = SpriteFx.Pool.Spawn(prefab, Vector3.zero);
        var shown = circle.GetComponentInChildren<Animator2D_SpriteRenderer>();
        var renderer = shown.GetComponent<SpriteRenderer>();
        var probe = circle.GetComponent<FrameEventProbe>();
        int exits = 0;
        shown.onExit += () => exits++;
        Assert.Equal("BEGIN", shown.CurrentStateName);
        Assert.Same(sprites[0], renderer.sprite);

        StepFor(0.15f);
        Assert.Equal("BEGIN", shown.CurrentStateName);
        Assert.Same(sprites[1], renderer.sprite);
        Assert.Equal(1, probe.hits);
        StepFor(0.1f);
        Assert.Equal("LOOP", shown.CurrentStateName);
        StepFor(1f);
        Assert.Equal("LOOP", shown.CurrentStateName);

        ((SpriteFxAnimation_MagicCircle)circle.overrideAnimationTransition).EndRequest = true;
        EngineLoop.Step();
        Assert.Equal("END", shown.CurrentStateName);
        Assert.Equal(0, exits);
        StepFor(0.25f);
        Assert.Equal(1, exits);
        Assert.False(circle.IsSpawned);
        Assert.False(circle.gameObject.activeSelf);

        // The pool hands the same effect out again, restarted at its entry state.
        Assert.Same(circle, SpriteFx.Pool.Spawn(prefab, Vector3.zero));
        Assert.Equal("BEGIN", shown.CurrentStateName);
        StepFor(0.3f);
        Assert.Equal("LOOP", shown.CurrentStateName);
        Assert.Equal(2, probe.hits);
    }

    // ---------- rules ----------

    // The great sword's sweep charges while the sub button is held: released before the hold time it is dropped, held to
    // it the sweep fires; quick sweep halves the hold time.
    [Theory]
    [InlineData(false, 0.3f, false)]
    [InlineData(false, 0.55f, true)]
    [InlineData(true, 0.3f, true)]
    public void SweepFiresOnlyOnceChargedToItsHoldTime(bool quickSweep, float hold, bool fires)
    {
        PlayerAvatar player = StartWithPlayer();
        var controller = player.GetComponent<WeaponControllerSimple>();
        WeaponSimple_GreatSword sword = EquipGreatSword(controller);
        sword.quickSweep = quickSweep;
        EngineLoop.Step();

        controller.SubAttackButtonDown(Vector2.right);
        StepFor(hold);
        controller.SubAttackButtonUp();
        EngineLoop.Step();

        Assert.Equal(fires, controller.animator.GetBool(AnimHashContainer.Instance.SweepHash));
        Assert.False(controller.animator.GetBool(AnimHashContainer.Instance.IsChargingHash));
        Assert.Equal(0f, controller.chargingRatioForUI);
    }

    // Only the swing at the weapon's final combo index is reported as the combo finisher.
    [Fact]
    public void OnlyTheFinalComboSwingIsTheFinisher()
    {
        PlayerAvatar player = StartWithPlayer();
        var controller = player.GetComponent<WeaponControllerSimple>();
        WeaponSimple_GreatSword sword = EquipGreatSword(controller);
        var finishers = new List<bool>();
        controller.OnSwingCreated += (finisher, projectile) => finishers.Add(finisher);
        EngineLoop.Step();

        for (int swing = 0; swing < 3; swing++)
        {
            controller.BeginAttackAnimation(swing);
            controller.CreateBasicAttackSwing(swing);
            controller.EndAttckAnimation();
        }
        Assert.Equal(new[] { false, false, true }, finishers);
    }

    // Without the MP for its cost a spell fails with "not enough mana": nothing is spent and no charge is used.
    [Fact]
    public void SpellWithoutEnoughMpSpendsNothing()
    {
        PlayerAvatar player = StartWithPlayer();
        player.NetworkmaxMp = 100;
        Charm_Magic book = EquipHealSpell(player, cost: 20, ammo: 1, cooldown: 1f);
        var skills = player.GetComponent<SkillController>();
        var results = new List<ECanUseSkillResult>();
        skills.OnUsedMagicClientside += results.Add;
        StepFor(1.05f);
        player.Networkmp = 10;

        skills.CastStart(book, player.transform.position + Vector3.right);
        Assert.Equal(new[] { ECanUseSkillResult.Failed_NotEnoughMana }, results);
        Assert.Equal(10, player.MP);
        Assert.Equal(1, book.currentAmmo);
    }

    // Two charges do not make two casts at once: the caster's global cooldown holds the second until it has passed.
    [Fact]
    public void GlobalCooldownHoldsTheNextCast()
    {
        PlayerAvatar player = StartWithPlayer();
        player.NetworkmaxMp = 100;
        player.Networkmp = 100;
        Charm_Magic book = EquipHealSpell(player, cost: 10, ammo: 2, cooldown: 0.5f);
        var skills = player.GetComponent<SkillController>();
        StepFor(1.05f);
        Assert.Equal(2, book.currentAmmo);

        skills.CastStart(book, player.transform.position + Vector3.right);
        EngineLoop.Step();
        skills.CastStart(book, player.transform.position + Vector3.right);
        Assert.Equal(90, player.MP);
        Assert.True(skills.IsInGlobalCooldown);

        StepFor(0.3f);
        Assert.False(skills.IsInGlobalCooldown);
        skills.CastStart(book, player.transform.position + Vector3.right);
        Assert.Equal(80, player.MP);
    }

    // The axe's hits fill its rage; once a rage ended, its effect gone back to the pool and taken by another, the next
    // rage leaves that other effect to its owner.
    [Fact]
    public void AxeRageLeavesAnEndedRagesEffectAlone()
    {
        PlayerAvatar player = StartWithPlayer();
        var simple = player.GetComponent<WeaponControllerSimple>();
        var owner = player.gameObject.AddComponent<NewWeaponController>();
        (owner.animator, owner.shoulder, owner.subShoulder) = (simple.animator, simple.shoulder, simple.subShoulder);
        GameObject melee = EngineLoop.CreatePrefab("Swing", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));
        melee.GetComponent<MeleeCollision_Circle>().radius = 1f;
        var swing = ScriptableObject.CreateInstance<NewWeaponFireData_MeleeAttack>();
        swing.projectilePrefab = melee;
        GameObject rageFx = EngineLoop.CreatePrefab("RageFx", typeof(SpriteFx));
        var axe = new GameObject("Axe").AddComponent<NewWeapon_Axe>();
        (axe.minimumDamage, axe.maximumDamage, axe.fireDatas) = (1f, 1f, new NewWeaponFireData[] { swing });
        typeof(NewWeapon_Axe).GetField("rageFxPrefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(axe, rageFx);
        axe.Equip(owner);
        axe.Activate();
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0.5f));
        axe.Aim(enemy.transform.position);
        void Rage()
        {
            for (int hit = 0; hit < 6; hit++)
            {
                axe.Fire(0, player.transform.position, Vector3.zero);
                StepFor(0.1f);
            }
        }

        Rage();
        Assert.Equal(1f, axe.RageValue);
        axe.UseRageValue(1f);
        var otherOwner = new GameObject("OtherAxe");
        SpriteFx other = SpriteFx.Pool.Spawn(rageFx, Vector3.zero, otherOwner);
        Rage();
        Assert.Equal(1f, axe.RageValue);
        Assert.Same(otherOwner, other.Owner);
    }

    // Cooldown recovery speed shortens (or lengthens) each recharge cycle: base 2 s at +100 % takes 1 s, at -50 % 4 s.
    [Theory]
    [InlineData(0, 2f)]
    [InlineData(100, 1f)]
    [InlineData(-50, 4f)]
    public void RecoverySpeedScalesTheRechargeCycle(int recoverySpeed, float cycle)
    {
        PlayerAvatar player = StartWithPlayer();
        player.AddCustomStat(ECustomStat.CooldownRecoverySpeed, recoverySpeed);
        Charm_Magic book = EquipHealSpell(player, cost: 0, ammo: 1, cooldown: 2f);
        StepFor(cycle - 0.1f);
        Assert.Equal(0, book.currentAmmo);
        StepFor(0.15f);
        Assert.Equal(1, book.currentAmmo);
    }

    // Swing damage is the related stat plus the weapon and basic-attack bonus percent of it (clamped at -100 %), then
    // the final weapon damage percent scales the base part only: base 50, bonus 20, final 10 gives 65.
    [Theory]
    [InlineData(50, 20, 10, 65)]
    [InlineData(40, -50, 0, 20)]
    [InlineData(10, 0, 100, 20)]
    [InlineData(30, -200, 0, 0)]
    public void SwingDamageFollowsTheWeaponStats(int physical, int weaponBonus, int finalDamage, int expected)
    {
        PlayerAvatar player = StartWithPlayer();
        player.AddCustomStatUnsafe("PHYSICALDAMAGE", physical);
        player.AddCustomStat(ECustomStat.WeaponDamageBonus, weaponBonus);
        player.AddCustomStat(ECustomStat.FinalWeaponDamage, finalDamage);
        var controller = player.GetComponent<WeaponControllerSimple>();
        EquipGreatSword(controller);
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0.5f));
        EngineLoop.Step();

        AttackAnimation(controller);
        Assert.Equal(enemy.MaxHp - expected, enemy.hp);
    }

    // The MP an attack paid (set by its animation) raises that attack's swings by the MP skill damage stat; the next
    // attack, unpaid, deals the plain damage.
    [Fact]
    public void MpPaidForAnAttackBoostsOnlyThatAttack()
    {
        PlayerAvatar player = StartWithPlayer();
        player.AddCustomStatUnsafe("PHYSICALDAMAGE", 10);
        player.AddCustomStatUnsafe("MPSKILLDAMAGE", 50);
        var controller = player.GetComponent<WeaponControllerSimple>();
        EquipGreatSword(controller);
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0.5f));
        EngineLoop.Step();

        controller.SetMpConsumedAttackTriggerFromAnimationValue(5);
        AttackAnimation(controller);
        Assert.Equal(enemy.MaxHp - 15, enemy.hp);
        AttackAnimation(controller);
        Assert.Equal(enemy.MaxHp - 25, enemy.hp);
    }

    // The swings of one attack animation share their targets: a target is hit once per animation, and again by the next.
    [Fact]
    public void OneAttackHitsATargetOnceAcrossItsSwings()
    {
        PlayerAvatar player = StartWithPlayer();
        player.AddCustomStatUnsafe("PHYSICALDAMAGE", 10);
        var controller = player.GetComponent<WeaponControllerSimple>();
        EquipGreatSword(controller);
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0.5f));
        EngineLoop.Step();

        AttackAnimation(controller, swingEvents: 3);
        Assert.Equal(enemy.MaxHp - 10, enemy.hp);
        AttackAnimation(controller, swingEvents: 1);
        Assert.Equal(enemy.MaxHp - 20, enemy.hp);
    }

    // Extra levels on a held charm re-apply its effect at the new level, capped at the charm's max level; when they
    // are cleared the effect returns to the base level.
    [Theory]
    [InlineData(2, 50)]
    [InlineData(9, 80)]
    public void CharmLevelChangeReappliesItsEffect(int extraLevels, int bonus)
    {
        PlayerAvatar player = StartWithPlayer();
        CharmItem<Charm_IncreaseMP>(301, c => c.addMPByLevel = new[] { 30, 40, 50, 60, 70, 80 });
        int before = player.MaxMp;
        player.Inventory.AddItem(new ItemMetadata(2, 301));

        player.Inventory.AddDungeonTempLevel(new ItemPosition(0, 0), extraLevels);
        Assert.Equal(before + bonus, player.MaxMp);
        player.Inventory.ClearDungeonTempLevels();
        Assert.Equal(before + 30, player.MaxMp);
    }

    // The great sword swings where the player aims: the swing's hit area turns toward the aimed direction (the game's
    // angles are taken from up, positive to the left).
    [Theory]
    [InlineData(1f, 0f, -90f)]
    [InlineData(-1f, 0f, 90f)]
    [InlineData(0f, 1f, 0f)]
    public void SwingTurnsTowardTheAim(float x, float y, float angle)
    {
        PlayerAvatar player = StartWithPlayer();
        var controller = player.GetComponent<WeaponControllerSimple>();
        EquipGreatSword(controller);
        ProjectileBase swing = null;
        controller.OnSwingCreated += (finisher, projectile) => swing = projectile;
        EngineLoop.Step();

        controller.AttackButtonDown(new Vector2(x, y));
        controller.BeginAttackAnimation(0);
        controller.CreateBasicAttackSwing(0);
        Assert.Equal(0f, Mathf.DeltaAngle(angle, swing.transform.eulerAngles.z), 3);
    }

    // A charm for one weapon type works only while that weapon is wielded, whichever comes first.
    [Fact]
    public void WeaponCharmFollowsTheWieldedWeapon()
    {
        PlayerAvatar player = StartWithPlayer();
        var controller = player.GetComponent<WeaponControllerSimple>();
        CharmItem<Charm_IncreaseMP>(301, c =>
        {
            c.addMPByLevel = new[] { 30, 40, 50, 60, 70, 80 };
            c.isWeaponRelatedCharm = true;
            c.relatedWeapon = EWeaponType.GreatSword;
        });
        int before = player.MaxMp;
        player.Inventory.AddItem(new ItemMetadata(2, 301));
        Assert.Equal(before, player.MaxMp);

        EquipGreatSword(controller);
        Assert.Equal(before + 30, player.MaxMp);
        controller.UnequipWeapon();
        Assert.Equal(before, player.MaxMp);
    }
}
