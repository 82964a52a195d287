/*
 * Shows an HP bar in contentsZone for every other lobby member. Lobby events from the LobbyManager
 * on the SteamManager object create a placeholder ("fake") bar per member, keyed by Steam ID. Each
 * time the timer fires, Update moves spawned players' real HP bars into contentsZone and hides the
 * placeholder of any member who has one. It then re-shows the placeholders of members without a
 * real bar. Update does nothing until Connect sets the local player's spawner, and Disconnect
 * unhooks the listeners and destroys the placeholders.
 */
using System.Collections.Generic;
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class UI_MultiplayerHUD : UIBase, IUIPlayerSettable
{
    /// <summary>
    /// Nicknames by Steam ID, written in LoadSteamUser and read when refreshing real bars; leaving
    /// members keep their entry until Disconnect clears the whole map.
    /// </summary>
    public Dictionary<ulong, string> avatarNicknames = new();
    public RectTransform contentsZone;

    private LobbyManager networkLobby;
    private Timer rematchUserTimer = new Timer(4f);
    /// <summary>
    /// Counts timer firings, so profile and avatar refreshes run only on even ticks, half as often
    /// as the reparent and hide pass.
    /// </summary>
    private int timerTick;
    private PlayerSpawner mySpawner;
    /// <summary>
    /// Placeholder bars by Steam ID, used for members whose spawned player has no bar in
    /// contentsZone yet.
    /// </summary>
    private Dictionary<ulong, UI_MultiplayerHPBar_Steam> fakeHPBars = new();
    /// <summary>
    /// Rebuilt on every pass: the Steam IDs whose placeholder was hidden because a real bar exists
    /// for them.
    /// </summary>
    private HashSet<ulong> steamIDList = new();
    public UI_MultiplayerHPBar_Steam hpBarPrefab;

    private void Update()
    {
        // Unset until Connect runs and set back to null by Disconnect, which stops all refreshing.
        if (!mySpawner)
            return;

        if (rematchUserTimer.Update(Time.deltaTime))
        {
            timerTick++;
            steamIDList.Clear();

            foreach (var spawner in PlayerSpawner.MultiplayerList)
            {
                // The local player and spawners without a bar get nothing here.
                if (spawner == mySpawner || !spawner || !spawner.HPBarObject)
                    continue;

                // Move the HP bar to the contents zone if it has another parent
                if (spawner.HPBarObject && spawner.HPBarObject.transform.parent != contentsZone)
                {
                    spawner.HPBarObject.transform.SetParent(contentsZone);
                    // SetParent keeps the world scale by default, which changes the local scale,
                    // so the bar is reset to its normal size inside the zone.
                    spawner.HPBarObject.transform.localScale = Vector3.one;
                    spawner.HPBarObject.gameObject.SetActive(true);
                    if (spawner.WorldUserName)
                        spawner.WorldUserName.gameObject.SetActive(true);
                }

                // Disable fake bar corresponding to player's Steam ID
                if (fakeHPBars.TryGetValue(spawner.steamID, out var fakeHPBar))
                {
                    if (fakeHPBar.gameObject.activeSelf)
                        fakeHPBar.gameObject.SetActive(false);

                    steamIDList.Add(spawner.steamID);
                }

                // With ticks 1, 2, 3, 4, the names and avatars are refreshed only on ticks 2 and
                // 4.
                if (timerTick % 2 == 0)
                {
                    // update HP bar
                    spawner.HPBarObject.SetSteamProfile(avatarNicknames.GetValueOrDefault(spawner.steamID),
                        ScreenFader.Instance.avatars.GetValueOrDefault(spawner.steamID));
                    if (spawner.WorldUserName)
                        spawner.WorldUserName.text = spawner.PlayerAvatar.Name;
                }
            }

            foreach (var ID_HPBar in fakeHPBars)
            {
                // Show fake bars of users without a player bar
                if (!steamIDList.Contains(ID_HPBar.Key))
                {
                    if (ID_HPBar.Value && !ID_HPBar.Value.gameObject.activeSelf)
                        ID_HPBar.Value.gameObject.SetActive(true);
                    if (timerTick % 2 == 0)
                        ID_HPBar.Value.SetAvatar(ScreenFader.Instance.avatars.GetValueOrDefault(ID_HPBar.Key));
                }
            }
        }
    }

    public void Connect(GameObject playerObject)
    {
        mySpawner = playerObject.GetComponent<PlayerSpawner>();
        var obj = SingletonObject.Find("SteamManager");
        // Without a SteamManager no listeners are added and no placeholders are made, but Update
        // still manages the real bars.
        if (obj && obj.TryGetComponent(out networkLobby))
        {
            networkLobby.evtEnterSuccess.AddListener(this.OnEnterSuccess);
            networkLobby.evtUserJoined.AddListener(this.LoadSteamUser);
            networkLobby.evtUserLeft.AddListener(this.RemoveSteamUser);
            networkLobby.evtLeave.AddListener(this.ClearSteamUsers);
            // Members already in the lobby when Connect runs are loaded directly.
            if (networkLobby.HasLobby)
                foreach (var increment in networkLobby.Lobby.Members)
                    LoadSteamUser(increment.user);
        }
    }

    public void Disconnect()
    {
        mySpawner = null;
        if (networkLobby)
        {
            networkLobby.evtEnterSuccess.RemoveListener(this.OnEnterSuccess);
            networkLobby.evtUserJoined.RemoveListener(this.LoadSteamUser);
            networkLobby.evtUserLeft.RemoveListener(this.RemoveSteamUser);
            networkLobby.evtLeave.RemoveListener(this.ClearSteamUsers);
        }

        avatarNicknames.Clear();
        foreach (var ID_HPBar in fakeHPBars)
            if (ID_HPBar.Value)
                Destroy(ID_HPBar.Value.gameObject);
        fakeHPBars.Clear();
        networkLobby = null;
    }

    private void OnEnterSuccess(LobbyData arg0)
    {
        // LoadSteamUser overwrites dictionary entries without destroying the old bar, so clearing
        // first keeps re-entry from leaving untracked bars in the zone.
        ClearSteamUsers();

        foreach (var increment in arg0.Members)
        {
            LoadSteamUser(increment.user);
        }
    }

    private void LoadSteamUser(UserData user)
    {
        // The local user never gets a placeholder.
        if (UserData.Me.Equals(user))
            return;

        avatarNicknames[user.SteamId] = user.Nickname;
        var hp = Object.Instantiate(hpBarPrefab, contentsZone);
        hp.SetNickname(user.Nickname);
        fakeHPBars[user.SteamId] = hp;

        // check players HP Bars
        bool needToHide = false;
        foreach (var spawner in PlayerSpawner.MultiplayerList)
        {
            // A real bar already moved and active in contentsZone means the member would otherwise
            // show twice until the next timer pass.
            if (spawner && spawner != mySpawner && spawner.steamID == user.SteamId && spawner.HPBarObject &&
                spawner.HPBarObject.transform.parent == contentsZone && spawner.HPBarObject.gameObject.activeSelf)
            {
                needToHide = true;
            }
        }

        if (needToHide)
        {
            hp.gameObject.SetActive(false);
        }
    }

    private void RemoveSteamUser(UserLobbyLeaveData arg0)
    {
        // Only the bar is removed; the nickname entry stays in avatarNicknames.
        if (fakeHPBars.TryGetValue(arg0.user.SteamId, out var HPBar))
        {
            if (HPBar)
                Destroy(HPBar.gameObject);
            fakeHPBars.Remove(arg0.user.SteamId);
        }
    }

    private void ClearSteamUsers()
    {
        // Unlike Disconnect, this keeps the nicknames and listeners.
        foreach (var ID_HPBar in fakeHPBars)
            if (ID_HPBar.Value)
                Destroy(ID_HPBar.Value.gameObject);
        fakeHPBars.Clear();
    }
}
