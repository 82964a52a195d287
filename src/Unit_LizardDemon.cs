/*
 * Runs the lizard demon boss on the server. Each pattern is an IEnumerator handed to StartAction,
 * which refuses to start it while another action runs or the boss is dead or dying. StartAction
 * wraps the pattern in ActionCoroutine, so currentAction and CanMove are set for exactly the
 * length of the pattern. Going underground always goes through SetUnderground, which pairs the
 * target-count and invulnerability changes. Dash cuts are deduplicated per dash in slashAreaHits,
 * keyed by a rising dash number that is also handed to the slash areas the dash leaves behind.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The lizard demon boss. It waits underground (ReadyAppear) until its entrance, then fights with
/// the patterns its AI picks; each runs on the server with currentAction set until it is over.
/// Dashes can leave slash areas behind that keep cutting whoever stands in them; each dash cuts a
/// body only once. trueDiePhase tells the dying animation where it is: 0 alive, 1 dying, 2 dead.
/// </summary>
public class Unit_LizardDemon : UnitAvatar
{
    public enum EAction
    {
        None = 0,
        HeadSmash,
        Sunken,
        Dash,
        Twister,
        InAndOut,
        BasicAttack
    }

    /// <summary>
    /// Synced, so the animation transitions on every peer see the running pattern. None means the
    /// boss is free to start the next one.
    /// </summary>
    [SyncVar] public EAction currentAction;
    [SyncVar] public int trueDiePhase;
    /// <summary>
    /// Starts as true, so a demon that is never readied already counts as appeared. ReadyAppear
    /// clears it, and AppearCoroutine or SkipAppear sets it again.
    /// </summary>
    [SyncVar] public bool isAppeared = true;
    [SyncVar] public bool isUnderground;

    public int NetworktrueDiePhase { get => trueDiePhase; set => trueDiePhase = value; }
    public bool IsAppeared => isAppeared;

    [Header("Melee")]
    public NewWeaponFireData headSmashFireData;
    public NewWeaponFireData basicAttackFireData;
    public float meleeDelay = 0.5f;
    public float meleeRecovery = 0.5f;

    [Header("Dash")]
    public float dashSpeed = 14f;
    public float dashDamageRadius = 1f;
    public LizardDemonSlashArea slashAreaPrefab;
    public float slashAreaLifeTime = 2f;
    public float slashAreaSpacing = 1.5f;

    [Header("Sunken")]
    public GameObject sunkenBulletPrefab;
    public float sunkenWarningTime = 1f;

    [Header("Twister")]
    public GameObject twisterBulletPrefab;
    public float twisterTime = 2f;

    [Header("In And Out")]
    public int inAndOutCount = 3;
    public float undergroundTime = 0.6f;
    public GameObject emergeBulletPrefab;

    [Header("Appear")]
    public float appearTime = 1.5f;

    /// <summary>
    /// Pre-incremented in DashCoroutine, so dashes are numbered from 1 upward and each gets its own
    /// key in slashAreaHits.
    /// </summary>
    private int dashAttackIndex;
    /// <summary>
    /// Holds, for each dash number, the bodies that dash has already cut. SlashAreaAttack adds to
    /// it and refuses a second cut of the same body.
    /// </summary>
    private readonly Dictionary<int, HashSet<CombatBehaviour>> slashAreaHits = new Dictionary<int, HashSet<CombatBehaviour>>();

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        // A dying phase above 0 and being underground both switch the animation from any state.
        // The action states follow currentAction only.
        list.Add(new FSMTransitionMetadata("ANY", "DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        list.Add(new FSMTransitionMetadata("ANY", "UNDERGROUND", new FSMTransitionCriteria(() => isUnderground)));
        list.Add(new FSMTransitionMetadata("UNDERGROUND", "IDLE", new FSMTransitionCriteria(() => !isUnderground)));
        list.Add(new FSMTransitionMetadata("IDLE", "ACTION", new FSMTransitionCriteria(() => currentAction != EAction.None)));
        list.Add(new FSMTransitionMetadata("ACTION", "IDLE", new FSMTransitionCriteria(() => currentAction == EAction.None)));
        return list;
    }

    #region Appear & death
    [Server]
    public void ReadyAppear()
    {
        isAppeared = false;
        SetUnderground(true);
    }

    [Server]
    public void Appear()
    {
        StartCoroutine(AppearCoroutine());
    }

    private IEnumerator AppearCoroutine()
    {
        // Surfaces at once, so it can be targeted and damaged again right away. isAppeared is set
        // only after appearTime, for example 1.5 s later with the default.
        SetUnderground(false);
        yield return new WaitForSeconds(appearTime);
        isAppeared = true;
    }

    [Server]
    public void SkipAppear()
    {
        // Does both steps of AppearCoroutine at once, with no appearTime wait.
        SetUnderground(false);
        isAppeared = true;
    }

    /// <summary>
    /// Stops whatever it was doing; the boss no longer acts.
    /// </summary>
    [Server]
    public void SetDeadlyState()
    {
        // Stopping every coroutine also stops ActionCoroutine before its own reset, so
        // currentAction is cleared here by hand. SetUnderground(false) restores targeting and ends
        // invulnerability if the boss was caught underground.
        StopAllCoroutines();
        SetUnderground(false);
        currentAction = EAction.None;
        CanMove = false;
        Stop();
    }

    private void SetUnderground(bool value)
    {
        // This early return keeps NetworkcanBeTarget balanced. Without it, two calls with true
        // would lower the counter by two, while one later call with false would raise it by only
        // one.
        if (isUnderground == value)
        {
            return;
        }
        isUnderground = value;
        // Going under lowers the counter by one and coming up raises it by one. Invulnerability
        // follows the same switch.
        NetworkcanBeTarget += (sbyte)(value ? -1 : 1);
        if (value)
        {
            StartInvulnerable();
        }
        else
        {
            StopInvulnerable();
        }
    }
    #endregion

    private bool StartAction(EAction action, IEnumerator body)
    {
        // Returns false without starting anything on clients, during another action, after death,
        // or once the dying phase has begun.
        if (!isServer || currentAction != EAction.None || IsDead || trueDiePhase > 0)
        {
            return false;
        }
        StartCoroutine(ActionCoroutine(action, body));
        return true;
    }

    private IEnumerator ActionCoroutine(EAction action, IEnumerator body)
    {
        currentAction = action;
        CanMove = false;
        // Yielding the nested IEnumerator makes Unity run body to its end first, so CanMove and
        // currentAction come back only when the whole pattern is over.
        yield return body;
        CanMove = true;
        currentAction = EAction.None;
    }

    private void SpawnBullet(GameObject prefab, Vector3 from, Vector3 to, float damageMultiplier = 1f)
    {
        if (!prefab || IsDead)
        {
            return;
        }
        Bullet.Pool.Spawn(prefab, from, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * damageMultiplier,
            10, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, from, to);
    }

    #region Melee
    public void HeadSmash()
    {
        // The head smash hits at 1.5 times standard damage and the basic attack at 1 times. Both
        // share the timing in Melee.
        StartAction(EAction.HeadSmash, Melee(headSmashFireData, 1.5f));
    }

    public void BasicAttack(bool aimAtLooking)
    {
        StartAction(EAction.BasicAttack, Melee(basicAttackFireData, 1f));
    }

    private IEnumerator Melee(NewWeaponFireData fireData, float damageMultiplier)
    {
        // The aim is taken before meleeDelay, so the hit lands where the boss faced at the start.
        Vector2 aimed = CurrentLookingPosition;
        yield return new WaitForSeconds(meleeDelay);
        if (fireData && !IsDead)
        {
            fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * damageMultiplier, "BasicAttack", false, this,
                transform.position, aimed, TopdownActor.size.y * 0.5f);
        }
        // Recovery is waited inside the action, so the boss stays still and busy until it ends.
        yield return new WaitForSeconds(meleeRecovery);
    }
    #endregion

    #region Dash
    /// <summary>
    /// Dashes to the position. With attack it cuts whoever it passes; with leaveSlashArea it leaves
    /// slash areas along its path.
    /// </summary>
    public void Dash(Vector3 targetPosition, bool leaveSlashArea, bool attack)
    {
        StartAction(EAction.Dash, DashCoroutine(targetPosition, leaveSlashArea, attack));
    }

    private IEnumerator DashCoroutine(Vector3 targetPosition, bool leaveSlashArea, bool attack)
    {
        // A fresh, empty set per dash means that bodies cut by earlier dashes can be cut again by
        // this one.
        int index = ++dashAttackIndex;
        slashAreaHits[index] = new HashSet<CombatBehaviour>();
        Aim(targetPosition);
        // The target keeps the boss's own z, so the dash moves only in the plane and the stop test
        // compares planar distance.
        targetPosition.z = transform.position.z;
        Vector3 lastSlashPosition = transform.position;

        // Each frame moves up to dashSpeed times deltaTime; at 14 and 60 fps that is about 0.23
        // units. The loop ends within 0.1 units of the target (squared distance 0.01) or on death.
        while (!IsDead && (transform.position - targetPosition).sqrMagnitude > 0.01f)
        {
            Vector3 next = Vector3.MoveTowards(transform.position, targetPosition, dashSpeed * Time.deltaTime);
            ReqSetPosition(next, false);

            if (attack)
            {
                // A cast of zero length along a zero direction acts as a circle overlap of radius
                // dashDamageRadius around the new position. A body that stays inside it for many
                // frames is still cut only once, because SlashAreaAttack drops repeats.
                foreach (var hit in Physics2D.CircleCastAll(transform.position, dashDamageRadius, Vector2.zero, 0f))
                {
                    var target = hit.collider ? hit.collider.GetComponentInParent<CombatBehaviour>() : null;
                    if (target && target != this)
                    {
                        SlashAreaAttack(index, transform.position, target);
                    }
                }
            }

            // At 0.23 units a frame and a spacing of 1.5, a new area appears about every seventh
            // frame. The first appears only after 1.5 units, not at the start point.
            if (leaveSlashArea && slashAreaPrefab && (transform.position - lastSlashPosition).magnitude >= slashAreaSpacing)
            {
                lastSlashPosition = transform.position;
                var area = Instantiate(slashAreaPrefab, transform.position, Quaternion.identity);
                // The area gets this dash's index, so cuts reported under it share the same hit
                // set.
                area.Initialize(this, index, slashAreaLifeTime, true);
            }
            yield return null;
        }
    }

    /// <summary>
    /// One cut of dash number dashAttackIndex; each body is cut at most once per dash.
    /// </summary>
    public void SlashAreaAttack(int dashAttackIndex, Vector3 position, CombatBehaviour target)
    {
        if (!isServer || !target || target == this)
        {
            return;
        }
        // The set is created on demand, so a cut reported for an index that has no set yet still
        // counts.
        if (!slashAreaHits.TryGetValue(dashAttackIndex, out var hits))
        {
            hits = slashAreaHits[dashAttackIndex] = new HashSet<CombatBehaviour>();
        }
        if (!hits.Add(target))
        {
            return;
        }

        // The damage direction runs from the cut position to the target's position.
        var damage = DamageInstance.GetDamage(this, "BasicAttack", target.transform.position, GetHostileFactionLayers(EDamageFromType.DirectAttack),
            RequestStandardDamage(), EDamageType.Slice, EDamageFromType.DirectAttack, target.transform.position - position, 10, 1f);
        target.ApplyDamage(damage);
    }
    #endregion

    #region Sunken, twister, in and out
    /// <summary>
    /// Sinks and makes the ground burst in every given box after a warning, then comes up at the
    /// left edge of the zone (centerSign 0), at its right edge (1), or in its middle (-1).
    /// </summary>
    public void Sunken(Vector3 bottomLeft, Vector3 topRight, int centerSign, BoxCollider2D[] boxes, UnitAvatar target)
    {
        StartAction(EAction.Sunken, SunkenCoroutine(bottomLeft, topRight, centerSign, boxes, target));
    }

    private IEnumerator SunkenCoroutine(Vector3 bottomLeft, Vector3 topRight, int centerSign, BoxCollider2D[] boxes, UnitAvatar target)
    {
        // The boss stays underground, untargetable and invulnerable, through the warning. Bursts
        // then spawn at each non-null box's transform position.
        SetUnderground(true);
        yield return new WaitForSeconds(sunkenWarningTime);
        foreach (var box in boxes)
        {
            if (box)
            {
                SpawnBullet(sunkenBulletPrefab, box.transform.position, box.transform.position);
            }
        }

        Vector3 center = (bottomLeft + topRight) * 0.5f;
        // With bottomLeft (0,0) and topRight (10,4) the centre is (5,2), so centerSign 0 exits at
        // (0,2), 1 at (10,2), and any other value at (5,2). The z of the exit is 0.
        Vector3 exit = centerSign == 0 ? new Vector3(bottomLeft.x, center.y)
            : centerSign == 1 ? new Vector3(topRight.x, center.y)
            : center;
        // It moves before surfacing, so it comes up at the exit rather than where it sank.
        ReqSetPosition(exit, true);
        SetUnderground(false);
        yield return new WaitForSeconds(meleeRecovery);
    }

    public void Twister(UnitAvatar target)
    {
        StartAction(EAction.Twister, TwisterCoroutine(target));
    }

    private IEnumerator TwisterCoroutine(UnitAvatar target)
    {
        // The point is fixed before the wind-up. Without a target, it falls back to the current
        // looking position.
        Vector3 to = target ? target.transform.position : (Vector3)CurrentLookingPosition;
        Aim(to);
        yield return new WaitForSeconds(meleeDelay);
        SpawnBullet(twisterBulletPrefab, transform.position, to);
        yield return new WaitForSeconds(twisterTime);
    }

    /// <summary>
    /// Burrows and bursts out at inAndOutCount random spots of the zone, one after another.
    /// </summary>
    public void InAndOut(Vector3 bottomLeft, Vector3 topRight)
    {
        StartAction(EAction.InAndOut, InAndOutCoroutine(bottomLeft, topRight));
    }

    private IEnumerator InAndOutCoroutine(Vector3 bottomLeft, Vector3 topRight)
    {
        // With the defaults, each of the 3 rounds takes 0.6 s underground plus 0.5 s recovery, 3.3
        // s in all, and death stops further rounds.
        for (int i = 0; i < inAndOutCount && !IsDead; i++)
        {
            SetUnderground(true);
            yield return new WaitForSeconds(undergroundTime);
            var exit = new Vector3(Random.Range(bottomLeft.x, topRight.x), Random.Range(bottomLeft.y, topRight.y));
            ReqSetPosition(exit, true);
            SetUnderground(false);
            // The emerge burst is spawned at the exit point after surfacing, once per round.
            SpawnBullet(emergeBulletPrefab, exit, exit);
            yield return new WaitForSeconds(meleeRecovery);
        }
    }
    #endregion
}
