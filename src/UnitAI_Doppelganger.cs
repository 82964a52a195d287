/*
 * Drives a weapon-wielding unit that alternates between waiting at a distance, approaching, and
 * running basic combos or held special attacks through coroutines. OnStartServer equips
 * weaponEntity and subscribes OnBeginAttackAnimation, which counts combo steps and restarts
 * attackDelayTimer; OnStopServer unsubscribes. Each OnAIUpdate_FoundEnemy frame advances the
 * attack timers only while no attack runs and the delay has refilled. It uses WaitMovement or
 * AttackMovement to set currentMovementType, then turns that state into Stop, Move or path
 * following. Cancelling and each shown exit from combat go through StopAttack, which ends the
 * weapon attacks, the coroutine and the flags together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitAI_Doppelganger : UnitAI_NewBasic
{
    [Header("Doppelganger")] 
    public WeaponEntity weaponEntity;

    private Unit_WeaponEquipped weaponUnit;

    /// <summary>
    /// Pause after each attack animation begins: OnBeginAttackAnimation sets its Ratio to 0, and it
    /// refills at attack speed before any new attack is chosen.
    /// </summary>
    public Timer attackDelayTimer = new Timer(0.5f, false, false);

    [Header("Basic Attack")]
    public Timer tryAttackTimer = new Timer(3);

    /// <summary>
    /// Number of attack animation starts counted before a basic attack ends.
    /// </summary>
    public int basicAttackCombo = 3;
    public float tryBasicAttackDistance = 4f;

    [Header("Special Attack")]
    public Timer trySpecialAttackTimer = new Timer(3);

    public float trySpecialAttackDistance = 6f;
    /// <summary>
    /// Seconds the special attack is held before release; steering is locked for its last 0.25
    /// seconds.
    /// </summary>
    public float specialAttackInputTime = 2f;

    private bool isNormalAttack;
    private bool isSpecialAttack;
    /// <summary>
    /// True while either attack coroutine runs; it blocks new attack choices but not the movement
    /// switch at the end of the update.
    /// </summary>
    public bool IsAttacking => isNormalAttack || isSpecialAttack;
    private Coroutine attackCoroutine;

    [Header("Dash")]
    public bool canDash = true;
    public Timer tryDashCheckTimer = new Timer(0.2f, false, false);
    public Timer dashLockAfterAttackTimer = new Timer(2f, false, false);
    private bool CanDash => canDash && dashLockAfterAttackTimer.Check();

    private bool isBasicAttackAnimation;

    /// <summary>
    /// Idle spacing thresholds used by WaitMovement; the gap between each start and stop distance
    /// keeps the state from flipping every frame.
    /// </summary>
    public float distanceNoneToFartherForIdle = 0.66f;

    public float distanceFartherToNoneForIdle = 2.2f;
    public float distanceNoneToCloserForIdle = 6;
    public float distanceCloserToNoneForIdle = 4;

    /// <summary>
    /// Thresholds used by AttackMovement while a ready attack is out of range.
    /// </summary>
    public float distanceNoneToFartherForAttack = 0.1f;
    public float distanceFartherToNoneForAttack = 1.5f;
    public float distanceNoneToCloserForAttack = 2f;
    public float distanceCloserToNoneForAttack = 1.5f;

    [Header("Distance")] 
    public bool gizmosDrawForAttack;

    private EApproachMovementType currentMovementType;

    protected override void Awake()
    {
        base.Awake();
        weaponUnit = GetComponent<Unit_WeaponEquipped>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        weaponUnit.EquipWeapon(weaponEntity);
        weaponUnit.onBeginAttackAnimation += OnBeginAttackAnimation;
        dashLockAfterAttackTimer.Ratio = 1f;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        weaponUnit.onBeginAttackAnimation -= OnBeginAttackAnimation;
    }

    public override void CancelAction()
    {
        base.CancelAction();
        StopAttack();
        Avatar.Stop();
    }

    protected override void OnFoundTarget(bool exMark)
    {
        base.OnFoundTarget(exMark);
        StopAttack();
    }

    protected override void OnAIUpdate_PeacefulState()
    {
        base.OnAIUpdate_PeacefulState();
        StopAttack();
    }

    protected override void OnAIUpdate_FollowLeader(UnitAvatar leader)
    {
        base.OnAIUpdate_FollowLeader(leader);
        StopAttack();
    }

    private void StopAttack()
    {
        weaponUnit.StopAttack();
        weaponUnit.StopSpecialAttack();
        isNormalAttack = false; 
        isSpecialAttack = false;
        isBasicAttackAnimation = false;
        // steeringSpeed is restored only when a coroutine was running, because a stopped attack
        // process would otherwise leave it at 0.
        if (attackCoroutine != null)
        {
            StopCoroutine(attackCoroutine);
            attackCoroutine = null;
            Avatar.steeringSpeed = 1;
        }
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        Vector2 toTargetDir = CurrentTarget.transform.position - transform.position;
        // The dash timers advance every frame, including during attacks.
        tryDashCheckTimer.AddTimer(Time.deltaTime);
        dashLockAfterAttackTimer.AddTimer(Time.deltaTime);

        if (!IsAttacking)
        {
            if (attackDelayTimer.Check())
            {
                trySpecialAttackTimer.AddTimer(Time.deltaTime * attackSpeed);
                // Both timers fill together until the special one is full; the basic timer then
                // pauses, so a ready special attack takes priority over the basic one.
                if (!trySpecialAttackTimer.Check()) tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);

                if ((trySpecialAttackTimer.Check() || tryAttackTimer.Check()) && IsAttackAvailable())
                {
                    // A ready special attack uses its 6-unit range even when the basic timer is
                    // also ready.
                    float tryAttackDistance = trySpecialAttackTimer.Check() ? trySpecialAttackDistance : tryBasicAttackDistance;
                    if (toTargetDir.magnitude > tryAttackDistance)
                    {
                        AttackMovement();
                    }
                    else
                    {
                        // Update(0) adds no time; the special timer is tried first, and whichever
                        // one is ready starts its coroutine.
                        if (trySpecialAttackTimer.Update(0))
                        {
                            attackCoroutine = StartCoroutine(SpecialAttackCoroutine());
                        }
                        else if (tryAttackTimer.Update(0))
                        {
                            attackCoroutine = StartCoroutine(BasicAttackCoroutine());
                        }
                        // The unit stands still while the attack coroutine runs; the switch below
                        // then calls Stop.
                        currentMovementType = EApproachMovementType.None;
                    }
                }
                else
                {
                    WaitMovement();
                }
            }
            else
            {
                // Until the delay after the last attack animation has refilled, no attack timer
                // advances and the unit stands still.
                attackDelayTimer.AddTimer(Time.deltaTime * attackSpeed);
                currentMovementType = EApproachMovementType.None;
            }
        }



        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-toTargetDir);
                break;
            case EApproachMovementType.Closer:
                if (IsPathAvailable)
                {
                    Vector2 movePos = (Vector2)(CurrentPathNode - transform.position);
                    if (movePos.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                        return;
                    }

                    Avatar.Move((Vector2)movePos);
                }
                else
                {
                    Avatar.Move((Vector2)toTargetDir);
                }
                break;
        }
    }

    protected virtual bool IsAttackAvailable()
    {
        // Attacks are held back while a dash is in progress; a unit with no dash module can always
        // attack.
        return Avatar.CurrentDashModule == null || Avatar.CurrentDashModule.IsDashing == false;
    }

    protected virtual void WaitMovement()
    {
        Vector3 toTarget = CurrentTarget.transform.position - transform.position;
        float distance = toTarget.magnitude;

        if (currentMovementType == EApproachMovementType.None)
        {
            if (distance < distanceNoneToFartherForIdle)
            {
                currentMovementType = EApproachMovementType.Farther;
            }
            else if(distance > distanceNoneToCloserForIdle)
            {
                currentMovementType = EApproachMovementType.Closer;
            }
        }
        else if (currentMovementType == EApproachMovementType.Closer)
        {
            if (distance <= distanceCloserToNoneForIdle)
            {
                currentMovementType = EApproachMovementType.None;
            }
        }
        else if (currentMovementType == EApproachMovementType.Farther)
        {
            if (distance >= distanceFartherToNoneForIdle)
            {
                currentMovementType = EApproachMovementType.None;
            }
        }

        // A free dash direction is searched only while backing off, and only when
        // tryDashCheckTimer allows it.
        if (currentMovementType == EApproachMovementType.Farther &&
            canDash &&
            Avatar.CurrentDashModule != null &&
            Avatar.CurrentDashModule.CanDash && Avatar.CurrentDashModule.CanDash && 
            tryDashCheckTimer.Update(0))
        {
            List<float> angles = new List<float>();
            // The fan spans 120 degrees in 12-degree steps: offsets -60, -48 through 48, ten in
            // all, tried in shuffled order.
            float angle = 120f;
            float angleDelta = angle / 10f;
            // i = -1 runs first and mirrors the target direction, so the first fan is centred
            // straight away from the target; i = 1 centres the second fan on the target.
            for (int i = -1; i <= 1; i += 2)
            {
                bool hasPath = false;
                float start = -angle * 0.5f;
                while (start < angle * 0.5f)
                {
                    angles.Add(start);
                    start += angleDelta;
                }
                angles.Shuffle();
                while (angles.Count > 0)
                {
                    var randomAngle = BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(toTarget.normalized * i) + angles[0]);
                    // A direction is free when a 2-unit raycast along it hits nothing on the
                    // blocking layer; the dash target lies those same 2 units out.
                    if (!Physics2D.Raycast(transform.position, randomAngle, 2f,
                        CombatManager.BlockCharacterLayerMask))
                    {
                        Avatar.Stop();
                        Avatar.Dash(transform.position + randomAngle * 2f);
                        hasPath = true;
                        break;
                    }
                    // Failed offsets are removed, so the list is empty again before the second fan
                    // is built.
                    angles.RemoveAt(0);
                }

                // The fan is searched toward the target only if no free dash direction was found
                // away from it; the search ends after a successful dash.
                if (hasPath) break;
            }
        }
    }

    protected virtual void AttackMovement()
    {
        Vector3 toTarget = CurrentTarget.transform.position - transform.position;
        float distance = toTarget.magnitude;

        if (currentMovementType == EApproachMovementType.None)
        {
            // Any distance of 0.1 or more starts an approach, and AttackMovement is only called
            // when the target is beyond the attack range.
            if (distance < distanceNoneToFartherForAttack)
            {
                currentMovementType = EApproachMovementType.Farther;
            }
            else
            {
                currentMovementType = EApproachMovementType.Closer;
            }
        }
        else if (currentMovementType == EApproachMovementType.Closer)
        {
            // While closing in, the unit may dash toward the target within a 90-degree fan:
            // offsets -45 to 36 in 9-degree steps, ten in all.
            if (canDash &&
                Avatar.CurrentDashModule != null &&
                Avatar.CurrentDashModule.CanDash && Avatar.CurrentDashModule.CanDash && tryDashCheckTimer.Update(0))
            {
                List<float> angles = new List<float>();
                float angle = 90f;
                float angleDelta = angle / 10f;
                float start = -angle * 0.5f;
                while (start < angle * 0.5f)
                {
                    angles.Add(start);
                    start += angleDelta;
                }
                angles.Shuffle();
                while (angles.Count > 0)
                {
                    var randomAngle =
                        BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(toTarget.normalized) +
                                                         angles[0]);
                    if (!Physics2D.Raycast(transform.position, randomAngle, 2f,
                        CombatManager.BlockCharacterLayerMask))
                    {
                        Avatar.Stop();
                        Avatar.Dash(transform.position + randomAngle * 2f);
                        break;
                    }
                    angles.RemoveAt(0);
                }
            }
            // The approach ends within 1.5 units, after any dash attempt on this frame.
            if (distance <= distanceCloserToNoneForAttack)
            {
                currentMovementType = EApproachMovementType.None;
                return;
            }
        }
        else if (currentMovementType == EApproachMovementType.Farther)
        {
            if (distance >= distanceFartherToNoneForAttack)
            {
                currentMovementType = EApproachMovementType.None;
            }
        }
    }

    private IEnumerator BasicAttackCoroutine()
    {
        isNormalAttack = true;
        // The virtual process runs inside this wrapper, so overriding processes get the same flag
        // and dash-lock handling.
        yield return BasicAttackProcess();
        
        isNormalAttack = false;
        // After an attack, the dash lock gets a random Ratio between 0 and 1.
        dashLockAfterAttackTimer.Ratio = UnityEngine.Random.Range(0f, 1f);
    }

    protected virtual IEnumerator BasicAttackProcess()
    {
        yield return new WaitForSeconds(0.25f);
        // Steering is set to 0 after a 0.25-second wind-up and kept there for the whole combo.
        Avatar.steeringSpeed = 0;
        weaponUnit.StartAttack();
        int combo = 0;
        while (combo < basicAttackCombo)
        {
            // Each combo step waits for the weapon's attack animation event; with basicAttackCombo
            // at 3, the attack stops after the third.
            while (!isBasicAttackAnimation)
            {
                yield return null;
            }
            combo++;
            isBasicAttackAnimation = false;
        }
        weaponUnit.StopAttack();
        Avatar.steeringSpeed = 1;
    }

    private IEnumerator SpecialAttackCoroutine()
    {
        isSpecialAttack = true;
        yield return SpecialAttackProcess();

        isSpecialAttack = false;
        dashLockAfterAttackTimer.Ratio = UnityEngine.Random.Range(0f, 1f);
    }

    protected virtual IEnumerator SpecialAttackProcess()
    {
        weaponUnit.StartSpecialAttack();
        // With the default of 2 seconds, the special is held 1.75 seconds freely and 0.25 seconds
        // with steering locked, then released. Steering returns 0.5 seconds later, 2.5 seconds in
        // all.
        yield return new WaitForSeconds(specialAttackInputTime - 0.25f);
        Avatar.steeringSpeed = 0;
        yield return new WaitForSeconds(0.25f);
        weaponUnit.StopSpecialAttack();
        yield return new WaitForSeconds(0.5f);
        Avatar.steeringSpeed = 1;
    }

    protected virtual void OnBeginAttackAnimation()
    {
        // Besides counting a combo step, this restarts the post-attack delay, so the next attack
        // choice waits for attackDelayTimer to refill.
        isBasicAttackAnimation = true;
        attackDelayTimer.Ratio = 0;
    }
}
