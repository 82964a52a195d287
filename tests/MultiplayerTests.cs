using System.IO;
using System.Linq;
using System.Reflection;
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using UnityEngine;
using Xunit;

// Multiplayer as the host runs it: the first scene (FirstSceneTest) started as host, its own player let in by the
// game's authenticator; a remote client's version message delivered to the authenticator as the stand-in delivers
// messages; chat and the HUD's game log; game over when the last living player leaves; the Steam lobby of the panel,
// a friend's lobby joined by its code; the party HUD; late joiners while the run is in the dungeon.
public class MultiplayerTests : FirstSceneTest
{
    readonly string oldSteamApp = Environment.GetEnvironmentVariable("SteamAppId");

    public MultiplayerTests()
    {
        BratavexNetworkAuthenticator.allowConnection = true;
        BratavexNetworkAuthenticator.AccessDeny_InDungeon = false;
    }

    public override void Dispose()
    {
        BratavexNetworkAuthenticator.allowConnection = true;
        BratavexNetworkAuthenticator.AccessDeny_InDungeon = false;
        Application.streamingAssetsPath = null;
        Environment.SetEnvironmentVariable("SteamAppId", oldSteamApp);
        base.Dispose();
    }

    /// <summary>The first scene started as host (FirstSceneTest): the host's player on its first floor.</summary>
    static PlayerSpawner Host() => StartOnFirstFloor().GetComponent<PlayerSpawner>();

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

    /// <summary>A guest's client let in as the stand-in joins one: its connection, its version message, its player.</summary>
    static PlayerSpawner Guest(int id)
    {
        NetworkConnectionToClient client = Remote(id);
        SendVersion(client, Application.version);
        NetworkManager.singleton.OnServerAddPlayer(client);
        return client.identity.GetComponent<PlayerSpawner>();
    }

    /// <summary>The HUD's game log: the lines it spawns are its text children.</summary>
    static UI_HUDLogViewer LogViewer()
    {
        return Element<UI_HUDLogViewer>();
    }

    /// <summary>The first scene's chat input, over the HUD log.</summary>
    static UI_ChatInput Chat(UI_HUDLogViewer log)
    {
        var chat = Element<UI_ChatInput>();
        Assert.Same(log, chat.logViewer);
        return chat;
    }

    static string[] Lines(UI_HUDLogViewer viewer)
    {
        return viewer.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToArray();
    }

    /// <summary>A click on a panel's button, by its path below the panel.</summary>
    static void Click(Component panel, string button)
    {
        panel.transform.Find(button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }

    [Fact]
    public void ClientOfAnotherVersionIsRefusedWithTheHostsMessage()
    {
        Host();
        // The game's text for the host's refusal notice, in the language files the localization reads (read again).
        Application.streamingAssetsPath = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "StreamingAssets");
        Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "Localization"));
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Localization", "en-US.json"),
            "{ \"UI_Multiplayer_Error_DenyClient_DifferentVersion\": \"Refused a client of version {CLIENT_VERSION} (this is {MY_VERSION})\" }");
        LocalizationManager.Instance.Initialize();
        UI_HUDLogViewer log = LogViewer();
        int seen = Lines(log).Length; // the host's own join
        NetworkConnectionToClient client = Remote(7);

        SendVersion(client, "0.9.9");

        Assert.False(client.isAuthenticated);
        string message = Assert.Single(Lines(log).Skip(seen));
        Assert.Equal($"Refused a client of version 0.9.9 (this is {Application.version})", message);
        // The refusal reaches the client first; the connection is dropped a second later.
        Assert.True(NetworkServer.connections.ContainsKey(7));
        Step(70);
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
        Step(70);

        Assert.Equal(accepted, client.isAuthenticated);
        Assert.Equal(accepted, NetworkServer.connections.ContainsKey(7));
    }

    [Fact]
    public void ChatMessageReachesTheHostsLog()
    {
        Host();
        UI_HUDLogViewer log = LogViewer();
        UI_ChatInput chat = Chat(log);
        int seen = Lines(log).Length;

        // The chat key opens the input; submitting sends the line, a blank one is dropped.
        Element<UI_ChatInput>().Chat();
        chat.inputField.text = "hello all";
        chat.inputField.OnSubmit(null);
        Assert.False(chat.IsOpened);
        chat.Chat();
        chat.inputField.text = "   ";
        chat.inputField.OnSubmit(null);

        Assert.Equal(new[] { "HOST : hello all" }, Lines(log).Skip(seen));
    }

    // T opens the chat, Enter on the keyboard submits the line typed (the UI module submits the focused input): it shows
    // in the HUD log, and so does a line a joined guest sends.
    [Fact]
    public void ChatKeyAndEnterShowTheLineInTheLogAndAGuestsToo()
    {
        Host();
        UI_HUDLogViewer log = LogViewer();
        UI_ChatInput chat = Chat(log);
        int seen = Lines(log).Length;

        Tap("Chat");
        Assert.True(chat.IsOpened);
        chat.inputField.text = "hello all";
        TapUI("Submit");
        Assert.False(chat.IsOpened);
        PlayerSpawner guest = Guest(7);
        guest.PlayerAvatar.SetPlayerName("GUEST");
        DungeonManager.Instance.Chat(guest.PlayerAvatar, guest.PlayerAvatar.Name, "hi host");

        Assert.Equal(new[] { "HOST : hello all", "GUEST : hi host" }, Lines(log).Skip(seen));
        Assert.Empty(Exceptions);
    }

    // Log lines fade out a while after they come, but stay shown while the chat is open.
    [Fact]
    public void OpenChatKeepsTheLogShown()
    {
        Host();
        UI_HUDLogViewer log = LogViewer();
        UI_ChatInput chat = Chat(log);
        GameLogWriter.Instance.WriteLog("a line", Color.white);
        TMPro.TextMeshProUGUI line = log.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Last();
        void Wait(float seconds) { for (float t = 0; t < seconds; t += 0.1f) EngineLoop.Step(0.1f); }

        Wait(log.lineShowTime + 2f / log.lineFadeSpeed);
        Assert.Equal(0f, line.color.a);
        Element<UI_ChatInput>().Chat();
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
        var label = Element<UI_GameOverLabel>();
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

    static LobbyManager Lobbies() => SingletonObject.Find("SteamManager").GetComponent<LobbyManager>();

    // The panel opens on the search (no other host's lobby can be seen), makes a lobby that carries the host's game and
    // moves the host to the shared floor; a guest who joined the game and entered the lobby is listed; leaving asks
    // first, then puts the guest out of the lobby and the game and leaves the lobby.
    [Fact]
    public void MultiplayerPanelMakesALobbyListsTheJoinedGuestAndLeaves()
    {
        Environment.SetEnvironmentVariable("SteamAppId", "480"); // Steam is up
        PlayerSpawner host = Host();
        LobbyManager lobbies = Lobbies();
        var box = Element<UI_MessageBox_YesNo>();
        var panel = Element<UI_MultiplayerPanel>();

        panel.Open();
        Assert.Empty(panel.lobbyElements);
        Click(panel, "SearchLobby/CreateButton");
        Click(panel, "CreateLobby/ConfirmButton");
        box.yesButton.onClick.Invoke();

        LobbyData lobby = lobbies.Lobby;
        Assert.True(lobby.IsValid && lobby.IsOwner);
        Assert.Equal(UserData.Me.Name + "'s World", lobby.Name);
        Assert.Equal(Application.version, lobby.GameVersion);
        Assert.Equal(Steamworks.ELobbyType.k_ELobbyTypeFriendsOnly, lobby.Type);
        Assert.Equal(2, lobby.MaxMembers);
        Assert.Equal(UserData.Me.id, lobby.GameServer.id);
        Assert.Equal("0", lobby["Chapter"]); // the prologue: anyone may join
        Assert.Equal(lobby.SteamId.m_SteamID, DungeonManager.Instance.lobbyCreatedSteamId);
        Assert.True(panel.enteredLobbyGroup.activeSelf);
        // The room code a friend types finds this lobby.
        Click(panel, "EnteredLobby/CopyRoomCodeButton");
        Assert.Equal(lobby, LobbyData.Get(GUIUtility.systemCopyBuffer));
        Step(120);
        Assert.Equal(DungeonManager.Instance.FindFloorByName("MultiZone").guid, DungeonManager.Instance.eachPlayersPosition[host.netId]);

        Guest(7);
        UserData guest = UserData.Get(UserData.Me.SteamId + 1);
        lobby.OtherUserJoins(guest);
        panel.Open(); // the move closed it
        string[] Members() => panel.contentRoot.GetComponentsInChildren<UI_MultiplayerUserIcon>().Select(i => i.userNameText.text).ToArray();
        Assert.Equal(new[] { UserData.Me.Name, guest.Name }, Members());

        Click(panel, "EnteredLobby/LeaveButton");
        box.yesButton.onClick.Invoke();
        Step();
        Assert.False(lobbies.HasLobby);
        Assert.False(lobby.IsValid);
        Assert.False(NetworkServer.connections.ContainsKey(7));
        Assert.Empty(Members());
        Assert.True(panel.searchLobbyGroup.activeSelf);
        Assert.Empty(Exceptions);
    }

    // E at the town's boards opens the workshop and lobby panels. The lobby panel's listen toggle, off, refuses a joiner;
    // on, makes a lobby and lets a guest in; off again, leaves the lobby. During a run with the guest, the pause panel's
    // multiplayer button opens the lobby panel, which makes the host's lobby, and its hard mode button the hard mode's info.
    [Fact]
    public void TheTownsBoardsAndThePausePanelOpenTheLobbyPanelWhoseToggleListens()
    {
        Environment.SetEnvironmentVariable("SteamAppId", "480");
        PlayerSpawner host = Host();
        void EAt<T>() where T : UIBase
        {
            host.PlayerAvatar.transform.position = UnityEngine.Object.FindObjectOfType<PanelOpener<T>>().transform.position + Vector3.left;
            Step(2);
            Interact();
            Assert.True(Element<T>().IsOpened);
        }
        EAt<UI_SteamWorkshopPanel>();
        TapUI("Cancel");
        EAt<UI_MultiplayerPanel>();
        var panel = Element<UI_MultiplayerPanel>();
        Assert.True(panel.enterMultiZoneButton.gameObject.activeSelf);

        var listen = panel.GetComponentInChildren<UnityEngine.UI.Toggle>();
        void Flip() => listen.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Flip();
        NetworkConnectionToClient refused = Remote(8);
        SendVersion(refused, Application.version);
        Assert.False(refused.isAuthenticated);
        Flip();
        Assert.True(Lobbies().HasLobby);
        Guest(7);
        Assert.True(NetworkServer.connections[7].isAuthenticated);
        Flip();
        Assert.False(Lobbies().HasLobby);
        TapUI("Cancel");

        SwitchManager.SetDestinySwitch("EnableTowntreePortal", true);
        host.PlayerAvatar.CmdSetDungeonEnvironment("IsInDungeon", 1);
        TapUI("Cancel");
        var pause = Element<UI_PausePanel>();
        Assert.True(pause.IsOpened && pause.multiplayerButton.activeSelf);
        Click(pause, "MultiplayerButton");
        Assert.True(panel.IsOpened);
        Assert.True(Lobbies().Lobby.IsOwner);
        Click(pause, "HardModeInfoButton");
        Assert.True(Element<UI_HardModeInfoPanel>().IsOpened);
        Assert.Empty(Exceptions);
    }

    /// <summary>A friend's lobby of that version and chapter, its room code typed into the panel's join box.</summary>
    static LobbyData JoinFriendsLobby(UserData friend, string version, string chapter)
    {
        LobbyData friendsLobby = LobbyData.OtherUsersLobby(friend, l => (l.Name, l.GameVersion, l["Chapter"]) = ("Friend's World", version, chapter));
        var panel = Element<UI_MultiplayerPanel>();
        var code = Element<UI_MessageBox_InputYesNo>();
        panel.Open();
        Click(panel, "SearchLobby/JoinButton");
        code.input.text = friendsLobby.ToString();
        code.yesButton.onClick.Invoke();
        Step(); // the lobby's data has come: the panel joins
        return friendsLobby;
    }

    // A friend's lobby entered by its room code: joining it stops the host's own game as a leave of one's own, so the
    // lobby just entered is kept and no "host disconnected" shows; the game connects to the friend's host.
    [Fact]
    public void JoiningAFriendsLobbyByItsCodeStaysJoined()
    {
        Environment.SetEnvironmentVariable("SteamAppId", "480");
        Host();
        UserData friend = UserData.Get(UserData.Me.SteamId + 1);

        LobbyData friendsLobby = JoinFriendsLobby(friend, Application.version, "0");

        Assert.Equal(friendsLobby, Lobbies().Lobby);
        Assert.Equal(new[] { friend, UserData.Me }, friendsLobby.Members.Select(m => m.user));
        Assert.False(NetworkServer.active);
        Assert.Equal(friend.id.ToString(), NetworkManager.singleton.networkAddress);
        Assert.False(Element<UI_MessageBox_Yes>().IsOpened);
        Assert.Empty(Exceptions);
    }

    // A lobby of another version, or of a chapter past a fresh save's progress (the first chapter's), is not joined:
    // the player stays in their own game with a message.
    [Theory]
    [InlineData("0.9.9", "0")]
    [InlineData(null, "1")]
    [InlineData(null, "ERR")]
    public void FriendsLobbyOfAnotherVersionOrALaterChapterIsNotJoined(string version, string chapter)
    {
        Environment.SetEnvironmentVariable("SteamAppId", "480");
        Host();

        JoinFriendsLobby(UserData.Get(UserData.Me.SteamId + 1), version ?? Application.version, chapter);

        Assert.False(Lobbies().HasLobby);
        Assert.True(NetworkServer.active);
        Assert.True(Element<UI_SystemMessage>().IsOpened);
        Assert.Empty(Exceptions);
    }

    // While the host's run is in the dungeon a late joiner is refused and give up is offered; once the run is back in
    // town (it restarts there), joiners are let in again.
    [Fact]
    public void ClientIsRefusedWhileTheHostsRunIsInTheDungeon()
    {
        PlayerSpawner host = Host();
        void Wait() => Step(90);
        // The dungeon's way in sets the run's environment, as its conversation node does.
        host.PlayerAvatar.CmdSetDungeonEnvironment("IsInDungeon", 1);
        NetworkConnectionToClient late = Remote(7);
        SendVersion(late, Application.version);
        Wait();
        Assert.False(late.isAuthenticated);
        Assert.False(NetworkServer.connections.ContainsKey(7));
        var pause = Element<UI_PausePanel>();
        pause.Open();
        Assert.True(pause.giveupButton.activeSelf);
        pause.Close();

        (NetworkManager.singleton as BratavexNetworkManager).RestartGame();
        Wait();
        NetworkConnectionToClient guest = Remote(8);
        SendVersion(guest, Application.version);
        Assert.True(guest.isAuthenticated);
        Assert.Empty(Exceptions);
    }

    // A guest who joined shows on the host's party HUD (its bar moved there within the HUD's scan); a click on the bar
    // opens the guest's character panel.
    [Fact]
    public void JoinedGuestsBarShowsOnThePartyHUDAndOpensItsCharacterPanel()
    {
        PlayerSpawner host = Host();
        PlayerSpawner guest = Guest(7);
        guest.PlayerAvatar.SetPlayerName("GUEST");
        var party = Element<UI_MultiplayerHUD>();
        Step(5 * 60);

        Assert.Same(party.contentsZone, guest.HPBarObject.transform.parent);
        Assert.True(guest.HPBarObject.gameObject.activeInHierarchy);
        Assert.NotSame(party.contentsZone, host.HPBarObject.transform.parent);
        guest.HPBarObject.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        var panel = Element<UI_OtherCharacterPanel>();
        Assert.True(panel.IsOpened);
        Assert.Equal("GUEST", panel.characterNameText.text);
        Assert.Equal(guest.PlayerAvatar.Inventory.CurrentInventoryStorage, panel.inventoryZone.childCount);
        Assert.Empty(Exceptions);
    }
}
