using System.IO;
using System.Linq;
using System.Reflection;
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Multiplayer as the host runs it: the first scene (host/FirstScene.cs) started as host, its own player let in by the
// game's authenticator; a remote client's version message delivered to the authenticator as the stand-in delivers
// messages; chat and the game log; game over when the last living player leaves; the Steam lobby of the panel.
[Collection("Engine")]
public class MultiplayerTests : IDisposable
{
    readonly string home = Path.Combine(Path.GetTempPath(), "multiplayer-tests-" + Guid.NewGuid().ToString("N"));
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string oldDocuments = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
    readonly string oldStreaming = Application.streamingAssetsPath;
    readonly string oldSteamApp = Environment.GetEnvironmentVariable("SteamAppId");

    public MultiplayerTests()
    {
        EngineLoop.Reset();
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(home, "Documents"));
        Application.persistentDataPath = home;
        // The game's text for the host's refusal notice, in the language files the localization reads.
        Application.streamingAssetsPath = Path.Combine(home, "StreamingAssets");
        Directory.CreateDirectory(Path.Combine(home, "StreamingAssets", "Localization"));
        File.WriteAllText(Path.Combine(home, "StreamingAssets", "Localization", "en-US.json"),
            "{ \"UI_Multiplayer_Error_DenyClient_DifferentVersion\": \"Refused a client of version {CLIENT_VERSION} (this is {MY_VERSION})\" }");
        BratavexNetworkAuthenticator.allowConnection = true;
        BratavexNetworkAuthenticator.AccessDeny_InDungeon = false;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        BratavexNetworkAuthenticator.allowConnection = true;
        BratavexNetworkAuthenticator.AccessDeny_InDungeon = false;
        Application.streamingAssetsPath = oldStreaming;
        Environment.SetEnvironmentVariable("SteamAppId", oldSteamApp);
        Environment.SetEnvironmentVariable("HOME", oldHome);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", oldDocuments);
        try { Directory.Delete(home, true); } catch (IOException) { } // a background save may still be writing
    }

    /// <summary>The first scene loaded and started as host, stepped until the host's player has sent its data.</summary>
    static PlayerSpawner Host()
    {
        SceneManager.RegisterScene("Game", FirstScene.Build);
        SceneManager.LoadScene("Game");
        EngineLoop.Step();
        RaceDatabase.Initialize();
        CostumeDatabase.Initialize();
        ItemDatabase.Initialize();
        FactionDatabase.Initialize();
        WeaponDatabase.Initialize();
        // The player prefab's item animator (the potion drinking pose), as the prefab wires it.
        GameObject player = NetworkManager.singleton.playerPrefab;
        player.GetComponent<ItemController>().animator = player.AddComponent<Animator>();
        NetworkManager.singleton.StartHost();
        for (int frame = 0; frame < 300 && DungeonManager.Instance.hostName == ""; frame++) EngineLoop.Step();
        return NetworkClient.localPlayer.GetComponent<PlayerSpawner>();
    }

    [Fact]
    public void HostsOwnPlayerJoinsThroughTheAuthenticator()
    {
        PlayerSpawner host = Host();

        Assert.IsType<BratavexNetworkAuthenticator>(NetworkManager.singleton.authenticator);
        Assert.True(NetworkServer.localConnection.isAuthenticated);
        Assert.True(NetworkClient.connection.isAuthenticated);
        Assert.Same(NetworkServer.localConnection.identity.gameObject, host.gameObject);
        Assert.Same(host.GetComponent<NetworkPlayer>(), NetworkPlayer.Self);
        Assert.Equal(0, host.currentPlayerIdx);
        Assert.Equal(1, BratavexNetworkManager.serverPlayerIndex);
        Assert.Equal("HOST", host.PlayerAvatar.Name);
        Assert.Equal("HOST", DungeonManager.Instance.hostName);
    }

    /// <summary>A remote client's connection as the transport adds it; nothing is authenticated yet.</summary>
    static NetworkConnectionToClient Remote(int id)
    {
        var conn = new NetworkConnectionToClient(id);
        NetworkServer.connections[id] = conn;
        return conn;
    }

    /// <summary>The client's version message handed to the handler the authenticator registered, as the stand-in delivers it.</summary>
    static void SendVersion(NetworkConnectionToClient conn, string version)
    {
        typeof(NetworkServer).GetMethod("Deliver", BindingFlags.NonPublic | BindingFlags.Static)
            .MakeGenericMethod(typeof(BratavexNetworkAuthenticator.VersionMessage))
            .Invoke(null, new object[] { conn, new BratavexNetworkAuthenticator.VersionMessage { version = version } });
    }

    /// <summary>A panel of the game's HUD, added inactive under the live UI manager's HUD root as the prefab holds it.</summary>
    static T Panel<T>(Action<T> wire = null) where T : UIBase
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup));
        go.SetActive(false);
        go.transform.SetParent(UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).transform, false);
        T panel = go.AddComponent<T>();
        wire?.Invoke(panel);
        return panel;
    }

    /// <summary>The HUD's game log, shown: the lines it spawns are its text children.</summary>
    static UI_HUDLogViewer LogViewer()
    {
        var viewer = Panel<UI_HUDLogViewer>(v => v.logLinePrefab = EngineLoop.CreatePrefab("Line", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
        viewer.gameObject.SetActive(true);
        return viewer;
    }

    /// <summary>The first scene's chat input over the HUD log, connected to the player as the UI manager connects its panels.</summary>
    static UI_ChatInput Chat(PlayerSpawner player, UI_HUDLogViewer log)
    {
        var chat = UIManager.Instance.GetElement<UI_ChatInput>();
        chat.logViewer = log;
        chat.Connect(player.gameObject);
        return chat;
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static T Text<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name, typeof(RectTransform), typeof(T)).GetComponent<T>();
    }

    static string[] Lines(UI_HUDLogViewer viewer)
    {
        return viewer.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToArray();
    }

    [Fact]
    public void ClientOfAnotherVersionIsRefusedWithTheHostsMessage()
    {
        Host();
        UI_HUDLogViewer log = LogViewer();
        NetworkConnectionToClient client = Remote(7);

        SendVersion(client, "0.9.9");

        Assert.False(client.isAuthenticated);
        string message = Assert.Single(Lines(log));
        Assert.Equal($"Refused a client of version 0.9.9 (this is {Application.version})", message);
        // The refusal reaches the client first; the connection is dropped a second later.
        Assert.True(NetworkServer.connections.ContainsKey(7));
        for (int frame = 0; frame < 70; frame++) EngineLoop.Step(1f / 60f);
        Assert.False(NetworkServer.connections.ContainsKey(7));
        Assert.NotNull(NetworkClient.localPlayer);
    }

    // A client of the same version is let in unless joining is closed or the run has started.
    [Theory]
    [InlineData(true, false, true)]
    [InlineData(false, false, false)]
    [InlineData(true, true, false)]
    public void ClientOfTheSameVersionJoinsOnlyWhileJoiningIsOpen(bool allow, bool inDungeon, bool accepted)
    {
        Host();
        BratavexNetworkAuthenticator.allowConnection = allow;
        BratavexNetworkAuthenticator.AccessDeny_InDungeon = inDungeon;
        NetworkConnectionToClient client = Remote(7);

        SendVersion(client, Application.version);
        for (int frame = 0; frame < 70; frame++) EngineLoop.Step(1f / 60f);

        Assert.Equal(accepted, client.isAuthenticated);
        Assert.Equal(accepted, NetworkServer.connections.ContainsKey(7));
    }

    [Fact]
    public void ChatMessageReachesTheHostsLog()
    {
        PlayerSpawner host = Host();
        UI_HUDLogViewer log = LogViewer();
        UI_ChatInput chat = Chat(host, log);

        // The chat key opens the input; submitting sends the line, a blank one is dropped.
        UIManager.Instance.GetElement<UI_ChatInput>().Chat();
        chat.inputField.text = "hello all";
        chat.inputField.OnSubmit(null);
        Assert.False(chat.IsOpened);
        chat.Chat();
        chat.inputField.text = "   ";
        chat.inputField.OnSubmit(null);

        Assert.Equal(new[] { "HOST : hello all" }, Lines(log));
    }

    // Enter pressed on the keyboard while the chat is open: the UI module submits the focused input, which sends the line.
    [Fact]
    public void EnterOnTheOpenChatSendsTheLine()
    {
        PlayerSpawner host = Host();
        UI_HUDLogViewer log = LogViewer();
        UI_ChatInput chat = Chat(host, log);
        var enter = (UnityEngine.InputSystem.Controls.ButtonControl)PlayerInputController.Instance.uiInputModule.submit.action.controls.Single();

        chat.Chat();
        chat.inputField.text = "hello all";
        enter.SetPressed(true);
        EngineLoop.Step();
        EngineLoop.Step();
        enter.SetPressed(false);
        EngineLoop.Step();

        Assert.False(chat.IsOpened);
        Assert.Equal(new[] { "HOST : hello all" }, Lines(log));
    }

    // Log lines fade out a while after they come, but stay shown while the chat is open.
    [Fact]
    public void OpenChatKeepsTheLogShown()
    {
        PlayerSpawner host = Host();
        UI_HUDLogViewer log = LogViewer();
        UI_ChatInput chat = Chat(host, log);
        GameLogWriter.Instance.WriteLog("a line", Color.white);
        TMPro.TextMeshProUGUI line = log.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single();
        void Wait(float seconds) { for (float t = 0; t < seconds; t += 0.1f) EngineLoop.Step(0.1f); }

        Wait(log.lineShowTime + 2f / log.lineFadeSpeed);
        Assert.Equal(0f, line.color.a);
        UIManager.Instance.GetElement<UI_ChatInput>().Chat();
        Assert.Equal(1f, line.color.a);
        Wait(log.lineShowTime + 2f / log.lineFadeSpeed);
        Assert.Equal(1f, line.color.a);
        chat.inputField.OnSubmit(null);
        Wait(log.lineShowTime + 2f / log.lineFadeSpeed);
        Assert.Equal(0f, line.color.a);
    }

    [Fact]
    public void GameIsOverWhenTheLastLivingPlayerLeaves()
    {
        PlayerSpawner host = Host();
        var label = UIManager.Instance.GetElement<UI_GameOverLabel>();
        int gameOvers = 0;
        host.OnGameOverServerside += () => gameOvers++;
        NetworkConnectionToClient client = Remote(7);
        SendVersion(client, Application.version);
        NetworkManager.singleton.OnServerAddPlayer(client);
        Assert.Equal(1, client.identity.GetComponent<PlayerSpawner>().currentPlayerIdx);
        // The guest's player is not the host's to steer.
        Assert.Same(host.GetComponent<NetworkPlayer>(), NetworkPlayer.Self);
        Assert.Same(host.gameObject, UIManager.Instance.ConnectedPlayerObject);
        Assert.False(client.identity.isLocalPlayer || client.identity.GetComponent<PlayerSpawner>().isOwned);

        // The host falls while the guest still stands: the run goes on.
        host.PlayerAvatar.ForceDie();
        Assert.True(host.PlayerAvatar.IsDead);
        Assert.Equal(0, gameOvers);
        Assert.False(label.IsOpened);

        client.Disconnect();
        Assert.Equal(1, gameOvers);
        Assert.True(label.IsOpened);
    }

    [Fact]
    public void LobbyCreatedFromThePanelCarriesTheHostsGame()
    {
        Environment.SetEnvironmentVariable("SteamAppId", "480"); // Steam is up
        PlayerSpawner host = Host();
        var steam = new GameObject("SteamManager");
        steam.SetActive(false);
        steam.AddComponent<SingletonObject>().singletonGUID = "SteamManager";
        LobbyManager lobbies = steam.AddComponent<LobbyManager>();
        steam.SetActive(true);
        var box = UIManager.Instance.GetElement<UI_MessageBox_YesNo>();
        GameObject icon = EngineLoop.CreatePrefab("MemberIcon", typeof(RectTransform), typeof(UI_MultiplayerUserIcon));
        var iconParts = icon.GetComponent<UI_MultiplayerUserIcon>();
        (iconParts.userNameText, iconParts.hostImage, iconParts.faceImage) = (Text<TMPro.TextMeshProUGUI>(icon, "Name"), Text<UnityEngine.UI.Image>(icon, "Host"), Text<UnityEngine.UI.RawImage>(icon, "Face"));
        iconParts.kickButton = Child(icon, "Kick");
        var panel = Panel<UI_MultiplayerPanel>(p =>
        {
            p.hasControl = true;
            (p.searchLobbyGroup, p.createLobbyGroup, p.enteredLobbyGroup, p.roomCodeHideObj) = (Child(p.gameObject, "Search"), Child(p.gameObject, "Create"), Child(p.gameObject, "Entered"), Child(p.gameObject, "Hide"));
            (p.versionText, p.roomCodeText, p.roomNameText) = (Text<TMPro.TextMeshProUGUI>(p.gameObject, "Version"), Text<TMPro.TextMeshProUGUI>(p.gameObject, "Code"), Text<TMPro.TextMeshProUGUI>(p.gameObject, "Room"));
            p.enterMultiZoneButton = Text<UnityEngine.UI.Button>(p.gameObject, "MultiZone");
            p.lobbyNameInput = Text<TMPro.TMP_InputField>(p.gameObject, "LobbyName");
            (p.privacyBox, p.memberBox) = (Text<UI_HorizontalSelectionBox>(p.gameObject, "Privacy"), Text<UI_HorizontalSelectionBox>(p.gameObject, "Members"));
            p.contentRoot = p.lobbyListZone = p.transform;
            p.memberPrefab = icon;
        });
        panel.Connect(host.gameObject);
        // Out of a run the players meet on the town's shared floor.
        DungeonManager.Instance.generatedFloors["MultiZone"] = new FloorData { guid = "MultiZone", name = "MultiZone" };

        // Opening searches: no lobby of another host can be seen.
        UIManager.Instance.GetElement<UI_MultiplayerPanel>().Open();
        Assert.Empty(panel.lobbyElements);
        panel.OnCreateButton();
        panel.OnConfirmCreateButton();
        box.yesButton.OnSubmit(null);

        LobbyData lobby = lobbies.Lobby;
        Assert.True(lobby.IsValid && lobby.IsOwner);
        Assert.Equal(UserData.Me.Name + "'s World", lobby.Name);
        Assert.Equal(Application.version, lobby.GameVersion);
        Assert.Equal(Steamworks.ELobbyType.k_ELobbyTypeFriendsOnly, lobby.Type);
        Assert.Equal(2, lobby.MaxMembers);
        Assert.Equal(UserData.Me.id, lobby.GameServer.id);
        Assert.Equal(RaceDatabase.FindById(DungeonManager.Instance.raceId).actualChapterNum.ToString(), lobby["Chapter"]);
        Assert.Equal(lobby.SteamId.m_SteamID, DungeonManager.Instance.lobbyCreatedSteamId);
        Assert.True(panel.enteredLobbyGroup.activeSelf);
        // The room code a friend types finds this lobby.
        panel.CopyRoomCode();
        Assert.Equal(lobby, LobbyData.Get(GUIUtility.systemCopyBuffer));
    }
}
