/*
 * Runs a multiplayer boss's attack patterns: orbiting gravity balls that can be spread, fired one
 * at a time or detonated, delayed explosions that chase a target, lines of falling rocks, stone
 * rings and volleys, totem summoning and five bullet-hell barrages. Most patterns start from a
 * public method that sets CurrentAction, which the state machine built in SetAnimationTransition
 * uses to leave IDLE. The animation callbacks (the …Animation and End…Animation methods) then
 * spawn magic circles and bullets and reset CurrentAction to None. Update orbits the summoned
 * balls each frame and steps the timed gun, explosion and background-explosion sequences. Mirror
 * ClientRpcs carry the visuals to clients, and steeringSpeed is lowered when some patterns start
 * and raised again by their end callback, coroutine or cancel.
 */
using FMODUnity;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Implements IHardPatternUnit through HardPatternActivated, which shifts the bullet-hell pattern
/// choice up by one and adds two shots to each BulletHellType3 volley.
/// </summary>
public class Unit_OinkKing : UnitAvatar, IHardPatternUnit
{
    [Header("Magic Circles")]
    public GameObject earthMagicCircleFxPrefab;
    public GameObject gravityMagicCircleFxPrefab;
    /// <summary>
    /// At most one magic circle is tracked at a time. Ending it sets EndRequest and drops the
    /// reference, so the effect object is left to end itself rather than being destroyed here.
    /// </summary>
    private SpriteFxAnimation_MagicCircle currentMagicCircleFx;

    [Header("Gravity Ball")]
    public Transform gravityBallMagicCircleFxPoint;
    public GameObject gravityBallPrefab;
    /// <summary>
    /// Balls currently orbiting the boss. Entries can already be despawned or destroyed, so every
    /// reader checks both the Unity null test and IsSpawned before touching one.
    /// </summary>
    public List<Bullet> summonedGravityBalls = new();
    /// <summary>
    /// Horizontal orbit radius. Update squashes the vertical part by 0.6, and the warning in
    /// CreateGravityBall is sized to match: with 1.75 the orbit is 3.5 wide and 2.1 tall.
    /// </summary>
    public float revolutionRadius = 1.75f;
    /// <summary>
    /// Orbit phase in degrees, kept below 360 by Update.
    /// </summary>
    private float revolutionAngle;
    /// <summary>
    /// Target orbit speed in degrees per second, set by CreateGravityBall. currentRevolutionSpeed
    /// ramps toward it or toward zero.
    /// </summary>
    private float revolutionSpeed;
    private float currentRevolutionSpeed;
    /// <summary>
    /// Ball count stored by CreateGravityBall and read later by CreateGravityBallAnimation when the
    /// balls are actually spawned.
    /// </summary>
    private int gravityBallCount;
    private UI_AOEWarning_MeleeAttackLine_Windmill gravityBallWarning;

    [Header("Gravity Ball Spread")]
    public GameObject spreadGravityBallPrefab;

    [Header("Gravity Ball Gun")]
    public Transform gravityBallGunTarget;
    public Timer gravityBallGunTimer = new(1.0f);
    /// <summary>
    /// Index of the next ball to fire. It counts down from the last index to -1, and -1 makes the
    /// next timer tick end the gun. CancelCurrentAction also sets it to -1.
    /// </summary>
    private int gravityBallGunIdx;

    [Header("Gravity Ball Explosition")]
    public Transform gravityBallExplosionMagicCircleFxPoint;
    public GameObject gravityBallExplosionPrefab;
    public Timer gravityBallExplosionTimer = new(1.0f);
    /// <summary>
    /// While true, Update detonates the orbiting balls one per timer tick, from the last index
    /// down, in the same way as the gun.
    /// </summary>
    private bool gravityBallExplosionActivated;
    private int gravityBallExplosionIdx;

    [Header("Gravity Ball Explosition - Second Pattern")]
    public Timer backgroundGravityBallExplosionTimer = new(1.5f);
    public UnitAvatar backgroundGravityExplosionTarget;
    /// <summary>
    /// Written only on the server and synced to clients, which move the ellipse warning to it. With
    /// no target it sits at (-1000, -1000), the same point where the warning is first created.
    /// </summary>
    [SyncVar] public Vector2 gravityBallExplosionPosition = Vector2.zero;
    private UI_AOEWarning gravityBallExplosionWarning;
    private bool backgroundGravityExplosion;
    /// <summary>
    /// Explosions still to go in the background sequence. Set by GravityBallExplosion and counted
    /// down in Update.
    /// </summary>
    private int backgroundGravityExplosionCounter = 0;
    /// <summary>
    /// Seconds since RpcGravityBallExplosion assigned the target. The synced position tracks the
    /// target only while this is under 0.46.
    /// </summary>
    private float gravityBallExplosionFollowTimer = 0.0f;


    [Header("Falling Rock")]
    public Transform rockFallMagicCircleFxPoint;
    public GameObject rockFallBulletPrefab;
    /// <summary>
    /// Bounds that each rock target must fall inside, inclusive on all edges. Set together with the
    /// direction by RockFall.
    /// </summary>
    private Rect rockFallZone;
    /// <summary>
    /// Direction vector from RockFall. RockFallAction scales it by a per-axis weight and a step
    /// count to get each rock's distance.
    /// </summary>
    private Vector3 rockFallTargetDirection = Vector3.zero;

    [Header("Stone Ring")]
    public Transform stoneRingMagicCircleFxPoint;
    public GameObject stoneRingBulletPrefab;
    /// <summary>
    /// 1 makes a ring of stones converging on the looked-at position. Any other value makes a dome
    /// spreading outward from a random nearby point.
    /// </summary>
    private int stoneRingType;

    [Header("Summon Totem")]
    public Transform totemFirePoint;
    public GameObject totemFxPrefab;
    public GameObject totemSeedPrefab;
    /// <summary>
    /// Totem slots. A null or destroyed value marks a slot as free. Keys come only from
    /// InitializeTotemPoints, and AddTotem fills the values.
    /// </summary>
    private Dictionary<Transform, Totem_Bullet> totemPoints = new Dictionary<Transform, Totem_Bullet>();

    [Header("Bullet Hell")]
    public GameObject bulletHellProjectilePrefab;
    public StudioEventEmitter bulletHellFireSound;
    public Transform bulletHellPoint;
    /// <summary>
    /// Handle to the running barrage, so CancelCurrentAction can stop it before it reaches its own
    /// steeringSpeed++ and end RPC.
    /// </summary>
    private Coroutine currentBulletHellCoroutine;

    public bool HardPatternActivated { get; set; }
    public enum EAnimation { None, CreateGravityBall, GravityBallSpread, GravityBallGun, GravityBallExplosion, RockFall, StoneRing, StoneAttack, SummonTotem, FinalCasting, BulletHell }
    /// <summary>
    /// Read by the transition criteria in SetAnimationTransition. BulletHell is the only starter
    /// that refuses to run unless this is None.
    /// </summary>
    public EAnimation CurrentAction { get; private set; }
    /// <summary>
    /// True from GravityBallGunAnimation until Update has fired or skipped every ball and taken one
    /// more tick to finish.
    /// </summary>
    public bool GravityBallGunActivated { get; private set; }
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Runs on server and clients alike. Only the SyncVar write is limited to the server, and only
    /// the warning move is limited to clients.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (isServer)
        {
            // Follows the target for the first 0.46 s after it is assigned, then freezes, so the
            // explosions land where the target was at that moment and not where it is now.
            if (backgroundGravityExplosionTarget)
            {
                gravityBallExplosionFollowTimer += Time.deltaTime;
                if (gravityBallExplosionFollowTimer < 0.46f)
                {
                    gravityBallExplosionPosition = backgroundGravityExplosionTarget.transform.position;
                }
            }
            else
            {
                gravityBallExplosionPosition = new Vector2(-1000.0f, -1000.0f);
            }
        }

        // Background sequence started by GravityBallExplosion. If the target object is gone, the
        // sequence is dropped without any further explosions.
        if (backgroundGravityExplosion)
        {
            if (backgroundGravityExplosionTarget == false)
            {
                backgroundGravityExplosion = false;
            }
            else
            {
                // Each time the timer elapses, one explosion spawns at the synced position at
                // 0.75x standard damage. With a count of 3 there are three explosions, and after
                // the third the flag, warning reference and target are cleared.
                if (backgroundGravityBallExplosionTimer.Update(Time.deltaTime))
                {
                    Bullet.Pool.Spawn(gravityBallExplosionPrefab, gravityBallExplosionPosition, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.75f, 5, 1.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, gravityBallExplosionPosition, gravityBallExplosionPosition);
                    backgroundGravityExplosionCounter--;
                    if (backgroundGravityExplosionCounter <= 0)
                    {
                        backgroundGravityExplosion = false;
                        // Clearing the reference also stops the client-side warning move below.
                        if (gravityBallExplosionWarning) gravityBallExplosionWarning = null;
                        backgroundGravityExplosionTarget = null;
                    }
                }
            }
        }

        // Moves the warning each frame to the synced position, so it shows where the next
        // explosion will land.
        if (isClient && gravityBallExplosionWarning && gravityBallExplosionWarning.IsSpawned)
        {
            gravityBallExplosionWarning.SetToPosition(gravityBallExplosionPosition);
        }

        // While balls are being fired or detonated, the orbit slows toward 0 at 200 deg/s².
        // Otherwise, while balls exist, it speeds up toward revolutionSpeed at 125 deg/s², so a
        // target of 250 deg/s is reached after 2 s. With no balls and neither sequence running,
        // the speed is left as it is.
        if (gravityBallExplosionActivated || GravityBallGunActivated)
        {
            currentRevolutionSpeed = Mathf.MoveTowards(currentRevolutionSpeed, 0.0f, Time.deltaTime * 200f);
        }
        else if (summonedGravityBalls.Count > 0)
        {
            currentRevolutionSpeed = Mathf.MoveTowards(currentRevolutionSpeed, revolutionSpeed, Time.deltaTime * 125f);
        }
        revolutionAngle += Time.deltaTime * currentRevolutionSpeed;
        // A single subtraction per frame keeps the angle under 360 as long as one frame's advance
        // stays below 360 degrees.
        if (revolutionAngle > 360)
        {
            revolutionAngle -= 360.0f;
        }
        // Spacing divides by the full list count, but only live balls advance the angle, which is
        // added before use. With 4 entries and one dead, the live balls sit at +90, +180 and +270,
        // leaving a gap where the fourth would be.
        float angle = 0.0f;
        foreach (Bullet bullet in summonedGravityBalls)
        {
            if (bullet && bullet.IsSpawned)
            {
                angle += 360.0f / summonedGravityBalls.Count;
                Vector3 direction = BratavexUtility.GetVector3FromAngle(revolutionAngle + angle);
                // Flattens the circle into an ellipse, 1.75 by 1.05 with the default radius.
                direction.y *= 0.6f;
                bullet.transform.position = transform.position + direction * revolutionRadius;
            }
        }

        // Fires the balls from the last index down, one per timer tick, as spread projectiles
        // aimed at CurrentLookingPosition. With 3 balls, ticks fire indices 2, 1 and 0, and a
        // fourth tick turns the gun off and empties the list.
        if (GravityBallGunActivated)
        {
            if (gravityBallGunTimer.Update(Time.deltaTime))
            {
                if (gravityBallGunIdx >= 0)
                {
                    Bullet grav = summonedGravityBalls[gravityBallGunIdx];
                    if (grav && grav.IsSpawned)
                    {
                        Bullet.Pool.Spawn(spreadGravityBallPrefab, grav.transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, grav.transform.position, CurrentLookingPosition);
                        grav.DestroySelf(false);
                    }
                    else
                    {
                        // A ball that is already gone fires nothing, and AddTimer(3.0f) is called
                        // on the gun timer instead.
                        gravityBallGunTimer.AddTimer(3.0f);
                    }
                    gravityBallGunIdx--;
                }
                else
                {
                    GravityBallGunActivated = false;
                    summonedGravityBalls.Clear();
                }
            }
        }
        else if (gravityBallExplosionActivated)
        {
            // Same countdown as the gun, but each live ball is replaced by an explosion at its
            // position.
            if (gravityBallExplosionTimer.Update(Time.deltaTime))
            {
                if (gravityBallExplosionIdx >= 0)
                {
                    Bullet grav = summonedGravityBalls[gravityBallExplosionIdx];
                    if (grav && grav.IsSpawned)
                    {
                        Bullet.Pool.Spawn(gravityBallExplosionPrefab, grav.transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 100, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, grav.transform.position, CurrentLookingPosition);
                        grav.DestroySelf(false);
                    }
                    else
                    {
                        gravityBallExplosionTimer.AddTimer(3.0f);
                    }
                    gravityBallExplosionIdx--;
                }
                else
                {
                    gravityBallExplosionActivated = false;
                    summonedGravityBalls.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Ends any magic circle still shown, so it is not left behind when the boss is destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        DestroyCurrentMagicCircle();
        base.OnDestroy();
    }

    /// <summary>
    /// Kills every follower after the boss itself dies. It loops over a snapshot taken by ToList,
    /// so the loop is unaffected if the followers collection changes while they die.
    /// </summary>
    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);
        List<UnitAvatar> followerList = followers.ToList();
        for (int i = 0; i < followerList.Count; i++)
        {
            followerList[i].ForceDie();
        }
        followerList.Clear();
    }

    /// <summary>
    /// Undoes what the current pattern's start did: CanMove is restored for ball creation, and
    /// steeringSpeed is raised back for the patterns that lowered it. The switch must read
    /// CurrentAction before it is reset to None below. Because the End… callbacks check
    /// CurrentAction, they will not restore these values a second time.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        switch (CurrentAction)
        {
            case EAnimation.CreateGravityBall:
                CanMove = true;
                break;
            case EAnimation.SummonTotem:
                steeringSpeed++;
                break;
            case EAnimation.StoneAttack:
                steeringSpeed++;
                break;
            case EAnimation.BulletHell:
                steeringSpeed++;
                break;
            case EAnimation.FinalCasting:
                break;
        }
        // Stopping the barrage here keeps its own steeringSpeed++ from running after the one in
        // the switch. It also means its RpcBulletHellEnd is never sent.
        if (currentBulletHellCoroutine != null)
        {
            StopCoroutine(currentBulletHellCoroutine);
            currentBulletHellCoroutine = null;
        }
        CurrentAction = EAnimation.None;
        // Clears the gravity balls whatever the cancelled action was. The index of -1 makes a gun
        // that is still running end on its next tick.
        ClearGravityBall();
        gravityBallGunIdx = -1;
    }

    /// <summary>
    /// Client-side part of a cancel: removes the magic circle that the pattern's animation had
    /// created.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        DestroyCurrentMagicCircle();
    }

    /// <summary>
    /// Each pattern state is entered from IDLE when CurrentAction matches. Its exit is an
    /// unconditional transition marked with the extra true argument. FINALCASTING moves only into
    /// FINALCASTING_LOOP, and BULLETHELL_LOOP holds until CurrentAction is no longer BulletHell.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> transitions = base.SetAnimationTransition();

        transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; })));
        transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput == false; })));

        transitions.Add(new FSMTransitionMetadata("IDLE", "GRAVITYBALL", new FSMTransitionCriteria(() => { return CurrentAction == EAnimation.CreateGravityBall; })));
        transitions.Add(new FSMTransitionMetadata("GRAVITYBALL", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("IDLE", "GRAVITYBALLGUN", new FSMTransitionCriteria(() => { return CurrentAction == EAnimation.GravityBallGun; })));
        transitions.Add(new FSMTransitionMetadata("GRAVITYBALLGUN", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("IDLE", "GRAVITYBALLSPREAD", new FSMTransitionCriteria(() => { return CurrentAction == EAnimation.GravityBallSpread; })));
        transitions.Add(new FSMTransitionMetadata("GRAVITYBALLSPREAD", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("IDLE", "ROCKFALL", new FSMTransitionCriteria(() => { return CurrentAction == EAnimation.RockFall; })));
        transitions.Add(new FSMTransitionMetadata("ROCKFALL", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("IDLE", "STONERING", new FSMTransitionCriteria(() => { return CurrentAction == EAnimation.StoneRing; })));
        transitions.Add(new FSMTransitionMetadata("STONERING", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("IDLE", "STONEATTACK", new FSMTransitionCriteria(() => { return CurrentAction == EAnimation.StoneAttack; })));
        transitions.Add(new FSMTransitionMetadata("STONEATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("IDLE", "SUMMONTOTEM", new FSMTransitionCriteria(() => { return CurrentAction == EAnimation.SummonTotem; })));
        transitions.Add(new FSMTransitionMetadata("SUMMONTOTEM", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("IDLE", "FINALCASTING", new FSMTransitionCriteria(() => { return CurrentAction == EAnimation.FinalCasting; })));
        transitions.Add(new FSMTransitionMetadata("FINALCASTING", "FINALCASTING_LOOP", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("AIRBORNE", "DEADAIRBORNE", new FSMTransitionCriteria(() => { return IsDead; })));

        transitions.Add(new FSMTransitionMetadata("IDLE", "BULLETHELL", new FSMTransitionCriteria(() => { return CurrentAction == EAnimation.BulletHell; })));
        transitions.Add(new FSMTransitionMetadata("BULLETHELL", "BULLETHELL_LOOP", new FSMTransitionCriteria(() => { return true; }), true));
        transitions.Add(new FSMTransitionMetadata("BULLETHELL_LOOP", "BULLETHELL_END", new FSMTransitionCriteria(() => { return CurrentAction != EAnimation.BulletHell; })));
        transitions.Add(new FSMTransitionMetadata("BULLETHELL_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        return transitions;
    }

    /// <summary>
    /// Registers each point as an empty slot. An existing key is reset to empty, and a point
    /// repeated in the input gives just one slot.
    /// </summary>
    public void InitializeTotemPoints(IEnumerable<Transform> points)
    {
        foreach (Transform transform in points)
        {
            totemPoints[transform] = null;
        }
    }

    /// <summary>
    /// True as soon as any slot is empty or holds a destroyed totem. False when no points have been
    /// registered.
    /// </summary>
    public bool CanSummonTotem()
    {
        foreach (KeyValuePair<Transform, Totem_Bullet> kp in totemPoints)
        {
            if (!(kp.Value))
            {
                return true;
            }
        }
        return false;
    }

    public int GetCurrentGravityBallCount()
    {
        return summonedGravityBalls.Count;
    }

    /// <summary>
    /// Ends the previous circle first, so only the newest is tracked. The height goes to
    /// SetBodyYPos separately from the ground position.
    /// </summary>
    private void CreateMagicCircle(GameObject prefab, Vector3 position, float height)
    {
        DestroyCurrentMagicCircle();

        SpriteFx fx = SpriteFx.Pool.Spawn(prefab, position, null);
        fx.SetBodyYPos(height);
        currentMagicCircleFx = fx.GetComponent<SpriteFxAnimation_MagicCircle>();
    }

    private void DestroyCurrentMagicCircle()
    {
        if (currentMagicCircleFx)
        {
            currentMagicCircleFx.EndRequest = true;
            currentMagicCircleFx = null;
        }
    }

    /// <summary>
    /// Despawns every live ball and empties the list, including entries that were already dead.
    /// </summary>
    public void ClearGravityBall()
    {
        foreach (Bullet grav in summonedGravityBalls)
        {
            if (grav && grav.IsSpawned)
            {
                grav.DestroySelf(false);
            }
        }
        summonedGravityBalls.Clear();
    }

    /// <summary>
    /// Puts the totem in the slot nearest to it by straight-line distance, even if that slot is
    /// already filled. With no slots registered it does nothing.
    /// </summary>
    public void AddTotem(Totem_Bullet totem)
    {
        Transform nearest = null;
        foreach (KeyValuePair<Transform, Totem_Bullet> kp in totemPoints)
        {
            if (nearest == null)
            {
                nearest = kp.Key;
            }
            else
            {
                float currentDist = Vector3.Distance(nearest.position, totem.transform.position);
                float dist = Vector3.Distance(kp.Key.position, totem.transform.position);
                if (dist < currentDist)
                {
                    nearest = kp.Key;
                }
            }
        }

        if (nearest != null)
        {
            totemPoints[nearest] = totem;
        }
    }

    /// <summary>
    /// Only prepares the pattern. The balls are spawned later by CreateGravityBallAnimation using
    /// the stored count, and the orbit speed ramps up from zero. Any balls still present are
    /// despawned first, and the warning is created only when there is no CombatManager or it
    /// reports warnings as visible.
    /// </summary>
    public void CreateGravityBall(int count, float revSpeed)
    {
        CanMove = false;
        gravityBallCount = count;
        CurrentAction = EAnimation.CreateGravityBall;

        revolutionSpeed = revSpeed;
        currentRevolutionSpeed = 0.0f;

        foreach (Bullet bullet in summonedGravityBalls)
        {
            if (bullet && bullet.IsSpawned)
            {
                bullet.DestroySelf(true);
            }
        }
        summonedGravityBalls.Clear();

        if (gravityBallWarning) gravityBallWarning.Despawn();

        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            gravityBallWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(transform.position, new Vector2(revolutionRadius * 2.0f, revolutionRadius * 1.2f), 0.0f, 0.85f, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    /// <summary>
    /// Client side: shows the gravity magic circle and sets CurrentAction, which moves the state
    /// machine into BULLETHELL.
    /// </summary>
    [ClientRpc]
    private void RpcBulletHell()
    {
        GravityBallMagicCircleFxAnimation();
        CurrentAction = EAnimation.BulletHell;
    }

    /// <summary>
    /// Random.Range with ints excludes 4, so normal mode picks 0 to 3 and hard mode 1 to 4. As a
    /// result BulletHellType1 (case 0) appears only in normal mode and BulletHellType5 (case 4)
    /// only in hard mode.
    /// </summary>
    public void BulletHell(TopdownActorRenderingMetadata target)
    {
        if (CurrentAction != EAnimation.None) return;
        steeringSpeed--;
        RpcBulletHell();
        int type = Random.Range(0, 4);
        if (HardPatternActivated)
        {
            type++;
        }
        switch (type)
        {
            case 1:
                currentBulletHellCoroutine = StartCoroutine(BulletHellType2());
                break;
            case 2:
                currentBulletHellCoroutine = StartCoroutine(BulletHellType3(target));
                break;
            case 3:
                currentBulletHellCoroutine = StartCoroutine(BulletHellType4());
                break;
            case 4:
                currentBulletHellCoroutine = StartCoroutine(BulletHellType5(target));
                break;
            default:
                currentBulletHellCoroutine = StartCoroutine(BulletHellType1(target));
                break;
        }
    }

    /// <summary>
    /// After a 0.5 s wind-up, fires 20 shots at the target's centre height, 0.125 s apart, each at
    /// 0.33x damage. It stops early if the target is gone, but still restores steeringSpeed and
    /// sends the end RPC.
    /// </summary>
    private IEnumerator BulletHellType1(TopdownActorRenderingMetadata target)
    {
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < 20; i++)
        {
            if (!target) break;
            if (bulletHellFireSound) bulletHellFireSound.Play();
            Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, target.transform.position + new Vector3(0, target.CenterYPos));
            yield return new WaitForSeconds(0.125f);
        }
        steeringSpeed++;
        RpcBulletHellEnd();
    }

    /// <summary>
    /// Six full rings, 0.5 s apart. Each ring starts at a random offset below 15 and steps 15
    /// degrees, so it always has 24 bullets, 144 in total.
    /// </summary>
    private IEnumerator BulletHellType2()
    {
        yield return new WaitForSeconds(0.5f);
        for (int j = 0; j < 6; j++)
        {
            if (bulletHellFireSound) bulletHellFireSound.Play();
            float angle = Random.Range(0.0f, 15.0f);
            for (; angle < 360.0f; angle += 15f)
            {
                Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, bulletHellPoint.position + BratavexUtility.GetVector3FromAngle(angle));
            }
            yield return new WaitForSeconds(0.5f);
        }
        steeringSpeed++;
        RpcBulletHellEnd();
    }

    /// <summary>
    /// Fourteen volleys 0.2 s apart. Each volley is centred on the angle GetAngle returns for the
    /// target's centre and the fire point, with shots at ±30 degrees, plus ±60 in hard mode: 3
    /// bullets per volley, or 5 in hard mode.
    /// </summary>
    private IEnumerator BulletHellType3(TopdownActorRenderingMetadata target)
    {
        yield return new WaitForSeconds(0.5f);
        for (int j = 0; j < 14; j++)
        {
            if (!target) break;
            if (bulletHellFireSound) bulletHellFireSound.Play();

            float angle = BratavexUtility.GetAngle(target.transform.position + new Vector3(0, target.CenterYPos), bulletHellPoint.position);
            Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, bulletHellPoint.position + BratavexUtility.GetVector3FromAngle(angle));
            Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, bulletHellPoint.position + BratavexUtility.GetVector3FromAngle(angle - 30.0f));
            Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, bulletHellPoint.position + BratavexUtility.GetVector3FromAngle(angle + 30.0f));
            if (HardPatternActivated)
            {
                Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, bulletHellPoint.position + BratavexUtility.GetVector3FromAngle(angle - 60.0f));
                Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, bulletHellPoint.position + BratavexUtility.GetVector3FromAngle(angle + 60.0f));
            }
            yield return new WaitForSeconds(0.2f);
        }
        steeringSpeed++;
        RpcBulletHellEnd();
    }

    /// <summary>
    /// A spiral of 80 single shots, 0.04 s apart, each turned 20 degrees from the last. One full
    /// turn takes 18 shots, and the whole spiral lasts 3.2 s after the wind-up.
    /// </summary>
    private IEnumerator BulletHellType4()
    {
        yield return new WaitForSeconds(0.5f);
        float angle = 0.0f;
        for (int j = 0; j < 80; j++)
        {
            if (bulletHellFireSound) bulletHellFireSound.Play();
            Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, bulletHellPoint.position + BratavexUtility.GetVector3FromAngle(angle));
            yield return new WaitForSeconds(0.04f);
            angle += 20.0f;
        }
        steeringSpeed++;
        RpcBulletHellEnd();
    }

    /// <summary>
    /// Forty pairs of shots, 0.1 s apart, mirrored around the aim angle by an offset of
    /// 70·sin(jπ/20). The offset is 0 at j=0, 70 at j=10, back to 0 at j=20 and -70 at j=30, so the
    /// pair opens, closes and crosses over in one sine period.
    /// </summary>
    private IEnumerator BulletHellType5(TopdownActorRenderingMetadata target)
    {
        yield return new WaitForSeconds(0.5f);
        for (int j = 0; j < 40; j++)
        {
            if (!target) break;
            if (bulletHellFireSound) bulletHellFireSound.Play();
            float angle;
            if (target)
            {
                angle = BratavexUtility.GetAngle(target.transform.position + new Vector3(0, target.CenterYPos), bulletHellPoint.position);
            }
            else
            {
                angle = BratavexUtility.GetAngle(CurrentLookingPosition, bulletHellPoint.position);
            }
            float bias = 70.0f * Mathf.Sin(j * Mathf.PI / 20.0f);
            Vector3 shot = BratavexUtility.GetVector3FromAngle(angle + bias);
            Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, bulletHellPoint.position + shot);
            shot = BratavexUtility.GetVector3FromAngle(angle - bias);
            Bullet.Pool.Spawn(bulletHellProjectilePrefab, bulletHellPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 0, 0.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, bulletHellPoint.position, bulletHellPoint.position + shot);
            yield return new WaitForSeconds(0.1f);
        }
        steeringSpeed++;
        RpcBulletHellEnd();
    }

    /// <summary>
    /// Clears the circle and returns CurrentAction to None, which lets BULLETHELL_LOOP move on to
    /// BULLETHELL_END.
    /// </summary>
    [ClientRpc]
    private void RpcBulletHellEnd()
    {
        DestroyCurrentMagicCircle();
        CurrentAction = EAnimation.None;
    }

    public void GravityBallSpread()
    {
        CurrentAction = EAnimation.GravityBallSpread;
    }

    /// <summary>
    /// Stores the target transform. The shots fired in Update aim at CurrentLookingPosition.
    /// </summary>
    public void GravityBallGun(Transform target)
    {
        gravityBallGunTarget = target;
        CurrentAction = EAnimation.GravityBallGun;
    }

    /// <summary>
    /// The warning lasts 0.5 s plus one timer interval for each explosion after the first: a count
    /// of 4 with 1.5 s gives 5.0 s. It starts at (-1000, -1000) and Update moves it to the synced
    /// position.
    /// </summary>
    [ClientRpc]
    private void RpcGravityBallExplosion(int count, UnitAvatar target)
    {
        if (target == false) return;
        gravityBallExplosionFollowTimer = 0.0f;
        backgroundGravityExplosionTarget = target;
        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            gravityBallExplosionWarning = AOEWarningFactory.CreateAoe_Ellipse(new Vector3(-1000.0f, -1000.0f), new Vector3(-1000.0f, -1000.0f), AOEWarningFactory.HostileWarningColor, 1.5f, 0.5f + (count - 1) * backgroundGravityBallExplosionTimer.time);
        }
    }

    /// <summary>
    /// Sets the counter and flag locally, then sends the RPC that assigns the target. Update drops
    /// the sequence on any instance where that target is not set.
    /// </summary>
    public void GravityBallExplosion(int count, UnitAvatar target)
    {
        backgroundGravityExplosionCounter = count;
        backgroundGravityExplosion = true;
        RpcGravityBallExplosion(count, target);
    }

    /// <summary>
    /// Draws a warning line through the boss, extending 10 times the direction vector to each side,
    /// and sets CurrentAction to RockFall.
    /// </summary>
    [ClientRpc]
    private void RpcRockFall(Vector3 target)
    {
        CurrentAction = EAnimation.RockFall;
        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position - target * 10.0f, transform.position + target * 10.0f, AOEWarningFactory.HostileWarningColor, 1.2f);
        }
    }

    /// <summary>
    /// Sends the RPC and then stores the direction and zone that RockFallAction reads later.
    /// </summary>
    public void RockFall(Vector3 target, Rect zone)
    {
        RpcRockFall(target);
        rockFallTargetDirection = target;
        rockFallZone = zone;
    }

    public void StoneRing(int ringType)
    {
        CurrentAction = EAnimation.StoneRing;
        stoneRingType = ringType;
    }

    /// <summary>
    /// Returns without effect if every totem slot is full. The position argument is not read.
    /// </summary>
    public void SummonTotem(Vector3 position)
    {
        if (CanSummonTotem() == false) return;
        CurrentAction = EAnimation.SummonTotem;
        steeringSpeed--;
    }

    public void StoneAttack()
    {
        CurrentAction = EAnimation.StoneAttack;
        steeringSpeed--;
    }

    public void FinalCasting()
    {
        CurrentAction = EAnimation.FinalCasting;
    }

    /// <summary>
    /// The circle sits at the fire point's x, just below the boss's ground y at z 0, and the fire
    /// point's local height is applied separately as the body offset.
    /// </summary>
    public void GravityBallMagicCircleFxAnimation()
    {
        Vector3 rockFallPosition = new Vector3(gravityBallMagicCircleFxPoint.position.x, transform.position.y - 0.0001f, 0.0f);
        CreateMagicCircle(gravityMagicCircleFxPrefab, rockFallPosition, gravityBallMagicCircleFxPoint.localPosition.y);
    }

    /// <summary>
    /// Spawns the stored number of balls at the boss's centre. They only spread out when Update
    /// next places them on the orbit.
    /// </summary>
    public void CreateGravityBallAnimation()
    {
        DestroyCurrentMagicCircle();
        for (int j = 0; j < gravityBallCount; j++)
        {
            Bullet grav = Bullet.Pool.Spawn(gravityBallPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 5, 1.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, transform.position, transform.position);
            summonedGravityBalls.Add(grav);
        }
    }

    /// <summary>
    /// Restores movement only if ball creation was still the current action. After a cancel,
    /// CancelCurrentAction has already restored it.
    /// </summary>
    public void EndGravityBallAnimation()
    {
        if (CurrentAction == EAnimation.CreateGravityBall)
        {
            CanMove = true;
        }
        CurrentAction = EAnimation.None;
    }

    /// <summary>
    /// Replaces each live ball with a spread projectile aimed outward from the boss: the target is
    /// the ball's position plus 5 times its offset from the boss. The list is then emptied.
    /// </summary>
    public void SpreadGravityBallAnimation()
    {
        DestroyCurrentMagicCircle();
        foreach (Bullet grav in summonedGravityBalls)
        {
            if (grav && grav.IsSpawned)
            {
                grav.DestroySelf(false);
                Vector3 direction = grav.transform.position - transform.position;
                Bullet.Pool.Spawn(spreadGravityBallPrefab, grav.transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 5, 1.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, grav.transform.position, grav.transform.position + direction * 5.0f);
            }
        }
        summonedGravityBalls.Clear();
    }
    public void EndSpreadGravityBallAnimation()
    {
        CurrentAction = EAnimation.None;
    }

    public void GravityBallExplosionMagicCircleFxAnimation()
    {
        Vector3 rockFallPosition = new Vector3(gravityBallExplosionMagicCircleFxPoint.position.x, transform.position.y - 0.0001f, 0.0f);
        CreateMagicCircle(gravityMagicCircleFxPrefab, rockFallPosition, gravityBallExplosionMagicCircleFxPoint.localPosition.y);
    }

    /// <summary>
    /// Starts the gun from the last ball. With an empty list the index is -1, so the first tick
    /// ends the gun at once.
    /// </summary>
    public void GravityBallGunAnimation()
    {
        DestroyCurrentMagicCircle();
        GravityBallGunActivated = true;

        gravityBallGunIdx = summonedGravityBalls.Count - 1;
    }

    public void EndGravityBallGunAnimation()
    {
        CurrentAction = EAnimation.None;
    }


    public void RockFallMagicCircleFxAnimation()
    {
        Vector3 rockFallPosition = new Vector3(rockFallMagicCircleFxPoint.position.x, transform.position.y - 0.0001f, 0.0f);
        CreateMagicCircle(earthMagicCircleFxPrefab, rockFallPosition, rockFallMagicCircleFxPoint.localPosition.y);
    }

    /// <summary>
    /// The coroutine handle is not stored, so CancelCurrentAction does not stop a rock fall that
    /// has already begun.
    /// </summary>
    public void RockFallAnimation()
    {
        DestroyCurrentMagicCircle();
        StartCoroutine(RockFallAction());
    }
    public void EndRockFallAnimation()
    {
        CurrentAction = EAnimation.None;
    }

    /// <summary>
    /// Nineteen steps, 0.08 s apart. Each step aims up to two rocks at opposite points,
    /// multiplier·count along the direction from the boss's current position. Direction (1,0) gives
    /// a multiplier of 1.5, so rocks go to ±1.5, ±3.0 and so on up to ±28.5, and only points inside
    /// rockFallZone get a rock.
    /// </summary>
    private IEnumerator RockFallAction()
    {
        Vector3 dir = rockFallTargetDirection;
        for (int count = 1; count < 20; count++)
        {
            float multiplier = (Mathf.Abs(dir.x) * 3.0f + Mathf.Abs(dir.y) * 2.25f) / 2.0f;
            Vector3 offset = multiplier * count * dir;
            Vector3 target = transform.position - offset;
            if (target.x >= rockFallZone.xMin && target.x <= rockFallZone.xMax && target.y >= rockFallZone.yMin && target.y <= rockFallZone.yMax)
            {
                Bullet.Pool.Spawn(rockFallBulletPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 5, 1.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 12.0f, transform.position, target);
            }
            target = transform.position + multiplier * count * dir;
            if (target.x >= rockFallZone.xMin && target.x <= rockFallZone.xMax && target.y >= rockFallZone.yMin && target.y <= rockFallZone.yMax)
            {
                Bullet.Pool.Spawn(rockFallBulletPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 5, 1.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 12.0f, transform.position, target);
            }
            yield return new WaitForSeconds(0.08f);
        }
    }

    public void StoneRingMagicCircleFxAnimation()
    {
        Vector3 rockFallPosition = new Vector3(stoneRingMagicCircleFxPoint.position.x, transform.position.y - 0.0001f, 0.0f);
        CreateMagicCircle(earthMagicCircleFxPrefab, rockFallPosition, stoneRingMagicCircleFxPoint.localPosition.y);
    }

    /// <summary>
    /// Sixteen stones, 22.5 degrees apart at radius 5. Type 1 spawns them on a circle around the
    /// looked-at point and sends them inward to it. Otherwise they spawn together at a point 3.3
    /// from the looked-at point in a random direction and fly outward.
    /// </summary>
    public void CreateStoneRingAnimation()
    {
        DestroyCurrentMagicCircle();
        int count = 16;
        float degree = 360.0f / count;
        if (stoneRingType == 1) // Ring
        {
            for (int j = 0; j < count; j++)
            {
                Vector2 targetOffset = BratavexUtility.GetVector2FromAngle(degree * j) * 5.0f;
                Bullet.Pool.Spawn(stoneRingBulletPrefab, CurrentLookingPosition + targetOffset, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 5, 1.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, CurrentLookingPosition + targetOffset, CurrentLookingPosition);
            }
        }
        else // Random Dome
        {
            Vector2 origin = CurrentLookingPosition + Random.insideUnitCircle.normalized * 3.3f;
            for (int j = 0; j < count; j++)
            {
                Vector2 targetOffset = BratavexUtility.GetVector2FromAngle(degree * j) * 5.0f;
                Bullet.Pool.Spawn(stoneRingBulletPrefab, origin, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.33f, 5, 1.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, origin, origin + targetOffset);
            }
        }
    }
    public void EndStoneRingAnimation()
    {
        CurrentAction = EAnimation.None;
    }
    /// <summary>
    /// Five stones at -60 to +60 degrees around the aim, 30 degrees apart, placed 1.75 from the
    /// boss with y scaled by 0.925. All of them fly in the same direction, 5 units along the aim,
    /// at 0.4x damage.
    /// </summary>
    public void StoneAttackAnimation()
    {
        DestroyCurrentMagicCircle();
        float angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
        Vector3 attackTarget = BratavexUtility.GetVector3FromAngle(angle) * 5.0f;
        for (int j = -2; j <= 2; j++)
        {
            Vector3 offset = BratavexUtility.GetVector3FromAngle(angle + j * 30.0f) * 1.75f;
            offset.y *= 0.925f;
            Vector3 position = transform.position + offset;
            Bullet.Pool.Spawn(stoneRingBulletPrefab, position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.4f, 5, 1.0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.0f, position, position + attackTarget);
        }

    }
    /// <summary>
    /// Raises steeringSpeed only if the attack was not cancelled, since a cancel already raised it
    /// and reset CurrentAction.
    /// </summary>
    public void EndStoneAttackAnimation()
    {
        if (CurrentAction == EAnimation.StoneAttack)
        {
            steeringSpeed++;
        }
        CurrentAction = EAnimation.None;
    }

    /// <summary>
    /// A one-off effect that is not tracked as the current magic circle, so
    /// DestroyCurrentMagicCircle never ends it.
    /// </summary>
    public void TotemFxAnimation()
    {
        Vector3 totemFirePosition = new Vector3(totemFirePoint.position.x, transform.position.y - 0.0001f, 0.0f);
        SpriteFx fx = SpriteFx.Pool.Spawn(totemFxPrefab, totemFirePosition, null);
        fx.SetBodyYPos(totemFirePoint.localPosition.y);
    }

    /// <summary>
    /// Creates a seed with Instantiate under the boss's parent, not from a pool. It is sent to a
    /// random free slot with a value from 10 to 12, or toward CurrentLookingPosition with a value
    /// from 6 to 8 if no slot is free.
    /// </summary>
    public void SummonTotemAnimation()
    {
        Vector3 totemFirePosition = new Vector3(totemFirePoint.position.x, transform.position.y - 0.0001f, 0.0f);
        TotemSeed seed = Instantiate(totemSeedPrefab, totemFirePosition, Quaternion.identity, transform.parent).GetComponent<TotemSeed>();
        List<Transform> emptySpots = new List<Transform>();
        foreach (KeyValuePair<Transform, Totem_Bullet> kp in totemPoints)
        {
            if (!kp.Value)
            {
                emptySpots.Add(kp.Key);
            }
        }
        Transform selectedPoint = null;
        if (emptySpots.Count > 0)
        {
            selectedPoint = emptySpots.GetRandom();
        }
        if (selectedPoint)
        {
            seed.Initialize(this, totemFirePoint.localPosition.y, selectedPoint.position, Random.Range(10.0f, 12.0f));
        }
        else
        {
            seed.Initialize(this, totemFirePoint.localPosition.y, CurrentLookingPosition, Random.Range(6.0f, 8.0f));
        }
    }

    /// <summary>
    /// Raises steeringSpeed only if totem summoning was still the current action, which keeps it
    /// balanced with the decrement in SummonTotem after a cancel.
    /// </summary>
    public void EndSummonTotemAnimation()
    {
        if (CurrentAction == EAnimation.SummonTotem)
        {
            steeringSpeed++;
        }
        CurrentAction = EAnimation.None;
    }
}
