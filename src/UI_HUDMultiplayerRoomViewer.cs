/*
 * Shows the current multiplayer lobby's name, host and chapter in a text box, and closes the
 * element when the player leaves the lobby. Connect ties the element to the player's dungeon flag,
 * which fades the canvas group out inside a dungeon. It also ties the element to the lobby manager
 * on the "SteamManager" object, whose enter, create, data-update and leave events refresh, open or
 * close the view. UpdateRoomName stores the lobby values in the three public strings, which the
 * language-change handler reuses to rebuild the text with fresh labels while the object is active.
 * Disconnect and OnDestroy both remove the lobby listeners and null the reference, so whichever
 * runs first does the cleanup.
 */
using TMPro;
using UnityEngine;

public class UI_HUDMultiplayerRoomViewer : MonoBehaviour, IUIBase, IUIPlayerSettable
{
    #region Fields

    /// <summary>
    /// Label keys for the three info lines; each one is formatted into the text through its string
    /// conversion.
    /// </summary>
    public LocalizedString roomNameString = "UI_HUDMultiplayer_RoomName";
    public LocalizedString roomHostString = "UI_HUDMultiplayer_RoomHost";
    public LocalizedString roomChapterString = "UI_HUDMultiplayer_RoomChapter";

    /// <summary>
    /// Last values read from the lobby, kept so a language change can rebuild the text without
    /// querying the lobby.
    /// </summary>
    public string roomName = "";
    public string roomHost = "";
    public string roomChapter = "";

    HeathenEngineering.SteamworksIntegration.LobbyManager networkLobby;
    public TextMeshProUGUI infoText;
    PlayerAvatar playerAvatar;
    public CanvasGroup canvasGroup;
    #endregion

    #region Game Events

    /// <summary>
    /// The open state is the object's own active flag, so a hidden parent does not make this false.
    /// </summary>
    public bool IsOpened => gameObject.activeSelf;

    public bool CanBeSearchedByTypeHash => true;

    public void SetRoot(UIRoot parent)
    {

    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called on Unity's event bus of gameobject is activated.
    /// </summary>
    private void OnEnable()
    {
        // Subscribed only while active, so a language change during inactivity shows up only after
        // the next UpdateRoomName.
        LocalizationManager.Instance.OnLanguageChanged += HandleLanguageChanged;
    }

    /// <summary>
    /// Called on Unity's event bus of gameobject is deactivated.
    /// </summary>
    private void OnDisable()
    {
        LocalizationManager.Instance.OnLanguageChanged -= HandleLanguageChanged;
    }

    private void HandleLanguageChanged(string language)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"{roomNameString}: {roomName}");
        sb.AppendLine($"{roomHostString}: {roomHost}");
        sb.AppendLine($"{roomChapterString}: {roomChapter}");

        // TrimEnd drops the newline that AppendLine leaves after the chapter line.
        infoText.text = sb.ToString().TrimEnd();
    }

    private void OnDestroy()
    {
        if (networkLobby != null)
        {
            networkLobby.evtEnterSuccess.RemoveListener(HandleEnterSuccess);
            networkLobby.evtCreated.RemoveListener(HandleCreate);
            networkLobby.evtDataUpdated.RemoveListener(HandleDataUpdated);
            networkLobby.evtLeave.RemoveListener(HandleLeave);
            networkLobby = null;
        }
    }

    /// <summary>
    /// Cache player-related data and callback stuff needed to setup this UI.
    /// </summary>
    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
        playerAvatar.OnChangedIsInDungeonClientside += HandleIsInDungeonChanged;

        // Applies the current flag immediately so the alpha is correct before any change is
        // reported.
        HandleIsInDungeonChanged(playerAvatar.isInDungeon);

        GameObject steamManager = SingletonObject.Find("SteamManager");
        // On failure, TryGetComponent sets networkLobby to null, so the later checks handle a
        // missing component.
        if (steamManager && steamManager.TryGetComponent(out networkLobby))
        {
            networkLobby.evtEnterSuccess.AddListener(HandleEnterSuccess);
            networkLobby.evtCreated.AddListener(HandleCreate);
            networkLobby.evtDataUpdated.AddListener(HandleDataUpdated);
            networkLobby.evtLeave.AddListener(HandleLeave);
        }

        // Fills in the info when the player is already in a lobby as Connect runs, because no
        // enter event reaches these new listeners for it.
        if (networkLobby && networkLobby.HasLobby)
        {
            HandleEnterSuccess(networkLobby.Lobby);
        }
    }

    /// <summary>
    /// Clear any player-related data and callback stuff as though nothing was ever setup with Connect in the first place.
    /// </summary>
    public void Disconnect()
    {
        playerAvatar.OnChangedIsInDungeonClientside -= HandleIsInDungeonChanged;
        playerAvatar = null;

        if (networkLobby != null)
        {
            networkLobby.evtEnterSuccess.RemoveListener(HandleEnterSuccess);
            networkLobby.evtCreated.RemoveListener(HandleCreate);
            networkLobby.evtDataUpdated.RemoveListener(HandleDataUpdated);
            networkLobby.evtLeave.RemoveListener(HandleLeave);
            networkLobby = null;
        }
    }

    private void HandleIsInDungeonChanged(int isInDungeon)
    {
        // A value of 0 means outside a dungeon, and the viewer is fully visible. Any other value
        // hides it by alpha only, so the object stays active and keeps its listeners.
        if (isInDungeon == 0)
            canvasGroup.alpha = 1f;
        else
            canvasGroup.alpha = 0f;
    }

    private void HandleCreate(HeathenEngineering.SteamworksIntegration.LobbyData arg0)
    {
        UpdateRoomName(arg0);
        Open();
    }

    private void HandleEnterSuccess(HeathenEngineering.SteamworksIntegration.LobbyData arg0)
    {
        UpdateRoomName(arg0);
        Open();
    }

    private void HandleDataUpdated(HeathenEngineering.SteamworksIntegration.LobbyDataUpdateEventData data)
    {
        // Updates for any lobby other than the current one are ignored.
        if (data.lobby == networkLobby.Lobby)
        {
            UpdateRoomName(data.lobby);
        }
    }

    private void HandleLeave()
    {
        Close();
    }

    private void UpdateRoomName(HeathenEngineering.SteamworksIntegration.LobbyData lobby)
    {
        roomName = lobby.Name;
        roomHost = lobby.Owner.user.Nickname;
        // Reads the "Chapter" metadata key from the lobby.
        roomChapter = lobby["Chapter"];

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"{roomNameString}: {roomName}");
        sb.AppendLine($"{roomHostString}: {roomHost}");
        sb.AppendLine($"{roomChapterString}: {roomChapter}");

        infoText.text = sb.ToString().TrimEnd();
    }

    #endregion
}
