/*
 * Lists the members of the current Steam lobby as profile icons. Start finds the lobby manager on
 * the SteamManager singleton and subscribes to its lobby events, and OnDestroy removes the same
 * listeners. Creating or entering a lobby shows the panel, and leaving it clears and hides the
 * panel. Every join or leave destroys all icons and creates them again from the lobby's member
 * list.
 */
using System.Collections.Generic;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using UnityEngine;

public class UI_SteamListInAppUI : MonoBehaviour
{
    public UI_MultiplayerUserIcon prefab;
    public GameObject membersPanelImage;
    public RectTransform contentZone;

    private LobbyManager networkLobby;

    /// <summary>
    /// Maps each member to its icon; Dictionary.Add throws if the same user is added twice before
    /// the map is cleared.
    /// </summary>
    private Dictionary<UserData, UI_MultiplayerUserIcon> memberToUiMapping =
        new Dictionary<UserData, UI_MultiplayerUserIcon>();

    void Start()
    {
        // When the object or the component is missing, no listeners are added and the panel never
        // updates.
        var go = SingletonObject.Find("SteamManager");
        if (go && go.TryGetComponent(out networkLobby))
        {
            networkLobby.evtCreated.AddListener(HandleCreated);
            networkLobby.evtEnterSuccess.AddListener(HandleEnter);
            networkLobby.evtLeave.AddListener(HandleLeave);
            networkLobby.evtUserJoined.AddListener(HandleUserJoined);
            networkLobby.evtUserLeft.AddListener(HandleUserLeft);
        }
    }

    void OnDestroy()
    {
        if (networkLobby)
        {
            networkLobby.evtCreated.RemoveListener(HandleCreated);
            networkLobby.evtEnterSuccess.RemoveListener(HandleEnter);
            networkLobby.evtLeave.RemoveListener(HandleLeave);
            networkLobby.evtUserJoined.RemoveListener(HandleUserJoined);
            networkLobby.evtUserLeft.RemoveListener(HandleUserLeft);
        }
    }

    void HandleCreated(LobbyData lobby)
    {
        membersPanelImage.gameObject.SetActive(true);
        UpdateUserMembers(lobby);
    }

    private void HandleUserLeft(UserLobbyLeaveData arg0)
    {
        UpdateUserMembers(networkLobby.Lobby);
    }

    void HandleLeave()
    {
        ClearUserMembers();
        membersPanelImage.gameObject.SetActive(false);
    }

    void HandleEnter(LobbyData lobby)
    {
        membersPanelImage.gameObject.SetActive(true);
        UpdateUserMembers(lobby);
    }

    void HandleUserJoined(UserData obj)
    {
        // A join reported without a current lobby only clears the icons.
        if (!networkLobby.HasLobby)
        {
            ClearUserMembers();
        }
        else
            UpdateUserMembers(networkLobby.Lobby);
    }

    void ClearUserMembers()
    {
        foreach (var kvp in memberToUiMapping)
        {
            if (kvp.Value)
                Destroy(kvp.Value.gameObject);
        }

        memberToUiMapping.Clear();
    }

    void UpdateUserMembers(LobbyData lobby)
    {
        // The old icons are cleared first, so a full rebuild never leaves stale members.
        ClearUserMembers();

        foreach (LobbyMemberData member in lobby.Members)
        {
            CreateMemberIcon(member.user);
        }
    }

    void CreateMemberIcon(UserData data)
    {
        var inst = Instantiate(prefab, contentZone);
        inst.gameObject.SetActive(true);
        inst.GetComponent<FriendProfile>().UserData = data;
        memberToUiMapping.Add(data, inst);
    }
}
