using Mirror;
using UnityEngine;

/// <summary>
/// Joining another player's game from a Steam lobby or invitation. While
/// waitForExternalConnect is set the loading screen stays up and a disconnect does not send the
/// player to the title scene.
/// </summary>
public static class SteamInvitation
{
    public static bool waitForExternalConnect;

    /// <summary>Leaves the current session and connects as a client to the host with this Steam ID.</summary>
    public static void ConnectToOtherHost(string hostSteamId)
    {
        NetworkManager manager = NetworkManager.singleton;
        if (manager == null || string.IsNullOrEmpty(hostSteamId))
        {
            Debug.LogWarning("ConnectToOtherHost : 연결할 호스트가 없음");
            return;
        }

        Debug.Log("외부 호스트에 연결 : " + hostSteamId);
        waitForExternalConnect = true;
        // A leave of one's own: the network manager keeps the UI and the lobby just entered.
        (manager as BratavexNetworkManager).requestSelfLeave = true;
        if (NetworkServer.active)
        {
            manager.StopHost();
        }
        else if (NetworkClient.active)
        {
            manager.StopClient();
        }
        manager.networkAddress = hostSteamId;
        manager.StartClient();
        // The guard only has to cover leaving the old session; the new connection reports
        // through the network manager.
        waitForExternalConnect = false;
    }
}
