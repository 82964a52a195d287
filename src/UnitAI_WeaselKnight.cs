/*
 * Combat AI that, while an enemy is found, keeps an idle distance band and then closes in to
 * strike. tryAttackTimer fills faster with bonus attack speed. Until tryAttackTimer.Check is true,
 * the idle thresholds steer a None/Farther/Closer hysteresis; after that the tighter attack
 * thresholds take over. In range, a ready timer starts the weapon and a short random wait. While
 * the weapon's animation callbacks keep isAttacking set, the unit holds still until the attack is
 * stopped. Peaceful, follow-leader, new-target and lost-target updates all stop the weapon.
 */
using UnityEngine;
using Mirror;

/// <summary>
/// 족제비 기사 AI
/// </summary>
public class UnitAI_WeaselKnight : UnitAI_NewBasic
{
    [Header("WeaselKnight")]
    public WeaponEntity weaponEntity;

    /// <summary>
    /// Advanced by scaled deltaTime while not waiting, and polled with Update(0f) once the target
    /// is in attack range.
    /// </summary>
    public Timer tryAttackTimer = new Timer(3f);

    /// <summary>
    /// Its time doubles as the value passed to StartAttack and, for ranged weapons, as the period
    /// after which the attack is stopped.
    /// </summary>
    Timer triggerPullingTimer = new Timer(0.5f);

    /// <summary>
    /// Driven only by the weapon's animation callbacks subscribed in OnStartServer.
    /// </summary>
    bool isAttacking = false;

    Unit_WeaponEquipped weaponUnit;

    /// <summary>
    /// The Idle set applies while tryAttackTimer.Check is false; the ForAttack set applies once it
    /// is true.
    /// </summary>
    public float distanceNoneToFartherForIdle = 0.66f;
    public float distanceFartherToNoneForIdle = 2.2f;
    public float distanceNoneToCloserForIdle = 6f;
    public float distanceCloserToNoneForIdle = 4f;
    public float distanceNoneToFartherForAttack = 0.1f;
    public float distanceFartherToNoneForAttack = 1.5f;
    public float distanceNoneToCloserForAttack = 2f;
    public float distanceCloserToNoneForAttack = 1.5f;
    [Header("Distance")]
    public bool gizmosDrawForAttack = false;

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // The inspector toggle picks whether the idle or the attack thresholds are drawn.
        if (gizmosDrawForAttack)
        {
            Gizmos.DrawWireSphere(transform.position, distanceFartherToNoneForAttack);
            Gizmos.DrawWireSphere(transform.position, distanceNoneToFartherForAttack);
        }
        else
        {
            Gizmos.DrawWireSphere(transform.position, distanceFartherToNoneForIdle);
            Gizmos.DrawWireSphere(transform.position, distanceNoneToFartherForIdle);
        }

        Gizmos.color = Color.white;
        if (gizmosDrawForAttack)
        {
            Gizmos.DrawWireSphere(transform.position, distanceNoneToCloserForAttack);
            Gizmos.DrawWireSphere(transform.position, distanceCloserToNoneForAttack);
        }
        else
        {
            Gizmos.DrawWireSphere(transform.position, distanceNoneToCloserForIdle);
            Gizmos.DrawWireSphere(transform.position, distanceCloserToNoneForIdle);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        weaponUnit = GetComponent<Unit_WeaponEquipped>();

        // Overwritten again with 0.25–0.4 each time an attack starts.
        waitingTimer.time = Random.Range(0.3f, 0.5f);
        waitingTimer.SetTimer(0f);
    }
    public override void OnStartServer()
    {
        base.OnStartServer();

        // Done in OnStartServer, so the isAttacking callbacks are only subscribed on the server
        // instance.
        weaponUnit.EquipWeapon(weaponEntity);
        weaponUnit.onBeginAttackAnimation += OnBeginAttackAnimation;
        weaponUnit.onEndAttackAnimation += OnEndAttackAnimation;
    }

    void OnBeginAttackAnimation()
    {
        isAttacking = true;
    }

    void OnEndAttackAnimation()
    {
        isAttacking = false;
    }

    public override void CancelAction()
    {
        base.CancelAction();

        Avatar.Stop();
        weaponUnit.StopAttack();
    }

    [Header("Waiting After Attack")]
    bool isWatingAfterAttack = false;
    Timer waitingTimer = new Timer(1f);

    EApproachMovementType currentMovementType;

    protected override void OnFoundTarget(bool exMark)
    {
        base.OnFoundTarget(exMark);

        weaponUnit.StopAttack();
    }

    protected override void OnAIUpdate_PeacefulState()
    {
        base.OnAIUpdate_PeacefulState();

        weaponUnit.StopAttack();
    }

    protected override void OnAIUpdate_FollowLeader(UnitAvatar leader)
    {
        base.OnAIUpdate_FollowLeader(leader);

        weaponUnit.StopAttack();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // The bonus is a percentage: a bonus of 50 gives 1.5, so tryAttackTimer fills 1.5 times as
        // fast.
        float attackSpeedMultiplier = (100 + Avatar.GetBonusAttackSpeed()) / 100f;

        if (isAttacking)
        {
            // While an attack animation plays the unit holds still and all movement decisions are
            // skipped.
            Avatar.Stop();

            if (weaponUnit.attackType == Unit_WeaponEquipped.AttackType.Range)
            {
                // For ranged weapons the trigger is released once triggerPullingTimer.Update
                // reports true.
                if (triggerPullingTimer.Update(Time.deltaTime))
                {
                    weaponUnit.StopAttack();
                }
            }
            else
            {
                float attackDist = ((Vector2)CurrentTarget.transform.position - (Vector2)transform.position).magnitude;

                // A melee attack is cut off once the target is 1.5 units or more away (defaults),
                // the same distance that ends an approach in attack mode.
                if (attackDist >= distanceCloserToNoneForAttack)
                {
                    weaponUnit.StopAttack();
                }
            }
        }
        else
        {
            Vector2 dir = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;
            float dist = dir.magnitude;

            if (isWatingAfterAttack)
            {
                // During the post-attack wait the mode is forced to None so the switch below stops
                // the unit, and tryAttackTimer is not advanced.
                currentMovementType = EApproachMovementType.None;

                if (waitingTimer.Update(Time.deltaTime))
                {
                    isWatingAfterAttack = false;
                }
            }
            else
            {
                tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);

                if (currentMovementType == EApproachMovementType.None)
                {
                    // Before the attack is ready the idle band applies: backing off below 0.66 and
                    // approaching beyond 6 with the defaults.
                    if (tryAttackTimer.Check() == false)
                    {
                        if (dist < distanceNoneToFartherForIdle)
                        {
                            currentMovementType = EApproachMovementType.Farther;
                        }
                        else if (dist > distanceNoneToCloserForIdle)
                        {
                            currentMovementType = EApproachMovementType.Closer;
                        }
                    }
                    else
                    {
                        // Once ready, any distance from 0.1 up switches to Closer, so the unit
                        // always closes in unless nearly on top of the target.
                        if (dist < distanceNoneToFartherForAttack)
                        {
                            currentMovementType = EApproachMovementType.Farther;
                        }
                        else
                        {
                            currentMovementType = EApproachMovementType.Closer;
                        }
                    }
                }
                else if (currentMovementType == EApproachMovementType.Closer)
                {
                    if (tryAttackTimer.Check() == false)
                    {
                        if (dist <= distanceCloserToNoneForIdle)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                    else
                    {
                        // Attack-mode approach ends within 1.5 units, matching the range test
                        // below.
                        if (dist <= distanceCloserToNoneForAttack)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                }
                else if (currentMovementType == EApproachMovementType.Farther)
                {
                    if (tryAttackTimer.Check() == false)
                    {
                        if (dist >= distanceFartherToNoneForIdle)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                    else
                    {
                        if (dist >= distanceFartherToNoneForAttack)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                }
            }

            // Attack range is distanceCloserToNoneForAttack; outside it any running attack is
            // stopped every update.
            if (dist < distanceCloserToNoneForAttack)
            {
                // When this returns true the unit stops, starts the weapon with
                // triggerPullingTimer.time and enters the post-attack wait.
                if (tryAttackTimer.Update(0f))
                {
                    isWatingAfterAttack = true;
                    // A fresh random wait of 0.25–0.4 s each attack keeps units from acting in
                    // lockstep.
                    waitingTimer.time = Random.Range(0.25f, 0.4f);
                    waitingTimer.SetTimer(0f);

                    Avatar.Stop();

                    weaponUnit.StartAttack(triggerPullingTimer.time);
                }
            }
            else
            {
                weaponUnit.StopAttack();
            }

            switch (currentMovementType)
            {
                case EApproachMovementType.None:
                    {
                        Avatar.Stop();
                        break;
                    }
                case EApproachMovementType.Farther:
                    {
                        Avatar.Move(-dir);
                        break;
                    }
                case EApproachMovementType.Closer:
                    {
                        if (IsPathAvailable)
                        {
                            Vector2 dirToPathNode = CurrentPathNode - transform.position;

                            // A node within 0.5 units counts as reached; the unit advances to the
                            // next node and does not move this update.
                            if (dirToPathNode.magnitude < 0.5f)
                            {
                                MoveNextPathNode();
                            }
                            else
                            {
                                Avatar.Move(dirToPathNode);
                            }
                        }
                        else
                        {
                            Avatar.Move(dir);
                        }
                        break;
                    }
            }
        }
    }

    protected override void OnLostTarget()
    {
        base.OnLostTarget();

        // Losing the target also stops any attack in progress.
        weaponUnit.StopAttack();
    }
}
