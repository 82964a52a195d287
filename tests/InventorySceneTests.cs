using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

// The inventory side of the first scene as a player meets it: items picked up from the ground, a monster's coins and
// EXP, a level up's choice, the character panel and its modes, temporary storage, a potion's quick slot, the UI keys,
// an altar's enchant and a safe's storage.
public class InventorySceneTests : FirstSceneTest
{
    /// <summary>An item dropped on the ground as a broken prop drops it (the scene's LootableItem), spawned by the server.</summary>
    internal static Item Drop(int instanceID, int entityID, Vector3 position)
    {
        var item = Object.Instantiate(Resources.Load<GameObject>("LootableItem"), position, Quaternion.identity).GetComponent<Item>();
        item.Initialize(instanceID, entityID, 1);
        NetworkServer.Spawn(item.gameObject);
        return item;
    }

    // Two items dropped next to the player: E picks up one, E again the other, each into the grid.
    [Fact]
    public void EPicksUpDroppedItemsIntoTheGrid()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(900, EItemType.Misc);
        DataItem(901, EItemType.Misc);
        Item first = Drop(11, 900, player.transform.position + Vector3.right * 0.5f);
        Item second = Drop(12, 901, player.transform.position + Vector3.left * 0.5f);
        Step(2);

        Interact();
        Interact();
        Assert.True(first == null && second == null);
        Assert.Equal(900, player.Inventory.FindItem(0, 0).EntityID);
        Assert.Equal(901, player.Inventory.FindItem(1, 0).EntityID);
        Assert.Empty(Exceptions);
    }

    // A monster the player slays drops its coins and an EXP orb; they fly to the player, who gets each one's worth once.
    [Fact]
    public void SlainMonsterDropsCoinsAndEXPThePlayerCollects()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var monster = Monster("Goblin", player.transform.position + Vector3.right * 2, typeof(UnitAvatar), typeof(DropItemOnDie)).GetComponent<UnitAvatar>();
        var level = player.GetComponent<LevelController>();
        int money = player.Money;

        monster.ApplyDamage(DamageInstance.GetDamage(player, "Test", monster.transform.position, player.GetHostileFactionLayers(), 500,
            EDamageType.Slice, EDamageFromType.DirectAttack, Vector2.right));
        Step(300);
        Assert.Equal(money + 3 * 10, player.Money);
        Assert.Equal(100, level.currentExp);
        Assert.Empty(Object.FindObjectsOfType<Money>());
        Assert.Empty(Object.FindObjectsOfType<Exp>());
        Assert.Empty(Exceptions);
    }

    // A monster worth a level's EXP: its orbs level the player up once, and the use key (out of battle) offers the
    // level up's choice of charms in the reward panel beside the inventory; the one clicked goes to the cell clicked.
    [Fact]
    public void LevelUpOffersItsChoice()
    {
        for (int id = 910; id < 915; id++) DataItem(id, EItemType.Charm, typeof(Charm_Basic));
        PlayerAvatar player = StartOnFirstFloor();
        var monster = Monster("Goblin", player.transform.position + Vector3.right * 2, typeof(UnitAvatar), typeof(DropItemOnDie)).GetComponent<UnitAvatar>();
        monster.GetComponent<DropItemOnDie>().exp = 800;
        var level = player.GetComponent<LevelController>();

        monster.ApplyDamage(DamageInstance.GetDamage(player, "Test", monster.transform.position, player.GetHostileFactionLayers(), 500,
            EDamageType.Slice, EDamageFromType.DirectAttack, Vector2.right));
        Step(300);
        Assert.Equal((2, 800), (level.currentLevel, level.currentExp));
        Assert.Single(level.levelUpQueue);

        Tap("UseItem");
        var panel = Element<UI_SephiriteRewardPanel>();
        Assert.True(panel.IsOpened);
        UI_SephiriteRewardElement[] elements = panel.elementZone.GetComponentsInChildren<UI_SephiriteRewardElement>();
        Assert.Equal(5, elements.Length);
        elements[2].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        Slot(1, 0).button.onClick.Invoke();
        Step(2);
        Assert.Equal(elements[2].reward.entityID, player.Inventory.FindItem(1, 0).EntityID);
        Assert.Empty(level.levelUpQueue);
        Assert.False(panel.IsOpened);
        Assert.Empty(Exceptions);
    }

    /// <summary>The character panel's slot icon at a cell of the grid (y 100: the potion row).</summary>
    static UI_NewInventoryIcon Slot(int x, int y)
    {
        var panel = Element<UI_CharacterStatusPanel>();
        return y >= 100 ? panel.potionIcons[x] : panel.GetItemIcon(new ItemPosition(x, y));
    }

    // The character key opens the panel; a click on an item picks it up and a click on another cell puts it there.
    [Fact]
    public void CharacterKeyOpensThePanelAndClicksMoveAnItem()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(900, EItemType.Misc);
        player.Inventory.AddItem(new ItemMetadata(11, 900));

        Tap("OpenCharacterStatusPanel");
        Assert.True(Element<UI_CharacterStatusPanel>().IsOpened);
        Slot(0, 0).button.onClick.Invoke();
        Slot(2, 1).button.onClick.Invoke();
        Step(2);
        Assert.Null(player.Inventory.FindItem(0, 0));
        Assert.Equal(11, player.Inventory.FindItem(2, 1).InstanceID);
        Assert.Empty(Exceptions);
    }

    // A right click on an identify box in the open panel identifies it into a charm for its cost; without the money it
    // stays a box.
    [Fact]
    public void IdentifyBoxIsIdentifiedWithEnoughMoneyAndRefusedWithout()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(910, EItemType.Charm, typeof(Charm_Basic)).categories.Add("BOLTMAGIC");
        ItemEntity box = DataItem(920, EItemType.Identifiable, typeof(Identificable_CharmGroup));
        box.identifyCost = 15;
        player.Inventory.AddItem(new ItemMetadata(11, 920));
        player.AddMoney(10 - player.Money);
        Tap("OpenCharacterStatusPanel");

        RightClick(Slot(0, 0));
        Assert.Equal((920, 10), (player.Inventory.FindItem(0, 0).EntityID, player.Money));
        player.AddMoney(5);
        RightClick(Slot(0, 0));
        Assert.Equal((910, 0), (player.Inventory.FindItem(0, 0).EntityID, player.Money));
        Assert.Empty(Exceptions);
    }

    // An identify box of a charm group (its default, BOLTMAGIC) gives the one charm of that group, none of the others.
    [Fact]
    public void IdentifyBoxGivesACharmOfItsGroup()
    {
        PlayerAvatar player = StartOnFirstFloor();
        for (int id = 911; id < 919; id++) DataItem(id, EItemType.Charm, typeof(Charm_Basic)).categories.Add("PLANET");
        DataItem(910, EItemType.Charm, typeof(Charm_Basic)).categories.Add("BOLTMAGIC");
        DataItem(920, EItemType.Identifiable, typeof(Identificable_CharmGroup)).identifyCost = 0;
        player.Inventory.AddItem(new ItemMetadata(11, 920));
        Tap("OpenCharacterStatusPanel");

        RightClick(Slot(0, 0));
        Assert.Equal(910, player.Inventory.FindItem(0, 0).EntityID);
        Assert.Empty(Exceptions);
    }

    // With every cell taken, E puts the item picked up in the temporary storage, which the open panel shows beside the
    // grid; once a cell is free, a click on it and one on the cell put it there.
    [Fact]
    public void FullInventorySendsTheItemToTemporaryStorage()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(900, EItemType.Misc);
        DataItem(910, EItemType.Charm, typeof(Charm_Basic));
        for (int i = 0; i < player.Inventory.CurrentInventoryStorage; i++) player.Inventory.AddItem(new ItemMetadata(100 + i, 910));
        Drop(11, 900, player.transform.position + Vector3.right * 0.5f);
        Step(2);

        Interact();
        Assert.Equal(11, Assert.Single(player.Inventory.temporaryInventory).instanceID);
        Tap("OpenCharacterStatusPanel");
        var discarded = Assert.Single(Element<UI_CharacterStatusPanel>().draggableItemZone.GetComponentsInChildren<UI_DraggableTempItemIcon>());
        Assert.Equal(11, discarded.InstanceID);

        player.Inventory.DecreaseItemQuantity(2, 1, 1);
        discarded.OnPointerClick(new PointerEventData(EventSystem.current));
        Slot(2, 1).button.onClick.Invoke();
        Step(2);
        Assert.Empty(player.Inventory.temporaryInventory);
        Assert.Equal(11, player.Inventory.FindItem(2, 1).InstanceID);
        Assert.Empty(Exceptions);
    }

    // The throw key throws the selected item out of the grid beside it (of a stack, as many as the box is told);
    // closing the panel drops them on the ground.
    [Fact]
    public void ThrowKeyThrowsTheSelectedItem()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(900, EItemType.Misc);
        player.Inventory.AddItem(new ItemMetadata(11, 900, 3));
        Tap("OpenCharacterStatusPanel");
        EventSystem.current.SetSelectedGameObject(Slot(0, 0).gameObject);
        Step(2);

        TapUI("ThrowItem");
        var box = Element<UI_MessageBox_Number>();
        Assert.Equal("3", box.input.text);
        box.input.text = "2";
        box.yesButton.onClick.Invoke();
        Step(2);
        Assert.Equal(1, player.Inventory.FindItem(0, 0).Quantity);
        Assert.Single(Element<UI_CharacterStatusPanel>().draggableItemZone.GetComponentsInChildren<UI_DraggableTempItemIcon>());
        Tap("OpenCharacterStatusPanel");
        Item thrown = Assert.Single(Item.managedItemInstances, i => i);
        Assert.Equal((11, 900, 2), (thrown.itemInstanceID, thrown.itemEntityID, (int)thrown.itemQuantity));
        Assert.Empty(Exceptions);
    }

    // A potion in the inventory stands in the item quick slot: holding the use key drinks it (one of two is used up).
    [Fact]
    public void PotionIsDrunkFromItsQuickSlot()
    {
        PlayerAvatar player = StartOnFirstFloor();
        ItemEntity potion = DataItem(930, EItemType.Potion, typeof(WieldingPotion));
        var wielding = potion.resourcePrefab.GetComponent<WieldingPotion>();
        wielding.effect = potion.resourcePrefab.AddComponent<PotionEffect>();
        PotionEffect drunk = null;
        player.OnDrinkPotion += effect => drunk = effect;
        player.Inventory.AddItem(new ItemMetadata(11, 930, 2));
        Step(2);

        Tap("UseItem", 120);
        Assert.Equal(1, player.Inventory.FindItem(0, 0).Quantity);
        Assert.NotNull(drunk);
        Assert.Empty(Exceptions);
    }

    // E at an altar opens the panel in its enchant mode: a charm at its max level is refused, a click on another and yes
    // in the box raise its level, which spends the altar's one use.
    [Fact]
    public void EAtAnAltarEnchantsACharmButNotAMaxLevelOne()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(910, EItemType.Charm, typeof(Charm_Basic));
        DataItem(911, EItemType.Charm, typeof(Charm_Basic)).resourcePrefab.GetComponent<Charm_Basic>().maxLevel = 1;
        player.Inventory.AddItem(new ItemMetadata(11, 910));
        player.Inventory.AddItem(new ItemMetadata(12, 911));
        DungeonManager.Instance.globalItemStatTable["12_Enchant"] = "1";
        var altar = new GameObject("Altar", typeof(BoxCollider2D), typeof(Interactable), typeof(AltarOfEnchant)).GetComponent<AltarOfEnchant>();
        altar.transform.position = player.transform.position + Vector3.right;
        Step(2);

        Interact();
        var panel = Element<UI_CharacterStatusPanel>();
        Assert.True(panel.IsOpened);
        Assert.Same(altar, panel.EnchantBinding);
        var box = Element<UI_MessageBoxHolder>().yesNoBox;
        Charm_Basic charm = player.Inventory.FindItem(0, 0).Charm;
        int level = charm.DisplayedLevel;
        Slot(1, 0).button.onClick.Invoke();
        Step(2);
        Assert.False(box.IsOpened);
        Slot(0, 0).button.onClick.Invoke();
        Step(2);
        box.yesButton.onClick.Invoke();
        Step(2);
        Assert.Equal(level + 1, charm.DisplayedLevel);
        Assert.Equal("1", DungeonManager.Instance.GetGlobalItemStatValue(12, "Enchant"));
        Assert.Null(panel.EnchantBinding);
        Assert.False(altar.GetComponent<Interactable>().enabled);
        Assert.Empty(Exceptions);
    }

    // E at a safe shows its storage: a click on an item's icon takes that item, E again takes all the rest.
    [Fact]
    public void EAtASafeTakesOneItemThenAll()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(900, EItemType.Misc);
        DataItem(901, EItemType.Misc);
        GameObject prefab = EngineLoop.CreatePrefab("Safe", typeof(NetworkIdentity), typeof(BoxCollider2D), typeof(Interactable), typeof(GridInventory), typeof(Safe));
        var safe = Object.Instantiate(prefab, player.transform.position + Vector3.right, Quaternion.identity).GetComponent<Safe>();
        NetworkServer.Spawn(safe.gameObject);
        safe.GenerateItemInInventory(new[] { new ItemMetadata(11, 900, 3), new ItemMetadata(12, 901) });
        Step(2);

        Interact();
        var viewer = Element<UI_InventoryViewer>();
        Assert.True(viewer.IsOpened);
        viewer.itemIconContainer.GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal((900, 1), (player.Inventory.FindItem(0, 0).EntityID, player.Inventory.FindItem(0, 0).Quantity));
        Assert.Equal(2, safe.Inventory.FindItem(0, 0).Quantity);

        Tap("Interactive");
        Assert.False(viewer.IsOpened);
        Assert.True(safe.Inventory.IsEmpty());
        Assert.Equal(3, player.Inventory.FindItem(0, 0).Quantity);
        Assert.Equal(901, player.Inventory.FindItem(1, 0).EntityID);
        Assert.Empty(Exceptions);
    }

    // On the selected stone tablet, the rotate key turns it a quarter; the engrave key held a second engraves it into the
    // grid (the tablet goes, its effect stays), spending the engraving.
    [Fact]
    public void RotateAndEngraveKeysTurnAndEngraveTheSelectedTablet()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(940, EItemType.StoneTablet, typeof(StoneTablet)).resourcePrefab.GetComponent<StoneTablet>().query = "LEFT 2";
        SaveManager.Current.SetBool("StoneTableTutorial", false);
        player.Inventory.AddItemAtPosition(new ItemMetadata(11, 940), new ItemPosition(3, 1));
        player.Inventory.NetworktabletEngravingCount = 1;
        Tap("OpenCharacterStatusPanel");
        EventSystem.current.SetSelectedGameObject(Slot(3, 1).gameObject);
        Step(2);

        TapUI("RotateItem");
        Assert.Equal(1, player.Inventory.FindItem(3, 1).StoneTablet.rotation);
        TapUI("EngraveTablet", 70);
        Assert.Null(player.Inventory.FindItem(3, 1));
        Assert.Equal(0, player.Inventory.tabletEngravingCount);
        Assert.Empty(Exceptions);
    }

    // A cell an item leaves shows it no more: the one a click moves it from, and the one it is thrown from.
    [Fact]
    public void CellsAnItemLeavesShowNothing()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(900, EItemType.Misc).icon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        player.Inventory.AddItem(new ItemMetadata(11, 900));
        Tap("OpenCharacterStatusPanel");

        Slot(0, 0).button.onClick.Invoke();
        Slot(2, 1).button.onClick.Invoke();
        Step(2);
        Assert.Null(Slot(0, 0).iconImage.sprite);
        Assert.NotNull(Slot(2, 1).iconImage.sprite);
        EventSystem.current.SetSelectedGameObject(Slot(2, 1).gameObject);
        TapUI("ThrowItem");
        Assert.Null(Slot(2, 1).iconImage.sprite);
        Assert.Empty(Exceptions);
    }
}
