/*
 * Runs the melee approach of the knight demon boss. Two sets of hysteresis thresholds drive a
 * three-state movement mode. The Idle set keeps the unit at a distance while tryAttackTimer.Check
 * fails, and the Attack set pulls it in close once Check passes. When the target is inside
 * distanceCloserToNoneForAttack and the timer completes, the unit starts an attack. It then holds
 * still for a short random wait, during which the attack timer does not fill and the movement mode
 * stays None. Nothing runs unless the boss's state is Life.
 */
using Mirror;
using UnityEngine;

public class UnitAI_KnightDemon : UnitAI_NewBasic
{
    public Timer tryAttackTimer = new Timer(3f);

    [Header("Waiting After Attack")]
    bool isWatingAfterAttack = false;
    Timer waitingTimer = new Timer(1f);

    /// <summary>
    /// Each threshold is named for the mode change it triggers. Idle values apply while Check fails
    /// and Attack values once it passes. Within each pair, the entry and exit values differ so the
    /// mode does not flicker at a single distance.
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

    EApproachMovementType currentMovementType = EApproachMovementType.None;
    public Unit_KnightDemon knightDemon;

    /// <summary>
    /// Draws the Farther pair in yellow and the Closer pair in white for the chosen set, only while
    /// the object is selected in the editor.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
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

        // A per-instance random factor scales the period, so the default 3 s becomes 1.5 to 3.75
        // s.
        tryAttackTimer.time *= Random.Range(0.5f, 1.25f);
        tryAttackTimer.Ratio = Random.Range(0.25f, 0.75f);

        waitingTimer.time = Random.Range(0.3f, 0.5f);
        waitingTimer.SetTimer(0f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if (knightDemon.state != Unit_Boss_KnightDemon.EState.Life)
            return;

        var vec = (Vector2)(CurrentTarget.transform.position - transform.position);
        var distance = vec.magnitude;

        // During the post-attack wait the mode is forced to None, so the switch below stops the
        // unit, and AddTimer is skipped.
        if (isWatingAfterAttack)
        {
            currentMovementType = EApproachMovementType.None;
            if (waitingTimer.Update(Time.deltaTime))
            {
                isWatingAfterAttack = false;
            }
        }
        else if (isWatingAfterAttack == false)
        {
            float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
            tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);

            if (currentMovementType == EApproachMovementType.None)
            {
                // Not ready, with the defaults: closer than 0.66, the unit backs off until 2.2
                // away; beyond 6, it approaches until within 4.
                if (false == tryAttackTimer.Check())
                {
                    if (distance < distanceNoneToFartherForIdle)
                    {
                        currentMovementType = EApproachMovementType.Farther;
                    }
                    else if (distance > distanceNoneToCloserForIdle)
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
                else
                {
                    // Ready: unless the unit is almost on top of the target, the mode switches to
                    // Closer, even if the target is already inside 1.5. The Closer branch then
                    // drops back to None on the next update.
                    if (distance < distanceNoneToFartherForAttack)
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
                if (false == tryAttackTimer.Check())
                {
                    if (distance <= distanceCloserToNoneForIdle)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
                else
                {
                    if (distance <= distanceCloserToNoneForAttack)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
            }
            else if (currentMovementType == EApproachMovementType.Farther)
            {
                if (false == tryAttackTimer.Check())
                {
                    if (distance >= distanceFartherToNoneForIdle)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
                else
                {
                    if (distance >= distanceFartherToNoneForAttack)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
            }
        }

        // The attack range equals the distance at which the attack-set approach stops (1.5 by
        // default), so an approach under that set ends within range.
        if (distance < distanceCloserToNoneForAttack)
        {
            if (tryAttackTimer.Update(0))
            {
                isWatingAfterAttack = true;
                // The wait is re-randomized for each attack to 0.25 to 0.4 s of real time, not
                // scaled by attack speed.
                waitingTimer.time = Random.Range(0.25f, 0.4f);
                waitingTimer.SetTimer(0f);

                knightDemon.StartAttack();
            }
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-vec);
                break;
            case EApproachMovementType.Closer:
                if (IsPathAvailable)
                {
                    var vec2 = (Vector2)(CurrentPathNode - transform.position);
                    if (vec2.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(vec2);
                    }
                }
                else
                {
                    Avatar.Move(vec);
                }
                break;
        }
    }
}
