/*
 * Controls a grenade-throwing unit that has found an enemy. Each update it fills an attack timer
 * at a rate scaled by bonus attack speed and refreshes a cached line-of-sight flag every 0.166 s
 * with a tile raycast. With random patrol off, it stops and throws when the target is visible and
 * within tryAttackRange, and otherwise follows the path or walks straight at the target. With
 * random patrol on, it moves toward or attacks the target only when the attack timer's Check
 * passes. Between attacks it makes short random moves, which EndRandomPatrol stops.
 */
using Mirror;
using UnityEngine;

public class UnitAI_Grenadier : UnitAI_NewBasic
{
    [Header("Grenadier")]
    public float tryAttackRange = 6f;
    public Timer tryAttackTimer = new Timer(3f);
    bool canAttack = false;
    Timer raycastTimer = new(0.166f);
    Unit_Grenadier grenadier;

    [Header("랜덤 움직임")]
    public bool enabledRandomPatrol = false;
    public Timer randomPatrolStartTimer = new Timer(4f);
    public Timer randomPatrolTimer = new Timer(1.5f);
    /// <summary>
    /// When true, patrol mode needs the target within tryAttackRange before throwing and chases it
    /// otherwise. It also keeps a new patrol from starting while Check passes.
    /// </summary>
    public bool canMoveWhileAttack = false;
    bool randomPatrol = false;

    protected override void Awake()
    {
        base.Awake();
        grenadier = GetComponent<Unit_Grenadier>();
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }
    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Returning here skips AddTimer, so the attack timer does not fill while a throw is in
        // progress.
        if (grenadier.IsAttacking)
            return;

        // Bonus attack speed is a percentage. A bonus of 50 gives (100 + 50) / 100 = 1.5, so the
        // timer fills 1.5 times as fast. A bonus of 0 leaves it at real time.
        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);

        var vec = (Vector2)(CurrentTarget.transform.position - transform.position);

        // canAttack keeps the last result between raycasts. Any tile collider between the unit and
        // the target marks the throw as blocked.
        if (raycastTimer.Update(Time.deltaTime))
        {
            var raycast = Physics2D.Raycast(transform.position, vec.normalized, vec.magnitude, CombatManager.TileLayerMask);
            if (raycast)
            {
                canAttack = false;
            }
            else
            {
                canAttack = true;
            }
        }

        if (enabledRandomPatrol == false)
        {
            if (canAttack == true && vec.magnitude <= tryAttackRange) //공격
            {
                Avatar.Stop();

                // Update(0) adds no time itself; the timer only advances through the scaled
                // AddTimer above.
                if (tryAttackTimer.Update(0))
                {
                    tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                    grenadier.Attack();
                }
            }
            else
            {
                if (IsPathAvailable)
                {
                    var vec2 = (Vector2)(CurrentPathNode - transform.position);
                    // Within 0.5 units of the current node, the unit advances to the next node
                    // this update instead of moving.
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
            }
        }
        else //랜덤 움직임 있을 때
        {
            if (tryAttackTimer.Check())
            {
                // When canMoveWhileAttack is false, range is not tested here, so a clear line of
                // sight alone lets the unit throw from any distance.
                if (canAttack == false || (canMoveWhileAttack == true && vec.magnitude > tryAttackRange))
                {
                    if (randomPatrol)
                        EndRandomPatrol();

                    if (IsPathAvailable)
                    {
                        var vec2 = (Vector2)(CurrentPathNode - transform.position);

                        if (vec2.magnitude < 0.5f)
                            MoveNextPathNode();
                        else
                            Avatar.Move(vec2);
                    }
                    else
                        Avatar.Move(vec);
                }
                else if (canAttack == true && tryAttackTimer.Update(0))
                {
                    Avatar.Stop();
                    tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                    grenadier.Attack();
                }
            }

            // Patrol timing runs every update, whether or not Check passed above.
            if (randomPatrol == true)
            {
                if (randomPatrolTimer.Update(Time.deltaTime))
                {
                    EndRandomPatrol();
                }
            }
            else
            {
                if (canMoveWhileAttack == true && tryAttackTimer.Check() == true)
                {
                    return;
                }

                if (randomPatrolStartTimer.Update(Time.deltaTime))
                {
                    Avatar.Move(Random.insideUnitCircle);
                    randomPatrol = true;
                }
            }
        }
    }

    void EndRandomPatrol()
    {
        Avatar.Stop();
        randomPatrol = false;
        // Re-randomizing both Ratios makes the gaps between patrols and their lengths differ from
        // one patrol to the next.
        randomPatrolStartTimer.Ratio = Random.Range(0f, 0.5f);
        randomPatrolTimer.Ratio = Random.Range(0f, 0.3f);
    }
}
