using System;
using Mirror;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static WeaponAndSkillTests;

// The charms' activation rules as the inventory refreshes them, and the effects of the charms that act on events.
[Collection("Engine")]
public class CharmTests : IDisposable
{
    public void Dispose()
    {
        EngineLoop.Reset();
        ItemDatabase.Initialize();
    }

    // ---------- scene built in code: WeaponAndSkillTests.StartWithPlayer, SpawnEnemy, CharmItem ----------

    /// <summary>A max-MP charm (item 301, +30) that works only where the criterion of type `criteria` holds.</summary>
    static void MpCharmWithCriteria(Type criteria)
    {
        CharmItem<Charm_IncreaseMP>(301, c =>
        {
            c.addMPByLevel = new[] { 30, 40, 50 };
            c.criteria = (CharmActivateCriteria)c.gameObject.AddComponent(criteria);
        });
    }

    /// <summary>The options and the floating damage number a hit shows (the UI manager's pooling prefab).</summary>
    static void DamageNumbers()
    {
        var options = new GameObject("OptionsBinding").AddComponent<OptionsBinding>();
        options.actionAsset = ScriptableObject.CreateInstance<UnityEngine.InputSystem.InputActionAsset>();
        var pooling = (System.Collections.Generic.List<UI_ObjectPoolable>)typeof(UIManager)
            .GetField("poolingPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(UIManager.Instance);
        pooling.Add(EngineLoop.CreatePrefab("DamageParticle", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(UI_DamageParticle))
            .GetComponent<UI_DamageParticle>());
        EngineLoop.Step();
    }

    // ---------- rules ----------

    // A placement criterion enables the charm only in the cells it names (6 wide, 18 slots): side ends are the first
    // and last columns, top the first row, bottom the last six slots, the outline the border cells.
    [Theory]
    [InlineData(typeof(CharmActivateCriteria_SideEnd), 0, 1, true)]
    [InlineData(typeof(CharmActivateCriteria_SideEnd), 5, 1, true)]
    [InlineData(typeof(CharmActivateCriteria_SideEnd), 2, 1, false)]
    [InlineData(typeof(CharmActivateCriteria_TopInInventory), 3, 0, true)]
    [InlineData(typeof(CharmActivateCriteria_TopInInventory), 3, 1, false)]
    [InlineData(typeof(CharmActivateCriteria_BottomInInventory), 2, 2, true)]
    [InlineData(typeof(CharmActivateCriteria_BottomInInventory), 2, 1, false)]
    [InlineData(typeof(CharmActivateCriteria_Outlined), 2, 2, true)]
    [InlineData(typeof(CharmActivateCriteria_Outlined), 2, 1, false)]
    [InlineData(typeof(CharmActivateCriteria_BothSidesAreEmpty), 2, 1, true)]
    [InlineData(typeof(CharmActivateCriteria_BothSidesAreEmpty), 0, 1, false)]
    public void PlacementCriterionEnablesTheCharmOnlyWhereItHolds(Type criteria, int x, int y, bool enabled)
    {
        PlayerAvatar player = StartWithPlayer();
        MpCharmWithCriteria(criteria);
        int before = player.MaxMp;

        Assert.Equal(ItemAdditionResult.Success, player.Inventory.AddItemAtPosition(new ItemMetadata(1, 301), new ItemPosition(x, y)));
        Charm_Basic charm = player.Inventory.FindItem(x, y).Charm;
        Assert.Equal(enabled, charm.IsEffectEnabled);
        Assert.Equal(before + (enabled ? 30 : 0), player.MaxMp);
    }

    // A neighbour criterion follows the inventory: the charm between two charms turns on when the second one is put
    // beside it and off again when one is taken away.
    [Fact]
    public void NeighbourCriterionFollowsTheItemsPlacedBeside()
    {
        PlayerAvatar player = StartWithPlayer();
        MpCharmWithCriteria(typeof(CharmActivateCriteria_BothSideCharm));
        CharmItem<Charm_Basic>(302, c => { });
        int before = player.MaxMp;
        GridInventory inventory = player.Inventory;

        inventory.AddItemAtPosition(new ItemMetadata(1, 301), new ItemPosition(2, 1));
        inventory.AddItemAtPosition(new ItemMetadata(2, 302), new ItemPosition(1, 1));
        Assert.Equal(before, player.MaxMp);
        inventory.AddItemAtPosition(new ItemMetadata(3, 302), new ItemPosition(3, 1));
        Assert.True(inventory.FindItem(2, 1).Charm.IsEffectEnabled);
        Assert.Equal(before + 30, player.MaxMp);

        Assert.Equal(ItemDeletionResult.Success, inventory.DecreaseItemQuantity(1, 1, 1));
        Assert.False(inventory.FindItem(2, 1).Charm.IsEffectEnabled);
        Assert.Equal(before, player.MaxMp);
    }

    // Each kill by elemental effect damage (burn, lightning) raises critical chance by 100 up to the level's limit of
    // kills; kills by other damage do not count; taking the charm away takes the bonus back.
    [Theory]
    [InlineData(EDamageType.ElementalEffectDamage, 1, 100)]
    [InlineData(EDamageType.ElementalEffectDamage, 3, 200)]
    [InlineData(EDamageType.Slice, 2, 0)]
    public void ElementalKillsRaiseCriticalUpToTheLimit(EDamageType type, int kills, int bonus)
    {
        PlayerAvatar player = StartWithPlayer();
        DamageNumbers();
        CharmItem<Charm_FlameGroundKillCrit>(303, c =>
        {
            c.critLimitByLevel = new[] { 2, 4 };
            c.critHUD_ID = "Crit";
        });
        player.Inventory.AddItem(new ItemMetadata(1, 303));
        int before = player.GetCustomStat(ECustomStat.Critical);

        for (int i = 0; i < kills; i++)
        {
            UnitAvatar enemy = SpawnEnemy(new Vector3(3f + i, 0f));
            enemy.ApplyDamage(DamageInstance.GetDamage(player, "Test", enemy.transform.position, player.GetHostileFactionLayers(),
                enemy.MaxHp * 10, type));
            Assert.True(enemy.IsDead);
        }
        Assert.Equal(before + bonus, player.GetCustomStat(ECustomStat.Critical));

        player.Inventory.DecreaseItemQuantity(0, 0, 1);
        Assert.Equal(before, player.GetCustomStat(ECustomStat.Critical));
    }

    // A charging charm charges while its effect is on and fires once charged, but only in battle; the charge time is
    // the default shortened by the charging bonus (1 s at +100 % takes 0.5 s). The ice spear's fire throws its spears
    // for the default damage plus the level's percent of ice damage.
    [Theory]
    [InlineData(0, true, 0.9f, 0)]
    [InlineData(0, true, 1.2f, 1)]
    [InlineData(100, true, 1.2f, 2)]
    [InlineData(0, false, 2.5f, 0)]
    public void ChargingCharmFiresInBattleOnceCharged(int haste, bool inBattle, float seconds, int fires)
    {
        PlayerAvatar player = StartWithPlayer();
        player.AddCustomStatUnsafe("CHARGINGCHARMBONUS", haste);
        player.AddCustomStat(ECustomStat.IceDamage, 20);
        GameObject spear = EngineLoop.CreatePrefab("IceSpear", typeof(NetworkIdentity), typeof(Bullet), typeof(BulletMoveModule_UniformVector2));
        spear.GetComponent<Bullet>().MoveModule = spear.GetComponent<BulletMoveModule_UniformVector2>();
        CharmItem<Charm_IceSpear>(304, c =>
        {
            c.chargingCharm = c.gameObject.AddComponent<ChargingCharm>();
            c.chargingCharm.defaultChargeTimer = 1f;
            c.chargingCharm.chargeCompleteFxPrefab = EngineLoop.CreatePrefab("Charged", typeof(SpriteFx));
            c.bulletPrefab = spear;
            c.defaultDamage = 10f;
            c.damagePercentByLevel = new[] { 50f };
        });
        player.Inventory.AddItem(new ItemMetadata(1, 304));
        var charm = (Charm_IceSpear)player.Inventory.FindItem(0, 0).Charm;
        int fired = 0;
        charm.chargingCharm.OnFire += (amp, multiplier, mpBonus, maxMpDamage) => fired++;
        if (inBattle) player.StartBattle();

        StepFor(seconds);
        Assert.Equal(fires, fired);
        Bullet[] spears = Object.FindObjectsOfType<Bullet>();
        Assert.Equal(fires, spears.Length);
        Assert.All(spears, b => Assert.Equal(20f, b.Damage));
    }

    // The burn charm adds its level's critical damage to the holder's hits of its element only: a sure critical of 10
    // fire damage deals 10 + 10 x (50 + 10) % = 16, of 10 ice damage 15.
    [Theory]
    [InlineData(EDamageElementalType.Fire, 16)]
    [InlineData(EDamageElementalType.Ice, 15)]
    public void BurnAddsCriticalDamageToHitsOfItsElement(EDamageElementalType element, int dealt)
    {
        PlayerAvatar player = StartWithPlayer();
        DamageNumbers();
        player.AddCustomStat(ECustomStat.Critical, 10000);
        Resources.Register("SpriteFx/ElementalAttackFx-" + element, EngineLoop.CreatePrefab("ElementalFx", typeof(SpriteFx)));
        CharmItem<Charm_Burn>(305, c => c.addCriticalDamageByLevel = new[] { 10, 20 });
        player.Inventory.AddItem(new ItemMetadata(1, 305));
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0f));
        EngineLoop.Step();

        DamageInstance hit = DamageInstance.GetDamage(player, "Test", enemy.transform.position, player.GetHostileFactionLayers(), 10,
            EDamageType.Slice, EDamageFromType.None, Vector2.right);
        hit.elementalType = element;
        enemy.ApplyDamage(hit);
        Assert.Equal(enemy.MaxHp - dealt, enemy.hp);
    }

    // A guarded hit makes the guard counter strike toward where the holder guards, for the level's ratio of its physical
    // damage (10 x 2 = 20); a hit taken without a guard makes no counter.
    [Theory]
    [InlineData(true, 20)]
    [InlineData(false, 0)]
    public void GuardCounterStrikesBackOnlyOnAGuardedHit(bool guard, int countered)
    {
        PlayerAvatar player = StartWithPlayer();
        DamageNumbers();
        player.NetworkmaxMp = 100;
        player.Networkmp = 100;
        player.AddCustomStatUnsafe("PHYSICALDAMAGE", 10);
        player.faction = "Player";
        RuntimeFactionManager.Instance.factionLayers["Player"] = 2;
        GameObject melee = EngineLoop.CreatePrefab("Counter", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));
        melee.GetComponent<MeleeCollision_Circle>().radius = 1f;
        var counter = ScriptableObject.CreateInstance<NewWeaponFireData_MeleeAttack>();
        counter.projectilePrefab = melee;
        CharmItem<Charm_GuardCounter>(306, c =>
        {
            c.damageRatioByLevel = new[] { 2f, 3f };
            c.guardCounterFireData = counter;
        });
        player.Inventory.AddItem(new ItemMetadata(1, 306));
        UnitAvatar enemy = SpawnEnemy(new Vector3(1f, 0f));
        RuntimeFactionManager.Instance.SetTempEnemyRelation("Player", "Monster");
        EngineLoop.Step();

        player.NetworkaimObject.transform.position = enemy.transform.position; // as the input controller aims
        if (guard) player.ActivateGuard();
        player.ApplyDamage(DamageInstance.GetDamage(enemy, "Test", player.transform.position, enemy.GetHostileFactionLayers(), 5,
            EDamageType.Slice, EDamageFromType.DirectAttack, Vector2.left));
        StepFor(0.2f);
        Assert.Equal(enemy.MaxHp - countered, enemy.hp);
    }
}
