/*
 * Pause menu that pauses game time while open and resets the time scale to 1 when it closes or
 * when leaving to the title. On open it rebinds the animator and toggles optional widgets: the
 * star from a custom stat, the multiplayer button from a destiny switch and the run state, the
 * hard-mode button from hard-mode points, and the give-up button from host state. Giveup kills
 * every connected player after a confirmation, and GoToTitle stops the network session and the
 * Steam lobby before loading the title scene.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class UI_PausePanel : UIBase, IUIPlayerSettable
{
	public Animator animator;

	public Image starImage;

	[Header("Dynamice Button")]
	public GameObject multiplayerButton;
	public GameObject hardModeInfoButton;
	public GameObject giveupButton;

	public LocalizedString giveupMessage = new LocalizedString("UI_PausePanel_Giveup");
	public LocalizedString giveupOnlyHostMessage = new LocalizedString("UI_PausePanel_Giveup");
	public LocalizedString quitMessage = new LocalizedString("UI_PausePanel_Quit");

	private PlayerSpawner spawner;
	public override void OnOpened()
	{
		base.OnOpened();

		// Rebind resets the animator, so the open animation starts from its default state each
		// time.
		animator.Rebind();
		GameTimeManager.Instance.Pause();

		// Without a connected spawner the star stays hidden.
		if (spawner && spawner.PlayerAvatar.GetCustomStatUnsafe("RAYETSTARFRAGMENT") > 0)
		{
			SetStar(true);
		}
		else
		{
			SetStar(false);
		}

		if (SwitchManager.GetDestinySwitch("EnableTowntreePortal", false))
		{
			// The button needs both a started run and more than one entry in the multiplayer list.
			if (DungeonManager.Instance.isRunStarted && PlayerSpawner.MultiplayerList.Count > 1)
			{
				multiplayerButton.SetActive(true);
			}
			else
			{
				multiplayerButton.SetActive(false);
			}
		}
		else
		{
			multiplayerButton.SetActive(false);
		}

		// The hard-mode button is optional. When present, it shows only if the points are above 0
		// and the player is in a dungeon.
		if (hardModeInfoButton)
		{
			int point = 0;
			if (DungeonManager.Instance)
			{
				point = DungeonManager.Instance.CalculateCurrentHardModePoints();
			}

			if (point > 0 && spawner && spawner.PlayerAvatar.isInDungeon > 0)
			{
				hardModeInfoButton.SetActive(true);
			}
			else
			{
				hardModeInfoButton.SetActive(false);
			}
		}

		// Shown only on the server, and only while AccessDeny_InDungeon is set.
		giveupButton.SetActive(NetworkServer.active && BratavexNetworkAuthenticator.AccessDeny_InDungeon);
	}

	public override void OnClosed()
	{
		base.OnClosed();

		GameTimeManager.Instance.ResetTimeScaleTo1();
	}

	public void Giveup()
	{
		// Clients see a host-only message instead of the confirmation.
		if (!NetworkServer.active)
		{
			UIManager.Instance.GetElement<UI_SystemMessage>().Open(giveupOnlyHostMessage.ToString(), 3f, false);
			return;
		}

		UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(giveupMessage.ToString(), () =>
		{
			// Give-up is refused while any player is moving floors via the world map. An exception
			// during this check is logged and leaves canGiveup true.
			bool canGiveup = true;
			try
			{
				foreach (var pair in NetworkServer.connections)
				{
					if (pair.Value.identity)
					{
						PlayerAvatar playerAvatar = pair.Value.identity.GetComponent<PlayerAvatar>();
						if (playerAvatar && playerAvatar.MovingFloorViaWorldmap)
						{
							canGiveup = false;
							break;
						}
					}
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError(e);
			}

			if (canGiveup)
			{
				// Every connection whose identity has a PlayerAvatar gets Die called on it, and
				// the menu closes afterwards.
				foreach (var pair in NetworkServer.connections)
				{
					if (pair.Value.identity)
					{
						PlayerAvatar playerAvatar = pair.Value.identity.GetComponent<PlayerAvatar>();
						if (playerAvatar)
						{
							playerAvatar.Die(2, null);
						}
					}
				}

				Close();
			}
		}, null, false);
	}

	public void GoToTitle()
	{
		UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(quitMessage.ToString(), () =>
		{
			GameTimeManager.Instance.ResetTimeScaleTo1();

			BratavexNetworkManager bratavexNetworkManager = NetworkManager.singleton as BratavexNetworkManager;
			// Set before StopHost or StopClient so that it is already true when they run.
			bratavexNetworkManager.requestSelfLeave = true;
			if (NetworkServer.active)
			{
				bratavexNetworkManager.StopHost();
			}
			else
			{
				bratavexNetworkManager.StopClient();
			}

			GameObject steamManagerGameObject = SingletonObject.Find("SteamManager");
			if (steamManagerGameObject && steamManagerGameObject.TryGetComponent(out HeathenEngineering.SteamworksIntegration.LobbyManager steamworksLobbyManager))
			{
				// The lobby owner kicks every other member before leaving the lobby.
				if (steamworksLobbyManager.IsPlayerOwner)
				{
					foreach (HeathenEngineering.SteamworksIntegration.LobbyMemberData member in steamworksLobbyManager.Members)
					{
						if (member.user.id != HeathenEngineering.SteamworksIntegration.UserData.Me.id)
						{
							Debug.Log($"Kick {member.user.Nickname}");
							member.Kick();
						}
					}
				}

				if (steamworksLobbyManager.HasLobby)
				{
					steamworksLobbyManager.Leave();
				}
			}

			bratavexNetworkManager.GoToTitleScene();
		}, null, false);
	}

	public void GoToDesktop()
	{
		Application.Quit();
	}

	public void SetStar(bool value)
	{
		starImage.gameObject.SetActive(value);
	}

	public void Connect(GameObject playerObject)
	{
		spawner = playerObject.GetComponent<PlayerSpawner>();
	}

	public void Disconnect()
	{
		spawner = null;
	}
}
