using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static AnimationAndInputTests;
using Object = UnityEngine.Object;

// The first scene's rewards and answers as a player meets them (FirstSceneTest): a floor's reward crystal and its
// reroll, a dice stand, the data agreement's buttons; a parry's end, the katana's draw, a staff's rounds.
public class RewardSceneTests : FirstSceneTest
{
    public override void Dispose()
    {
        base.Dispose();
        WeaponDatabase.Destroy();
        ItemDatabase.Initialize();
    }

    /// <summary>Twelve common charms (items 401..412) the player has unlocked: enough for two draws of a crystal.</summary>
    static void Charms(PlayerAvatar player)
    {
        for (int id = 401; id <= 412; id++)
        {
            Charm(id);
            player.GetComponent<PlayerSpawner>().unlockedCharms.Add(id);
        }
    }

    /// <summary>A floor's crystal spawner next to the player: the server spawns the player's own reward crystal on it.</summary>
    internal static Sephirite Crystal(PlayerAvatar player)
    {
        GameObject spawner = new GameObject("SephiriteSpawner", typeof(NetworkIdentity), typeof(SephiriteSpawner));
        spawner.transform.position = player.transform.position + Vector3.right;
        NetworkServer.Spawn(spawner);
        Step(2);
        return Object.FindObjectsOfType<Sephirite>().Single();
    }

    /// <summary>The reward's element dragged by the mouse onto the first free cell of the player's inventory.</summary>
    static void DragToInventory(UI_SephiriteRewardElement element)
    {
        var drag = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        element.OnBeginDrag(drag);
        Element<UI_CharacterStatusPanel>().GetComponentsInChildren<UI_NewInventoryIcon>().First(icon => icon.Y < 100 && icon.Item == null).OnDrop(drag);
        element.OnEndDrag(drag);
        Step(2);
    }

    // E next to a floor's reward crystal opens its rewards beside the inventory; one dragged into the inventory is taken
    // there, and the crystal is used up.
    [Fact]
    public void EAtAFloorsCrystalOffersItsRewardsAndOneIsTaken()
    {
        PlayerAvatar player = StartOnFirstFloor();
        Charms(player);
        Sephirite crystal = Crystal(player);

        Tap("Interactive");
        Step(2);
        var panel = Element<UI_SephiriteRewardPanel>();
        Assert.True(panel.IsOpened);
        UI_SephiriteRewardElement[] elements = panel.elementZone.GetComponentsInChildren<UI_SephiriteRewardElement>();
        Assert.Equal(crystal.Rewards.Select(r => r.entityID), elements.Select(e => e.reward.entityID));
        Assert.Equal(ItemDatabase.FindItemById(elements[0].reward.entityID).Name, elements[0].nameText.text);

        int taken = elements[1].reward.entityID;
        DragToInventory(elements[1]);
        Assert.True(player.Inventory.HasItem(ItemDatabase.FindItemById(taken), out _, out _, out _));
        Assert.False(panel.IsOpened);
        Assert.False(crystal);
        Assert.Empty(Exceptions);
    }

    // The panel's reroll button draws the crystal's rewards anew for a die (refused without one): a reward dragged from
    // before the reroll is not granted, the panel shows the new rewards, and a new one is granted.
    [Fact]
    public void ARerollWithADieReplacesTheRewardsShownAndGranted()
    {
        PlayerAvatar player = StartOnFirstFloor();
        Charms(player);
        Sephirite crystal = Crystal(player);
        Tap("Interactive");
        Step(2);
        var panel = Element<UI_SephiriteRewardPanel>();
        var before = crystal.Rewards.ToArray();
        UI_SephiriteRewardElement old = panel.elementZone.GetComponentsInChildren<UI_SephiriteRewardElement>()[0];

        player.NetworkrerollDice = 0;
        panel.rerollButton.GetComponent<UI_BratavexButton>().onClick.Invoke();
        Step(2);
        Assert.Equal(before, crystal.Rewards);

        player.NetworkrerollDice = 1;
        panel.rerollButton.GetComponent<UI_BratavexButton>().onClick.Invoke();
        DragToInventory(old);
        Assert.Equal(0, player.rerollDice);
        Assert.NotEqual(before, crystal.Rewards);
        Assert.True(crystal);
        Assert.False(player.Inventory.HasItem(ItemDatabase.FindItemById(old.reward.entityID), out _, out _, out _));
        UI_SephiriteRewardElement[] elements = panel.elementZone.GetComponentsInChildren<UI_SephiriteRewardElement>();
        Assert.Equal(crystal.Rewards, elements.Select(e => e.reward));

        int taken = elements[0].reward.entityID;
        DragToInventory(elements[0]);
        Assert.True(player.Inventory.HasItem(ItemDatabase.FindItemById(taken), out _, out _, out _));
        Assert.Empty(Exceptions);
    }

    // A free reroll (FREEITEMREROLL) takes no die: with none, the button still takes the click once, and a second is refused.
    [Fact]
    public void AFreeRerollTakesNoDieAndComesOnce()
    {
        PlayerAvatar player = StartOnFirstFloor();
        player.AddCustomStatUnsafe("FREEITEMREROLL", 1);
        player.NetworkrerollDice = 0;
        Charms(player);
        Sephirite crystal = Crystal(player);
        Tap("Interactive");
        Step(2);
        var panel = Element<UI_SephiriteRewardPanel>();
        var reroll = panel.rerollButton.GetComponent<UI_BratavexButton>();
        var first = crystal.Rewards.ToArray();

        Assert.True(reroll.interactable);
        reroll.onClick.Invoke();
        Step(2);
        var second = crystal.Rewards.ToArray();
        Assert.NotEqual(first, second);
        Assert.False(reroll.interactable);
        reroll.onClick.Invoke();
        Step(2);
        Assert.Equal(second, crystal.Rewards);
        Assert.Empty(Exceptions);
    }

    // E at a dice stand throws its two dice, which fly to the player and add to the player's reroll dice; a second E gives none.
    [Fact]
    public void EAtADiceStandGivesDice()
    {
        PlayerAvatar player = StartOnFirstFloor();
        GameObject prefab = EngineLoop.CreatePrefab("DiceSpawner", typeof(NetworkIdentity), typeof(BoxCollider2D), typeof(Interactable), typeof(DiceSpawner));
        prefab.GetComponent<DiceSpawner>().interactable = prefab.GetComponent<Interactable>();
        GameObject stand = Object.Instantiate(prefab, player.transform.position + Vector3.right, Quaternion.identity);
        NetworkServer.Spawn(stand);
        Step(2);
        int dice = player.rerollDice;

        Tap("Interactive");
        Step(180);
        Assert.Equal(dice + 2, player.rerollDice);
        Tap("Interactive");
        Step(180);
        Assert.Equal(dice + 2, player.rerollDice);
        Assert.Empty(Exceptions);
    }

    // The first start opens the data agreement; its Agree button answers it, and the answer is saved: the next start
    // asks no more.
    [Fact]
    public void TheFirstStartsDataAgreementIsAnsweredThroughItsButtonAndSaved()
    {
        StartOnFirstFloor();
        var panel = Element<UI_DataAgreementPanel>();
        Assert.True(panel.IsOpened);

        panel.transform.Find("AgreeButton").GetComponent<UI_BratavexButton>().onClick.Invoke();
        Assert.False(panel.IsOpened);
        Assert.True(OptionsBinding.Instance.Options.GetBool("DataCollectionAgreement", false));

        RestartOnFirstFloor();
        Assert.False(Element<UI_DataAgreementPanel>().IsOpened);
        Assert.True(OptionsBinding.Instance.Options.GetBool("DataCollectionAgreement", false));
        Assert.Empty(Exceptions);
    }

    // The dagger's parry (right button) makes the player invincible for its short time, and then no more.
    [Fact]
    public void AParryEndsItsInvincibility()
    {
        PlayerAvatar player = StartFighting();
        Equip(player, typeof(WeaponSimple_Dagger), EWeaponType.Dagger);

        Tap("SubFire");
        Assert.True(player.parryInvincibleApplied > 0);
        Step(60);
        Assert.Equal(0, player.parryInvincibleApplied);
        Assert.Empty(Exceptions);
    }

    // A press of the right button draws the katana (its guard), a second press sheathes it: one press, one toggle.
    [Fact]
    public void AKatanaPressDrawsIt()
    {
        PlayerAvatar player = StartFighting();
        Equip(player, typeof(WeaponSimple_Katana), EWeaponType.Katana);
        Animator body = player.GetComponent<WeaponControllerSimple>().animator;

        Tap("SubFire");
        Step(10);
        Assert.True(body.GetBool(AnimHashContainer.Instance.GuardHash));
        Tap("SubFire");
        Step(10);
        Assert.False(body.GetBool(AnimHashContainer.Instance.GuardHash));
        Assert.Empty(Exceptions);
    }

    // Held, the fire button streams the staff's rounds toward the mouse: they hurt the monster aimed at.
    [Fact]
    public void AStaffsRoundsHurtAMonster()
    {
        PlayerAvatar player = StartFighting();
        Equip(player, typeof(WeaponSimple_Staff), EWeaponType.Staff);
        UnitAvatar monster = MonsterAt(player, 1f);
        AimAt(monster.transform.position);

        Press("Fire");
        Step(10);
        Release("Fire");
        Assert.True(monster.hp < monster.MaxHp, $"monster at {monster.hp}");
        Assert.Empty(Exceptions);
    }

    // A hidden passage's wall, loaded by name as the floor generators load it: the sword's swings break it open.
    [Fact]
    public void SwingsBreakAHiddenPassagesWall()
    {
        PlayerAvatar player = StartFighting();
        Equip(player, typeof(WeaponSimple_SwordAndShield), EWeaponType.SwordAndShield);
        GameObject wall = Object.Instantiate(Resources.Load<GameObject>("Rooms/HiddenRoomTriggerCollider"), player.transform.position + Vector3.right, Quaternion.identity);
        wall.GetComponent<HiddenRoomTriggerCollider>().SetPassageDir(0);
        NetworkServer.Spawn(wall);
        AimAt(wall.transform.position);

        for (int swing = 0; swing < 3; swing++)
        {
            Tap("Fire");
            Step(30);
        }
        Assert.False(wall);
        Assert.Empty(Exceptions);
    }
}
