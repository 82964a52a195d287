using Mirror;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static AnimationAndInputTests;

// The serialized fields of the first scene's managers as a player meets them: a breakable prop's hp bar.
public class FieldsSceneTests : FirstSceneTest
{
    public override void Dispose()
    {
        base.Dispose();
        WeaponDatabase.Destroy();
        ItemDatabase.Initialize();
    }

    // A prop with an hp bar (its hitbox on the world's layer) beside the player: the bar waits hidden on the World root,
    // a sword's swing shows it at the prop's remaining share; the breaking swing takes it away.
    [Fact]
    public void SwingsShowABreakablePropsHpBar()
    {
        PlayerAvatar player = StartFighting();
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield);
        GameObject prefab = EngineLoop.CreatePrefab("Totem", typeof(NetworkIdentity), typeof(CircleCollider2D), typeof(Hitbox), typeof(BreakableProp));
        prefab.layer = LayerMask.NameToLayer("TopdownWorld_1F");
        var prop = prefab.GetComponent<BreakableProp>();
        prefab.GetComponent<Hitbox>().combatBehaviour = prop;
        (prop.hp, prop.hasHPBar) = (20f, true);
        prop = Object.Instantiate(prefab, player.transform.position + Vector3.right, Quaternion.identity).GetComponent<BreakableProp>();
        NetworkServer.Spawn(prop.gameObject);
        Step();
        var bar = UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.World).GetComponentInChildren<UI_PropHPBar>(true);
        Assert.False(bar.gameObject.activeSelf);

        AimAt(prop.transform.position);
        Tap("Fire");
        Step(30);
        Assert.True(bar.gameObject.activeSelf);
        Assert.Equal(0.5f, bar.valueImage.fillAmount);

        Tap("Fire");
        Step(30);
        Assert.True(prop.IsBroken);
        Assert.False(bar && bar.gameObject.activeSelf);
        Assert.Empty(Exceptions);
    }
}
