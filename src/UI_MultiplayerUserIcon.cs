/*
 * Shows one lobby member: SetUserData stores the user and the lobby, then sets the name, a host
 * badge when that user owns the lobby, and a kick button when the local user owns the lobby and
 * the row is someone else. KickUser repeats both checks, asks for confirmation, and on the server
 * drops that player's network connection before removing them from the Steam lobby.
 */
using System;
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MultiplayerUserIcon : MonoBehaviour
{
	public void SetUserData(UserData data, LobbyData lobby)
	{
		this.userData = data;
		this.lobbyData = lobby;
		this.UpdateState();
	}

	public void SetAvatar(Texture2D avatar)
	{
		if (avatar)
		{
			this.faceImage.texture = avatar;
		}
	}

	public void UpdateState()
	{
		this.userNameText.text = this.userData.Nickname;
		this.hostImage.gameObject.SetActive(this.lobbyData.Owner.user == this.userData);
		this.kickButton.SetActive(this.lobbyData.IsOwner && !this.userData.Equals(UserData.Me));
	}

	public void KickUser()
	{
		if (!this.lobbyData.IsOwner)
		{
			return;
		}
		if (this.userData.Equals(UserData.Me))
		{
			return;
		}
		UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(this.kickSureMessage.ToString(), "USERNAME", this.userData.Nickname, true), delegate
		{
			if (NetworkServer.active)
			{
				// MultiplayerList 순회 -> 대상 플레이어 연결 해제
				NetworkConnectionToClient networkConnectionToClient = null;
				// The network connection is found by matching the spawner's steamID with this
				// row's user. If there is no match, only the Steam kick happens.
				foreach (PlayerSpawner playerSpawner in PlayerSpawner.MultiplayerList)
				{
					if (playerSpawner.steamID == this.userData.SteamId)
					{
						networkConnectionToClient = playerSpawner.PlayerAvatar.connectionToClient;
						break;
					}
				}
				if (networkConnectionToClient != null)
				{
					networkConnectionToClient.Disconnect();
				}
			}
			this.lobbyData.KickMember(this.userData);
		}, null, false);
	}

	public UserData userData;

	[Header("Host")]
	public Image hostImage;

	public TextMeshProUGUI userNameText;

	public RawImage faceImage;

	[Header("Kick")]
	public GameObject kickButton;

	public LobbyData lobbyData = (LobbyData)default(LobbyData);

	public LocalizedString kickSureMessage = new LocalizedString("UI_Multiplayer_KickSure");
}
