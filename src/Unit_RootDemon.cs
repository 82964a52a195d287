/*
 * Runs a boss whose own body is hidden and whose health follows the average health of the root
 * parts it spawns on the server. OnStartServer creates one root per create point and splits MaxHp
 * evenly among them. Update then recomputes the body's HP from those roots each frame and kills
 * the body and its summons once every root is destroyed. It also closes queued root eyes after a
 * timer. Attack drives one root and, with the hard pattern on, moves the open eye to a chosen
 * root. While diePhase is 0 and some but not all roots are destroyed, one unit per prefab slot is
 * summoned and respawned after a delay.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Unit_RootDemon : UnitAvatar, IHardPatternUnit
{
    private bool hardPatternActivated = false;
    public bool HardPatternActivated { get => hardPatternActivated; set => hardPatternActivated = value; }

    [Header("Roots")]
    public Unit_RootDemonPart[] rootPrefabs = new Unit_RootDemonPart[3];
    /// <summary>
    /// The length of this array sets how many roots exist, and rootPrefabs is read at the same
    /// index, so it needs at least as many entries.
    /// </summary>
    public Transform[] rootCreatePoints = new Transform[3];
    /// <summary>
    /// Filled only on the server in OnStartServer. The list index is the pattern index used by
    /// Attack and by prepareToEyeClosingRootList.
    /// </summary>
    public readonly SyncList<Unit_RootDemonPart> roots = new SyncList<Unit_RootDemonPart>();
    /// <summary>
    /// Offsets from the boss position. Each root receives them as world positions, and the gizmo
    /// draws them as a box.
    /// </summary>
    public Vector2 bossZone_lb;
    public Vector2 bossZone_rt;
    public int CurPartRootCount { get { return roots.Count; } }
    /// <summary>
    /// Builds a new list on each call and leaves out destroyed roots.
    /// </summary>
    public List<Unit_RootDemonPart> EyeopenedRoots { get { return roots.FindAll(root => !root.isDestroyed && root.IsEyeOpened); } }
    /// <summary>
    /// Delay before queued eyes close. SwitchRootEye resets its ratio each time it queues closes,
    /// so a new attack restarts the wait.
    /// </summary>
    public Timer eyeClosingTimer = new Timer(1.25f);
    /// <summary>
    /// Indexes into roots that close together when eyeClosingTimer fires. The list is cleared after
    /// each close.
    /// </summary>
    private List<int> prepareToEyeClosingRootList = new List<int>();
    public bool IsAppeared { get; private set; } = false;

    [Header("Summon Unit")]
    public bool summonUnitEnabled = true;
    public GameObject[] summonUnitPrefabs = new GameObject[3];
    public AvatarSpawn_Apperance summonUnitApperance;
    public float unitRespawnTime = 5.0f;
    /// <summary>
    /// Keyed by index into summonUnitPrefabs. A null value marks an empty slot. OnStartServer fills
    /// in the keys so Update can iterate them.
    /// </summary>
    private Dictionary<int, UnitAvatar> summonUnitList = new Dictionary<int, UnitAvatar>();
    /// <summary>
    /// Seconds left until a slot respawns. Keys are only added when absent, so a slot never gets
    /// two pending timers.
    /// </summary>
    private Dictionary<int, float> unitRespawnTimerList = new Dictionary<int, float>();
    /// <summary>
    /// Set once the first root is destroyed. After that the respawn loop runs instead of the start
    /// check. Cleared only when all roots are destroyed.
    /// </summary>
    private bool isCanSummon = false;

    private bool preventAreaEnabled = false;
    private Vector2 preventArea_lb;
    private Vector2 preventArea_rt;

    /// <summary>
    /// Any nonzero value stops summoning in Update; SetRootDiePhase sets it.
    /// </summary>
    [SyncVar]
    public int diePhase = 0;


    #region ********************LifeCycle********************
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        Gizmos.color = Color.blue;
        for (int i = 0; i < rootCreatePoints.Length; i++)
        {
            Gizmos.DrawWireSphere(rootCreatePoints[i].position, 0.25f);
        }

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.transform.position + (Vector3)bossZone_lb, 1);
        Gizmos.DrawWireSphere(this.transform.position + (Vector3)bossZone_rt, 1);
        // The box centre is the midpoint and its size is the difference; lb (-5,-3) and rt (5,3)
        // give a 10 by 6 box centred on the boss.
        Gizmos.DrawWireCube(this.transform.position + (Vector3)((bossZone_lb + bossZone_rt) / 2), bossZone_rt - bossZone_lb);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Each root gets an equal share of the body's MaxHp; with MaxHp 300 and three points, each
        // root starts at 100/100.
        for (int i = 0; i < rootCreatePoints.Length; i++)
        {
            Unit_RootDemonPart root = Instantiate(rootPrefabs[i], rootCreatePoints[i].position, Quaternion.identity, this.transform.parent);
            root.Networkfaction = faction;
            NetworkServer.Spawn(root.gameObject);

            roots.Add(root);
            root.Networkparent = this;

            root.NetworkmaxHp = MaxHp / rootCreatePoints.Length;
            root.Networkhp = MaxHp / rootCreatePoints.Length;
            root.Networkattack = attack;

            root.SetBossZone(transform.position + (Vector3)bossZone_lb, transform.position + (Vector3)bossZone_rt);
            // Roots start with closed eyes. SetUpRootEye opens all of them later.
            root.CloseEye();
        }

        for (int i = 0; i < summonUnitPrefabs.Length; i++)
        {
            summonUnitList.Add(i, null);
        }
    }

    protected override void Start()
    {
        base.Start();

        // Only the roots are drawn; the body's own renderer stays hidden.
        TopdownActor.bodyRenderer.enabled = false;

        if (this.isServer)
        {
            foreach (Unit_RootDemonPart part in roots)
            {
                // Copies the hard-pattern flag as it is at Start; changes to HardPatternActivated
                // after this are not forwarded to the roots here.
                part.NetworkhardPatternActivated = hardPatternActivated;
            }
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        return new List<FSMTransitionMetadata>();
    }

    protected override void Update()
    {
        base.Update();

        if (this.isServer)
        {
            // The timer only advances while closes are pending. When it fires, every queued root
            // closes and the queue empties.
            if (prepareToEyeClosingRootList.Count > 0 && eyeClosingTimer.Update(Time.deltaTime))
            {
                foreach (int i in prepareToEyeClosingRootList)
                {
                    roots[i].CloseEye();
                }

                prepareToEyeClosingRootList.Clear();
            }



            // Sums HpRatio over all roots, destroyed ones included, and averages it below.
            float hpRatio = 0f;

            bool isAllDestroyed = true;
            for (int i = 0; i < roots.Count; i++)
            {
                if (!roots[i].isDestroyed)
                    isAllDestroyed = false;

                hpRatio += roots[i].HpRatio;
            }

            if (isAllDestroyed)
            {
                isCanSummon = false;
                // Deals damage equal to the body's current hp, which removes all of it.
                ApplyDamage(DamageInstance.GetDamage(null, "BasicAttack", transform.position, uint.MaxValue, hp, EDamageType.Slice, EDamageFromType.DirectAttack, Vector3.up));

                OpenEye_DramaticDie();

                foreach (int i in summonUnitList.Keys)
                {
                    if (summonUnitList[i] != null)
                    {
                        UnitAvatar avatar = summonUnitList[i];
                        // Each live summon takes damage equal to its own MaxHp.
                        avatar.ApplyDamage(DamageInstance.GetDamage(null, "BasicAttack", transform.position, uint.MaxValue, avatar.MaxHp, EDamageType.Slice, EDamageFromType.DirectAttack, Vector3.up, 5));
                    }
                }
            }
            else
            {
                // The count here is never zero, since an empty list counts as all destroyed. Roots
                // at 1.0, 0.5 and 0.0 give 0.5, so the body sits at half of MaxHp.
                hpRatio /= roots.Count;

                this.SetHp(MaxHp * hpRatio);
            }

            if(diePhase == 0)
            {
                if (summonUnitEnabled)
                {
                    if (!isCanSummon)
                    {
                        int destroyedRootCount = 0;
                        foreach (Unit_RootDemonPart part in roots) if (part.isDestroyed) destroyedRootCount++;

                        // Summoning starts once at least one root, but not every root, is
                        // destroyed, for example 1 of 3.
                        if (destroyedRootCount != roots.Count && destroyedRootCount > 0)
                        {
                            isCanSummon = true;

                            foreach (int i in new List<int>(summonUnitList.Keys))
                            {
                                if (!unitRespawnTimerList.ContainsKey(i))
                                {
                                    // The first spawn per slot waits a random 1 to 2 seconds.
                                    unitRespawnTimerList.Add(i, 1.0f + UnityEngine.Random.Range(0f, 1f));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Iterates a copy of the keys so slot values can be reassigned inside the
                        // loop. A missing or dead unit empties its slot and starts a
                        // unitRespawnTime countdown unless one is pending.
                        foreach (int i in new List<int>(summonUnitList.Keys))
                        {
                            UnitAvatar summonUnit = summonUnitList[i];
                            if (summonUnit == null || summonUnit.IsDead)
                            {
                                summonUnitList[i] = null;

                                if (!unitRespawnTimerList.ContainsKey(i))
                                {
                                    unitRespawnTimerList.Add(i, unitRespawnTime);
                                }
                            }
                        }

                        // Expired timers are removed after the loop instead of during it.
                        // SummonUnit refills the slot, so the dead check above does not restart
                        // the timer.
                        List<int> deleteIdx = new List<int>();
                        foreach (int i in new List<int>(unitRespawnTimerList.Keys))
                        {
                            unitRespawnTimerList[i] -= Time.deltaTime;

                            if (unitRespawnTimerList[i] <= 0f)
                            {
                                SummonUnit(i);
                                deleteIdx.Add(i);
                            }
                        }

                        foreach (int i in deleteIdx)
                        {
                            unitRespawnTimerList.Remove(i);
                        }
                    }
                }
            }
        }
    }
    #endregion


    #region AI
    public void SetUpRootEye()
    {
        if (!this.isServer)
            return;

        for (int i = 0; i < roots.Count; i++)
        {
            roots[i].OpenEye(true);
        }
    }

    /// <summary>
    /// Attack function must be filled by UnitRoot. It attacks and CLOSE the other parts eye.
    /// </summary>
    public bool Attack(int patternIndex, UnitAvatar target)
    {
        if(!this.isServer)
            return false;

        if (patternIndex < 0 || patternIndex >= roots.Count)
            return false;

        roots[patternIndex].Attack(target);
        // When the hard pattern is off, the && skips SwitchRootEye and the method returns false
        // without touching any eyes.
        return hardPatternActivated && SwitchRootEye(patternIndex);
    }

    private bool SwitchRootEye(int curPatternRoot)
    {
        eyeClosingTimer.Ratio = 0f;

        //if opened root exist, it closed next pattern exist.
        if (!roots[curPatternRoot].isDestroyed)
        {
            // The attacking root is alive, so every other open eye is queued to close after the
            // delay, and this root opens its eye now.
            for (int i = 0; i < roots.Count; i++)
            {
                if (i != curPatternRoot && roots[i].IsEyeOpened)
                {
                    prepareToEyeClosingRootList.Add(i);
                }
            }

            roots[curPatternRoot].OpenEye(false);

            return true;
        }

        //if next pattern is destroyed, the random pattern select.

        List<int> candidate = new List<int>();

        //need to be eye closed Eye 
        for (int i = 0; i < roots.Count; i++)
        {
            // Candidates are roots that are alive and currently closed.
            if (!roots[i].isDestroyed && !roots[i].IsEyeOpened)
            {
                candidate.Add(i);
            }
        }

        if (candidate.Count > 0)
        {
            for (int i = 0; i < roots.Count; i++)
            {
                // Open eyes are queued on the pending close list, so they close after the delay
                // while the random root opens.
                if (roots[i].IsEyeOpened)
                {
                    // Open eyes are queued on the pending close list, so they close after the
                    // delay while the random root opens.
                    prepareToEyeClosingRootList.Add(i);
                }
            }

            // The first candidate after shuffling is the root that opens.
            ArrayExtensions.Shuffle(candidate);

            roots[candidate[0]].OpenEye(false);

            return true;
        }

        // No live closed root exists, so no eye changes and Attack reports false.
        return false;
    }
    #endregion


    #region DiePhase2
    public void SetRootDiePhase(int phase)
    {
        if (!this.isServer)
            return;

        this.diePhase = phase;

        // Any nonzero phase drops pending respawns; Update's diePhase check also stops new ones.
        if(phase != 0)
        {
            unitRespawnTimerList.Clear();
        }

        for (int i = 0; i < roots.Count; ++i)
        {
            roots[i].trueDiePhase = phase;
        }
    }
    #endregion


    #region SummonUnit
    public void SummonUnit(int summonUnitIdx)
    {
        if (!this.isServer)
            return;

        List<Vector3> createPointList = new List<Vector3>();
        foreach (Unit_RootDemonPart part in roots)
        {
            // One candidate point for each root, 1.5 units below it, so createPointList[0] below
            // needs at least one root.
            createPointList.Add(part.transform.position + Vector3.down * 1.5f);
        }


        List<PlayerSpawner> spawnerList = PlayerSpawner.MultiplayerList;

        // Each point is scored by its distance to the nearest non-null player spawner. Comparing b
        // against a sorts in descending order, so the point farthest from players comes first.
        // Distances 4 and 9 put the 9 first. With no spawners every score is float.MaxValue and
        // they tie.
        createPointList.Sort((a, b) => {
            float min_a = float.MaxValue;
            for(int i = 0; i < spawnerList.Count; ++i)
            {
                if (spawnerList[i] != null)
                {
                    float dst = Vector3.Distance(spawnerList[i].transform.position, a);
                    if (dst < min_a)
                        min_a = dst;
                }
            }

            float min_b = float.MaxValue;
            for (int i = 0; i < spawnerList.Count; ++i)
            {
                if (spawnerList[i] != null)
                {
                    float dst = Vector3.Distance(spawnerList[i].transform.position, b);
                    if (dst < min_b)
                        min_b = dst;
                }
            }

            return min_b.CompareTo(min_a);
        });

        Vector3 spawnPos = createPointList[0] + BratavexUtility.GetVector3FromAngle(180f * Random.Range(-60f, 60f) * 1.5f);
        GameObject summonObj = Instantiate(summonUnitPrefabs[summonUnitIdx], spawnPos, Quaternion.identity, this.transform.parent);

        UnitAvatar avatar = summonObj.GetComponent<UnitAvatar>();

        UnitAI_NewBasic AI = summonObj.GetComponent<UnitAI_NewBasic>();
        // The prefab must carry UnitAI_NewBasic; the faction is set through its Avatar.
        AI.Avatar.ChangeFaction(this.faction);

        // The appearance data is looked up by this field's name. It is only applied when
        // DungeonManager returns a match, and its coroutine runs on the boss.
        AvatarSpawn_Apperance appear = DungeonManager.Instance.FindApperanceData(summonUnitApperance.name);
        if (appear)
        {
            appear.ApperanceInitialize(AI);
            StartCoroutine(appear.Appear(AI));
        }

        NetworkServer.Spawn(summonObj);
        
        
        //Apply HardMode.
        if(HardModeManager.Instance.IsHardMode)
        {
            if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out int ferocious))
            {
                avatar.AddCustomStat(ECustomStat.AllDamageBonus, ferocious);
            }

            if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out int tenacious))
            {
                // The value is a percentage: 20 raises maxHp by 20%.
                avatar.maxHp = avatar.maxHp + avatar.maxHp * (tenacious / 100f);
            }

            if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("AGILECLAWS", out int agile))
            {
                avatar.AddCustomStat(ECustomStat.AttackSpeed, agile);
                // The same percentage raises attack speed and adds to the move speed multiplier;
                // 10 adds 0.1.
                avatar.NetworkmoveSpeedMultiplier = avatar.moveSpeedMultiplier + (agile * 0.01f);
            }


        }
        // Scaling uses the server's connection count. With 3 players, maxHp rises by 20%. With 4,
        // it rises by 27% and then by 15% more, for 1.27 × 1.15 ≈ 1.46 times. With 1 player,
        // extraPlayer is 0 and nothing changes.
        int numPlayer = NetworkServer.connections.Count;
        int extraPlayer = numPlayer - 1;

        if (numPlayer > 1 && numPlayer < 4)
        {
            avatar.maxHp = avatar.maxHp + avatar.maxHp * (0.1f * extraPlayer);
        }
        else
        {
            avatar.maxHp = avatar.maxHp + avatar.maxHp * (0.09f * extraPlayer);
        }

        if (numPlayer > 1)
        {
            // Adds 5 damage bonus for each extra player.
            avatar.AddCustomStat(ECustomStat.AllDamageBonus, 5 * (numPlayer - 1));
        }
        if (numPlayer > 3)
        {
            avatar.maxHp = avatar.maxHp + avatar.maxHp * 0.15f;
        }

        // Heals after all max HP changes so the unit starts at its raised maximum.
        avatar.HealPercent(100f, true);

        avatar.hideCorpseAfterDead = true;

        DropItemOnDie DID = avatar.GetComponent<DropItemOnDie>();
        if (DID)
        {
            // Summons drop no money and their exp bonus is set to zero.
            DID.randomDropMoneyPercent = 0f;
            DID.SetEXPBonus(0, 0);
        }

        if(preventAreaEnabled)
        {
            // Only summons created after SetSummonPreventArea get this limit.
            avatar.TopdownRigidbody.PreventPosition(1, preventArea_lb, preventArea_rt);
        }


        // Storing the unit lets Update notice its death and restart the slot timer.
        summonUnitList[summonUnitIdx] = avatar;
    }

    public void SetSummonPreventArea(Vector2 lb, Vector2 rt)
    {
        // Once set, the area stays enabled and is replaced only by a later call.
        preventAreaEnabled = true;
        preventArea_lb = lb;
        preventArea_rt = rt;
    }
    #endregion


    #region Appear
    public void Appear()
    {
        if (this.isServer)
        {
            foreach (Unit_RootDemonPart part in roots)
            {
                part.Appear();
            }
        }
    }

    public void SkipAppear()
    {
        if (this.isServer)
        {
            // Clients mark the appearance done. The server then skips each root's appearance and
            // opens every eye.
            RpcSkipAppear();

            foreach (Unit_RootDemonPart part in roots)
            {
                part.SkipAppear();
            }
            SetUpRootEye();
        }
    }

    [ClientRpc]
    public void RpcSkipAppear()
    {
        EndAppear();
    }

    private void EndAppear()
    {
        IsAppeared = true;
    }

    /// <summary>
    /// Marks the appearance done only on the instance it is called on, with no RPC.
    /// </summary>
    public void AppearEndSignal()
    {
        EndAppear();
    }
    #endregion


    #region SpecialAction
    /// <summary>
    /// Update calls this on the server once all roots are destroyed, so each root plays its own
    /// death action.
    /// </summary>
    public void OpenEye_DramaticDie()
    {
        if (this.isServer)
        {
            foreach (Unit_RootDemonPart part in roots)
            {
                part.OpenEye_DramaticDie();
            }
        }
    }
    #endregion
}
