// The start: what the first scene holds, built in code (there are no scene or prefab files). The scene holds the
// FastGameStarter; its network manager prefab carries the game's managers (the "Managers" singleton), the dungeon
// prefab, the player prefab and the first floor's prefab. Every object is made of the game's own classes with blank art: the host only creates
// and wires them, as the editor's serialized scene would. The scene's parts stand in files by area
// (FirstScene.<Area>.cs); this one holds the boot object, the managers and the UI roots.
using System;
using Mirror;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

static partial class FirstScene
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

        // The options first (the saved language), then localization: the managers and panels after it read text from their Start on.
        InputActionAsset actions = InputActions();
        Child(root, "OptionsBinding", typeof(OptionsBinding)).GetComponent<OptionsBinding>().actionAsset = actions;
        Child(root, "Localization", typeof(InitializeLocalization));

        Child(root, "EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
        var uiModule = root.GetComponentInChildren<InputSystemUIInputModule>(true);
        InputActionMap ui = actions.FindActionMap("UI");
        uiModule.move = InputActionReference.Create(ui.FindAction("Navigate"));
        uiModule.submit = InputActionReference.Create(ui.FindAction("Submit"));
        uiModule.middleClick = InputActionReference.Create(ui.FindAction("MiddleClick"));

        GameObject input = Child(root, "PlayerInput", typeof(PlayerInput), typeof(PlayerInputController), typeof(ControlsChangeHandler));
        var playerInput = input.GetComponent<PlayerInput>();
        playerInput.actions = actions;
        playerInput.defaultControlScheme = PlayerInputController.KeyboardAndMouseScheme;
        var inputController = input.GetComponent<PlayerInputController>();
        inputController.playerInput = playerInput;
        inputController.uiInputModule = uiModule;

        CameraRig(root);
        // The net a snared unit wears (UnitAvatar.HookSnareValue).
        Child(root, "CombatManager", typeof(CombatManager)).GetComponent<CombatManager>().snarePrefab =
            EngineLoop.CreatePrefab("Snare", typeof(SpriteRenderer));
        CombatParts(root);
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
        FakeTitleLobby(hud);
        var data = ClosedPanel<UI_DataAgreementPanel>(hud, "DataAgreementPanel");
        Button(data.gameObject, "AgreeButton", data.Agree);
        Button(data.gameObject, "DeclineButton", data.Decline);
        LanguagePanel(hud);
        OptionsPanel(hud, actions);
        CostumePanel(hud);
        Child(hud, "TargetingCursor", typeof(UI_TargetingCursor));
        QuickSlotBar(hud);
        // The panels the Player map's keys open, closed at the start, and the ones their handlers look at first.
        ChatInput(hud);
        StatsPanel(hud);
        CharacterStatusPanel(hud);
        Rewards(hud);
        Panel<UI_AbilityPanel>(hud, "AbilityPanel");
        Panel<UI_LevelUpPanel>(hud, "LevelUpPanel");
        Shops(hud);
        Panel<UI_InventoryViewer>(hud, "InventoryViewer");
        // The pickers that hold what the mouse or the controller picked up from the inventory.
        Picker<UI_NewItemPicker>(hud, "ItemPicker");
        Picker<UI_NewItemPicker_Controller>(hud, "ItemPicker_Controller");
        var uiCursor = Child(hud, "Cursor", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI), typeof(UI_Cursor)).GetComponent<UI_Cursor>();
        uiCursor.image = uiCursor.GetComponent<Image>();
        uiCursor.animator = uiCursor.GetComponent<Animator2D_UI>();
        // The cursor's mark while the player is in battle.
        uiCursor.battleImage = Img(uiCursor.gameObject, "Battle");
        Extras(root, hud, actions);
        Panels(uiManager.GetComponent<UIManager>(), hud, actions);
        Boxes(hud, manager.playerPrefab.GetComponent<PlayerSpawner>());
        ItemParts(root, hud, actions);
        Online(manager, hud);
        Story(root, uiManager, hud);
        Hud(hud);
        return root;
    }

    static Image Img(GameObject parent, string name)
    {
        return Child(parent, name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
    }

    static RectTransform Rect(GameObject parent, string name)
    {
        return Child(parent, name, typeof(RectTransform)).GetComponent<RectTransform>();
    }

    /// <summary>A button whose click calls a method of the scene's objects (a persistent call, as the inspector sets it).</summary>
    static UI_BratavexButton Button(GameObject parent, string name, UnityAction onClick)
    {
        var button = Child(parent, name, typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton)).GetComponent<UI_BratavexButton>();
        if (onClick != null) UnityEventTools.AddPersistentListener(button.onClick, onClick);
        return button;
    }

    static TextMeshProUGUI Text(GameObject parent, string name)
    {
        return Child(parent, name, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
    }

    /// <summary>A panel that takes the control when open, closed (inactive) until its key or caller opens it.</summary>
    static T Panel<T>(GameObject hud, string name) where T : UIBase
    {
        GameObject panel = Child(hud, name, typeof(RectTransform), typeof(CanvasGroup), typeof(T));
        panel.SetActive(false);
        panel.GetComponent<T>().hasControl = true;
        return panel.GetComponent<T>();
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
