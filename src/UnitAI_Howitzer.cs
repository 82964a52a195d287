/*
 * Positions an artillery unit and fires at its current target. Each update it fills the attack
 * timer at an attack-speed-scaled rate and updates a three-state movement mode. The mode's
 * distance thresholds depend on whether tryAttackTimer.Check passes. The unit moves according to
 * the mode and fires when the target is within tryAttackRange and the timer completes. While Check
 * fails it keeps a band of 3 to 8 units; once Check passes it closes to within tryAttackRange and
 * backs off only from almost zero distance.
 */
using Mirror;
using UnityEngine;

public class UnitAI_Howitzer : UnitAI_NewBasic
{
    [Header("Howitzer")]
    public float tryAttackRange = 6f;
    public Timer tryAttackTimer = new Timer(3f);
    EApproachMovementType currentMovementType = EApproachMovementType.None;
    Unit_Howitzer howitzer;

    protected override void Awake()
    {
        base.Awake();
        howitzer = GetComponent<Unit_Howitzer>();

        // A fixed starting Ratio, so each instance starts its attack timer at the same point.
        tryAttackTimer.Ratio = 0.7f;
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Returning before AddTimer keeps the timer from filling during an attack.
        if (howitzer.state == Unit_Howitzer.EState.Attack)
            return;

        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);

        var vec = (Vector2)(CurrentTarget.transform.position - transform.position);
        var distance = vec.magnitude;

        // Example with the default tryAttackRange of 6. While Check fails, a target 2 away makes
        // the unit retreat until 6 away, and a target 9 away makes it approach until 4. Once Check
        // passes, a target 7 away makes it approach until within 6.
        if (currentMovementType == EApproachMovementType.None)
        {
            if (true == tryAttackTimer.Check())
            {
                if (distance < 0.1f)
                {
                    currentMovementType = EApproachMovementType.Farther;
                }
                else if (distance > tryAttackRange)
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
            }
            else
            {
                if (distance < 3f)
                {
                    currentMovementType = EApproachMovementType.Farther;
                }
                else if (distance >= 8f)
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
            }
        }
        else if (currentMovementType == EApproachMovementType.Closer)
        {
            if (true == tryAttackTimer.Check())
            {
                if (distance <= tryAttackRange)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
            else
            {
                if (distance <= 4f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
        }
        else if (currentMovementType == EApproachMovementType.Farther)
        {
            if (true == tryAttackTimer.Check())
            {
                if (distance >= 2f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
            else
            {
                if (distance >= 6f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-vec);
                // While retreating with Check failing, the unit aims at a point 5 units away in
                // its direction of travel, away from the target.
                if (false == tryAttackTimer.Check())
                {
                    Avatar.Aim((Vector2)transform.position - vec.normalized * 5f);
                }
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

        // The test is strict, so a target exactly at tryAttackRange ends the approach but is not
        // fired at.
        if (distance < tryAttackRange)
        {
            if (tryAttackTimer.Update(0))
            {
                // The aim is forced onto the target's position before Attack is called with that
                // target.
                Avatar.ForceAimToPosition(CurrentTarget.transform.position);
                tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                howitzer.Attack(CurrentTarget);
            }
        }
    }
}
