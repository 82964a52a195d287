/*
 * Runs a server-driven ambush arena. While idle, it watches for a player entering a detect
 * rectangle. It then cuts power at set points, confines players, their followers and the spawned
 * monsters to a prevent rectangle, and releases monster waves phase by phase until the last wave
 * is cleared. On the server, Update drives the battlePhase state machine, ServerBeginSpawn arms a
 * short wait, and SpawnCoroutine creates, scales and registers each wave's units before switching
 * to InBattle. Clearing restores power, sets switches, drops a reward per connection and reports
 * quest progress. Clients follow through two RPCs and the synced playerPrevent flag, which
 * confines their observed avatar and may lock the camera; the whole setup round-trips through
 * Import and Export as XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Mirror;
using UnityEngine;

/// <summary>
/// All area corners, spawn positions, power points and offsets are offsets from transform.position.
/// In each _lb/_rt pair, the inside tests require x and y to be at least lb and at most rt, so lb
/// must be the smaller corner on both axes or no position ever counts as inside.
/// </summary>
public class EnemySpawner : NetworkAreaProp, IXml, IRandomID
{
	/// <summary>
	/// Stays -1 until SetRandomID is called. ServerBeginSpawn(0) seeds spawnSeed with it, so the
	/// same ID gives the same seeded spawn positions, variant picks and unit IDs. CreateReward adds
	/// it to each player's RandomID for that player's reward.
	/// </summary>
	public int RandomID { get; private set; } = -1;

	[Header("Phase")]
	private EBattlePhase battlePhase;
	/// <summary>
	/// Copied from the current phase when its wave starts; the last phase always uses CLEAR
	/// regardless of its own setting.
	/// </summary>
	private SpawnPhaseClearType clearType;

	[Header("Detect Area")]
	public Vector2 detectArea_lb = Vector2.zero;
	public Vector2 detectArea_rt = Vector2.zero;

	[Header("Prevent Area")]
	[SyncVar]
    public Vector2 playerPreventArea_lb = Vector2.zero;
	[SyncVar]
    public Vector2 playerPreventArea_rt = Vector2.zero;

    [Header("Spawn")]
    public bool spawnEnabled = true;
    /// <summary>
    /// One entry per wave, run in list order; the last entry's wave must be cleared completely to
    /// finish the battle.
    /// </summary>
    public List<MonsterSpawnPhase> spawnDatasByPhase = new List<MonsterSpawnPhase>();
    /// <summary>
    /// Every unit spawned this battle, across all phases. It is only emptied when the final phase
    /// is cleared, so living units from earlier waves still count toward later waves' remaining
    /// totals.
    /// </summary>
    private List<UnitAvatar> spawned = new List<UnitAvatar>();

    [Header("Sound")]
    public FMODUnity.StudioEventEmitter beginSpawnSoundEvent;
    public FMODUnity.StudioEventEmitter spawnSoundEvent;
    public bool useCorpseRemover;

    /// <summary>
    /// Index into spawnDatasByPhase of the wave now spawning or being fought.
    /// </summary>
    private int currentSpawnPhase;
    [SyncVar]
    public bool playerPrevent;
    /// <summary>
    /// Client-side record that this spawner has confined the observed avatar, so confinement is
    /// applied once and lifted once.
    /// </summary>
    private bool hasPlayerPrevented;

    [Header("Spawn Bonus")]
    public int expBonus;
    public float additionalHPPercent;
    public float additionalAtkPercent;
    public int additionalDefense;

    [Header("Server Challengers")]
    private List<PlayerAvatar> challengers = new List<PlayerAvatar>();
    /// <summary>
    /// Wait between a wave being begun and its units starting to spawn; ServerBeginSpawn sets its
    /// length per phase.
    /// </summary>
    private Timer spawnWaitTimer = new Timer(1.5f);

    [Header("Reward Treasure Box")]
    public string sephiritePrefabResource = "Sephirite";
    public bool hasReward = true;
    public Vector2 rewardOffset = Vector2.zero;

    [Header("Close Door Points")]
    public List<Vector2> powerPoints = new List<Vector2>();

    [Header("Close Door Points")]
    public List<string> setSwitchesWhenCleared = new List<string>();

    [Header("Camera Lock")]
    public bool useCameraLock;
    public Vector2 cameraLockPosition = Vector2.zero;
    /// <summary>
    /// Client-only; true while this spawner holds the camera lock.
    /// </summary>
    private bool cameraLocked;

    [Header("Parent")]
    public FloorGenerator parent;

    /// <summary>
    /// Created in ServerBeginSpawn(0) and reused by later phases, so every wave of one battle draws
    /// from a single seeded stream.
    /// </summary>
    private System.Random spawnSeed;
    /// <summary>
    /// Shared hit buffer for the non-allocating casts in Update; only whether the hit count is zero
    /// is used.
    /// </summary>
    private RaycastHit2D[] hits = new RaycastHit2D[20];

    private TopdownActorRenderingMetadata TopdownActor { get; set; }

    
    
    /// <summary>
    /// Raised on the server only: OnStart when the battle begins, OnClear when the last wave is
    /// cleared, and OnNextPhase right after each later wave is begun.
    /// </summary>
    public event Action OnStart;
    public event Action OnClear;
    public event Action OnNextPhase;

    #region Mirror
    /// <summary>
    /// When a parent FloorGenerator is set, looks up its stage on the server and copies the stage's
    /// HP and attack percentages into this spawner. Defense becomes the stage's bonus plus
    /// DungeonManager's hard-mode defense for that stage, and SpawnCoroutine applies all three to
    /// every unit. If no stage is found, the current values stay. An exception is logged, and any
    /// field not yet overwritten keeps its value.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        
        if (parent)
        {
            try
            {
                Debug.Log("Try to Sync Boss Spawner's stats");
                Debug.Log(parent);
                if (parent.DataOnServer != null)
                {
                    Debug.Log(parent.DataOnServer);
                    StageEntity stageData = DungeonManager.Instance.FindStage(parent.DataOnServer.stageName);
                    if (stageData)
                    {

                        Debug.Log($"<color=green>Stage Found. Sync Boss Spawner's statswith {stageData.name}, (HPAdd:{stageData.additionalHP}%, ATKAdd:{stageData.additionalATK}%, DEFAdd:{stageData.additionalDEF})</color>");
                        additionalHPPercent = stageData.additionalHP;
                        additionalAtkPercent = stageData.additionalATK;
                        additionalDefense = stageData.additionalDEF + DungeonManager.Instance.GetHardModeDefense(stageData.name);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error Sync Boss Spawner's stats: {e}");
            }
        }
        else
        {
            // Without a parent, the bonus fields keep their Inspector or XML values.
            Debug.LogError("<color=red>Stage could not be found.</color>");
        }
    }

    /// <summary>
    /// If this spawner confined the observed avatar on this client, that confinement is lifted here
    /// so the player is not left boxed in after the spawner is gone.
    /// </summary>
    protected override void OnDestroy()
	{
		base.OnDestroy();

		if(hasPlayerPrevented && GameCamera.Instance)
		{
			var observer = GameCamera.Instance.Observer;
			if (observer)
			{
				observer.TopdownRigidbody.ResetPreventPosition(1);
			}
		}
	}

    #endregion

    /// <summary>
    /// Editor drawing only. Power points appear as small spheres, and each phase's entries use that
    /// phase's color from the table below (phase 0 red, phase 1 orange, and so on). The reward
    /// point is drawn in blue, the camera lock point in red when used, and both areas in yellow.
    /// </summary>
    private void OnDrawGizmos()
    {
        foreach (var item in powerPoints)
        {
            Gizmos.DrawWireSphere(transform.position + (Vector3)item, 0.25f);
        }

        Color[] colors = new Color[]
        {
            Color.red,
            new Color(1, 0.5f, 0),
            Color.yellow,
            Color.gray,
            Color.cyan,
            Color.blue,
            Color.magenta,
        };

        Gizmos.DrawWireSphere(transform.position, 0.1f);

        for (int i = 0; i < this.spawnDatasByPhase.Count; i++)
        {
            Gizmos.color = colors[i];
            foreach (var spawnData in this.spawnDatasByPhase[i].spawnDatas)
            {
                if (spawnData.isRandomPosition)
                {
                    // A random entry is drawn as the box spanning its two corners; for example,
                    // position (2,3) and position2 (-2,1) give size (4,2) centred at offset (0,2).
                    Vector2 size = spawnData.position - spawnData.position2;
                    size = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y));

                    Vector2 pos = (spawnData.position + spawnData.position2) / 2;
                    Gizmos.DrawWireCube(transform.position + (Vector3)pos, size);
                }
                else
                {
                    Gizmos.DrawWireSphere(transform.position + (Vector3)spawnData.position, 1f);
                }
            }
        }

        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(this.transform.position + (Vector3)rewardOffset, 0.33f);

        if(useCameraLock)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(this.transform.position + (Vector3)cameraLockPosition, 0.33f);
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (detectArea_lb + detectArea_rt)/2, detectArea_rt - detectArea_lb);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (playerPreventArea_lb + playerPreventArea_rt)/2, playerPreventArea_rt - playerPreventArea_lb);
    }

    /// <summary>
    /// The spawner's body is hidden from the start whenever it has rendering metadata.
    /// </summary>
    private void Awake()
    {
        // TopdownActor 초기화
        this.TopdownActor = this.GetComponent<TopdownActorRenderingMetadata>();
        if (this.TopdownActor)
        {
            this.TopdownActor.bodyWrapper.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Server part: first keeps the challenger list in step with the battle, then advances
        // battlePhase.
        if (isServer)
        {
            // 배틀중인 플레이어 상태 확인
            if (this.battlePhase == EBattlePhase.FirstSpawn || this.battlePhase == EBattlePhase.Spawn || this.battlePhase == EBattlePhase.InBattle)
            {
                // 관전자 조회
                foreach (var item in NetworkServer.connections.Values)
                {
                    // Connections without a spawned identity are skipped.
                    if (item.identity)
                    {
                        var avatar = item.identity.GetComponent<PlayerAvatar>();

                        // A known challenger is only watched for death. When dead, it stops
                        // battling, and its followers are released with the same first argument 1
                        // used by every PreventPosition call here. It is then dropped, so it can
                        // rejoin later if alive and inside the prevent area.
                        if (challengers.Contains(avatar))
                        {
                            // 죽은 사람 제거
                            if (avatar.IsDead)
                            {
                                Debug.Log($"{avatar} 전투 에어리어에 정착 해제");

                                // 전투 종료시
                                avatar.StopBattle();

                                // 부하 정착 해제
                                foreach (var follower in avatar.followers)
                                {
                                    if (follower)
                                    {
                                        follower.TopdownRigidbody.ResetPreventPosition(1);
                                    }
                                }

                                challengers.Remove(avatar);
                            }
                        }
                        else
                        {
                            // Anyone not yet a challenger joins once alive and inside the prevent
                            // rectangle, edges included. This is the prevent area, not the detect
                            // area, so late arrivals must reach the arena itself.
                            if (avatar && !avatar.IsDead)
                            {
                                var minPos = (Vector2)transform.position + playerPreventArea_lb;
                                var maxPos = (Vector2)transform.position + playerPreventArea_rt;
                                var avatarPos = avatar.transform.position;

                                if (avatarPos.x >= minPos.x && avatarPos.y >= minPos.y && avatarPos.x <= maxPos.x && avatarPos.y <= maxPos.y)
                                {
                                    Debug.Log($"{avatar} 전투 에어리어에 정착");

                                    // Battle 시작여부 체크 및 처리
                                    avatar.StartBattle();

                                    // 부하도 
                                    foreach (var follower in avatar.followers)
                                    {
                                        if (follower)
                                        {
                                            // Follower radius comes from its size.x, or 0 without
                                            // rendering metadata. A radius of 0 makes the
                                            // candidate distance just 0.25 to 0.5 and the circle
                                            // check zero-sized.
                                            float avatarRadius = 0;
                                            if (follower.TopdownActor)
                                            {
                                                avatarRadius = follower.TopdownActor.size.x;
                                            }

                                            Vector3 validPosition;
                                            // Up to 100 random candidates are tried before giving
                                            // up.
                                            int retryCount = 100;
                                            do
                                            {
                                                var randOffset = (Vector3)UnityEngine.Random.insideUnitCircle;
                                                // The candidate lies in a random direction at radius
                                                // plus 0.25 to 0.5; for example, a radius of 0.5
                                                // places it 0.75 to 1.0 from the avatar.
                                                validPosition = avatar.transform.position + (randOffset.normalized * (avatarRadius + UnityEngine.Random.Range(0.25f, 0.5f)));

                                                var direction = (Vector2)(validPosition - avatar.transform.position);
                                                // The ray runs from the avatar to 0.75 of the radius
                                                // past the candidate, so blocking geometry between
                                                // them or just beyond the candidate rejects it.
                                                int hitNum = Physics2D.RaycastNonAlloc(avatar.transform.position, direction.normalized, hits, direction.magnitude + avatarRadius*0.75f, CombatManager.BlockCharacterLayerMask);
                                                if (hitNum == 0)
                                                {
                                                    // With a zero direction, the circle cast acts as an
                                                    // overlap test at the candidate using 0.75 of the
                                                    // radius.
                                                    int circleCastNum = Physics2D.CircleCastNonAlloc(validPosition, avatarRadius*0.75f, Vector2.zero, hits, Mathf.Infinity, CombatManager.BlockCharacterLayerMask);
                                                    if(circleCastNum == 0)
                                                    {
                                                        break;
                                                    }
                                                }

                                                --retryCount;

                                                if (retryCount <= 0)
                                                {
                                                    // After 100 failures, the follower is placed on the
                                                    // avatar's own position.
                                                    validPosition = avatar.transform.position;
                                                    break;
                                                }

                                            } while (true);

                                            follower.ReqSetPosition(validPosition, true);
                                            // Followers are kept 1.125 inside each edge of the
                                            // prevent area. For example, lb (-10,-5) and rt (10,5)
                                            // allow offsets from (-8.875,-3.875) to (8.875,3.875)
                                            // around the spawner.
                                            follower.TopdownRigidbody.PreventPosition(1, minPos + Vector2.one * 1.125f, maxPos - Vector2.one * 1.125f);
                                        }
                                    }

                                    challengers.Add(avatar);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // In None and End, every remaining challenger is released; the loop runs backwards
                // because entries are removed by index while iterating.
                for (int i = challengers.Count - 1; i >= 0; i--)
                {
                    Debug.Log($"{challengers[i]} 전투 에어리어에 정착 해제");
                    // Battle 종료 및 Clear 이벤트
                    challengers[i].StopBattle();
                    // Unlike the death path above, this path also raises the avatar's
                    // OnEndSpawnerBattle.
                    challengers[i].OnEndSpawnerBattle?.Invoke();

                    foreach (var follower in challengers[i].followers)
                    {
                        if (follower)
                        {
                            follower.TopdownRigidbody.ResetPreventPosition(1);
                        }
                    }

                    challengers.RemoveAt(i);
                }
            }

            // 상태 업데이트 확인
            if (this.battlePhase == EBattlePhase.None)
            {
                // No battle starts while a loading screen is still visible. On a host, this return
                // also skips the client part below for this frame.
                if(ScreenFader.Instance && ScreenFader.Instance.loadingScreenImage.alpha > 0.01f)
                {
                    return;
                }

                // 준비가 끝났는가
                if (this.spawnEnabled)
                {
                    // 감지 범위 체크
                    foreach (var item in NetworkServer.connections.Values)
                    {
                        // Any connected player inside the detect rectangle, edges included,
                        // triggers the battle.
                        if (item.identity && item.identity.TryGetComponent(out PlayerAvatar avatar))
                        {
                            var minPos = (Vector2)transform.position + detectArea_lb;
                            var maxPos = (Vector2)transform.position + detectArea_rt;
                            var avatarPos = item.identity.transform.position;

                            if (avatarPos.x >= minPos.x && avatarPos.y >= minPos.y && avatarPos.x <= maxPos.x && avatarPos.y <= maxPos.y)
                            {
                                // 배틀 개시
                                ServerBattleBegin();
                                // The triggering avatar's floor and position are sent, so every
                                // client on that floor is pulled to the same spot.
                                RpcBattleBegin(avatar.currentFloorGuid, avatar.transform.position);
                            }
                        }
                    }
                }
            }
            else if (this.battlePhase == EBattlePhase.FirstSpawn)
            {
                // When spawnWaitTimer.Update reports true, the phase moves to Spawn before the
                // coroutine starts, so this branch cannot start it again next frame.
                if (spawnWaitTimer.Update(Time.deltaTime))
                {
                    this.battlePhase = EBattlePhase.Spawn;
                    StartCoroutine(SpawnCoroutine(this.currentSpawnPhase));
                }
            }
            else if (this.battlePhase == EBattlePhase.InBattle) // 전투 중
            {
                // Destroyed entries fail the Unity null test and dead ones are skipped, so only
                // living units count.
                int remainCnt = 0;
                foreach (var item in this.spawned)
                {
                    if (item && !item.IsDead)
                    {
                        ++remainCnt;
                    }
                }

                // 클리어 타입에 따른 다음 웨이브 생성 체크
                if ((this.clearType == SpawnPhaseClearType.CLEAR && remainCnt == 0) ||
                    (this.clearType == SpawnPhaseClearType.FEWREMAINING && remainCnt <= 2))
                {
                    // A CLEAR wave finishes at 0 living units and a FEWREMAINING wave at 2 or
                    // fewer. With three phases, meeting the condition in phase 2 clears the
                    // battle, while in phase 0 or 1 it begins the next phase.
                    if (this.currentSpawnPhase == this.spawnDatasByPhase.Count - 1)
                    {
                        this.spawned.Clear();
                        ServerBattleCleared(); //Server Method
                        RpcEndSpawner();
                    }
                    else
                    {
                        // This sets battlePhase back to FirstSpawn, so the InBattle check pauses
                        // until the new wave has fully spawned.
                        ServerBeginSpawn(this.currentSpawnPhase + 1);
                        OnNextPhase?.Invoke();
                    }
                }
            }
        }
        // Client part; on a host, both parts run in the same Update.
        if (isClient)
        {
            // 플레이어 전투 영역 정착
            if (GameCamera.Instance)
            {
                var av = GameCamera.Instance.Observer;
                // While playerPrevent is on and the observed avatar is alive, the avatar is
                // confined the first time it is inside the detect area. When playerPrevent is off
                // or the avatar is dead, an earlier confinement is lifted. An alive avatar outside
                // the detect area during a battle is left untouched.
                if (av)
                {
                    // 플레이어 이동 조건 제약
                    if (playerPrevent && !av.IsDead)
                    {
                        // Entry is judged against the detect rectangle, but the confinement
                        // applied is the prevent rectangle.
                        var minPos = (Vector2)transform.position + detectArea_lb;
                        var maxPos = (Vector2)transform.position + detectArea_rt;
                        var avatarPos = av.transform.position;

                        if (avatarPos.x >= minPos.x && avatarPos.y >= minPos.y && avatarPos.x <= maxPos.x && avatarPos.y <= maxPos.y)
                        {
                            // hasPlayerPrevented keeps PreventPosition from being reapplied every
                            // frame.
                            if (!hasPlayerPrevented)
                            {
                                var prevMinPos = (Vector2)transform.position + playerPreventArea_lb;
                                var prevMaxPos = (Vector2)transform.position + playerPreventArea_rt;

                                // 이동 제한 옵션 시작
                                av.TopdownRigidbody.PreventPosition(1, prevMinPos, prevMaxPos);
                                hasPlayerPrevented = true;
                            }
                            return;
                        }
                    }
                    else if (hasPlayerPrevented)
                    {
                        // 이동 제한 풀기
                        av.TopdownRigidbody.ResetPreventPosition(1);
                        hasPlayerPrevented = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The camera lock taken in RpcBattleBegin is given back when this object stops on a client.
    /// </summary>
    public override void OnStopClient()
    {
        base.OnStopClient();

        if (cameraLocked)
        {
        	GameCamera.Instance.targetTracker.UnlockPosition();
            cameraLocked = false;
        }
    }

    #region RPC
    /// <summary>
    /// Runs on every client and ignores an observed avatar that is already in battle or on a
    /// different floor than the trigger. Otherwise it moves the avatar to the trigger position,
    /// optionally locks the camera to the spawner's lock point, and shows the ambush alert.
    /// </summary>
    [ClientRpc]
    void RpcBattleBegin(string floorGuid, Vector3 position)
    {
        var avatar = GameCamera.Instance.Observer;
        if (!avatar || avatar.IsInBattle)
        {
            return;
        }

        //어느 층에 위치해있는가? -> 어느 층에 있어야하는가?
        if(avatar.currentFloorGuid != floorGuid)
        {
            return;
        }

        // Everyone on the floor starts from the triggering player's position, which the server
        // found inside the detect area.
        avatar.ReqSetPosition(position, true);

        // 카메라를 조정해줍니다. LockCamera -> [Camera follow] [Camera move]
        if (useCameraLock)
        {
            // Locks to the spawner position plus cameraLockPosition; OnStopClient and
            // RpcEndSpawner release it.
            GameCamera.Instance.targetTracker.LockPosition(this.transform.position + (Vector3)cameraLockPosition);
            cameraLocked = true;
        }

        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_BattleAlert>().AmbushAlert();
        }
    }

    /// <summary>
    /// Sent when the last wave is cleared; only clients that locked the camera unlock it.
    /// </summary>
    [ClientRpc]
    void RpcEndSpawner()
    {
        if(cameraLocked)
        {
            GameCamera.Instance.targetTracker.UnlockPosition();
        }
    }
    #endregion

    #region Server Method
    /// <summary>
    /// Starts a battle: raises OnStart, switches off every IPower near each power point, turns on
    /// playerPrevent for clients and begins phase 0. Update calls it when a player enters the
    /// detect area while battlePhase is None.
    /// </summary>
    [Server]
    public void ServerBattleBegin()
    {
        Debug.Log("Battle Begin");

        OnStart?.Invoke();

        // 전투 시작시 잠금
        foreach (var item in this.powerPoints)
        {
            // A circle cast with zero direction only finds colliders overlapping the 0.25 circle
            // at the point.
            foreach (var hit in Physics2D.CircleCastAll(transform.position + (Vector3)item, 0.25f, Vector2.zero))
            {
                var power = hit.transform.GetComponent<IPower>();
                if(power != null)
                {
                    power.SetPowerByLever(false);
                }
            }
        }
        playerPrevent = true;

        // 낮은 페이즈로부터 시작
        ServerBeginSpawn(0);
    }

    /// <summary>
    /// Ends the battle. battlePhase becomes End, which Update treats as idle, releasing all
    /// challengers, and clients drop confinement through playerPrevent. Power is then restored at
    /// the same points, switches are set, a reward is spawned and quest progress is added.
    /// </summary>
    [Server]
    public void ServerBattleCleared()
    {
        this.battlePhase = EBattlePhase.End;
        OnClear?.Invoke();

        playerPrevent = false;
        NetworkisMapElementUsed = true;

        // 전투 종료시 잠금 해제
        foreach (var item in this.powerPoints)
        {
            foreach (var hit in Physics2D.CircleCastAll(transform.position + (Vector3)item, 0.25f, Vector2.zero))
            {
                var power = hit.transform.GetComponent<IPower>();
                if (power != null)
                {
                    power.SetPowerByLever(true);
                }
            }
        }

        foreach (string item in this.setSwitchesWhenCleared)
        {
	        // "DoorA/false" sets DoorA to false, and "DoorA" alone sets it to true. The value goes
	        // through bool.Parse, so it must be true or false in any letter case. Any other slash
	        // count sets the text before the first slash to true.
	        string[] pairs = item.Split('/');
	        if (pairs.Length == 2)
	        {
		        SwitchManager.SetSwitch(pairs[0], bool.Parse(pairs[1]));
	        }
	        else
	        {
		        SwitchManager.SetSwitch(pairs[0], true);
	        }
        }

        // 보상 상자
        if (hasReward)
        {
            // The reward appears at the spawner position plus rewardOffset.
            StartCoroutine(this.CreateReward(this.transform.position + (Vector3)rewardOffset));
        }

        if (this.parent)
        {
            this.parent.AddQuestObjectiveProgress_BattleZoneClear();
        }
    }

    /// <summary>
    /// Arms a wave by recording its phase and setting battlePhase to FirstSpawn, so Update waits on
    /// spawnWaitTimer before starting SpawnCoroutine for it.
    /// </summary>
    [Server]
    private void ServerBeginSpawn(int phase)
    {
        this.battlePhase = EBattlePhase.FirstSpawn;
        this.currentSpawnPhase = phase;
        if (phase == 0)
        {
            // Reseeding at phase 0 makes each battle's seeded draws start the same way for a given
            // RandomID.
            spawnSeed = new System.Random(RandomID);

            // The first wave waits 0.5 on the timer and later waves 1.5.
            spawnWaitTimer.time = 0.5f;
        }
        else
        {
            spawnWaitTimer.time = 1.5f;
        }
        spawnWaitTimer.SetTimer(0);

        if (this.beginSpawnSoundEvent)
        {
            this.beginSpawnSoundEvent.Play();
        }
    }

    /// <summary>
    /// Spawns one phase's units in entry order, each entry waiting its delayBeforeSpawn first, then
    /// applies positioning, stat scaling, confinement and drop settings per unit. battlePhase stays
    /// Spawn throughout, so Update does not judge the wave until every unit exists. It becomes
    /// InBattle 0.25 seconds after the last unit.
    /// </summary>
    private IEnumerator SpawnCoroutine(int phase)
    {
        // 각 페이즈마다 정해진 스폰 프리팹을 생성
        {
            Debug.Log("SPAWN");

            // 소환될 유닛들
            if (phase == this.spawnDatasByPhase.Count - 1)
            {
                // The final phase is forced to CLEAR, so the battle only ends once every unit is
                // dead.
                this.clearType = SpawnPhaseClearType.CLEAR;
            }
            else
            {
                this.clearType = this.spawnDatasByPhase[phase].clearType;
            }

            foreach (var spawnData in this.spawnDatasByPhase[phase].spawnDatas)
            {
                // The delay applies once per entry, before the first of its count units; units
                // within one entry appear without further waiting.
                yield return new WaitForSeconds(spawnData.delayBeforeSpawn);

                var entity = spawnData.spawnEntity;

                for (int i = 0; i < spawnData.count; i++)
                {
                    Vector3 spawnPos;
                    if (spawnData.isRandomPosition)
                    {
                        do
                        {
                            // Random entries pick a point in the box between position and
                            // position2 from the seeded stream, retrying until a 0.5 circle there
                            // touches nothing on the block layer.
                            var minPos = new Vector3(Mathf.Min(spawnData.position.x, spawnData.position2.x), Mathf.Min(spawnData.position.y, spawnData.position2.y));
                            var maxPos = new Vector3(Mathf.Max(spawnData.position.x, spawnData.position2.x), Mathf.Max(spawnData.position.y, spawnData.position2.y));
                            spawnPos = this.transform.position + new Vector3(spawnSeed.GetFloat(minPos.x, maxPos.x), spawnSeed.GetFloat(minPos.y, maxPos.y));
                        }
                        while (Physics2D.CircleCast(spawnPos, 0.5f, Vector2.zero, 0, CombatManager.BlockCharacterLayerMask));
                    }
                    else
                    {
                        spawnPos = this.transform.position + (Vector3)spawnData.position;
                    }


                    // 랜덤 위치 오프셋
                    Vector3 spawnOffset = UnityEngine.Random.insideUnitCircle * 1f;

                    // 위치 검증
                    var raycastResult = Physics2D.Raycast(spawnPos, spawnOffset, 1f, CombatManager.BlockCharacterLayerMask);
                    // A random offset of up to 1 unit, drawn from UnityEngine.Random rather than
                    // spawnSeed, is added. A 1-unit ray along it checks for blockers, and on a hit
                    // the unit goes to the hit point pushed one unit out along the surface normal.
                    // The variant index passed to Spawn comes from the seeded stream, from 0 to
                    // spawnTargets.Length - 1.
                    Vector3 validSpawnPos;
                    if (raycastResult)
                    {
                        validSpawnPos = raycastResult.point + raycastResult.normal;
                    }
                    else
                    {
                        validSpawnPos = spawnPos + spawnOffset;
                    }

                    // 유닛 스폰
                    var unitAvatar = entity.Spawn(spawnSeed.Next(0, entity.spawnTargets.Length), validSpawnPos);
                    var unitAI = unitAvatar.GetComponent<UnitAI_NewBasic>();

                    // 스폰 연출
                    if (entity.apperance)
                    {
                        // Appearance data is looked up by the entity's appearance asset name and
                        // prepared before the object is spawned on the network.
                        var spawnApperance = DungeonManager.Instance.FindApperanceData(entity.apperance.name);
                        if (spawnApperance)
                        {
                            spawnApperance.ApperanceInitialize(unitAI);
                            StartCoroutine(spawnApperance.Appear(unitAI));
                        }
                    }

                    NetworkServer.Spawn(unitAvatar.gameObject);

                    // 몬스터 종류 강등
                    unitAvatar.monsterType = spawnData.monsterType;

                    // 추가 스테이터스 조정
                    unitAvatar.maxHp = unitAvatar.maxHp + unitAvatar.maxHp * (this.additionalHPPercent / 100);

                    // Each hard-mode key is optional. For example, TENACIOUSBODY 50 multiplies max
                    // HP by 1.5, while AGILECLAWS 20 adds 20 attack speed and 0.2 to the move
                    // speed multiplier.
                    if (HardModeManager.Instance.IsHardMode)
                    {
                        if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out int v))
                            unitAvatar.AddCustomStat(ECustomStat.AllDamageBonus, v);

                        if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out int hpv))
                            unitAvatar.maxHp = unitAvatar.maxHp + unitAvatar.maxHp * (hpv / 100f);

                        if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("AGILECLAWS", out v))
                        {
                            unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, v);
                            unitAvatar.NetworkmoveSpeedMultiplier = unitAvatar.moveSpeedMultiplier + v * 0.01f;
                        }
                    }

                    // playerNum counts connections beyond the first. With 3 connections, a Normal
                    // unit gets 1 + 2×0.6 = 2.2× max HP and +20 damage bonus, while other types
                    // get 2.9× and +30. This multiplies what the earlier steps left, so 1000 HP
                    // with a 20% stage bonus becomes 1200, then 2640 for a Normal unit.
                    if (NetworkServer.connections.Count > 1)
                    {
                        int playerNum = NetworkServer.connections.Count - 1;
                        if(unitAvatar.monsterType == EMonsterType.Normal)
                        {
                            unitAvatar.maxHp = unitAvatar.maxHp + unitAvatar.maxHp * (playerNum * 0.6f);
                            unitAvatar.AddCustomStat(ECustomStat.AllDamageBonus, playerNum * 10);
                        }
                        else
                        {
                            unitAvatar.maxHp = unitAvatar.maxHp + unitAvatar.maxHp * (playerNum * 0.95f);
                            unitAvatar.AddCustomStat(ECustomStat.AllDamageBonus, playerNum * 15);
                        }
                    }

                    // 풀피 채우기
                    unitAvatar.HealPercent(100f);

                    // Max HP is fully scaled before the 100% heal above, so units start at the
                    // scaled maximum. Attack is truncated to int: attack 15 with 10% gives 15 + 1
                    // = 16.
                    unitAvatar.attack = unitAvatar.attack + (int)(unitAvatar.attack * (this.additionalAtkPercent / 100f));
                    // Each unit's RandomID is the next draw of the seeded stream.
                    unitAvatar.SetRandomID(spawnSeed.Next());
                    unitAvatar.AddCustomStat(ECustomStat.DamageReduction, this.additionalDefense);

                    int percent = entity.superArmorPercent;
                    // Super armor is superArmorPercent of MaxHp; for example, 30 on a MaxHp of
                    // 2000 gives 600.
                    unitAvatar.TurnOnSuperArmor(unitAvatar.MaxHp * percent / 100f);

                    // 그 색적범위 밖으로 나가지 못 함
                    var preventMinPos = (Vector2)this.transform.position + playerPreventArea_lb + new Vector2(1f, 1f) * 1.125f;
                    var preventMaxPos = (Vector2)this.transform.position + playerPreventArea_rt - new Vector2(1f, 1f) * 1.125f;
                    // Units are held 1.125 inside each edge of the prevent area, the same margin
                    // used for followers.
                    unitAvatar.TopdownRigidbody.PreventPosition(1, preventMinPos, preventMaxPos);

                    // 유닛이 사망 시 바로 풀링시킴
                    unitAvatar.hideCorpseAfterDead = true;
                    
                    // 경험치 보너스, 돈 드랍율 조정
                    var corpseDropItem = unitAvatar.GetComponent<DropItemOnDie>();
                    // Units without DropItemOnDie keep their own drop behaviour.
                    if(corpseDropItem)
                    {
                        corpseDropItem.randomDropMoneyPercent = spawnData.moneyDropPercent;
                        corpseDropItem.SetEXPBonus(this.expBonus, 0);
                    }

                    // 시체 제거
                    if (this.useCorpseRemover)
                    {
                        unitAvatar.gameObject.AddComponent<UnitAddon_CorpseRemover>();
                    }
                    
                    // 유닛 스폰 이벤트에 등록하여 감지
                    spawned.Add(unitAvatar);
                }
            }
        }

        {
            // Only after this pause does Update start counting living units for this wave.
            yield return new WaitForSeconds(0.25f);
            this.battlePhase = EBattlePhase.InBattle;
        }
    }

    /// <summary>
    /// Plays the effect at the reward point and waits half a second. It then spawns one reward per
    /// connection with an identity, initialised with RandomID plus that player's RandomID and
    /// spawned with that player's object as owner.
    /// </summary>
    private IEnumerator CreateReward(Vector3 position)
    {
        SpriteFx.Pool.Spawn("SephiriteFx", position, null);

        yield return new WaitForSeconds(0.5f);

        foreach (var item in NetworkServer.connections.Values)
        {
            if (item.identity)
            {
                GameObject playerObj = null;
                if(item != null)
                {
                    playerObj = item.identity.gameObject;
                }

                // randomID stays 0 when no player object is found, so the value is then RandomID
                // alone.
                int randomID = 0;
                if (playerObj)
                {
                    randomID = playerObj.GetComponent<PlayerAvatar>().RandomID;
                }


                // Loaded from Resources under Sephirite/ with the name in sephiritePrefabResource;
                // if the prefab is missing, no reward is spawned for that player.
                var prefab = Resources.Load<GameObject>("Sephirite/" + this.sephiritePrefabResource);
                if (prefab)
                {
                    var temp = GameObject.Instantiate(prefab, position, Quaternion.identity);
                    temp.GetComponent<Sephirite>().Initialize((RandomID + randomID));
                    NetworkServer.Spawn(temp, playerObj);
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Must be called before the battle starts for the spawn seed to use the given value.
    /// </summary>
    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    #region Xml
    /// <summary>
    /// Reads this spawner's setup from the enemySpawner child of element. Each child of spawn is
    /// one phase, and each child of a phase is one unit entry. id, count and position are required,
    /// the rest optional with defaults, and reward/offset with x and y is required. powerPoints and
    /// setSwitchesWhenCleared are cleared before reading, while phases are appended to
    /// spawnDatasByPhase.
    /// </summary>
    public void Import(XElement element)
    {
        XElement spawn = element.Element("enemySpawner");

        #region Spawn Xml
        foreach (XElement phaseElement in spawn.Element("spawn").Elements())
        {
            spawnDatasByPhase.Add(new MonsterSpawnPhase());

            foreach (XElement spawnDataElement in phaseElement.Elements())
            {
                // id names the spawn entity that UnitDatabase.GetSpawnEntity resolves.
                string id = spawnDataElement.Element("id").Value;
                int count = int.Parse(spawnDataElement.Element("count").Value);
                Vector2 position = BratavexUtility.ParseToVector2(spawnDataElement.Element("position").Value);
                float delayAfterSpawn = 0;
                XElement delayAfterSpawnEl = spawnDataElement.Element("delayAfterSpawn");
                if (delayAfterSpawnEl != null)
                {
                    // Read as the entry's delay, which SpawnCoroutine waits before the entry's
                    // units; Export writes delayBeforeSpawn back under this same tag.
                    delayAfterSpawn = float.Parse(delayAfterSpawnEl.Value, CultureInfo.InvariantCulture);
                }

                bool israndomposition = false;
                Vector2 position2 = Vector2.zero;
                XElement israndompositionEl = spawnDataElement.Element("israndomposition");
                if (israndompositionEl != null)
                {
                    // Only the value 1 turns random placement on; position2 is read either way but
                    // only used when it is on.
                    israndomposition = int.Parse(israndompositionEl.Value) == 1;
                }

                XElement position2El = spawnDataElement.Element("position2");
                if (position2El != null)
                {
                    position2 = BratavexUtility.ParseToVector2(position2El.Value);
                }

                EMonsterType monsterType = EMonsterType.Normal;
                XElement monsterTypeEl = spawnDataElement.Element("monsterType");
                if (monsterTypeEl != null)
                {
                    // Non-numeric monsterType text leaves the type as Normal.
                    if (int.TryParse(monsterTypeEl.Value, out int iMonsterType))
                    {
                        monsterType = (EMonsterType)iMonsterType;
                    }
                }

                MonsterSpawnData spawnData = new MonsterSpawnData(UnitDatabase.GetSpawnEntity(id), count, position, delayAfterSpawn, monsterType);
                if (israndomposition)
                {
                    spawnData.SetRandomPosition(position2);
                }

                // Each entry goes into the phase added just above, which is the last one in the
                // list.
                spawnDatasByPhase[spawnDatasByPhase.Count - 1].spawnDatas.Add(spawnData);
            }
        }
        #endregion

        #region Reward Xml
        XElement sephiriteEl = spawn.Element("sephirite");
        if (sephiriteEl != null)
        {
            sephiritePrefabResource = sephiriteEl.Value;
        }

        // Offset numbers use InvariantCulture, so decimals are written with a dot, as in 1.5.
        XElement rewards = spawn.Element("reward").Element("offset");
        rewardOffset.x = float.Parse(rewards.Element("x").Value, CultureInfo.InvariantCulture);
        rewardOffset.y = float.Parse(rewards.Element("y").Value, CultureInfo.InvariantCulture);
        #endregion

        #region Trigger Area Xml
        // Area corners are optional and keep their current values when absent.
        XElement triggerAreaLB = spawn.Element("detectArea_lb");
        if (triggerAreaLB != null)
        {
            detectArea_lb = BratavexUtility.ParseToVector2(triggerAreaLB.Value);
        }
        XElement triggerAreaRT = spawn.Element("detectArea_rt");
        if (triggerAreaRT != null)
        {
            detectArea_rt = BratavexUtility.ParseToVector2(triggerAreaRT.Value);
        }

        XElement battleAreaLB = spawn.Element("playerPreventArea_lb");
        if (battleAreaLB != null)
        {
            this.playerPreventArea_lb = BratavexUtility.ParseToVector2(battleAreaLB.Value);
        }

        XElement battleAreaRT = spawn.Element("playerPreventArea_rt");
        if (battleAreaRT != null)
        {
            this.playerPreventArea_rt = BratavexUtility.ParseToVector2(battleAreaRT.Value);
        }
        #endregion

        #region Close Doors Locate Points
        this.powerPoints.Clear();
        XElement powers = spawn.Element("powers");

        if (powers != null)
        {
            foreach (XElement powerEl in powers.Elements())
            {
                this.powerPoints.Add(BratavexUtility.ParseToVector2(powerEl.Value));
            }
        }
        #endregion

        //Set Switches
        this.setSwitchesWhenCleared.Clear();
        // Each child's text is one switch entry, in the format ServerBattleCleared splits on '/'.
        XElement setSwitches = spawn.Element("setSwitchesWhenCleared");

        if (setSwitches != null)
        {
	        foreach (XElement element1 in setSwitches.Elements())
	        {
		        this.setSwitchesWhenCleared.Add(element1.Value);
	        }
        }

        XElement useCameraLockEl = spawn.Element("useCameraLock");
        XElement cameraLockPositionEl = spawn.Element("cameraLockPosition");
        // cameraLockPosition is read only when useCameraLock is present, matching Export, which
        // writes both only when the lock is on.
        if (useCameraLockEl != null)
        {
            this.useCameraLock = bool.Parse(useCameraLockEl.Value);
            if (cameraLockPositionEl != null)
            {
                cameraLockPosition = BratavexUtility.ParseToVector2(cameraLockPositionEl.Value);
            }
        }

        // When absent, the current setting stays.
        XElement useCorpseRemover = spawn.Element("useCorpseRemover");
        if (useCorpseRemover != null)
        {
            this.useCorpseRemover = bool.Parse(useCorpseRemover.Value);
        }
    }

    /// <summary>
    /// Writes the layout Import reads, using phase, unitData, point and switch as child names;
    /// Import ignores child names and reads children in order.
    /// </summary>
    public XElement Export()
    {
        XElement spawn = new XElement("enemySpawner");

        #region Spawn Xml
        XElement phases = new XElement("spawn");

        for (int i = 0; i < spawnDatasByPhase.Count; i++)
        {
            XElement phase = new XElement("phase");
            phases.Add(phase);

            for (int j = 0; j < spawnDatasByPhase[i].spawnDatas.Count; j++)
            {
                XElement spawnData = new XElement("unitData");
                // The entry is identified by its spawn entity's name, which Import passes back to
                // UnitDatabase.GetSpawnEntity.
                spawnData.Add(new XElement("id", spawnDatasByPhase[i].spawnDatas[j].spawnEntity.name));
                spawnData.Add(new XElement("count", spawnDatasByPhase[i].spawnDatas[j].count.ToString()));
                spawnData.Add(new XElement("position", BratavexUtility.Vector2ToString(spawnDatasByPhase[i].spawnDatas[j].position)));
                spawnData.Add(new XElement("delayAfterSpawn", spawnDatasByPhase[i].spawnDatas[j].delayBeforeSpawn.ToString(CultureInfo.InvariantCulture)));
                // israndomposition and position2 are always written, so a fixed entry reloads as
                // fixed and a random one keeps its second corner.
                spawnData.Add(new XElement("israndomposition", spawnDatasByPhase[i].spawnDatas[j].isRandomPosition ? "1" : "0"));
                spawnData.Add(new XElement("position2", BratavexUtility.Vector2ToString(spawnDatasByPhase[i].spawnDatas[j].position2)));
                spawnData.Add(new XElement("monsterType", (int)spawnDatasByPhase[i].spawnDatas[j].monsterType));

                phase.Add(spawnData);
            }
        }

        spawn.Add(phases);
        #endregion

        #region Sephirite Xml
        XElement sephirite = new XElement("sephirite", this.sephiritePrefabResource);
        spawn.Add(sephirite);

        XElement reward = new XElement("reward");
        // Numbers use InvariantCulture to match the parsing in Import.
        XElement rewardOffsetElement = new XElement("offset", new XElement("x", rewardOffset.x.ToString(CultureInfo.InvariantCulture)), new XElement("y", rewardOffset.y.ToString(CultureInfo.InvariantCulture)));
        reward.Add(rewardOffsetElement);
        spawn.Add(reward);
        #endregion

        #region Trigger Area Xml
        // A null from Vector2ToString becomes empty text.
        XElement detectAreaLB = new XElement("detectArea_lb", BratavexUtility.Vector2ToString(detectArea_lb) ?? "");
        spawn.Add(detectAreaLB);

        XElement detectAreaRT = new XElement("detectArea_rt", BratavexUtility.Vector2ToString(detectArea_rt) ?? "");
        spawn.Add(detectAreaRT);

        XElement playerPreventAreaLB = new XElement("playerPreventArea_lb", BratavexUtility.Vector2ToString(playerPreventArea_lb) ?? "");
        spawn.Add(playerPreventAreaLB);

        XElement playerPreventAreaRT = new XElement("playerPreventArea_rt", BratavexUtility.Vector2ToString(playerPreventArea_rt) ?? "");
        spawn.Add(playerPreventAreaRT);
        #endregion

        #region Close Doors Locate Points
        // An empty list writes no element; Import then leaves the list empty after clearing it.
        if (this.powerPoints.Count > 0)
        {
            XElement powers = new XElement("powers");

            foreach (var pos in this.powerPoints)
            {
                powers.Add(new XElement("point", BratavexUtility.Vector2ToString(pos)));
            }

            spawn.Add(powers);
        }
        #endregion

        // Switch Set
        if (this.setSwitchesWhenCleared.Count > 0)
        {
            var switchesEl = new XElement("setSwitchesWhenCleared");

            foreach (string item in this.setSwitchesWhenCleared)
            {
                switchesEl.Add(new XElement("switch", item));
            }

            spawn.Add(switchesEl);
        }

        // bool.ToString gives True or False, which bool.Parse in Import accepts.
        if (useCameraLock)
        {
            XElement useCameraLockEl = new XElement("useCameraLock", useCameraLock.ToString());
            XElement cameraLockPositionEl = new XElement("cameraLockPosition", BratavexUtility.Vector2ToString(cameraLockPosition));
            spawn.Add(useCameraLockEl);
            spawn.Add(cameraLockPositionEl);
        }

        // Always written, unlike the camera lock pair.
        XElement useCorpseRemoverEl = new XElement("useCorpseRemover", useCorpseRemover.ToString());
        spawn.Add(useCorpseRemoverEl);

        return spawn;
    }
    #endregion

    /// <summary>
    /// The server-side flow starts at None until a player enters the detect area, then goes to
    /// FirstSpawn while a wave waits on the timer. It moves to Spawn while SpawnCoroutine creates
    /// the wave and to InBattle while its units are counted, returning to FirstSpawn for each
    /// further wave. After the last wave is cleared it becomes End, which has no Update branch, so
    /// the spawner stays finished.
    /// </summary>
    public enum EBattlePhase
    {
        None = 0,
        FirstSpawn,
        Spawn,
        InBattle,
        End
    }
}
