/*
 * Runs a bomb demon that wanders in random bursts until it is damaged or a target comes within
 * trackingTargetDistance. From then on it chases the target. Server-side damage also switches the
 * unit out of wandering unless it is already exploding. While tracking, explodeTimer accumulates
 * and starts the explosion when it elapses.
 */
using UnityEngine;

public class UnitAI_BombDemon : UnitAI_NewBasic
{
    public Unit_BombDemon bombDemon;

    private bool trackingTarget = false;
    public float trackingTargetDistance = 5f;

    private Timer wanderTimer = new Timer(2);
    private bool isWandering = false;

    public Timer explodeTimer = new Timer(10);


    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, trackingTargetDistance);
    }

    protected override void Awake()
    {
        base.Awake();
        bombDemon = GetComponent<Unit_BombDemon>();

        // Any server-side damage switches the demon to tracking, even when the target is beyond
        // trackingTargetDistance.
        Avatar.OnDamagedServerside += OnDamaged;
    }

    protected override void Start()
    {
        base.Start();

        bombDemon.SetWandering(true);
    }

    private void OnDamaged(DamageInstance damage)
    {
        trackingTarget = true;

        if(!bombDemon.IsExploding)
        {
            bombDemon.SetWandering(false);
        }
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        Vector2 direction = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;

        if(!trackingTarget)
        {
            if (!isWandering)
            {
                if(wanderTimer.Update(Time.deltaTime))
                {
                    isWandering = true;

                    Vector2 randomDirection = UnityEngine.Random.insideUnitCircle;
                    Avatar.Move(randomDirection);
                    // Faces the unit by the sign of the wander direction's x component.
                    Avatar.TopdownRigidbody.Direction = randomDirection.x;

                    // wanderTimer alternates meanings: it is set to a walk length of 1.5 to 3 s
                    // here and a pause length of 2.5 to 3 s when the walk ends.
                    wanderTimer.time = UnityEngine.Random.Range(1.5f, 3f);
                }
            }
            else
            {
                if (wanderTimer.Update(Time.deltaTime))
                {
                    isWandering = false;

                    wanderTimer.time = UnityEngine.Random.Range(2.5f, 3f);
                    Avatar.Stop();
                }
            }

            // Once set, trackingTarget is never cleared in this class, so tracking lasts for the
            // rest of the unit's life.
            if(direction.magnitude < trackingTargetDistance)
            {
                trackingTarget = true;
                bombDemon.SetWandering(false);
                Avatar.Stop();
            }
        }
        else
        {
            Avatar.Move(direction.normalized);

            // Stops within 1 unit of the target; the earlier Move on the same frame is overridden
            // by this branch.
            if (direction.magnitude < 1)
            {
                Avatar.Stop();
            }
            else
            {
                Avatar.Move(direction.normalized);
            }

            if (!bombDemon.IsExploding)
            {
                // The fuse only advances while tracking and not already exploding, so StartExplode
                // is triggered once the 10 s have passed.
                if (explodeTimer.Update(Time.deltaTime))
                {
                    bombDemon.StartExplode();
                }
            }
        }
    }
}
