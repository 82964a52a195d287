/*
 * Keeps a bomb-throwing unit at a middle distance from its target. It throws whenever the attack
 * timer, filled at an attack-speed-scaled rate, completes. Distance drives a three-state movement
 * mode with hysteresis: the unit stands still, backs straight away, or approaches along the path.
 * Throwing does not depend on distance, line of sight or the movement mode, and no check here
 * skips the update while a throw is in progress.
 */
using Mirror;
using UnityEngine;

public class UnitAI_HandBomber : UnitAI_NewBasic
{
    public float tryAttackRange = 6f;
    public Timer tryAttackTimer = new Timer(3f);
    EApproachMovementType currentMovementType = EApproachMovementType.None;
    Unit_HandBomber handBomber;

    protected override void Awake()
    {
        base.Awake();
        handBomber = GetComponent<Unit_HandBomber>();
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);

        var vec = (Vector2)(CurrentTarget.transform.position - transform.position);
        var distance = vec.magnitude;

        // The gap between each entry and exit threshold stops the mode from flickering at one
        // distance. At distance 7 the unit switches to Closer and keeps approaching until within
        // 4. Below 1 it backs off until at least 5.5 away. Between 1 and 6 it stays still.
        if (currentMovementType == EApproachMovementType.None)
        {
            if (distance < 1f)
            {
                currentMovementType = EApproachMovementType.Farther;
            }
            else if (distance > 6f)
            {
                currentMovementType = EApproachMovementType.Closer;
            }
        }
        else if (currentMovementType == EApproachMovementType.Closer)
        {
            if (distance <= 4f)
            {
                currentMovementType = EApproachMovementType.None;
            }
        }
        else if (currentMovementType == EApproachMovementType.Farther)
        {
            if (distance >= 5.5f)
            {
                currentMovementType = EApproachMovementType.None;
            }
        }

        // Update(0) adds no time; the timer advances only through the scaled AddTimer above.
        // Re-randomizing Ratio after each throw keeps successive throws from being evenly spaced.
        if (tryAttackTimer.Update(0))
        {
            tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
            handBomber.Attack();
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                // Farther moves directly away from the target, with no path or obstacle check.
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
