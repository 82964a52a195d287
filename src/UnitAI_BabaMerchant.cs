/*
 * Drives the Baba Merchant's combat AI: each frame while an enemy is found, it picks an attack
 * pattern, tries to carry it out, and then sets a movement mode that the final switch turns into a
 * Stop or Move call. Patterns are drawn from a six-entry bag that refills when empty, so over one
 * cycle MaguSwing comes up three times and each other pattern once. A pending pattern is held in
 * actionCommand until it fires or patternStopTimer runs out. With no pattern pending, the merchant
 * backs away from a target that is too close.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitAI_BabaMerchant : UnitAI_NewBasic
{
    /// <summary>
    /// Movement mode chosen by the pattern logic and applied at the end of OnAIUpdate_FoundEnemy;
    /// None stops, Farther retreats, Closer chases.
    /// </summary>
    private EApproachMovementType currentMovementType = EApproachMovementType.None;

    [Header("Baba Merchant")]
    public Timer patternIntervalTimer = new(2);
    public Timer patternStopTimer = new(3, false, false);
    public float fartherDistance = 2;
    public Timer moveStopTimer = new (1, false, false);


    [Header("Pattern : MaguSwing")]
    public float maguSwingDistance = 2;

    [Header("Pattern : Sweep")]
    public float sweepDistance = 2;

    /// <summary>
    /// Bag of pattern ids drawn without replacement and refilled only once it is empty.
    /// </summary>
    List<int> patterns = new List<int>();
    /// <summary>
    /// Pending pattern id: -1 means none; 0 MaguSwing, 1 Sweep, 2 RailGun, 3 Windmill.
    /// </summary>
    int actionCommand = -1;
    /// <summary>
    /// Throttles the line-of-sight raycast used by patterns 2 and 3 to once per 0.166 s.
    /// </summary>
    Timer raycastTimer = new(0.166f);
    
    Unit_BabaMerchant baba;
    /// <summary>
    /// Last line-of-sight result, shared by patterns 2 and 3; it is cleared after either fires, so
    /// the next attempt needs a fresh raycast.
    /// </summary>
    bool canRailgun = false;
    protected override void Awake()
    {
        base.Awake();
        baba = GetComponent<Unit_BabaMerchant>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // No new decision is made while an attack is playing or the weapon is off, so the movement
        // mode and timers stay frozen.
        if (baba.IsAttacking || !baba.weaponOn)
            return;

        // Attack speed bonus as a multiplier on timer speed; for example a bonus of 50 gives (100
        // + 50) / 100 = 1.5, so the interval timer fills 1.5 times as fast.
        float attackSpeedAmp = (100 + Avatar.GetBonusAttackSpeed()) / 100f;

        Vector2 direction = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;

        if (actionCommand == -1)
        {
            // If the stop timer reports it has run out, which can follow a pending pattern timing
            // out in the else branch, the next command is forced to 2 or 3 (Random.Range with ints
            // excludes the upper bound 4).
            if (patternStopTimer.Check())
            {
                actionCommand = Random.Range(2, 4);
                patternStopTimer.Ratio = 0;
            }
            else if (patternIntervalTimer.Update(Time.deltaTime * attackSpeedAmp))
            {
                // Refills the bag: three 0 entries make MaguSwing three times as likely as each
                // other pattern within one cycle of six draws.
                if (patterns.Count == 0)
                {
                    patterns.Clear();
                    patterns.Add(0);
                    patterns.Add(0);
                    patterns.Add(0);
                    patterns.Add(1);
                    patterns.Add(2);
                    patterns.Add(3);
                }

                actionCommand = patterns.GetRandom();
                // Remove takes out a single matching entry, so drawing a 0 leaves the other two
                // MaguSwing entries in the bag.
                patterns.Remove(actionCommand);
            }
        }
        else
        {
            // The stop timer advances only while a pattern is pending; if the pattern never fires
            // in time it is dropped, and setting the interval ratio to 0.25 rather than 0 shortens
            // the wait before the next pick.
            if (patternStopTimer.Update(Time.deltaTime))
            {
                actionCommand = -1;
                currentMovementType = EApproachMovementType.None;
                patternIntervalTimer.Ratio = 0.25f;
            }
        }

        switch (actionCommand)
        {
            case -1:
            {
                if (currentMovementType == EApproachMovementType.None)
                {
                    // Retreat check: only after moveStopTimer elapses, and only if the target is
                    // nearer than fartherDistance, does the merchant start backing off.
                    if (moveStopTimer.Update(Time.deltaTime * attackSpeedAmp))
                    {
                        if (direction.magnitude < fartherDistance)
                        {
                            currentMovementType = EApproachMovementType.Farther;
                            moveStopTimer.Ratio = Random.Range(0f, 0.25f);
                        }
                    }
                }
                else
                {
                    // Hysteresis: retreat begins under fartherDistance but ends only at 1.5 times
                    // that distance; with the default of 2 it stops once the target is 3 or more
                    // away, or when moveStopTimer elapses again.
                    if (direction.magnitude >= fartherDistance * 1.5f)
                    {
                        currentMovementType = EApproachMovementType.None;
                        moveStopTimer.Ratio = Random.Range(0f, 0.25f);
                    }
                    else
                    {
                        if (moveStopTimer.Update(Time.deltaTime))
                        {
                            currentMovementType = EApproachMovementType.None;
                            moveStopTimer.Ratio = Random.Range(0f, 0.25f);
                        }
                    }
                }
                break;
            }
            case 0:
            {
                // Melee patterns fire only within their range; otherwise the pattern stays pending
                // and the merchant closes in until it fires or patternStopTimer expires.
                if (direction.magnitude <= maguSwingDistance)
                {
                    baba.MaguSwing(CurrentTarget);
                    actionCommand = -1;
                    currentMovementType = EApproachMovementType.None;
                }
                else
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
                break;
            }

            case 1:
            {
                if (direction.magnitude <= sweepDistance)
                {
                    baba.Sweep(CurrentTarget);
                    actionCommand = -1;
                    currentMovementType = EApproachMovementType.None;
                }
                else
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
                break;
            }
            
            case 2:
            {
                if (raycastTimer.Update(Time.deltaTime))
                {
                    // A tile hit on the segment to the target means the line of fire is blocked;
                    // between raycasts the last result is reused.
                    RaycastHit2D hit = Physics2D.Raycast(transform.position, direction.normalized, direction.magnitude, CombatManager.TileLayerMask);
                    if (hit)
                    {
                        canRailgun = false;
                    }
                    else
                    {
                        canRailgun = true;
                    }
                }

                if (canRailgun)
                {
                    baba.RailGun(CurrentTarget);
                    actionCommand = -1;
                    currentMovementType = EApproachMovementType.None;
                    canRailgun = false;
                }
                else
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
                break;
            }
            
           // Same line-of-sight gate as RailGun, using the same canRailgun flag, but it launches
           // Windmill.
           case 3:
            {
                if (raycastTimer.Update(Time.deltaTime))
                {
                    RaycastHit2D hit = Physics2D.Raycast(transform.position, direction.normalized, direction.magnitude, CombatManager.TileLayerMask);
                    if (hit)
                    {
                        canRailgun = false;
                    }
                    else
                    {
                        canRailgun = true;
                    }
                }

                if (canRailgun)
                {
                    baba.Windmill(CurrentTarget);
                    actionCommand = -1;
                    currentMovementType = EApproachMovementType.None;
                    canRailgun = false;
                }
                else
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
                break;
            }
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move( -direction);
                break;
            case EApproachMovementType.Closer:
                // Follows the path when one exists, moving to the next node once within 0.5 units;
                // otherwise it heads straight for the target.
                if (IsPathAvailable)
                {
                    Vector2 pathDirection = CurrentPathNode - transform.position;
                    if (pathDirection.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(pathDirection);
                    }
                }
                else
                {
                    Avatar.Move(direction);
                }
                break;
        }
    }
}
