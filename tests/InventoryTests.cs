/*
 * Drives the grid inventory, shop trading, safes, identification, pickups and stone tablets on a
 * started host, with item data registered in code rather than loaded from assets. Each test first
 * calls World. Unit, StockedSafe and Loot then build server-spawned objects from prefabs made at
 * runtime. The tests call Cmd methods directly and assert their effects on the next line. A
 * picked-up item's destruction is checked only after EngineLoop.Step.
 */
using Mirror;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Items as the game's data gives them (ItemEntity assets under Resources "Item"), held in a unit's grid
// inventory (stacks, the temporary inventory when full, swaps, removal, stone tablet levels), traded at a shop
// for money through the unit's own commands, taken from a safe, identified for money and picked up from the ground.
[Collection("Engine")]
public class InventoryTests
{
    /// <summary>
    /// These entity ids serve both as database keys and as the Item_{id} resource names. World sets
    /// a unit price for each: potion 30, gem 10, charm 50, unique charm 50, box 20, tablet 40.
    /// </summary>
    const int Potion = 1, Gem = 2, Charm = 3, UniqueCharm = 4, Box = 5, Tablet = 6;

    /// <summary>The item assets loaded into the database, and the host started.</summary>
    static void World()
    {
        // Runs before any registration, so each test's items are registered on the reset engine.
        EngineLoop.Reset();
        Entity(Potion, EItemType.Potion, 30);
        Entity(Gem, EItemType.Misc, 10);
        // A charm needs a prefab carrying Charm_Basic. The unique charm differs only by
        // isUniqueEffect, which the pickup and CanAddItem tests depend on.
        Entity(Charm, EItemType.Charm, 50).resourcePrefab = EngineLoop.CreatePrefab("Charm", typeof(NetworkIdentity), typeof(Charm_Basic));
        GameObject unique = EngineLoop.CreatePrefab("UniqueCharm", typeof(NetworkIdentity), typeof(Charm_Basic));
        unique.GetComponent<Charm_Basic>().isUniqueEffect = true;
        Entity(UniqueCharm, EItemType.Charm, 50).resourcePrefab = unique;
        // The identify test starts with 10 money so the 15 cost is refused, then adds 5 so it
        // succeeds and ends at 0.
        Entity(Box, EItemType.Identifiable, 20).identifyCost = 15;
        GameObject tablet = EngineLoop.CreatePrefab("Tablet", typeof(NetworkIdentity), typeof(StoneTablet));
        // The tablet test places this tablet at (3,1) and expects the charm one cell to its left,
        // at (2,1), to show level 2.
        tablet.GetComponent<StoneTablet>().query = "LEFT 2";
        Entity(Tablet, EItemType.StoneTablet, 40).resourcePrefab = tablet;
        // Called after all six entities are registered.
        ItemDatabase.Initialize();

        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        // No player object is created for the host; each test spawns its own units through Unit.
        network.autoCreatePlayer = false;
        network.StartHost();
        EngineLoop.Step();
        // Cleared so that Assert.Single over managedItemInstances counts only items this test
        // drops.
        Item.ClearItemInstances();
    }

    static ItemEntity Entity(int id, EItemType type, int price)
    {
        var entity = ScriptableObject.CreateInstance<ItemEntity>();
        entity.id = id;
        entity.type = type;
        entity.price = price;
        // Registered under the path the database reads items from, keyed by the same id the tests
        // pass as entity id.
        Resources.Register($"Item/Item_{id}", entity);
        return entity;
    }

    /// <summary>A unit carrying its grid inventory, as the player and shopkeeper prefabs do, spawned by the server.</summary>
    static UnitAvatar Unit(int money = 0, int storage = 18)
    {
        // The Body child and the storage size are set on the prefab before instantiation, so the
        // spawned copy carries them. Storage caps the usable cells: with storage 2, a third item
        // that cannot stack goes to the temporary inventory.
        GameObject prefab = EngineLoop.CreatePrefab("Unit", typeof(NetworkIdentity), typeof(UnitAvatar), typeof(TopdownActorRenderingMetadata), typeof(GridInventory));
        var body = new GameObject("Body");
        body.transform.SetParent(prefab.transform, false);
        prefab.GetComponent<TopdownActorRenderingMetadata>().body = body.transform;
        prefab.GetComponent<GridInventory>().inventoryStorage = storage;
        var unit = prefab.GetComponent<UnitAvatar>();
        unit.Inventory = prefab.GetComponent<GridInventory>();

        GameObject go = Object.Instantiate(prefab);
        NetworkServer.Spawn(go);
        // The clone's UnitAvatar is fetched again, because the tests must act on the spawned copy,
        // not the prefab.
        unit = go.GetComponent<UnitAvatar>();
        // Money is added only after spawning, on the spawned unit.
        unit.AddMoney(money);
        return unit;
    }

    /// <summary>A merchant's safe, spawned by the server and stocked with the items.</summary>
    static Safe StockedSafe(params ItemMetadata[] items)
    {
        GameObject go = Object.Instantiate(EngineLoop.CreatePrefab("Safe", typeof(NetworkIdentity), typeof(GridInventory), typeof(Safe)));
        NetworkServer.Spawn(go);
        // The safe is stocked after it is spawned; the items fill its grid from (0,0) in the order
        // given.
        go.GetComponent<Safe>().GenerateItemInInventory(items);
        return go.GetComponent<Safe>();
    }

    /// <summary>
    /// Quantity defaults to 1.
    /// </summary>
    static ItemMetadata Meta(int instance, int entity, int quantity = 1) => new ItemMetadata(instance, entity, quantity);

    [Fact]
    public void ItemsStackThenFillCellsThenWaitInTemporaryInventory()
    {
        World();
        GridInventory inventory = Unit(storage: 2).Inventory;

        // Potions stack to 5 in a cell. So 3 + 4 fills (0,0) to 5, and the remaining 2 start (1,0)
        // under the second item's instance id 11.
        Assert.Equal(ItemAdditionResult.Success, inventory.AddItem(Meta(10, Potion, 3)));
        Assert.Equal(ItemAdditionResult.Success, inventory.AddItem(Meta(11, Potion, 4)));
        Assert.Equal(5, inventory.FindItem(0, 0).Quantity);
        Assert.Equal(2, inventory.FindItem(1, 0).Quantity);
        Assert.Equal(11, inventory.FindItem(1, 0).InstanceID);

        // With both cells taken, the true argument sends the gem to the temporary inventory, while
        // the result still reports Full.
        Assert.Equal(ItemAdditionResult.Full, inventory.AddItem(Meta(12, Gem), 0, true));
        Assert.Equal(12, Assert.Single(inventory.temporaryInventory).instanceID);

        // Removing both potions empties (1,0). The temporary item, found by its instance id 12, is
        // then moved into that cell.
        Assert.Equal(ItemDeletionResult.Success, inventory.DecreaseItemQuantity(1, 0, 2));
        Assert.Null(inventory.FindItem(1, 0));
        inventory.CmdTempStorageToInventory(12, 1, 0, 0);
        Assert.Empty(inventory.temporaryInventory);
        Assert.Equal(Gem, inventory.FindItem(1, 0).EntityID);
    }

    [Fact]
    public void SwapMovesItemsAndRemovalTakesQuantity()
    {
        World();
        GridInventory inventory = Unit().Inventory;
        inventory.AddItem(Meta(10, Gem, 7));
        inventory.AddItem(Meta(11, Potion, 2));

        // Swapping with an empty cell is a plain move; with an occupied cell the two items trade
        // places.
        inventory.Swap(0, 0, 3, 2);
        Assert.Null(inventory.FindItem(0, 0));
        Assert.Equal(10, inventory.FindItem(3, 2).InstanceID);
        inventory.Swap(1, 0, 3, 2);
        Assert.Equal(10, inventory.FindItem(1, 0).InstanceID);
        Assert.Equal(new ItemPosition(3, 2), inventory.FindItemByInstanceID(11).Position);
        // (6,0) is past the grid's width and (0,100) is the potion row, so neither swap moves the
        // gem.
        inventory.Swap(1, 0, 6, 0);
        inventory.Swap(1, 0, 0, 100);
        Assert.Equal(10, inventory.FindItem(1, 0).InstanceID);

        // Asking for 8 of 7 gems fails without changing the stack; taking 3 leaves 4.
        Assert.Equal(ItemDeletionResult.NotEnoughQuantity, inventory.DecreaseItemQuantity(1, 0, 8));
        Assert.Equal(ItemDeletionResult.Success, inventory.DecreaseItemQuantity(1, 0, 3));
        Assert.Equal(4, inventory.FindItem(1, 0).Quantity);
        Assert.Equal(ItemDeletionResult.EmptySlot, inventory.DecreaseItemQuantity(0, 0, 1));
        // Outside a Permission scope the forced removal is denied; inside the using block the same
        // call succeeds.
        Assert.Equal(ItemDeletionResult.PermissionDenied, inventory.ForceRemoveItem(1, 0));
        using (new GridInventory.Permission(inventory))
        {
            Assert.Equal(ItemDeletionResult.Success, inventory.ForceRemoveItem(1, 0));
        }
        Assert.Null(inventory.FindItemByInstanceID(10));
    }

    [Fact]
    public void BuyingAndSellingMoveTheItemAndTheMoney()
    {
        World();
        UnitAvatar player = Unit(money: 100);
        UnitAvatar keeper = Unit(money: 40);
        GridInventory shelf = StockedSafe(Meta(20, Potion, 2)).Inventory;

        // Buying 1 potion at 30 into the player's cell (2,1) takes player money from 100 to 70 and
        // keeper money from 40 to 70.
        player.BuyFromShop(keeper, shelf, 0, 0, 2, 1);
        Assert.Equal(70, player.Money);
        Assert.Equal(70, keeper.Money);
        Assert.Equal(1, shelf.FindItem(0, 0).Quantity);
        Assert.Equal(20, player.Inventory.FindItem(2, 1).InstanceID);

        // Selling pays half the price. The player goes from 70 to 85, the keeper from 70 to 55,
        // and the potion rejoins the shelf's stack.
        player.SellToShop(keeper, shelf, 2, 1);
        Assert.Equal(85, player.Money);
        Assert.Equal(55, keeper.Money);
        Assert.Null(player.Inventory.FindItem(2, 1));
        Assert.Equal(2, shelf.FindItem(0, 0).Quantity);

        // This unit's only cell already holds a gem, so the purchase fails and changes neither
        // money nor stock.
        UnitAvatar packed = Unit(money: 100, storage: 1);
        packed.Inventory.AddItem(Meta(30, Gem));
        packed.BuyFromShop(keeper, shelf, 0, 0, 0, 0);
        Assert.Equal((100, 2), (packed.Money, shelf.FindItem(0, 0).Quantity));

        // Selling from the temporary inventory by instance id pays 15 per potion. Two potions take
        // the player from 100 to 130, the keeper from 55 to 25, and the shelf stack to 4.
        packed.Inventory.AddItem(Meta(31, Potion, 2), 0, true);
        packed.CmdSellToShopInTempStorage(keeper, shelf, 31);
        Assert.Empty(packed.Inventory.temporaryInventory);
        Assert.Equal((130, 25, 4), (packed.Money, keeper.Money, shelf.FindItem(0, 0).Quantity));
    }

    // The side with more Negotiation gets the better price, both ways.
    [Theory]
    [InlineData(0, 20, -1)]
    [InlineData(20, 0, 1)]
    public void NegotiationMovesBuyAndSellPrices(int shopNegotiation, int buyerNegotiation, int sign)
    {
        World();
        UnitAvatar player = Unit(money: 100);
        UnitAvatar keeper = Unit(money: 100);
        // With no Negotiation a potion costs 30 to buy and pays 15 to sell. The sign of the
        // difference from those base prices shows which side gained.
        player.AddCustomStat(ECustomStat.Negotiation, buyerNegotiation);
        keeper.AddCustomStat(ECustomStat.Negotiation, shopNegotiation);
        GridInventory shelf = StockedSafe(Meta(20, Potion)).Inventory;

        player.BuyFromShop(keeper, shelf, 0, 0, 0, 0);
        // 100 - Money - 30 is how much more than 30 was paid. It is positive when the shop has the
        // higher Negotiation and negative when the buyer does.
        Assert.Equal(sign, System.Math.Sign(100 - player.Money - 30));
        int afterBuy = player.Money;
        player.SellToShop(keeper, shelf, 0, 0);
        // Money - afterBuy - 15 is how much more than 15 the sale paid, and is expected to move
        // the other way.
        Assert.Equal(-sign, System.Math.Sign(player.Money - afterBuy - 15));
    }

    /// <summary>The prefab of an item lying on the ground, under the name the inventory drops it by.</summary>
    static GameObject Loot()
    {
        GameObject loot = EngineLoop.CreatePrefab("LootableItem", typeof(NetworkIdentity), typeof(Interactable), typeof(Item));
        var icon = new GameObject("Icon", typeof(SpriteRenderer));
        icon.transform.SetParent(loot.transform, false);
        loot.GetComponent<Item>().iconRenderer = icon.GetComponent<SpriteRenderer>();
        // Registered by name so that throwing from the temporary inventory can instantiate it; the
        // charm pickup test also instantiates it directly.
        Resources.Register("LootableItem", loot);
        return loot;
    }

    [Fact]
    public void ItemsThrownFromTheTemporaryInventoryArePickedUpAgain()
    {
        World();
        Loot();
        GridInventory inventory = Unit(storage: 1).Inventory;
        inventory.AddItem(Meta(10, Gem));
        inventory.AddItem(Meta(11, Potion, 3), 0, true);

        // All temporary items are thrown out, and the asserts expect them as one dropped item at
        // exactly the given position.
        inventory.CmdThrowAllTempStorage(new Vector3(2, 3, 0));
        Assert.Empty(inventory.temporaryInventory);
        Item dropped = Assert.Single(Item.managedItemInstances);
        Assert.Equal(new Vector3(2, 3, 0), dropped.transform.position);

        // The gem is removed to free the only cell before the dropped potions are picked up.
        inventory.DecreaseItemQuantity(0, 0, 1);
        dropped.Acquire(inventory);
        EngineLoop.Step();
        // Unity's == reports a destroyed object as null; the destruction shows only after the
        // step.
        Assert.True(dropped == null);
        NewItemOwnInstance picked = inventory.FindItem(0, 0);
        Assert.Equal((11, Potion, 3), (picked.InstanceID, picked.EntityID, picked.Quantity));
    }

    // A merchant's safe is stocked by the server; the player takes one item, then all that fit.
    [Fact]
    public void ItemsAreTakenFromASafeAsFarAsTheyFit()
    {
        World();
        Safe safe = StockedSafe(Meta(10, Potion, 3), Meta(11, Gem, 4), Meta(12, UniqueCharm));
        UnitAvatar player = Unit(storage: 2);

        // Taking one from the safe's stack of 3 potions leaves 2 there and 1 with the player.
        player.CmdAcquireItemFromSafe(safe, 0, 0);
        Assert.Equal(2, safe.Inventory.FindItem(0, 0).Quantity);
        Assert.Equal(1, player.Inventory.FindItem(0, 0).Quantity);

        // With storage 2, the other 2 potions join the player's stack of 3 and the 4 gems take the
        // second cell. The unique charm has no cell left and stays in the safe at (2,0).
        player.CmdAcquireAllItemFromSafe(safe);
        Assert.Equal(3, player.Inventory.FindItem(0, 0).Quantity);
        Assert.Equal(4, player.Inventory.FindItem(1, 0).Quantity);
        Assert.Null(safe.Inventory.FindItem(0, 0));
        Assert.Equal(12, safe.Inventory.FindItem(2, 0).InstanceID);
    }

    // A second charm is picked up, unless its effect is unique: then it stays on the ground.
    [Theory]
    [InlineData(Charm, true)]
    [InlineData(UniqueCharm, false)]
    public void SecondCharmIsPickedUpUnlessItsEffectIsUnique(int entity, bool picked)
    {
        World();
        GridInventory inventory = Unit().Inventory;
        inventory.AddItem(Meta(10, entity));
        GameObject go = Object.Instantiate(Loot());
        go.GetComponent<Item>().Initialize(11, entity, 1);
        NetworkServer.Spawn(go);

        go.GetComponent<Item>().Acquire(inventory);
        EngineLoop.Step();
        // A null go means the loot was picked up and destroyed; a picked item must also be
        // findable by its instance id 11.
        Assert.Equal(picked, go == null);
        Assert.Equal(picked, inventory.FindItemByInstanceID(11) != null);
    }

    // One cell holds 5 potions or 99 misc items; what does not fit on the stack needs a free cell.
    [Theory]
    [InlineData(Potion, 3, 2, 1, ItemAdditionCheckResult.Success_Stack)]
    [InlineData(Potion, 3, 3, 2, ItemAdditionCheckResult.Success)]
    [InlineData(Potion, 3, 3, 1, ItemAdditionCheckResult.LimitQuantity)]
    [InlineData(Gem, 90, 9, 1, ItemAdditionCheckResult.Success_Stack)]
    [InlineData(Gem, 90, 10, 1, ItemAdditionCheckResult.LimitQuantity)]
    [InlineData(Charm, 1, 1, 1, ItemAdditionCheckResult.Full)]
    [InlineData(Charm, 1, 1, 2, ItemAdditionCheckResult.Success)]
    [InlineData(UniqueCharm, 1, 1, 2, ItemAdditionCheckResult.HasSameUnique)]
    public void StackLimitsAndUniqueCharmsDecideWhetherMoreFit(int entity, int held, int more, int storage, ItemAdditionCheckResult expected)
    {
        World();
        GridInventory inventory = Unit(storage: storage).Inventory;
        inventory.AddItem(Meta(10, entity, held));

        // CanAddItem only checks, without adding. For example, 3 held potions plus 3 is 6, over
        // the 5-per-cell cap, so a second cell is needed: Success with storage 2, LimitQuantity
        // with storage 1.
        Assert.Equal(expected, inventory.CanAddItem(ItemDatabase.FindItemById(entity), more));
    }

    // A cell outside the grid (past the width, past the storage, negative, or the eat row for a non-potion)
    // is not taken: the item goes to the first free cell instead.
    [Theory]
    [InlineData(Gem, 4, 1, 4, 1)]
    [InlineData(Gem, 6, 0, 0, 0)]
    [InlineData(Gem, 0, 3, 0, 0)]
    [InlineData(Gem, -1, 0, 0, 0)]
    [InlineData(Gem, 0, 100, 0, 0)]
    [InlineData(Potion, 0, 100, 0, 100)]
    [InlineData(Potion, 1, 100, 0, 100)]
    public void ItemsGoOnlyToCellsOfTheGridOrPotionsToTheEatRow(int entity, int x, int y, int expectedX, int expectedY)
    {
        World();
        GridInventory inventory = Unit().Inventory;
        // One potion-row cell is opened, so a potion may take (0,100). A potion asked for at
        // (1,100) still lands at (0,100).
        inventory.NetworknumberOfPotionStorage = 1;

        inventory.AddItemAtPosition(Meta(10, entity), new ItemPosition(x, y));
        Assert.Equal(new ItemPosition(expectedX, expectedY), inventory.FindItemByInstanceID(10).Position);
    }

    [Fact]
    public void IdentifyingCostsMoneyAndIsRefusedWithoutEnough()
    {
        World();
        UnitAvatar player = Unit(money: 10);
        GridInventory inventory = player.Inventory;
        inventory.AddItem(Meta(10, Box));
        ItemEntity reward = ItemDatabase.FindItemById(Gem);

        // The refusal leaves both the money at 10 and the box in place.
        Assert.Equal(IdentifyResult.NotEnoughMoney, inventory.Identify(inventory.FindItem(0, 0), reward));
        Assert.Equal((10, Box), (player.Money, inventory.FindItem(0, 0).EntityID));

        player.AddMoney(5);
        // Success spends the 15 cost and keeps the instance id 10, while the entity becomes the
        // reward's.
        Assert.Equal(IdentifyResult.Success, inventory.Identify(inventory.FindItem(0, 0), reward));
        Assert.Equal(0, player.Money);
        Assert.Equal((10, Gem), (inventory.FindItem(0, 0).InstanceID, inventory.FindItem(0, 0).EntityID));
    }

    // A stone tablet raises the level of the cell it points at; a click turns it a quarter, and a charm
    // moved into the cell it now points at gets the level.
    [Fact]
    public void StoneTabletLevelsTheCellItPointsAtAsItTurns()
    {
        World();
        GridInventory inventory = Unit().Inventory;
        inventory.AddItemAtPosition(Meta(10, UniqueCharm), new ItemPosition(2, 1));
        inventory.AddItemAtPosition(Meta(11, Tablet), new ItemPosition(3, 1));
        Charm_Basic charm = inventory.FindItem(2, 1).Charm;
        // The tablet at (3,1) points at (2,1), giving the charm there level 2 and enabling its
        // effect.
        Assert.Equal(2, charm.DisplayedLevel);
        Assert.True(charm.IsEffectEnabled);

        // A click on the tablet turns it a quarter, so it no longer points at (2,1) and the charm
        // drops to level 0.
        inventory.DoClickAction(new ItemPosition(3, 1));
        Assert.Equal(1, inventory.FindItem(3, 1).StoneTablet.rotation);
        Assert.Equal(0, charm.DisplayedLevel);

        // (3,2) is the cell the turned tablet now points at, so the moved charm gets level 2
        // again.
        inventory.Swap(2, 1, 3, 2);
        Assert.Same(charm, inventory.FindItem(3, 2).Charm);
        Assert.Equal(2, charm.DisplayedLevel);

        // Removing the tablet drops the charm back to 0 and leaves the stoneTablets list empty.
        inventory.DecreaseItemQuantity(3, 1, 1);
        Assert.Equal(0, charm.DisplayedLevel);
        Assert.Empty(inventory.stoneTablets);
    }
}
