using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;
using FMODUnity;

public class CommonEnemySpawner : NetworkAreaProp, IXml, IRandomID
{
    [Header("Detect Area")]
    public bool useDetectArea = false;

    // Detect Area(서버)-------------------------------
    public Vector2 detectArea_lb = Vector2.zero;
    public Vector2 detectArea_rt = Vector2.zero;

    // Prevent Area(씬) -------------------------------
    [Header("Prevent Area")]
    [SyncVar] public Vector2 playerPreventArea_lb = Vector2.zero;
    [SyncVar] public Vector2 playerPreventArea_rt = Vector2.zero;
    [SyncVar] public bool playerPrevent = false;
    bool hasPlayerPrevented = false;

    // BATTLE PHASE(서버) -------------------------------
    public enum EBattlePhase
    {
        None,
        FirstSpawn, // 미리 spawn 예고
        Spawn, // 실제 Spawn 진행
        InBattle, // 일반 전투 중
        End // 전투 끝
    }
    [Header("Phase")]
    EBattlePhase battlePhase = EBattlePhase.None;
    SpawnPhaseClearType clearType;

    [Header("Sound")]
    public StudioEventEmitter beginSpawnSoundEvent;
    public StudioEventEmitter spawnSoundEvent;

    int currentSpawnPhase = -1;

    // Spawn(서버) -------------------------------
    [Header("Spawn")]
    public List<MonsterSpawnPhase> spawnDatasByPhase = new List<MonsterSpawnPhase>();
    List<UnitAvatar> spawned = new List<UnitAvatar>();
    public int RandomID { get; private set; } = -1;

    // Server Challengers(서버) -------------------------------
    [Header("Server Challengers")]
    List<PlayerAvatar> challengers = new List<PlayerAvatar>();
    Timer spawnWaitTimer = new Timer(1.5f);

    // Close Door Point(서버) -------------------------------
    [Header("Close Door Points")]
    public List<Vector2> powerPoints = new List<Vector2>();
    RaycastHit2D[] hits = new RaycastHit2D[20];

    // Drop Settings
    [Header("Spawn Bonus")]
    public bool dropExp = false;
    int stageExpBonus = 0;
    float stageHPPercent = 0f;
    float stageAtkPercent = 0f;
    int stageDefense = 0;

    System.Random spawnSeed;

    // Events(서버) -------------------------------
    public event Action OnStart;
    public event Action OnClear;
    public event Action OnNextPhase;

    protected override void OnDestroy()
    {
        base.OnDestroy();

#if !UNITY_SERVER
        if (hasPlayerPrevented)
        {
            if (GameCamera.Instance)
            {
                var p = GameCamera.Instance.Observer;
                if (p)
                {
                    p.TopdownRigidbody.ResetPreventPosition(1);
                }
            }
        }
#endif
    }

    private void OnDrawGizmos()
    {
        // 닫혀야하는 문의 위치
        foreach (var point in powerPoints)
        {
            Gizmos.DrawWireSphere(this.transform.position + (Vector3)point, 0.25f);
        }

        Color[] c = new Color[] { Color.red, new Color(1f, 0.5f, 0), Color.yellow, Color.grey, Color.cyan, Color.blue, Color.magenta };

        Gizmos.DrawWireSphere(transform.position, 0.1f);

        for (int i = 0; i < spawnDatasByPhase.Count; i++)
        {
            Gizmos.color = c[i];
            foreach (var spawnData in spawnDatasByPhase[i].spawnDatas)
            {
                if (spawnData.isRandomPosition)
                {
                    var abs = spawnData.position - spawnData.position2;
                    abs = new Vector2(Mathf.Abs(abs.x), Mathf.Abs(abs.y));
                    var mid = (spawnData.position + spawnData.position2) / 2;
                    Gizmos.DrawWireCube(transform.position + (Vector3)mid, abs);
                }
                else
                {
                    Gizmos.DrawWireSphere(transform.position + (Vector3)spawnData.position, 1f);
                }
            }
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (detectArea_lb + detectArea_rt) / 2f, detectArea_rt - detectArea_lb);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (playerPreventArea_lb + playerPreventArea_rt) / 2f, playerPreventArea_rt - playerPreventArea_lb);
    }

    private void Update()
    {
        if (isServer)
        {
            if (battlePhase == EBattlePhase.FirstSpawn || battlePhase == EBattlePhase.Spawn || battlePhase == EBattlePhase.InBattle)
            {
                foreach (var conn in NetworkServer.connections.Values)
                {
                    if (conn.identity)
                    {
                        var player = conn.identity.GetComponent<PlayerAvatar>();
                        if (challengers.Contains(player))
                        {
                            if (player.IsDead)
                            {
                                Debug.Log($"{player} 전투 에어리어에 정착 해제");
                                player.StopBattle();
                                foreach (var follower in player.followers)
                                {
                                    if (follower)
                                    {
                                        follower.TopdownRigidbody.ResetPreventPosition(1);
                                    }
                                }
                                challengers.Remove(player);
                            }
                        }
                        else
                        {
                            if (player && !player.IsDead)
                            {
                                Vector2 lb = (Vector2)this.transform.position + playerPreventArea_lb;
                                Vector2 rt = (Vector2)this.transform.position + playerPreventArea_rt;

                                var playerPos = player.transform.position;
                                if (playerPos.x >= lb.x && playerPos.y >= lb.y && playerPos.x <= rt.x && playerPos.y <= rt.y)
                                {
                                    Debug.Log($"{player} 전투 에어리어에 정착");
                                    player.StartBattle();

                                    foreach (var follower in player.followers)
                                    {
                                        if (follower)
                                        {
                                            // 주인 공격시 어그로 끌리는 범위 반영
                                            float playerOffset = 0f;
                                            if (follower.TopdownActor)
                                            {
                                                playerOffset = follower.TopdownActor.size.x;
                                            }

                                            // 워프 위치는 계속 바뀜
                                            Vector3 warpPos;
                                            int failOver = 100;
                                            do
                                            {
                                                Vector3 normalized = UnityEngine.Random.insideUnitCircle.normalized;
                                                warpPos = player.transform.position + normalized * (playerOffset + UnityEngine.Random.Range(0.25f, 0.5f));

                                                Vector2 target = warpPos - player.transform.position;
                                                if (Physics2D.RaycastNonAlloc(player.transform.position, target.normalized, hits, target.magnitude + playerOffset * 0.75f, CombatManager.BlockCharacterLayerMask) == 0 &&
                                                    Physics2D.CircleCastNonAlloc((Vector2)warpPos, playerOffset * 0.75f, Vector2.zero, hits, Mathf.Infinity, CombatManager.BlockCharacterLayerMask) == 0)
                                                {
                                                    break;
                                                }

                                                failOver--;
                                            } while (failOver > 0);
                                            if(failOver <= 0)
                                            {
                                                warpPos = player.transform.position;
                                            }

                                            follower.ReqSetPosition(warpPos, true);

                                            follower.TopdownRigidbody.PreventPosition(1, (Vector2)this.transform.position + detectArea_lb + new Vector2(1.125f, 1.125f), (Vector2)this.transform.position + detectArea_rt - new Vector2(1.125f, 1.125f));
                                        }
                                    }
                                    challengers.Add(player);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // 다 초기화
                for (int i = challengers.Count - 1; i >= 0; i--)
                {
                    Debug.Log($"{challengers[i]} 전투 에어리어에 정착 해제");
                    challengers[i].StopBattle();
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

            if (battlePhase == EBattlePhase.None)
            {
                // 페이드 없어져 아직 몬스터 안나왔으면 ㄱㅈ
                if (ScreenFader.Instance && ScreenFader.Instance.loadingScreenImage.alpha > 0.01f)
                {
                    return;
                }

                if (useDetectArea)
                {
                    // 플레이어가 특정 범위 들어오면 시작
                    foreach (var conn in NetworkServer.connections.Values)
                    {
                        if (conn.identity && conn.identity.TryGetComponent<PlayerAvatar>(out var player))
                        {
                            Vector2 lb = (Vector2)this.transform.position + detectArea_lb;
                            Vector2 rt = (Vector2)this.transform.position + detectArea_rt;

                            var playerPos = conn.identity.transform.position;
                            if (playerPos.x >= lb.x && playerPos.y >= lb.y && playerPos.x <= rt.x && playerPos.y <= rt.y)
                            {
                                ServerBattleBegin();
                            }
                        }
                    }
                }
            }
            else if (battlePhase == EBattlePhase.FirstSpawn)
            {
                if (spawnWaitTimer.Update(Time.deltaTime))
                {
                    battlePhase = EBattlePhase.Spawn;
                    StartCoroutine(SpawnCoroutine(currentSpawnPhase));
                }
            }
            else if (battlePhase == EBattlePhase.InBattle)
            {
                // 적이 하나도 없으면 전투 끝(이전 스폰보다 적이 더 많을 경우 방지)
                int aliveCount = 0;
                foreach (var enemy in spawned)
                {
                    if (enemy)
                    {
                        if (!enemy.IsDead)
                        {
                            aliveCount++;
                        }
                    }
                }

                if (clearType == SpawnPhaseClearType.CLEAR && aliveCount <= 0 ||
                    clearType == SpawnPhaseClearType.FEWREMAINING && aliveCount <= 2)
                {
                    if (currentSpawnPhase == spawnDatasByPhase.Count - 1)
                    {
                        spawned.Clear();
                        // 실제 전투 끝
                        ServerBattleCleared();
                    }
                    else
                    {
                        // 다음 Spawn Phase로
                        ServerBeginSpawn(currentSpawnPhase + 1);

                        OnNextPhase?.Invoke();
                    }
                }
            }
        }

        if (isClient)
        {
            var player = GameCamera.Instance;
            if (player && player.Observer)
            {
                // 보고 있는 클라만 플레이어 정지
                if (playerPrevent && !player.Observer.IsDead)
                {
                    Vector2 lb = (Vector2)this.transform.position + detectArea_lb;
                    Vector2 rt = (Vector2)this.transform.position + detectArea_rt;

                    var playerPos = player.Observer.transform.position;

                    if (playerPos.x >= lb.x && playerPos.y >= lb.y && playerPos.x <= rt.x && playerPos.y <= rt.y && !hasPlayerPrevented)
                    {
                        Vector2 lb2 = (Vector2)this.transform.position + playerPreventArea_lb;
                        Vector2 rt2 = (Vector2)this.transform.position + playerPreventArea_rt;

                        player.Observer.TopdownRigidbody.PreventPosition(1, lb2 + new Vector2(1.125f, 1.125f), rt2 - new Vector2(1.125f, 1.125f));
                        hasPlayerPrevented = true;
                    }
                }
                else if (hasPlayerPrevented)
                {
                    player.Observer.TopdownRigidbody.ResetPreventPosition(1);
                    hasPlayerPrevented = false;
                }
            }
        }
    }

    // Server ---------------------------------
    [Server]
    public void ServerBattleBegin()
    {
        if (battlePhase != EBattlePhase.None)
        {
            return;
        }

        Debug.Log("Battle Begin");

        OnStart?.Invoke();

        // 문 닫기
        foreach (var point in powerPoints)
        {
            var colliders = Physics2D.CircleCastAll((Vector2)this.transform.position + point, 0.25f, Vector2.zero);
            foreach (var col in colliders)
            {
                var breakable = col.transform.GetComponent<IPower>();
                if (breakable != null)
                {
                    breakable.SetPowerByLever(false);
                }
            }
        }
        ServerBeginSpawn(0);
    }

    [Server]
    public void ServerBattleCleared()
    {
        battlePhase = EBattlePhase.End;
        OnClear?.Invoke();

        playerPrevent = false;
        NetworkisMapElementUsed = true;

        // 문 다시 열기
        foreach (var point in powerPoints)
        {
            var colliders = Physics2D.CircleCastAll((Vector2)this.transform.position + point, 0.25f, Vector2.zero);
            foreach (var col in colliders)
            {
                var breakable = col.transform.GetComponent<IPower>();
                if (breakable != null)
                {
                    breakable.SetPowerByLever(true);
                }
            }
        }
    }

    [Server]
    void ServerBeginSpawn(int phase)
    {
        battlePhase = EBattlePhase.FirstSpawn;
        currentSpawnPhase = phase;

        playerPrevent = true;

        if (phase == 0)
        {
            spawnSeed = new System.Random(RandomID);
            spawnWaitTimer.time = 0.5f;
        }
        else
        {
            spawnWaitTimer.time = 1.5f;
        }

        spawnWaitTimer.SetTimer();

        if (beginSpawnSoundEvent)
        {
            beginSpawnSoundEvent.Play();
        }
    }

    IEnumerator SpawnCoroutine(int phase)
    {
        Debug.Log("SPAWN");

        if(phase == spawnDatasByPhase.Count - 1)
        {
            clearType = SpawnPhaseClearType.CLEAR;
        }
        else
        {
            clearType = spawnDatasByPhase[phase].clearType;
        }

        for (int i = 0; i < spawnDatasByPhase[phase].spawnDatas.Count; i++)
        {
            var spawnData = spawnDatasByPhase[phase].spawnDatas[i];

            yield return new WaitForSeconds(spawnData.delayBeforeSpawn);

            AvatarSpawnEntity entity = spawnData.spawnEntity;
            for (int spawnCount = 0; spawnCount < spawnData.count; spawnCount++)
            {
                Vector3 spawnPos;
                if (spawnData.isRandomPosition)
                {
                    do
                    {
                        Vector3 leftDown = new Vector3(Mathf.Min(spawnData.position.x, spawnData.position2.x), Mathf.Min(spawnData.position.y, spawnData.position2.y));
                        Vector3 rightUp = new Vector3(Mathf.Max(spawnData.position.x, spawnData.position2.x), Mathf.Max(spawnData.position.y, spawnData.position2.y));
                        spawnPos = this.transform.position + new Vector3(spawnSeed.GetFloat(leftDown.x, rightUp.x), spawnSeed.GetFloat(leftDown.y, rightUp.y));
                    } while (Physics2D.CircleCast(spawnPos, 0.5f, Vector2.zero, 0, CombatManager.BlockCharacterLayerMask));
                }
                else
                {
                    spawnPos = this.transform.position + (Vector3)spawnData.position;
                }

                Vector3 randomPos = UnityEngine.Random.insideUnitCircle * 1f;
                RaycastHit2D hit = Physics2D.Raycast(spawnPos, randomPos, 1f, CombatManager.BlockCharacterLayerMask);
                Vector3 attachedPos;
                if (hit)
                {
                    attachedPos = (Vector3)(hit.point + hit.normal);
                }
                else
                {
                    attachedPos = spawnPos + randomPos;
                }
                UnitAvatar entityAvatar = entity.Spawn(spawnSeed.Next(0, entity.spawnTargets.Length), attachedPos);
                var unitAI = entityAvatar.GetComponent<UnitAI_NewBasic>();

                if (entity.apperance)
                {
                    var apperance = DungeonManager.Instance.FindApperanceData(entity.apperance.name);
                    if (apperance)
                    {
                        apperance.ApperanceInitialize(unitAI);
                        StartCoroutine(apperance.Appear(unitAI));
                    }
                }
                NetworkServer.Spawn(entityAvatar.gameObject);
                entityAvatar.monsterType = spawnData.monsterType;

                // 난이도에 따른 해금 스탯
                entityAvatar.maxHp = entityAvatar.maxHp + entityAvatar.maxHp * (this.stageHPPercent / 100f);

                if(HardModeManager.Instance.IsHardMode)
                {
                    if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out int damageBonus))
                    {
                        entityAvatar.AddCustomStat(ECustomStat.AllDamageBonus, damageBonus);
                    }

                    if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out int hpBonus))
                    {
                        entityAvatar.maxHp = entityAvatar.maxHp + entityAvatar.maxHp * (hpBonus / 100f);
                    }

                    if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("AGILECLAWS", out int atkSpeed))
                    {
                        entityAvatar.AddCustomStat(ECustomStat.AttackSpeed, atkSpeed);
                        entityAvatar.NetworkmoveSpeedMultiplier = entityAvatar.moveSpeedMultiplier + atkSpeed * 0.01f;
                    }
                }

                if(NetworkServer.connections.Count > 1)
                {
                    var playerCon = NetworkServer.connections.Count - 1;
                    if(entityAvatar.monsterType == EMonsterType.Normal)
                    {
                        entityAvatar.maxHp = entityAvatar.maxHp + entityAvatar.maxHp * (playerCon * 0.6f);
                        entityAvatar.AddCustomStat(ECustomStat.AllDamageBonus, 10 * playerCon);
                    }
                    else
                    {
                        entityAvatar.maxHp = entityAvatar.maxHp + entityAvatar.maxHp * (playerCon * 0.9f);
                        entityAvatar.AddCustomStat(ECustomStat.AllDamageBonus, 15 * playerCon);
                    }
                }

                entityAvatar.HealPercent(100, true);

                entityAvatar.attack = entityAvatar.attack + (int)(entityAvatar.attack * (this.stageAtkPercent / 100f));
                entityAvatar.SetRandomID(spawnSeed.Next());
                entityAvatar.AddCustomStat(ECustomStat.DamageReduction, stageDefense);

                int superArmorPercent = entity.superArmorPercent;
                entityAvatar.TurnOnSuperArmor(entityAvatar.MaxHp * superArmorPercent / 100f);

                Vector2 lb = (Vector2)this.transform.position + playerPreventArea_lb + new Vector2(1.125f, 1.125f);
                Vector2 rt = (Vector2)this.transform.position + playerPreventArea_rt - new Vector2(1.125f, 1.125f);
                entityAvatar.TopdownRigidbody.PreventPosition(1, lb, rt);
                entityAvatar.hideCorpseAfterDead = true;

                var drop = entityAvatar.GetComponent<DropItemOnDie>();
                if (drop)
                {
                    drop.randomDropMoneyPercent = spawnData.moneyDropPercent;

                    if (dropExp)
                    {
                        drop.SetEXPBonus(stageExpBonus);
                    }
                    else
                    {
                        drop.SetEXPBonus(-999);
                    }
                }

                spawned.Add(entityAvatar);
            }
        }

        yield return null;

        battlePhase = EBattlePhase.InBattle;
    }

    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    // IXml -------------------------------
    public void Import(XElement element)
    {
        XElement enemySpawnerElement = element.Element("enemySpawner");

        // XML Spawn Data
        var spawnElement = enemySpawnerElement.Element("spawn");
        foreach (var phaseData in spawnElement.Elements())
        {
            spawnDatasByPhase.Add(new MonsterSpawnPhase());

            foreach (var unitData in phaseData.Elements())
            {
                string id = unitData.Element("id").Value;
                int count = int.Parse(unitData.Element("count").Value, CultureInfo.InvariantCulture);
                Vector2 pos = BratavexUtility.ParseToVector2(unitData.Element("position").Value);

                float afterDelay = 0f;
                var delayAfterSpawnElement = unitData.Element("delayAfterSpawn");
                if (delayAfterSpawnElement != null)
                {
                    afterDelay = float.Parse(delayAfterSpawnElement.Value, CultureInfo.InvariantCulture);
                }

                bool isRandomPosition = false;
                Vector2 position2 = Vector2.zero;
                var israndompostitonElement = unitData.Element("israndomposition");
                if (israndompostitonElement != null)
                {
                    isRandomPosition = int.Parse(israndompostitonElement.Value, CultureInfo.InvariantCulture) == 1;
                }
                var pos2Element = unitData.Element("position2");
                if (pos2Element != null)
                {
                    position2 = BratavexUtility.ParseToVector2(pos2Element.Value);
                }

                EMonsterType type = EMonsterType.Normal;
                var monsterTypeElement = unitData.Element("monsterType");
                if(monsterTypeElement != null && int.TryParse(monsterTypeElement.Value, out int monsterTypeInt))
                {
                    type = (EMonsterType)monsterTypeInt;
                }

                MonsterSpawnData spawnData = new MonsterSpawnData(UnitDatabase.GetSpawnEntity(id), count, pos, afterDelay, type);
                if(isRandomPosition)
                {
                    spawnData.SetRandomPosition(position2);
                }

                spawnDatasByPhase[spawnDatasByPhase.Count - 1].spawnDatas.Add(spawnData);
            }
        }

        var detectArea_lbData = enemySpawnerElement.Element("detectArea_lb");
        if (detectArea_lbData != null)
        {
            detectArea_lb = BratavexUtility.ParseToVector2(detectArea_lbData.Value);
        }
        var detectArea_rtData = enemySpawnerElement.Element("detectArea_rt");
        if (detectArea_rtData != null)
        {
            detectArea_rt = BratavexUtility.ParseToVector2(detectArea_rtData.Value);
        }

        var playerPreventArea_lbData = enemySpawnerElement.Element("playerPreventArea_lb");
        if (playerPreventArea_lbData != null)
        {
            playerPreventArea_lb = BratavexUtility.ParseToVector2(playerPreventArea_lbData.Value);
        }
        var playerPreventArea_rtData = enemySpawnerElement.Element("playerPreventArea_rt");
        if (playerPreventArea_rtData != null)
        {
            playerPreventArea_rt = BratavexUtility.ParseToVector2(playerPreventArea_rtData.Value);
        }

        powerPoints.Clear();
        var powersElement = enemySpawnerElement.Element("powers");
        if (powersElement != null)
        {
            foreach (var point in powersElement.Elements())
            {
                powerPoints.Add(BratavexUtility.ParseToVector2(point.Value));
            }
        }

        var dropExpElement = enemySpawnerElement.Element("dropExp");
        if (dropExpElement != null)
        {
            dropExp = bool.Parse(dropExpElement.Value);
        }

        var useDetectAreaElement = enemySpawnerElement.Element("useDetectArea");
        if (useDetectAreaElement != null)
        {
            useDetectArea = bool.Parse(useDetectAreaElement.Value);
        }
    }

    public XElement Export()
    {
        XElement element = new XElement("enemySpawner");

        // XML Spawn Data
        var spawnData = new XElement("spawn");
        foreach (var orderDatas in spawnDatasByPhase)
        {
            var phaseData = new XElement("phase");
            spawnData.Add(phaseData);

            foreach (var unitData in orderDatas.spawnDatas)
            {
                var unitdataExElem = new XElement("unitData");
                unitdataExElem.Add(new XElement("id", unitData.spawnEntity.name));
                unitdataExElem.Add(new XElement("count", unitData.count.ToString()));
                unitdataExElem.Add(new XElement("position", BratavexUtility.Vector2ToString(unitData.position)));
                unitdataExElem.Add(new XElement("delayAfterSpawn", unitData.delayBeforeSpawn.ToString(CultureInfo.InvariantCulture)));
                unitdataExElem.Add(new XElement("israndomposition", unitData.isRandomPosition ? "1" : "0"));
                unitdataExElem.Add(new XElement("position2", BratavexUtility.Vector2ToString(unitData.position2)));
                unitdataExElem.Add(new XElement("monsterType", (int)unitData.monsterType));
                phaseData.Add(unitdataExElem);
            }
        }
        element.Add(spawnData);

        var detectArea_lbData = new XElement("detectArea_lb", BratavexUtility.Vector2ToString(detectArea_lb) ?? "");
        element.Add(detectArea_lbData);
        var detectArea_rtData = new XElement("detectArea_rt", BratavexUtility.Vector2ToString(detectArea_rt) ?? "");
        element.Add(detectArea_rtData);

        var playerPreventArea_lbData = new XElement("playerPreventArea_lb", BratavexUtility.Vector2ToString(playerPreventArea_lb) ?? "");
        element.Add(playerPreventArea_lbData);
        var playerPreventArea_rtData = new XElement("playerPreventArea_rt", BratavexUtility.Vector2ToString(playerPreventArea_rt) ?? "");
        element.Add(playerPreventArea_rtData);

        if(powerPoints.Count > 0)
        {
            var powerPointsElement = new XElement("powers");
            foreach (var point in powerPoints)
            {
                powerPointsElement.Add(new XElement("point", BratavexUtility.Vector2ToString(point)));
            }
            element.Add(powerPointsElement);
        }

        var dropExpData = new XElement("dropExp", dropExp.ToString());
        element.Add(dropExpData);

        var useDetectAreaData = new XElement("useDetectArea", useDetectArea.ToString());
        element.Add(useDetectAreaData);

        return element;
    }

    public void SetStage(int expBonus, float hpPercent, float atkPercent, int defense)
    {
        stageExpBonus = expBonus;
        stageHPPercent = hpPercent;
        stageAtkPercent = atkPercent;
        stageDefense = defense;
    }
}
