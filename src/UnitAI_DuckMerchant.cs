/*
 * Controls a ranged unit that attacks when it has line of sight within tryAttackRange and
 * otherwise closes in along the path, wandering briefly at random while its attack timer refills.
 * Line of sight is rechecked on raycastTimer and cached in canAttack between checks. randomPatrol
 * marks a wander in progress; EndRandomPatrol stops it and re-rolls both patrol timers.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class UnitAI_DuckMerchant : UnitAI_NewBasic
{
    [Header("Duck Merchant")]
    public float tryAttackRange = 6;
    public Timer tryAttackTimer = new Timer(2.5f);
    Timer raycastTimer = new Timer(0.166f);

    [Header("랜덤 움직임")]
    public Timer randomPatrolStartTimer = new Timer(4f);
    public Timer randomPatrolTimer = new Timer(1.5f);
    
    
    Unit_DuckMerchant duckMerchant;
    bool canAttack;
    private bool randomPatrol;

    protected override void Awake()
    {
        base.Awake();
        duckMerchant = GetComponent<Unit_DuckMerchant>();
        tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.7f);

    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        // During an attack nothing else runs, so no timer advances until it ends.
        if (duckMerchant.IsAttacking) return;

        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);
        Vector2 toTargetDir = CurrentTarget.transform.position - transform.position;

        if (raycastTimer.Update(Time.deltaTime))
        {
            // Any tile between the unit and the target blocks the attack.
            if(Physics2D.Raycast(transform.position, toTargetDir.normalized, toTargetDir.magnitude, CombatManager.TileLayerMask))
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
            // When blocked or beyond 6 units, the unit ends any wander and walks toward the target
            // instead.
            if (!canAttack || toTargetDir.magnitude > tryAttackRange)
            {
                if(randomPatrol) EndRandomPatrol();
                if (IsPathAvailable)
                {
                    Vector2 movePos = (Vector2)(CurrentPathNode - transform.position);
                    if (movePos.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move((Vector2)movePos);
                    }
                }
                else
                {
                    Avatar.Move((Vector2)toTargetDir);
                }
            }
            else if (tryAttackTimer.Update(0))
            {
                Avatar.Stop();
                tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
                duckMerchant.Attack();
            }
        }

        if (randomPatrol)
        {
            if (randomPatrolTimer.Update(Time.deltaTime))
            {
                EndRandomPatrol();
            }
        }
        else
        {
            // No new wander starts while the attack is ready.
            if (tryAttackTimer.Check()) return;

            if (randomPatrolStartTimer.Update(Time.deltaTime))
            {
                // A random point inside the unit circle gives a random direction with a length
                // below 1 for the wander.
                Avatar.Move(UnityEngine.Random.insideUnitCircle);
                randomPatrol = true;
            }
        }
    }

    private void EndRandomPatrol()
    {
        Avatar.Stop();
        randomPatrol = false;
        randomPatrolStartTimer.Ratio = UnityEngine.Random.Range(0f, 0.5f);
        randomPatrolTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
    }
}
