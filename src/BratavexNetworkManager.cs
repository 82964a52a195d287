using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using HeathenEngineering.SteamworksIntegration;
using UnityEngine.SceneManagement;

public class BratavexNetworkManager : NetworkManager {
    public static int serverPlayerIndex = 0;

    public DungeonManager dungeonPrefab;
    private bool restarting = false;
    private int forceChapter = -1;

    [Header("CustomScene")]
    public string titleSceneName = "Title";
    [Header("Cut Scene")]
    public GameObject chapter2BeginCutScenePrefab;
    public GameObject chapter3BeginCutScenePrefab;
    public bool requestSelfLeave;

    public LocalizedString differentVersionErrorMessage = new LocalizedString("UI_Multiplayer_Error_DifferentVersion");

    // 다음 연결과의 지연 시간을 계산
    public static float CalculateLatency(NetworkConnectionToClient conn) {
        // A null connection counts as zero latency.
        if (conn == null) return 0f;

        // 부드러운 방식 RTT(Round-Trip Time)을 사용
        float latency = (float)((conn.rtt) * 0.66);

        // 최대 레이턴시 제한
        if (latency > 0.25f) { 
            return 0.25f; 
        }
        return latency;
    }

    private bool isApplicationQuitting = false;

    public override void OnApplicationQuit() {
        Debug.Log("OnApplicationQuit");
        // Read in OnClientDisconnect so that quitting the game does not show the host-disconnected
        // popups.
        isApplicationQuitting = true;
        base.OnApplicationQuit();
    }
    // 서버 및 호스트 클라이언트의 초기화 메서드
    public override void OnStartServer() {
        base.OnStartServer();
        Debug.Log($"서버 최초 시작");
        // Reset on every server start so player indices start at 0 again for each new session.
        serverPlayerIndex = 0;
        // The dungeon object must be spawned before NewGame, because NewGame calls into
        // DungeonManager.Instance.
        NetworkServer.Spawn(Instantiate(dungeonPrefab).gameObject);
        NewGame();
    }

    public override void OnStartClient() {
        base.OnStartClient();
        requestSelfLeave = false;
        Debug.Log("Start Client, network server active state is " + NetworkServer.active);
    }

    public override void OnServerConnect(NetworkConnectionToClient conn) {
        base.OnServerConnect(conn);
        if (GameTimeManager.Instance) {
            GameTimeManager.Instance.UpdatePauseState();
        }
    }
    public override void OnServerDisconnect(NetworkConnectionToClient conn) {
        base.OnServerDisconnect(conn);
        try {
            Debug.Log($"Server : disconnected {conn}");
            if (NetworkServer.connections.Count > 0) {
                // Stops if the first connection has no player yet, which skips the game-over check
                // and the pause update below.
                if (NetworkServer.connections[0].identity == null) { return; }
                PlayerSpawner spawner = NetworkServer.connections[0].identity.GetComponent<PlayerSpawner>();
                int livingCharacter = 0;
                foreach (var kvp in NetworkServer.connections) {
                    var elem = kvp.Value;
                    // A connection with no identity or UnitAvatar throws here; the catch only logs
                    // it, so the pause update is skipped.
                    if (elem.identity.GetComponent<UnitAvatar>().IsDead == false) livingCharacter++;
                }
                // Game over is sent only when none of the remaining players is alive.
                if (livingCharacter == 0) spawner.RpcGameOver();
            }
            if (GameTimeManager.Instance) {
                GameTimeManager.Instance.UpdatePauseState();
            }
        }
        catch (Exception ex) {
            Debug.LogError("Error occurred while OnServerDisconnect : " + ex.Message);
        }
    }
    // 클라이언트측에서 서버에 연결되었을 때 호출됨
    public override void OnClientConnect() {
        base.OnClientConnect();
        if (GameTimeManager.Instance) {
            GameTimeManager.Instance.UpdatePauseState();
        }
        HideConnectingScreen(); // 만약 기다리는 화면이 있다면 제거
    }
    // 클라이언트측에서 서버와 연결이 끊어졌을 때 호출됨
    public override void OnClientDisconnect() {
        base.OnClientDisconnect();
        HideConnectingScreen(); // 만약 기다리는 화면이 있다면 제거
        // Both calls above still run while the game is quitting; everything after this line is
        // skipped.
        if (isApplicationQuitting) return;
        Debug.Log("Client Disonnect");
        try {
            // 시간을 원래대로 돌리기
            if (GameTimeManager.Instance) {
                GameTimeManager.Instance.UpdatePauseState();
            }
            if (CombatManager.Instance) {
                CombatManager.Instance.ResetSession();
            }

            // When the player chose to leave, the UI teardown, popups and lobby leave below are
            // skipped.
            if (UIManager.Instance && requestSelfLeave == false) {
                Debug.Log("Close All UI");
                // Walks both stacks from the end so that closing a window does not shift the
                // indices still to be visited.
                for (int i = UIManager.Instance.AllControlStack.Count - 1; i >= 0; i--) {
                    for (int j = UIManager.Instance.AllControlStack[i].Count - 1; j >= 0; j--) {
                        // 오버로드 된 Close() 메서드를 실행할 수 있는 예외 목록
                        if (UIManager.Instance.AllControlStack[i][j] is UI_GameOverLabel) continue;
                        UIManager.Instance.AllControlStack[i][j].Close();
                    }
                }
                // 던전에서 결계를 깨서 없어진 경우 (내가 호스트 피해서 간 경우)
                if (BratavexNetworkAuthenticator.AccessDeny_InDungeon) {
                    if(!UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened) UIManager.Instance.GetElement<UI_GameOverLabel>().Open();
                    UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("HOST DISCONNECTED.", null);
                }
                // 마을과 던전 모두 대응
                else {
                    UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("HOST DISCONNECTED.",() => {
                        GoToTitleScene();
                    });
                }

                GameObject steamManager = SingletonObject.Find("SteamManager");
                // Leaves the Steam lobby too, so the player is not left in a lobby whose host is
                // gone.
                if (steamManager && steamManager.TryGetComponent<LobbyManager>(out var lobbyManager)) {
                    if (lobbyManager.HasLobby) {
                        lobbyManager.Leave();
                    }
                }
            }
        }
        catch (Exception ex) {
            Debug.LogException(ex);
        }
    }
    public void GoToTitleScene() {
        Debug.Log("Go To Title Scene");
        if (SceneManager.GetActiveScene().name != titleSceneName) StartCoroutine(GoToTitleSceneCoroutine());
    }
    private IEnumerator GoToTitleSceneCoroutine() {
        // 스팸을 방지하기 위한 키
        if (SteamInvitation.waitForExternalConnect) {
            Debug.Log("GoToTitleScene : 이미 외부 연결 대기중");
            yield break;
        }
        SteamInvitation.waitForExternalConnect = true;
        if (ScreenFader.Instance) {
            ScreenFader.Instance.ClearLoadingScreen();
            ScreenFader.Instance.loadingScreenImage.alpha = 1f;
        }
        // Waits 1.2 s behind a fully opaque loading screen before loading the scene.
        yield return new WaitForSeconds(1.2f);
        if (SceneManager.GetActiveScene().name != titleSceneName) SceneManager.LoadScene(titleSceneName);
        // The lock is released after the load request, so the next disconnect can navigate again.
        SteamInvitation.waitForExternalConnect = false;
    }
    // 서버에서 씬이 변경될 때 호출됨
    public override void OnServerSceneChanged(string sceneName)
    {
        base.OnServerSceneChanged(sceneName);
        try {
            Debug.Log("OnServerSceneChanged");
            // ScreenFader may be missing; the exception is only logged so the scene-change
            // handling still completes.
            ScreenFader.Instance.ClearLoadingScreen();
            ScreenFader.Instance.loadingScreenImage.alpha = 1f;
        }
        catch (System.Exception e) {
            Debug.LogException(e);
        }
    }

    // 클라이언트에서 씬이 변경될 때 호출됨
    public override void OnClientSceneChanged() {
        base.OnClientSceneChanged();
        try {
            Debug.Log("OnClientSceneChanged");
            ScreenFader.Instance.ClearLoadingScreen();
            ScreenFader.Instance.loadingScreenImage.alpha = 1f;
        } catch (Exception e) {
            Debug.LogException(e);
        }
    }
    /// <summary>
    /// Server only; keeps the players, their attached objects and the dungeon, and destroys every
    /// other spawned network object.
    /// </summary>
    public void ClearNetworkObjects() {
        // 1. Orb 삭제
        HPOrb.ClearExpInstances(); // 재우기
        Exp.ClearExpInstances(); // Exp : 재우기
        Dice.ClearDiceInstances(); // Dice : 재우기
        Money.ClearMoneyInstances(); // 재우기
        Item.ClearItemInstances(); // 재우기

        // 2. 보존 대상이 아닌 네트워크 객체 제거
        var spawnedIdArr = new List<NetworkIdentity>(NetworkServer.spawned.Values);
        for (int i = spawnedIdArr.Count - 1; i >= 0; i--) {
            if (spawnedIdArr[i].TryGetComponent<NetworkPlayer>(out var np)) {} // 플레이어 객체 : 패스
            else if (spawnedIdArr[i].TryGetComponent<DungeonManager>(out var dm)) {} // 던전 객체 : 패스
            else if (spawnedIdArr[i].TryGetComponent<PlayerAvatarAim>(out var _)) { } // 플레이어 어빌리티 : 패스
            else if (spawnedIdArr[i].TryGetComponent<AvatarSpawn_Apperance>(out var _1)) { } // 캐릭터 외형 : 패스
            else if (spawnedIdArr[i].TryGetComponent<FarmAbility>(out var _2)) {} // 플레이어 농사 어빌리티 : 패스
            else if (spawnedIdArr[i].TryGetComponent<PassiveObjectMetadata>(out var _3)) {} // 패시브 오브젝트 : 패스
            else if (spawnedIdArr[i].TryGetComponent<Charm_Basic>(out var _4)) {} // 참 : 패스
            else if (spawnedIdArr[i].TryGetComponent<StoneTablet>(out var _5)) { } // 고대 유물 : 패스
            else if (spawnedIdArr[i].TryGetComponent<UnitElemental_DarkCloud>(out var _6)) { } // 다크클라우드 : 패스
            else if (spawnedIdArr[i].TryGetComponent<UnitElemental_FlameGround>(out var _7)) { } // 화염 지대 : 패스
            else if (spawnedIdArr[i].TryGetComponent<CharacterBuff>(out var _8)) { }
            else {
                NetworkServer.Destroy(spawnedIdArr[i].gameObject);
            }
        }
    }

    public void NewGame()
    {
        Debug.Log("New Game (Serverside call)");
        #region SetSeed
        // The seed is made once per run and kept; later calls, such as restarts, reuse the stored
        // value.
        if(!SaveManager.CurrentRun.ContainsKey("Seed"))
        {
            int seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            SaveManager.CurrentRun.SetInt("Seed",seed);
        }

        int seed2 = SaveManager.CurrentRun.GetInt("Seed",-1);
        Debug.Log($"<color=lime>Seed = {seed2}</color>");

        #endregion

        int raceId;
        // Force 우선
        if(forceChapter != -1)
        {
            raceId = forceChapter;
            SaveManager.CurrentRun.SetInt("CurrentGame",raceId);
        }
        // 기존에 선택된 게임이 없는 경우
        else if(!SaveManager.CurrentRun.ContainsKey("CurrentGame"))
        {
            int chapter3ClearCount = SaveManager.Current.GetInt("Chapter3ClearCount",0);

            // 달돌이 시나리오는 게임 오버시 항상 1층으로 시작. 챕터 클리어 하면 원래대로 돌아옴.
            if(SwitchManager.GetDestinySwitch("MoleScenario",default)) {
                raceId = 100;
            }

            // 프롤로그
            else if (!SwitchManager.GetDestinySwitch("PrologueClear",default))
            {
                raceId = 0;
            }
            // 이미 챕터3 이상을 진행한 경우 : 클리어 횟수에 따른 굴림?
            else if(chapter3ClearCount > 0)
            {
                // 1회차 클리어
                if(chapter3ClearCount >= 1 && !SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_1",default)) {
                    // 챕터 2로
                    raceId = 12;
                }
                // 2회차 클리어
                else if(chapter3ClearCount >= 2 && !SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_2",default)) {
                    // 챕터 2로
                    raceId = 12;
                }
                // 3회차 클리어
                else if(chapter3ClearCount >= 3 && !SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_3",default)) {
                    // 챕터 2로
                    raceId = 12;
                }
                // 4회차 클리어 이상
                else {
                    // 베오른놀 월드로
                    raceId = 13;
                    // Uses the first current main-quest node that names a target race; if none
                    // does, the race stays 13.
                    foreach(var e in QuestDatabase.GetCurrentMainQuestNode(SaveManager.Current))
                    {
                        if(e.targetRaceId != -1) {
                            Debug.Log($"Target Race Id = {e.targetRaceId}");
                            raceId = e.targetRaceId;
                            break;
                        }
                    }
                }
            }
            // 챕터 3을 클리어 했는데 챕터 3 클리어 횟수가 0인 경우
            else if(SwitchManager.GetDestinySwitch("Chapter2Clear",default)) {
                // 베오른놀 월드로
                raceId = 13;
            }
            // 챕터 1을 클리어 했을 경우
            else if(SwitchManager.GetDestinySwitch("Chapter1Clear",default)) {
                // The cutscene defaults to on when the save has no value for this key.
                if(SaveManager.Current.GetBool("Chapter2BeginCutSceneEvent", true)) {
                    // Spawned far outside the play area, at (-1000, -1000).
                    Instantiate(chapter2BeginCutScenePrefab, new Vector3(-1000,-1000), Quaternion.identity);
                }
                // 챕터 2로
                raceId = 9;
            }
            // 최초 죽음 컷씬을 봤을 경우
            else if(SaveManager.Current.GetBool("FirstDeathCutScene")) {
                raceId = 7;
            }
            // 그 외의 경우
            else {
                raceId = 6;
            }
            SaveManager.CurrentRun.SetInt("CurrentGame",raceId);
        }
        // 기존에 선택된 게임이 있는 경우
        else
        {
            // Falls back to race 6 if the key was removed after the ContainsKey check.
            raceId = SaveManager.CurrentRun.GetInt("CurrentGame",6);

            // 죽음의 숲(11)은 더 이상 메인 던전이 아님. 10으로 대체됨
            if(raceId==11)
            {
                raceId = 10;
                SaveManager.CurrentRun.SetInt("CurrentGame",raceId);
            }
        }

        var race = RaceDatabase.FindById(raceId);

        RuntimeFactionManager.Instance.CreateNewRelation(race.defaultRelation);

        // 1. Dungeon Init 하기
        DungeonManager.Instance.LoadDungeon();

        // 2. 글로벌 아이템 옵션 등 부여 정보 초기화
        // globalItemStatTable 로드
        {
            // Entries are stored as indexed key/value pairs; the table is cleared in
            // RestartGameCoroutine before this runs again, since Add throws on a repeated key.
            int globalItemStatCount = SaveManager.CurrentRun.GetInt("GlobalItemStatCount",0);
            for(int i=0;i<globalItemStatCount;i++) {
                string key = SaveManager.CurrentRun.GetString($"GlobalItemStatCount{i}_Key","");
                string value = SaveManager.CurrentRun.GetString($"GlobalItemStatCount{i}_Value","");
                DungeonManager.Instance.globalItemStatTable.Add(key,value);
            }
        }
        // 3. 챕터 2의 시작이거나 챕터 4 일 경우 시간 초기화
        if(raceId == 8 || raceId == 9) {
            DungeonManager.Instance.SetTime(0f);
        }
        // 4. 그 외의 경우 중간 시간(0.5)으로 시작
        else {
            DungeonManager.Instance.SetTime(0.5f);
        }

        // 5. Hard Mode가 켜져 있을 경우 Hard Mode 활성화
        HardModeManager.Instance.ActivateHardModeOnServer(raceId);
    }
    // 서버 호출이어야 함
    public void RestartGame(bool firstDeath = false, int forceChapter = -1)
    {
        // Stops overlapping restarts; the flag is cleared only at the end of the coroutine.
        if(restarting) return;
        Debug.Log("리스타트 (forceChapter = " + forceChapter + ")");
        restarting = true;
        this.forceChapter = forceChapter;
        StartCoroutine(RestartGameCoroutine(firstDeath));
    }

    private IEnumerator RestartGameCoroutine(bool firstDeath)
    {
        // Spawn도 제거하기
        foreach (var kvp in NetworkServer.connections)
        {
            try
            {
                if (kvp.Value == null || kvp.Value.identity == null) { continue; }

                // 플레이어들의 장비를 모두 제거
                var miracle = kvp.Value.identity.GetComponent<MiracleController>();
                // Miracles are cleared first so their statuses come off before the equipment they
                // depend on is removed.
                if(miracle) miracle.ClearMiracle(); // 기적 상태를 해제해주고 그 이후에 장비 제거
                var player = kvp.Value.identity.GetComponent<PlayerAvatar>();
                if (player)
                {
                    player.Inventory.ForceRemoveAll(); // 인벤토리 정보 초기화
                    player.Inventory.ClearDungeonTempLevels(); // 상점, 한계 돌파 이런 곳에서 얻는 추가 레벨을 제거
                    player.Inventory.ClearItemDropBonus(); // "이번 스테이지"의 희귀도 보정 제거
                    player.Inventory.NetworkadaptiveItemDropBonus = 0;
                    player.spawner.consumeFruitSkewerBonus.Clear();
                    player.spawner.NetworkadditionalAdaptiveItemDropBonus = 0;
                    player.ClearBuffs(); // 각종 버프 제거
                    player.SetMoney(0); // 소지금 돈을 제거
                    player.NetworkreservedMp = 0;
                    player.NetworkreceivedDamage = 0; // 받은 데미지 리셋
                    player.NetworkreceivedShieldDamage = 0; // 쉴드를 깐 캐릭터가 받은 데미지 리셋
                    player.ClearOrphanedStatusInstance(); // 민감도(jealosy) 등의 어나니머스 컴포넌트를 머리에서 제거
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("RestartGameCoroutine : Error resetting player data : " + ex.Message + " ///// " + ex.StackTrace);
                Debug.LogException(ex);
            }
        }
        // 글로벌 아이템 옵션 등 부여 정보 초기화
        DungeonManager.Instance.globalItemStatTable.Clear();

        // 혹시 씬 로딩까지 가지 않을 경우를 대비해 임시 저장물을 제거
        // 현재 저장 슬롯을 가져옴
        string current = OptionsBinding.Instance.Options.GetString("SelectedProfile", SaveManager.defaultSlotName);
        // 저장 슬롯에 대한 임시 파일이 있을 경우 제거
        SaveManager.DeleteFile(current+"TMP",true);
        yield return new WaitForSeconds(0.1f);

        // 서버 주인공의 임시 저장 파일 갈아치우기
        SaveManager.CreateNewTMP(current);
        yield return new WaitForSeconds(0.1f);

        // 처음 죽을 경우 이벤트 설정 스위치 추가
        if(firstDeath) {
            SaveManager.Current.SetBool("FirstDeathCutScene",true);
            SaveManager.Save(true);
        }

        // 클라이언트 쪽에서 Reset 요청이 없어도 혼자서 리셋해버리기

        // 3. 몹, 바닥에 떨어진 물건 등의 정리
        ClearNetworkObjects();
        yield return new WaitForSeconds(0.1f);

        // 5. 새 게임 시작
        NewGame();

        // 7. 플레이어 스폰
        foreach (var kvp in NetworkServer.connections)
        {
            try
            {
                if (kvp.Value == null || kvp.Value.identity == null) { continue; }
                var spawner = kvp.Value.identity.GetComponent<PlayerSpawner>();
                if (spawner) {
                    // 999 is passed on a first death and 0 on any other restart.
                    spawner.RestartNewGame(firstDeath ? 999 : 0);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("RestartGameCoroutine : Error restarting player : " + ex.Message + " ///// " + ex.StackTrace);
                Debug.LogException(ex);
            }
        }
        // 8. 다시 시작해도 된다고 표시
        yield return new WaitForSeconds(1f);
        forceChapter = -1; // Force 해제
        restarting = false;
    }

    // 연결 대기 화면을 보여주는 메서드
    public void ShowConnectingScreen() {
        // Only returns early when a screen already exists; otherwise nothing is created here.
        if (connectingScreenInstance) {
            return; // 이미 화면이 표시된 경우 다시 생성하지 않음
        }
    }

    // 연결 대기 화면을 제거하는 메서드
    public void HideConnectingScreen() {
        if (connectingScreenInstance) {
            Destroy(connectingScreenInstance);
            connectingScreenInstance = null;
        }
    }

    [Header("ConnectingScreen")]
    public GameObject connectingScreenPrefab; // 연결 대기 화면 UI 프리팹
    /// <summary>
    /// Static, so the instance stays shared even if the manager object is replaced.
    /// </summary>
    private static GameObject connectingScreenInstance; // 생성된 인스턴스
}
