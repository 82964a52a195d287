/*
 * Runs a ranged golem that keeps its distance. It fires whenever the target is within
 * tryAttackMaxDistance and the attack interval completes, independent of how it is moving.
 * Movement is a small state machine built from isMovingInterval, isRunning and isRandomMove. When
 * far, it approaches; when too close, it makes a short random dash. At middle range it either
 * pauses or wanders. Every run ends in a 0.5 second pause. Each move sets
 * TopdownRigidbody.Direction from the x component of the move vector before calling Move.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnitAI_LibraryMissileGolem : UnitAI_NewBasic
{
    /// <summary>
    /// The interval only advances while the golem can move and the target is in range, because the
    /// &amp;&amp; conditions short-circuit before Update.
    /// </summary>
    public Timer attackIntervalTimer = new Timer(3f);

    public float tryAttackMinDistance = 2f;
    public float tryAttackMaxDistance = 6f;


    /// <summary>
    /// Base length for runs; each run scales it by a random factor, overwriting runningTimer's own
    /// interval.
    /// </summary>
    public float runningTime = 1.5f;
    private Timer runningTimer = new Timer(2f);

    private Timer movingIntervalTimer = new Timer(0.5f);

    /// <summary>
    /// isMovingInterval is a pause in which the golem stands still; isRunning is a timed move;
    /// isRandomMove means the run keeps its initial random direction instead of steering away from
    /// the target.
    /// </summary>
    private bool isMovingInterval = false;
    private bool isRunning = false;
    private bool isRandomMove = false;

    private Unit_LibraryMissileGolem golem;

    /// <summary>
    /// The unit component is fetched in Start, so golem is not set before Start runs.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        golem = GetComponent<Unit_LibraryMissileGolem>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // 타겟 분석
        Vector2 vectorToTarget = CurrentTarget.transform.position - transform.position;

        float multiply = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        if (Avatar.CanMove && vectorToTarget.magnitude <= tryAttackMaxDistance && attackIntervalTimer.Update(Time.deltaTime * multiply))
        {
            // Passes the x offset truncated to an int; for example, 3.7 becomes 3, and -0.4
            // becomes 0.
            golem.Attack((int)vectorToTarget.x);
        }

        // Being unable to move and being in a pause both hold the golem still; only the pause
        // timer advances here.
        if (!Avatar.CanMove || isMovingInterval)
        {
            Avatar.Stop();

            if (isMovingInterval)
            {
                if (movingIntervalTimer.Update(Time.deltaTime))
                {
                    isMovingInterval = false;
                }
            }
        }
        else if (isRunning)
        {
            // Only a run with isRandomMove false steers directly away from the target each frame.
            if (!isRandomMove)
            {
                Avatar.TopdownRigidbody.Direction = -vectorToTarget.x;
                Avatar.Move(-vectorToTarget);
            }

            // A finished run always leads into a pause rather than straight back to a new
            // decision.
            if (runningTimer.Update(Time.deltaTime))
            {
                isRunning = false;
                isMovingInterval = true;
            }
        }
        else
        {
            // The approach threshold is 6 × 0.75 = 4.5 units, so the golem stops closing in short
            // of its maximum attack range.
            if (vectorToTarget.magnitude > tryAttackMaxDistance * 0.75f)
            {
                if (IsPathAvailable)
                {
                    Vector2 direction = CurrentPathNode - transform.position;
                    if (direction.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.TopdownRigidbody.Direction = direction.x;
                        Avatar.Move(direction);
                    }
                }
                else
                {
                    Avatar.TopdownRigidbody.Direction = vectorToTarget.x;
                    Avatar.Move(vectorToTarget);
                }
            }
            else if (vectorToTarget.magnitude < tryAttackMinDistance)
            {
                // Under 2 units, it makes a short random dash lasting 1.5 × 0.25 to 1.5 × 0.5,
                // that is 0.375 to 0.75 seconds with the defaults.
                isRandomMove = true;
                isRunning = true;
                var randStopVector = UnityEngine.Random.insideUnitCircle;
                Avatar.TopdownRigidbody.Direction = randStopVector.x;
                Avatar.Move(randStopVector);

                runningTimer.time = runningTime * UnityEngine.Random.Range(0.25f, 0.5f);
                runningTimer.Ratio = 0f;
            }
            else
            {
                // Between 2 and 4.5 units, it pauses with a 75% chance each decision, and
                // otherwise wanders for 1.125 to 1.5 seconds.
                bool stop = UnityEngine.Random.Range(0f, 1f) > 0.25f;
                if (stop)
                {
                    isMovingInterval = true;
                    movingIntervalTimer.SetTimer(0f);
                    Avatar.Stop();
                }
                else
                {
                    var randStopVector = UnityEngine.Random.insideUnitCircle;
                    Avatar.TopdownRigidbody.Direction = randStopVector.x;
                    Avatar.Move(randStopVector);
                    isRandomMove = true;
                    isRunning = true;
                    runningTimer.time = runningTime * UnityEngine.Random.Range(0.75f, 1f);
                    runningTimer.Ratio = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Stops so the golem does not keep its last velocity after losing the target.
    /// </summary>
    protected override void OnLostTarget()
    {
        base.OnLostTarget();
        Avatar.Stop();
    }
}
