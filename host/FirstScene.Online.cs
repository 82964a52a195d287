// The start: the first scene built in code (see FirstScene.cs): multiplayer, Steam and the party. The Steam manager
// (Steam's start-up script, the lobbies, the workshop mods), the HUD's game log the chat writes to, the lobby and
// workshop panels, the party HUD with the allies' bars and an ally's character panel, the dimension pocket panel the
// game over label opens, and the lobby stage's shared floor.
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>The boot scene's Steam manager, the "SteamManager" singleton kept over scene loads.</summary>
    static void SteamManagerObject()
    {
        // Inactive while its fields are set, so the singleton's Awake sees its key.
        var steam = new GameObject("SteamManager");
        steam.SetActive(false);
        var singleton = steam.AddComponent<SingletonObject>();
        singleton.singletonGUID = "SteamManager";
        singleton.dontDestroyOnLoad = true;
        steam.AddComponent<SteamManager>();
        steam.AddComponent<LobbyManager>();
        steam.AddComponent<SteamWorkshopLoader>();
        steam.SetActive(true);
    }

    /// <summary>
    /// The online parts: the scene's Steam manager (before the managers prefab is instantiated, so the localization finds
    /// its mods), the shared floor among the spawnable floors, and the HUD's online panels.
    /// </summary>
    static void Online(BratavexNetworkManager manager, GameObject hud)
    {
        SteamManagerObject();
        manager.spawnPrefabs.Add(MultiZonePrefab());

        var log = Child(hud, "HUDLogViewer", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_HUDLogViewer)).GetComponent<UI_HUDLogViewer>();
        log.background = Img(log.gameObject, "Background");
        log.background.color = Color.clear;
        log.logContainer = Rect(log.gameObject, "Lines");
        log.logLinePrefab = EngineLoop.CreatePrefab("LogLine", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        hud.GetComponentInChildren<UI_ChatInput>(true).logViewer = log;

        MultiplayerPanel(hud);
        SteamWorkshopPanel(hud);

        var party = Child(hud, "MultiplayerHUD", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_MultiplayerHUD)).GetComponent<UI_MultiplayerHUD>();
        party.contentsZone = Rect(party.gameObject, "Contents");
        party.hpBarPrefab = EngineLoop.CreatePrefab("MultiplayerHPBar_Steam", typeof(RectTransform), typeof(UI_MultiplayerHPBar_Steam)).GetComponent<UI_MultiplayerHPBar_Steam>();
        party.hpBarPrefab.playerNameText = Text(party.hpBarPrefab.gameObject, "Name");
        party.hpBarPrefab.faceChip = Face(party.hpBarPrefab.gameObject);
        OtherCharacterPanel(hud);

        var pocket = Panel<UI_DimensionPocketPanel>(hud, "DimensionPocketPanel");
        pocket.itemIconContentZone = Rect(pocket.gameObject, "Items");
        pocket.capacityText = Text(pocket.gameObject, "Capacity");
        pocket.itemIconPrefab = EngineLoop.CreatePrefab("PocketItemIcon", typeof(RectTransform), typeof(UI_ItemIcon)).GetComponent<UI_ItemIcon>();
        pocket.itemIconPrefab.bgImage = Img(pocket.itemIconPrefab.gameObject, "Bg");
        pocket.itemIconPrefab.iconImage = Img(pocket.itemIconPrefab.gameObject, "Icon");
        pocket.itemIconPrefab.subIconImages = new[] { Img(pocket.itemIconPrefab.gameObject, "SubIcon") };
        // The mark of a chosen item.
        pocket.itemIconPrefab.favoriteIcon = Img(pocket.itemIconPrefab.gameObject, "Chosen").gameObject;
        var label = hud.GetComponentInChildren<UI_GameOverLabel>(true);
        label.dimensionPocketPanel = pocket;
        Button(label.gameObject, "DimensionPocketButton", pocket.Open);
    }

    /// <summary>
    /// The lobby stage's shared floor (src/Resources/Stage/PrologueLobby.json names it), where the players of a lobby
    /// meet: a designed floor with its starting point, as the first floor's.
    /// </summary>
    static GameObject MultiZonePrefab()
    {
        GameObject floor = EngineLoop.CreatePrefab("MultiZone", typeof(NetworkIdentity), typeof(FullyDesignedFloorGenerator));
        GameObject start = Child(floor, "StartingPoint", typeof(DungeonCustomSpawnPoint));
        start.transform.localPosition = new Vector3(3f, 2f, 0f);
        floor.GetComponent<FullyDesignedFloorGenerator>().props.Add(start);
        Resources.Register("MultiZone", floor);
        return floor;
    }

    /// <summary>
    /// The lobby panel: the search view with the lobbies found, create and join by code; the create form (name,
    /// privacy, members); the entered lobby (name, room code, members with their kick buttons, invite and leave); the
    /// shared floor's button; the listen toggle; the pause panel's button to it.
    /// </summary>
    static void MultiplayerPanel(GameObject hud)
    {
        var panel = Panel<UI_MultiplayerPanel>(hud, "MultiplayerPanel");
        GameObject go = panel.gameObject;
        panel.versionText = Text(go, "Version");
        panel.enterMultiZoneButton = Button(go, "EnterMultiZoneButton", panel.EnterMultiZone);
        var listen = Child(go, "AllowListenToggle", typeof(RectTransform), typeof(Toggle), typeof(UI_MultiplayerAllowListenToggle)).GetComponent<UI_MultiplayerAllowListenToggle>();
        listen.toggle = listen.GetComponent<Toggle>();
        UnityEventTools.AddPersistentListener(listen.toggle.onValueChanged, listen.SetListenState);
        var pause = hud.GetComponentInChildren<UI_PausePanel>(true);
        pause.multiplayerButton = Button(pause.gameObject, "MultiplayerButton", panel.Open).gameObject;

        GameObject search = panel.searchLobbyGroup = Rect(go, "SearchLobby").gameObject;
        panel.lobbyListZone = Rect(search, "Lobbies");
        Button(search, "CreateButton", panel.OnCreateButton);
        Button(search, "JoinButton", panel.OnJoinButton);
        var element = EngineLoop.CreatePrefab("LobbyElement", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_MultiplayerLobbyElement))
            .GetComponent<UI_MultiplayerLobbyElement>();
        element.lobbyNameText = Text(element.gameObject, "Name");
        element.lobbyMemberText = Text(element.gameObject, "Members");
        element.chapterText = Text(element.gameObject, "Chapter");
        UnityEventTools.AddPersistentListener(element.GetComponent<UI_BratavexButton>().onClick, element.OnClick);
        panel.lobbyElementPrefab = element;

        GameObject create = panel.createLobbyGroup = Rect(go, "CreateLobby").gameObject;
        panel.lobbyNameInput = Child(create, "LobbyName", typeof(RectTransform), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        panel.privacyBox = Child(create, "Privacy", typeof(RectTransform), typeof(UI_HorizontalSelectionBox)).GetComponent<UI_HorizontalSelectionBox>();
        panel.memberBox = Child(create, "Members", typeof(RectTransform), typeof(UI_HorizontalSelectionBox)).GetComponent<UI_HorizontalSelectionBox>();
        Button(create, "ConfirmButton", panel.OnConfirmCreateButton);
        Button(create, "CancelButton", panel.OnCancelCreateButton);

        GameObject entered = panel.enteredLobbyGroup = Rect(go, "EnteredLobby").gameObject;
        panel.roomNameText = Text(entered, "RoomName");
        panel.roomCodeText = Text(entered, "RoomCode");
        panel.roomCodeHideObj = Rect(entered, "RoomCodeHide").gameObject;
        Button(entered, "ToggleRoomCodeButton", panel.ToggleRoomCodeHide);
        Button(entered, "CopyRoomCodeButton", panel.CopyRoomCode);
        Button(entered, "InviteButton", panel.OpenSteamOverlay);
        Button(entered, "LeaveButton", panel.OnLeaveButton);
        panel.contentRoot = Rect(entered, "Members");
        GameObject member = EngineLoop.CreatePrefab("MemberIcon", typeof(RectTransform), typeof(UI_MultiplayerUserIcon));
        var icon = member.GetComponent<UI_MultiplayerUserIcon>();
        icon.userNameText = Text(member, "Name");
        icon.hostImage = Img(member, "Host");
        icon.faceImage = Face(member);
        icon.kickButton = Button(member, "KickButton", icon.KickUser).gameObject;
        panel.memberPrefab = member;
    }

    /// <summary>
    /// The workshop panel: the subscribed mods listed from the template kept in the scene, their page's button, and the
    /// prepared upload (title, description, preview) with its upload button.
    /// </summary>
    static void SteamWorkshopPanel(GameObject hud)
    {
        var panel = Panel<UI_SteamWorkshopPanel>(hud, "SteamWorkshopPanel");
        GameObject go = panel.gameObject;
        Button(go, "SubModButton", panel.SelectSubModButton);
        Button(go, "UploadModButton", panel.SelectUploadModButton);
        panel.modListPool = Rect(go, "Mods");
        var template = Child(panel.modListPool.gameObject, "ModIcon", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_SteamWorkshopIcon))
            .GetComponent<UI_SteamWorkshopIcon>();
        template.titleText = Text(template.gameObject, "Title");
        template.descriptionText = Text(template.gameObject, "Description");
        template.creatorNameText = Text(template.gameObject, "Creator");
        template.modePreviewImage = Img(template.gameObject, "Preview");
        template.gameObject.SetActive(false);
        panel.modListIconOrigin = template;
        panel.goToPageButton = Button(go, "GoToPageButton", panel.OpenItemPage);

        GameObject upload = panel.uploadModGroup = Rect(go, "UploadMod").gameObject;
        panel.uploadModTitle = Text(upload, "Title");
        panel.uploadModDescription = Text(upload, "Description");
        panel.uploadModPreviewImage = Img(upload, "Preview");
        panel.uploadButton = Button(upload, "UploadButton", panel.UploadButton).gameObject;
    }

    /// <summary>An ally's character panel: its inventory grid and potion slots, weapon, name, level and stat tab.</summary>
    static void OtherCharacterPanel(GameObject hud)
    {
        var panel = Panel<UI_OtherCharacterPanel>(hud, "OtherCharacterPanel");
        GameObject go = panel.gameObject;
        panel.inventoryZone = Rect(go, "Inventory");
        panel.inventoryIconPrefab = InventoryIcon(EngineLoop.CreatePrefab("OtherInventoryIcons"), "InventoryIcon");
        panel.potionZone = Rect(go, "Potions");
        panel.potionIcons = new UI_NewInventoryIcon[4];
        for (int i = 0; i < panel.potionIcons.Length; i++) panel.potionIcons[i] = InventoryIcon(panel.potionZone.gameObject, "Potion" + i);
        panel.tooltipsParent = Rect(go, "Tooltips");
        panel.weaponIcon = Child(go, "WeaponIcon", typeof(RectTransform), typeof(UI_WeaponIcon)).GetComponent<UI_WeaponIcon>();
        panel.weaponIcon.weaponIconImage = Img(panel.weaponIcon.gameObject, "Icon");
        panel.characterNameText = Text(go, "CharacterName");
        panel.levelText = Text(go, "Level");
        panel.statTab = Child(go, "StatTab", typeof(RectTransform), typeof(UI_Tab)).GetComponent<UI_Tab>();
    }

    /// <summary>
    /// The bar a player shows on the others' party HUD: name, health and shield, mana and reserved mana, Steam face,
    /// ping and the player's cursor (one a player index); a click opens the player's character panel.
    /// </summary>
    static UI_MultiplayerHPBar MultiplayerHPBar()
    {
        GameObject go = EngineLoop.CreatePrefab("MultiplayerHPBar", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton), typeof(UI_MultiplayerHPBar));
        var bar = go.GetComponent<UI_MultiplayerHPBar>();
        bar.playerNameText = Text(go, "Name");
        bar.hpBar = Img(go, "HP");
        bar.shieldBar = Img(go, "Shield");
        bar.mpBar = Img(go, "MP");
        bar.reservedMpBar = Img(go, "ReservedMP");
        bar.faceChip = Face(go);
        bar.pingText = Text(go, "Ping");
        bar.cursorImage = Img(go, "Cursor");
        bar.multiCursorByIdx = BlankSprites(4);
        UnityEventTools.AddPersistentListener(go.GetComponent<UI_BratavexButton>().onClick, bar.ShowPlayerInfo);
        return bar;
    }

    /// <summary>A Steam face chip.</summary>
    static RawImage Face(GameObject parent)
    {
        return Child(parent, "Face", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
    }
}
