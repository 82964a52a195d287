/*
 * Runs a networked NPC's behaviour on the server every frame. It picks a target from nearby
 * creatures and reads the faction relation to it. When the relation is hostile, it enters battle
 * and requests an A* path toward the enemy. Otherwise it follows a scripted move command, a
 * leader, or an idle pattern, and relation changes start or stop role-graph coroutines. The
 * targetFound flag pairs each OnFoundTarget with one OnLostTarget, so battle state is entered and
 * left once per target. SetSocialID sets identity, role graph, merchant safe and seeded stock;
 * other members open talks and shops, refresh charm offers, and relay speech bubbles to clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KeywordValue = Loc.KeywordValue;
using Mirror;
using Pathfinding;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitAI_NewBasic : NetworkBehaviour, IAvatarStuckModule
{
    /// <summary>
    /// Registry of live instances. Awake adds each instance and OnDestroy removes it; FindByName
    /// scans it in registration order.
    /// </summary>
    public static List<UnitAI_NewBasic> AllInstances = new List<UnitAI_NewBasic>();

    public EPeacefulAITYpe peacefulAIType;

    public enum EChangeTargetType
    {
        Nearest = 0,
        RandomHostileTarget = 1
    }

    /// <summary>
    /// Returns the first registered instance whose socialID equals name, or null when none matches.
    /// The Unity bool check skips destroyed entries. With duplicate IDs, the earliest registered
    /// instance wins.
    /// </summary>
    public static UnitAI_NewBasic FindByName(string name)
    {
        foreach (var instance in AllInstances)
        {
            if (instance && instance.socialID == name)
            {
                return instance;
            }
        }

        return null;
    }

    public virtual int ThreatLevel => 1;

    /// <summary>
    /// Anchor that the StayPosition idle mode walks back to. OnStartServer sets it to the spawn
    /// position, so a SetFirstStayPosition call made before the server starts is overwritten.
    /// </summary>
    private Vector3 firstStayPosition;

    public void SetFirstStayPosition(Vector3 position)
    {
        this.firstStayPosition = position;
    }

    [Header("Parameter")]
    public readonly SyncDictionary<string, int> parameters = new SyncDictionary<string, int>();

    public int GetParameter(string key)
    {
        if (parameters.TryGetValue(key, out int value))
        {
            return value;
        }

        return 0;
    }
    
    /// <summary>
    /// Adds value to the stored amount, or stores value when the key is absent. Example: a stored 3
    /// plus 2 gives 5; an absent key plus 2 gives 2. In C#'s default unchecked context, a sum
    /// beyond int range wraps.
    /// </summary>
    public void AddParameter(string key, int value)
    {
        if (parameters.TryGetValue(key, out int currentValue))
        {
            parameters[key] = currentValue + value;
            return;
        }

        parameters[key] = value;
    }

    [Header("Social Attributes")]
    [SyncVar] public string socialID = "";
    [SyncVar] public string roleName = "";
    [SyncVar] public EPersonality personality = EPersonality.Rational;
    [SyncVar] public EFactionAlignment alignment = EFactionAlignment.Neutral;
    private SpriteFx detectFx;
    /// <summary>
    /// True between an OnFoundTarget call and its matching OnLostTarget. Every path that clears the
    /// target checks this flag first, so the two callbacks stay paired.
    /// </summary>
    private bool targetFound = false;
    /// <summary>
    /// Faction of a hostile target recorded when it was found. A non-null value means OnFoundTarget
    /// started battle, and OnLostTarget uses it to decide whether to stop battle.
    /// </summary>
    private string foundHostile = null;
    
    [Header("Search")]
    public float sightRadius = 4.5f;
    /// <summary>
    /// Non-hostile players must also be closer than this radius to become a candidate target.
    /// </summary>
    public float friendSightRadius = 4f;
    /// <summary>
    /// When true, a non-hostile target is dropped once differentRoomCounter reaches 7.
    /// </summary>
    public bool ignoreDifferentRoom = true;
    [Header("타겟 재검색")]
    public EChangeTargetType changeTargetType;
    /// <summary>
    /// While a target is held and the avatar can move, each time this timer reports elapsed,
    /// SearchTarget reruns with changeTargetType.
    /// </summary>
    public Timer changeTargetTimer = new Timer(6f);
    
    [Header("Idle Move")]
    private bool isIdleMoving = false;
    private Timer idleMovingTimer = new Timer(0.66f);
    private Timer idleMoveTimer = new Timer(2.66f);
    
    /// <summary>
    /// Set only when OnAIUpdate itself called StartBattle. The peaceful branch and OnDie use it to
    /// call StopBattle once.
    /// </summary>
    private bool isInBattleActiveByAI = false;
    /// <summary>
    /// True only after OnPathComplete accepts a path with at least two nodes whose end lies near
    /// the requested destination. CalculatePath clears it while a request is pending, and
    /// MoveNextPathNode clears it once the last node is passed.
    /// </summary>
    private bool isPathfindingCalculated = false;
    /// <summary>
    /// Index into calculatedPath.vectorPath of the node the NPC is walking toward.
    /// </summary>
    private int currentPathNodeIdx = 0;
    /// <summary>
    /// Destination of the last path request; OnPathComplete compares the returned path's end
    /// against it.
    /// </summary>
    private Vector3 pathDestination;
    /// <summary>
    /// Pooled A* path. OnPathComplete claims it and releases the previous one.
    /// </summary>
    private Path calculatedPath;
    
    private Timer lookAroundTimer = new Timer(2f);
    
    [Header("Leader")]
    public EFollowAIType followAIType;

    [Header("Pathfinding")]
    private Timer repathTimer = new Timer(1.25f);
    /// <summary>
    /// Awake sets this false when the object has no Seeker; CalculatePath then does nothing.
    /// </summary>
    public bool CanUsePathfindingFeature { get; set; } = true;
    /// <summary>
    /// Delay before a warp when no usable path exists. The leader-follow code advances it at full
    /// speed and the move command at half speed.
    /// </summary>
    private Timer teleportToLeaderTimerViaPathfinding = new Timer(2f);
    /// <summary>
    /// Hysteresis state shared by leader following and the move command: None stands still, Closer
    /// walks the path, Farther backs away.
    /// </summary>
    private EApproachMovementType followApproachType;
    private Seeker seeker;

    public UnitAvatar CurrentTarget { get; private set; }
    public UnitAvatar CurrentTalkingAvatar { get; private set; }
    [Header("Talk & Role")]
    public float talkCameraZoom = 4f;
    
    /// <summary>
    /// True only for an accepted, non-empty path that the NPC has not yet walked to its end.
    /// </summary>
    public bool IsPathAvailable 
    { 
        get { return isPathfindingCalculated && this.calculatedPath != null && this.calculatedPath.vectorPath.Count > 0; } 
    }
    
    /// <summary>
    /// Has no bounds check of its own. It stays in range because callers read it only after
    /// IsPathAvailable, and MoveNextPathNode clears the flag once the index passes the last node.
    /// </summary>
    public Vector3 CurrentPathNode => this.calculatedPath.vectorPath[currentPathNodeIdx];

    /// <summary>
    /// Stays false until the first SearchTarget call, so role coroutines are not started or stopped
    /// before any search has run.
    /// </summary>
    private bool targetSearched = false;
    /// <summary>
    /// Private copy of the role graph bound to this NPC; assignedRoles holds its start nodes.
    /// </summary>
    private RoleGraph assignedRoleGraph = null;
    private List<StartRoleNode> assignedRoles = null;
    /// <summary>
    /// Relation seen in the previous frame; a change starts or stops roles. OnDisable resets it to
    /// None, so the first frame after re-enabling counts as a change.
    /// </summary>
    private ERelationBehaviour behaviourInPrevFrame = ERelationBehaviour.None;
    /// <summary>
    /// Running role coroutines keyed by roleID. While this is non-empty, StartAssignedRoles refuses
    /// to start more.
    /// </summary>
    private Dictionary<string, Coroutine> assignedRoleCoroutines = new Dictionary<string, Coroutine>();
    /// <summary>
    /// Completed runs per roleID. A runOnce role with a count above zero is not restarted.
    /// </summary>
    private Dictionary<string, int> roleDoneCount = new Dictionary<string, int>();
    private LocalizedString aggressiveGreetings = null;
    /// <summary>
    /// Set on the first hostile frame that has a greeting. Nothing in this class resets it, so the
    /// greeting is spoken at most once per instance.
    /// </summary>
    private bool aggressiveGreetingSaid = false;

    /// <summary>
    /// Replicated counter behind CanTalk.
    /// </summary>
    [SyncVar] public sbyte canTalkCount = 0;
    private EProceduralMerchantType merchantType;
    
    [Header("Destiny Quest Marker")]
    private DestinyQuestEntity bindedDestinyQuest = null;
    private GameObject destinyQuestMarker = null;
    /// <summary>
    /// Period of destiny quest rechecks while idle. Awake presets it with SetTimer(2.85f).
    /// </summary>
    private Timer destinyQuestCheckTimer = new Timer(3f);
    
    [Header("Custom command : move to position")]
    private bool customCommand_MoveToPosition = false;
    private Vector3 customCommand_MoveToPositionTargetPosition = Vector3.zero;
    private Action customCommand_MoveToPositionOnArrived = null;
    
    
    
    
    
    /// <summary>
    /// Counter-based gate: talking is allowed while the count is zero or more. Setting true adds
    /// one and setting false subtracts one. Example: from 0, two false sets and one true set leave
    /// -1, so talking stays blocked until another true set.
    /// </summary>
    public bool CanTalk 
    { 
        get { return this.canTalkCount >= 0; }
        set
        {
            if (value)
            {
                this.canTalkCount = (sbyte)(this.canTalkCount + 1);
            }
            else
            {
                this.canTalkCount = (sbyte)(this.canTalkCount - 1);
            }
        }
    }

    /// <summary>
    /// Stock offered in trade. The safe's inventory wins over the avatar's own, and the value is
    /// null when neither exists.
    /// </summary>
    public GridInventory CurrentSelling
    {
        get
        {
            if (MySafe)
            {
                return MySafe.Inventory;
            }

            if (Avatar.Inventory)
            {
                return Avatar.Inventory;
            }

            return null;
        }
    }

    [SyncVar]
    public Safe MySafe;

    /// <summary>
    /// Counts 0.25-second checks where a non-hostile target is over 12 units away. OnFoundTarget
    /// and OnLostTarget reset it; nothing else does, so the checks need not be consecutive.
    /// </summary>
    private int differentRoomCounter = 0;

    public UnitAvatar Avatar { get; private set; }

    public TopdownActorRenderingMetadata TopdownActor { get; private set; }

    /// <summary>
    /// Requires a UnitAvatar on the same object, because Avatar is dereferenced straight away; the
    /// Seeker is optional. The damage and death handlers hooked here are removed in OnDestroy.
    /// </summary>
    protected virtual void Awake()
    {
        this.destinyQuestCheckTimer.SetTimer(2.85f);
        
        this.seeker = GetComponent<Seeker>();
        if (!seeker)
        {
            CanUsePathfindingFeature = false;
        }
        
        this.TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
        
        this.Avatar = GetComponent<UnitAvatar>();
        this.Avatar.OnDamagedServerside += this.OnDamaged;
        this.Avatar.OnDie += this.OnDie;
        
        AllInstances.Add(this);
    }

    /// <summary>
    /// On quit, drops the current target through OnLostTarget so battle state is stopped, then
    /// stops role coroutines.
    /// </summary>
    void OnApplicationQuit()
    {
        if (this.targetFound)
        {
            this.OnLostTarget();
            CurrentTarget = null;
            this.targetFound = false;
        }
        
        StopAssignedRoles();
    }

    /// <summary>
    /// Clears target and role state while the component is off. The arrival callback is dropped so
    /// it cannot run later.
    /// </summary>
    void OnDisable()
    {
        if (this.targetFound)
        {
            this.OnLostTarget();
            CurrentTarget = null;
            this.targetFound = false;
        }

        StopAssignedRoles();
        this.behaviourInPrevFrame = ERelationBehaviour.None;
        this.customCommand_MoveToPositionOnArrived = null;
    }

    /// <summary>
    /// Unhooks the avatar events subscribed in Awake, so the avatar holds no delegate to a
    /// destroyed component.
    /// </summary>
    protected virtual void OnDestroy()
    {
        this.Avatar.OnDamagedServerside -= this.OnDamaged;
        this.Avatar.OnDie -= this.OnDie;
        
        this.assignedRoles = null;
        
        AllInstances.Remove(this);
        this.customCommand_MoveToPositionOnArrived = null;
    }

    /// <summary>
    /// Minibosses and bosses re-pick a random hostile target on each changeTargetTimer tick instead
    /// of the nearest one.
    /// </summary>
    protected virtual void Start()
    {
        if (Avatar.monsterType == EMonsterType.Miniboss || Avatar.monsterType == EMonsterType.Boss)
        {
            this.changeTargetType = EChangeTargetType.RandomHostileTarget;
        }
    }

    /// <summary>
    /// Mirror's ServerCallback makes this body run only on the server; clients return at once.
    /// </summary>
    [ServerCallback]
    protected virtual void Update()
    {
        // AI pauses while the screen fader is mid-fade; only the None and FadeEnd states let it
        // run.
        if (ScreenFader.Instance && ScreenFader.Instance.FadingState != ScreenFader.EFadingState.None && ScreenFader.Instance.FadingState != ScreenFader.EFadingState.FadeEnd)
        {
            return;
        }

        // A dead avatar only drops its target; no other AI runs.
        if (Avatar.IsDead)
        {
            if (this.targetFound)
            {
                this.OnLostTarget();
                CurrentTarget = null;
                this.targetFound = false;
            }
            return;
        }

        this.OnAIUpdate();
    }

    /// <summary>
    /// Keeps detectFx pinned to the NPC after movement for the frame. The reference is dropped once
    /// the effect is no longer spawned.
    /// </summary>
    private void LateUpdate()
    {
        if (this.detectFx)
        {
            if (!this.detectFx.IsSpawned)
            {
                this.detectFx = null;
                return;
            }
            this.detectFx.transform.position = transform.position;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        this.firstStayPosition = transform.position;
    }

    /// <summary>
    /// Order matters here. Target validity is checked first, then the periodic re-search, relation
    /// and role switching, and the distance drop. Only after that do the peaceful or hostile
    /// movement branches run, with the hostile branch leaving the final aim to
    /// GetAimPositionOnFoundEnemy.
    /// </summary>
    protected virtual void OnAIUpdate()
    {
        // Any outstanding external command suspends the whole AI, including timers.
        if (this.externalCommandReceived > 0)
        {
            return;
        }
        
        // peace mode
        if (CombatManager.Instance && CombatManager.Instance.PeaceMode)
        {
            Avatar.Stop();
            return;
        }
        
        // Accumulated here, once per frame, and consumed in CalculatePath.
        this.repathTimer.AddTimer(Time.deltaTime);

        // A missing, dead or untargetable target ends the found state. The reference itself is
        // only cleared when targetFound was set.
        if (!CurrentTarget || CurrentTarget.IsDead || CurrentTarget.canBeTarget.IsFalse())
        {
            if (this.targetFound)
            {
                this.OnLostTarget();
                CurrentTarget = null;
                this.targetFound = false;
            }
        }

        if (CurrentTarget && Avatar.CanMove)
        {
            if (this.changeTargetTimer.Update(Time.deltaTime))
            {
                this.SearchTarget(this.changeTargetType);
            }
        }
        
        // With no living target the relation defaults to Friendly, so the NPC takes the peaceful
        // branch.
        ERelationBehaviour relation = ERelationBehaviour.Friendly;
        if (CurrentTarget && !CurrentTarget.IsDead)
        {
            relation = this.GetRelation(CurrentTarget);
        }

        // Example: Friendly to Hostile stops all role coroutines, and Hostile to Neutral starts
        // them again.
        if (this.targetSearched)
        {
            if (relation != this.behaviourInPrevFrame)
            {
                if (relation == ERelationBehaviour.Hostile)
                {
                    StopAssignedRoles();
                }
                else
                {
                    StartAssignedRoles();
                }
            }

            this.behaviourInPrevFrame = relation;
        }

        // IgnoreDifferentRoom 체크
        if (CurrentTarget)
        {
            // Runs four times per second if the timer fires every 0.25 seconds.
            if (this.checkRoomIntervalTimer.Update(Time.deltaTime))
            {
                Vector2 toTarget = CurrentTarget.transform.position - this.transform.position;
                // Hostile targets never count. A non-hostile target more than 12 units away adds
                // one per check.
                if (relation != ERelationBehaviour.Hostile && toTarget.magnitude > 12f)
                {
                    this.differentRoomCounter++;
                }

                // Clearing CurrentTarget without OnLostTarget leaves targetFound set. The next
                // frame's validity check then calls OnLostTarget, and this frame's movement is
                // skipped.
                if (this.ignoreDifferentRoom && this.differentRoomCounter >= 7)
                {
                    Debug.Log(string.Format("{0}(는)은 멀어진 {1}에게 관심이 없어졌다.", this.Avatar.name, CurrentTarget), this);
                    CurrentTarget = null;
                    return;
                }
            }
        }

        // Peaceful branch priority: move command, then leader, then current target, then nothing.
        if (relation != ERelationBehaviour.Hostile)
        {
            if (this.isInBattleActiveByAI)
            {
                this.isInBattleActiveByAI = false;
                this.Avatar.StopBattle();
            }
            
            bool anyMove = false;
            if (this.customCommand_MoveToPosition)
            {
                // A talk in progress freezes the scripted move without cancelling it.
                if (!CurrentTalkingAvatar)
                {
                    this.OnAIUpdate_CustomCommand_MoveToPosition(this.customCommand_MoveToPositionTargetPosition);
                }
                else
                {
                    this.Avatar.Stop();
                }
            }
            else if (Avatar.NetworkLeader)
            {
                this.OnAIUpdate_FollowLeader(Avatar.NetworkLeader);
            }
            else if (CurrentTarget)
            {
                // Neutral NPCs look straight at the target. Friendly ones only turn left or right
                // toward it. Example: target x = 3, own x = 5 gives sign -1, so the NPC aims one
                // unit to its left.
                if (relation == ERelationBehaviour.Neutral)
                {
                    Avatar.Aim(CurrentTarget.transform.position);
                }
                else
                {
                    Vector3 moveByScale = new Vector3(
                        Mathf.Sign(CurrentTarget.transform.position.x - transform.position.x), 0f
                    );
                    Avatar.Aim(transform.position + moveByScale);
                }
                anyMove = true;
                this.OnAIUpdate_PeacefulState();
            }
            else
            {
                // With no target, the NPC keeps its current facing by aiming one unit along the
                // sign of its x scale.
                float sign = Mathf.Sign(Avatar.transform.localScale.x);
                Avatar.Aim(transform.position + new Vector3(sign, 0f));
                anyMove = true;
                this.OnAIUpdate_PeacefulState();
            }

            // Destiny quests are rechecked only in the two idle branches, since only they set
            // anyMove.
            if (anyMove && this.destinyQuestCheckTimer.Update(Time.deltaTime))
            {
                this.FindDestinyQuest();
            }

            // The peaceful branch searches for the nearest candidate every frame, which lets a
            // hostile creature entering sight switch the NPC to combat.
            this.SearchTarget(EChangeTargetType.Nearest);
        }
        else
        {
            // StartBattle is issued once per hostile stretch; isInBattleActiveByAI records that
            // this branch issued it.
            if (!this.isInBattleActiveByAI)
            {
                this.isInBattleActiveByAI = true;
                this.Avatar.StartBattle();
            }

            if (this.aggressiveGreetings != null && !this.aggressiveGreetingSaid)
            {
                this.aggressiveGreetingSaid = true;
                this.Avatar.CreateSpeechBubble(this.aggressiveGreetings.ToString(), string.Empty, false, 3.5f, true);
            }
            
            // Aim is sent before the movement check so the NPC faces the enemy even when it cannot
            // move.
            Vector3 submitAimTargetPosition = this.GetAimPositionOnFoundEnemy();
            Avatar.Aim(submitAimTargetPosition);
            
            if (Avatar.CanMove)
            {
                this.CalculatePath(this.GetPathDestinationOnFoundEnemy());
                // Aim is sent again after the path request, so the subclass hook sees the enemy
                // aim as the last one set this frame.
                Avatar.Aim(submitAimTargetPosition);
                
                this.OnAIUpdate_FoundEnemy();
            }
        }
    }

    /// <summary>
    /// Walks toward a scripted position with the same approach hysteresis and warp fallback as
    /// leader following, then fires the arrival callback when close.
    /// </summary>
    protected virtual void OnAIUpdate_CustomCommand_MoveToPosition(Vector3 targetPosition)
    {
        this.CalculatePath(targetPosition);
        // Keep-away radius: the actor's width when rendering metadata exists, otherwise 0.5.
        float radius = 0.5f;
        if (this.TopdownActor)
        {
            radius = this.TopdownActor.size.x;
        }
        Vector2 toTarget = targetPosition - transform.position;
        float distance = toTarget.magnitude;
        // Example with radius 0.5: starting at 3 units the state becomes Closer and the NPC walks
        // until within 1.5. Starting at 0.6 it becomes Farther and backs off until 2 or more.
        if (this.followApproachType == EApproachMovementType.None)
        {
            if (distance < radius + 0.25f)
            {
                this.followApproachType = EApproachMovementType.Farther;
            }
            else if (distance > radius + 2f)
            {
                this.followApproachType = EApproachMovementType.Closer;
            }
        }
        else if (this.followApproachType == EApproachMovementType.Closer)
        {
            if (distance <= 2f - 0.5f)
            {
                this.followApproachType = EApproachMovementType.None;
            }
        }
        else
        {
            if (this.followApproachType == EApproachMovementType.Farther && distance >= 2f)
            {
                this.followApproachType = EApproachMovementType.None;
            }
        }
        
        switch (this.followApproachType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                // Moves directly away from the target without using the path.
                Avatar.Move(-toTarget);
                break;
            case EApproachMovementType.Closer:
                // A waypoint within 0.5 units counts as reached. That frame only advances the
                // index, and movement resumes next frame.
                if (this.IsPathAvailable)
                {
                    Vector2 toNext = CurrentPathNode - transform.position;
                    if (toNext.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(toNext);
                    }
                }
                else
                {
                    Avatar.Stop();

                    // Half of deltaTime is fed in, so this warp waits twice as long as the
                    // leader-follow warp.
                    if (this.teleportToLeaderTimerViaPathfinding.Update(Time.deltaTime * 0.5f))
                    {
                        // 갑자기 워프
                        Vector3 pos;
                        // Up to 100 tries. Each picks a random direction at radius plus 0.25 to
                        // 0.5 units from the target. A try is accepted only if a ray from the
                        // target toward the spot, extended by 0.75 radius, hits no blocking layer,
                        // and a 0.75-radius circle cast at the spot reports no hits.
                        int counter = 100;
                        do
                        {
                            Vector3 offsetNormal = Random.insideUnitCircle;
                            pos = targetPosition + offsetNormal.normalized * (radius + Random.Range(0.25f, 0.5f));

                            Vector2 offset = pos - targetPosition;
                            if (Physics2D.RaycastNonAlloc(
                                    targetPosition, 
                                    offset.normalized, 
                                    this.hits, 
                                    offset.magnitude + radius * 0.75f, 
                                    CombatManager.BlockCharacterLayerMask) > 0)
                            {
                                // In a do-while, continue jumps to the counter > 0 test, so a
                                // blocked ray still costs one try.
                                counter--;
                                continue;
                            }

                            if (Physics2D.CircleCastNonAlloc(
                                    pos, 
                                    radius * 0.75f, 
                                    Vector2.zero, 
                                    this.hits, 
                                    float.PositiveInfinity, 
                                    CombatManager.BlockCharacterLayerMask) <= 0)
                            {
                                break;
                            }

                            counter--;
                        } while (counter > 0);

                        // After 100 failed tries the NPC lands exactly on the target position.
                        if (counter <= 0)
                        {
                            pos = targetPosition;
                        }
                        
                        Avatar.ReqSetPosition(pos, true);
                    }
                }
                break;
        }

        // Arrival is judged by straight-line distance under 1.75 units, independent of the
        // approach state. The callback is invoked once and then cleared.
        if (((Vector2)(targetPosition - transform.position)).magnitude < 1.75f)
        {
            Avatar.Stop();
            this.customCommand_MoveToPosition = false;
            this.customCommand_MoveToPositionOnArrived?.Invoke();
            this.customCommand_MoveToPositionOnArrived = null;
        }
        
        
        Avatar.Aim(targetPosition);
    }

    /// <summary>
    /// Keeps a follower near its leader. It walks the A* path when far, backs away when crowding,
    /// and warps beside a grounded leader when no usable path exists.
    /// </summary>
    protected virtual void OnAIUpdate_FollowLeader(UnitAvatar leader)
    {
        Vector3 targetPosition = leader.transform.position;

        // While the leader is steering by input, the goal is shifted by input times move speed.
        // Example: input (1,0) and moveSpeed 3 give a goal 3 units ahead for Front, or 3 units
        // behind for Rear.
        if (leader.IsAvailableMoveByInput)
        {
            // 스크롤 앞뒤로
            if (this.followAIType == EFollowAIType.Front)
            {
                targetPosition += ((Vector3)leader.Input) * leader.moveSpeed;
            }
            else if (this.followAIType == EFollowAIType.Rear)
            {
                targetPosition -= ((Vector3)leader.Input) * leader.moveSpeed;
            }
        }
        
        this.CalculatePath(targetPosition);
        float radius = 0.5f;
        if (this.TopdownActor)
        {
            radius = this.TopdownActor.size.x;
        }
        Vector2 toTarget = targetPosition - transform.position;
        float distance = toTarget.magnitude;
        if (this.followApproachType == EApproachMovementType.None)
        {
            if (distance < radius + 0.25f)
            {
                this.followApproachType = EApproachMovementType.Farther;
            }
            else if (distance > radius + 2f)
            {
                this.followApproachType = EApproachMovementType.Closer;
            }
        }
        else if (this.followApproachType == EApproachMovementType.Closer)
        {
            if (distance <= 2f - 0.5f)
            {
                this.followApproachType = EApproachMovementType.None;
            }
        }
        else
        {
            if (this.followApproachType == EApproachMovementType.Farther && distance >= 2f)
            {
                this.followApproachType = EApproachMovementType.None;
            }
        }
        
        switch (this.followApproachType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-toTarget);
                break;
            case EApproachMovementType.Closer:
                if (this.IsPathAvailable)
                {
                    Vector2 toNext = CurrentPathNode - transform.position;
                    if (toNext.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(toNext);
                    }
                }
                else
                {
                    Avatar.Stop();

                    // The warp waits until the leader is grounded, or has no TopdownRigidbody, so
                    // the follower is not placed under a leader in mid-air.
                    if (leader.TopdownRigidbody == null || leader.TopdownRigidbody.IsGrounded)
                    {
                        if (this.teleportToLeaderTimerViaPathfinding.Update(Time.deltaTime))
                        {
                            // 갑자기 워프
                            Vector3 pos;
                            int counter = 100;
                            do
                            {
                                Vector3 offsetNormal = Random.insideUnitCircle;
                                // Candidates ring the leader's actual position, not the
                                // input-shifted goal.
                                pos = leader.transform.position + offsetNormal.normalized * (radius + Random.Range(0.25f, 0.5f));

                                Vector2 offset = pos - leader.transform.position;
                                if (Physics2D.RaycastNonAlloc(
                                        leader.transform.position,
                                        offset.normalized, 
                                        this.hits, 
                                        offset.magnitude + radius * 0.75f, 
                                        CombatManager.BlockCharacterLayerMask) > 0)
                                {
                                    counter--;
                                    continue;
                                }

                                if (Physics2D.CircleCastNonAlloc(
                                        pos, 
                                        radius * 0.75f, 
                                        Vector2.zero, 
                                        this.hits, 
                                        float.PositiveInfinity, 
                                        CombatManager.BlockCharacterLayerMask) <= 0)
                                {
                                    break;
                                }

                                counter--;
                            } while (counter > 0);

                            if (counter <= 0)
                            {
                                pos = leader.transform.position;
                            }
                        
                            Avatar.ReqSetPosition(pos, true);
                        }
                    }
                }
                break;
        }

        // Followers look where the leader looks, whatever the movement state.
        Avatar.Aim(leader.CurrentLookingPosition);
    }

    /// <summary>
    /// Idle behaviour by type. Wander alternates a 0.5–1.2 s random walk with a 1.5–3 s pause.
    /// StayPosition returns to firstStayPosition. LookAround flips facing every 2.2–6 s. Any other
    /// type stands still.
    /// </summary>
    protected virtual void OnAIUpdate_PeacefulState()
    {
        if (peacefulAIType == EPeacefulAITYpe.Wander)
        {
            if (!this.isIdleMoving)
            {
                // Move is sent once when a walk starts and Stop once when it ends; nothing is sent
                // in between.
                if (this.idleMoveTimer.Update(Time.deltaTime))
                {
                    this.isIdleMoving = true;
                    Avatar.Move(Random.insideUnitCircle);
                    this.idleMovingTimer.time = Random.Range(0.5f, 1.2f);
                }
            }
            else
            {
                if (this.idleMovingTimer.Update(Time.deltaTime))
                {
                    this.isIdleMoving = false;
                    this.idleMoveTimer.time = Random.Range(1.5f, 3f);
                    Avatar.Stop();
                }
            }
        }
        else if (peacefulAIType == EPeacefulAITYpe.StayPosition)
        {
            // Counts as home within 0.5 units of the anchor.
            Vector2 toTargetPosition = this.firstStayPosition - transform.position;
            if (toTargetPosition.magnitude < 0.5f)
            {
                Avatar.Stop();
            }
            else
            {
                Avatar.Move(toTargetPosition);
            }
        }
        else if (peacefulAIType == EPeacefulAITYpe.LookAround)
        {
            Avatar.Stop();
            if (this.lookAroundTimer.Update(Time.deltaTime))
            {
                this.lookAroundTimer.time = Random.Range(2.2f, 6f);

                // Mathf.Sign returns 1 for zero, so a zero x scale is treated as facing right and
                // the NPC turns left.
                float sign = Mathf.Sign(Avatar.transform.localScale.x);
                if (sign > 0f)
                {
                    Avatar.Aim(transform.position + Vector3.left);
                }
                else if (sign < 0f)
                {
                    Avatar.Aim(transform.position + Vector3.right);
                }
            }
        }
        else
        {
            Avatar.Stop();
        }
    }

    /// <summary>
    /// Empty hook. Each frame the NPC is hostile and can move, it runs after the path request and
    /// final aim, for subclasses to add attacks.
    /// </summary>
    protected virtual void OnAIUpdate_FoundEnemy()
    {
        return;
    }

    /// <summary>
    /// Default chase point is the target itself. It is only reached from the hostile branch, where
    /// CurrentTarget is set.
    /// </summary>
    protected virtual Vector3 GetPathDestinationOnFoundEnemy()
    {
        return CurrentTarget.transform.position;
    }

    /// <summary>
    /// Defaults to the chase point; subclasses can aim elsewhere than they walk.
    /// </summary>
    protected virtual Vector3 GetAimPositionOnFoundEnemy()
    {
        return this.GetPathDestinationOnFoundEnemy();
    }
    
    public void SetAggressiveGreeting(LocalizedString aggressiveGreetings)
    {
        this.aggressiveGreetings = aggressiveGreetings;
    }

    /// <summary>
    /// Sets identity and role graph, then builds merchant stock with a System.Random seeded by
    /// Avatar.RandomID. Each seed.Next call shifts every later draw, so reordering the draws
    /// changes what a given NPC sells. Money and starting items are applied last.
    /// </summary>
    public void SetSocialID(string socialID, string nameSource, EPersonality personality, EFactionAlignment alignment, string roleName, EProceduralMerchantType merchant, int startingMoney, ItemMetadata[] startingItems = null)
    {
        this.socialID = socialID;
        this.personality = personality;
        this.alignment = alignment;
        this.roleName = roleName;
        Avatar.defaultNameKey = nameSource;
        // The avatar's attackable-target selector follows the personality given here.
        Avatar.ChangeAttackableTargetSelector(personality);
        
        if (!string.IsNullOrEmpty(roleName))
        {
            RoleGraph graph = SocialIDDatabase.FindRoleByName(roleName);
            if (graph)
            {
                // Each NPC binds its own copy, so role state is not shared between NPCs using the
                // same graph.
                this.assignedRoleGraph = graph.Copy() as RoleGraph;
                this.assignedRoleGraph.Bind(this);
                this.assignedRoles = this.assignedRoleGraph.GetRoles();
            }
        }

        System.Random seed = new System.Random(Avatar.RandomID);

        this.MySafe = null;
        
        // Next's upper bound is exclusive, so this base bonus is 0 or 1.
        int charmsCount = seed.Next(0, 2);
        int charmsCountForEachPlayer = charmsCount;
        int tabletsCountForEachPlayer = 0;
        // Each connection beyond the first, up to four, adds one charm and one tablet. Example: 3
        // connections and a base of 1 give 3 extra charms and 2 extra tablets.
        int playerCount = NetworkServer.connections.Count;
        if (playerCount >= 2)
        {
            charmsCountForEachPlayer += 1;
            tabletsCountForEachPlayer += 1;
        }

        if (playerCount >= 3)
        {
            charmsCountForEachPlayer += 1;
            tabletsCountForEachPlayer += 1;
        }

        if (playerCount >= 4)
        {
            charmsCountForEachPlayer += 1;
            tabletsCountForEachPlayer += 1;
        }
        
        if (merchant != EProceduralMerchantType.None)
        {
            if (DungeonManager.Instance)
            {
                // The HARDMERCHANT hard-mode level, when present, is added to the Negotiation
                // stat.
                if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("HARDMERCHANT", out int hardLevel))
                {
                    Avatar.AddCustomStat(ECustomStat.Negotiation, hardLevel);
                }
            }
            
            IMinimapElementImage minimapElementImage = UIMinimapElementImageDatabase.FindByName("Shop");

            Debug.Log("금고 검색");
            // Reuses a safe found at the NPC's position. Otherwise it spawns the
            // Mat_TravelerMerchant prop on the network and uses its Safe.
            this.MySafe = Safe.Find(transform.position);
            if (!this.MySafe)
            {
                Debug.Log("금고 못찾음");
                GameObject box = UnityEngine.Object.Instantiate(PropDatabase.FindPropById("Mat_TravelerMerchant").propPrefab, this.transform.position, Quaternion.identity);
                NetworkServer.Spawn(box);
                this.MySafe = box.GetComponent<Safe>();
            }
            
            Debug.Log(string.Format("금고 지정 완료 : {0}", this.MySafe));

            if (this.MySafe)
            {
                this.MySafe.connectedMerchant = this;
            }
        }

        // In a RedMerchant dungeon, an NPC of the "Merchant" faction gets no money and no
        // generated stock. Its safe receives only the single item built in the else branch.
        bool startingMoneyApply = true;
        if (DungeonManager.Instance)
        {
            if (DungeonManager.Instance.dungeonEnvironment.TryGetValue("RedMerchant", out int redMerchantLevel))
            {
                if (redMerchantLevel > 0 && Avatar.faction == "Merchant")
                {
                    startingMoney = 0;
                    startingMoneyApply = false;
                }
            }
        }

        if (startingMoneyApply)
        {
            List<ItemMetadata> itemList = new List<ItemMetadata>();
            if (merchant == EProceduralMerchantType.Vendor)
            {
                // Quantity equals connection count, cast to sbyte and raised to at least 1.
                sbyte bags = (sbyte)(playerCount);
                itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(0), (sbyte)Mathf.Max(1, bags)));

                // Next(0, 4) gives 0 to 3. 2 adds two, 1 adds none, and 0 or 3 add one, so the
                // odds are 25% two, 25% none and 50% one.
                int chance = seed.Next(0, 4);
                if (chance == 2)
                {
                    itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(1), 2));
                }
                else if (chance != 1)
                {
                    itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(1), 1));
                }
                
                // Example: 2 connections with base 0 give 4 + 1 = 5 charms and 2 + 1 = 3 tablets.
                int charmsCountToSell = 4 + charmsCountForEachPlayer;
                int tabletCountToSell = 2 + tabletsCountForEachPlayer;
                UnitAI_NewBasic.AddTradingItems(seed, itemList, charmsCountToSell, tabletCountToSell);
            }
            else if (merchant == EProceduralMerchantType.MerchantUnionVendor)
            {
                itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(0), 1));
                
                int charmsCountToSell = 2 + charmsCountForEachPlayer;
                int tabletCountToSell = 1 + tabletsCountForEachPlayer;
                UnitAI_NewBasic.AddTradingItems(seed, itemList, charmsCountToSell, tabletCountToSell);
            }
            else if (merchant == EProceduralMerchantType.SmallVendor)
            {
                sbyte bags = (sbyte)(playerCount);
                itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(0), (sbyte)Mathf.Max(1, bags)));
                // Next(0, 3) is non-zero two times in three.
                if (seed.Next(0, 3) != 0)
                {
                    itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(1), 1));
                }
                itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(26), 1));
                
                // Small vendors ignore the per-player bonus and sell only charms: one plus the
                // 0-or-1 base.
                int charmsCountToSell = 1 + charmsCount;
                UnitAI_NewBasic.AddTradingItems(seed, itemList, charmsCountToSell, 0);
            }
            else if (merchant == EProceduralMerchantType.PotionVendor)
            {
                sbyte bags = (sbyte)(playerCount);
                // More than two connections raise this stock from 3 to 5.
                if (bags > 2)
                {
                    itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(37), 5));
                }
                else
                {
                    itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(37), 3));
                }
                itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(0), (sbyte)Mathf.Max(1, bags)));
                itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(26), 1));
                
                // This pick uses UnityEngine.Random, not seed, so it varies between runs with the
                // same RandomID. Range(0, 8) gives 0 to 7, and 0 falls to the default case.
                int scroll = UnityEngine.Random.Range(0, 8);
                switch (scroll)
                {
                    case 1:
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(36), 1));
                        break;
                    case 2:
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(30), 1));
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(31), 1));
                        break;
                    case 3:
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(33), 1));
                        break;
                    case 4:
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(28), 1));
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(29), 1));
                        break;
                    case 5:
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(28), 1));
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(30), 1));
                        break;
                    case 6:
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(34), 1));
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(27), 1));
                        break;
                    case 7:
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(34), 1));
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(38), 1));
                        break;
                    default:
                        itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(35), 1));
                        break;
                }
            }
            else if (merchant == EProceduralMerchantType.VendorButNoItem)
            {
                itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), ItemDatabase.FindItemById(1), 1));
            }

            // Stock goes to the safe when one exists, otherwise to the avatar's own inventory.
            if (MySafe)
            {
                this.MySafe.GenerateItemInInventory(itemList.ToArray());
            }
            else if (Avatar.Inventory)
            {
                Avatar.Inventory.AddItems(itemList.ToArray());
            }
        }
        else
        {
            List<ItemMetadata> itemList = new List<ItemMetadata>();

            itemList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), 5000, 1));

            if (MySafe)
            {
                this.MySafe.GenerateItemInInventory(itemList.ToArray());
            }
        }

        this.merchantType = merchant;

        // Applied in both branches; the RedMerchant case has already forced it to zero.
        Avatar.AddMoney(startingMoney);

        if (Avatar.Inventory && startingItems != null)
        {
            List<ItemMetadata> initList = new List<ItemMetadata>();
            foreach (var metadata in startingItems)
            {
                // New instance IDs come from the same seed, continuing its sequence.
                initList.Add(new ItemMetadata(ItemDatabase.GenerateInstanceID(seed), metadata.entityID, metadata.quantity));
            }

            // initList carries the starting items with freshly generated instance IDs.
            Avatar.Inventory.AddItems(initList.ToArray());
        }
    }

    /// <summary>
    /// The command only runs in the peaceful branch and takes priority there over leader and
    /// target. A new call replaces any pending callback without invoking it.
    /// </summary>
    public void CustomCommand_MoveToPosition(Vector3 targetPosition, Action onArrived)
    {
        Debug.Log(string.Format("CustomCommand_MoveToPosition : {0}", targetPosition));
        this.customCommand_MoveToPosition = true;
        this.customCommand_MoveToPositionTargetPosition = targetPosition;
        this.customCommand_MoveToPositionOnArrived = onArrived;
    }

    /// <summary>
    /// Offer slots filled by AddReplenishmentItemsClientside. A purchased slot keeps its entityID
    /// when offers are refreshed.
    /// </summary>
    [SerializeField] public List<ReplenishmentItem> replenishments = new List<ReplenishmentItem>();
    [Serializable]
    public class ReplenishmentItem
    {
        public bool purchased = false;
        public int entityID = -1;
        public ReplenishmentItem(int entityID)
        {
            this.entityID = entityID;
            this.purchased = false;
        }
        
        public ReplenishmentItem(int entityID, bool purchased)
        {
            this.entityID = entityID;
            this.purchased = purchased;
        }
    }

    /// <summary>
    /// Mixed into the refresh seed and bumped on each call, so every refresh draws differently yet
    /// repeatably.
    /// </summary>
    public int replenishmentTryCount = 0;
    /// <summary>
    /// Sliding window of the last 10 offered IDs. They are left out of the pools built by later
    /// refreshes.
    /// </summary>
    private Queue<int> replenishmentOverlaps = new Queue<int>();
    /// <summary>
    /// While above zero, OnAIUpdate returns immediately.
    /// </summary>
    public int externalCommandReceived = 0;
    /// <summary>
    /// Refreshes this NPC's offers for the player watched by the camera. It builds rarity buckets
    /// of eligible charms and a pool of tablets, draws charms first and tablets second, and writes
    /// each result into the next replenishments slot. Returns the incremented try count.
    /// </summary>
    public int AddReplenishmentItemsClientside(int charms, int stoneTablets)
    {
        var playerController = GameCamera.Instance.Observer;
        var spawner = playerController.spawner;
        var weaponController = playerController.GetComponent<WeaponControllerSimple>();
        
        System.Random seed = new System.Random(Avatar.RandomID + playerController.RandomID + this.replenishmentTryCount);

        int len = 0;
        // A charm enters a bucket only if it is rewardable and outside the recent window. It must
        // also pass the dual check and the unique check, and match the current weapon when
        // weapon-related. Finally, it must be neither in the NPC's stock nor in the player's
        // inventory.
        if (charms > 0)
        {
            Dictionary<EItemRarity, WeightedItemSelector> weightedItemSelectorsByRarity =
                new Dictionary<EItemRarity, WeightedItemSelector>();

            foreach (var id in spawner.unlockedCharms)
            {
                if (replenishmentOverlaps.Contains(id))
                {
                    continue;
                }
                
                ItemEntity entity = ItemDatabase.FindItemById(id);
                if (!entity || entity.cannotBeReward)
                {
                    continue;
                }
                
                // 이중 부적일때는 하위 카테고리 아이템을 체크하여 연결된 부적의 계열이 활성화되지 않으면 거름
                if (entity.isDual)
                {
                    bool availableDual = true;
                    foreach (var categoryId in entity.categories)
                    {
                        var comboEffect = playerController.Inventory.FindComboEffect(categoryId);
                        if (!comboEffect ||
                            !comboEffect.isEnabled ||
                            comboEffect.lastAppliedComboEffectCount <= 0)
                        {
                            availableDual = false;
                            break;
                        }
                    }
                    
                    if (!availableDual)
                    {
                        Debug.Log(string.Format("{0} 거름 : 연결된 카테고리 조건을 충족하지 못함", entity));
                        continue;
                    }
                }
                
                int weight = playerController.Inventory.GetItemDropWeight(entity);
                Charm_Basic resource = entity.resourcePrefab ? entity.resourcePrefab.GetComponent<Charm_Basic>() : null;
                if (!resource)
                {
                    continue;
                }
                        
                // 유니크 효과일때 이미 유니크 아이템을 보유하면 거름
                if (resource && 
                    resource.isUniqueEffect && 
                    resource.connectedUniqueItems.Count > 0)
                {
                    bool hasUnique = false;
                    foreach (var relatedItem in resource.connectedUniqueItems)
                    {
                        if (playerController.Inventory.HasItem(relatedItem, out _, out _, out _))
                        {
                            hasUnique = true;
                            break;
                        }
                    }
                            
                    if (hasUnique)
                    {
                        continue;
                    }
                }
                        
                if (!resource.isWeaponRelatedCharm ||
                    (weaponController.currentWeapon &&
                     resource.relatedWeapon == weaponController.currentWeapon.weaponType))
                {
                    // 상점에 이미 판매중인 부적은 거름
                    if (!CurrentSelling || 
                        !CurrentSelling.HasItem(entity, out _, out _, out _))
                    {
                        if (!playerController.Inventory.HasItem(entity, out _, out _, out _))
                        {
                            if (!weightedItemSelectorsByRarity.ContainsKey(entity.rarity))
                            {
                                weightedItemSelectorsByRarity.Add(entity.rarity, new WeightedItemSelector());
                            }
                            weightedItemSelectorsByRarity[entity.rarity].AddItem(new WeightedItem(entity, weight));
                        }
                    }
                }
            }

            // One budget for the whole loop. An empty bucket undoes i, so the same slot retries
            // with a new rarity, and after 10000 empty draws the remaining charms are abandoned.
            int maxTry = 10000;
            for (int i = 0; i < charms; ++i)
            {
                EItemRarity rarity = ItemDatabase.GetRandomRarity(
                    seed, 
                    0.4f, 
                    0.2f, 
                    0.03f);

                ItemEntity foundItem = null;
                if (!weightedItemSelectorsByRarity.ContainsKey(rarity) || weightedItemSelectorsByRarity[rarity].Count == 0)
                {
                    Debug.LogError(string.Format("weightedItemSelectorsByRarity[{0}] 풀에 아이템이 없습니다.", rarity));
                    maxTry--;
                    if (maxTry <= 0)
                    {
                        Debug.LogError("10000번 시도, 조건에 맞는 부적을 찾을 수 없음");
                        break;
                    }

                    i--;
                    continue;
                }

                var result = weightedItemSelectorsByRarity[rarity].GetRandom(seed);
                // Removing the pick stops one refresh from offering the same charm twice.
                weightedItemSelectorsByRarity[rarity].RemoveItem(result.item.id);
                foundItem = result.item;
                if (foundItem != null)
                {
                    // len walks the slots in order. Example: 3 slots with slot 1 purchased and 4
                    // charms drawn: slots 0 and 2 change, slot 1 keeps its item, and a fourth slot
                    // is appended.
                    if (len >= replenishments.Count)
                    {
                        this.replenishments.Add(new ReplenishmentItem(foundItem.id));
                    }
                    else
                    {
                        if (!replenishments[len].purchased)
                        {
                            this.replenishments[len].entityID = foundItem.id;
                        }
                    }

                    len++;
                    
                    this.replenishmentOverlaps.Enqueue(foundItem.id);
                    if (this.replenishmentOverlaps.Count > 10)
                    {
                        this.replenishmentOverlaps.Dequeue();
                    }
                }
            }
        }

        if (stoneTablets > 0)
        {
            OptimizedRandomAccessSet<int> validList = new OptimizedRandomAccessSet<int>();
            // Tablets are offered only when the watched player's TABLET stat is positive.
            if (playerController.GetCustomStat(ECustomStat.TABLET) > 0)
            {
                foreach (var id in spawner.unlockedStoneTablets)
                {
                    if (this.replenishmentOverlaps.Contains(id))
                    {
                        continue;
                    }
                    
                    if (ItemDatabase.FindItemById(id))
                    {
                        validList.Add(id);
                    }
                }
    
                for (int i = 0; i < stoneTablets; ++i)
                {
                    EItemRarity rarity = ItemDatabase.GetRandomRarity(
                        seed, 
                        0.4f, 
                        0.2f, 
                        0.03f);

                    ItemEntity foundItem = null;
                    int maxTry = 10000;
                    if (validList.Count == 0) break;
                    // Random picks are accepted only if their rarity matches the rolled one, with
                    // up to 10000 tries per tablet. A roll that never matches adds nothing and
                    // does not advance len.
                    do
                    {
                        int allocateSlot = validList.GetElementAt(seed.Next(0, validList.Count));
                        var tablet = ItemDatabase.FindItemById(allocateSlot);
                        if (tablet.rarity == rarity)
                        {
                            foundItem = tablet;
                            validList.Remove(allocateSlot);
                            break;
                        }
                    } while (--maxTry > 0);
    
                    if (foundItem != null)
                    {
                        if (len >= replenishments.Count)
                        {
                            this.replenishments.Add(new ReplenishmentItem(foundItem.id));
                        }
                        else
                        {
                            if (!replenishments[len].purchased)
                            {
                                this.replenishments[len].entityID = foundItem.id;
                            }
                        }
                        len++;
                        
                        this.replenishmentOverlaps.Enqueue(foundItem.id);
                        if (this.replenishmentOverlaps.Count > 10)
                        {
                            this.replenishmentOverlaps.Dequeue();
                        }
                    }
                }
            }
        }

        this.replenishmentTryCount++;
        return this.replenishmentTryCount;
    }

    /// <summary>
    /// Server-side stock builder shared by all merchant types. It pools charms and tablets unlocked
    /// by every connected player, then draws the requested counts by rolled rarity into list, using
    /// itemSeed for both picks and instance IDs.
    /// </summary>
    public static void AddTradingItems(System.Random itemSeed, List<ItemMetadata> list, int charms, int stoneTablets)
    {
        if (charms > 0)
        {
            OptimizedRandomAccessSet<int> validList = new OptimizedRandomAccessSet<int>();
            foreach (var spawner in PlayerSpawner.MultiplayerList)
            {
                if (!spawner) continue;
                
                var player = spawner.PlayerAvatar;
                var weaponController = spawner.GetComponent<WeaponControllerSimple>();
                
                // A charm enters the pool only if it is non-dual, not weapon-related, rewardable,
                // and not owned by the player whose unlock list is being scanned.
                foreach (var id in spawner.unlockedCharms)
                {
                    ItemEntity entity = ItemDatabase.FindItemById(id);
                    if (!entity)
                    {
                        continue;
                    }
                
                    // 이중 부적이면 거름
                    if (entity.isDual)
                    {
                        continue;
                    }
                
                    // 무기계열 부적은 거름
                    Charm_Basic resource = entity.resourcePrefab ? entity.resourcePrefab.GetComponent<Charm_Basic>() : null;
                    if (!resource || 
                        resource.isWeaponRelatedCharm)
                    {
                        continue;
                    }
                
                    // 판매 불가한 부적 거름
                    if (entity.cannotBeReward)
                        continue;
                
                    // 이미 보유하면 상품 목록에서 제외함
                    if (player.Inventory.HasItem(entity, out _, out _, out _))
                    {
                        continue;
                    }
                
                    validList.Add(id);
                }
            }

            for (int i = 0; i < charms; ++i)
            {
                EItemRarity rarity = ItemDatabase.GetRandomRarity(
                    itemSeed, 
                    0.4f, 
                    0.2f, 
                    0.03f);

                ItemEntity foundItem = null;
                int maxTry = 10000;
                // An empty pool stops all remaining draws. A rarity with no match after 10000
                // random picks just skips that draw.
                if (validList.Count == 0) break;
                do
                {
                    int allocateSlot = validList.GetElementAt(itemSeed.Next(0, validList.Count));
                    var tablet = ItemDatabase.FindItemById(allocateSlot);
                    if (tablet.rarity == rarity)
                    {
                        foundItem = tablet;
                        validList.Remove(allocateSlot);
                        break;
                    }
                } while (--maxTry > 0);

                if (foundItem != null)
                {
                    list.Add(new ItemMetadata(itemSeed.Next(), foundItem, 1));
                }
            }
        }

        if (stoneTablets > 0)
        {
            OptimizedRandomAccessSet<int> validList = new OptimizedRandomAccessSet<int>();

            bool anyTabletPlayer = false;
            foreach (var spawner in PlayerSpawner.MultiplayerList)
            {
                // Any one player with a positive TABLET stat enables tablet stock for everyone.
                anyTabletPlayer = anyTabletPlayer || spawner.PlayerAvatar.GetCustomStat(ECustomStat.TABLET) > 0;
            }

            if (anyTabletPlayer)
            {
                foreach (var spawner in PlayerSpawner.MultiplayerList)
                {
                    foreach (var id in spawner.unlockedStoneTablets)
                    {
                        if (ItemDatabase.FindItemById(id))
                        {
                            validList.Add(id);
                        }
                    }
                }

                for (int i = 0; i < stoneTablets; ++i)
                {
                    EItemRarity rarity = ItemDatabase.GetRandomRarity(
                        itemSeed, 
                        0.4f, 
                        0.2f, 
                        0.03f);

                    ItemEntity foundItem = null;
                    int maxTry = 10000;
                    if (validList.Count == 0) break;
                    do
                    {
                        int allocateSlot = validList.GetElementAt(itemSeed.Next(0, validList.Count));
                        var tablet = ItemDatabase.FindItemById(allocateSlot);
                        if (tablet.rarity == rarity)
                        {
                            foundItem = tablet;
                            validList.Remove(allocateSlot);
                            break;
                        }
                    } while (--maxTry > 0);

                    if (foundItem != null)
                    {
                        list.Add(new ItemMetadata(itemSeed.Next(), foundItem, 1));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts one coroutine per start node, except runOnce roles that already completed. Refuses
    /// while any coroutine entry remains, including those of roles that finished on their own.
    /// </summary>
    private void StartAssignedRoles()
    {
        if (this.assignedRoles == null) return;

        if (this.assignedRoleCoroutines.Count > 0)
        {
            Debug.LogWarning("StartAssignedRoles Failed : 이미 행동 수행중이므로 불가능");
            return;
        }
        
        foreach (var node in this.assignedRoles)
        {
            if (!node.runOnce || !this.roleDoneCount.TryGetValue(node.roleID, out int doneCount) || doneCount <= 0)
            {
                this.assignedRoleCoroutines.Add(node.roleID, StartCoroutine(this.DoRole(node)));
            }
        }
    }

    /// <summary>
    /// Stops every role coroutine and empties the table so StartAssignedRoles can run again.
    /// Completion counts are kept, so runOnce roles stay done.
    /// </summary>
    private void StopAssignedRoles()
    {
        if (this.assignedRoles == null) return;
        if (this.assignedRoleCoroutines.Count == 0) return; // 굳이 안돌렸으면 스킵
        
        foreach (var coroutinePair in this.assignedRoleCoroutines)
        {
            StopCoroutine(coroutinePair.Value);
        }
        this.assignedRoleCoroutines.Clear();
    }

    /// <summary>
    /// Polls the criteria input every 0.2 seconds. Once it is met, it walks the conversation chain,
    /// yielding each node's DoSomething in turn, then records a completion. It repeats after a
    /// 0.4-second pause unless the role is runOnce.
    /// </summary>
    private IEnumerator DoRole(StartRoleNode roleNode)
    {
        Debug.Log("지정된 역할 수행 : " + name + "," + roleNode.roleID);
        while (!roleNode.GetInputValue("criteria", false))
        {
            yield return new WaitForSeconds(0.2f);
        }
        Debug.Log("지정된 역할 수행 조건 충족 : " + name + "," + roleNode.roleID);
        
        ConversationNode node = roleNode;
        do
        {
            for (; node != null; node = node.MoveNext())
            {
                yield return node.DoSomething();
            }

            if (!this.roleDoneCount.ContainsKey(roleNode.roleID))
            {
                this.roleDoneCount[roleNode.roleID] = 1;
            }
            else
            {
                this.roleDoneCount[roleNode.roleID]++;
            }
            
            yield return new WaitForSeconds(0.4f);
        } while (!roleNode.runOnce);
    }

    /// <summary>
    /// Replaces the target directly. The old one ends through OnLostTarget, and a non-null new one
    /// runs OnFoundTarget without the exclamation flag. Passing null just clears the target.
    /// </summary>
    public void SetTarget(UnitAvatar target)
    {
        if (this.targetFound)
        {
            this.OnLostTarget();
            this.targetFound = false;
        }
            
        CurrentTarget = target;
        if (CurrentTarget)
        {
            OnFoundTarget(false);
            this.targetFound = true;
        }
    }

    /// <summary>
    /// Opens the conversation panel. A bound destiny quest uses its NPC role graph; otherwise a
    /// fresh copy of this NPC's role graph is used. Both paths bump TalkCount_&lt;socialID&gt; in
    /// the current run's save. The call is refused while another talk is in progress.
    /// </summary>
    public void Talk(UnitAvatar unit)
    {
        if (CurrentTalkingAvatar)
        {
            Debug.LogWarning("이미 대화중인 NPC입니다.");
            return;
        }
        
        // Refreshes the quest binding first, so a quest cleared since the last idle check no
        // longer takes over the talk.
        this.FindDestinyQuest();

        if (!bindedDestinyQuest)
        {
            RoleGraph graph = SocialIDDatabase.FindRoleByName(this.roleName);
            if (graph)
            {
                RoleGraph copied = graph.Copy() as RoleGraph;
                copied.Bind(this);
                if (copied)
                {
                    int talkCount = SaveManager.CurrentRun.GetInt(string.Format("TalkCount_{0}", this.socialID), 0);
                    SaveManager.CurrentRun.SetInt(string.Format("TalkCount_{0}", this.socialID), talkCount + 1);
                
                    UIManager.Instance.GetElement<UI_ConversationPanel>().SetTalkingBehaviours(copied, this, unit, this.talkCameraZoom);
                    UIManager.Instance.GetElement<UI_ConversationPanel>().Open();
                    // Holding a talking avatar freezes any scripted move until StopTalk clears it.
                    CurrentTalkingAvatar = unit;
                }
            }
        }
        else
        {
            Debug.Log("운명 퀘스트 대화 띄움");
            this.bindedDestinyQuest.npcRoleForQuest.Bind(this);
            int talkCount = SaveManager.CurrentRun.GetInt(string.Format("TalkCount_{0}", this.socialID), 0);
            SaveManager.CurrentRun.SetInt(string.Format("TalkCount_{0}", this.socialID), talkCount + 1);
            
            UIManager.Instance.GetElement<UI_ConversationPanel>().SetTalkingBehaviours(this.bindedDestinyQuest.npcRoleForQuest, this, unit, this.talkCameraZoom);
            UIManager.Instance.GetElement<UI_ConversationPanel>().Open();
            CurrentTalkingAvatar = unit;
        }
    }

    public void StopTalk()
    {
        CurrentTalkingAvatar = null;
    }

    /// <summary>
    /// Sent by the role graph (FunctionNode_CallMethod "OpenShop"): opens the trade between the player whose camera
    /// watches the talk (the buyer UI_ShopPanel serves) and this NPC's stock (<see cref="CurrentSelling"/>), with the
    /// buyer's inventory beside it (closing the inventory closes the shop).
    /// </summary>
    public void OpenShop()
    {
        UnitAvatar buyer = GameCamera.Instance.Observer;
        // Does nothing without a watched player or stock to sell.
        if (!buyer || !CurrentSelling)
        {
            return;
        }

        UIManager.Instance.GetElement<UI_ShopPanel>().Open(buyer.Name, buyer, buyer.Inventory, Avatar.Name, Avatar, CurrentSelling, ETradeType.BuyAndSell);
        UIManager.Instance.GetElement<UI_CharacterStatusPanel>().Open();
    }

    /// <summary>
    /// In Nearest mode, the nearest hostile wins. Failing that, the first non-hostile player within
    /// friendSightRadius is chosen. RandomHostileTarget mode picks a random hostile from the list
    /// and falls back to that player. A search that finds nothing leaves CurrentTarget unchanged,
    /// and OnFoundTarget runs only when no target was found before.
    /// </summary>
    protected void SearchTarget(EChangeTargetType searchType)
    {
        this.targetSearched = true;
        
        List<UnitAvatar> validTargets = null;
        if (searchType == EChangeTargetType.RandomHostileTarget)
            validTargets = new List<UnitAvatar>();

        ERelationBehaviour lastRelation = ERelationBehaviour.Friendly;
        UnitAvatar lastTarget = null;
        foreach (var target in CombatManager.Instance.AllCreatures)
        {
            if (!target) continue;
            if (target == Avatar) continue;
            if (target.IsDead) continue;
            if (target.canBeTarget.IsFalse()) continue;
        
            // Squared distances are compared to avoid a square root; sight uses 2D distance while
            // the friend check uses 3D distance.
            float sqrSightRadius = this.sightRadius * this.sightRadius;
            if (((Vector2)target.transform.position - (Vector2)this.transform.position).sqrMagnitude > sqrSightRadius)
                continue;
            
            ERelationBehaviour relation = this.GetRelation(target);

            if (relation != ERelationBehaviour.Hostile)
            {
                if (target.TryGetComponent(out PlayerAvatar playerAvatar))
                {
                    if (Vector3.Distance(target.transform.position, transform.position) < this.friendSightRadius)
                    {
                        // Only the first non-hostile player in range is kept; later ones cannot
                        // replace it.
                        if (lastTarget) continue;
                    
                        lastRelation = relation;
                        lastTarget = target;
                    }
                }
            }
            else
            {
                if (target.IsInvulnerable)
                    continue;

                if (searchType == EChangeTargetType.RandomHostileTarget)
                {
                    validTargets.Add(target);
                }
                else
                {
                    if (!lastTarget)
                    {
                        lastRelation = relation;
                        lastTarget = target;
                    }
                    else if (lastRelation != ERelationBehaviour.Hostile)
                    {
                        lastRelation = relation;
                        lastTarget = target;
                    }
                    else
                    {
                        float lastDistance = Vector2.Distance(lastTarget.transform.position, transform.position);
                        float distance = Vector2.Distance(target.transform.position, transform.position);
                        // Example: hostile A at 3 units is replaced by hostile B at 2 units.
                        if (distance < lastDistance)
                        {
                            lastRelation = relation;
                            lastTarget = target;
                            continue;
                        }
                    }
                }
                
            }
        }

        if (searchType == EChangeTargetType.RandomHostileTarget && validTargets != null && validTargets.Count > 0)
        {
            lastTarget = validTargets.GetRandom();
        }

        if (lastTarget)
        {
            CurrentTarget = lastTarget;
            // Switching from one target to another keeps targetFound set, so OnFoundTarget and
            // battle start are not repeated.
            if (!this.targetFound)
            {
                OnFoundTarget(true);
                this.targetFound = true;
            }
        }
    }
    
    /// <summary>
    /// Sends an asynchronous Seeker request once per repathTimer period. The in-progress flag is
    /// cleared at once, so followers stop or warp until OnPathComplete accepts the new path.
    /// </summary>
    protected void CalculatePath(Vector3 destination)
    {
        if (!CanUsePathfindingFeature) return;
        
        if (this.repathTimer.Update(0f))
        {
            this.isPathfindingCalculated = false;
            this.pathDestination = destination;
            seeker.StartPath(transform.position, destination, this.OnPathComplete);
        }
    }

    /// <summary>
    /// Returns true once the index passes the last node and clears the flag, which ends path
    /// following. It still indexes calculatedPath, so it must only be called after a path has
    /// arrived.
    /// </summary>
    public bool MoveNextPathNode()
    {
        if (this.isPathfindingCalculated)
        {
            this.currentPathNodeIdx += 1;
        }

        if (this.currentPathNodeIdx > this.calculatedPath.vectorPath.Count - 1)
        {
            this.isPathfindingCalculated = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Seeker callback. The previous pooled path is released and the new one claimed. Walking
    /// starts at node 1 because node 0 is the start position. The path is marked usable only if its
    /// end is within about 0.82 units (squared 0.6666) of the requested destination, so a path to
    /// the wrong place makes the NPC stop or warp.
    /// </summary>
    void OnPathComplete(Path path)
    {
        if (this.calculatedPath != null)
        {
            calculatedPath.Release(this);
        }
        this.calculatedPath = path;
        calculatedPath.Claim(this);
        
        if (this.calculatedPath.vectorPath.Count > 1)
        {
            this.currentPathNodeIdx = 1;
            if ((this.calculatedPath.vectorPath[this.calculatedPath.vectorPath.Count - 1] - this.pathDestination).sqrMagnitude < 0.6666f)
            {
                this.isPathfindingCalculated = true;
            }
        }
        else
        {
            // A path of zero or one node leaves the flag cleared by CalculatePath, so it is never
            // walked.
            this.currentPathNodeIdx = 0;
        }
    }
    
     /// <summary>
     /// Every new target stops the NPC. Friendly players are faced, and hostile targets start
     /// battle and record their faction. Other relations only reset the distance counter.
     /// </summary>
     protected virtual void OnFoundTarget(bool exMark)
    {
        Avatar.Stop();

        ERelationBehaviour relation = this.GetRelation(CurrentTarget);
        PlayerAvatar playerAvatar = CurrentTarget.GetComponent<PlayerAvatar>();
        if (relation == ERelationBehaviour.Friendly && playerAvatar)
        {
            Avatar.Aim(CurrentTarget.transform.position);
        }
        else
        {
            if (relation == ERelationBehaviour.Hostile)
            {
                Avatar.StartBattle();

                this.foundHostile = CurrentTarget.faction;
            }
        }
        
        this.differentRoomCounter = 0;
    }

    /// <summary>
    /// Stops battle only when OnFoundTarget started it for a hostile target.
    /// </summary>
    protected virtual void OnLostTarget()
    {
        if (this.foundHostile != null)
        {
            this.foundHostile = null;
            Avatar.StopBattle();
        }

        this.differentRoomCounter = 0;
    }
    
    /// <summary>
    /// Ends a wander walk and resets both wander timers with SetTimer(0). It does not send Stop.
    /// </summary>
    public virtual void CancelAction()
    {
        if (this.isIdleMoving)
        {
            this.isIdleMoving = false;
            this.idleMoveTimer.SetTimer(0);
            this.idleMovingTimer.SetTimer(0);
        }
    }

    /// <summary>
    /// Server entry point: the RPC shows the same localised bubble on every client.
    /// </summary>
    [Server]
    public void CreateSpeechBubble(string key, bool showName = true, float time = 2.5f, bool despawnGuide = false, KeywordValue[] keywords = null)
    {
        this.RpcCreateSpeechBubble(key, showName, time, despawnGuide, keywords);
    }

    [Client]
    public void SkipCurrentBubbleOnClient()
    {
        Avatar.SkipCurrentSpeechBubble();
    }

    [ClientRpc]
    private void RpcCreateSpeechBubble(string key, bool showName, float time, bool despawnGuide, KeywordValue[] keywords)
    {
        this.CreateSpeechBubbleOnClient(key, showName, time, despawnGuide, keywords);
    }

    /// <summary>
    /// Localises the key, fills keywords when given, then runs keyword conversion. Named bubbles
    /// are also written to the game log.
    /// </summary>
    [Client]
    public UI_SpeechBubble CreateSpeechBubbleOnClient(string key, bool showName, float time, bool despawnGuide, KeywordValue[] keywords)
    {
        string name;
        if (showName)
        {
            name = Avatar.Name.ToString();
        }
        else
        {
            name = string.Empty;
        }

        string content;
        if (keywords == null)
        {
            content = Loc.@_(key);
        }
        else
        {
            content = Loc.Convert(Loc.@_(key), keywords);
        }

        content = KeywordDatabase.Convert(content, false, false);

        UI_SpeechBubble bubble = Avatar.CreateSpeechBubble(content, name, showName, time);
        if (despawnGuide)
        {
            bubble.EnableDespawnGuideOnEOS();
        }

        if (showName)
        {
            GameLogWriter.Instance.WriteLog(name + " : \"" + content + "\"", Color.white);
        }

        return bubble;
    }

    [Client]
    public bool IsSpeaking()
    {
        return Avatar.IsSpeechBubbleSpawned();
    }

    [Server]
    public void DestroyCurrentSpeechBubble()
    {
        this.RpcDestroyCurrentSpeechBubble();
    }

    [ClientRpc]
    public void RpcDestroyCurrentSpeechBubble()
    {
        Avatar.DestroyCurrentSpeechBubble();
    }

    private Timer checkRoomIntervalTimer = new Timer(0.25f);
    private RaycastHit2D[] hits = new RaycastHit2D[20];
    /// <summary>
    /// Without a leader, the relation comes from this NPC's faction toward the target, using its
    /// own selector. With a leader, the target's faction is passed first against the leader's
    /// faction with the target's selector. A null target reads as Neutral.
    /// </summary>
    public ERelationBehaviour GetRelation(UnitAvatar target)
    {
        if (!target)
        {
            return ERelationBehaviour.Neutral;
        }

        ERelationBehaviour result;
        if (Avatar.NetworkLeader)
        {
            result = RuntimeFactionManager.Instance.GetRelationBehaviour(
                target.faction, 
                Avatar.NetworkLeader.faction,
                target.attackableTargetSelector);
        }
        else
        {
            result = RuntimeFactionManager.Instance.GetRelationBehaviour(
                Avatar.faction, 
                target.faction,
                Avatar.attackableTargetSelector);
        }

        return result;
    }

    /// <summary>
    /// Only unit attackers from another faction count. If their faction is not already hostile to
    /// this avatar, a temporary enemy relation is set between the two factions. The NPC retargets
    /// the attacker only when not already in battle.
    /// </summary>
    private void OnDamaged(DamageInstance damage)
    {
        if (damage == null) return;
        if (!damage.origin) return;

        UnitAvatar unitWhoAttack = damage.origin as UnitAvatar;
        if (unitWhoAttack != null)
        {
            if(unitWhoAttack.faction == this.Avatar.faction)
            {
                return;
            }

            long unitFactionLayer = RuntimeFactionManager.Instance.FindFactionLayer(unitWhoAttack.faction);
            if ((this.Avatar.GetHostileFactionLayers() & unitFactionLayer) == 0L)
            {
                Debug.Log("이번 장소에서 일시적 적대 상태가 됨 : " + this.Avatar.faction + ", " + unitWhoAttack.faction);
                RuntimeFactionManager.Instance.SetTempEnemyRelation(this.Avatar.faction, unitWhoAttack.faction);
            }

            if (!Avatar.IsInBattle)
            {
                SetTarget(unitWhoAttack);
            }
        }
    }

    /// <summary>
    /// Clears the target and any AI-started battle, and reports the death to the dungeon manager on
    /// the server.
    /// </summary>
    private void OnDie(DamageInstance damage)
    {
        if (targetFound)
        {
            this.OnLostTarget();
            this.CurrentTarget = null;
            targetFound = false;
        }
        
        if (DungeonManager.Instance)
        {
            DungeonManager.Instance.NPCDeadCheckServerside(this, damage);
        }

        if (isInBattleActiveByAI)
        {
            isInBattleActiveByAI = false;
            this.Avatar.StopBattle();
        }
    }

    /// <summary>
    /// While a quest is bound, this only checks whether the last quest in its chain is cleared in
    /// the persistent save, and unbinds it if so. Otherwise it binds the first acceptable quest
    /// whose chain end is not cleared. A marker is spawned above the actor unless the quest is a
    /// starting destiny quest.
    /// </summary>
    void FindDestinyQuest()
    {
        if (this.bindedDestinyQuest)
        {
            DestinyQuestEntity last = this.bindedDestinyQuest;
            while (last.nextQuest)
            {
                last = last.nextQuest;
            }

            if (SaveManager.Current.GetBool(string.Format("DestinyQuest_{0}_Cleared", last.id), false))
            {
                Debug.Log("퀘스트 클리어 확인. 퀘스트바인딩 제거");
                this.bindedDestinyQuest = null;
            }

            return;
        }
        
        IEnumerable<DestinyQuestEntity> validQuests = QuestDatabase.FindDestinyQuestByNPC(this.socialID);
        if (validQuests != null)
        {
            foreach (var entity in validQuests)
            {
                if (entity.IsAcceptable)
                {
                    var last = entity;
                    while (last.nextQuest)
                    {
                        last = last.nextQuest;
                    }
                    
                    if (!SaveManager.Current.GetBool(string.Format("DestinyQuest_{0}_Cleared", last.id), false))
                    {
                        if (!QuestDatabase.ContainsStartingDestinyQuest(entity))
                        {
                            this.destinyQuestMarker = UnityEngine.Object.Instantiate(
                                CombatManager.Instance.destinyQuestAcceptMarkerPrefab, 
                                transform.position, 
                                Quaternion.identity);
                            this.destinyQuestMarker.GetComponent<DestinyQuestMarker>()
                                .Initialize(
                                    this, 
                                    this.TopdownActor.size.y + 0.5f,
                                    entity);
                        }
                        this.bindedDestinyQuest = entity;
                        return;
                    }
                }
            }
        }
    }
}
