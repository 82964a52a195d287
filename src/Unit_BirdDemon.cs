/*
 * Runs the bird demon's attack patterns on the server. Every pattern goes through RunPattern,
 * which starts a coroutine only while patternState is Idle. That coroutine stops movement, runs
 * the pattern's enumerator, waits patternRecovery, and then lets the boss move and act again. The
 * entrance hides the body on all clients through an Rpc, and it lowers the canBeTarget count and
 * makes the boss invulnerable until EndAppear restores both exactly once. FastMove runs in its own
 * coroutine outside the pattern gate and hands control to its onArrive callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The bird demon boss. It waits out of sight (ReadyAppear) until its entrance; its AI then picks
/// patterns, each run on the server with patternState set until it ends. FastMove flies it to a
/// spot and then runs the follow-up move. The arena's outer and inner rectangles (outLB/outRT,
/// innerLB/innerRT) bound the outer tornado ring. trueDiePhase tells the dying animation where it
/// is: 0 alive, 1 dying, 2 dead.
/// </summary>
public class Unit_BirdDemon : UnitAvatar
{
    public enum EPatternState
    {
        Idle = 0,
        DoubleAttack,
        RapidAttack,
        CircleBullet,
        RangeAttack,
        Tornado,
        OuterTornado,
        Stomp,
        MeleeAttack
    }

    [SyncVar] public EPatternState patternState;
    [SyncVar] public int trueDiePhase;
    /// <summary>
    /// Defaults to true, so a bird demon that never runs ReadyAppear is targetable and vulnerable
    /// as usual.
    /// </summary>
    [SyncVar] public bool isAppeared = true;

    public int NetworktrueDiePhase { get => trueDiePhase; set => trueDiePhase = value; }
    public bool IsAppeared => isAppeared;
    public bool IsFastMoving { get; private set; }

    [HideInInspector] public Vector3 outLB, outRT, innerLB, innerRT;

    [Header("Melee")]
    public NewWeaponFireData slashFireData;
    public float slashDelay = 0.35f;
    public int rapidAttackCount = 4;

    [Header("Bullets")]
    public GameObject circleBulletPrefab;
    public int circleBulletCount = 16;
    public GameObject rangeBulletPrefab;
    public int rangeBulletCount = 5;
    public float rangeBulletInterval = 0.15f;
    public GameObject tornadoBulletPrefab;
    public int outerTornadoCount = 8;
    public GameObject stompBulletPrefab;
    public GameObject bladeBulletPrefab;
    public float bladeSpacing = 2f;

    [Header("Move")]
    public float fastMoveSpeed = 15f;
    public float patternRecovery = 0.6f;
    public float appearTime = 1.5f;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        // Any trueDiePhase above zero forces DIE from any state, and RunPattern refuses new
        // patterns from that point.
        list.Add(new FSMTransitionMetadata("ANY", "DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        list.Add(new FSMTransitionMetadata("IDLE", "ACTION", new FSMTransitionCriteria(() => patternState != EPatternState.Idle)));
        list.Add(new FSMTransitionMetadata("ACTION", "IDLE", new FSMTransitionCriteria(() => patternState == EPatternState.Idle)));
        return list;
    }

    #region Appear
    [Server]
    public void ReadyAppear()
    {
        isAppeared = false;
        // The target count is lowered here and raised again only in EndAppear, so the two always
        // pair up.
        NetworkcanBeTarget--;
        StartInvulnerable();
        RpcSetVisible(false);
    }

    [Server]
    public void Appear()
    {
        StartCoroutine(AppearCoroutine());
    }

    private IEnumerator AppearCoroutine()
    {
        RpcSetVisible(true);
        yield return new WaitForSeconds(appearTime);
        EndAppear();
    }

    [Server]
    public void SkipAppear()
    {
        RpcSetVisible(true);
        EndAppear();
    }

    private void EndAppear()
    {
        // Guards against a second call, so Appear and SkipAppear both running still raise the
        // target count only once.
        if (isAppeared)
        {
            return;
        }
        isAppeared = true;
        NetworkcanBeTarget++;
        StopInvulnerable();
    }

    [ClientRpc]
    private void RpcSetVisible(bool visible)
    {
        // Only the body wrapper is hidden. The unit itself stays active, so its coroutines and
        // sync keep running.
        if (TopdownActor && TopdownActor.bodyWrapper)
        {
            TopdownActor.bodyWrapper.gameObject.SetActive(visible);
        }
    }
    #endregion

    private void RunPattern(EPatternState state, IEnumerator body)
    {
        // Calls made while a pattern is running, or once the death animation has begun, are
        // dropped, not queued.
        if (!isServer || patternState != EPatternState.Idle || IsDead || trueDiePhase > 0)
        {
            return;
        }
        StartCoroutine(PatternCoroutine(state, body));
    }

    private IEnumerator PatternCoroutine(EPatternState state, IEnumerator body)
    {
        patternState = state;
        // Movement is locked for the whole pattern plus the recovery wait, and patternState stays
        // non-idle for that time too, so the ACTION animation covers the recovery.
        CanMove = false;
        Stop();
        yield return body;
        yield return new WaitForSeconds(patternRecovery);
        CanMove = true;
        patternState = EPatternState.Idle;
    }

    private void SpawnBullet(GameObject prefab, Vector3 from, Vector3 to, float damageMultiplier = 1f)
    {
        if (!prefab || IsDead)
        {
            return;
        }
        // The last position argument is half the actor's size.y, the same value Slash passes to
        // its attack.
        Bullet.Pool.Spawn(prefab, from, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * damageMultiplier,
            10, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), TopdownActor.size.y * 0.5f, from, to);
    }

    private IEnumerator Slash(Vector3 toward, float damageMultiplier)
    {
        // The boss faces the point first, then waits slashDelay, so the wind-up shows before the
        // hit. The point is fixed at the call, so the target can step out of it.
        Aim(toward);
        yield return new WaitForSeconds(slashDelay);
        if (slashFireData && !IsDead)
        {
            slashFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * damageMultiplier, "BasicAttack", false, this,
                transform.position, toward, TopdownActor.size.y * 0.5f);
        }
    }

    /// <summary>
    /// Flies to the position (stopping stopDistance short of it), then runs onArrive.
    /// </summary>
    [Server]
    public void FastMove(Vector2 position, Action onArrive, float stopDistance)
    {
        // A FastMove already in progress, or a dead boss, makes the call a no-op. FastMove is not
        // gated by patternState.
        if (IsFastMoving || IsDead)
        {
            return;
        }
        StartCoroutine(FastMoveCoroutine(position, onArrive, stopDistance));
    }

    private IEnumerator FastMoveCoroutine(Vector2 position, Action onArrive, float stopDistance)
    {
        IsFastMoving = true;
        Aim(position);
        // The threshold never drops below 0.05, so a stopDistance of 0 still ends the loop.
        // MoveTowards never overshoots, so the boss settles on the point.
        while (!IsDead && Vector2.Distance(transform.position, position) > Mathf.Max(0.05f, stopDistance))
        {
            Vector3 next = Vector2.MoveTowards(transform.position, position, fastMoveSpeed * Time.deltaTime);
            // Each frame the position is sent through ReqSetPosition with false; the Tornado
            // pattern passes true for its jump.
            ReqSetPosition(next, false);
            yield return null;
        }
        IsFastMoving = false;
        if (!IsDead)
        {
            // If the boss dies on the way, onArrive is skipped.
            onArrive?.Invoke();
        }
    }

    public void DoubleAttack(Transform target)
    {
        RunPattern(EPatternState.DoubleAttack, DoubleAttackCoroutine(target));
    }

    private IEnumerator DoubleAttackCoroutine(Transform target)
    {
        for (int i = 0; i < 2; i++)
        {
            // The target's position is read again before each of the two slashes. If the target is
            // gone, the boss slashes toward where it is looking.
            yield return Slash(target ? target.position : (Vector3)CurrentLookingPosition, 1f);
        }
    }

    public void RapidAttack()
    {
        RunPattern(EPatternState.RapidAttack, RapidAttackCoroutine());
    }

    private IEnumerator RapidAttackCoroutine()
    {
        for (int i = 0; i < rapidAttackCount; i++)
        {
            // Each rapid slash deals 0.6 times the standard damage toward the current looking
            // position, so the boss does not re-aim at a target.
            yield return Slash(CurrentLookingPosition, 0.6f);
        }
    }

    /// <summary>
    /// A ring of circleBulletCount bullets flying out in every direction.
    /// </summary>
    public void CircleBullet()
    {
        RunPattern(EPatternState.CircleBullet, CircleBulletCoroutine());
    }

    private IEnumerator CircleBulletCoroutine()
    {
        yield return new WaitForSeconds(slashDelay);
        for (int i = 0; i < circleBulletCount; i++)
        {
            // The angles are spread evenly; with 16 bullets they are 22.5 degrees apart. A count
            // of 0 fires nothing.
            Vector3 direction = BratavexUtility.GetVector3FromAngle(360f * i / circleBulletCount);
            SpawnBullet(circleBulletPrefab, transform.position, transform.position + direction * 10f);
        }
    }

    public void RangeAttack(Transform target)
    {
        RunPattern(EPatternState.RangeAttack, RangeAttackCoroutine(target));
    }

    private IEnumerator RangeAttackCoroutine(Transform target)
    {
        for (int i = 0; i < rangeBulletCount && !IsDead; i++)
        {
            // Each shot re-aims at the target's current position, so a moving target is tracked
            // shot by shot.
            Vector3 to = target ? target.position : (Vector3)CurrentLookingPosition;
            Aim(to);
            SpawnBullet(rangeBulletPrefab, transform.position, to);
            yield return new WaitForSeconds(rangeBulletInterval);
        }
    }

    /// <summary>
    /// Moves to the origin and raises a tornado in every box of one of the area patterns.
    /// </summary>
    public void Tornado(List<GameObject> patterns, UnitAvatar target, Vector2 origin)
    {
        RunPattern(EPatternState.Tornado, TornadoCoroutine(patterns, target, origin));
    }

    private IEnumerator TornadoCoroutine(List<GameObject> patterns, UnitAvatar target, Vector2 origin)
    {
        // The boss jumps straight to the origin and does not fly there.
        ReqSetPosition(origin, true);
        if (target)
        {
            Aim(target.transform.position);
        }
        yield return new WaitForSeconds(slashDelay);
        if (patterns == null || patterns.Count == 0)
        {
            yield break;
        }
        // One pattern is chosen at random for each cast. An empty list or a missing entry ends the
        // pattern after the wind-up.
        var pattern = patterns[UnityEngine.Random.Range(0, patterns.Count)];
        if (!pattern)
        {
            yield break;
        }
        // Each active BoxCollider2D under the chosen pattern, its root included, marks one tornado
        // at its own position.
        foreach (var box in pattern.GetComponentsInChildren<BoxCollider2D>())
        {
            SpawnBullet(tornadoBulletPrefab, box.transform.position, box.transform.position);
        }
    }

    /// <summary>
    /// Tornadoes rise all along the ring between the outer and inner arena rectangles.
    /// </summary>
    public void OuterTornado()
    {
        RunPattern(EPatternState.OuterTornado, OuterTornadoCoroutine());
    }

    private IEnumerator OuterTornadoCoroutine()
    {
        yield return new WaitForSeconds(slashDelay);
        Vector3 center = (outLB + outRT) * 0.5f;
        Vector3 outerHalf = (outRT - outLB) * 0.5f;
        Vector3 innerHalf = (innerRT - innerLB) * 0.5f;
        for (int i = 0; i < outerTornadoCount; i++)
        {
            Vector3 direction = BratavexUtility.GetVector3FromAngle(360f * i / Mathf.Max(1, outerTornadoCount));
            var half = (outerHalf + innerHalf) * 0.5f;
            // The points lie on an ellipse around the outer rectangle's centre, with radii halfway
            // between the outer and inner half-sizes. With outer half-sizes 10 x 6 and inner ones
            // 6 x 3, the radii are 8 and 4.5.
            var position = center + new Vector3(direction.x * half.x, direction.y * half.y);
            SpawnBullet(tornadoBulletPrefab, position, position);
        }
    }

    public void Stomp()
    {
        RunPattern(EPatternState.Stomp, StompCoroutine());
    }

    private IEnumerator StompCoroutine()
    {
        yield return new WaitForSeconds(slashDelay);
        // The stomp hits where the boss stands, at 1.2 times the standard damage.
        SpawnBullet(stompBulletPrefab, transform.position, transform.position, 1.2f);
    }

    /// <summary>
    /// Blades cover the whole zone, bladeSpacing apart.
    /// </summary>
    public void MeleeAttack(Vector3 bottomLeft, Vector3 topRight)
    {
        RunPattern(EPatternState.MeleeAttack, BladesCoroutine(bottomLeft, topRight));
    }

    private IEnumerator BladesCoroutine(Vector3 bottomLeft, Vector3 topRight)
    {
        yield return new WaitForSeconds(slashDelay);
        float spacing = Mathf.Max(0.5f, bladeSpacing);
        // Spacing is at least 0.5, and both edges are included. From 0 to 4 with spacing 2, blades
        // fall at 0, 2 and 4 on each axis, nine in all. If the corners are reversed, no blades are
        // placed.
        for (float x = bottomLeft.x; x <= topRight.x; x += spacing)
        {
            for (float y = bottomLeft.y; y <= topRight.y; y += spacing)
            {
                var position = new Vector3(x, y);
                SpawnBullet(bladeBulletPrefab, position, position);
            }
        }
    }
}
