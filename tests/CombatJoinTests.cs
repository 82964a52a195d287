using Mirror;
using UnityEngine;
using Xunit;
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

    // The run registers a faction of its own (the tests' monsters); the players' faction the game ships stays.
    [Fact]
    public void RegisteringAFactionKeepsTheShippedOnes()
    {
        StartOnFirstFloor();
        Assert.NotNull(FactionDatabase.FindFactionByName(MonsterFaction));
        Assert.NotNull(FactionDatabase.FindFactionByName("Player"));
    }
}
