using System.IO;
using System.Threading;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static AIAndUITests;
using static DungeonTests;

// Progression outside the grid: potions drunk from the quick slot, exp and level ups, the tree shop's nodes,
// miracles from a shrine, farm abilities growing tiers, hard mode shards reaching the dungeon, costume unlocks.
[Collection("Engine")]
public class ProgressionTests : System.IDisposable
{
    const string Slot = "ProgressionTests";
    const int Juice = 1;
    readonly string home = Path.Combine(Path.GetTempPath(), "progression-tests-" + System.Guid.NewGuid().ToString("N"));
    readonly string oldHome = System.Environment.GetEnvironmentVariable("HOME");

    public ProgressionTests()
    {
        EngineLoop.Reset();
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        System.Environment.SetEnvironmentVariable("HOME", home);
        Application.persistentDataPath = home;
        SaveManager.CreateNew(Slot);
        SaveManager.CreateNewTMP(Slot);
    }

    public void Dispose()
    {
        while (SaveManager.IsSaving == SaveManager.ESaveState.Saving) Thread.Sleep(10);
        EngineLoop.Reset();
        // The catalogues filled here are read again by other tests' game flow (costume unlocks, hard mode): emptied.
        CostumeDatabase.Initialize();
        HardModeDatebase.Initialize();
        TreeShopItemDatabase.Initialize();
        FarmAbilityDatabase.Initialize();
        MiracleDatabase.Initialize();
        System.Environment.SetEnvironmentVariable("HOME", oldHome);
        Application.streamingAssetsPath = null;
        try { Directory.Delete(home, true); } catch (IOException) { } // a background save may still be writing
    }

    static void Host()
    {
        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        network.autoCreatePlayer = false;
        network.StartHost();
        EngineLoop.Step();
    }

    /// <summary>A player as the player prefab carries the parts these jobs use, joined as the host's player.</summary>
    static PlayerAvatar Player(params System.Type[] parts)
    {
        var types = new System.Collections.Generic.List<System.Type> { typeof(NetworkIdentity), typeof(PlayerAvatar), typeof(TopdownActorRenderingMetadata), typeof(GridInventory) };
        types.AddRange(parts);
        GameObject prefab = EngineLoop.CreatePrefab("Player", types.ToArray());
        prefab.GetComponent<TopdownActorRenderingMetadata>().body = Child(prefab, "Body").transform;
        prefab.GetComponent<PlayerAvatar>().Inventory = prefab.GetComponent<GridInventory>();
        GameObject go = Object.Instantiate(prefab);
        NetworkServer.AddPlayerForConnection(NetworkServer.localConnection, go);
        EngineLoop.Step();
        return go.GetComponent<PlayerAvatar>();
    }

    /// <summary>An apple juice: the wielded potion prefab with its effect, giving the buff when drunk.</summary>
    static CharacterBuff JuiceItem()
    {
        CharacterBuff buff = EngineLoop.CreatePrefab("Regeneration", typeof(NetworkIdentity), typeof(CharacterBuff_Immersion)).GetComponent<CharacterBuff>();
        GameObject potion = EngineLoop.CreatePrefab("AppleJuice", typeof(NetworkIdentity), typeof(WieldingPotion), typeof(PotionEffect_AppleJuice));
        potion.GetComponent<PotionEffect_AppleJuice>().buffPrefab = buff;
        potion.GetComponent<WieldingPotion>().effect = potion.GetComponent<PotionEffect_AppleJuice>();
        var entity = ScriptableObject.CreateInstance<ItemEntity>();
        (entity.id, entity.type, entity.resourcePrefab) = (Juice, EItemType.Potion, potion);
        Resources.Register("Item/Item_1", entity);
        ItemDatabase.Initialize();
        return buff;
    }

    /// <summary>The level-up reward (a sephirite) each level up hands out.</summary>
    static void LevelUpReward()
    {
        Resources.Register("Sephirite/Sephirite_LVUP", EngineLoop.CreatePrefab("Sephirite_LVUP", typeof(NetworkIdentity), typeof(Interactable), typeof(Sephirite)));
    }

    static ItemController Drinker()
    {
        PlayerAvatar player = Player(typeof(Animator), typeof(ItemController));
        var items = player.GetComponent<ItemController>();
        items.animator = player.GetComponent<Animator>();
        items.itemContainer = Child(player.gameObject, "Hand").transform;
        items.itemRenderer = Child(player.gameObject, "HandSprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        return items;
    }

    // ---- jobs ----

    // The potion in the quick slot is raised, drunk after the drinking time, its buff applied and one used up.
    [Fact]
    public void DrinkingAPotionAppliesItsEffectAndUsesOneUp()
    {
        Host();
        CharacterBuff buff = JuiceItem();
        ItemController items = Drinker();
        PotionEffect drunk = null;
        items.Avatar.OnDrinkPotion += p => drunk = p;
        items.Avatar.Inventory.AddItem(new ItemMetadata(10, Juice, 2));

        items.UseItemKeyDown();
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.1f);

        Assert.Equal(1, items.Avatar.Inventory.FindItemByInstanceID(10).Quantity);
        Assert.NotNull(drunk);
        Assert.Equal(1f, items.Avatar.GetBuffInstanceByPrefab(buff).Amplified);
        Assert.False(items.IsAttacking);
    }

    // An exp orb falls, flies to its player and gives its exp: past each threshold of the table is a level up, one
    // stat point (a level-up choice) each, up to the table's last level.
    [Fact]
    public void ExpOrbGivesExpAndEachThresholdALevelAndAStatPoint()
    {
        Host();
        LevelUpReward();
        PlayerAvatar player = Player(typeof(LevelController));
        var level = player.GetComponent<LevelController>();
        int ups = 0;
        level.OnLevelUpForClient += _ => ups++;
        GameObject orbPrefab = EngineLoop.CreatePrefab("ExpOrb", typeof(NetworkIdentity), typeof(TopdownActorRenderingMetadata), typeof(Exp));
        GameObject body = Child(orbPrefab, "Body", typeof(SpriteRenderer));
        (orbPrefab.GetComponent<TopdownActorRenderingMetadata>().body, orbPrefab.GetComponent<TopdownActorRenderingMetadata>().bodyRenderer) = (body.transform, body.GetComponent<SpriteRenderer>());
        orbPrefab.GetComponent<Exp>().spriteRenderer = body.GetComponent<SpriteRenderer>();
        level.AddExp(799);
        Assert.Equal((1, 0), (level.currentLevel, level.AvailableStatPoint));

        GameObject orb = Object.Instantiate(orbPrefab, new Vector3(3, 0, 0), Quaternion.identity);
        (orb.GetComponent<Exp>().target, orb.GetComponent<Exp>().amount) = (player, 1801);
        NetworkServer.Spawn(orb, player.gameObject);
        orb.GetComponent<Exp>().AddPhysicalForce(Vector2.right, 4f);
        for (int i = 0; i < 60; i++) EngineLoop.Step(0.1f);
        Assert.True(orb == null);
        Assert.Equal((3, 2, 2), (level.currentLevel, level.AvailableStatPoint, ups));

        level.AddExp(1000000);
        Assert.Equal(LevelController.ExpTableByLevel.Length, level.currentLevel);
    }

    /// <summary>Holds the submit key on the selected node for the given seconds, then lets go.</summary>
    static void HoldSubmit(GameObject node, float seconds)
    {
        EventSystem.current.SetSelectedGameObject(node);
        EngineLoop.Step(0.05f);
        Keyboard.current.semicolonKey.SetPressed(true);
        for (float t = 0; t < seconds; t += 0.05f) EngineLoop.Step(0.05f);
        Keyboard.current.semicolonKey.SetPressed(false);
        EngineLoop.Step(0.05f);
    }

    // In the tree shop, holding submit on a node pays its price a sapphire at a time and then buys it; a node is
    // locked until its parent is bought, and what is paid without enough sapphires stays paid for later.
    [Fact]
    public void TreeShopNodeIsBoughtWithSapphiresOnceItsParentIs()
    {
        Host();
        var child = Asset<TreeShopItemEntity>("TreeShopItem/Child", t => { t.id = 2; t.behaviour = TreeShopItemEntity.EBehaviour.PassivePoint; t.priceByQuantity = new[] { 2 }; });
        var root = Asset<TreeShopItemEntity>("TreeShopItem/Root", t => { t.id = 1; t.statusByLevel = new[] { "ATTACK/5" }; t.priceByQuantity = new[] { 3 }; t.nextConnections = new[] { child }; });
        TreeShopItemDatabase.Initialize();
        SaveManager.Current.SetBool("SapphireTutorial", false);
        SaveManager.Current.SetBool("TreeShopPassivePointScreen", false);
        UIManager ui = Screen(typeof(UI_TreeShopPanel), typeof(UI_TreeShopPurchasePanel), typeof(UI_FlashScreen), typeof(UI_SystemMessage));
        GameObject input = new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule), typeof(UIInputModule));
        input.GetComponent<InputSystemUIInputModule>().submit = InputActionReference.Create(new InputAction("Submit", "<Keyboard>/semicolon"));
        input.GetComponent<InputSystemUIInputModule>().middleClick = InputActionReference.Create(new InputAction("Middle"));
        input.GetComponent<UIInputModule>().throwItemControlAction = InputActionReference.Create(new InputAction("Throw"));
        var player = new GameObject("Player"); // the panel reads only the player's local data and tree shop storage
        player.SetActive(false);
        player.AddComponent<PlayerAvatar>();
        player.AddComponent<PlayerLocalDataStorage>().Networksapphire = 4;
        player.AddComponent<TreeShopItemStorage>();
        var shop = ui.GetElement<UI_TreeShopPanel>();
        GameObject Node(TreeShopItemEntity entity)
        {
            GameObject node = Child(shop.treeShopContents.gameObject, entity.name, typeof(RectTransform), typeof(UI_TreeShopItem));
            node.GetComponent<UI_TreeShopItem>().connected = entity;
            return node;
        }
        GameObject rootNode = Node(root), childNode = Node(child);
        shop.Connect(player);
        shop.Open();
        int attack = player.GetComponent<PlayerAvatar>().attack;

        HoldSubmit(childNode, 3f);
        Assert.Equal((0, 0), (SaveManager.Current.GetInt("TreeShopItem_2_PaidPrice"), SaveManager.Current.GetInt("TreeShopItem_2_PurchasedCount")));

        HoldSubmit(rootNode, 3f);
        Assert.Equal(1, SaveManager.Current.GetInt("TreeShopItem_1_PurchasedCount"));
        Assert.Equal((1, 1), (player.GetComponent<PlayerLocalDataStorage>().sapphire, SaveManager.Current.GetInt("Sapphire")));
        Assert.Equal(attack + 5, player.GetComponent<PlayerAvatar>().attack);
        ui.GetElement<UI_TreeShopPurchasePanel>().Close();

        HoldSubmit(childNode, 3f);
        Assert.Equal((1, 0), (SaveManager.Current.GetInt("TreeShopItem_2_PaidPrice"), SaveManager.Current.GetInt("TreeShopItem_2_PurchasedCount")));
        Assert.True(ui.GetElement<UI_SystemMessage>().IsOpened);
        player.GetComponent<PlayerLocalDataStorage>().Networksapphire = 1;
        HoldSubmit(childNode, 1.5f);
        Assert.Equal(1, SaveManager.Current.GetInt("TreeShopItem_2_PurchasedCount"));
        Assert.Equal(1, player.GetComponent<PlayerAvatar>().maxPassivePoint);
    }

    // An equipped farm ability gains the exp its player gains, grows a tier at each threshold (its status
    // replacing the last tier's) and keeps its exp in the save.
    [Fact]
    public void FarmAbilityGainsThePlayersExpAndTiersUp()
    {
        Host();
        LevelUpReward();
        GameObject prefab = EngineLoop.CreatePrefab("Farmer", typeof(NetworkIdentity), typeof(FarmAbility));
        var ability = prefab.GetComponent<FarmAbility>();
        (ability.id, ability.expByTier, ability.statusByTier) = (7, new[] { 100, 300 }, new[] { "ATTACK/1", "ATTACK/2", "ATTACK/4" });
        Resources.Register("FarmAbility/Farmer", prefab);
        FarmAbilityDatabase.Initialize();
        PlayerAvatar player = Player(typeof(FarmAbilityController), typeof(LevelController));
        var farm = player.GetComponent<FarmAbilityController>();
        int attack = player.attack;

        farm.Load(new[] { new FarmAbilityExpData { id = 7, exp = 50 } }, new[] { 7 });
        Assert.Equal(attack + 1, player.attack);
        player.GetComponent<LevelController>().AddExp(60);
        Assert.Equal((1, attack + 2), (farm.equipInfo[0].tier, player.attack));
        Assert.Equal(110, SaveManager.Current.GetInt("FarmAbility7Exp"));
        player.GetComponent<LevelController>().AddExp(1000);
        Assert.Equal((2, attack + 4), (farm.equipInfo[0].tier, player.attack));
    }

    // The saved shard levels (within each shard's maximum) put each shard's effect of its level into the
    // dungeon's hard mode environment; a shard at level 0 or inactive adds nothing; outside a run it is all off.
    [Fact]
    public void HardModeShardLevelsReachTheDungeonEnvironment()
    {
        Host();
        Asset<HardModeShardEntity>("HardModeShard/Decline", s => { s.shardKey = "DECLINE"; s.shardMaxLevel = 2; s.effectPerLevel = new[] { 10, 30 }; s.stepIncreasePerLevel = new[] { 1, 2 }; });
        Asset<HardModeShardEntity>("HardModeShard/Heal", s => { s.shardKey = "REDUCELVUPHEAL"; s.effectPerLevel = new[] { 5 }; });
        Asset<HardModeShardEntity>("HardModeShard/Off", s => { s.shardKey = "OFF"; s.isActive = false; });
        HardModeDatebase.Initialize();
        NetworkServer.Spawn(Object.Instantiate(EngineLoop.CreatePrefab("DungeonManager", typeof(NetworkIdentity), typeof(DungeonManager))));
        SaveManager.Current.SetInt("HardModeShard_DECLINE_Level", 5);
        SaveManager.Current.SetInt("HardModeShard_OFF_Level", 1);

        HardModeManager.Instance.ActivateHardModeOnServer(7);
        Assert.True(HardModeManager.Instance.IsHardMode);
        Assert.Equal(30, Assert.Single(DungeonManager.Instance.hardModeEnvironment).Value);
        Assert.Equal(2, DungeonManager.Instance.hardModeShardLevels["DECLINE"]);
        Assert.Equal(3, HardModeManager.Instance.GetTryStage());

        HardModeManager.Instance.ActivateHardModeOnServer(-1);
        Assert.False(HardModeManager.Instance.IsHardMode);
        Assert.Empty(DungeonManager.Instance.hardModeEnvironment);
    }

    // A locked costume's unlock condition is checked at intervals for the current player: it unlocks (for good,
    // in the save) once its counter reaches the target, counted from the session start when it is session-only.
    [Theory]
    [InlineData(false, 3)]
    [InlineData(true, 5)]
    public void CostumeUnlocksWhenItsCounterReachesTheTarget(bool sessionOnly, int needed)
    {
        var costume = Asset<CostumeEntity>("Costume/Bunny", c => { c.id = "Bunny"; c.costumeType = ECostumeUnlockType.Locked; });
        GameObject unlockPrefab = EngineLoop.CreatePrefab("BunnyUnlock", typeof(CostumeUnlockEntity));
        var unlock = unlockPrefab.GetComponent<CostumeUnlockEntity>();
        (unlock.unlockCostume, unlock.conditionKey, unlock.targetValue, unlock.sessionOnly) = (costume, "Kills", 3, sessionOnly);
        Resources.Register("CostumeUnlock/Bunny", unlockPrefab);
        CostumeDatabase.Initialize();
        new GameObject("CombatManager", typeof(CombatManager));
        var player = new GameObject("Player"); // the current player's spawner is the condition's target
        player.SetActive(false);
        player.AddComponent<PlayerAvatar>();
        player.AddComponent<PlayerSpawner>();
        SaveManager.Current.SetInt("Kills", 2);
        CombatManager.Instance.SetCurrentPlayer(player.GetComponent<PlayerAvatar>());

        SaveManager.Current.SetInt("Kills", needed - 1);
        for (int i = 0; i < 12; i++) EngineLoop.Step(0.25f);
        Assert.False(CostumeDatabase.IsUnlocked("Bunny"));
        SaveManager.Current.SetInt("Kills", needed);
        for (int i = 0; i < 12; i++) EngineLoop.Step(0.25f);
        Assert.True(CostumeDatabase.IsUnlocked("Bunny"));
        Assert.True(SaveManager.Current.GetBool("Costume_Unlocked_Bunny"));

        CostumeDatabase.Initialize();
        CombatManager.Instance.ClearCurrentPlayer();
        CombatManager.Instance.SetCurrentPlayer(player.GetComponent<PlayerAvatar>());
        Assert.True(CostumeDatabase.IsUnlocked("Bunny"));
    }

    /// <summary>The localization and the UI manager with its HUD holding the panels (closed, their view parts filled
    /// in) and the message box holder; the manager's cancel action bound to a key.</summary>
    UIManager Screen(params System.Type[] panels)
    {
        string folder = Path.Combine(home, "StreamingAssets");
        Directory.CreateDirectory(Path.Combine(folder, "Localization"));
        File.WriteAllText(Path.Combine(folder, "Localization", "en-US.json"), "{}");
        Application.streamingAssetsPath = folder;
        var managers = new GameObject("Managers");
        managers.SetActive(false);
        Child(managers, "Localization", typeof(InitializeLocalization));
        GameObject ui = Child(managers, "UIManager", typeof(UIManager));
        GameObject hud = Child(ui, "HUD", typeof(RectTransform), typeof(Canvas), typeof(UIRoot));
        hud.GetComponent<UIRoot>().rootType = EUIObjectPoolingParent.HUD;
        foreach (System.Type type in panels)
        {
            GameObject go = Child(hud, type.Name);
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            var panel = (UIBase)go.AddComponent(type);
            panel.hasControl = !(panel is UI_SystemMessage || panel is UI_FlashScreen);
            Fill(panel);
        }
        Child(hud, "Holder", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_MessageBoxHolder)).GetComponent<UIBase>().hasControl = false;
        typeof(UIManager).GetField("cancelAction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(ui.GetComponent<UIManager>(), InputActionReference.Create(new InputAction("Cancel", "<Keyboard>/quote")));
        managers.SetActive(true);
        EngineLoop.Step();
        return ui.GetComponent<UIManager>();
    }

    /// <summary>Gives each empty view field (texts, images, buttons, zones, objects) a child object of its own, as
    /// the prefab does.</summary>
    static void Fill(Component owner)
    {
        foreach (var field in owner.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
        {
            System.Type type = field.FieldType;
            if (field.GetValue(owner) as Object != null || !(type.Namespace ?? "").StartsWith("UnityEngine") && type.Namespace != "TMPro") continue;
            if (type == typeof(GameObject)) field.SetValue(owner, Child(owner.gameObject, field.Name, typeof(RectTransform)));
            else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                field.SetValue(owner, Child(owner.gameObject, field.Name, type == typeof(RectTransform) ? new[] { type } : new[] { typeof(RectTransform), type }).GetComponent(type));
        }
    }

    /// <summary>The miracle panel (its card prefab and reroll button) and the yes/no box.</summary>
    UIManager MiracleScreen()
    {
        UIManager ui = Screen(typeof(UI_MiraclePanel), typeof(UI_MessageBox_YesNo));
        GameObject cardPrefab = EngineLoop.CreatePrefab("MiracleCard", typeof(RectTransform), typeof(UI_MiracleElement));
        cardPrefab.GetComponent<UI_MiracleElement>().itemIcons = new UI_ItemIcon[0];
        Fill(cardPrefab.GetComponent<UI_MiracleElement>());
        ui.GetElement<UI_MiraclePanel>().prefab = cardPrefab.GetComponent<UI_MiracleElement>();
        ui.GetElement<UI_MiraclePanel>().rerollButton.AddComponent<UI_BratavexButton>();
        return ui;
    }

    static void Miracle(string id, string status)
    {
        GameObject prefab = EngineLoop.CreatePrefab(id, typeof(Miracle_StatusInstance));
        var miracle = prefab.GetComponent<Miracle_StatusInstance>();
        (miracle.id, miracle.statInfo) = (id, new[] { new Miracle_StatusInstance.StatInfo { status = status } });
        Resources.Register("Miracle/" + id, prefab);
    }

    // At a shrine the player is offered miracles; the one chosen (and confirmed) is held by the player with its
    // effect applied, and the shrine is used up.
    [Fact]
    public void MiracleChosenAtTheShrineIsHeldWithItsEffect()
    {
        Host();
        Miracle("Might", "ATTACK/3");
        MiracleDatabase.Initialize();
        UIManager ui = MiracleScreen();
        PlayerAvatar player = Player(typeof(MiracleController));
        ui.GetElement<UI_MiraclePanel>().Connect(player.gameObject);
        GameObject shrine = Object.Instantiate(EngineLoop.CreatePrefab("Shrine", typeof(NetworkIdentity), typeof(Interactable), typeof(MiracleSelector2)));
        NetworkServer.Spawn(shrine);
        int attack = player.attack;

        shrine.GetComponent<Interactable>().Interactive(player.gameObject);
        EngineLoop.Step(0.2f);
        Assert.True(ui.GetElement<UI_MiraclePanel>().IsOpened);
        var card = Assert.Single(ui.GetElement<UI_MiraclePanel>().iconZone.GetComponentsInChildren<UI_MiracleElement>());
        card.HandleClick();
        ui.GetElement<UI_MessageBox_YesNo>().yesButton.OnSubmit(null);

        var held = Assert.Single(player.GetComponent<MiracleController>().miracles);
        Assert.Equal(("Might", attack + 3), (held.id, player.attack));
        Assert.False(ui.GetElement<UI_MiraclePanel>().IsOpened);
        Assert.True(shrine.GetComponent<MiracleSelector2>().IsUsed);
    }

    // ---- rules ----

    // Letting go of the key within the first moments puts the potion away untouched.
    [Fact]
    public void ReleasingTheKeyAtOnceCancelsTheDrink()
    {
        Host();
        CharacterBuff buff = JuiceItem();
        ItemController items = Drinker();
        items.Avatar.Inventory.AddItem(new ItemMetadata(10, Juice, 2));

        items.UseItemKeyDown();
        EngineLoop.Step(0.1f);
        items.UseItemKeyUp();
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.1f);

        Assert.Equal(2, items.Avatar.Inventory.FindItemByInstanceID(10).Quantity);
        Assert.Null(items.Avatar.GetBuffInstanceByPrefab(buff));
        Assert.Null(items.currentWieldingItem);
    }

    // A node's levels add up to its maximum, past which it is not bought; loading the saved purchases (a new run)
    // applies them anew, not on top of what was applied.
    [Fact]
    public void TreeShopLevelsStackToTheMaximumAndLoadAppliesOnce()
    {
        Host();
        Asset<TreeShopItemEntity>("TreeShopItem/Sword", t => { t.id = 1; t.maxQuantity = 2; t.statusByLevel = new[] { "ATTACK/5", "ATTACK/3", "ATTACK/100" }; });
        TreeShopItemDatabase.Initialize();
        PlayerAvatar player = Player(typeof(TreeShopItemStorage));
        var storage = player.GetComponent<TreeShopItemStorage>();
        int attack = player.attack;

        for (int i = 0; i < 3; i++) storage.BuyItem(1);
        Assert.Equal(attack + 8, player.attack);
        Assert.Equal(2, SaveManager.Current.GetInt("TreeShopItem_1_PurchasedCount"));
        Assert.False(storage.CanBuyItem(TreeShopItemDatabase.Find(1)));

        storage.Load(new[] { new DestinyInscriptionPurchaseData { id = 1, purchasedCount = 1 } });
        Assert.Equal(attack + 5, player.attack);
    }

    // The hard mode environment reaches what it weakens: DECLINE (a percentage) cuts the juice's buff, REDUCELVUPHEAL
    // takes percents off the heal a level up gives.
    [Theory]
    [InlineData(0, 0, 1f, 55f)]
    [InlineData(30, 3, 0.7f, 52f)]
    [InlineData(50, 9, 0.5f, 50f)]
    public void HardModeWeakensPotionsAndTheLevelUpHeal(int decline, int reduceHeal, float amplified, float hp)
    {
        Host();
        LevelUpReward();
        Asset<HardModeShardEntity>("HardModeShard/Decline", s => { s.shardKey = "DECLINE"; s.effectPerLevel = new[] { decline }; });
        Asset<HardModeShardEntity>("HardModeShard/Heal", s => { s.shardKey = "REDUCELVUPHEAL"; s.effectPerLevel = new[] { reduceHeal }; });
        HardModeDatebase.Initialize();
        SaveManager.Current.SetInt("HardModeShard_DECLINE_Level", 1);
        SaveManager.Current.SetInt("HardModeShard_REDUCELVUPHEAL_Level", 1);
        NetworkServer.Spawn(Object.Instantiate(EngineLoop.CreatePrefab("DungeonManager", typeof(NetworkIdentity), typeof(DungeonManager))));
        HardModeManager.Instance.ActivateHardModeOnServer(7);
        CharacterBuff buff = JuiceItem();
        ItemController items = Drinker();
        PlayerAvatar player = (PlayerAvatar)items.Avatar;
        var level = player.gameObject.AddComponent<LevelController>();
        player.Networkhp = 50f;

        level.AddExp(800);
        Assert.Equal(hp, player.hp, 3);
        items.Avatar.Inventory.AddItem(new ItemMetadata(10, Juice, 1));
        items.UseItemKeyDown();
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.1f);
        Assert.Equal(amplified, player.GetBuffInstanceByPrefab(buff).Amplified, 3);
    }

    // The potion storage (the eat row) fills the first quick slots; a potion whose slot is switched to another kind while
    // it is drunk is neither drunk nor used up.
    [Fact]
    public void PotionStorageComesFirstAndASwitchedSlotDrinksNothing()
    {
        Host();
        CharacterBuff buff = JuiceItem();
        ItemController items = Drinker();
        GridInventory inventory = items.Avatar.Inventory;
        inventory.NetworknumberOfPotionStorage = 1;
        var other = ScriptableObject.CreateInstance<ItemEntity>();
        (other.id, other.type, other.resourcePrefab) = (2, EItemType.Potion, ItemDatabase.FindItemById(Juice).resourcePrefab);
        Resources.Register("Item/Item_2", other);
        ItemDatabase.Initialize();
        inventory.AddItemAtPosition(new ItemMetadata(10, 2, 2), new ItemPosition(0, 0));
        inventory.AddItemAtPosition(new ItemMetadata(11, Juice, 2), new ItemPosition(0, (int)EStorageType.Eat));

        items.UseItemKeyDown();
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.1f);
        Assert.Equal((2, 1), (inventory.FindItemByInstanceID(10).Quantity, inventory.FindItemByInstanceID(11).Quantity));

        items.Avatar.ForcedEndBuff(buff.ID);
        EngineLoop.Step();
        items.UseItemKeyDown();
        for (int i = 0; i < 5; i++) EngineLoop.Step(0.1f);
        items.SelectNextQuickSlot(1);
        for (int i = 0; i < 15; i++) EngineLoop.Step(0.1f);
        Assert.Equal((2, 1), (inventory.FindItemByInstanceID(10).Quantity, inventory.FindItemByInstanceID(11).Quantity));
        Assert.Null(items.Avatar.GetBuffInstanceByPrefab(buff));
    }

    // With the level-up inventory bonus, every 4th, 3rd or 2nd level (bonus 1, 2, 3 and up) adds a cell to the bag.
    [Theory]
    [InlineData(0, 0)]
    [InlineData(1, 2)]
    [InlineData(2, 2)]
    [InlineData(3, 4)]
    public void LevelUpInventoryBonusAddsCellsAtItsLevels(int bonus, int cells)
    {
        Host();
        LevelUpReward();
        PlayerAvatar player = Player(typeof(LevelController));
        var level = player.GetComponent<LevelController>();
        level.inventoryBonus = bonus;
        int storage = player.Inventory.CurrentInventoryStorage;

        level.AddExp(LevelController.ExpTableByLevel[7]);
        Assert.Equal(8, level.currentLevel);
        Assert.Equal(storage + cells, player.Inventory.CurrentInventoryStorage);
    }

    // A second shrine offers only miracles not held; the one taken there replaces the one held, whose effect leaves.
    [Fact]
    public void MiracleTakenAtASecondShrineReplacesTheOneHeld()
    {
        Host();
        Miracle("Might", "ATTACK/3");
        Miracle("Grace", "ATTACK/10");
        MiracleDatabase.Initialize();
        UIManager ui = MiracleScreen();
        PlayerAvatar player = Player(typeof(MiracleController));
        ui.GetElement<UI_MiraclePanel>().Connect(player.gameObject);
        var controller = player.GetComponent<MiracleController>();
        int attack = player.attack;
        controller.AddMiracle("Might");
        GameObject shrine = Object.Instantiate(EngineLoop.CreatePrefab("Shrine", typeof(NetworkIdentity), typeof(Interactable), typeof(MiracleSelector2)));
        NetworkServer.Spawn(shrine);

        shrine.GetComponent<Interactable>().Interactive(player.gameObject);
        EngineLoop.Step(0.2f);
        Assert.Single(ui.GetElement<UI_MiraclePanel>().iconZone.GetComponentsInChildren<UI_MiracleElement>()).HandleClick();
        ui.GetElement<UI_MessageBox_YesNo>().yesButton.OnSubmit(null);
        EngineLoop.Step();

        Assert.Equal("Grace", Assert.Single(controller.miracles).id);
        Assert.Equal(attack + 10, player.attack);
        Assert.Single(player.GetComponentsInChildren<Miracle>());
    }

    // Equipping again (a new run loads the abilities anew) leaves one ability with its tier's status, not two.
    [Fact]
    public void FarmAbilitiesLoadedAgainApplyOnce()
    {
        Host();
        GameObject prefab = EngineLoop.CreatePrefab("Farmer", typeof(NetworkIdentity), typeof(FarmAbility));
        var ability = prefab.GetComponent<FarmAbility>();
        (ability.id, ability.expByTier, ability.statusByTier) = (7, new[] { 100 }, new[] { "ATTACK/1", "ATTACK/2" });
        Resources.Register("FarmAbility/Farmer", prefab);
        FarmAbilityDatabase.Initialize();
        PlayerAvatar player = Player(typeof(FarmAbilityController));
        var farm = player.GetComponent<FarmAbilityController>();
        int attack = player.attack;

        farm.Load(new[] { new FarmAbilityExpData { id = 7, exp = 150 } }, new[] { 7 });
        EngineLoop.Step();
        farm.Load(new[] { new FarmAbilityExpData { id = 7, exp = 150 } }, new[] { 7 });
        EngineLoop.Step();
        Assert.Equal(attack + 2, player.attack);
        Assert.Single(player.GetComponentsInChildren<FarmAbility>());
        farm.Load(null, new int[0]);
        EngineLoop.Step();
        Assert.Equal(attack, player.attack);
    }
}
