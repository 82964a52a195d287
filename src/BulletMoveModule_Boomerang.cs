/*
 * Throws a bullet out along its aim, slows it to a stop, waits, then sends it back toward where it
 * was fired. movePhase drives OnMove: 0 decelerates (with optional homing), 1 waits on stopTimer,
 * and 2 accelerates back. Bounce sets 3, which no branch handles, so the reflected velocity is
 * kept. Each moving frame casts a circle against tiles over the step and returns the hit count.
 */
using System;
using UnityEngine;

public class BulletMoveModule_Boomerang : BulletMoveModule
{
    public float speed = 15f;
    private float curSpeed = 15f;

    [Header("Stop")]
    public bool useStopTime = true;
    public Timer stopTimer = new Timer(2f);
    [Header("Homing")]
    public float homingAngleSpeed = 400f;

    [Header("Rotate Body")]
    public bool lookAtDirection = false;

    [Header("Tail Fx")]
    public GameObject[] tailFxPrefabs = Array.Empty<GameObject>();

    public Timer tailFxTimer = new Timer(0.1f);

    /// <summary>
    /// Read only by OnMove and Bounce. SetMotionData resets it to 0 for each shot.
    /// </summary>
    int movePhase = 0;
    Vector3 moveVelocity;
    float moveAngle;

    public float tailFxErrorRadius = 0f;

    private int currentTailFxIdx = 0;

    public override int OnMove(RaycastHit2D[] hits)
    {
        int hitsLength = 0;
        if (CanMove)
        {
            // 발사
            if (movePhase == 0)
            {
                // Speed drops by speed per second, so the outward leg lasts one second. With speed
                // 15 it covers 15 × 1 / 2 = 7.5 units before speedScale. Homing only bends the
                // angle during this leg.
                curSpeed = Mathf.MoveTowards(curSpeed, 0f, speed * Time.deltaTime);

                if (Bullet.isHomingTargetEnabled && Bullet.homingPower > 0.0f)
                {
                    float targetAngle = BratavexUtility.GetAngleFromVector(Bullet.HomingTargetPos - transform.position);
                    moveAngle = Mathf.MoveTowardsAngle(moveAngle, targetAngle, homingAngleSpeed * Bullet.homingPower * Time.deltaTime);
                    CurMovingDirection = moveVelocity.normalized;
                    if (lookAtDirection)
                        Bullet.TopdownActor.body.eulerAngles = new Vector3(0f, 0f, moveAngle);
                }

                moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;

                // MoveTowards lands exactly on 0, so the phase switches on the frame the bullet
                // stops. The zero velocity left behind holds it still through phase 1.
                if(curSpeed <= float.Epsilon)
                {
                    movePhase = 1;
                }
            }
            // 멈춤
            else if (movePhase == 1)
            {
                bool stop = false;
                if (useStopTime)
                {
                    if (stopTimer.Update(Time.deltaTime))
                    {
                        stop = true;
                    }
                }
                else
                {
                    // Without a stop time the turnaround happens on the next frame.
                    stop = true;
                    
                }

                // 반전
                if (stop)
                {
                    movePhase = 2;
                    var delta = BeginPosition - transform.position;
                    // The return direction is fixed once here, toward BeginPosition as it is now.
                    // Phase 2 does not steer again.
                    moveAngle = BratavexUtility.GetAngleFromVector(delta);

                    CurMovingDirection = moveVelocity.normalized;
                    if (lookAtDirection)
                        Bullet.TopdownActor.body.eulerAngles = new Vector3(0f, 0f, moveAngle);
                }
            }
            // 돌아오는 중
            else if (movePhase == 2)
            {
                // Return speed climbs from 0 back to speed over one second, then holds.
                curSpeed = Mathf.MoveTowards(curSpeed, speed, speed * Time.deltaTime);
                moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
            }

            Vector3 movement = Bullet.speedScale * Time.deltaTime * moveVelocity;


            var dir = (Vector2)(movement.normalized);
            var distance = movement.magnitude;
            hitsLength = Physics2D.CircleCastNonAlloc(Bullet.transform.position, 0.33f, dir, hits, distance, CombatManager.TileLayerMask);


            transform.position += movement;
        }
        return hitsLength;
    }
    public override void ClientMove()
    {
        base.ClientMove();
        if (tailFxPrefabs.Length > 0)
        {
            if (tailFxTimer.Update(Time.deltaTime))
            {
                var curTailFxPrefab = tailFxPrefabs.SafeRandomAccess(currentTailFxIdx, ArrayExtensions.ERandomAccessType.Clamp);
                if (curTailFxPrefab)
                {
                    Vector3 t_Pos = transform.position;
                    if (tailFxErrorRadius > 0.0f)
                    {
                        t_Pos += (Vector3)UnityEngine.Random.insideUnitCircle * tailFxErrorRadius;
                    }
                    var fx = SpriteFx.Pool.Spawn(curTailFxPrefab, t_Pos);

                    fx.SetBodyYPos(Bullet.TopdownActor.YPos);

                    if (lookAtDirection)
                    {
                        fx.SetRotation(new Vector3(0, 0, moveAngle)); 
                    }
                    // The index only advances when a prefab was obtained, and it wraps to zero
                    // after the last one.
                    currentTailFxIdx++;
                }

                if (currentTailFxIdx >= tailFxPrefabs.Length)
                {
                    currentTailFxIdx = 0;
                }
            }
        }
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);

        CanMove = true;
        // Ratio 0 restarts the stop wait for this shot.
        stopTimer.Ratio = 0f;

        movePhase = 0;

        Vector3 delta = end - begin;
        moveAngle = BratavexUtility.GetAngleFromVector(delta);

        curSpeed = speed;
        var vel = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
        moveVelocity = vel;
        EndPosition = begin + vel * delta.magnitude;
        if (lookAtDirection)
            Bullet.TopdownActor.body.eulerAngles = new Vector3(0f, 0f, moveAngle);
        destroyTimer.SetTimer(0.0f);
    }

    public override void Bounce(RaycastHit2D hit)
    {
        base.Bounce(hit);
        var dir = (Vector2)moveVelocity.normalized;
        if (Vector2.Dot(dir, hit.normal) >= 0f)
        {
            return;
        }
        // Reflects at full speed rather than curSpeed. Phase 3 then keeps this velocity for the
        // rest of the flight.
        moveVelocity = (dir - 2f * Vector2.Dot(dir, hit.normal) * hit.normal) * speed;
        moveAngle = BratavexUtility.GetAngleFromVector(moveVelocity);
        if(lookAtDirection)
        {
            var rotAngle = BratavexUtility.GetAngleFromVector(moveVelocity);
            Bullet.TopdownActor.body.eulerAngles = new Vector3(0f, 0f, rotAngle);
        }
        movePhase = 3;
    }
}
