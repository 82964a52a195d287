/*
 * Moves a bullet in bursts. It flies for movingTimer at a randomized speed, then brakes while
 * waitingTimer runs, then picks a new heading. This repeats until homingCount turns are taken,
 * after which it keeps flying. With homing on, a new heading aims at the target with random
 * angular error; otherwise it is fully random. Each frame the step is swept as a circle against
 * tiles and the hit count is returned.
 */
using UnityEngine;

public class BulletMoveModule_RabbitFanatic : BulletMoveModule
{
    [Header("Moving")]
    public float baseSpeed = 15f;
    private float finalSpeed;
    public float stopSpeed = 5f;
    public float randomSpeedError;
    private float moveAngle;
    public float randomErrorRangeRadius = 5f;
    public Timer waitingTimer = new(1f);
    public Timer movingTimer = new(1.5f);
    public float startMoveTimeRatio = 0.5f;
    private float movingDefaultTime;
    public float randomMovingTimeError = 0.25f;
    public int homingCount = 2;
    private int homingCounter;
    private Vector3 moveVelocity;

    [Header("Shoot Fx")]
    public GameObject shootFxPrefab;

    public override void Initialize(Bullet bullet)
    {
        base.Initialize(bullet);
        // The set burst length is saved once, so the random error added in SetMotionData does not
        // build up over reuse.
        movingDefaultTime = movingTimer.time;
    }

    public override int OnMove(RaycastHit2D[] hits)
    {
        if (!CanMove)
        {
            if (waitingTimer.Update(Time.deltaTime))
            {
                CanMove = true;

                if (Bullet.isHomingTargetEnabled && Bullet.homingPower > 0)
                {
                    Vector3 dir = Bullet.HomingTargetPos - transform.position;
                    // randomErrorRangeRadius is added as a random angular spread around the aim.
                    moveAngle = BratavexUtility.GetAngleFromVector(dir) + Random.Range(-randomErrorRangeRadius, randomErrorRangeRadius);
                }
                else
                {
                    moveAngle = Random.Range(0f, 360f);
                }

                moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * finalSpeed;
                Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, moveAngle);
                CurMovingDirection = moveVelocity.normalized;
                homingCounter++;
            }

            // The braking step scales with the current speed, so speed drops by a fixed fraction
            // each frame; stopSpeed 5 at 0.02 s per frame removes 10%. This also runs on the frame
            // a new velocity is chosen.
            moveVelocity = Vector3.MoveTowards(moveVelocity, Vector3.zero, moveVelocity.magnitude * stopSpeed * Time.deltaTime); 
        }
        else
        {
            // Once homingCounter reaches homingCount, the moving timer stops advancing, so CanMove
            // stays true and the last heading is kept.
            if (homingCounter < homingCount && movingTimer.Update(Time.deltaTime))
            {
                CanMove = false;
            }
        }

        Vector3 v = moveVelocity * Bullet.speedScale * Time.deltaTime;
        var dir2 = v.normalized;
        var dist = v.magnitude;
        // Casts a 0.33-radius circle along this frame's step against tiles only; the position then
        // advances by the full step whatever is hit.
        var count = Physics2D.CircleCastNonAlloc(Bullet.transform.position, 0.33f, dir2, hits, dist, CombatManager.TileLayerMask);
        Bullet.transform.position += moveVelocity * Bullet.speedScale * Time.deltaTime;
        return count;
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);
        finalSpeed = baseSpeed + Random.Range(-randomSpeedError, randomSpeedError);
        moveAngle = BratavexUtility.GetAngleFromVector(end - begin) + Random.Range(-randomErrorRangeRadius, randomErrorRangeRadius);
        moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * finalSpeed;
        Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, moveAngle);
        CanMove = true;
        waitingTimer.SetTimer(0f);
        movingTimer.SetTimer(0f);
        // Setting Ratio after the length makes the first burst start partway through; with a ratio
        // of 0.5, half a burst remains before the first stop.
        movingTimer.time = movingDefaultTime + Random.Range(-randomMovingTimeError, randomMovingTimeError);
        movingTimer.Ratio = startMoveTimeRatio;
        destroyTimer.SetTimer(0f);
        homingCounter = 0;
    }

    public void CreateShootFx()
    {
        if (shootFxPrefab)
        {
            Vector3 center = transform.position;
            var fx = SpriteFx.Pool.Spawn(shootFxPrefab, center, null);
            fx.SetBodyYPos(Bullet.TopdownActor.YPos);
            float angle = BratavexUtility.GetAngleFromVector(moveVelocity);
            fx.SetRotation(new Vector3(0, 0, angle));
        }
    }

    public override bool Weaved()
    {
        return true;
    }
}
