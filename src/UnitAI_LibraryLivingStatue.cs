/*
 * Controls a living statue that stays idle until it first finds a target, then cycles through
 * rest, wind-up and attack. After each attack, the unit's onEndAttack event resets both timers, so
 * the statue rests for attackRestTimer and then waits out tryAttackTimer before it may attack
 * again. During the wait it holds still if it has a clear tile-layer line to the target, and paths
 * toward the target otherwise. When the wait is over, it enters the attack state only while it is
 * in range with a clear line. While the unit is in its attack-move, the AI simply steers it
 * straight at the target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnitAI_LibraryLivingStatue : UnitAI_NewBasic
{
    private Unit_LibraryLivingStatue statue;

    /// <summary>
    /// Cached result of the throttled tile raycast; false until the first cast.
    /// </summary>
    private bool canAttack;

    private Timer raycastTimer = new Timer(0.166f);
    public float tryAttackDistance = 4f;

    /// <summary>
    /// Both timers are advanced by hand with AddTimer and tested with Check, scaled by bonus attack
    /// speed.
    /// </summary>
    public Timer attackRestTimer = new Timer(1f, false, false);
    public Timer tryAttackTimer = new Timer(5f, false, false);

    protected override void Awake()
    {
        base.Awake();
        statue = GetComponent<Unit_LibraryLivingStatue>();
        // Unsubscribed in OnDestroy so the unit's event holds no reference to a destroyed AI.
        statue.onEndAttack += OnEndAttack;

        // A random starting Ratio from 0 to 1 staggers the first attack among statues.
        tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 1f);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        statue.onEndAttack -= OnEndAttack;
    }

    /// <summary>
    /// Zeroing both timers restarts the full rest then wind-up sequence after every attack.
    /// </summary>
    private void OnEndAttack()
    {
        tryAttackTimer.SetTimer(0);
        attackRestTimer.SetTimer(0);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // 타겟 분석
        Vector2 vectorToTarget = CurrentTarget.transform.position - transform.position;

        // During the attack-move, it steers directly at the target, ignoring paths, and stops
        // within 0.5 units; timers do not advance meanwhile.
        if (statue.IsAttackMove)
        {
            if (vectorToTarget.magnitude > 0.5f)
            {
                statue.Move(vectorToTarget);
            }
            else
            {
                statue.Stop();
            }
            return;
        }

        float multiply = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        
        if (attackRestTimer.Check())
        {
            if (raycastTimer.Update(Time.deltaTime))
            {
                // Checks only the tile layer, so pits do not block the line to the target.
                var hit = Physics2D.Raycast((Vector2)transform.position, vectorToTarget.normalized, vectorToTarget.magnitude, CombatManager.TileLayerMask);
                if (hit)
                {
                    canAttack = false;
                }
                else
                {
                    canAttack = true;
                }
            }


            // Because && binds tighter, this reads !canAttack || (ready && far); while the wind-up
            // is unfinished and the line is clear, the statue stops even when the target is far
            // away.
            if (!canAttack || tryAttackTimer.Check() && vectorToTarget.magnitude > tryAttackDistance)
            {
                if (IsPathAvailable)
                {
                    statue.SetAttackState(false);

                    Vector2 direction = CurrentPathNode - transform.position;
                    if (direction.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        statue.Move(direction);
                    }
                }
                else
                {
                    statue.Move(vectorToTarget);
                }
            }
            else
            {
                statue.Stop();
            }

            // Once the wind-up is done, the attack state is set each frame from range and line of
            // sight, so it turns off again if the target leaves or becomes blocked.
            if (tryAttackTimer.Check())
            {
                if (canAttack && vectorToTarget.magnitude <= tryAttackDistance)
                {
                    statue.SetAttackState(true);
                }
                else
                {
                    statue.SetAttackState(false);
                }
            }
            else
            {
                tryAttackTimer.AddTimer(Time.deltaTime * multiply);
            }
        }
        else
        {
            // In the rest phase, it stands still with the attack state forced off until the rest
            // timer is done.
            attackRestTimer.AddTimer(Time.deltaTime * multiply);

            statue.SetAttackState(false);
            statue.Stop();
        }
    }


    /// <summary>
    /// The statue only becomes active when it first sees a target.
    /// </summary>
    protected override void OnFoundTarget(bool exMark)
    {
        base.OnFoundTarget(exMark);
        statue.Activate();
    }

}
