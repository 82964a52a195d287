/*
 * Runs a server-side battle area that spawns monster waves phase by phase inside a rectangle, then
 * marks itself cleared once every spawned unit is dead. Update on the server acts as a state
 * machine. It waits for the loading screen, starts spawning when a player enters the detect area
 * (ambush) or right away (spawnOnStart), then moves through phases as each phase's clear condition
 * is met. During an ambush it also pins players and their followers inside the detect area, closes
 * the registered doors and enables traps, and it undoes all of this when the battle ends. On each
 * client, Update confines the local observed player while the synced playerPrevent flag is set.
 * One seeded System.Random, created in StartSpawn from RandomID, drives spawn positions, variants
 * and rolls, so StartSpawn must run before any SpawnEnemy coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Serializable pair of a clear condition and the spawn entries for one wave. Under Update's rules,
/// CLEAR waits until no spawned unit is alive, and FEWREMAINING allows a small remainder.
/// </summary>
[System.Serializable]
public class MonsterSpawnWave
{
    public SpawnPhaseClearType clearType = SpawnPhaseClearType.CLEAR;
    public List<MonsterSpawnData> spawnDatas;
}

public class RandomEnemyPhaseSpawner : NetworkAreaProp, IRandomID
{
    // 소셜 ID를 뿌려주길 원하는가
    public bool assignAggressiveGreeting = false;

    [Header("Spawn Seed")]
    System.Random spawnSeed;

    /// <summary>
    /// Stays -1 until SetRandomID is called. StartSpawn seeds from whatever value it holds at that
    /// moment.
    /// </summary>
    public int RandomID { get; private set; } = -1;

    [Header("Unit Die AddOns")]
    public GameObject dynamiteAddOn;

    [Header("Detect&Prevent Area")]
    [SyncVar]
    public Vector2 detectArea_lb;
    /// <summary>
    /// Mirror-style synced property. Each synced field uses its own dirty bit (1, 2, 4, 8, 16).
    /// Writing through the Network property rather than the raw field marks the value for sending
    /// to clients.
    /// </summary>
    public Vector2 NetworkdetectArea_lb { get => detectArea_lb; set => GeneratedSyncVarSetter(value, ref detectArea_lb, 1uL, null); }
    [SyncVar]
    public Vector2 detectArea_rt;
    public Vector2 NetworkdetectArea_rt { get => detectArea_rt; set => GeneratedSyncVarSetter(value, ref detectArea_rt, 2uL, null); }
    [SyncVar]
    public bool playerPrevent;
    public bool NetworkplayerPrevent { get => playerPrevent; set => GeneratedSyncVarSetter(value, ref playerPrevent, 4uL, null); }
    /// <summary>
    /// Client-local flag, set when this area applied PreventPosition to the observed player. It
    /// makes the prevent apply only once and lets the area reset it later.
    /// </summary>
    bool hasPlayerPrevented = false;

    [Header("Spawn Area")]
    public Vector2 spawnArea_lb;
    /// <summary>
    /// Spawn area bounds are plain fields with no SyncVar, so only the server's copy is used by
    /// SpawnEnemy.
    /// </summary>
    public Vector2 spawnArea_rt;

    [SyncVar] public bool isSpawned = false;
    public bool NetworkisSpawned { get => isSpawned; set => GeneratedSyncVarSetter(value, ref isSpawned, 8uL, null); }
    /// <summary>
    /// Server-only flag, true from StartSpawn until NextPhase steps past the last phase. While it
    /// is true, Update drives phases; after that, Update checks for the final clear.
    /// </summary>
    bool spawning = false;
    [SyncVar] public bool isCleared = false;
    public bool NetworkisCleared { get => isCleared; set => GeneratedSyncVarSetter(value, ref isCleared, 16uL, null); }
    public event System.Action OnClear;
    /// <summary>
    /// Set by NextSpawn and reset at the end of SpawnEnemy, so Update never starts a second spawn
    /// coroutine while one entry is still being processed.
    /// </summary>
    bool isSpawnCoroutineRunning = false;
    public string minimapElementName_Cleared = "BattleArea_Cleared";

    [Header("Alert")]
    public GameObject alertObject;
    public StudioEventEmitter alertSountEvent;
    public string hardBattleParameter = "";

    [Header("Spawn Process")]
    public bool enableSpawn = true;
    public MonsterSpawnPhases spawnPhases = new MonsterSpawnPhases();
    public bool spawnOnStart = true;

    /// <summary>
    /// -1 means no phase is active: either spawning has not begun or all phases are done.
    /// </summary>
    int currentSpawnPhaseIdx = -1;
    /// <summary>
    /// -1 means every entry of the current phase has been issued, and Update is waiting for the
    /// phase's clear condition before calling NextPhase.
    /// </summary>
    int currentEnemyIdx = -1;
    Timer waitTimer = new Timer(0);

    /// <summary>
    /// Every unit created by SpawnEnemy. Live members are counted for the per-area cap, the phase
    /// clear checks and the final clear, and the list is emptied once the area is cleared.
    /// </summary>
    List<UnitAvatar> spawned = new List<UnitAvatar>();

    // 몬스터 스폰 종류 액수별 레벨 계산에 쓰임
    [Header("Spawn Bonus")]
    public int expBonus = 0;
    public float additionalHPPercent = 0;
    public float additionalAtkPercent = 0;
    public int additionalDefense = 0;
    public int additionalUnitCountLimit = 0;

    [Header("Door on server")]
    List<RoomDoor> roomDoors = new List<RoomDoor>();
    bool doorClosed = false;

    [Header("Trabs on server")]
    List<ITrap> traps = new List<ITrap>();
    bool trapsAvailable = false;

    /// <summary>
    /// Base cap on living spawned units. The index is PlayerSpawner.MultiplayerList.Count - 1, read
    /// with the Clamp access mode; for example, an index of 2 reads 6. additionalUnitCountLimit is
    /// then added.
    /// </summary>
    private static int[] MultiplayerLimit = { 5, 5, 6, 7, 7, 8, 9, 10, 11 };

    [Header("Server Challengers")]
    List<PlayerAvatar> challengers = new List<PlayerAvatar>();
    /// <summary>
    /// Shared scratch buffer for the follower placement casts. Only whether the hit count is zero
    /// is checked.
    /// </summary>
    private RaycastHit2D[] hits = new RaycastHit2D[20];

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Only undo the confinement if this area applied it; otherwise a prevent set by another
        // area on the same slot would be cleared.
        if (hasPlayerPrevented)
        {
            if (GameCamera.Instance)
            {
                PlayerAvatar player = GameCamera.Instance.Observer;

                if (player)
                {
                    player.TopdownRigidbody.ResetPreventPosition(1);
                }
            }
        }

        // Drops all subscribers so no handler keeps a reference to the destroyed spawner.
        OnClear = null;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        // Red box for the spawn rectangle, yellow box for the detect rectangle. Each is drawn from
        // its centre (the midpoint of the corners) and its size (rt minus lb).
        Gizmos.DrawWireCube((spawnArea_lb + spawnArea_rt) / 2, spawnArea_rt - spawnArea_lb);

        Gizmos.color = Color.yellow;

        Gizmos.DrawWireCube((detectArea_lb + detectArea_rt) / 2, detectArea_rt - detectArea_lb);
    }

    void Update()
    {
        if (isServer)
        {
            if (enableSpawn)
            {
                // 인원수 추적
                if (isSpawned && (!isCleared) && spawnPhases.ambush)
                {
                    foreach (var conn in NetworkServer.connections)
                    {
                        if (conn.Value.identity)
                        {
                            PlayerAvatar player = conn.Value.identity.GetComponent<PlayerAvatar>();

                            // A dead challenger ends its battle and frees its followers, but
                            // nothing here resets the player's own prevent slot.
                            if (challengers.Contains(player))
                            {
                                if (player.IsDead)
                                {
                                    Debug.Log($"{player} 전투 에어리어에 정착 해제");

                                    player.StopBattle();

                                    foreach (var unit in player.followers)
                                    {
                                        if (unit)
                                        {
                                            unit.TopdownRigidbody.ResetPreventPosition(1);
                                        }
                                    }

                                    challengers.Remove(player);
                                }
                            }
                            else if (player)
                            {
                                if (!player.IsDead)
                                {
                                    Vector3 playerPos = player.transform.position;

                                    // Inclusive point-in-rectangle test against detectArea_lb and
                                    // detectArea_rt. The same test appears in the ambush trigger
                                    // and the client block.
                                    if ((playerPos.x >= detectArea_lb.x && playerPos.y >= detectArea_lb.y && playerPos.x <= detectArea_rt.x && playerPos.y <= detectArea_rt.y))
                                    {
                                        player.StartBattle();

                                        foreach (var unit in player.followers)
                                        {
                                            if (unit)
                                            {
                                                // r is the follower's collider width, used both as a
                                                // distance offset and, scaled by 0.75, as the
                                                // clearance radius.
                                                float r = 0;

                                                if (unit.TopdownActor)
                                                {
                                                    r = unit.TopdownActor.size.x;
                                                }

                                                Vector3 newPos;
                                                int counter = 100;

                                                // Tries up to 100 random spots at distance r + 0.25
                                                // to 0.5 from the player. A spot is accepted only if
                                                // a ray from the player to it (extended by 0.75r)
                                                // and a circle of radius 0.75r at the spot both hit
                                                // nothing on BlockCharacterLayerMask. For example,
                                                // with r = 1, the spot is 1.25 to 1.5 away and the
                                                // circle has radius 0.75.
                                                do
                                                {
                                                    var dir = (Vector3)UnityEngine.Random.insideUnitCircle;
                                                    newPos = player.transform.position + dir.normalized * (r + UnityEngine.Random.Range(0.25f, 0.5f));

                                                    Vector2 diff = newPos - player.transform.position;

                                                    if (Physics2D.RaycastNonAlloc(player.transform.position, diff.normalized, hits, diff.magnitude + r * 0.75f, CombatManager.BlockCharacterLayerMask) == 0
                                                        && Physics2D.CircleCastNonAlloc(newPos, r * 0.75f, Vector2.zero, hits, float.PositiveInfinity, CombatManager.BlockCharacterLayerMask) == 0)
                                                    {
                                                        break;
                                                    }

                                                    counter--;
                                                } while (counter > 0);

                                                // All 100 tries failed, so the follower is placed on
                                                // the player's own position instead.
                                                if (counter <= 0)
                                                {
                                                    newPos = player.transform.position;
                                                }

                                                unit.ReqSetPosition(newPos, true);
                                                // Confines the follower to the detect area shrunk by
                                                // 1.125 on each side, so units stay inside rather
                                                // than on the edge. Spawned monsters and the local
                                                // player use the same inset.
                                                unit.TopdownRigidbody.PreventPosition(1, detectArea_lb + new Vector2(1.125f, 1.125f), detectArea_rt - new Vector2(1.125f, 1.125f));
                                            }
                                        }

                                        challengers.Add(player);
                                    }
                                }
                            }
                        }
                    }

                    // Doors and traps are toggled only on the transition, so the loops run once
                    // per battle start and once per end rather than every frame.
                    if (!doorClosed)
                    {
                        doorClosed = true;

                        foreach (var door in roomDoors)
                        {
                            if (door)
                            {
                                door.Close();
                            }
                        }
                    }

                    if (!trapsAvailable)
                    {
                        foreach (var trap in traps)
                        {
                            trap.SetAvailable(true);
                        }

                        trapsAvailable = true;
                    }
                }
                else
                {
                    // Iterates backwards because RemoveAt shrinks the list during the loop.
                    for (int i = challengers.Count - 1; i >= 0; i--)
                    {
                        Debug.Log($"{challengers[i]} 전투 에어리어에 정착 해제");

                        challengers[i].StopBattle();
                        // Unlike the death path above, a normal release also fires the player's
                        // OnEndSpawnerBattle callback.
                        challengers[i].OnEndSpawnerBattle?.Invoke();

                        foreach (var unit in challengers[i].followers)
                        {
                            if (unit)
                            {
                                unit.TopdownRigidbody.ResetPreventPosition(1);
                            }
                        }

                        challengers.RemoveAt(i);
                    }

                    if (doorClosed)
                    {
                        doorClosed = false;

                        foreach (var door in roomDoors)
                        {
                            if (door)
                            {
                                door.Open();
                            }
                        }
                    }

                    if (trapsAvailable)
                    {
                        foreach (var trap in traps)
                        {
                            trap.SetAvailable(false);
                        }

                        trapsAvailable = false;
                    }
                }

                if (!isSpawned)
                {
                    // 화면이 준비되지 않았다면 영역밟음 체크만 해두고 대기
                    if (ScreenFader.Instance && ScreenFader.Instance.loadingScreenImage.alpha > 0.01f)
                    {
                        // Returning here also skips the isClient block below for this frame on a
                        // host.
                        return;
                    }

                    if (spawnPhases.ambush)
                    {
                        foreach (var conn in NetworkServer.connections)
                        {
                            PlayerAvatar player;

                            if (conn.Value.identity && conn.Value.identity.TryGetComponent<PlayerAvatar>(out player))
				            {
                                Vector3 playerPos = conn.Value.identity.transform.position;

                                // Every connected player standing in the area receives the ambush
                                // alert. StartSpawn runs only for the first of them.
                                if ((playerPos.x >= detectArea_lb.x && playerPos.y >= detectArea_lb.y && playerPos.x <= detectArea_rt.x && playerPos.y <= detectArea_rt.y))
                                {
                                    // Every connected player standing in the area gets the alert.
                                    // StartSpawn sets NetworkisSpawned, so later players in the
                                    // same loop only get the alert.
                                    TargetAmbush(player.connectionToClient);

                                    if (!isSpawned)
                                    {
                                        StartSpawn();
                                    }
                                }
                            }
                        }
                    }
                    else if (spawnOnStart)
                    {
                        StartSpawn();
                    }
                }
                else if (!spawning)
                {
                    // After the clear, isSpawned stays true and spawning false, so every later
                    // frame exits here.
                    if (isCleared)
                    {
                        return;
                    }

                    int remain = 0;

                    foreach (var unit in spawned)
                    {
                        if (unit && !unit.IsDead)
                        {
                            remain++;
                        }
                    }

                    // Final clear: the player confinement is lifted, clients see isCleared,
                    // OnClear handlers run, and the area is marked as a used map element.
                    if (remain == 0)
                    {
                        NetworkplayerPrevent = false;
                        NetworkisCleared = true;

                        OnClear?.Invoke();

                        spawned.Clear();
                        NetworkisMapElementUsed = true;
                    }
                }
                else
                {
                    // Reached only if spawning is true while no phase is set; NextPhase sets both
                    // back together when the last phase ends.
                    if (currentSpawnPhaseIdx == -1)
                    {
                        // 모든 스폰이 종료됨
                        return;
                    }

                    // All entries of this phase have been issued. The next phase starts only once
                    // the current phase's clear condition holds.
                    if (currentEnemyIdx == -1)
                    {
                        bool cleared = false;

                        int remain = 0;

                        foreach (var unit in spawned)
                        {
                            if (unit && !unit.IsDead)
                            {
                                remain++;
                            }
                        }

                        switch (spawnPhases.phases[currentSpawnPhaseIdx].clearType)
                        {
                            case SpawnPhaseClearType.CLEAR:
                                cleared = remain == 0;
                                break;

                            case SpawnPhaseClearType.FEWREMAINING:
                                int totalmax = 0;
                                foreach (var spawnData in spawnPhases.phases[currentSpawnPhaseIdx].spawnDatas)
                                {
                                    totalmax += spawnData.count;
                                }

                                // The allowed remainder is 20% of the phase's total count, rounded
                                // and clamped to 1..4. With totals of 2, 10 and 30 the thresholds
                                // are 1 (0.4 rounds to 0, clamped up), 2 and 4 (6 clamped down).
                                cleared = remain <= Mathf.Clamp(Mathf.RoundToInt(totalmax * 0.2f), 1, 4);
                                break;
                        }

                        if (cleared)
                        {
                            NextPhase();
                        }

                        // Whether or not the phase advanced, this frame does no spawning.
                        // NextPhase already starts the first entry of the new phase itself.
                        return;
                    }

                    // 스폰 코루틴 시작
                    if (!isSpawnCoroutineRunning)
                    {
                        // Starts the next entry of the current phase after the previous entry's
                        // coroutine has finished, so entries spawn strictly one after another.
                        NextSpawn();
                    }
                }
            }
        }

        if (isClient)
        {
            if (GameCamera.Instance)
            {
                PlayerAvatar player = GameCamera.Instance.Observer;

                if (player)
                {
                    // Client side: confines the locally observed player once while the server's
                    // playerPrevent is set and the player is alive and inside the area. The
                    // confinement is released once the flag drops or the player dies.
                    if (playerPrevent && !player.IsDead)
                    {
                        Vector3 playerPos = player.transform.position;

                        if ((playerPos.x >= detectArea_lb.x && playerPos.y >= detectArea_lb.y && playerPos.x <= detectArea_rt.x && playerPos.y <= detectArea_rt.y))
                        {
                            if (!hasPlayerPrevented)
                            {
                                player.TopdownRigidbody.PreventPosition(1, detectArea_lb + new Vector2(1.125f, 1.125f), detectArea_rt - new Vector2(1.125f, 1.125f));
                                hasPlayerPrevented = true;
                            }
                        }
                    }
                    else if (hasPlayerPrevented)
                    {
                        player.TopdownRigidbody.ResetPreventPosition(1);
                        hasPlayerPrevented = false;
                    }
                }
            }
        }
    }

    [TargetRpc]
    private void TargetAmbush(NetworkConnectionToClient conn)
    {
        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_BattleAlert>().AmbushAlert();
        }
    }

    public void InitializeDetectArea(Vector2 lb, Vector2 rt)
    {
        // Goes through the synced properties so clients get the same detect area for their own
        // confinement checks.
        NetworkdetectArea_lb = lb;
        NetworkdetectArea_rt = rt;
    }

    public void InitializeSpawnArea(Vector2 lb, Vector2 rt)
    {
        spawnArea_lb = lb;
        spawnArea_rt = rt;
    }

    [Server]
    public void AddDoors(IEnumerable<RoomDoor> d)
    {
        roomDoors.AddRange(d);
    }

    [Server]
    public void AddTraps(IEnumerable<ITrap> d)
    {
        traps.AddRange(d);
    }

    [Server]
    public void StartSpawn()
    {
        // With no phases, nothing is flagged, so on an ambush area the next frame with a player
        // inside calls StartSpawn and alerts again.
        if (spawnPhases.phases.Count == 0) return;

        // Reseeding here means the sequence restarts from the same RandomID on each StartSpawn
        // call.
        spawnSeed = new System.Random(RandomID);

        NetworkplayerPrevent = true;
        NetworkisSpawned = true;

        spawning = true;
        // Reset to -1 so the following NextPhase increments to phase 0.
        currentSpawnPhaseIdx = -1;

        NextPhase();
    }

    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    void NextPhase()
    {
        // Advancing past the last phase ends spawning, and Update then waits for every unit in
        // spawned to die before clearing.
        currentSpawnPhaseIdx++;
        currentEnemyIdx = -1;

        if (currentSpawnPhaseIdx >= spawnPhases.phases.Count)
        {
            spawning = false;
            currentSpawnPhaseIdx = -1;

            return;
        }

        // Starts the first entry of the new phase immediately; currentEnemyIdx was just reset to
        // -1, so NextSpawn moves it to 0.
        NextSpawn();
    }

    void NextSpawn()
    {
        currentEnemyIdx++;

        // Running past the last entry sets the -1 sentinel without starting a coroutine, so Update
        // switches to checking the phase clear condition.
        if (currentEnemyIdx >= spawnPhases.phases[currentSpawnPhaseIdx].spawnDatas.Count)
        {
            currentEnemyIdx = -1;
            return;
        }

        isSpawnCoroutineRunning = true;

        StartCoroutine(SpawnEnemy());
    }

    IEnumerator SpawnEnemy()
    {
        // For the very first ambush entry, waits 1.38 seconds when an alert object is set before
        // the first unit appears.
        if (spawnPhases.ambush && currentSpawnPhaseIdx == 0 && currentEnemyIdx == 0)
        {
            if (alertObject)
            {
                yield return new WaitForSeconds(1.38f);
            }
        }

        var data = spawnPhases.phases[currentSpawnPhaseIdx].spawnDatas[currentEnemyIdx];

        for (int i = 0; i < data.count; i++)
        {
            var count = 0;
            foreach (var unit in spawned)
            {
                if (unit && !unit.IsDead)
                {
                    count++;
                }
            }

            // 잡는 사람수에 비례해 스폰
            int MaxCount = MultiplayerLimit.SafeRandomAccess(PlayerSpawner.MultiplayerList.Count - 1, ArrayExtensions.ERandomAccessType.Clamp) + additionalUnitCountLimit;

            if (DungeonManager.Instance)
            {
                if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("PROLIFERATE", out int proliferate))
                {
                    int multiplayer = Mathf.CeilToInt(MaxCount * (proliferate / 100f));

                    MaxCount += multiplayer;
                }
            }

            // While the area is full, waits a frame and decrements i so the same unit is retried,
            // rather than skipped, once a slot frees up.
            if (count >= MaxCount)
            {
                // 최대 인원이 차 있으면 자리가 날 때까지 대기
                yield return null;
                i--;
                continue;
            }

            Vector2 spawnBoundSize = spawnArea_rt - spawnArea_lb;
            var spawnPos = spawnArea_lb;

            // 이 스폰 범위 안에서 정상적인 엔티티의 충돌 타일의 테이블에 겹치지 않도록
            // 추가적으로 1.5(수치는 다듬어야 할 수도 있음)이상 벌어지도록..
            Vector2 locationOnBound;

            while (true)
            {
                // Picks a seeded point in the spawn rectangle, then retries on the next frame
                // until a circle of radius 1.5 there overlaps nothing on BlockCharacterLayerMask.
                // Each failed try still consumes two seeded draws.
                locationOnBound = new Vector2((float)spawnSeed.NextDouble() * spawnBoundSize.x, (float)spawnSeed.NextDouble() * spawnBoundSize.y);

                if (!Physics2D.CircleCast(spawnPos + locationOnBound, 1.5f, Vector2.zero, 0, CombatManager.BlockCharacterLayerMask))
                {
                    break;
                }

                yield return null;
            }

            bool doAppear = true;

            // Units of the first phase in a non-ambush area spawn without the appearance effect,
            // since they are already there when the area starts.
            if (!spawnPhases.ambush && currentSpawnPhaseIdx == 0)
            {
                doAppear = false;
            }

            // The variant index is a seeded draw in [0, spawnTargets.Length).
            var spawnedUnit = data.spawnEntity.Spawn(spawnSeed.Next(0, data.spawnEntity.spawnTargets.Length), spawnPos + locationOnBound, transform.parent, doAppear);

            var ai = spawnedUnit.GetComponent<UnitAI_NewBasic>();

            // 몬스터의 경우 출현 연출이 붙는 경우가 있습니다.
            if (doAppear && data.spawnEntity.apperance)
            {
                var apperanceData = DungeonManager.Instance.FindApperanceData(data.spawnEntity.apperance.name);

                if (apperanceData)
                {
                    // 출현 연출 전용 포지션 이동 처리
                    apperanceData.ApperanceInitialize(ai);
                    StartCoroutine(apperanceData.Appear(ai));
                }
            }

            NetworkServer.Spawn(spawnedUnit.gameObject);

            // Each HP adjustment below is computed from the unit's current maxHp, so whether the
            // steps stack depends on that field being updated after each write. The base bonus
            // here adds additionalHPPercent percent, and attack adds the truncated integer share
            // of additionalAtkPercent.
            spawnedUnit.NetworkmaxHp = spawnedUnit.maxHp + spawnedUnit.maxHp * (additionalHPPercent / 100f);
            spawnedUnit.Networkattack = spawnedUnit.attack + (int)(spawnedUnit.attack * additionalAtkPercent / 100f);
            spawnedUnit.AddCustomStat(ECustomStat.DamageReduction, additionalDefense);

            if (HardModeManager.Instance.IsHardMode)
            {
                if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out var ferociousClaws))
                {
                    spawnedUnit.AddCustomStat(ECustomStat.AllDamageBonus, ferociousClaws);
                }

                if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out var tenaciousbody))
                {
                    spawnedUnit.NetworkmaxHp = spawnedUnit.maxHp + spawnedUnit.maxHp * (tenaciousbody / 100f);
                }

                if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("AGILECLAWS", out var agileclaws))
                {
                    spawnedUnit.AddCustomStat(ECustomStat.AttackSpeed, agileclaws);
                    // AGILECLAWS is used both as an attack speed stat and as a move speed bonus of
                    // agileclaws/100, so 20 adds 0.2 to the multiplier.
                    spawnedUnit.NetworkmoveSpeedMultiplier = spawnedUnit.moveSpeedMultiplier + (agileclaws * 0.01f);
                }
            }

            if (hardBattleParameter == "MORE_HP")
            {
                spawnedUnit.NetworkmaxHp = spawnedUnit.maxHp + (spawnedUnit.maxHp * 0.3f);
            }

            if (hardBattleParameter == "MORE_DMG")
            {
                spawnedUnit.Networkattack = spawnedUnit.attack + (int)(spawnedUnit.attack * 0.15f);
            }

            // Player scaling uses the server connection count, not the MultiplayerList count used
            // for the cap. With 2 or 3 players, HP rises 10% per extra player. Otherwise the rate
            // is 9% per extra player, which is zero for a single player.
            int playerCount = NetworkServer.connections.Count;
            int playerCnt = playerCount - 1;

            // 멀티에명 만 보정
            if (playerCount > 1 && playerCount < 4)
            {
                spawnedUnit.NetworkmaxHp = spawnedUnit.maxHp + (spawnedUnit.maxHp * 0.10f * playerCnt);
            }
            else
            {
                spawnedUnit.NetworkmaxHp = spawnedUnit.maxHp + (spawnedUnit.maxHp * 0.09f * playerCnt);
            }

            // Each extra player adds 5 to AllDamageBonus, so 3 players add 10.
            if (playerCount > 1) //멀티에
            {
                spawnedUnit.AddCustomStat(ECustomStat.AllDamageBonus, 5 * (playerCount - 1));
            }

            // Four or more players get a further 15% HP on top of the 9% per-player step.
            if (playerCount > 3)
            {
                spawnedUnit.NetworkmaxHp = spawnedUnit.maxHp + (spawnedUnit.maxHp * 0.15f);
            }

            // Proliferate 체력 보정
            if (data.proliferate > 0)
            {
                // Proliferated entries trade HP for numbers: a proliferate of 40 gives 1 - 0.2 =
                // 0.8, so the unit keeps 80% of its current maxHp.
                var multiplayer = 1 - data.proliferate * 0.5f / 100;
                Debug.Log($"PROLIFERATE: {data.proliferate}, Hp Decrease: {multiplayer}");

                spawnedUnit.NetworkmaxHp = spawnedUnit.maxHp * multiplayer;
            }

            //출현과 동시에 즉시 HP 풀회복
            spawnedUnit.HealPercent(100, true);

            // 생성된 몬스터도 같은 시드값을 통해 파생될 수 있도록
            spawnedUnit.SetRandomID(spawnSeed.Next());

            // Prevent Damage outside
            spawnedUnit.TopdownRigidbody.PreventPosition(1, detectArea_lb + new Vector2(1.125f, 1.125f), detectArea_rt - new Vector2(1.125f, 1.125f));

            if (hardBattleParameter == "DYNAMITE")
            {
                // 다이너마이트 추가요
                GameObject dynamiteGO = Instantiate(dynamiteAddOn, spawnedUnit.transform);
                var dynamiteComponent = dynamiteGO.GetComponent<UnitAddon_CreateBulletOnDie>();

                dynamiteComponent.Initialize(spawnedUnit);
            }

            var superArmorPercent = data.spawnEntity.superArmorPercent;

            if (hardBattleParameter == "SUPERARMOR")
            {
                // With the SUPERARMOR parameter, about one unit in three gains 50 extra percent of
                // super armor.
                if (spawnSeed.NextDouble() < 0.33333f)
                {
                    superArmorPercent += 50;
                }
            }

            // The super armor amount is a percentage of MaxHp; for example, 20 percent on 1000 HP
            // gives 200.
            spawnedUnit.TurnOnSuperArmor(spawnedUnit.MaxHp * superArmorPercent / 100f);

            // 몬스터가 죽어도 의미 없는 맵 에셋을 계속 띄워두진 않음
            spawnedUnit.hideCorpseAfterDead = true;

            var itemsOnDie = spawnedUnit.GetComponent<DropItemOnDie>();

            if (itemsOnDie)
            {
                itemsOnDie.randomDropMoneyPercent = data.moneyDropPercent;
                // Passes this area's expBonus and the entry's proliferate value so drops can
                // account for both.
                itemsOnDie.SetEXPBonus(this.expBonus, data.proliferate);
            }

            this.spawned.Add(spawnedUnit);

            if (data.spawnEntity.canHaveSocialId)
            {
                // The name is drawn from the seeded stream, while the Guid and the greeting are
                // not seeded.
                var name = data.spawnEntity.randomNames.GetRandom<LocalizedString>(spawnSeed);

                ai.SetSocialID(System.Guid.NewGuid().ToString(), name.key, EPersonality.Aggressive, EFactionAlignment.Neutral, "", EProceduralMerchantType.None, 0);

                if (assignAggressiveGreeting)
                {
                    ai.SetAggressiveGreeting(data.spawnEntity.randomAggressiveGreetings.GetRandom<LocalizedString>());
                }
            }

            // Spaces units of one entry 0.1 seconds apart.
            yield return new WaitForSeconds(0.1f);
        }

        // Keeps the coroutine flagged as running until the appearance effect's wait time has
        // passed, which delays the next entry and the phase clear check.
        if (data.spawnEntity.apperance)
        {
            yield return new WaitForSeconds(data.spawnEntity.apperance.GetApperanceWaitTime());
        }

        isSpawnCoroutineRunning = false;
    }
}
