/*
 * Drives a drone that wanders while no enemy is found and shoots once one is. In the peaceful
 * state it alternates short random moves with pauses, skipping any move whose first 1.25 units hit
 * a character-blocking collider. Once an enemy is found, it ends any patrol and fills the attack
 * timer at an attack-speed-scaled rate. It also refreshes line of sight and an on-pit flag on
 * their own timers. It then either paths toward the target or stops and attacks. The found-enemy
 * update does nothing while an attack is in progress.
 */
using Mirror;
using UnityEngine;

public class UnitAI_LibraryDrone : UnitAI_NewBasic
{
    [Header("랜덤 움직임")]
    public bool enabledRandomPatrol = false;

    public float tryAttackRange = 6f;
    public Timer tryAttackTimer = new Timer(2f);
    bool canAttack = false;
    Timer raycastTimer = new(0.166f);

    public Timer randomPatrolStartTimer = new Timer(2f);
    public Timer randomPatrolTimer = new Timer(1f);

    Timer pitCheckTimer = new(0.2f);


    bool randomPatrol = false;
    bool isOnPit = false;
    /// <summary>
    /// Two-slot buffer reused by RaycastNonAlloc, so the line-of-sight check allocates no array;
    /// only the hit count is read.
    /// </summary>
    RaycastHit2D[] hits = new RaycastHit2D[2];

    Unit_LibraryDrone drone;

    protected override void Awake()
    {
        base.Awake();
        drone = GetComponent<Unit_LibraryDrone>();
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_PeacefulState()
    {
        base.OnAIUpdate_PeacefulState();

        if (randomPatrol == true)
        {
            if (randomPatrolTimer.Update(Time.deltaTime))
            {
                EndRandomPatrol();
            }
        }
        else
        {
            if (randomPatrolStartTimer.Update(Time.deltaTime))
            {
                var move = Random.insideUnitCircle;
                if (Physics2D.Raycast(transform.position, move, 1.25f, CombatManager.BlockCharacterLayerMask))
                {
                    // Raising the start timer's Ratio to 0.9 and returning leaves the drone still,
                    // and it retries with a new direction on a later update.
                    randomPatrolStartTimer.Ratio = 0.9f;
                    return;
                }
                Avatar.Move(move);
                randomPatrol = true;
            }
        }
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if (drone.IsAttacking)
            return;

        // A patrol left running from the peaceful state is stopped before the chase takes over.
        if (randomPatrol == true)
        {
            EndRandomPatrol();
        }

        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);

        var vec = (Vector2)(CurrentTarget.transform.position - transform.position);

        if (raycastTimer.Update(Time.deltaTime))
        {
            var rayCount = Physics2D.RaycastNonAlloc(transform.position, vec.normalized, hits, vec.magnitude, CombatManager.TileLayerMask);
            if (rayCount > 0)
            {
                canAttack = false;
            }
            else
            {
                canAttack = true;
            }
        }

        if (pitCheckTimer.Update(Time.deltaTime))
        {
            // A zero-distance circle cast of radius 0.0625 acts as an overlap test at the drone's
            // own position against character-blocking colliders.
            var cast = Physics2D.CircleCast(transform.position, 0.0625f, Vector2.zero, 0, CombatManager.BlockCharacterLayerMask);
            if (cast)
            {
                isOnPit = true;
            }
            else
            {
                isOnPit = false;
            }
        }

        // While over such a collider, the drone keeps moving instead of stopping to fire, even
        // when the target is clear and in range.
        if (canAttack == false || vec.magnitude > tryAttackRange || isOnPit == true)
        {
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
        else if (canAttack == true)
        {
            Avatar.Stop();

            if (tryAttackTimer.Update(0))
            {
                tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                drone.StartAttack();
            }
        }
    }

    void EndRandomPatrol()
    {
        Avatar.Stop();
        randomPatrol = false;
        // Re-randomizing both Ratios varies the spacing and length of later patrols.
        randomPatrolStartTimer.Ratio = Random.Range(0f, 0.5f);
        randomPatrolTimer.Ratio = Random.Range(0f, 0.3f);
    }
}
