/*
 * Drives a ranged ghost that walks toward the point it is looking at until that point is within
 * tryAttackRange of its fire position. Inside that range it stops and fires the laser each time
 * the attack timer completes. Each frame first advances the attack timer, then picks a movement,
 * then runs the attack step. The attack step comes last, so standing in range always overrides the
 * movement chosen earlier in the same frame. Path nodes are followed when a path exists; otherwise
 * it moves straight at the target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnitAI_LibraryGhost_Laser : UnitAI_NewBasic
{
    [Header("Ghost Laser")]
    public float tryAttackRange = 10f;
    public Timer tryAttackTimer = new Timer(2f);

    [Header("랜덤 움직임")]
    public bool enabledRandomPatrol = false;
    /// <summary>랜덤 패트롤 상태에 있는지</summary>
    private bool randomPatrol = false;
    public Timer randomPatrolStartTimer = new Timer(4f);
    public Timer randomPatrolTimer = new Timer(1.5f);

    private Unit_LibraryGhost_Laser Laser;

    protected override void Awake()
    {
        base.Awake();
        Laser = GetComponent<Unit_LibraryGhost_Laser>();

        // Starts the attack timer at a random Ratio between 0 and 0.7, so ghosts spawned together
        // do not fire in step.
        tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.7f);
    }
    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Scales timer progress by bonus attack speed as a percentage; for example, a bonus of 50
        // gives (100 + 50) / 100 = 1.5, so the timer fills 1.5 times faster.
        float multiply = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * multiply);

        //Analyse
        Vector2 vectorToTarget = (Vector2)Avatar.CurrentLookingPosition - Laser.GetFirePos();
        // Measured from the laser's fire position rather than the transform, so the range check
        // matches where the beam starts.
        if (randomPatrol)
        {
            if (randomPatrolTimer.Update(Time.deltaTime))
            {
                EndRandomPatrol();
            }
        }
        else
        {
            if (vectorToTarget.magnitude > tryAttackRange)
            {
                if(IsPathAvailable)
                {
                    Vector2 direction = CurrentPathNode - transform.position;
                    // A node closer than 0.5 units counts as reached; that frame only advances to
                    // the next node and issues no Move.
                    if (direction.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(direction);
                    }
                }
                else
                {
                    Avatar.Move(vectorToTarget);
                }
            }
            else if(randomPatrolStartTimer.Update(Time.deltaTime))
            {
                // Reached only when in range and the patrol-start timer reports done; the Stop in
                // the attack step below runs in this same frame.
                Avatar.Move(UnityEngine.Random.insideUnitCircle);
                randomPatrol = true;
            }
            else
            {
                Avatar.Stop();
            }
        }

        //Action
        if (vectorToTarget.magnitude <= tryAttackRange)
        {
            EndRandomPatrol();
            Avatar.Stop();

            // Updating by zero adds no time, so it only tests the time already added by AddTimer
            // above; after firing, the next wait starts from a random Ratio of 0 to 0.3.
            if (tryAttackTimer.Update(0))
            {
                tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
                Laser.Attack();
            }
        }
    }
    private void EndRandomPatrol()
    {
        Avatar.Stop();

        //여기서 안멈추면 멈추는데 시간이 조금 걸려서 방향 적용이 늦어지기 때문에 멈추는 함수를 넣는것

        randomPatrol = false;
        // Gives both patrol timers random head starts, so the next patrol begins and ends at
        // uneven intervals.
        randomPatrolStartTimer.Ratio = UnityEngine.Random.Range(0f, 0.5f);
        randomPatrolTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
    }
}
