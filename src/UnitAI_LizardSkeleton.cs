/*
 * Controls a lizard skeleton that keeps a distance band around its target, closes in when an
 * attack is ready and swings within 2 units. Both timers advance faster with the avatar's bonus
 * attack speed. tryAttackTimer chooses between a far band and a near band and gates the attack.
 * moveDelayTimer holds the skeleton still after each attack. A three-state movement mode with
 * hysteresis turns the distance into a stop, a retreat or a path-following move on the avatar.
 */
using UnityEngine;

public class UnitAI_LizardSkeleton : UnitAI_NewBasic
{
    private Unit_LizardSkeleton attackable;

    public Timer tryAttackTimer = new Timer(3.0f);
    private Timer moveDelayTimer = new Timer(1.0f);
    private EApproachMovementType currentMovementType = EApproachMovementType.None;

    protected override void Awake()
    {
        base.Awake();

        attackable = GetComponent<Unit_LizardSkeleton>();
        if (attackable != null)
        {
            // Subscribed here and removed in OnDestroy, so the unit's event holds no reference to
            // a destroyed AI.
            attackable.OnGuardSucceeded += HandleGuardSucceeded;
        }

        // Each instance gets an attack period of 0.5 to 1.25 times the 3 s default, that is 1.5 to
        // 3.75 s, and starts part way through it. The first move delay is 0.5 to 3 s, counted from
        // zero.
        tryAttackTimer.time *= Random.Range(0.5f, 1.25f);
        tryAttackTimer.Ratio = Random.Range(0.25f, 0.75f);

        moveDelayTimer.time = Random.Range(0.5f, 3.0f);
        moveDelayTimer.Ratio = 0.0f;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (attackable != null)
        {
            attackable.OnGuardSucceeded -= HandleGuardSucceeded;
        }
    }
    private void HandleGuardSucceeded(DamageInstance damage, bool isPerfectGuard)
    {
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Converts bonus attack speed in percent to a multiplier. A bonus of 50 gives 1.5, so both
        // timers advance 1.5 times as fast.
        float mul2 = (100 + Avatar.GetBonusAttackSpeed()) / 100.0f;
        tryAttackTimer.AddTimer(Time.deltaTime * mul2);

        Vector2 to = ((Vector2)CurrentTarget.transform.position - (Vector2)transform.position);
        float distance = to.magnitude;

        {
            // Until the move delay elapses the skeleton stands still. The delay only counts while
            // no attack is playing, so it starts after the swing ends.
            if (!moveDelayTimer.Check())
            {
                currentMovementType = EApproachMovementType.None;

                if (!attackable.IsAttacking)
                {
                    moveDelayTimer.AddTimer(Time.deltaTime * mul2);
                }
            }
            else
            {
                // The mode changes with hysteresis. While the attack is not ready the band is 0.66
                // to 6 units, an approach stops at 4 and a retreat at 2.2. Once the attack is
                // ready the band is 0.1 to 2, and both stop at 1.5. For example, at 7 units with
                // no attack ready the skeleton approaches until 4 units, then stays put until it
                // leaves 0.66 to 6.
                if (currentMovementType == EApproachMovementType.None)
                {
                    if (!tryAttackTimer.Check())
                    {
                        if (distance < 0.66f)
                        {
                            currentMovementType = EApproachMovementType.Farther;
                        }
                        else if(distance > 6.0f)
                        {
                            currentMovementType = EApproachMovementType.Closer;
                        }
                    }
                    else
                    {
                        if (distance < 0.1f)
                        {
                            currentMovementType = EApproachMovementType.Farther;
                        }
                        else if (distance > 2.0f)
                        {
                            currentMovementType = EApproachMovementType.Closer;
                        }
                    }
                }
                else if (currentMovementType == EApproachMovementType.Closer)
                {
                    if (!tryAttackTimer.Check())
                    {
                        if (distance <= 4.0f)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                    else
                    {
                        if (distance <= 1.5f)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                }
                else if (currentMovementType == EApproachMovementType.Farther)
                {
                    if (!tryAttackTimer.Check())
                    {
                        if (distance >= 2.2f)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                    else
                    {
                        if (distance >= 1.5f)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                }
            }
        }

        if (distance < 2.0f)
        {
            // Update gets zero because AddTimer above already advanced the timer this frame. A
            // triggered attack also restarts the move delay at 0.5 to 1.5 s and rewinds the attack
            // timer to 0 to 0.3 of its period.
            if (tryAttackTimer.Update(0.0f))
            {
                moveDelayTimer.time = Random.Range(0.5f, 1.5f);
                moveDelayTimer.Ratio = 0.0f;
                tryAttackTimer.Ratio = Random.Range(0.0f, 0.3f);                

                attackable.StartAttack();
            }
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                {
                    Avatar.Stop();
                }
                break;
            case EApproachMovementType.Farther:
                {
                    // Retreats straight away from the target, with no path check.
                    Avatar.Move(to*-1.0f);
                }
                break;
            case EApproachMovementType.Closer:
                {
                    // Follows the path node by node, taking the next node once within 0.5 units of
                    // the current one; without a path it heads straight for the target.
                    if (IsPathAvailable)
                    {
                        Vector2 pathMoveDirection=((Vector2)CurrentPathNode - (Vector2)transform.position);

                        if (pathMoveDirection.magnitude < 0.5f)
                        {
                            MoveNextPathNode();
                        }
                        else
                        {
                            Avatar.Move(pathMoveDirection);
                        }
                    }
                    else
                    {                        
                        Avatar.Move(to);
                    }
                }
                break;
        }
    }
}
