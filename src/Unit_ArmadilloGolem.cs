/*
 * Runs the golem boss's attack patterns on the server and shows their effects on every peer
 * through ClientRpc calls. Hand patterns (stomp, shockwave smash, laser) and head patterns
 * (subshot, spread) each go through a gate that starts a coroutine only while that part's synced
 * state is Idle. The coroutine sets the state, runs the pattern's own enumerator to its end, and
 * then sets the state back to Idle. Missiles run as separate coroutines, outside these gates.
 * AllDestoryToten stops every coroutine at once and resets both states by hand, because a stopped
 * coroutine never reaches its own reset.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

/// <summary>
/// The armadillo's golem. Its two hands stomp, smash shockwaves and fire lasers; its head shoots;
/// its back launches missiles that land after a warning. Hand and head patterns run on the server
/// with HandState or HeadState set while they last. The armadillo inside (owner) shares its lives
/// with the golem (maxLife, curLife). During the dramatic death the golem first errors
/// (isError_DramaticDying) and then breaks down.
/// </summary>
public class Unit_ArmadilloGolem : UnitAvatar, IHardPatternUnit
{
    [Header("Parts")]
    public Unit_ArmadilloGolem_Hand leftHand;
    public Unit_ArmadilloGolem_Hand rightHand;
    public Transform headFirePoint;
    public Vector3 leftHandDefaultOffset = new Vector3(-3f, 0f);
    public Vector3 rightHandDefaultOffset = new Vector3(3f, 0f);

    [SyncVar] public UnitAvatar owner;
    [SyncVar] public int maxLife;
    [SyncVar] public int curLife;
    [SyncVar] public bool hardPatternActivated;
    /// <summary>
    /// Hands and head keep separate states, and each gate checks only its own, so a hand pattern
    /// and a head pattern can run at the same time.
    /// </summary>
    [SyncVar] public Unit_ArmadilloGolem_HandState handState;
    [SyncVar] public Unit_ArmadilloGolem_HeadState headState;
    /// <summary>
    /// The two death flags are set one after the other by SetError_DramaticDying and
    /// SetDestroy_DramaticDying, and the animation transitions below read them.
    /// </summary>
    [SyncVar] public bool isError_DramaticDying;
    [SyncVar] public bool isDestroyed_DramaticDying;

    public bool HardPatternActivated { get => hardPatternActivated; set => hardPatternActivated = value; }
    public Unit_ArmadilloGolem_HandState HandState => handState;
    public Unit_ArmadilloGolem_HeadState HeadState => headState;

    [Header("Stomp")]
    public float stompFollowTime = 1f;
    public float stompWarningTime = 0.5f;
    public float stompInterval = 0.6f;

    [Header("Laser")]
    public float laserReadyTime = 1f;
    public float laserFireTime = 2f;
    /// <summary>
    /// These are server-side only and not synced; HandPattern_Laser writes them just before
    /// LaserCoroutine reads them.
    /// </summary>
    private float laserXMin, laserXMax, laserYMin, laserYMax;

    [Header("Head")]
    public GameObject subshotBulletPrefab;
    public int subshotCount = 3;
    public float subshotInterval = 0.25f;
    public GameObject spreadBulletPrefab;
    public int spreadBulletCount = 9;
    public float spreadAngle = 120f;

    [Header("Missile")]
    public GameObject missileBulletPrefab;
    public EventReference missileStartSound;
    public float missileWarningRadius = 1f;
    [SyncVar] public int missileZoneDir;
    private Vector2 missileFxZoneBottomLeft, missileFxZoneTopRight;

    [Header("Slot Fx")]
    public Transform slot;
    public GameObject slotOutFxPrefab;
    public GameObject slotHitFxPrefab;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        // ERROR holds only until the destroyed flag is set; from then on its criterion is false
        // and DESTROY takes over.
        list.Add(new FSMTransitionMetadata("ANY", "ERROR", new FSMTransitionCriteria(() => isError_DramaticDying && !isDestroyed_DramaticDying)));
        list.Add(new FSMTransitionMetadata("ANY", "DESTROY", new FSMTransitionCriteria(() => isDestroyed_DramaticDying)));
        list.Add(new FSMTransitionMetadata("IDLE", "SHOOT", new FSMTransitionCriteria(() => headState != Unit_ArmadilloGolem_HeadState.Idle)));
        list.Add(new FSMTransitionMetadata("SHOOT", "IDLE", new FSMTransitionCriteria(() => headState == Unit_ArmadilloGolem_HeadState.Idle)));
        return list;
    }

    protected override void Start()
    {
        base.Start();
        // Each hand gets a back reference to this golem, because the hands are separate objects.
        if (leftHand) leftHand.parent = this;
        if (rightHand) rightHand.parent = this;
    }

    private Unit_ArmadilloGolem_Hand HandFor(Vector3 position)
    {
        if (!leftHand) return rightHand;
        if (!rightHand) return leftHand;
        // A target exactly at the golem's x goes to the right hand. When one hand is missing, the
        // other covers both sides.
        return position.x < transform.position.x ? leftHand : rightHand;
    }

    private void SpawnBullet(GameObject prefab, Vector3 from, Vector3 to, float damageMultiplier = 1f)
    {
        if (!prefab || IsDead)
        {
            return;
        }
        // The bullet belongs to this golem, scales the golem's standard damage by
        // damageMultiplier, and hits the factions hostile to it. A dead golem fires nothing, so
        // patterns still winding down after death stop shooting.
        Bullet.Pool.Spawn(prefab, from, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * damageMultiplier,
            10, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, from, to);
    }

    #region Hands
    private void RunHandPattern(Unit_ArmadilloGolem_HandState state, IEnumerator body)
    {
        // Only a server-side golem that is alive and whose hands are idle starts a hand pattern. A
        // call made while a pattern is running is dropped, not queued.
        if (!isServer || handState != Unit_ArmadilloGolem_HandState.Idle || IsDead)
        {
            return;
        }
        StartCoroutine(HandPatternCoroutine(state, body));
    }

    private IEnumerator HandPatternCoroutine(Unit_ArmadilloGolem_HandState state, IEnumerator body)
    {
        handState = state;
        // Yielding the enumerator makes Unity run it as a nested coroutine to its end, even after
        // a yield break, so the Idle reset below follows. If StopAllCoroutines stops it first, the
        // reset is skipped.
        yield return body;
        handState = Unit_ArmadilloGolem_HandState.Idle;
    }

    /// <summary>
    /// The hand on the target's side lifts, follows the target, and slams down, count times.
    /// </summary>
    public void HandPattern_Stomp(int count, Transform target)
    {
        RunHandPattern(Unit_ArmadilloGolem_HandState.Stomp, StompCoroutine(count, target, false));
    }

    /// <summary>
    /// One slam that sends a shockwave along the ground.
    /// </summary>
    public void HandPattern_ShockwaveSmash(Transform target)
    {
        RunHandPattern(Unit_ArmadilloGolem_HandState.ShockwaveSmash, StompCoroutine(1, target, true));
    }

    private IEnumerator StompCoroutine(int count, Transform target, bool shockwave)
    {
        // Before each round the loop checks again that the target still exists and the golem is
        // alive, so a lost target ends the pattern early.
        for (int i = 0; i < count && target && !IsDead; i++)
        {
            var hand = HandFor(target.position);
            if (!hand) yield break;
            hand.StompUp(target);
            yield return new WaitForSeconds(stompFollowTime);
            hand.ShowStompWarning(stompWarningTime);
            yield return new WaitForSeconds(stompWarningTime);
            // Only the shockwave smash passes the hand's FireShockwave as the action for the slam;
            // a plain stomp passes null.
            hand.StompDown(shockwave ? hand.FireShockwave : null);
            yield return new WaitForSeconds(stompInterval);
        }
    }

    [Server]
    public void SetLaserPatternArea(float xMin, float xMax, float yMin, float yMax)
    {
        laserXMin = xMin;
        laserXMax = xMax;
        laserYMin = yMin;
        laserYMax = yMax;
    }

    /// <summary>
    /// Both hands move to opposite sides of the area at a random height and fire their lasers
    /// inward.
    /// </summary>
    public void HandPattern_Laser(float xMin, float xMax, float yMin, float yMax)
    {
        // The area is stored before the gate runs, so a call made while busy still overwrites the
        // bounds without starting a laser.
        SetLaserPatternArea(xMin, xMax, yMin, yMax);
        RunHandPattern(Unit_ArmadilloGolem_HandState.Laser, LaserCoroutine());
    }

    private IEnumerator LaserCoroutine()
    {
        // One random height is shared by both hands, so the two lasers face each other on the same
        // line.
        float y = Random.Range(laserYMin, laserYMax);
        if (leftHand) { leftHand.SetMove(new Vector3(laserXMin, y), 2f); leftHand.LaserReady(); }
        if (rightHand) { rightHand.SetMove(new Vector3(laserXMax, y), 2f); rightHand.LaserReady(); }
        yield return new WaitForSeconds(laserReadyTime);
        if (leftHand) leftHand.LaserFire();
        if (rightHand) rightHand.LaserFire();
        yield return new WaitForSeconds(laserFireTime);
        if (leftHand) leftHand.LaserEnd();
        if (rightHand) rightHand.LaserEnd();
        // When the lasers end, the hands return to their resting places beside the golem.
        SetMoveHandDefaultPos();
    }

    [Server]
    public void SetMoveHandDefaultPos()
    {
        // The resting places are offsets from the golem's current position, not fixed world
        // points.
        if (leftHand) leftHand.SetMove(transform.position + leftHandDefaultOffset);
        if (rightHand) rightHand.SetMove(transform.position + rightHandDefaultOffset);
    }
    #endregion

    #region Head
    private void RunHeadPattern(Unit_ArmadilloGolem_HeadState state, IEnumerator body)
    {
        if (!isServer || headState != Unit_ArmadilloGolem_HeadState.Idle || IsDead)
        {
            return;
        }
        StartCoroutine(HeadPatternCoroutine(state, body));
    }

    private IEnumerator HeadPatternCoroutine(Unit_ArmadilloGolem_HeadState state, IEnumerator body)
    {
        headState = state;
        // Runs nested like the hand pattern; headState returns to Idle only when the body
        // finishes.
        yield return body;
        headState = Unit_ArmadilloGolem_HeadState.Idle;
    }

    /// <summary>
    /// Without a headFirePoint, head shots start at the golem's own position.
    /// </summary>
    private Vector3 HeadPosition => headFirePoint ? headFirePoint.position : transform.position;

    public void HeadPattern_Subshot(Transform target)
    {
        RunHeadPattern(Unit_ArmadilloGolem_HeadState.Subshot, SubshotCoroutine(target));
    }

    private IEnumerator SubshotCoroutine(Transform target)
    {
        for (int i = 0; i < subshotCount && !IsDead; i++)
        {
            // The target's position is read again for every shot. If the target is gone, shots aim
            // 5 units below the head.
            Vector3 to = target ? target.position : HeadPosition + Vector3.down * 5f;
            SpawnBullet(subshotBulletPrefab, HeadPosition, to);
            yield return new WaitForSeconds(subshotInterval);
        }
    }

    /// <summary>
    /// A fan of bullets downward from the head, spreadAngle wide.
    /// </summary>
    public void HeadPattern_SpreadBullet()
    {
        RunHeadPattern(Unit_ArmadilloGolem_HeadState.SpreadBullet, SpreadBulletCoroutine());
    }

    private IEnumerator SpreadBulletCoroutine()
    {
        yield return new WaitForSeconds(subshotInterval);
        for (int i = 0; i < spreadBulletCount; i++)
        {
            // t spreads evenly from -0.5 to 0.5. With 9 bullets and a 120 degree spread, the
            // angles run from 210 to 330 in steps of 15. A single bullet flies at 270.
            float t = spreadBulletCount > 1 ? (float)i / (spreadBulletCount - 1) - 0.5f : 0f;
            Vector3 direction = BratavexUtility.GetVector3FromAngle(270f + t * spreadAngle);
            SpawnBullet(spreadBulletPrefab, HeadPosition, HeadPosition + direction * 10f);
        }
        // The wait after the volley keeps headState non-idle for a moment, so the SHOOT animation
        // lasts past the shots.
        yield return new WaitForSeconds(subshotInterval);
    }
    #endregion

    #region Missiles
    [Server]
    public void SetMissileZoneDir(int dir)
    {
        missileZoneDir = dir;
    }

    [Server]
    public void SetMissileFxZone(Vector2 bottomLeft, Vector2 topRight)
    {
        missileFxZoneBottomLeft = bottomLeft;
        missileFxZoneTopRight = topRight;
    }

    [Server]
    public void PlayMissileStartSound()
    {
        RpcPlayMissileStartSound();
    }

    [ClientRpc]
    private void RpcPlayMissileStartSound()
    {
        if (!missileStartSound.IsNull)
        {
            RuntimeManager.PlayOneShot(missileStartSound, transform.position);
        }
    }

    /// <summary>
    /// A missile lands on the position fireTime from now; its warning shows from warningDelay for
    /// warningTime.
    /// </summary>
    [Server]
    public void LaunchMissile(Vector3 position, float fireTime, float warningDelay, float warningTime)
    {
        StartCoroutine(MissileCoroutine(position, fireTime, warningDelay, warningTime));
    }

    private IEnumerator MissileCoroutine(Vector3 position, float fireTime, float warningDelay, float warningTime)
    {
        // Negative delays are clamped to zero. With fireTime 2 and warningDelay 0.5, the warning
        // appears at 0.5 s and the bullet lands at 2 s. If fireTime is less than warningDelay, the
        // bullet lands right after the warning.
        yield return new WaitForSeconds(Mathf.Max(0f, warningDelay));
        RpcMissileWarning(position, warningTime);
        yield return new WaitForSeconds(Mathf.Max(0f, fireTime - warningDelay));
        SpawnBullet(missileBulletPrefab, position, position);
    }

    [ClientRpc]
    private void RpcMissileWarning(Vector3 position, float time)
    {
        // Each client shows the circle if there is no CombatManager or if the CombatManager lets
        // it see this golem's warnings.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            AOEWarningFactory.CreateAoe_Circle(position, position, AOEWarningFactory.HostileWarningColor, missileWarningRadius, time);
        }
    }

    /// <summary>
    /// Calls off every running pattern and every missile still on its way; the hands drop what
    /// they were doing.
    /// </summary>
    [Server]
    public void AllDestoryToten()
    {
        // This also stops missile coroutines, so missiles whose warning is already showing never
        // land.
        StopAllCoroutines();
        if (leftHand) leftHand.Cancel();
        if (rightHand) rightHand.Cancel();
        // Both states are reset here, because the stopped pattern coroutines can no longer reset
        // them.
        handState = Unit_ArmadilloGolem_HandState.Idle;
        headState = Unit_ArmadilloGolem_HeadState.Idle;
    }
    #endregion

    #region Slot & dramatic death
    [Server]
    public void CreateSlotOutFx()
    {
        RpcSlotFx(false);
    }

    [Server]
    public void CreateSlotHitFx()
    {
        RpcSlotFx(true);
    }

    [ClientRpc]
    private void RpcSlotFx(bool hit)
    {
        // One Rpc serves both effects. The flag picks the prefab, and the effect spawns at the
        // slot, or at the golem when no slot is set.
        var prefab = hit ? slotHitFxPrefab : slotOutFxPrefab;
        if (prefab)
        {
            SpriteFx.Pool.Spawn(prefab, slot ? slot.position : transform.position);
        }
    }

    [Server]
    public void SetError_DramaticDying()
    {
        isError_DramaticDying = true;
    }

    [Server]
    public void SetDestroy_DramaticDying()
    {
        isDestroyed_DramaticDying = true;
        // Breaking down also calls off all running patterns and pending missiles.
        AllDestoryToten();
    }
    #endregion
}
