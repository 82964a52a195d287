using System.Collections;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

// The shops and the props' panels as a player meets them in the first scene (FirstSceneTest): a merchant's trade and
// restock, the tree shop of the game over label, the miracle shrine, the fruit skewer, the farm, the anvil and the mystic pot.
public class ShopSceneTests : FirstSceneTest
{
    /// <summary>The databases loaded again without this test's assets.</summary>
    public override void Dispose()
    {
        base.Dispose();
        ItemDatabase.Initialize();
        TreeShopItemDatabase.Initialize();
        MiracleDatabase.Initialize();
        FarmAbilityDatabase.Initialize();
        WeaponDatabase.Destroy();
        Reload(typeof(SocialIDDatabase), "roles");
    }

    /// <summary>
    /// A merchant as a social ID places it next to the player (a SocialAvatarSpawer the server spawns): its unit (made as
    /// the tests' monsters) with a grid inventory holding the items, in the player's faction, whose role graph's conversation calls "OpenShop".
    /// </summary>
    static UnitAI_NewBasic Merchant(PlayerAvatar player, params ItemMetadata[] stock) => Merchant(player, EProceduralMerchantType.None, stock);

    /// <summary>The same merchant with the stock its procedural merchant type lays out.</summary>
    static UnitAI_NewBasic Merchant(PlayerAvatar player, EProceduralMerchantType type, params ItemMetadata[] stock)
    {
        var graph = ScriptableObject.CreateInstance<RoleGraph>();
        graph.name = "Merchant";
        var entry = graph.AddNode<ConversationEntryNode>();
        var call = graph.AddNode<FunctionNode_CallMethod>();
        call.methodName = "OpenShop";
        var end = graph.AddNode<EndRoleNode>();
        Link(entry, "to", call, "from");
        Link(call, "to", end, "from");
        Resources.Register("Role/Merchant", graph);
        Reload(typeof(SocialIDDatabase), "roles");

        GameObject prefab = MonsterPrefab("Merchant", typeof(UnitAvatar), typeof(GridInventory), typeof(UnitAI_NewBasic), typeof(Interactable_NPC));
        prefab.GetComponent<UnitAvatar>().faction = player.faction;
        prefab.GetComponent<UnitAvatar>().Inventory = prefab.GetComponent<GridInventory>();

        var social = ScriptableObject.CreateInstance<SocialIDEntity>();
        social.name = "Merchant";
        (social.avatarPrefab, social.npcRole, social.startingMoney, social.startingItems) = (prefab, graph, 100, stock);
        social.proceduralMerchantType = type;
        GameObject spawner = Object.Instantiate(EngineLoop.CreatePrefab("MerchantSpawner", typeof(NetworkIdentity), typeof(SocialAvatarSpawer)),
            player.transform.position + Vector3.right, Quaternion.identity);
        spawner.GetComponent<SocialAvatarSpawer>().socialID = social;
        NetworkServer.Spawn(spawner);
        Step();
        return spawner.GetComponent<SocialAvatarSpawer>().SpawnedCharacter;
    }

    static void Yes()
    {
        Element<UI_MessageBox_YesNo>().yesButton.onClick.Invoke();
        Step(3);
    }

    // E next to the merchant: its conversation opens its shop beside the player's inventory: the player buys two items with a right
    // click each and a yes, paying their prices; the third costs more than is left and is refused.
    [Fact]
    public void AMerchantSellsWhatThePlayerCanAffordAndRefusesTheRest()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(401, EItemType.Misc).price = 10;
        DataItem(402, EItemType.Misc).price = 20;
        DataItem(403, EItemType.Misc).price = 500;
        UnitAI_NewBasic merchant = Merchant(player, new ItemMetadata(1, 401, 1), new ItemMetadata(2, 402, 1), new ItemMetadata(3, 403, 1));
        player.AddMoney(50 - player.Money);
        Interact();

        var shop = Element<UI_ShopPanel>();
        Assert.True(shop.IsOpened);
        Assert.True(Element<UI_CharacterStatusPanel>().IsOpened);
        Assert.Same(merchant.CurrentSelling, shop.Shop);
        shop.negoTooltipOpener.OnPointerEnter(new PointerEventData(EventSystem.current));
        Assert.True(Element<UI_CommonTooltip>().IsOpened);
        RightClick(shop.shopInventoryIconList[0]);
        Yes();
        RightClick(shop.shopInventoryIconList[1]);
        Yes();
        Assert.Equal((20, 130), (player.Money, merchant.Avatar.Money));
        Assert.True(player.Inventory.HasItem(ItemDatabase.FindItemById(401), out _, out _, out _));
        Assert.True(player.Inventory.HasItem(ItemDatabase.FindItemById(402), out _, out _, out _));

        RightClick(shop.shopInventoryIconList[2]);
        Assert.False(Element<UI_MessageBox_YesNo>().IsOpened);
        Assert.Equal(20, player.Money);
        Assert.NotNull(shop.Shop.FindItem(2, 0));
        Assert.Empty(Exceptions);
    }

    // A quest to sell an item: the player sells it to a merchant (a right click on it in the inventory beside the shop,
    // and a yes); once Esc has closed the panels, the quest's objective is done.
    [Fact]
    public void SellingTheQuestsItemToAMerchantDoesTheSellQuest()
    {
        ItemEntity item = DataItem(401, EItemType.Misc);
        PlayerAvatar player = StartOnFirstFloor();
        var objective = EngineLoop.CreatePrefab("SellObjective", typeof(QuestCheckMethod_SellItem)).GetComponent<QuestCheckMethod_SellItem>();
        objective.targetItem = item;
        var quest = ScriptableObject.CreateInstance<QuestEntity>();
        (quest.id, quest.objectives) = ("T_Sell", new QuestCheckMethod[] { objective });
        IQuest instance = QuestDatabase.GenerateQuestInstance(quest, null);
        var controller = player.GetComponent<QuestController>();
        controller.AcceptQuest(instance);
        QuestCheckMethod doing = Assert.Single(controller.GetObjectiveInstances(instance));
        player.Inventory.AddItem(new ItemMetadata(11, 401));
        Merchant(player);
        Interact();

        RightClick(Element<UI_CharacterStatusPanel>().GetItemIcon(new ItemPosition(0, 0)));
        Yes();
        Assert.Null(player.Inventory.FindItem(0, 0));
        TapUI("Cancel", 0);
        TapUI("Cancel", 0);
        Assert.True(doing.IsArchived);
        Assert.Empty(Exceptions);
    }

    /// <summary>
    /// The first floor's player with the restock ability, the sapphires and money given and charms 411 and 412 unlocked,
    /// at a merchant's open shop; the restock button is pressed once.
    /// </summary>
    static UI_ShopPanel Restocked(int sapphires, int money, out PlayerAvatar player, out UnitAI_NewBasic merchant)
    {
        Charm(411).price = 30;
        Charm(412).price = 30;
        DataItem(401, EItemType.Misc).price = 10;
        player = StartOnFirstFloor();
        player.GetComponent<PlayerLocalDataStorage>().Networksapphire = sapphires;
        player.AddCustomStat("REPLENISHMENT", 1);
        player.AddMoney(money - player.Money);
        merchant = Merchant(player, new ItemMetadata(1, 401, 1));
        Interact();
        var shop = Element<UI_ShopPanel>();
        Assert.True(shop.replenishmentButton.activeSelf);
        Assert.Equal("2", shop.replenishmentCostText.text);
        Restock(shop);
        return shop;
    }

    static void Restock(UI_ShopPanel shop)
    {
        shop.replenishmentButton.GetComponent<UI_BratavexButton>().onClick.Invoke();
        Step();
    }

    // With the restock ability, the shop's restock button spends the player's sapphires on two charms of the ones the
    // player has unlocked, and the next restock costs twice as much: without enough sapphires it is refused.
    [Fact]
    public void ARestockSpendsSapphiresAndIsRefusedWithoutEnough()
    {
        UI_ShopPanel shop = Restocked(3, 0, out PlayerAvatar player, out UnitAI_NewBasic merchant);
        var storage = player.GetComponent<PlayerLocalDataStorage>();
        Assert.Equal(1, storage.GetSapphire());
        Assert.Equal(new[] { 411, 412 }, merchant.replenishments.Select(r => r.entityID).OrderBy(id => id));
        Assert.Equal(2, shop.replenishmentZone.GetComponentsInChildren<UI_ReplenishmentIcon>().Length);
        Assert.Equal("4", shop.replenishmentCostText.text);

        Restock(shop);
        Assert.Equal(1, storage.GetSapphire());
        Assert.Equal(1, merchant.replenishmentTryCount);
        Assert.Equal("1", shop.sapphireText.text);
        Assert.Empty(Exceptions);
    }

    // A vendor met by a player who has unlocked no charms yet still sets up: it takes the safe it stands at for its
    // stock and gets its starting money.
    [Fact]
    public void AVendorSetsUpWithoutCharmsToSell()
    {
        PlayerAvatar player = StartOnFirstFloor();
        player.GetComponent<PlayerSpawner>().unlockedCharms.Clear();
        GameObject safe = Object.Instantiate(EngineLoop.CreatePrefab("Stall", typeof(NetworkIdentity), typeof(GridInventory), typeof(Safe)),
            player.transform.position + Vector3.right, Quaternion.identity);
        NetworkServer.Spawn(safe);

        UnitAI_NewBasic merchant = Merchant(player, EProceduralMerchantType.Vendor);
        Assert.Same(safe.GetComponent<Safe>(), merchant.MySafe);
        Assert.Equal(100, merchant.Avatar.Money);
        Assert.Empty(Exceptions);
    }

    // A restocked tile is bought with a right click and a yes: the charm goes to the inventory for its price and the
    // tile shows it bought. Once every tile is bought a restock is refused and costs nothing.
    [Fact]
    public void RestockedTilesAreBoughtAndAllBoughtStopsTheRestock()
    {
        UI_ShopPanel shop = Restocked(10, 100, out PlayerAvatar player, out UnitAI_NewBasic merchant);
        for (int i = 0; i < 2; i++)
        {
            RightClick(shop.replenishmentZone.GetComponentsInChildren<UI_ReplenishmentIcon>()[i]);
            Yes();
        }
        Assert.Equal(40, player.Money);
        Assert.All(new[] { 411, 412 }, id => Assert.True(player.Inventory.HasItem(ItemDatabase.FindItemById(id), out _, out _, out _)));
        Assert.All(shop.replenishmentZone.GetComponentsInChildren<UI_ReplenishmentIcon>(), tile => Assert.True(tile.purchasedObject.activeSelf));

        Restock(shop);
        Assert.Equal(8, player.GetComponent<PlayerLocalDataStorage>().GetSapphire());
        Assert.Equal(1, merchant.replenishmentTryCount);
        Assert.Empty(Exceptions);
    }

    /// <summary>A tree shop item of the game's data (Resources "TreeShopItem"): a passive point a level, a price a level, the items it opens.</summary>
    static TreeShopItemEntity TreeShopItem(int id, int[] prices, params TreeShopItemEntity[] next)
    {
        var item = ScriptableObject.CreateInstance<TreeShopItemEntity>();
        (item.id, item.behaviour, item.priceByQuantity, item.maxQuantity, item.nextConnections) = (id, TreeShopItemEntity.EBehaviour.PassivePoint, prices, prices.Length, next);
        Resources.Register("TreeShopItem/Item" + id, item);
        TreeShopItemDatabase.Initialize();
        return item;
    }

    /// <summary>
    /// The first floor's player, past the prologue, with the sapphires given, falls; the game over label's tree shop
    /// button opens the tree shop, and holding Enter confirms its first visit's tutorial.
    /// </summary>
    static UI_TreeShopPanel TreeShopAfterDeath(int sapphires, out PlayerAvatar player)
    {
        player = StartOnFirstFloor();
        SwitchManager.SetDestinySwitch("EnableTowntreePortal", true);
        player.GetComponent<PlayerLocalDataStorage>().Networksapphire = sapphires;
        player.ForceDie();
        Step(60 * 10);
        var label = Element<UI_GameOverLabel>();
        Assert.True(label.treeShopButton.activeSelf);
        label.treeShopButton.GetComponent<UI_BratavexButton>().onClick.Invoke();
        var treeShop = Element<UI_TreeShopPanel>();
        Assert.True(treeShop.IsOpened);
        Step(40);
        TapUI("Submit", 69);
        Assert.False(Element<UI_MessageBox_MultiImageYes>().IsOpened);
        return treeShop;
    }

    /// <summary>The mouse over a tree shop node, and Enter held for the frames given.</summary>
    static void Pay(UI_TreeShopPanel treeShop, int id, int frames)
    {
        treeShop.treeShopContents.GetComponentsInChildren<UI_TreeShopItem>().Single(n => n.connected.id == id).OnPointerEnter(new PointerEventData(EventSystem.current));
        TapUI("Submit", frames - 1);
    }

    // After a death the game over label offers the tree shop: holding Enter on a node pays its price a sapphire at a time
    // until the node is bought and its purchase shows.
    [Fact]
    public void TheGameOverLabelsTreeShopSellsANodeForSapphires()
    {
        TreeShopItem(1, new[] { 2 });
        UI_TreeShopPanel treeShop = TreeShopAfterDeath(3, out PlayerAvatar player);
        int passivePoints = player.maxPassivePoint;

        Pay(treeShop, 1, 130);
        Assert.Equal(1, player.GetComponent<PlayerLocalDataStorage>().sapphire);
        Assert.Equal(1, SaveManager.Current.GetInt("TreeShopItem_1_PurchasedCount", 0));
        Assert.Equal(passivePoints + 1, player.maxPassivePoint);
        Assert.True(Element<UI_TreeShopPurchasePanel>().IsOpened);
        Assert.Empty(Exceptions);
    }

    // A node under another opens once that one is bought; each level of a node costs its own price; what is bought
    // applies again in the next run.
    [Fact]
    public void TreeShopNodesOpenUnderTheBoughtOnesAndLastIntoTheNextRun()
    {
        TreeShopItem(1, new[] { 1 }, TreeShopItem(2, new[] { 1, 2 }));
        UI_TreeShopPanel treeShop = TreeShopAfterDeath(5, out PlayerAvatar player);
        int passivePoints = player.maxPassivePoint;
        Assert.Single(treeShop.treeShopContents.GetComponentsInChildren<UI_TreeShopItem>());

        Pay(treeShop, 1, 70);
        Step(90);
        TapUI("Submit", 4);
        Step(30);
        Pay(treeShop, 2, 70);
        TapUI("Submit", 199);
        Assert.Equal((1, 2), (player.GetComponent<PlayerLocalDataStorage>().sapphire, SaveManager.Current.GetInt("TreeShopItem_2_PurchasedCount", 0)));

        TapUI("Cancel", 0);
        Element<UI_GameOverLabel>().button.onClick.Invoke();
        Step(120);
        player = NetworkClient.localPlayer.GetComponent<PlayerAvatar>();
        Assert.Equal(passivePoints + 3, player.maxPassivePoint);
        Assert.Equal(1, SaveManager.Current.GetInt("Sapphire", 0));
        Assert.Empty(Exceptions);
    }

    // E at a shrine opens the miracle panel with a card a miracle offered; the card's button and a yes give the player
    // that miracle, close the panel and spend the shrine.
    [Fact]
    public void AShrinesMiracleIsTakenFromItsPanel()
    {
        PlayerAvatar player = StartOnFirstFloor();
        Miracle("A");
        Miracle("B");
        MiracleDatabase.Initialize();
        var shrine = Prop<MiracleSelector2>(player);

        Interact();
        var panel = Element<UI_MiraclePanel>();
        Assert.True(panel.IsOpened);
        var cards = panel.iconZone.GetComponentsInChildren<UI_MiracleElement>();
        Assert.Equal(2, cards.Length);
        cards[1].button.onClick.Invoke();
        Yes();
        var miracle = Assert.Single(player.GetComponent<MiracleController>().miracles);
        Assert.Equal(cards[1].titleText.text, "Miracle_" + miracle.id);
        Assert.False(panel.IsOpened);
        Assert.True(shrine.IsUsed);
        Assert.False(shrine.GetComponent<Interactable>().enabled);
        Assert.Empty(Exceptions);
    }

    /// <summary>A combo category of the game's data (Resources "ItemCategory") with its icon, and an unlocked charm in it.</summary>
    static void FruitCategory(string id, int charm)
    {
        var category = ScriptableObject.CreateInstance<ItemCategoryEntity>();
        (category.id, category.categoryName) = (id, new LocalizedString("ItemCategory_" + id));
        category.categoryIcon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        Resources.Register("ItemCategory/" + id, category);
        Charm(charm).categories.Add(id);
    }

    /// <summary>E at a fruit skewer stand next to the player (its Interactable's event calls OpenUI, as the prop sets it).</summary>
    static UI_FruitSkewerPanel FruitSkewer(PlayerAvatar player)
    {
        var stand = Prop<FruitSkewerSelector>(player);
        stand.GetComponent<Interactable>().DoInteraction.AddListener(stand.OpenUI);
        Interact();
        return Element<UI_FruitSkewerPanel>();
    }

    static UI_FruitSkewerCategoryIcon Fruits(UI_FruitSkewerPanel panel, string category)
    {
        return panel.fruitIconContainer.GetComponentsInChildren<UI_FruitSkewerCategoryIcon>().Single(c => c.categoryNameText.text == "ItemCategory_" + category);
    }

    // E at a fruit skewer stand opens its panel: a category of the unlocked charms gets a fruit from its plus button
    // (with the run's sapphire bonus on it), and eating the skewer closes the panel and makes the fruit the player's
    // drop bonus for that category.
    [Fact]
    public void AFruitSkewerBendsTheDropsTowardTheChosenCategory()
    {
        FruitCategory("FRUIT", 421);
        PlayerAvatar player = StartOnFirstFloor();
        player.GetComponent<PlayerSpawner>().sapphireBonusCategoryList.Clear();
        player.GetComponent<PlayerSpawner>().sapphireBonusCategoryList.Add("FRUIT");

        UI_FruitSkewerPanel panel = FruitSkewer(player);
        Assert.True(panel.IsOpened);
        Fruits(panel, "FRUIT").plusButton.onClick.Invoke();
        Assert.Single(panel.selectedFruitContainer_Plus.GetComponentsInChildren<UI_FruitSkewerSelectedIcon>());
        Assert.Equal("<color=green>50%</color>", panel.effectInfoContainer.GetComponentInChildren<UI_FruitSkewerEffectInfo>().effectText.text);
        Assert.True(panel.sapphireBonusEnabledMessageText.gameObject.activeSelf);

        panel.transform.Find("EatButton").GetComponent<UI_BratavexButton>().onClick.Invoke();
        Step();
        Assert.False(panel.IsOpened);
        var bonus = Assert.Single(player.GetComponent<PlayerLocalDataStorage>().fruitSkewerBonus);
        Assert.Equal(("FRUIT", 1), (bonus.categoryName, bonus.weight));
        Assert.Empty(Exceptions);
    }

    // On the skewer an ice fruit takes a fruit of its category off instead of going on; a category holds two fruits at
    // most; the adaptive drop bonus takes one of the five places, and with them full no category takes more.
    [Fact]
    public void FruitSkewerRulesCancelLimitAndCountTheBonus()
    {
        FruitCategory("FRUIT", 421);
        FruitCategory("NUT", 422);
        FruitCategory("BERRY", 423);
        UI_FruitSkewerPanel panel = FruitSkewer(StartOnFirstFloor());
        int OnSkewer() => panel.selectedFruitContainer_Plus.GetComponentsInChildren<UI_FruitSkewerSelectedIcon>().Length
            + panel.selectedFruitContainer_Minus.GetComponentsInChildren<UI_FruitSkewerSelectedIcon>().Length;

        Fruits(panel, "FRUIT").plusButton.onClick.Invoke();
        Fruits(panel, "FRUIT").minusButton.onClick.Invoke();
        Step();
        Assert.Equal(0, OnSkewer());
        foreach (string id in new[] { "FRUIT", "FRUIT", "FRUIT", "NUT", "NUT", "BERRY" }) Fruits(panel, id).plusButton.onClick.Invoke();
        Step();
        Assert.Equal(4, OnSkewer());
        Assert.Equal("5 / 5", panel.fruitCountText.text);
        Assert.False(Fruits(panel, "BERRY").plusButton.interactable);
        Assert.True(Fruits(panel, "NUT").minusButton.interactable);
        Assert.Empty(Exceptions);
    }

    // The saved skewer goes back on as the stand opens; a saved fruit of a category that none of the unlocked charms
    // has (so no fruit icon) is left off, and the rest of the skewer still goes back on.
    [Fact]
    public void AFruitSkewerLeavesOffASavedFruitWithoutItsIcon()
    {
        FruitCategory("FRUIT", 421);
        FruitCategory("NUT", 422);
        ItemDatabase.FindItemById(422).activeType = EItemActiveType.Hidden;
        PlayerAvatar player = StartOnFirstFloor();
        SaveManager.Current.SetInt("FruitSkewer_FruitCount", 2);
        (string category, int value)[] saved = { ("NUT", 1), ("FRUIT", 1) };
        for (int i = 0; i < saved.Length; i++)
        {
            SaveManager.Current.SetString($"FruitSkewer_Fruit{i}_Category", saved[i].category);
            SaveManager.Current.SetInt($"FruitSkewer_Fruit{i}_Value", saved[i].value);
        }

        UI_FruitSkewerPanel panel = FruitSkewer(player);
        Assert.True(panel.IsOpened);
        Assert.Single(panel.selectedFruitContainer_Plus.GetComponentsInChildren<UI_FruitSkewerSelectedIcon>());
        Assert.Empty(Exceptions);
    }

    /// <summary>A farm ability of the game's data (Resources "FarmAbility").</summary>
    static FarmAbility FarmAbility(string name, int id, FarmAbility.Type type)
    {
        GameObject prefab = EngineLoop.CreatePrefab(name, typeof(NetworkIdentity), typeof(FarmAbility));
        (prefab.GetComponent<FarmAbility>().id, prefab.GetComponent<FarmAbility>().type) = (id, type);
        Resources.Register("FarmAbility/" + name, prefab);
        return prefab.GetComponent<FarmAbility>();
    }

    // E at the farm opens its panel: the big abilities in the main zone and the small ones in the sub zone, the saved
    // choice marked.
    [Fact]
    public void TheFarmListsItsAbilitiesWithTheChosenMarked()
    {
        FarmAbility("Sprout", 1, global::FarmAbility.Type.Big);
        FarmAbility("Seed", 2, global::FarmAbility.Type.Small);
        FarmAbilityDatabase.Initialize();
        PlayerAvatar player = StartOnFirstFloor();
        SaveManager.Current.SetString("MainFarmAbility", "Sprout");
        Prop<FarmAbilityChange>(player);

        Interact();
        var panel = Element<UI_FarmPanel>();
        Assert.True(panel.IsOpened);
        var main = Assert.Single(panel.mainContentsZone.GetComponentsInChildren<UI_FarmElement>());
        var sub = Assert.Single(panel.subContentsZone.GetComponentsInChildren<UI_FarmElement>());
        Assert.True(main.selectedCursor.gameObject.activeSelf);
        Assert.False(sub.selectedCursor.gameObject.activeSelf);
        main.OnSelect(new BaseEventData(EventSystem.current));
        Assert.True(Element<UI_FarmAbilityTooltip>().IsOpened);
        Assert.Empty(Exceptions);
    }

    // A farm ability selected in the farm panel shows its saved exp in the tooltip: the tier it reached (a star a tier)
    // and the exp towards the next tier.
    [Fact]
    public void AFarmAbilitysTooltipShowsItsSavedExp()
    {
        FarmAbility("Sprout", 1, global::FarmAbility.Type.Big).expByTier = new[] { 10, 30 };
        FarmAbilityDatabase.Initialize();
        PlayerAvatar player = StartOnFirstFloor();
        SaveManager.Current.SetInt("FarmAbility1Exp", 12);
        Prop<FarmAbilityChange>(player);

        Interact();
        var element = Assert.Single(Element<UI_FarmPanel>().mainContentsZone.GetComponentsInChildren<UI_FarmElement>());
        element.OnSelect(new BaseEventData(EventSystem.current));
        var tooltip = Element<UI_FarmAbilityTooltip>();
        Assert.Equal("(12 / 30)", tooltip.expTargetText.text);
        Assert.Equal(2, tooltip.tiers.Count(t => t.gameObject.activeSelf));
        Assert.Empty(Exceptions);
    }

    /// <summary>The player's great sword (weapon 7) and the weapons of the ids given, its enhancements in the game's data.</summary>
    static void GreatSword(PlayerAvatar player, params int[] enhancements)
    {
        foreach (int id in enhancements)
        {
            var enhanced = ScriptableObject.CreateInstance<WeaponEntity>();
            (enhanced.id, enhanced.enhanceFromId) = (id, 7);
            enhanced.mainWeaponPrefab = EngineLoop.CreatePrefab("GreatSword" + id, typeof(NetworkIdentity), typeof(WeaponSimple_GreatSword));
            Resources.Register("Weapon/GreatSword" + id, enhanced);
        }
        AnimationAndInputTests.Equip(player, typeof(WeaponSimple_GreatSword), EWeaponType.GreatSword);
    }

    // E at an anvil rolls the enhancements of the player's weapon into its panel; a choice's button and a yes equip the
    // enhanced weapon, close the panel and spend the anvil.
    [Fact]
    public void AnAnvilEnhancesTheWeaponOnce()
    {
        PlayerAvatar player = StartOnFirstFloor();
        GreatSword(player, 8, 9);
        var anvil = Prop<Anvil>(player);

        Interact();
        var panel = Element<UI_WeaponEnhancementPanel>();
        Assert.True(panel.IsOpened);
        var choices = panel.tableZone.GetComponentsInChildren<UI_WeaponEnhancementButton>();
        Assert.Equal(new[] { 8, 9 }, choices.Select(c => c.enhancementMetadata.enhanced.id).OrderBy(id => id));
        choices[0].GetComponent<UI_BratavexButton>().onClick.Invoke();
        Yes();
        Assert.Equal(choices[0].enhancementMetadata.enhanced.id, player.GetComponent<WeaponControllerSimple>().currentWeapon.entityId);
        Assert.False(panel.IsOpened);
        Assert.False(anvil.GetComponent<Interactable>().enabled);
        Assert.Empty(Exceptions);
    }

    // A reroll spends a die and rolls the offer again (the choices shown give way to new ones), at the anvil and at the
    // shrine; without dice it does nothing, and the anvil's offer stays the same when it is opened again.
    [Fact]
    public void RerollsSpendADie()
    {
        PlayerAvatar player = StartOnFirstFloor();
        GreatSword(player, 8, 9, 10, 11, 12);
        (player.NetworkmaxRerollDice, player.NetworkrerollDice) = (1, 1);
        var anvil = Prop<Anvil>(player);
        Interact();
        var panel = Element<UI_WeaponEnhancementPanel>();
        UI_WeaponEnhancementButton[] Choices() => panel.tableZone.GetComponentsInChildren<UI_WeaponEnhancementButton>();
        UI_WeaponEnhancementButton[] shown = Choices();
        Assert.Equal(3, shown.Length);
        foreach (bool hasDie in new[] { true, false })
        {
            panel.rerollButtonGroup.GetComponentInChildren<UI_BratavexButton>().onClick.Invoke();
            Step();
            Assert.Equal(0, player.rerollDice);
            Assert.Equal(hasDie, shown.All(choice => !choice));
            shown = Choices();
        }
        var rolled = anvil.localWeaponList.ToList();
        TapUI("Cancel", 0);
        Interact();
        Assert.True(panel.IsOpened);
        Assert.Equal(rolled, anvil.localWeaponList);
        TapUI("Cancel", 0);
        anvil.transform.position += Vector3.up * 10;

        foreach (string id in new[] { "A", "B", "C", "D" }) Miracle(id);
        MiracleDatabase.Initialize();
        player.NetworkrerollDice = 1;
        Prop<MiracleSelector2>(player);
        Interact();
        var miracles = Element<UI_MiraclePanel>();
        UI_MiracleElement[] cards = miracles.iconZone.GetComponentsInChildren<UI_MiracleElement>();
        foreach (bool hasDie in new[] { true, false })
        {
            miracles.rerollButton.GetComponent<UI_BratavexButton>().onClick.Invoke();
            Step();
            Assert.Equal(0, player.rerollDice);
            Assert.Equal(hasDie, cards.All(card => !card));
            cards = miracles.iconZone.GetComponentsInChildren<UI_MiracleElement>();
        }
        Assert.Empty(Exceptions);
    }

    // E at a mystic pot opens its panel beside the inventory in the pot's mode: clicked charms go into the pot while
    // they share the first one's rarity; closing the inventory empties the pot.
    [Fact]
    public void AMysticPotTakesCharmsOfOneRarity()
    {
        Charm(431);
        Charm(432);
        Charm(433).rarity = EItemRarity.Rare;
        PlayerAvatar player = StartOnFirstFloor();
        foreach (int id in new[] { 431, 433, 432 }) player.Inventory.AddItem(new ItemMetadata(id, id));
        var pot = Prop<MysticPot>(player);

        Interact();
        var inventory = Element<UI_CharacterStatusPanel>();
        Assert.True(Element<UI_MysticPotPanel>().IsOpened);
        Assert.True(inventory.IsOpened);
        Assert.Same(pot, inventory.MysticPotBinding);
        foreach (int id in new[] { 431, 433, 432 })
        {
            player.Inventory.HasItem(ItemDatabase.FindItemById(id), out sbyte x, out sbyte y, out _);
            RightClick(inventory.GetItemIcon(new ItemPosition(x, y)));
        }
        Assert.Equal(new[] { 431, 432 }, pot.SelectedItems.Select(i => i.Entity.id));
        RightClick(inventory.GetItemIcon(new ItemPosition(0, 0)));
        Assert.Equal(new[] { 432 }, pot.SelectedItems.Select(i => i.Entity.id));

        inventory.Close();
        Assert.Empty(pot.SelectedItems);
        Assert.Null(inventory.MysticPotBinding);
        Assert.Empty(Exceptions);
    }
}
