/*
 * Binds a toggle to the static flag that allows network connections. On enable, the toggle shows
 * the flag without firing its change event.
 */
using HeathenEngineering.SteamworksIntegration;
using UnityEngine;
using UnityEngine.UI;

public class UI_MultiplayerAllowListenToggle : MonoBehaviour
{
    public Toggle toggle;

    private void OnEnable()
    {
        if(toggle)
        {
            toggle.SetIsOnWithoutNotify(BratavexNetworkAuthenticator.allowConnection);
        }
    }

    /// <summary>
    /// Creates or leaves a lobby through the LobbyManager on the "SteamManager" object. Without one
    /// it only logs a warning, and the flag is set to value in every case.
    /// </summary>
    public void SetListenState(bool value)
    {
		LobbyManager lobbyManager = null;
		GameObject steamManagerObject = SingletonObject.Find("SteamManager");
		if(steamManagerObject)
		{
			lobbyManager = steamManagerObject.GetComponent<LobbyManager>();
		}

		if(lobbyManager)
		{
			if(value)
			{
				lobbyManager.Create();
			}
			else
			{
				lobbyManager.Leave();
			}
		}
		else
		{
			Debug.LogWarning($"Steam Multiplayer용 네트워크 매니저가 아님");
		}


		BratavexNetworkAuthenticator.allowConnection = value;

		Debug.Log($"BratavexNetworkAuthenticator.allowConnection : {BratavexNetworkAuthenticator.allowConnection}");
	}
}
