using Mirror;
using UnityEngine;
using Xunit;
using static AnimationAndInputTests;

// The first scene's guard and traps as a player meets them: the shield's perfect guard, a sawblade patrolling over a monster.
public class GuardAndTrapSceneTests : FirstSceneTest
{
    public override void Dispose()
    {
        base.Dispose();
        WeaponDatabase.Destroy();
        ItemDatabase.Initialize();
    }

    // A hit one frame after the shield is raised (the right button) is a perfect guard: half the guard's 10 MP.
    [Fact]
    public void AHitJustAfterRaisingTheGuardIsPerfect()
    {
        PlayerAvatar player = StartFighting();
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield);
        UnitAvatar monster = MonsterAt(player, 1f);
        AimAt(monster.transform.position);

        Press("SubFire");
        while (!player.isGuardEnabled) Step();
        Step();
        int mp = player.mp;
        var hit = DamageInstance.GetDamage(monster, "Test", player.transform.position, monster.GetHostileFactionLayers(), 10,
            EDamageType.Slice, EDamageFromType.DirectAttack, Vector2.left);
        Assert.Equal(EApplyDamageResult.Fail_Block, player.ApplyDamage(hit));
        Assert.Equal(mp - 5, player.mp);
        Assert.Empty(Exceptions);
    }

    // A sawblade raised over a monster strikes it once a pass (its root and its hitbox child are one target): three
    // passes, three hits of 10.
    [Fact]
    public void ASawbladeStrikesAMonsterOnceAPass()
    {
        PlayerAvatar player = StartOnFirstFloor();
        Vector3 at = player.transform.position + new Vector3(4f, 0f);
        UnitAvatar monster = Monster("Goblin", at, typeof(UnitAvatar)).GetComponent<UnitAvatar>();
        var saw = new GameObject("Sawblade", typeof(NetworkIdentity), typeof(Trap_Sawblade)).GetComponent<Trap_Sawblade>();
        saw.transform.position = at;
        saw.speed = 0f;
        saw.sawbladeBody = Child(saw.gameObject, "Body", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer));
        saw.sawbladeAnimator = saw.sawbladeBody.GetComponent<Animator2D_SpriteRenderer>();
        NetworkServer.Spawn(saw.gameObject);
        saw.SetAvailable(true);

        Step(200); // passes a second apart once it rises: about 1 s, 2 s and 3 s
        Assert.Equal(monster.MaxHp - 30, monster.hp);
        Assert.Empty(Exceptions);
    }
}
