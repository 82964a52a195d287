using Mirror;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static AnimationAndInputTests;

// Combat that joins the added classes to the game's own through the first scene: electric charge on direct hits, mind
// control, a combo's effect; and the factions the game ships beside the ones a run registers.
public class CombatJoinTests : FirstSceneTest
{
    public override void Dispose()
    {
        base.Dispose();
        WeaponDatabase.Destroy();
        ItemDatabase.Initialize();
    }

    // With electric charge on its direct hits (as a charm's stat gives it), the second swing on a charged monster
    // discharges the charge into it once: the charge's own damage is no direct hit and charges nothing again.
    [Fact]
    public void SecondChargedHitDischargesTheCharge()
    {
        PlayerAvatar player = StartFighting();
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield);
        player.AddCustomStatUnsafe("DIRECTATTACKELECTRIC", 100);
        player.AddCustomStat(ECustomStat.LightningDamage, 20);
        UnitAvatar monster = MonsterAt(player, 1f);
        AimAt(monster.transform.position);

        Tap("Fire");
        Step(30);
        Assert.Equal(monster.MaxHp - 10, monster.hp);
        Tap("Fire");
        Step(30);
        Assert.InRange(monster.hp, 1, monster.MaxHp - 21);
        Assert.Empty(Exceptions);
    }

    // A mind control spell cast at a goblin takes it out of its faction.
    [Fact]
    public void MindControlTurnsAGoblin()
    {
        PlayerAvatar player = StartFighting();
        SpellIcons();
        Resources.Register("SpriteFx/Circle", EngineLoop.CreatePrefab("Circle", typeof(SpriteFx)));
        GameObject buff = EngineLoop.CreatePrefab("MindControl", typeof(NetworkIdentity), typeof(CharacterBuff_TempMindControl));
        SpellBook<ActiveSkill_TempMindControl>(player, 312, m =>
        {
            m.mindControlFxPrefab = EngineLoop.CreatePrefab("MindControlFx", typeof(SpriteFx));
            m.mindControlBuffPrefab = buff.GetComponent<CharacterBuff_TempMindControl>();
        });
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield);
        Step(90);
        UnitAvatar goblin = MonsterAt(player, 2f);

        AimAt(goblin.transform.position);
        Tap("QuickCast1");
        Step(30);
        Assert.NotEqual(MonsterFaction, goblin.faction);
        Assert.Empty(Exceptions);
    }

    /// <summary>A charm (item id) of a category whose combo effect is the prefab carrying T; the databases reloaded.</summary>
    internal static T ComboCharm<T>(int id, string category) where T : ComboEffectBase
    {
        var entity = ScriptableObject.CreateInstance<ItemCategoryEntity>();
        entity.id = category;
        entity.comboEffectPrefab = EngineLoop.CreatePrefab(typeof(T).Name, typeof(NetworkIdentity), typeof(T));
        Resources.Register("ItemCategory/" + category, entity);
        Charm(id).categories.Add(category);
        return entity.comboEffectPrefab.GetComponent<T>();
    }

    // Two charms of the dark cloud's category make its cloud over the player; with a monster near, the player is in
    // battle and the cloud's lightning strikes it; the charms taken out, the cloud goes.
    [Fact]
    public void DarkCloudComboStrikesAMonsterNear()
    {
        PlayerAvatar player = StartFighting();
        ComboCharm<ComboEffect_DarkCloud>(320, "STORM");
        player.Inventory.AddItemAtPosition(new ItemMetadata(1, 320), new ItemPosition(0, 0));
        player.Inventory.AddItemAtPosition(new ItemMetadata(2, 320), new ItemPosition(1, 0));
        Step(30);
        Assert.NotNull(Object.FindObjectOfType<DarkCloudObject>());
        UnitAvatar monster = MonsterAt(player, 3f);

        Step(240);
        Assert.True(monster.hp < monster.MaxHp);
        Assert.Equal(ItemDeletionResult.Success, player.Inventory.DecreaseItemQuantity(0, 0, 1));
        Assert.Equal(ItemDeletionResult.Success, player.Inventory.DecreaseItemQuantity(1, 0, 1));
        Step(2);
        Assert.Null(Object.FindObjectOfType<DarkCloudObject>());
        Assert.Empty(Exceptions);
    }

    // The flame sword's combo, made by two charms, comes off cleanly when they are taken out: its swords go with it.
    [Fact]
    public void FlameSwordComboComesOffWithItsCharms()
    {
        PlayerAvatar player = StartFighting();
        var flameSword = ComboCharm<ComboEffect_FlameSword>(321, "FLAME");
        flameSword.swordImagePrefab = EngineLoop.CreatePrefab("SwordImage", typeof(FlameSwordImage));
        flameSword.swordCountUIObj = new GameObject("SwordCount", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI));
        flameSword.swordCountUIObj.transform.SetParent(flameSword.transform, false);
        flameSword.swordCountText = flameSword.swordCountUIObj.GetComponent<TMPro.TextMeshProUGUI>();
        player.Inventory.AddItemAtPosition(new ItemMetadata(1, 321), new ItemPosition(0, 0));
        player.Inventory.AddItemAtPosition(new ItemMetadata(2, 321), new ItemPosition(1, 0));
        Step(30);
        Assert.NotEmpty(Object.FindObjectsOfType<FlameSwordImage>());

        Assert.Equal(ItemDeletionResult.Success, player.Inventory.DecreaseItemQuantity(0, 0, 1));
        Assert.Equal(ItemDeletionResult.Success, player.Inventory.DecreaseItemQuantity(1, 0, 1));
        Step(2);
        Assert.Empty(Object.FindObjectsOfType<FlameSwordImage>());
        Assert.Empty(Exceptions);
    }

    /// <summary>A combo effect that keeps the previous count its Enable was given.</summary>
    public class OldCountCombo : ComboEffectBase
    {
        public int lastOldCount = -1;
        protected override int OnEnableEffect(int comboCount, int oldComboCount)
        {
            lastOldCount = oldComboCount;
            return base.OnEnableEffect(comboCount, oldComboCount);
        }
    }

    // A third charm of a combo's category enables it again at 3, told that its count was 2.
    [Fact]
    public void AComboEnabledAgainIsToldItsOldCount()
    {
        PlayerAvatar player = StartFighting();
        ComboCharm<OldCountCombo>(323, "OLDCOUNT");
        player.Inventory.AddItemAtPosition(new ItemMetadata(1, 323), new ItemPosition(0, 0));
        player.Inventory.AddItemAtPosition(new ItemMetadata(2, 323), new ItemPosition(1, 0));
        Step(5);
        var combo = Object.FindObjectOfType<OldCountCombo>();
        Assert.Equal(2, combo.comboCount);

        player.Inventory.AddItemAtPosition(new ItemMetadata(3, 323), new ItemPosition(2, 0));
        Step(5);
        Assert.Equal(3, combo.comboCount);
        Assert.Equal(2, combo.lastOldCount);
        Assert.Empty(Exceptions);
    }

    // The run registers a faction of its own (the tests' monsters); the players' faction the game ships stays.
    [Fact]
    public void RegisteringAFactionKeepsTheShippedOnes()
    {
        StartOnFirstFloor();
        Assert.NotNull(FactionDatabase.FindFactionByName(MonsterFaction));
        Assert.NotNull(FactionDatabase.FindFactionByName("Player"));
    }
}
