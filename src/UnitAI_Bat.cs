/*
 * Controls a bat that drifts randomly when idle and, once it finds an enemy, alternates between
 * short random wander bursts and attacks. The attack timer is filled with AddTimer, scaled by
 * attack speed, and checked separately. A throttled raycast decides whether the bat has a clear
 * line to the target. When the attack is ready the bat either fires, if it can see the target and
 * is in range, or closes in after a short random delay. Patrol starts, moves for
 * randomPatrolTimer, and is reset through EndRandomPatrol with randomised timer ratios.
 */
using UnityEngine;

public class UnitAI_Bat : UnitAI_NewBasic
{
    [Header("랜덤 움직임")]
    public bool enabledRandomPatrol = true;
    private bool randomPatrol = false;

    public float tryAttackRange = 6;
    public Timer tryAttackTimer = new Timer(2);

    public Timer randomPatrolStartTimer = new Timer(2);
    public Timer randomPatrolTimer = new Timer(1);

    bool canAttack = false;
    /// <summary>
    /// Limits the line-of-sight raycast to about six times a second; canAttack holds the last
    /// result in between.
    /// </summary>
    Timer raycastTimer = new(0.166f);
    RaycastHit2D[] hits = new RaycastHit2D[2];

    Unit_Bat bat = null;
    /// <summary>
    /// Short random delay before the bat starts chasing, reset each time it stops to attack.
    /// </summary>
    Timer closerDelayTimer = new Timer(0.6f, false, false);
    protected override void Awake()
    {
        base.Awake();
        bat = GetComponent<Unit_Bat>();

        // A random starting ratio staggers the first attack across bats spawned together.
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void OnAIUpdate_PeacefulState()
    {
        base.OnAIUpdate_PeacefulState();

        if (randomPatrol)
        {
            if (randomPatrolTimer.Update(Time.deltaTime))
            {
                EndRandomPatrol();
                return;
            }
        }
        else
        {
            if (randomPatrolStartTimer.Update(Time.deltaTime))
            {
                Avatar.Move(Random.insideUnitCircle);
                randomPatrol = true;
            }
        }
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if (bat.IsAttacking)
        {
            return;
        }

        // While the attack is not ready the patrol start timer runs four times as fast, so the bat
        // moves more between attacks; it heads back toward its leader when more than 3 units away,
        // and otherwise picks a random direction.
        if(!randomPatrol && randomPatrolStartTimer.Update(Time.deltaTime * (tryAttackTimer.Check() ? 1 : 4)))
        {
            if (Avatar.NetworkLeader)
            {
                Vector3 direction = Avatar.NetworkLeader.transform.position - transform.position;
                if (direction.magnitude > 3)
                {
                    Avatar.Move(direction);
                }
                else
                {
                    Avatar.Move(Random.insideUnitCircle);
                }
            }
            else
            {
                Avatar.Move(Random.insideUnitCircle);
            }
            

            randomPatrol = true;
        }

        float speedAmp = (100 + Avatar.GetBonusAttackSpeed()) / 100f;

        // AddTimer fills the attack timer without the firing check, which is done below with Check
        // and Update(0).
        tryAttackTimer.AddTimer(Time.deltaTime * speedAmp);

        Vector2 direction2 = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;

        if (raycastTimer.Update(Time.deltaTime))
        {
            // Any tile hit between the bat and the target blocks the attack until a later raycast
            // finds the line clear.
            int count = Physics2D.RaycastNonAlloc(transform.position, direction2.normalized, hits, direction2.magnitude, CombatManager.TileLayerMask);
            if (count > 0)
            {
                canAttack = false;
            }
            else
            {
                canAttack = true;
            }
        }

        if (tryAttackTimer.Check())
        {
            if (canAttack && direction2.magnitude <= tryAttackRange)
            {
                closerDelayTimer.Ratio = UnityEngine.Random.Range(0f, 0.5f);
                Avatar.Stop();
                
                // Update(0) adds no time, so it only reports the timer that AddTimer has already
                // filled; the new random ratio then shortens the next wait by up to 20 percent.
                if (tryAttackTimer.Update(0))
                {
                    tryAttackTimer.Ratio = Random.Range(0f, 0.2f);
                    bat.StartAttack();
                }
            }
            else
            {
                if (closerDelayTimer.Update(Time.deltaTime))
                {
                    if (IsPathAvailable)
                    {
                        Vector2 pathDirection = CurrentPathNode - transform.position;
                        if (pathDirection.magnitude < 0.5f)
                        {
                            MoveNextPathNode();
                        }
                        // Move still uses the current pathDirection even on the frame the path
                        // advances to the next node.
                        Avatar.Move(pathDirection);
                    }
                    else
                    {
                        Avatar.Move(direction2);
                    }
                }
                else
                {
                    Avatar.Stop();
                }
            }
        }
        else
        {
            if (randomPatrol)
            {
                if (randomPatrolTimer.Update(Time.deltaTime))
                {
                    EndRandomPatrol();
                    return;
                }
            }
            else
            {
                // Update(0) here because the start timer has already been advanced earlier in this
                // method.
                if (randomPatrolStartTimer.Update(0))
                {
                    Avatar.Move(Random.insideUnitCircle);
                    randomPatrol = true;
                }
            }
        }
    }

    /// <summary>
    /// Ends a patrol burst and randomises both timers so patrol timing varies between bats and
    /// between bursts.
    /// </summary>
    private void EndRandomPatrol()
    {
        Avatar.Stop();
        randomPatrol = false;
        randomPatrolStartTimer.Ratio = UnityEngine.Random.Range(0f, 0.5f);
        randomPatrolTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
    }
}
