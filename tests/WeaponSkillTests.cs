using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static AIAndUITests;
using static WeaponAndSkillTests;

// The special weapons (crossbow ammo and reload, shield block), weapon addons and the weapon skills equipped from charms.
[Collection("Engine")]
public class WeaponSkillTests : IDisposable
{
    public void Dispose()
    {
        EngineLoop.Reset();
        WeaponDatabase.Destroy();
        ItemDatabase.Initialize();
    }

    // ---------- scene built in code: WeaponAndSkillTests.StartWithPlayer, SpawnEnemy, StepFor; AIAndUITests.Child ----------

    /// <summary>A weapon of type T (database id 7) whose swings are melee circles of radius 1 of the given element;
    /// `setup` fills its prefab (addons go on child objects of it).</summary>
    static T Equip<T>(WeaponControllerSimple controller, EWeaponType type, Action<GameObject> setup = null,
        EDamageElementalType element = EDamageElementalType.Physical) where T : WeaponSimple
    {
        GameObject melee = EngineLoop.CreatePrefab("Swing", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));
        melee.GetComponent<MeleeCollision_Circle>().radius = 1f;
        var combo = new NewWeaponFireData[3];
        for (int i = 0; i < combo.Length; i++)
        {
            var swing = ScriptableObject.CreateInstance<NewWeaponFireData_MeleeAttack>();
            swing.projectilePrefab = melee;
            swing.damageElementalType = element;
            combo[i] = swing;
        }
        GameObject weapon = EngineLoop.CreatePrefab(typeof(T).Name, typeof(NetworkIdentity), typeof(T));
        weapon.GetComponent<T>().basicComboAttacks = combo;
        weapon.GetComponent<T>().weaponType = type;
        setup?.Invoke(weapon);
        var entity = ScriptableObject.CreateInstance<WeaponEntity>();
        entity.id = 7;
        entity.mainWeaponPrefab = weapon;
        Resources.Register("Weapon/" + typeof(T).Name, entity);
        WeaponDatabase.Initialize();
        controller.EquipWeapon(true, entity.id);
        return (T)controller.currentWeapon;
    }

    /// <summary>A weapon skill charm (item 302) whose skill is the dagger's fury costing `cost` MP with a `cooldown` s
    /// cooldown; the player holds a dagger (or `inHand`) through the weapon controller of the sub actions.</summary>
    static (WeaponSkillController skills, WeaponController weapons) EquipFurySkill(PlayerAvatar player, int cost, float cooldown,
        EWeaponType inHand = EWeaponType.Dagger)
    {
        var simple = player.GetComponent<WeaponControllerSimple>();
        var weapons = player.gameObject.AddComponent<WeaponController>();
        weapons.animator = simple.animator;
        weapons.shoulder = simple.shoulder;
        var skills = player.gameObject.AddComponent<WeaponSkillController>();

        var wield = ScriptableObject.CreateInstance<WeaponWieldEntity>();
        wield.weaponType = inHand;
        var entity = ScriptableObject.CreateInstance<WeaponEntity>();
        entity.wieldEntity = wield;
        var weapon = new GameObject("Dagger").AddComponent<WeaponBasic>();
        weapon.ConnectEntity(entity);
        weapon.Equip(weapons);

        var skill = ScriptableObject.CreateInstance<WeaponSkillEntity>();
        skill.cost = cost;
        skill.cooldownTime = cooldown;
        skill.weaponType = EWeaponType.Dagger;
        skill.skillPrefab = EngineLoop.CreatePrefab("Fury", typeof(NetworkIdentity), typeof(WeaponSkillSubAction_Fury));
        GameObject prefab = EngineLoop.CreatePrefab("SkillCharm", typeof(NetworkIdentity), typeof(Charm_WeaponSkill));
        prefab.GetComponent<Charm_WeaponSkill>().skill = skill;
        var item = ScriptableObject.CreateInstance<ItemEntity>();
        item.id = 302;
        item.type = EItemType.Charm;
        item.resourcePrefab = prefab;
        Resources.Register("Item/Charm_WeaponSkill", item);
        ItemDatabase.Initialize();
        player.Inventory.AddItem(new ItemMetadata(1, 302));
        EngineLoop.Step();
        return (skills, weapons);
    }

    /// <summary>A crossbow of `capacity` bolts a magazine and `magazines` magazines that may shoot every 0.2 s.</summary>
    static WeaponSimple_Crossbow EquipCrossbow(WeaponControllerSimple controller, int capacity, int magazines = 1, UI_ReloadBar bar = null)
    {
        var crossbow = Equip<WeaponSimple_Crossbow>(controller, EWeaponType.Crossbow, w =>
        {
            w.GetComponent<WeaponSimple_Crossbow>().reloadBarPrefab = bar;
            w.GetComponent<WeaponSimple_Crossbow>().defaultMagazineCapacity = capacity;
            w.GetComponent<WeaponSimple_Crossbow>().defaultMagazineCount = magazines;
            w.GetComponent<WeaponSimple_Crossbow>().fireIntervalTimer = new Timer(0.2f);
        });
        EngineLoop.Step();
        return crossbow;
    }

    /// <summary>A dagger (with the given addons on it) in the hand of a player with 100 MP, who can be hit by an enemy
    /// standing at (1, 0) and shows the hit on the HUD.</summary>
    static (WeaponSimple_Dagger, UnitAvatar) EquipDaggerFacingEnemy(PlayerAvatar player, params Type[] addons)
    {
        ShowDamageOnHud();
        player.faction = "Player";
        RuntimeFactionManager.Instance.factionLayers["Player"] = 2;
        player.NetworkmaxMp = 100;
        player.Networkmp = 100;
        var dagger = Equip<WeaponSimple_Dagger>(player.GetComponent<WeaponControllerSimple>(), EWeaponType.Dagger, w =>
        {
            var list = new List<WeaponAddon>();
            foreach (Type addon in addons) list.Add((WeaponAddon)Child(w, addon.Name).AddComponent(addon));
            w.GetComponent<WeaponSimple>().addons = list.ToArray();
        });
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0f));
        CombatManager.Instance.parryFxPrefab = EngineLoop.CreatePrefab("ParryFx", typeof(SpriteRenderer));
        EngineLoop.Step();
        return (dagger, enemy);
    }

    static void Swing(WeaponControllerSimple controller)
    {
        controller.BeginAttackAnimation(0);
        controller.CreateBasicAttackSwing(0);
        StepFor(0.5f);
        controller.EndAttckAnimation();
    }

    /// <summary>What a landed hit shows, as CombatTests builds it: options, the HUD root and the UI pool's
    /// guard arc and damage text.</summary>
    static void ShowDamageOnHud()
    {
        GameObject options = EngineLoop.CreatePrefab("OptionsBinding", typeof(OptionsBinding));
        options.GetComponent<OptionsBinding>().actionAsset = ScriptableObject.CreateInstance<UnityEngine.InputSystem.InputActionAsset>();
        Object.Instantiate(options);
        GameObject hud = Child(UIManager.Instance.gameObject, "HUD");
        foreach (Type type in new[] { typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(UIRoot) }) hud.AddComponent(type);
        hud.GetComponent<UIRoot>().rootType = EUIObjectPoolingParent.HUD;
        GameObject arc = EngineLoop.CreatePrefab("ShieldDefenseRange", typeof(RectTransform), typeof(UI_ShieldDefenseRange));
        arc.GetComponent<UI_ShieldDefenseRange>().l = Child(arc, "L").AddComponent<UnityEngine.UI.Image>();
        arc.GetComponent<UI_ShieldDefenseRange>().r = Child(arc, "R").AddComponent<UnityEngine.UI.Image>();
        var pooling = (List<UI_ObjectPoolable>)typeof(UIManager)
            .GetField("poolingPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(UIManager.Instance);
        pooling.Add(arc.GetComponent<UI_ShieldDefenseRange>());
        pooling.Add(EngineLoop.CreatePrefab("DamageParticle", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(UI_DamageParticle))
            .GetComponent<UI_DamageParticle>());
    }

    internal static DamageInstance Hit(UnitAvatar from, UnitAvatar to, float damage)
    {
        return DamageInstance.GetDamage(from, "Test", to.transform.position, -1L, damage, EDamageType.Slice,
            EDamageFromType.DirectAttack, (Vector2)(to.transform.position - from.transform.position));
    }

    // ---------- jobs ----------

    // Held fire spends one bolt a shot; the last bolt of the last magazine starts the timed reload, which refills the
    // magazine once its time has passed.
    [Fact]
    public void CrossbowSpendsAmmoPerShotAndReloadsWhenEmpty()
    {
        PlayerAvatar player = StartWithPlayer();
        var controller = player.GetComponent<WeaponControllerSimple>();
        WeaponSimple_Crossbow crossbow = EquipCrossbow(controller, capacity: 3);
        int shots = 0;
        controller.OnBaisAttackSwing += idx => shots++;
        Assert.Equal(3, crossbow.ammoInCurrentMagazine);

        controller.AttackButtonDown(Vector2.right);
        StepFor(0.3f);
        Assert.Equal(1, shots);
        Assert.Equal(2, crossbow.ammoInCurrentMagazine);
        StepFor(0.4f);
        Assert.Equal(3, shots);
        Assert.Equal(0, crossbow.ammoInCurrentMagazine);
        Assert.True(crossbow.isReloading);
        StepFor(1f);
        Assert.Equal(3, shots);
        controller.AttackButtonUp();

        StepFor(1.2f);
        Assert.False(crossbow.isReloading);
        Assert.Equal(3, crossbow.ammoInCurrentMagazine);
    }

    // The shield's sub button raises the guard pose; the guard animation's event puts the guard up, which turns a hit
    // from the front away, and releasing the button lets the animation put it down again.
    [Fact]
    public void ShieldBlocksHitsWhileTheGuardIsHeld()
    {
        PlayerAvatar player = StartWithPlayer();
        var controller = player.GetComponent<WeaponControllerSimple>();
        Equip<WeaponSimple_SwordAndShield>(controller, EWeaponType.SwordAndShield);
        player.NetworkmaxMp = 100;
        player.Networkmp = 100;
        player.faction = "Player";
        RuntimeFactionManager.Instance.factionLayers["Player"] = 2;
        ShowDamageOnHud();
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0f));
        EngineLoop.Step();

        controller.SubAttackButtonDown(Vector2.right);
        Assert.True(controller.animator.GetBool(AnimHashContainer.Instance.GuardHash));
        controller.SendMessageToWeapon("StartGuard");
        Assert.True(player.isGuardEnabled);
        player.aimObject.transform.position = enemy.transform.position;
        Assert.Equal(EApplyDamageResult.Fail_Block, player.ApplyDamage(Hit(enemy, player, 30)));
        float hp = player.hp;

        controller.SubAttackButtonUp();
        Assert.False(controller.animator.GetBool(AnimHashContainer.Instance.GuardHash));
        controller.SendMessageToWeapon("StopGuard");
        Assert.False(player.isGuardEnabled);
        Assert.Equal(EApplyDamageResult.Success, player.ApplyDamage(Hit(enemy, player, 30)));
        Assert.Equal(hp - 30, player.hp);
    }

    // An elemental addon on a fire weapon adds its damage to each hit while the weapon is wielded, and is taken back
    // when the weapon is put away.
    [Fact]
    public void ElementalAddonAddsToHitsWhileWielded()
    {
        PlayerAvatar player = StartWithPlayer();
        player.AddCustomStat(ECustomStat.FireDamage, 10);
        var controller = player.GetComponent<WeaponControllerSimple>();
        Equip<WeaponSimple_GreatSword>(controller, EWeaponType.GreatSword, w =>
        {
            var addon = Child(w, "Addon").AddComponent<WeaponAddonCommon_AdditionalElementalDamage>();
            addon.elementalType = EDamageElementalType.Fire;
            addon.additionalDamage = 5;
            w.GetComponent<WeaponSimple>().addons = new WeaponAddon[] { addon };
        }, EDamageElementalType.Fire);
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0.5f));
        EngineLoop.Step();

        Swing(controller);
        Assert.Equal(enemy.MaxHp - 15, enemy.hp);
        controller.UnequipWeapon();
        Assert.Equal(10, player.GetCustomStat(ECustomStat.FireDamage));
    }
    // A weapon skill charm in the inventory fills a skill slot that must cool down first; the selected skill, used
    // with its weapon in hand, spends its cost, starts its sub action (the fury's attack animation) and cools down
    // again once the action is over.
    [Fact]
    public void WeaponSkillSpendsItsCostAndCoolsDownAfterItsAction()
    {
        PlayerAvatar player = StartWithPlayer();
        player.NetworkmaxMp = 100;
        player.Networkmp = 100;
        var (skills, weapons) = EquipFurySkill(player, cost: 30, cooldown: 1f);
        var results = new List<ECanUseSkillResult>();
        skills.OnUsedSkill += results.Add;
        Assert.Equal(1, skills.SkillSlotCount);
        skills.SelectSkillSlot(0);

        Assert.False(skills.OnWeaponSkillButtonDown());
        StepFor(1.05f);
        Assert.True(skills.OnWeaponSkillButtonDown());
        Assert.Equal(new[] { ECanUseSkillResult.Failed_NotYet, ECanUseSkillResult.Succeeded }, results);
        Assert.Equal(70, player.MP);
        Assert.True(weapons.IsDoingSubAction);
        Assert.True(weapons.animator.GetBool(AnimHashContainer.Instance.SkillAttackHash));
        Assert.False(skills.GetEquippedSkill(0).IsReady);

        StepFor(1.05f);
        Assert.False(skills.GetEquippedSkill(0).IsReady);
        weapons.CancelAction();
        EngineLoop.Step();
        Assert.False(weapons.IsDoingSubAction);
        StepFor(1.05f);
        Assert.True(skills.GetEquippedSkill(0).IsReady);
    }
    // The dagger's parry pays its MP when the parry animation begins; a hit parried in its window refunds half and
    // charges fury, which the next sub press spends on a fury attack (its animation, special 20, uses the charge).
    [Fact]
    public void DaggerParryChargesFuryThatTheFuryAttackSpends()
    {
        PlayerAvatar player = StartWithPlayer();
        var controller = player.GetComponent<WeaponControllerSimple>();
        var (dagger, enemy) = EquipDaggerFacingEnemy(player);
        Animator animator = controller.animator;

        controller.SubAttackButtonDown(Vector2.right);
        Assert.True(animator.GetBool(AnimHashContainer.Instance.ParryHash));
        controller.BeginSpecialAttackAnimation(10);
        controller.StartParryInvincible(0.3f);
        Assert.Equal(90, player.MP);
        Assert.NotEqual(EApplyDamageResult.Success, player.ApplyDamage(Hit(enemy, player, 30)));
        Assert.Equal(95, player.MP);
        Assert.Equal(1, dagger.currentFury);
        controller.EndAttckAnimation();

        animator.ResetTrigger(AnimHashContainer.Instance.ParryHash);
        controller.SubAttackButtonDown(Vector2.right);
        Assert.False(animator.GetBool(AnimHashContainer.Instance.ParryHash));
        Assert.True(animator.GetBool(AnimHashContainer.Instance.DashAttackHash));
        controller.BeginSpecialAttackAnimation(20);
        Assert.Equal(0, dagger.currentFury);
        Assert.Equal(95, player.MP);
    }

    // ---------- rules ----------

    // A used weapon skill starts the global cooldown: a second skill ready again within its second is refused, and
    // goes once the second is over.
    [Fact]
    public void WeaponSkillStartsTheGlobalCooldown()
    {
        PlayerAvatar player = StartWithPlayer();
        player.NetworkmaxMp = 100;
        player.Networkmp = 100;
        var (skills, weapons) = EquipFurySkill(player, cost: 30, cooldown: 0.1f);
        skills.SelectSkillSlot(0);
        StepFor(0.2f);

        Assert.True(skills.OnWeaponSkillButtonDown());
        Assert.True(skills.IsInGlobalCooldown);
        weapons.CancelAction();
        StepFor(0.2f);
        Assert.True(skills.GetEquippedSkill(0).IsReady);
        int mp = player.MP;
        Assert.False(skills.OnWeaponSkillButtonDown());
        Assert.Equal(mp, player.MP);
        StepFor(1f);
        Assert.True(skills.OnWeaponSkillButtonDown());
    }

    // A staff's fire pressed again before its release slows the wielder once; the release gives the speed back.
    [Fact]
    public void StaffPressedTwiceSlowsOnce()
    {
        PlayerAvatar player = StartWithPlayer();
        var controller = player.GetComponent<WeaponControllerSimple>();
        Equip<WeaponSimple_Staff>(controller, EWeaponType.Staff);
        EngineLoop.Step();
        float speed = player.moveSpeedMultiplier;

        controller.AttackButtonDown(Vector2.right);
        controller.AttackButtonDown(Vector2.right);
        Assert.Equal(speed - 0.4f, player.moveSpeedMultiplier, 3);
        controller.AttackButtonUp();
        Assert.Equal(speed, player.moveSpeedMultiplier, 3);
    }

    // A weapon skill that fails its checks spends nothing, starts nothing and stays ready: casting blocked and no MP
    // are reported, a weapon of another type in hand refuses silently.
    [Theory]
    [InlineData("blocked", ECanUseSkillResult.Failed_Common)]
    [InlineData("noMana", ECanUseSkillResult.Failed_NotEnoughMana)]
    [InlineData("otherWeapon", null)]
    public void FailedWeaponSkillSpendsNothing(string state, ECanUseSkillResult? reported)
    {
        PlayerAvatar player = StartWithPlayer();
        player.NetworkmaxMp = 100;
        player.Networkmp = 100;
        var (skills, weapons) = EquipFurySkill(player, cost: 30, cooldown: 1f, state == "otherWeapon" ? EWeaponType.GreatSword : EWeaponType.Dagger);
        var results = new List<ECanUseSkillResult>();
        skills.OnUsedSkill += results.Add;
        skills.SelectSkillSlot(0);
        StepFor(1.05f);
        if (state == "noMana") player.Networkmp = 20;
        if (state == "blocked") skills.CanCast = false;

        Assert.False(skills.OnWeaponSkillButtonDown());
        Assert.Equal(reported.HasValue ? new[] { reported.Value } : new ECanUseSkillResult[0], results);
        Assert.Equal(state == "noMana" ? 20 : 100, player.MP);
        Assert.False(weapons.IsDoingSubAction);
        Assert.True(skills.GetEquippedSkill(0).IsReady);
    }

    // A spare magazine is swapped in at once when the current one runs dry; only the last one empty starts a reload.
    [Fact]
    public void CrossbowSwapsInASpareMagazineBeforeReloading()
    {
        PlayerAvatar player = StartWithPlayer();
        var controller = player.GetComponent<WeaponControllerSimple>();
        WeaponSimple_Crossbow crossbow = EquipCrossbow(controller, capacity: 2, magazines: 2);

        controller.AttackButtonDown(Vector2.right);
        StepFor(0.5f);
        Assert.Equal(2, crossbow.ammoInCurrentMagazine);
        Assert.Equal(1, crossbow.remainingMagazineCount);
        Assert.False(crossbow.isReloading);
        StepFor(0.4f);
        Assert.True(crossbow.isReloading);
        controller.AttackButtonUp();
        StepFor(2.05f);
        Assert.Equal(2, crossbow.ammoInCurrentMagazine);
        Assert.Equal(2, crossbow.remainingMagazineCount);
    }

    // The reload button refills a part-spent magazine after the reload time, which the reload speed stat shortens
    // (+100 % halves it).
    [Theory]
    [InlineData(0, 2f)]
    [InlineData(100, 1f)]
    public void ReloadTakesTheReloadTimeOverItsSpeed(int reloadSpeed, float seconds)
    {
        PlayerAvatar player = StartWithPlayer();
        player.AddCustomStatUnsafe("CROSSBOWRELOADSPEED", reloadSpeed);
        var controller = player.GetComponent<WeaponControllerSimple>();
        WeaponSimple_Crossbow crossbow = EquipCrossbow(controller, capacity: 4);
        controller.AttackButtonDown(Vector2.right);
        StepFor(0.3f);
        controller.AttackButtonUp();
        Assert.Equal(3, crossbow.ammoInCurrentMagazine);

        controller.ReloadButtonDown(Vector2.right);
        StepFor(seconds - 0.1f);
        Assert.True(crossbow.isReloading);
        Assert.Equal(3, crossbow.ammoInCurrentMagazine);
        StepFor(0.15f);
        Assert.False(crossbow.isReloading);
        Assert.Equal(4, crossbow.ammoInCurrentMagazine);
    }

    // The crossbow's special shot costs its MP less the cost reduction percent (truncated, never below 0, then free);
    // without the MP for it nothing is spent, no shot is asked of the animator and "Low MP!" shows.
    [Theory]
    [InlineData(100, 0, 90, true)]
    [InlineData(100, 35, 94, true)]
    [InlineData(100, 150, 100, true)]
    [InlineData(5, 0, 5, false)]
    public void CrossbowSpecialShotCostsItsReducedMp(int mp, int reduction, int mpAfter, bool fires)
    {
        PlayerAvatar player = StartWithPlayer();
        ShowDamageOnHud();
        player.NetworkmaxMp = 100;
        player.Networkmp = mp;
        player.AddCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION", reduction);
        var controller = player.GetComponent<WeaponControllerSimple>();
        EquipCrossbow(controller, capacity: 4);

        controller.SubAttackButtonDown(Vector2.right);
        Assert.Equal(mpAfter, player.MP);
        Assert.Equal(fires, controller.animator.GetBool(AnimHashContainer.Instance.SweepHash));
        Assert.Equal(!fires, Object.FindObjectOfType<UI_DamageParticle>() != null);
    }
    // A parry adds fury of 1 plus the trance bonus stat plus 1 with the double fury addon, up to a cap of max fury plus
    // the same bonuses, which the crit fury addon doubles.
    [Theory]
    [InlineData(0, 0, false, false, 1)]
    [InlineData(1, 0, false, false, 1)]
    [InlineData(0, 1, true, false, 3)]
    [InlineData(2, 0, true, false, 2)]
    [InlineData(1, 0, false, true, 2)]
    public void ParryFuryIsCapped(int furyBefore, int tranceBonus, bool doubleFury, bool critFury, int furyAfter)
    {
        PlayerAvatar player = StartWithPlayer();
        player.AddCustomStatUnsafe("DAGGERTRANCEBONUS", tranceBonus);
        var addons = new List<Type>();
        if (doubleFury) addons.Add(typeof(WeaponAddonDagger_DoubleFury));
        if (critFury) addons.Add(typeof(WeaponAddonDagger_CritFury));
        var (dagger, enemy) = EquipDaggerFacingEnemy(player, addons.ToArray());
        dagger.NetworkcurrentFury = furyBefore;

        player.GetComponent<WeaponControllerSimple>().StartParryInvincible(0.3f);
        player.ApplyDamage(Hit(enemy, player, 30));
        Assert.Equal(furyAfter, dagger.currentFury);
    }
    // A critical hit of the crossbow gives back the bolts of the "ammo on critical" stat (into the magazine it was
    // shot from); without the stat, or without a critical, the bolt stays spent.
    [Theory]
    [InlineData(0, 10000, 2)]
    [InlineData(1, 0, 2)]
    [InlineData(1, 10000, 3)]
    public void CriticalCrossbowHitGivesAmmoBack(int ammoOnCritical, int critical, int ammoAfter)
    {
        PlayerAvatar player = StartWithPlayer();
        ShowDamageOnHud();
        player.AddCustomStatUnsafe("PHYSICALDAMAGE", 10);
        player.AddCustomStatUnsafe("ADDAMMOWHENCRITICAL", ammoOnCritical);
        player.AddCustomStatUnsafe("CRITICAL", critical);
        var controller = player.GetComponent<WeaponControllerSimple>();
        WeaponSimple_Crossbow crossbow = EquipCrossbow(controller, capacity: 3);
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0.5f));
        EngineLoop.Step();

        controller.AttackButtonDown(Vector2.right);
        StepFor(0.25f);
        controller.AttackButtonUp();
        StepFor(0.5f);
        Assert.True(enemy.hp < enemy.MaxHp);
        Assert.Equal(ammoAfter, crossbow.ammoInCurrentMagazine);
    }
    // The reload bar under the host's own crossbow follows the magazine: one unit a bolt, shrinking per shot, and the
    // reload strip shows while reloading and is full again after it.
    [Fact]
    public void ReloadBarFollowsTheMagazine()
    {
        PlayerAvatar player = StartWithPlayer();
        GameObject barPrefab = EngineLoop.CreatePrefab("ReloadBar", typeof(RectTransform), typeof(UI_ReloadBar));
        var bar = barPrefab.GetComponent<UI_ReloadBar>();
        bar.maxAmmoBar = Child(barPrefab, "Max").AddComponent<RectTransform>();
        bar.ammoBar = Child(barPrefab, "Ammo").AddComponent<RectTransform>();
        bar.reloadBar = Child(barPrefab, "Reload").AddComponent<RectTransform>();
        bar.extraAmmoBar = Child(barPrefab, "Extra").AddComponent<RectTransform>();
        bar.extraAmmoBarFill = Child(bar.extraAmmoBar.gameObject, "Fill").AddComponent<RectTransform>();
        var controller = player.GetComponent<WeaponControllerSimple>();
        WeaponSimple_Crossbow crossbow = EquipCrossbow(controller, capacity: 2, bar: bar);
        var shown = crossbow.GetComponentInChildren<UI_ReloadBar>();
        Assert.Equal(2f, shown.ammoBar.sizeDelta.x);

        controller.AttackButtonDown(Vector2.right);
        StepFor(0.3f);
        Assert.Equal(1f, shown.ammoBar.sizeDelta.x);
        StepFor(0.2f);
        controller.AttackButtonUp();
        Assert.Equal(0f, shown.ammoBar.sizeDelta.x);
        Assert.True(shown.reloadBar.gameObject.activeSelf);
        StepFor(2.05f);
        Assert.Equal(2f, shown.ammoBar.sizeDelta.x);
    }
    // The great sword's fire needle addon answers a critical weapon hit with its needles (3, plus one per 20 points of
    // critical damage rate above 50) flying out of the target; a plain hit makes none.
    [Theory]
    [InlineData(0, 0)]
    [InlineData(10000, 3)]
    public void NeedleAddonAnswersCriticalHits(int critical, int needles)
    {
        PlayerAvatar player = StartWithPlayer();
        ShowDamageOnHud();
        player.AddCustomStatUnsafe("PHYSICALDAMAGE", 10);
        player.AddCustomStatUnsafe("CRITICAL", critical);
        GameObject needle = EngineLoop.CreatePrefab("Needle", typeof(NetworkIdentity), typeof(Bullet), typeof(BulletMoveModule_UniformVector2),
            typeof(BulletDestroyModule), typeof(CircleCollider2D));
        needle.GetComponent<Bullet>().MoveModule = needle.GetComponent<BulletMoveModule_UniformVector2>();
        needle.GetComponent<Bullet>().DestroyModule = needle.GetComponent<BulletDestroyModule>();
        needle.GetComponent<Bullet>().attackingCollider = needle.GetComponent<CircleCollider2D>();
        var controller = player.GetComponent<WeaponControllerSimple>();
        Equip<WeaponSimple_GreatSword>(controller, EWeaponType.GreatSword, w =>
        {
            var addon = Child(w, "Addon").AddComponent<WeaponAddonGreatsword_FireNeedleBullet>();
            addon.needleBulletPrefab = needle;
            w.GetComponent<WeaponSimple>().addons = new WeaponAddon[] { addon };
        });
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0.5f));
        EngineLoop.Step();

        controller.BeginAttackAnimation(0);
        controller.CreateBasicAttackSwing(0);
        EngineLoop.Step();
        Assert.True(enemy.hp < enemy.MaxHp);
        Assert.Equal(needles, Object.FindObjectsOfType<Bullet>().Length);
    }
    // An attack pressed while the shield guards is a sweep: it costs 20 MP less the sweep cost reduction, then less the
    // special attack cost reduction, each truncated; a second press while it runs is ignored, and without the MP
    // nothing is spent and "Low MP!" shows.
    [Theory]
    [InlineData(0, 0, 100, 80)]
    [InlineData(25, 10, 100, 87)]
    [InlineData(0, 0, 10, 10)]
    public void ShieldSweepCostsItsReducedMp(int sweepReduction, int specialReduction, int mp, int mpAfter)
    {
        PlayerAvatar player = StartWithPlayer();
        ShowDamageOnHud();
        player.AddCustomStat(ECustomStat.SweepCostReduction, sweepReduction);
        player.AddCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION", specialReduction);
        var controller = player.GetComponent<WeaponControllerSimple>();
        Equip<WeaponSimple_SwordAndShield>(controller, EWeaponType.SwordAndShield, w =>
        {
            w.GetComponent<WeaponSimple_SwordAndShield>().buffPrefab = EngineLoop.CreatePrefab("GuardBuff", typeof(NetworkIdentity), typeof(CharacterBuff_Immersion)).GetComponent<CharacterBuff>();
            w.GetComponent<WeaponSimple_SwordAndShield>().perfectGuardBuffPrefab = EngineLoop.CreatePrefab("PerfectGuardBuff", typeof(NetworkIdentity), typeof(CharacterBuff_Immersion)).GetComponent<CharacterBuff>();
        });
        player.NetworkmaxMp = 100;
        player.Networkmp = mp;

        controller.SubAttackButtonDown(Vector2.right);
        controller.AttackButtonDown(Vector2.right);
        bool sweeps = mpAfter < mp;
        Assert.Equal(mpAfter, player.MP);
        Assert.Equal(sweeps, controller.animator.GetBool(AnimHashContainer.Instance.SweepHash));
        Assert.Equal(!sweeps, Object.FindObjectOfType<UI_DamageParticle>() != null);
        controller.AttackButtonDown(Vector2.right);
        Assert.Equal(mpAfter, player.MP);
    }
}
