/*
 * Runs a Steam lobby panel with three views (search, create, entered). Awake finds a LobbyManager
 * on the "SteamManager" object and subscribes handlers for lobby creation, entry, leaving, search
 * results and member changes; OnDestroy detaches them. Opening the panel either searches for
 * lobbies or, on a server with more than one spawned player and no lobby, creates one. Joining
 * checks the lobby's GameVersion and "Chapter" metadata against the local player's progress before
 * calling Join. Joining by code moves manualJoinPhase from 1 to 2 through RequestData and a lobby
 * data update event, then Update does the join. Connect must run before any member that reads
 * playerAvatar.
 */
using System;
using System.Collections.Generic;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.API;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_MultiplayerPanel : UIBase, IUIPlayerSettable
{
	protected override void Awake()
	{
		base.Awake();
		GameObject gameObject = SingletonObject.Find("SteamManager");
		// Handlers are attached only when the manager object exists and App.Initialized is true.
		// Otherwise networkLobby stays null, and later null checks skip all lobby work.
		if (gameObject && App.Initialized)
		{
			if (gameObject.TryGetComponent<LobbyManager>(out networkLobby))
			{
				networkLobby.evtEnterSuccess.AddListener(new UnityAction<LobbyData>(this.HandleEnterSuccess));
				networkLobby.evtCreateFailed.AddListener(new UnityAction<EResult>(this.HandleCreateFail));
				networkLobby.evtCreated.AddListener(new UnityAction<LobbyData>(this.HandleCreated));
				networkLobby.evtLeave.AddListener(new UnityAction(this.HandleLeave));
				networkLobby.evtFound.AddListener(new UnityAction<LobbyData[]>(this.HandleFound));
				networkLobby.evtUserJoined.AddListener(new UnityAction<UserData>(this.HandleUserJoined));
				networkLobby.evtUserLeft.AddListener(new UnityAction<UserLobbyLeaveData>(this.HandleUserLeft));
				HeathenEngineering.SteamworksIntegration.API.Matchmaking.Client.EventLobbyDataUpdate.AddListener(new UnityAction<LobbyDataUpdateEventData>(this.ManualJoinLobbyDataUpdated));
			}
		}
		// 로비 설정
		if (networkLobby)
		{
			// A lobby that already exists is shown as if it had just been entered. The return
			// skips resetting the view to search.
			if (networkLobby.HasLobby)
			{
				this.HandleEnterSuccess(networkLobby.Lobby);
				return;
			}
			this.searchLobbyGroup.SetActive(true);
			this.createLobbyGroup.SetActive(false);
			this.enteredLobbyGroup.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		// Without a lobby manager nothing was subscribed, so there is nothing to remove.
		if (!(this.networkLobby != null))
		{
			return;
		}
		// remove 리스닝
		networkLobby.evtEnterSuccess.RemoveListener(new UnityAction<LobbyData>(this.HandleEnterSuccess));
		networkLobby.evtCreateFailed.RemoveListener(new UnityAction<EResult>(this.HandleCreateFail));
		networkLobby.evtCreated.RemoveListener(new UnityAction<LobbyData>(this.HandleCreated));
		networkLobby.evtLeave.RemoveListener(new UnityAction(this.HandleLeave));
		networkLobby.evtFound.RemoveListener(new UnityAction<LobbyData[]>(this.HandleFound));
		networkLobby.evtUserJoined.RemoveListener(new UnityAction<UserData>(this.HandleUserJoined));
		networkLobby.evtUserLeft.RemoveListener(new UnityAction<UserLobbyLeaveData>(this.HandleUserLeft));
		HeathenEngineering.SteamworksIntegration.API.Matchmaking.Client.EventLobbyDataUpdate.RemoveListener(new UnityAction<LobbyDataUpdateEventData>(this.ManualJoinLobbyDataUpdated));
	}

	private void Update()
	{
		// 멀티플레이어패널이 열려있을시에 되는 업데이트 
		// 매뉴얼 조인 기능
		if (this.manualJoinPhase == 2)
		{
			// 로비 정보 업데이트가 완료된 후에는 자동 접속 준비
			this.OnJoinButton(this.manualJoinLobby);
			// Resetting to 0 matters because OnJoinButton() refuses to start another join by code
			// while the phase is not 0.
			this.manualJoinPhase = 0;
			this.manualJoinLobby = default(LobbyData);
		}
		// 로비에 참여하여 일정 주기로 업데이트
		if (this.enteredLobbyUpdateTimer.Update(Time.deltaTime))
		{
			if (this.networkLobby && this.networkLobby.HasLobby)
			{
				foreach (KeyValuePair<UserData, UI_MultiplayerUserIcon> keyValuePair in this.lobbyMemberIcons)
				{
					if (keyValuePair.Value)
					{
						keyValuePair.Value.SetAvatar(ScreenFader.Instance.avatars.GetValueOrDefault(keyValuePair.Key.SteamId));
					}
				}
			}
		}
	}

	public override void OnOpened()
	{
		base.OnOpened();
		// Cleared so that a join requested during an earlier opening cannot trigger a host
		// connection later in HandleEnterSuccess.
		this.enterHostRequest = false;
		this.isRoomCodeHide = true;
		this.UpdateRoomCode(this.isRoomCodeHide);
		this.versionText.text = Loc.Convert(this.versionString.ToString(), "VERSION", Application.version, true);
		// MultiZone 진입 체크
		bool active = true;
		if (DungeonManager.Instance.isRunStarted)
		{
			active = false;
		}
		else
		{
			FloorData floorData = DungeonManager.Instance.FindFloorByName("MultiZone");
			if (this.playerAvatar.currentFloorGuid == floorData.guid)
			{
				active = false;
			}
		}
		this.enterMultiZoneButton.gameObject.SetActive(active);
		// 검색된 로비 리스트 비우기
		foreach (UI_MultiplayerLobbyElement ui_MultiplayerLobbyElement in this.lobbyElements)
		{
			UnityEngine.Object.Destroy(ui_MultiplayerLobbyElement.gameObject);
		}
		this.lobbyElements.Clear();
		if (SingletonObject.Find("SteamManager") && App.Initialized && networkLobby)
		{
			// 로비가 아직 없다면
			if (!networkLobby.HasLobby)
			{
				// More than one spawned player but no lobby: only the server side creates one,
				// without moving to MultiZone (moveMultiZone stays false). A client in this state
				// does nothing.
				if (PlayerSpawner.MultiplayerList.Count > 1)
				{
					// 설립자인 경우
					if (NetworkServer.active)
					{
						networkLobby.Create();
						return;
					}
				}
				else
				{
					// 플레이어 수가 1 이하인 경우 (아직 설립 전)
					int searchFilter = OptionsBinding.Instance.Options.GetInt("MultiplayerLobbySearchFilter", 1);
					networkLobby.searchArguments.distance = (ELobbyDistanceFilter)searchFilter;
					networkLobby.Search(20);
					return;
				}
			}
		}
		else
		{
			Debug.LogWarning("Steam 멀티플레이어용 네트워크 매니저가 없습니다");
		}
	}

	public override void OnClosed()
	{
		base.OnClosed();
		// With the phase back at 0, a lobby data update that arrives late is ignored by
		// ManualJoinLobbyDataUpdated.
		this.manualJoinPhase = 0;
		this.manualJoinLobby = default(LobbyData);
	}

	public void Connect(GameObject playerObject)
	{
		this.playerAvatar = playerObject.GetComponent<PlayerAvatar>();
		// Both progress events rewrite the lobby's "Chapter" metadata, so what joiners see follows
		// the host's quest progress.
		this.playerAvatar.localDataStorage.OnMainQuestProgressChangedClientside += new Action<int>(this.UpdateChapter);
		this.playerAvatar.localDataStorage.OnMainQuestProgressUpdatedAfterC4Clientside += new Action(this.UpdateChapter);
	}

	public void Disconnect()
	{
		// Requires an earlier Connect, because playerAvatar is read without a null check.
		this.playerAvatar.localDataStorage.OnMainQuestProgressChangedClientside -= new Action<int>(this.UpdateChapter);
		this.playerAvatar.localDataStorage.OnMainQuestProgressUpdatedAfterC4Clientside -= new Action(this.UpdateChapter);
		this.playerAvatar = null;
		foreach (KeyValuePair<UserData, UI_MultiplayerUserIcon> keyValuePair in this.lobbyMemberIcons)
		{
			if (keyValuePair.Value)
			{
				UnityEngine.Object.Destroy(keyValuePair.Value.gameObject);
			}
		}
		this.lobbyMemberIcons.Clear();
	}

	public void OpenSteamOverlay()
	{
		global::HeathenEngineering.SteamworksIntegration.API.Overlay.Client.Activate(OverlayDialog.Friends);
	}

	public void OnConfirmCreateButton()
	{
		UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(this.createLobbyMessageString.ToString(), delegate
		{
			if (this.networkLobby)
			{
				// Only lobbies created through this confirmation move the host to the MultiZone
				// floor in HandleCreated.
				this.moveMultiZone = true;
				this.networkLobby.Create();
				return;
			}
			Debug.LogWarning("Steam Multiplayer용 네트워크 매니저가 아님");
		}, null, false);
	}

	public void OnCancelCreateButton()
	{
		this.searchLobbyGroup.SetActive(true);
		this.createLobbyGroup.SetActive(false);
		this.enteredLobbyGroup.SetActive(false);
	}

	public void OnCreateButton()
	{
		if (!NetworkServer.active)
		{
			UIManager.Instance.GetElement<UI_SystemMessage>().Open("You cannot create lobby in non-server mode.", 3f, false);
			return;
		}
		this.searchLobbyGroup.SetActive(false);
		this.createLobbyGroup.SetActive(true);
		this.enteredLobbyGroup.SetActive(false);
		// Default form values: privacy index 1 maps to FriendsOnly and member index 0 maps to
		// MaxMembers 2 in HandleCreated.
		this.lobbyNameInput.text = UserData.Me.Name + "'s World";
		this.privacyBox.ChangeValue(1);
		this.memberBox.ChangeValue(0);
	}

	public void OnJoinButton(LobbyData lobby)
	{
		string gameVersion = lobby.GameVersion;
		if (Application.version != gameVersion)
		{
			Loc.KeywordValue[] args = new Loc.KeywordValue[]
			{
				new Loc.KeywordValue("MY_VERSION", Application.version),
				new Loc.KeywordValue("LOBBY_VERSION", gameVersion)
			};
			UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(this.differentVersionErrorMessage.ToString(), args), 3f, false);
			return;
		}
		// "Chapter" is written by HandleCreated or UpdateChapter as "N" or "N-M". For example,
		// "4-2" gives chapter 4 and subchapter 2, and "3" gives chapter 3 and subchapter 0. "ERR"
		// or any unparsable part leaves a value at -1 and falls to the error message.
		string s = lobby["Chapter"];
		string[] array = s.Split('-', StringSplitOptions.None);
		int num = -1;
		int num2 = -1;
		if (array.Length == 1)
		{
			int num3;
			if (int.TryParse(array[0], out num3))
			{
				num = num3;
			}
			num2 = 0;
		}
		else
		{
			int num4;
			if (int.TryParse(array[0], out num4))
			{
				num = num4;
			}
			int num5;
			if (int.TryParse(array[1], out num5))
			{
				num2 = num5;
			}
		}
		if (num >= 0 && num2 >= 0)
		{
			bool flag = false;
			// Chapter 0 is always joinable. Chapters 1, 2 and 3 need progress of at least 1, 3 and
			// 5. Chapter 4 compares only the current node's subChapterNum with the lobby's
			// subchapter. Any other chapter, or a missing PlayerLocalDataStorage, stays not
			// joinable.
			if (num == 0)
			{
				flag = true;
			}
			else
			{
				// 내 진도가 로비의 챕터보다 낮으면 참여 안됨
				PlayerLocalDataStorage playerLocalDataStorage;
				if (this.playerAvatar.TryGetComponent<PlayerLocalDataStorage>(out playerLocalDataStorage))
				{
					if (num == 1)
					{
						if (playerLocalDataStorage.mainQuestProgress >= 1)
						{
							flag = true;
						}
					}
					else if (num == 2)
					{
						if (playerLocalDataStorage.mainQuestProgress >= 3)
						{
							flag = true;
						}
					}
					else if (num == 3)
					{
						if (playerLocalDataStorage.mainQuestProgress >= 5)
						{
							flag = true;
						}
					}
					else if (num == 4)
					{
						List<MainQuestNodeEntity> currentMainQuestNode = playerLocalDataStorage.GetCurrentMainQuestNode();
						if (currentMainQuestNode != null && currentMainQuestNode.Count > 0 && currentMainQuestNode[0].subChapterNum >= num2)
						{
							flag = true;
						}
					}
					Debug.Log("Chapter is " + s + ", My Quest Progress is " + playerLocalDataStorage.mainQuestProgress.ToString() + ", joinable is " + flag.ToString());
				}
			}
			if (flag)
			{
				// After Steam reports the join, HandleEnterSuccess reads this flag and connects to
				// the lobby owner as host.
				this.enterHostRequest = true;
				this.networkLobby.Join(lobby);
				return;
			}
			UIManager.Instance.GetElement<UI_SystemMessage>().Open(this.notPlayableDiffChapterMessage.ToString(), 3f, false);
			return;
		}
		else
		{
			UIManager.Instance.GetElement<UI_SystemMessage>().Open("Error Loading Chapter Data", 3f, false);
		}
	}

	public void OnJoinButton()
	{
		if (this.networkLobby == null)
		{
			return;
		}
		// Blocks a new join by code while an earlier one is still waiting for data or for Update.
		if (this.manualJoinPhase != 0)
		{
			return;
		}
		if (!NetworkServer.active)
		{
			return;
		}
		if (!this.networkLobby.HasLobby)
		{
			UIManager.Instance.GetElement<UI_MessageBox_InputYesNo>().Open(this.joinLobbyMessageString.ToString(), delegate(string code)
			{
				this.enterHostRequest = true;
				if (code.Length > 0)
				{
					// The trimmed code is turned into a lobby by LobbyData.Get. The join waits
					// until RequestData brings back the metadata that the version and chapter
					// checks need.
					LobbyData lobbyData = LobbyData.Get(code.Trim());
					if (lobbyData.IsValid)
					{
						this.manualJoinPhase = 1;
						this.manualJoinLobby = lobbyData;
						this.manualJoinLobby.RequestData();
						return;
					}
					Debug.LogWarning("Invalid Lobby ID was provided, no action taken.");
				}
			}, null, "", "Enter Lobby Code", true, 0);
		}
	}

	public void OnLeaveButton()
	{
		if (this.playerAvatar == null)
		{
			return;
		}
		// Leaving is blocked while isInDungeon is above 0.
		if (this.playerAvatar.isInDungeon > 0)
		{
			return;
		}
		UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(this.leaveLobbyMessageString.ToString(), delegate
		{
			if (this.networkLobby && this.networkLobby.HasLobby)
			{
				if (this.networkLobby.Lobby.IsOwner)
				{
					// kickMembers 만들어서 킥 멤버 단체 호출
					List<LobbyMemberData> list = new List<LobbyMemberData>();
					// Other members are gathered first, then each is kicked, and only then does
					// the owner leave.
					foreach (LobbyMemberData item in this.networkLobby.Members)
					{
						if (item.user.id != UserData.Me.id)
						{
							list.Add(item);
						}
					}
					foreach (LobbyMemberData lobbyMemberData in list)
					{
						lobbyMemberData.Kick();
					}
				}
				this.networkLobby.Leave();
			}
			// 서버(호스트)일 경우 
			if (NetworkServer.active)
			{
				try
				{
					// 현재 서버에 연결된 클라이언트 리스트 -> 다른 플레이어들을 강제 퇴장시키기 위한 절차 
					List<NetworkConnectionToClient> connectionList = new List<NetworkConnectionToClient>();
					// Every connection except the host's own is collected before any Disconnect
					// call, so the enumeration of NetworkServer.connections finishes first.
					foreach (KeyValuePair<int, NetworkConnectionToClient> keyValuePair in NetworkServer.connections)
					{
						if (keyValuePair.Value != null && keyValuePair.Value != this.playerAvatar.connectionToClient)
						{
							connectionList.Add(keyValuePair.Value);
						}
					}
					Debug.Log(string.Format("Disconnecting {0} clients", connectionList.Count));
					foreach (NetworkConnectionToClient networkConnectionToClient in connectionList)
					{
						networkConnectionToClient.Disconnect();
					}
				}
				catch (Exception ex)
				{
					Debug.LogError("Error disconnecting from server: " + ex.Message);
				}
				// After emptying the server, the host is moved to the TheRabbittown floor.
				FloorData floorData = DungeonManager.Instance.FindFloorByName("TheRabbittown");
				if (floorData != null)
				{
					// 마을로 이동
					DungeonManager.Instance.MoveFloor(this.playerAvatar, floorData.guid, "FLOORSTARTING", 0, false, false, false, true);
					return;
				}
			}
			else if (NetworkClient.active)
			{
				// 클라이언트 나가기 절차
				BratavexNetworkManager bratavexNetworkManager = NetworkManager.singleton as BratavexNetworkManager;
				// The flag is set before StopClient, and the scene changes to the title scene
				// afterwards.
				bratavexNetworkManager.requestSelfLeave = true;
				bratavexNetworkManager.StopClient();
				bratavexNetworkManager.GoToTitleScene();
			}
		}, null, false);
		// This runs as soon as the dialog opens, whatever answer is given.
		this.enterHostRequest = false;
	}

	private void ManualJoinLobbyDataUpdated(LobbyDataUpdateEventData data)
	{
		// Only an update for the lobby awaited in phase 1 counts. It stores the refreshed data and
		// hands the join to Update through phase 2.
		if (this.manualJoinPhase == 1 && this.manualJoinLobby == data.lobby)
		{
			Debug.Log("Manual Join Lobby Data Updated : " + data.lobby.Name);
			this.manualJoinLobby = data.lobby;
			this.manualJoinPhase = 2;
		}
	}

	public void EnterMultiZone()
	{
		if (this.networkLobby.HasLobby)
		{
			if (this.networkLobby.Lobby.IsOwner)
			{
				FloorData floorData = DungeonManager.Instance.FindFloorByName("MultiZone");
				if (floorData != null)
				{
					DungeonManager.Instance.MoveFloor(this.playerAvatar, floorData.guid, "FLOORSTARTING", 0, false, false, false, true);
					return;
				}
			}
			else
			{
				// HandleCreated sets the game server to the owner's user id, so a member connects
				// to the owner as host with that id.
				LobbyGameServer gameServer = this.networkLobby.Lobby.GameServer;
				if (gameServer.id.IsValid())
				{
					SteamInvitation.ConnectToOtherHost(gameServer.id.ToString());
					return;
				}
				UIManager.Instance.GetElement<UI_SystemMessage>().Open("Could not found Game Server. Try again.", 3f, false);
			}
		}
	}

	public void HandleLeave()
	{
		this.searchLobbyGroup.SetActive(true);
		this.enteredLobbyGroup.SetActive(false);
		this.createLobbyGroup.SetActive(false);
		foreach (KeyValuePair<UserData, UI_MultiplayerUserIcon> keyValuePair in this.lobbyMemberIcons)
		{
			UnityEngine.Object.Destroy(keyValuePair.Value.gameObject);
		}
		this.lobbyMemberIcons.Clear();
	}

	public void HandleFound(LobbyData[] lobbies)
	{
		// Lobbies whose GameVersion differs are only logged and never listed.
		foreach (LobbyData lobbyData in lobbies)
		{
			if (lobbyData.GameVersion != Application.version)
			{
				Debug.LogWarning(string.Format("{0} : DIFF VERSION LOBBY {1} != {2}", lobbyData, lobbyData.GameVersion, Application.version));
			}
			else
			{
				UI_MultiplayerLobbyElement ui_MultiplayerLobbyElement = UnityEngine.Object.Instantiate<UI_MultiplayerLobbyElement>(this.lobbyElementPrefab, this.lobbyListZone);
				ui_MultiplayerLobbyElement.SetLobby(lobbyData, this);
				this.lobbyElements.Add(ui_MultiplayerLobbyElement);
			}
		}
	}

	public void HandleCreated(LobbyData data)
	{
		this.searchLobbyGroup.SetActive(false);
		this.createLobbyGroup.SetActive(false);
		this.enteredLobbyGroup.SetActive(true);
		data.GameVersion = Application.version;
		data.Name = this.lobbyNameInput.text;
		// Privacy selection 0 maps to Public, 1 to FriendsOnly, and any other value to Private.
		if (this.privacyBox.CurrentSelection == 0)
		{
			data.Type = ELobbyType.k_ELobbyTypePublic;
		}
		else if (this.privacyBox.CurrentSelection == 1)
		{
			data.Type = ELobbyType.k_ELobbyTypeFriendsOnly;
		}
		else
		{
			data.Type = ELobbyType.k_ELobbyTypePrivate;
		}
		// 인원제
		data.MaxMembers = this.memberBox.CurrentSelection + 2;
		// Records the creator's id as the game server, which EnterMultiZone reads on the member
		// side.
		data.SetGameServer(UserData.Me.id);
		// 방 코드 -> 로비 ID
		this.roomCode = data.ToString();
		this.roomCodeText.text = "(*******)";
		this.roomNameText.text = data.Name;
		try
		{
			// 진행도에 따라 스팀 Lobby의 'Chapter'를 정해줌.
			if (this.playerAvatar.localDataStorage.mainQuestProgress < 11)
			{
				RaceEntity raceEntity = RaceDatabase.FindById(DungeonManager.Instance.raceId);
				data["Chapter"] = raceEntity.actualChapterNum.ToString();
			}
			else
			{
				List<MainQuestNodeEntity> currentMainQuestNode = this.playerAvatar.GetComponent<PlayerLocalDataStorage>().GetCurrentMainQuestNode();
				if (currentMainQuestNode != null && currentMainQuestNode.Count > 0)
				{
					int questChapterNum = currentMainQuestNode[0].questChapterNum;
					int subChapterNum = currentMainQuestNode[0].subChapterNum;
					if (subChapterNum > 0)
					{
						data["Chapter"] = questChapterNum.ToString() + "-" + subChapterNum.ToString();
					}
					else
					{
						data["Chapter"] = questChapterNum.ToString();
					}
				}
				else
				{
					Debug.LogError("Couldn't detect any quests");
					data["Chapter"] = "ERR";
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Error getting actual chapter number: " + ex.Message);
			// 오류가 나면, 접근하지 못하게
			data["Chapter"] = "ERR";
		}
		if (this.moveMultiZone)
		{
			// 멀티존 이동받기
			FloorData floorData = DungeonManager.Instance.FindFloorByName("MultiZone");
			if (floorData != null)
			{
				DungeonManager.Instance.MoveFloor(this.playerAvatar, floorData.guid, "FLOORSTARTING", 0, false, false, false, true);
			}
			// Cleared so that only the confirmed creation moves the host.
			this.moveMultiZone = false;
		}
		// 로비에 들어가면 캐릭터 프로필 만들기
		foreach (LobbyMemberData lobbyMemberData in data.Members)
		{
			CreateMemberIcon(lobbyMemberData.user, data);
		}
		if (DungeonManager.Instance)
		{
			// Records the creation phase and the lobby's Steam id on DungeonManager.
			DungeonManager.Instance.NetworklobbyCreatedPhase = 1;
			DungeonManager.Instance.NetworklobbyCreatedSteamId = data.SteamId.m_SteamID;
			Debug.Log("Lobby Created : " + data.SteamId.m_SteamID.ToString());
		}
	}

	private void UpdateChapter()
	{
		// Only the owner writes lobby metadata. The rules match HandleCreated, except that a
		// missing quest node falls back to the race chapter instead of "ERR".
		if (this.networkLobby && this.networkLobby.HasLobby && this.networkLobby.Lobby.IsOwner)
		{
			LobbyData lobby = this.networkLobby.Lobby;
			if (this.playerAvatar.localDataStorage.mainQuestProgress < 11)
			{
				RaceEntity raceEntity = RaceDatabase.FindById(DungeonManager.Instance.raceId);
				lobby["Chapter"] = raceEntity.actualChapterNum.ToString();
			}
			else
			{
				List<MainQuestNodeEntity> currentMainQuestNode = this.playerAvatar.GetComponent<PlayerLocalDataStorage>().GetCurrentMainQuestNode();
				if (currentMainQuestNode != null && currentMainQuestNode.Count > 0)
				{
					int questChapterNum = currentMainQuestNode[0].questChapterNum;
					int subChapterNum = currentMainQuestNode[0].subChapterNum;
					if (subChapterNum > 0)
					{
						lobby["Chapter"] = questChapterNum.ToString() + "-" + subChapterNum.ToString();
					}
					else
					{
						lobby["Chapter"] = questChapterNum.ToString();
					}
				}
				else
				{
					Debug.LogWarning("Couldn't detect any quests");
					RaceEntity raceEntity2 = RaceDatabase.FindById(DungeonManager.Instance.raceId);
					lobby["Chapter"] = raceEntity2.actualChapterNum.ToString();
				}
			}
			Debug.Log("Update Steam Lobby Chapter Data: " + lobby["Chapter"]);
		}
	}

	/// <summary>
	/// Matches the Action&lt;int&gt; progress event and ignores the value, because the chapter is
	/// read again from local data.
	/// </summary>
	private void UpdateChapter(int chapter)
	{
		this.UpdateChapter();
	}

	public void HandleCreateFail(EResult arg0)
	{
		UIManager.Instance.GetElement<UI_SystemMessage>().Open("Lobby Create Failed. Try again.", 3f, false);
	}

	public void HandleEnterSuccess(LobbyData arg0)
	{
		this.searchLobbyGroup.SetActive(false);
		this.createLobbyGroup.SetActive(false);
		this.enteredLobbyGroup.SetActive(true);
		this.roomCode = arg0.ToString();
		this.UpdateRoomCode(this.isRoomCodeHide);
		this.roomNameText.text = arg0.Name;
		foreach (LobbyMemberData lobbyMemberData in arg0.Members)
		{
			CreateMemberIcon(lobbyMemberData.user, arg0);
		}
		// Set only by OnJoinButton calls. It is cleared after connecting so that later entries do
		// not reconnect.
		if (this.enterHostRequest)
		{
			LobbyMemberData owner = arg0.Owner;
			SteamInvitation.ConnectToOtherHost(owner.user.id.ToString());
			this.enterHostRequest = false;
		}
	}

	private void HandleUserJoined(UserData user)
	{
		// The icon gets the current lobby so it can show the host badge and kick button correctly.
		this.CreateMemberIcon(user, this.networkLobby.Lobby);
	}

	private void HandleUserLeft(UserLobbyLeaveData data)
	{
		UI_MultiplayerUserIcon ui_MultiplayerUserIcon;
		if (this.lobbyMemberIcons.TryGetValue(data.user, out ui_MultiplayerUserIcon))
		{
			this.lobbyMemberIcons.Remove(data.user);
			UnityEngine.Object.Destroy(ui_MultiplayerUserIcon.gameObject);
		}
	}

	private void CreateMemberIcon(UserData data, LobbyData lobby)
	{
		UI_MultiplayerUserIcon component = UnityEngine.Object.Instantiate<GameObject>(this.memberPrefab, this.contentRoot).GetComponent<UI_MultiplayerUserIcon>();
		component.SetUserData(data, lobby);
		// Each Steam id's avatar is loaded once. The callback fills the shared cache, and Update
		// applies it to icons.
		if (!ScreenFader.Instance.avatars.ContainsKey(data.SteamId))
		{
			data.LoadAvatar(delegate(Texture2D r)
			{
				ScreenFader.Instance.avatars[data.SteamId] = r;
			});
		}
		// One icon is kept per user. HandleUserLeft and HandleLeave use this map to destroy icons.
		this.lobbyMemberIcons[data] = component;
	}

	public void ToggleRoomCodeHide()
	{
		this.isRoomCodeHide = !this.isRoomCodeHide;
		this.UpdateRoomCode(this.isRoomCodeHide);
	}

	public void UpdateRoomCode(bool isHide)
	{
		this.roomCodeHideObj.SetActive(isHide);
		// When hidden, shows a fixed mask and activates the cover object. Otherwise shows the code
		// in parentheses.
		this.roomCodeText.text = (isHide ? "(*******)" : ("(" + this.roomCode + ")"));
	}

	public void CopyRoomCode()
	{
		// Copies the real code even while it is hidden.
		GUIUtility.systemCopyBuffer = this.roomCode;
	}

	/// <summary>
	/// Join-by-code state: 0 means idle, 1 means waiting for the lobby data update, and 2 means
	/// ready for Update to join.
	/// </summary>
	private int manualJoinPhase;

	private LobbyData manualJoinLobby = (LobbyData)default(LobbyData);

	public LocalizedString createLobbyMessageString = new LocalizedString("UI_Multiplayer_CreateLobby");

	public LocalizedString joinLobbyMessageString = new LocalizedString("UI_Multiplayer_JoinLobby");

	public LocalizedString leaveLobbyMessageString = new LocalizedString("UI_Multiplayer_LeaveLobby");

	public LocalizedString versionString = new LocalizedString("UI_Multiplayer_Version");

	public LocalizedString notPlayableDiffChapterMessage = new LocalizedString("UI_Multiplayer_NotPlayableDiffChapter");

	public LocalizedString differentVersionErrorMessage = new LocalizedString("UI_Multiplayer_Error_DifferentVersion");

	private LobbyManager networkLobby;

	public GameObject searchLobbyGroup;

	public GameObject createLobbyGroup;

	public GameObject enteredLobbyGroup;

	public TextMeshProUGUI versionText;

	public Button enterMultiZoneButton;

	public GameObject memberPrefab;

	public Transform contentRoot;

	private Dictionary<UserData, UI_MultiplayerUserIcon> lobbyMemberIcons = new Dictionary<UserData, UI_MultiplayerUserIcon>();

	public List<UI_MultiplayerLobbyElement> lobbyElements = new List<UI_MultiplayerLobbyElement>();

	private string roomCode = "";

	private PlayerAvatar playerAvatar;

	[Header("Lobby List")]
	public Transform lobbyListZone;

	public UI_MultiplayerLobbyElement lobbyElementPrefab;

	[Header("Create Lobby")]
	public TMP_InputField lobbyNameInput;

	public UI_HorizontalSelectionBox privacyBox;

	public UI_HorizontalSelectionBox memberBox;

	[Header("Entered Lobby")]
	public TextMeshProUGUI roomCodeText;

	public TextMeshProUGUI roomNameText;

	public GameObject roomCodeHideObj;

	private bool isRoomCodeHide;

	private Timer enteredLobbyUpdateTimer = new Timer(2f);

	/// <summary>
	/// Set only by the create confirmation and consumed by HandleCreated.
	/// </summary>
	private bool moveMultiZone;

	private bool enterHostRequest;
}
