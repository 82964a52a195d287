/*
 * Drops a mine that drifts while landing, waits, then crawls toward the bullet's homing target,
 * either along a path from its Seeker or by accelerating straight at it. It explodes or stops when
 * a hostile creature comes within checkRange. movementPhase and velocity are SyncVars, so clients
 * drive the move effect and sprite flip in ClientMove from server state. OnMove advances the
 * phase, moves the transform directly, scans creatures, and returns no hits. CalculatePath and
 * OnPathComplete maintain calculatedPath and currentPathNodeIdx.
 */
using Mirror;
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

public class BulletMoveModule_CrossbowMineHoming : BulletMoveModule
{
    [Header("Move")]
    [SyncVar]
    public int movementPhase = 0;

    [SyncVar]
    public Vector2 velocity = Vector2.zero;

    private Timer phase0Timer = new Timer(0.6f);

    public float moveSpeed = 8f;
    public float stopSpeed = 0.5f;

    public GameObject moveFxPrefab;
    public Timer moveFxTimer = new Timer(0.2f);

    /// <summary>
    /// Explosion destroys the bullet on detection. Stop only lets it slow to rest.
    /// </summary>
    public enum ECheckRangeType
    {
        Explosion,
        Stop
    }

    [Header("Explosion Check")]
    public ECheckRangeType checkRangeType;
    public float checkRange = 2f;
    private Timer checkTimer = new Timer(0.2f);

    public Animator2D_SpriteRenderer animator;

    private long hostileLayers;

    /// <summary>
    /// Set once a hostile creature is detected. After that the scan stops and every steering branch
    /// only decelerates.
    /// </summary>
    private bool isChecked;

    [Header("Pathfinding")]
    public Seeker seeker;

    private bool canUsePathfindingFeature = false;

    public Timer repathTimer = new Timer(1.25f);

    /// <summary>
    /// True only while the current path ended near its destination and still has nodes left. It is
    /// cleared when a new request starts, so the mine slows while a path is pending.
    /// </summary>
    private bool isPathfindingCalculated = false;

    private int currentPathNodeIdx = 0;

    private Vector3 pathDestination;

    public bool IsPathAvailable => isPathfindingCalculated && calculatedPath != null && calculatedPath.vectorPath.Count > 0;

    private Path calculatedPath;

    public Vector3 CurrentPathNode => calculatedPath.vectorPath[currentPathNodeIdx];

    private void Start()
    {
        if (animator)
        {
            animator.SetTransition(new List<FSMTransitionMetadata>
            {
                new("IDLE","GROUND",new FSMTransitionCriteria(()=>TopdownRigidbody.IsGrounded), false),

                new("GROUND","GROUND_STOP", new FSMTransitionCriteria(()=>true), true),

                new("GROUND_STOP", "GROUND_LOOP", new FSMTransitionCriteria(()=> velocity.magnitude > 0.1f), false),
                new("GROUND_LOOP", "GROUND_STOP", new FSMTransitionCriteria(()=> velocity.magnitude < 0.1f), false)
            });
        }

        if (seeker)
        {
            // Pathfinding is enabled only when a Seeker is assigned. Without one, the straight
            // acceleration branch is used.
            canUsePathfindingFeature = true;
        }
    }

    public override void ClientMove()
    {
        base.ClientMove();
        // Effects and flipping only happen above 0.1 speed, the same threshold the animator uses
        // between GROUND_STOP and GROUND_LOOP.
        if(velocity.magnitude > 0.1f)
        {
            if (movementPhase == 1)
            {
                if (moveFxPrefab != null && moveFxTimer.Update(Time.deltaTime))
                {
                    if (moveFxPrefab)
                    {
                        SpriteFx.Pool.Spawn(moveFxPrefab, transform.position); 
                    }
                }
            }
            if (animator)
            {
                animator.spriteRenderer.flipX = velocity.x < 0f;
            }
        }
    }

    public override int OnMove(RaycastHit2D[] hits)
    {
        if (CanMove)
        {
            if(canUsePathfindingFeature)
            {
                repathTimer.AddTimer(Time.deltaTime);
                if(Bullet.HomingTarget)
                {
                    // A path is requested every frame the target exists, but CalculatePath only
                    // issues one when repathTimer, fed above, reports it is due.
                    CalculatePath(Bullet.HomingTarget.transform.position);
                }
            }

            if (movementPhase == 0)
            {
                // The launch drift of up to 0.5 fades within a second. phase0Timer only counts
                // while grounded, so crawling starts after 0.6 seconds of ground time.
                velocity = Vector2.MoveTowards(velocity, Vector2.zero, 0.5f * Time.deltaTime);

                if (TopdownRigidbody.IsGrounded)
                {
                    if (phase0Timer.Update(Time.deltaTime))
                    {
                        movementPhase = 1;
                    }
                }
            }
            else if (movementPhase == 1)
            {
                if (Bullet.isHomingTargetEnabled)
                {
                    if (canUsePathfindingFeature) // 길찾기가 가능할때
                    {
                        if (IsPathAvailable) // 길을 찾아냈을때
                        {
                            if (!isChecked)
                            {
                                var delta = (Vector2)(CurrentPathNode - transform.position);
                                // Nodes within 0.5 units count as reached, and the next frame
                                // steers at the following node.
                                if (delta.magnitude < 0.5f)
                                {
                                    MoveNextPathNode();
                                }
                                else
                                {
                                    velocity = delta.normalized * moveSpeed;
                                }
                            }
                            else
                            {
                                velocity = Vector2.MoveTowards(velocity, Vector2.zero, stopSpeed * Time.deltaTime);
                            }
                        }
                        else
                        {
                            velocity = Vector2.MoveTowards(velocity, Vector2.zero, stopSpeed * Time.deltaTime);
                        }
                    }
                    else
                    {
                        if (Bullet.HomingTarget && !isChecked)
                        {
                            var delta = (Vector2)(Bullet.HomingTarget.transform.position - transform.position);

                            // Without pathfinding, moveSpeed is an acceleration per second toward
                            // the target, so speed is not held to moveSpeed.
                            velocity = velocity + delta.normalized * moveSpeed * Time.deltaTime;
                        }
                        else
                        {
                            velocity = Vector2.MoveTowards(velocity, Vector2.zero, stopSpeed * Time.deltaTime);
                        }
                    }
                }
            }

            transform.position += (Vector3)velocity * Time.deltaTime;
            if (!isChecked
                && checkTimer.Update(Time.deltaTime))
            {
                var thisOwner = Bullet.NetworkOwner;
                foreach (var avatar in CombatManager.Instance.AllCreatures)
                {
                    if (avatar && !avatar.IsDead)
                    {
                        if (avatar.canBeTarget.IsFalse())
                        {
                            // Not Target
                            continue;
                        }
                        if (thisOwner != null)
                        {
                            if (avatar == thisOwner)
                            {
                                // Myself
                                continue;
                            }
                        }
                        if (avatar.TopdownActor.YPos > 5f)
                        {
                            // Too high Y Position
                            continue;
                        }
                        if (!avatar.gameObject.activeSelf)
                        {
                            // Disabled
                            continue;
                        }
                        if (!CombatManager.ContainsAttackableFaction(hostileLayers, avatar.faction))
                        {
                            // Non Hostile Faction
                            continue;
                        }
                        // Squared distances are compared, so checkRange 2 triggers within 2 units.
                        if ((transform.position - avatar.transform.position).sqrMagnitude < checkRange * checkRange)
                        {
                            isChecked = true;
                            break;
                        }
                    }
                }
            }

            if (isChecked && checkRangeType == ECheckRangeType.Explosion)
            {
                Bullet.DestroySelf(false);
            }

        }
        return 0;
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);

        CanMove = true;

        // Starts with a random drift of up to 0.5 and a vertical launch between 4 and 5.
        velocity = UnityEngine.Random.insideUnitCircle * 0.5f;

        var heightOffset = UnityEngine.Random.Range(0f, 1f);
        TopdownRigidbody.SetGravityVelocity(4f + heightOffset);

        hostileLayers = Bullet.NetworkOwner.GetHostileFactionLayers(EDamageFromType.None);
    }


    protected void CalculatePath(Vector3 destination)
    {
        if (seeker == null)
        {
            return;
        }

        // Time is added by AddTimer in OnMove, so zero is passed here to test the timer without
        // adding to it.
        if (repathTimer.Update(0.0f))
        {
            isPathfindingCalculated = false;
            pathDestination = destination;
            seeker.StartPath(transform.position, destination, OnPathComplete);
        }
    }

    public bool MoveNextPathNode()
    {
        if (isPathfindingCalculated)
        {
            currentPathNodeIdx++;
        }
        // Returns true once the index passes the last point, clearing the flag so steering only
        // decelerates until the next path.
        if (currentPathNodeIdx > calculatedPath.vectorPath.Count - 1)
        {
            isPathfindingCalculated = false;

            return true;
        }
        return false;
    }

    private void OnPathComplete(Path path)
    {
        if (calculatedPath != null)
        {
            // Each path from the Seeker is claimed by this object, and the previous one is
            // released before the new one is kept.
            calculatedPath.Release(this);
        }

        calculatedPath = path;
        calculatedPath.Claim(this);

        if (calculatedPath.vectorPath.Count > 1)
        {
            // Steering begins at index 1, skipping the first point, which lies near the start.
            currentPathNodeIdx = 1;
            var lastNodePos = calculatedPath.vectorPath[calculatedPath.vectorPath.Count - 1];
            var delta = lastNodePos - pathDestination;

            // The path is used only when its end is within about 0.82 units (0.6666 squared) of
            // the requested destination. A partial path leaves the flag false and the mine slows.
            if (delta.sqrMagnitude < 0.6666f)
            {
                isPathfindingCalculated = true;
            }
        }
        else
        {
            // A path with one point or none is never marked usable.
            currentPathNodeIdx = 0;
        }
    }
}
