/*
 * Shows one lobby search result with its name, member count and chapter, and passes a click on to
 * the multiplayer panel to join it. SetLobby must run before OnClick.
 */
using HeathenEngineering.SteamworksIntegration;
using Steamworks;
using TMPro;
using UnityEngine;

public class UI_MultiplayerLobbyElement : MonoBehaviour
{
    public TextMeshProUGUI lobbyNameText;
    public TextMeshProUGUI lobbyMemberText;
    public TextMeshProUGUI chapterText;
    private LobbyData lobby = null;
    public UI_MultiplayerPanel multiplayerPanel;

    public void SetLobby(LobbyData lobby, UI_MultiplayerPanel panel)
    {
        this.lobby = lobby;
        lobbyNameText.text = lobby.Name;
        // For example, "3 / 4".
        lobbyMemberText.text = $"{lobby.MemberCount} / {lobby.MaxMembers}";
        multiplayerPanel = panel;
        // Read from the lobby's "Chapter" metadata key.
        chapterText.text = lobby["Chapter"];
    }
    
    public void OnClick()
    {
        multiplayerPanel.OnJoinButton(lobby);
    }
}
