/*
 * Lobs a mine toward a point on a gravity arc, lets it slide to rest, and destroys it when a
 * hostile creature comes close. SetMotionData sets launch height, horizontal velocity and the
 * owner's hostile factions. OnMove moves it through TopdownRigidbody, scans CombatManager's
 * creatures at intervals, and reports no hits.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletMoveModule_CrossbowMine : BulletMoveModule
{
    public float maxSpeed = 10f;
    public float heightError = 0f;
    public float speedError = 0f;
    public float speedBonus = 0f;

    private Vector2 velocity = Vector2.zero;

    public Animator2D_Basic animator;

    public float checkRange = 2f;
    private Timer checkTimer = new Timer(0.2f);

    private long hostileLayers;

    [Header("Check Enemy Criteria")]
    public bool nearEnemyCheckOnlyOnGround = true;

    private void Start()
    {
        if (animator)
        {
            animator.SetTransition(new List<FSMTransitionMetadata>
            {
                new("IDLE","GROUND",new FSMTransitionCriteria(()=>TopdownRigidbody ? TopdownRigidbody.IsGrounded : true), false),

                new("GROUND","GROUND_LOOP", new FSMTransitionCriteria(()=>true), true),
            });
        }
    }

    public override int OnMove(RaycastHit2D[] hits)
    {
        if (CanMove)
        {
            TopdownRigidbody.RequestMove(velocity * Time.deltaTime);
            if(TopdownRigidbody.IsGrounded)
            {
                // Once grounded, horizontal speed drains by 30 units per second, so a speed of 15
                // is gone half a second after landing.
                velocity = Vector3.MoveTowards(velocity, Vector3.zero, Time.deltaTime * 30f);
            }
            // Because of the &&, checkTimer only advances while checking is allowed. With
            // nearEnemyCheckOnlyOnGround the interval starts counting after landing.
            if (CheckNearEnemy() && checkTimer.Update(Time.deltaTime))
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
                        // Both sides are squared distances. The ground-only range is checkRange² ×
                        // 0.33, so with checkRange 2 a creature within about 1.15 units sets it
                        // off, versus 2 units otherwise. The first match ends the scan.
                        if ((transform.position - avatar.transform.position).sqrMagnitude < GetNearEnemyCheckRange())
                        {
                            // Destroy Object
                            Bullet.DestroySelf(false);
                            break;
                        }
                    }
                }
            }
        }
        return 0;
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);

        CanMove = true;

        var heightOffset = Random.Range(0f, heightError);
        // This local multiplier is 1, plus a random amount up to speedError, plus the speedBonus
        // field. With speedError 0.2 and the field at 0 it lies between 1 and 1.2.
        var speedBonus = (Random.Range(0f, speedError) + 1f) + this.speedBonus;

        var delta = end - begin;

        if (delta.magnitude > maxSpeed)
        {
            // Far targets get extra lift and a capped horizontal speed. With maxSpeed 10, distance
            // 14 and heightOffset 0, the vertical launch is 5 + 4 / 2 = 7 and the velocity length
            // is 15 × multiplier × gravityScale.
            TopdownRigidbody.SetGravityVelocityAndScale(5f + (delta.magnitude - maxSpeed) / 2f - heightOffset, 1f);
            velocity = 1.5f * maxSpeed * speedBonus * TopdownRigidbody.gravityScale * delta.normalized;
        }
        else
        {
            TopdownRigidbody.SetGravityVelocityAndScale(5f - heightOffset, 1f);
            // Closer targets scale velocity by the offset itself, so nearer points are thrown more
            // slowly.
            velocity = 1.5f * speedBonus * TopdownRigidbody.gravityScale * (end - begin);
        }

        hostileLayers = Bullet.NetworkOwner.GetHostileFactionLayers(EDamageFromType.None);
    }

    private bool CheckNearEnemy()
    {
        if (nearEnemyCheckOnlyOnGround)
            return TopdownRigidbody.IsGrounded;

        return true;
    }

    private float GetNearEnemyCheckRange()
    {
        if (nearEnemyCheckOnlyOnGround)
            return checkRange * checkRange * 0.33f;
        else
            return checkRange * checkRange;
    }
}
