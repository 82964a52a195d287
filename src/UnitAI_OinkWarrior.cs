/*
 * Controls a melee fighter that circles its target in a small state machine. A randomised move
 * delay pauses it between manoeuvres. While its attack timer fills, it keeps a loose distance
 * band; once the timer is full, it closes in until it is near enough to strike. Both timers only
 * run while the unit is not attacking. Every attack and every completed retreat re-arms the move
 * delay.
 */
using System;
using UnityEngine;

public class UnitAI_OinkWarrior : UnitAI_NewBasic
{
    public Timer tryAttackTimer = new Timer(3.0f);

    private Timer moveDelayTimer = new Timer(1.0f, false, false);

    private Unit_OinkWarrior attackable;

    private EApproachMovementType currentMovementType;

    protected override void Awake()
    {
        base.Awake();

        attackable = GetComponent<Unit_OinkWarrior>();

        // The first move delay is drawn between 0.5 and 3.0 s and starts empty, so a group of
        // warriors does not all move at once.
        moveDelayTimer.time = UnityEngine.Random.Range(0.5f, 3.0f);
        moveDelayTimer.Ratio = 0.0f;

        // Scaling the 3.0 s base by 0.85 to 1.25 gives an attack interval between 2.55 and 3.75 s.
        // A random starting ratio staggers the first attacks.
        tryAttackTimer.time = tryAttackTimer.time * UnityEngine.Random.Range(0.85f, 1.25f);

        tryAttackTimer.Ratio = UnityEngine.Random.Range(0.0f, 0.8f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        var attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100.0f;

        if (!attackable.IsAttacking)
        {
            // The attack timer is filled here with AddTimer, scaled by attack speed, and is only
            // tested further down.
            tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);
        }

        var diff = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;
        var dist = diff.magnitude;

        // Until the move delay has elapsed, the warrior stands still. The delay only counts down
        // while no attack is playing.
        if (!moveDelayTimer.Check())
        {
            currentMovementType = EApproachMovementType.None;

            if(!attackable.IsAttacking)
            {
                moveDelayTimer.AddTimer(Time.deltaTime);
            }
        }
        else
        {
            if (currentMovementType == EApproachMovementType.None)
            {
                // While the attack timer is not full, the warrior backs off below 0.66 units and
                // closes in beyond 6. When it is full, the bands narrow to 0.1 and 2 so that it
                // moves in to strike.
                if (!tryAttackTimer.Check())
                {
                    if (dist < 0.66f)
                    {
                        currentMovementType = EApproachMovementType.Farther;
                    }
                    else if (dist > 6.0f)
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
                else
                {
                    if (dist < 0.1f)
                    {
                        currentMovementType = EApproachMovementType.Farther;
                    }
                    else if (dist > 2.0f)
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
            }
            else if (currentMovementType == EApproachMovementType.Closer)
            {
                // An approach ends at 4 units while the attack timer is not full, but only at 1.5
                // units once it is full.
                if (!tryAttackTimer.Check())
                {
                    if (dist <= 4.0f)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
                else if (dist <= 1.5f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
            else if (currentMovementType == EApproachMovementType.Farther)
            {
                if (!tryAttackTimer.Check())
                {
                    // A retreat ends at 2.2 units, or at 1.5 when an attack is ready. A short move
                    // delay of 0.5 to 1 s is then armed before the next decision.
                    if (dist >= 2.2f)
                    {
                        currentMovementType = EApproachMovementType.None;

                        moveDelayTimer.time = UnityEngine.Random.Range(0.5f, 1.0f);
                        moveDelayTimer.Ratio = 0.0f;
                    }
                }
                else
                {
                    if (dist >= 1.5f)
                    {
                        currentMovementType = EApproachMovementType.None;

                        moveDelayTimer.time = UnityEngine.Random.Range(0.5f, 1.0f);
                        moveDelayTimer.Ratio = 0.0f;
                    }
                }
            }
        }



        // Update(0.0f) adds no time, so this only asks whether the timer has already elapsed. The
        // attack fires only within 2 units.
        if (dist < 2.0f && tryAttackTimer.Update(0.0f))
        {
            moveDelayTimer.time = UnityEngine.Random.Range(0.5f, 1.5f);
            moveDelayTimer.Ratio = 0.0f;

            // After an attack, the timer restarts at a random ratio between 0 and 0.3, which
            // shortens and varies the next wait.
            tryAttackTimer.Ratio = UnityEngine.Random.Range(0.0f, 0.3f);

            attackable.StartAttack();
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-diff);
                break;
            case EApproachMovementType.Closer:
                {
                    if (IsPathAvailable)
                    {
                        var pathDiff = (Vector2)CurrentPathNode - (Vector2)transform.position;

                        if (pathDiff.magnitude < 0.5f)
                        {
                            MoveNextPathNode();
                        }
                        else
                        {
                            Avatar.Move(pathDiff);
                        }
                    }
                    else
                    {
                        Avatar.Move(diff);
                    }
                }
                break;
        }
    }
}
