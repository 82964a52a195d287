// The start: what the first scene holds, built in code (there are no scene or prefab files). The scene holds the
// FastGameStarter; its network manager prefab carries the game's managers (the "Managers" singleton), the dungeon
// prefab, the player prefab and the first floor's prefab. Every object is made of the game's own classes with blank art: the host only creates
// and wires them, as the editor's serialized scene would.
using System;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

static class FirstScene
{
    /// <summary>Scene builder (SceneManager.RegisterScene): the boot object, as the scene file would hold it.</summary>
    public static void Build()
    {
        // The prefab the game loads from its Resources folder on the way (TopdownActorRenderingMetadata's shadow).
        Resources.Register("Shadow", EngineLoop.CreatePrefab("Shadow", typeof(SpriteRenderer), typeof(Shadow)));
        // The blood a hit that deals damage sprays (ParticleFx.Pool.Spawn("Blood")).
        Resources.Register("ParticleFx/Blood", EngineLoop.CreatePrefab("Blood", typeof(ParticleFx)));
        GameObject prefab = NetworkManagerPrefab();

        // Inactive while its fields are set, so FastGameStarter.Awake sees them as a loaded scene's object would.
        var starterObject = new GameObject("FastGameStarter");
        starterObject.SetActive(false);
        starterObject.AddComponent<FastGameStarter>().networkManagerPrefab = prefab.GetComponent<BratavexNetworkManager>();
        starterObject.SetActive(true);
    }

    static GameObject NetworkManagerPrefab()
    {
        GameObject root = EngineLoop.CreatePrefab("NetworkManager", typeof(BratavexNetworkManager), typeof(BratavexNetworkAuthenticator), typeof(SingletonObject));
        var singleton = root.GetComponent<SingletonObject>();
        singleton.singletonGUID = "Managers";
        singleton.dontDestroyOnLoad = true;

        var manager = root.GetComponent<BratavexNetworkManager>();
        manager.authenticator = root.GetComponent<BratavexNetworkAuthenticator>();
        manager.dungeonPrefab = EngineLoop.CreatePrefab("DungeonManager", typeof(NetworkIdentity), typeof(DungeonManager), typeof(HardModeManager))
            .GetComponent<DungeonManager>();
        manager.playerPrefab = PlayerPrefab();
        manager.spawnPrefabs.Add(FirstFloorPrefab());

        // Localization first: the managers and panels after it read text from their Start on.
        Child(root, "Localization", typeof(InitializeLocalization));

        InputActionAsset actions = InputActions();
        Child(root, "EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
        var uiModule = root.GetComponentInChildren<InputSystemUIInputModule>(true);
        InputActionMap ui = actions.FindActionMap("UI");
        uiModule.move = InputActionReference.Create(ui.FindAction("Navigate"));
        uiModule.submit = InputActionReference.Create(ui.FindAction("Submit"));
        uiModule.middleClick = InputActionReference.Create(ui.FindAction("MiddleClick"));

        GameObject input = Child(root, "PlayerInput", typeof(PlayerInput), typeof(PlayerInputController));
        var playerInput = input.GetComponent<PlayerInput>();
        playerInput.actions = actions;
        playerInput.defaultControlScheme = PlayerInputController.KeyboardAndMouseScheme;
        var inputController = input.GetComponent<PlayerInputController>();
        inputController.playerInput = playerInput;
        inputController.uiInputModule = uiModule;

        Child(root, "OptionsBinding", typeof(OptionsBinding)).GetComponent<OptionsBinding>().actionAsset = actions;
        CameraRig(root);
        // The net a snared unit wears (UnitAvatar.HookSnareValue).
        Child(root, "CombatManager", typeof(CombatManager)).GetComponent<CombatManager>().snarePrefab =
            EngineLoop.CreatePrefab("Snare", typeof(SpriteRenderer));
        Child(root, "RuntimeFactionManager", typeof(RuntimeFactionManager));
        Child(root, "GameTimeManager", typeof(GameTimeManager));
        Child(root, "SoundManager", typeof(SoundManager));
        Child(root, "GameLogWriter", typeof(GameLogWriter));
        Child(root, "HandleSaveProgress", typeof(HandleSaveProgress));

        GameObject fader = Child(root, "ScreenFader", typeof(ScreenFader));
        var screenFader = fader.GetComponent<ScreenFader>();
        screenFader.fadeImage = Child(fader, "Fade", typeof(Image)).GetComponent<Image>();
        screenFader.blackBackground = Child(fader, "BlackBackground", typeof(Image)).GetComponent<Image>();
        screenFader.loadingScreenImage = Child(fader, "LoadingScreen", typeof(CanvasGroup)).GetComponent<CanvasGroup>();

        // The UI: a UIManager over its roots; the panels a new game opens (PlayerSpawner.Update on the fake title) stand
        // on the HUD root.
        GameObject uiManager = Child(root, "UIManager", typeof(UIManager));
        // The pooled pieces a hit shows: the floating damage numbers (a serialized private list, set as the scene's data would).
        var pooling = (System.Collections.Generic.List<UI_ObjectPoolable>)typeof(UIManager)
            .GetField("poolingPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(uiManager.GetComponent<UIManager>());
        pooling.Add(EngineLoop.CreatePrefab("DamageParticle", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(UI_DamageParticle)).GetComponent<UI_DamageParticle>());
        pooling.Add(EngineLoop.CreatePrefab("DamageParticle_Player", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(UI_DamageParticle_Player)).GetComponent<UI_DamageParticle>());
        Root(uiManager, "World", EUIObjectPoolingParent.World);
        Root(uiManager, "GroundWorld", EUIObjectPoolingParent.GroundWorld);
        GameObject hud = Root(uiManager, "HUD", EUIObjectPoolingParent.HUD);
        Root(uiManager, "DynamicHUD", EUIObjectPoolingParent.DynamicHUD);
        Child(hud, "FakeTitleLobby", typeof(UI_FakeTitleLobby));
        Child(hud, "DataAgreementPanel", typeof(UI_DataAgreementPanel));
        Child(hud, "LanguagePanel", typeof(UI_LanguagePanel));
        Child(hud, "SystemMessage", typeof(UI_SystemMessage));
        Child(hud, "MapPanel", typeof(UI_MapPanel));
        Child(hud, "TargetingCursor", typeof(UI_TargetingCursor));
        QuickSlotBar(hud);
        // The panels the Player map's keys open, closed at the start, and the ones their handlers look at first.
        ChatInput(hud);
        StatsPanel(hud);
        CharacterStatusPanel(hud);
        var reward = Panel<UI_SephiriteRewardPanel>(hud, "SephiriteRewardPanel");
        reward.elementZone = Rect(reward.gameObject, "Elements");
        Panel<UI_AbilityPanel>(hud, "AbilityPanel");
        Panel<UI_LevelUpPanel>(hud, "LevelUpPanel");
        Panel<UI_ShopPanel>(hud, "ShopPanel");
        Panel<UI_MysticPotPanel>(hud, "MysticPotPanel");
        Panel<UI_ConversationPanel>(hud, "ConversationPanel");
        Panel<UI_CutSceneConversationEventPanel>(hud, "CutSceneConversationEventPanel");
        Panel<UI_NewWorldMapPanel>(hud, "NewWorldMapPanel");
        Panel<UI_InventoryViewer>(hud, "InventoryViewer");
        // The pickers that hold what the mouse or the controller picked up from the inventory.
        Picker<UI_NewItemPicker>(hud, "ItemPicker");
        Picker<UI_NewItemPicker_Controller>(hud, "ItemPicker_Controller");
        var uiCursor = Child(hud, "Cursor", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI), typeof(UI_Cursor)).GetComponent<UI_Cursor>();
        uiCursor.image = uiCursor.GetComponent<Image>();
        uiCursor.animator = uiCursor.GetComponent<Animator2D_UI>();
        return root;
    }

    /// <summary>The HUD's quick slot bar: a slot a quick slot, a slot a weapon button, and the cast mode's selection mark.</summary>
    static void QuickSlotBar(GameObject hud)
    {
        GameObject barObject = Child(hud, "SkillQuickSlotBar", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_SkillQuickSlotBar));
        var bar = barObject.GetComponent<UI_SkillQuickSlotBar>();
        bar.allSkillSlotCanvasGroup = Child(barObject, "AllSkillSlots", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        bar.selectedSlotImage = Child(barObject, "SelectedSlot", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
        bar.selectedSlotImage.gameObject.SetActive(false);
        bar.pool = new UI_SkillQuickSlotElement[IntegratedActionController.QUICK_SLOT_COUNT];
        for (int i = 0; i < bar.pool.Length; i++) bar.pool[i] = QuickSlot(barObject, "Slot" + i, i);
        bar.poolWeapon = new UI_SkillQuickSlotElement[IntegratedActionController.QUICK_SLOT_WEAPON_COUNT];
        for (int i = 0; i < bar.poolWeapon.Length; i++) bar.poolWeapon[i] = QuickSlot(barObject, "WeaponSlot" + i, i);
    }

    /// <summary>The chat line the chat key opens: its input field.</summary>
    static void ChatInput(GameObject hud)
    {
        var chat = Panel<UI_ChatInput>(hud, "ChatInput");
        chat.inputField = Child(chat.gameObject, "InputField", typeof(RectTransform), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
    }

    /// <summary>The stats panel the stats key opens: name, level, the equipped weapon's icon, the EXP bar, rename, the ability and miracle zones.</summary>
    static void StatsPanel(GameObject hud)
    {
        var panel = Panel<UI_StatsPanel>(hud, "StatsPanel");
        GameObject panelObject = panel.gameObject;
        panel.characterNameText = Child(panelObject, "CharacterName", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        panel.levelText = Child(panelObject, "Level", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        panel.tab = Child(panelObject, "Tab", typeof(RectTransform), typeof(UI_Tab)).GetComponent<UI_Tab>();
        panel.weaponIcon = Child(panelObject, "WeaponIcon", typeof(RectTransform), typeof(UI_WeaponIcon)).GetComponent<UI_WeaponIcon>();
        panel.weaponIcon.weaponIconImage = Img(panel.weaponIcon.gameObject, "Icon");
        panel.expBar = Child(panelObject, "EXPBar", typeof(RectTransform), typeof(UI_EXPButton)).GetComponent<UI_EXPButton>();
        panel.renameButton = Child(panelObject, "RenameButton", typeof(RectTransform), typeof(UI_BratavexButton), typeof(UI_RenameButton)).GetComponent<UI_RenameButton>();
        panel.miracleContentsZone = Rect(panelObject, "Miracles");
        panel.miracleButtonPrefab = EngineLoop.CreatePrefab("MiracleButton", typeof(RectTransform), typeof(UI_MiracleButton)).GetComponent<UI_MiracleButton>();
        panel.ability = Rect(panelObject, "Ability").gameObject;
        panel.abilityContentsZone = Rect(panel.ability, "Abilities");
        panel.abilityIconPrefab = EngineLoop.CreatePrefab("AbilityIcon", typeof(RectTransform), typeof(UI_AbilityIcon)).GetComponent<UI_AbilityIcon>();
    }

    /// <summary>
    /// The character status panel the character key opens: the inventory grid (a slot made from its slot prefab for
    /// each storage cell), the potion slots, the weapon buttons, the cast slot numbers, the set effect and skill zones.
    /// </summary>
    static void CharacterStatusPanel(GameObject hud)
    {
        var panel = Panel<UI_CharacterStatusPanel>(hud, "CharacterStatusPanel");
        GameObject root = panel.gameObject;
        panel.inventoryParent = Rect(root, "Inventory");
        panel.inventoryScrollParent = Rect(panel.inventoryParent.gameObject, "Scroll");
        panel.inventoryZone = Rect(panel.inventoryScrollParent.gameObject, "Zone");
        panel.potionZone = Rect(panel.inventoryScrollParent.gameObject, "Potions");
        panel.tooltipsParent = Rect(root, "Tooltips");
        panel.itemDropZone = Child(root, "ItemDropZone", typeof(RectTransform), typeof(UI_ItemDropZone)).GetComponent<UI_ItemDropZone>();
        panel.setAndSkillParent = Rect(root, "SetAndSkill");
        panel.setEffectPanel = Child(panel.setAndSkillParent.gameObject, "SetEffect", typeof(RectTransform), typeof(UI_BratavexSelectable)).GetComponent<RectTransform>();
        panel.setEffectZone = Rect(panel.setEffectPanel.gameObject, "Zone");
        panel.skillPanel = Rect(panel.setAndSkillParent.gameObject, "Skills");
        panel.skillIconZone = Rect(panel.skillPanel.gameObject, "Zone");

        var slot = EngineLoop.CreatePrefab("InventorySlot", typeof(RectTransform), typeof(UI_InventoryIconMergedData)).GetComponent<UI_InventoryIconMergedData>();
        slot.icon = InventoryIcon(slot.gameObject, "Icon");
        slot.stoneTabletFrame = Child(slot.gameObject, "StoneTabletFrame", typeof(RectTransform), typeof(UI_StoneTabletAppliedFrame)).GetComponent<UI_StoneTabletAppliedFrame>();
        var tablet = slot.stoneTabletFrame;
        tablet.lvUpImage = Img(tablet.gameObject, "LvUp");
        tablet.lvDownImage = Img(tablet.gameObject, "LvDown");
        tablet.criteriaPlacedImage = Img(tablet.gameObject, "CriteriaPlaced");
        tablet.criteriaAnyItemImage = Img(tablet.gameObject, "CriteriaAnyItem");
        tablet.criteriaCharmImage = Img(tablet.gameObject, "CriteriaCharm");
        slot.charmCriteriaFrame = Child(slot.gameObject, "CharmCriteriaFrame", typeof(RectTransform), typeof(UI_CharmCriteriaFrame)).GetComponent<UI_CharmCriteriaFrame>();
        slot.inventoryLevelFrame = Child(slot.gameObject, "LevelFrame", typeof(RectTransform), typeof(UI_InventoryLevelFrame)).GetComponent<UI_InventoryLevelFrame>();
        slot.inventoryLevelFrame.icon = slot.icon;
        slot.inventoryLevelFrame.frameObject = Rect(slot.inventoryLevelFrame.gameObject, "Frame").gameObject;
        slot.inventoryLevelFrame.levelText = Child(slot.inventoryLevelFrame.gameObject, "Level", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        slot.itemIconCanvas = slot.icon.gameObject.AddComponent<Canvas>();
        slot.itemReddot = Rect(slot.gameObject, "Reddot").gameObject;
        slot.categoryFrame = Rect(slot.gameObject, "CategoryFrame").gameObject;
        panel.itemIconPrefab = slot;

        // The potion slots a belt can open (a quest opens two).
        panel.potionIcons = new UI_NewInventoryIcon[4];
        for (int i = 0; i < panel.potionIcons.Length; i++) panel.potionIcons[i] = InventoryIcon(panel.potionZone.gameObject, "Potion" + i);
        for (int i = 0; i < panel.weaponIcons.Length; i++)
        {
            panel.weaponIcons[i] = Child(panel.skillPanel.gameObject, "Weapon" + i, typeof(RectTransform), typeof(UI_PlayerSkillIcon)).GetComponent<UI_PlayerSkillIcon>();
            panel.weaponIcons[i].bg = Img(panel.weaponIcons[i].gameObject, "Bg");
            panel.weaponIcons[i].icon = Img(panel.weaponIcons[i].gameObject, "Icon");
        }
        panel.uniquePairHighlightIcon = Rect(panel.inventoryZone.gameObject, "UniquePairHighlight");
        panel.beltImage = Img(root, "Belt");
        panel.showWeaponToggle = Child(panel.skillPanel.gameObject, "ShowWeapon", typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>();
        panel.castQuickSlotImages = new UI_SkillQuickSlotNumberImage[IntegratedActionController.QUICK_SLOT_COUNT];
        panel.castQuickSlotImagesWeapon = new UI_SkillQuickSlotNumberImage[IntegratedActionController.QUICK_SLOT_WEAPON_COUNT];
        for (int i = 0; i < panel.castQuickSlotImages.Length; i++)
            panel.castQuickSlotImages[i] = Child(panel.skillPanel.gameObject, "CastSlot" + i, typeof(RectTransform), typeof(UI_SkillQuickSlotNumberImage)).GetComponent<UI_SkillQuickSlotNumberImage>();
        for (int i = 0; i < panel.castQuickSlotImagesWeapon.Length; i++)
            panel.castQuickSlotImagesWeapon[i] = Child(panel.skillPanel.gameObject, "WeaponCastSlot" + i, typeof(RectTransform), typeof(UI_SkillQuickSlotNumberImage)).GetComponent<UI_SkillQuickSlotNumberImage>();
    }

    /// <summary>An inventory slot's icon: its button, the item's images and texts, the lock, chain and selection marks.</summary>
    static UI_NewInventoryIcon InventoryIcon(GameObject parent, string name)
    {
        var icon = Child(parent, name, typeof(RectTransform), typeof(UI_BratavexButton), typeof(UI_NewInventoryIcon)).GetComponent<UI_NewInventoryIcon>();
        GameObject go = icon.gameObject;
        icon.bgImage = Img(go, "Bg");
        icon.iconImage = Img(go, "Icon");
        icon.whiteIconImage = Img(go, "WhiteIcon");
        icon.subIconImages = new Image[0];
        icon.powerText = Child(go, "Power", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        icon.multiplyText = Child(go, "Multiply", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        icon.quantityText = Child(go, "Quantity", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        icon.ignoreCriteriaVisual = Rect(go, "IgnoreCriteria");
        icon.conditionImage = Child(go, "Condition", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI)).GetComponent<Animator2D_UI>();
        icon.chainTiedUpImage = Child(go, "Chain", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI)).GetComponent<Animator2D_UI>();
        icon.selectedImage = Child(go, "Selected", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI)).GetComponent<Animator2D_UI>();
        return icon;
    }

    static void Picker<T>(GameObject hud, string name) where T : UI_NewItemPicker
    {
        var picker = Child(hud, name, typeof(RectTransform), typeof(T)).GetComponent<T>();
        picker.pickedImage = Img(picker.gameObject, "Picked");
        picker.pickedImage.gameObject.SetActive(false);
    }

    static Image Img(GameObject parent, string name)
    {
        return Child(parent, name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
    }

    static RectTransform Rect(GameObject parent, string name)
    {
        return Child(parent, name, typeof(RectTransform)).GetComponent<RectTransform>();
    }

    /// <summary>A panel that takes the control when open, closed (inactive) until its key or caller opens it.</summary>
    static T Panel<T>(GameObject hud, string name) where T : UIBase
    {
        GameObject panel = Child(hud, name, typeof(RectTransform), typeof(CanvasGroup), typeof(T));
        panel.SetActive(false);
        panel.GetComponent<T>().hasControl = true;
        return panel.GetComponent<T>();
    }

    static UI_SkillQuickSlotElement QuickSlot(GameObject bar, string name, int buttonIndex)
    {
        GameObject slotObject = Child(bar, name, typeof(RectTransform), typeof(UI_SkillQuickSlotElement));
        var slot = slotObject.GetComponent<UI_SkillQuickSlotElement>();
        slot.buttonIndex = buttonIndex;
        slot.cooldownImage = Child(slotObject, "Cooldown", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        slot.iconImage = Child(slotObject, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        slot.ammoImage = Child(slotObject, "Ammo", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        slot.ammoValueImage = Child(slot.ammoImage.gameObject, "AmmoValue", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        return slot;
    }

    /// <summary>The game camera with what a floor sets on it: the day cycle with its sun and moon, the weather, the sparks.</summary>
    static void CameraRig(GameObject root)
    {
        GameObject camera = Child(root, "GameCamera", typeof(Camera), typeof(TargetTracker), typeof(Volume), typeof(GameCamera));
        camera.tag = "MainCamera";
        var gameCamera = camera.GetComponent<GameCamera>();
        var tracker = camera.GetComponent<TargetTracker>();
        gameCamera.targetTracker = tracker;
        // The shakes a hit or a stomp starts: one for the very short ones, a pool for the rest.
        tracker.veryShortShake = Child(camera, "VeryShortShake", typeof(ShakeCamera)).GetComponent<ShakeCamera>();
        tracker.shakePool = new ShakeCamera[8];
        for (int i = 0; i < tracker.shakePool.Length; i++)
            tracker.shakePool[i] = Child(camera, "Shake" + i, typeof(ShakeCamera)).GetComponent<ShakeCamera>();
        // The screen effects the events play on the camera (blank materials).
        gameCamera.glitch = Child(camera, "Glitch", typeof(Animator), typeof(Glitch)).GetComponent<Glitch>();
        gameCamera.glitch.glitchMaterial = new Material(Shader.Find("Sprites/Default"));
        gameCamera.radialDistortion = Child(camera, "RadialDistortion", typeof(Animator), typeof(RadialDistortion)).GetComponent<RadialDistortion>();
        gameCamera.radialDistortion.distortionMaterial = new Material(Shader.Find("Sprites/Default"));
        gameCamera.reverseRadialDistortion = Child(camera, "ReverseRadialDistortion", typeof(Animator), typeof(ReverseRadialDistortion)).GetComponent<ReverseRadialDistortion>();
        gameCamera.reverseRadialDistortion.distortionMaterial = new Material(Shader.Find("Sprites/Default"));
        gameCamera.cameraAmbientLight = Child(camera, "AmbientLight", typeof(Light2D)).GetComponent<Light2D>();
        gameCamera.volume = camera.GetComponent<Volume>();
        gameCamera.defaultVolumeProfile = ScriptableObject.CreateInstance<VolumeProfile>();
        gameCamera.sepiaVolumeProfile = ScriptableObject.CreateInstance<VolumeProfile>();

        var sun = Child(camera, "SunAndMoon", typeof(SunAndMoon)).GetComponent<SunAndMoon>();
        sun.moon = Child(sun.gameObject, "Moon").transform;
        sun.flares = Child(sun.gameObject, "Flares").transform;
        var day = Child(camera, "DayCycle", typeof(Light2D), typeof(DayCycle)).GetComponent<DayCycle>();
        day.globalLight = day.GetComponent<Light2D>();
        day.sunAndMoon = sun;
        day.backgroundStar = Child(camera, "BackgroundStar", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        day.backgroundFog = Child(camera, "BackgroundFog", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        day.backgroundCamera = Child(camera, "BackgroundCamera", typeof(Camera)).GetComponent<Camera>();
        sun.dayCycle = day;
        gameCamera.sunAndMoon = sun;
        gameCamera.rainControl = Child(camera, "Rain", typeof(RainControl)).GetComponent<RainControl>();
        gameCamera.fogControl = Child(camera, "Fog", typeof(FogControl)).GetComponent<FogControl>();
        gameCamera.fireSparkSpawner = Child(camera, "FireSparks", typeof(FireSparkSpawner)).GetComponent<FireSparkSpawner>();
    }

    /// <summary>
    /// The floor a chapter starts on by default (RaceEntity.startingFloorName "TheRabbittown"), among the network
    /// manager's spawn prefabs: a designed floor whose one prop is its starting point (DungeonCustomSpawnPoint's default
    /// id "STARTINGPOINT", RaceEntity.startingSpawnPoint's default).
    /// </summary>
    static GameObject FirstFloorPrefab()
    {
        GameObject floor = EngineLoop.CreatePrefab("TheRabbittown", typeof(NetworkIdentity), typeof(FullyDesignedFloorGenerator));
        GameObject start = Child(floor, "StartingPoint", typeof(DungeonCustomSpawnPoint));
        start.transform.localPosition = new Vector3(3f, 2f, 0f);
        floor.GetComponent<FullyDesignedFloorGenerator>().props.Add(start);
        // The prologue's lobby stage (src/Resources/Stage/PrologueLobby.json) names it as its first floor by this path.
        Resources.Register("TheRabbittown", floor);
        return floor;
    }

    static GameObject PlayerPrefab()
    {
        GameObject player = EngineLoop.CreatePrefab("Player",
            typeof(NetworkIdentity), typeof(NetworkTransformReliable), typeof(NetworkPlayer), typeof(PlayerSpawner), typeof(PlayerAvatar), typeof(GridInventory),
            typeof(PlayerLocalDataStorage), typeof(LevelController), typeof(SkillController), typeof(WeaponControllerSimple),
            typeof(WeaponSkillController), typeof(QuestController), typeof(ItemController), typeof(IntegratedActionController),
            typeof(FarmAbilityController), typeof(MiracleController), typeof(TreeShopItemStorage), typeof(PocketDimensionItemStorage),
            typeof(CircleCollider2D), typeof(TopdownRigidbody), typeof(CharacterDash), typeof(TopdownActorRenderingMetadata));
        player.GetComponent<NetworkPlayer>().playerSpawner = player.GetComponent<PlayerSpawner>();
        player.GetComponent<PlayerAvatar>().Inventory = player.GetComponent<GridInventory>();
        // The players' side in the faction table (src/Resources/Faction/Player.json).
        player.GetComponent<PlayerAvatar>().defaultFaction = Resources.Load<Faction>("Faction/Player");
        var actor = player.GetComponent<TopdownActorRenderingMetadata>();
        actor.body = Child(player, "Body", typeof(SpriteRenderer)).transform;
        actor.bodyRenderer = actor.body.GetComponent<SpriteRenderer>();

        player.GetComponent<ItemController>().itemRenderer = Child(player, "WieldedItem", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        player.GetComponent<ItemController>().animator = actor.body.gameObject.AddComponent<Animator>();

        // The shoulders the weapons hang on and swing from (WeaponControllerSimple aims them at the cursor).
        var weapons = player.GetComponent<WeaponControllerSimple>();
        weapons.animator = actor.body.GetComponent<Animator>();
        weapons.shoulder = Shoulder(player, "Shoulder");
        weapons.subShoulder = Shoulder(player, "SubShoulder");
        weapons.mainWeaponParent = weapons.shoulder.swingPoint;
        weapons.subWeaponParent = weapons.subShoulder.swingPoint;

        var storage = player.GetComponent<PlayerLocalDataStorage>();
        var mouseCursor = EngineLoop.CreatePrefab("MouseCursor", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI), typeof(MultiplayerMouseCursor)).GetComponent<MultiplayerMouseCursor>();
        mouseCursor.animator = mouseCursor.GetComponent<Animator2D_UI>();
        storage.clientCursorPrefab = mouseCursor;
        storage.thingLoopFxPrefab = EngineLoop.CreatePrefab("ThingLoopFx");

        var spawner = player.GetComponent<PlayerSpawner>();
        spawner.interactableCheckerPrefab = EngineLoop.CreatePrefab("InteractableChecker", typeof(InteractableChecker)).GetComponent<InteractableChecker>();
        spawner.hpBarPrefab = EngineLoop.CreatePrefab("MultiplayerHPBar", typeof(RectTransform), typeof(UI_MultiplayerHPBar)).GetComponent<UI_MultiplayerHPBar>();
        spawner.worldUserNamePrefab = EngineLoop.CreatePrefab("WorldUserName", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        var cursor = EngineLoop.CreatePrefab("MultiplayerCursor", typeof(SpriteRenderer), typeof(MultiplayerCursor_Transform)).GetComponent<MultiplayerCursor_Transform>();
        cursor.image = cursor.GetComponent<SpriteRenderer>();
        cursor.playerCursorByIdx = BlankSprites(4);
        spawner.cursorPrefab = cursor;
        var ping = EngineLoop.CreatePrefab("MultiplayerPing", typeof(SpriteRenderer), typeof(MultiplayerPing)).GetComponent<MultiplayerPing>();
        ping.spriteRenderer = ping.GetComponent<SpriteRenderer>();
        ping.playerCursorByIdx = BlankSprites(4);
        spawner.multiplayerPingPrefab = ping;
        return player;
    }

    /// <summary>The input actions asset: the four maps the game looks up, with the player's actions and the ones its UI modules read.</summary>
    static InputActionAsset InputActions()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "Controls";
        PlayerActions(asset.AddActionMap("Player"));
        InputActionMap ui = asset.AddActionMap("UI");
        ui.AddAction("Navigate", "<Keyboard>/upArrow");
        ui.AddAction("Submit", "<Keyboard>/enter");
        ui.AddAction("MiddleClick", "<Mouse>/middleButton");
        asset.AddActionMap("Magic_Joystick");
        asset.AddActionMap("Magic_Keyboard");
        return asset;
    }

    /// <summary>
    /// The Player map: each action with its default keyboard/mouse binding, its started, performed and canceled callbacks
    /// sent to the scene's PlayerInputController, as the PlayerInput's Unity Events are set (the gamepad's J casts have no
    /// keyboard binding).
    /// </summary>
    static void PlayerActions(InputActionMap player)
    {
        Route(player, "Move", null, (c, x) => c.HandleOnMove(x))
            .AddCompositeBinding("2DVector").With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s").With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        Route(player, "Aim", "<Mouse>/position", (c, x) => c.HandleOnAim(x));
        Route(player, "Dash", "<Keyboard>/space", (c, x) => c.HandleOnDash(x));
        Route(player, "Fire", "<Mouse>/leftButton", (c, x) => c.HandleOnFire(x));
        Route(player, "SubFire", "<Mouse>/rightButton", (c, x) => c.HandleOnSubFire(x));
        Route(player, "Ping", "<Mouse>/middleButton", (c, x) => c.HandleOnPing(x));
        Route(player, "Reload", "<Keyboard>/r", (c, x) => c.HandleOnReload(x));
        Route(player, "ActivateCastMode", "<Keyboard>/leftShift", (c, x) => c.HandleOnActivateCastMode(x));
        Route(player, "QuickCast1", "<Keyboard>/1", (c, x) => c.HandleOnQuickCast1(x));
        Route(player, "QuickCast2", "<Keyboard>/2", (c, x) => c.HandleOnQuickCast2(x));
        Route(player, "QuickCast3", "<Keyboard>/3", (c, x) => c.HandleOnQuickCast3(x));
        Route(player, "QuickCast4", "<Keyboard>/4", (c, x) => c.HandleOnQuickCast4(x));
        Route(player, "QuickCast5", "<Keyboard>/5", (c, x) => c.HandleOnQuickCast5(x));
        Route(player, "QuickCast6", "<Keyboard>/6", (c, x) => c.HandleOnQuickCast6(x));
        Route(player, "QuickCast7", "<Keyboard>/7", (c, x) => c.HandleOnQuickCast7(x));
        Route(player, "QuickCast8", "<Keyboard>/8", (c, x) => c.HandleOnQuickCast8(x));
        Route(player, "UseItem", "<Keyboard>/f", (c, x) => c.HandleOnUseItem(x));
        Route(player, "SelectNextQuickSlotItem", "<Mouse>/scroll/y", (c, x) => c.HandleOnSelectNextQuickSlotItem(x));
        Route(player, "Interactive", "<Keyboard>/e", (c, x) => c.HandleOnInteractive(x));
        Route(player, "Submit", "<Keyboard>/enter", (c, x) => c.HandleOnSubmit(x));
        Route(player, "Click", "<Mouse>/leftButton", (c, x) => c.HandleOnClick(x));
        Route(player, "Chat", "<Keyboard>/t", (c, x) => c.HandleChat(x));
        Route(player, "OpenCharacterStatusPanel", "<Keyboard>/tab", (c, x) => c.HandleOnOpenCharacterStatusPanel(x));
        Route(player, "OpenStatsPanel", "<Keyboard>/c", (c, x) => c.HandleOpenStatsPanel(x));
        Route(player, "OpenPassivePanel", "<Keyboard>/p", (c, x) => c.HandleOpenPassivePanel(x));
        Route(player, "OpenLevelUpPanel", "<Keyboard>/l", (c, x) => c.HandleOpenLevelUpPanel(x));
        Route(player, "OpenDevCommandPanel", "<Keyboard>/backquote", (c, x) => c.HandleOnOpenDevCommandPanel(x));
        Route(player, "OpenMapPanel", "<Keyboard>/m", (c, x) => c.HandleOnOpenMapPanel(x));
    }

    /// <summary>
    /// An action whose callbacks go to the scene's PlayerInputController: the live copy of the prefab's, which a
    /// serialized listener's target becomes on Instantiate.
    /// </summary>
    static InputAction Route(InputActionMap map, string name, string binding, Action<PlayerInputController, InputAction.CallbackContext> handler)
    {
        InputAction action = map.AddAction(name, binding);
        Action<InputAction.CallbackContext> call = context =>
        {
            if (PlayerInputController.Instance) handler(PlayerInputController.Instance, context);
        };
        action.started += call;
        action.performed += call;
        action.canceled += call;
        return action;
    }

    static WeaponShoulder Shoulder(GameObject player, string name)
    {
        var shoulder = Child(player, name, typeof(WeaponShoulder)).GetComponent<WeaponShoulder>();
        shoulder.swingPoint = Child(shoulder.gameObject, "SwingPoint").transform;
        return shoulder;
    }

    /// <summary>Blank sprites, one a player (a lobby holds up to four), for the art arrays picked by player index.</summary>
    static Sprite[] BlankSprites(int count)
    {
        var sprites = new Sprite[count];
        for (int i = 0; i < count; i++) sprites[i] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        return sprites;
    }

    static GameObject Root(GameObject uiManager, string name, EUIObjectPoolingParent type)
    {
        GameObject root = Child(uiManager, name, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(UIRoot));
        root.GetComponent<UIRoot>().rootType = type;
        return root;
    }

    /// <summary>A child object with these components (under a prefab it is part of the prefab: no messages yet).</summary>
    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }
}
