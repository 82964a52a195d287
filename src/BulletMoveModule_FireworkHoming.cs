/*
 * Moves a bullet that launches along its aim and then bends its velocity toward a target, leaving
 * a trail of pooled effects. SetMotionData sets the speed, the starting velocity, the saved body
 * scale and an optional decoy point. OnMove steers toward the decoy until fakeTargetHomingTimer
 * ends and toward the homing target after that, then casts and steps. Bounce mirrors velocity off
 * a wall. All of these share moveVelocity, moveAngle and finalSpeed, so SetMotionData must run
 * first.
 */
using UnityEngine;

public class BulletMoveModule_FireworkHoming : BulletMoveModule
{
    [Header("Moving")]
    public float speed = 15f;
    public float randomSpeedError;
    public float homingPower = 1f;
    public float startSpeedMultiplier = 1f;
    public float movementCollisionRadius = 0.33f;
    private float finalSpeed,
        moveAngle;
    private Vector3 moveVelocity;
    private Vector3 savedScale = Vector3.one;

    [Header("Homing")] public Timer fakeTargetHomingTimer = new Timer(0.3f);
    public float fakeTargetHomingTimerError = 0.1f;

    [Header("DestroyInArrive")] public bool destroyInArrive;

    [Header("Rotate Body")] public bool lookAtDirection;

    [Header("Body Flip")] public bool enableBodyFlip;
    public float fakeTargetAngleError;
    public float fakeTargetDistance = 3f;
    public float fakeTargetAngle = 60f;
    public bool ignoreHomingScaleBySpeed;
    private bool fakeTargetHoming = true;
    private Vector3 fakeTargetPos;


    [Header("Tail Fx")] public GameObject[] tailFxPrefabs = new GameObject[0];
    public Timer tailFxTimer = new Timer(0.1f);
    public float tailFxErrorRadius;
    private int currentTailFxIdx;

    public override int OnMove(RaycastHit2D[] hits)
    {
        var count = 0;
        // With ignoreHomingScaleBySpeed set, steering runs even while CanMove is false, so the
        // heading can keep turning while the bullet stands still.
        if (ignoreHomingScaleBySpeed || CanMove)
            if (Bullet.isHomingTargetEnabled && Bullet.homingPower > 0)
            {
                EndPosition = Bullet.HomingTargetPos;

                var distVector = Bullet.HomingTargetPos - transform.position;
                // While the decoy phase lasts, distVector points at fakeTargetPos instead of the
                // real target. Once the timer reports done, the phase stays off until
                // SetMotionData or TurnOnFakeTarget turns it on again.
                if (fakeTargetHoming)
                {
                    if (fakeTargetHomingTimer.Update(Time.deltaTime)) fakeTargetHoming = false;
                    else distVector = fakeTargetPos - transform.position;
                }

                // Velocity is pulled toward finalSpeed along the target direction, scaled by both
                // the bullet's and this module's homing power. Example: finalSpeed 15, velocity
                // (15,0), target straight up, both powers 1 and deltaTime 0.02 give a wanted
                // change of (-15,15), so velocity becomes (14.7,0.3) this frame and keeps bending
                // up on later frames.
                var needVelocityChanges =
                    (distVector.normalized * finalSpeed - moveVelocity) * Bullet.homingPower;
                moveVelocity += needVelocityChanges * Time.deltaTime * homingPower;

                moveAngle = BratavexUtility.GetAngleFromVector(moveVelocity);
                CurMovingDirection = moveVelocity.normalized;
                if (lookAtDirection)
                    Bullet.TopdownActor.body.eulerAngles =
                        new Vector3(0, 0, moveAngle);
                if (enableBodyFlip)
                {
                    // Scale is rebuilt from savedScale instead of flipping the current scale, so
                    // repeated calls never toggle it. Mathf.Sign returns 1 for zero, so a purely
                    // vertical velocity keeps the saved facing.
                    var flipScale = savedScale;
                    flipScale.x *= Mathf.Sign(moveVelocity.x);
                    Bullet.TopdownActor.body.localScale = flipScale;
                }
            }

        if (CanMove)
        {
            if (destroyInArrive)
            {
                // EndPosition is the live homing target while homing runs, and otherwise the end
                // passed to SetMotionData.
                if ((EndPosition - transform.position).magnitude < 0.25f)
                    Bullet.DestroySelf(false);
            }

            var moveDelta = Bullet.speedScale * Time.deltaTime * moveVelocity;
            var castDir = moveDelta.normalized;
            var castDist = moveDelta.magnitude;
            // The cast covers this frame's path from the current position before the move and
            // fills the caller's hits buffer with tile hits. The position advances whatever the
            // cast finds, and the count is returned for the caller to act on.
            count = Physics2D.CircleCastNonAlloc(Bullet.transform.position,
                movementCollisionRadius,
                castDir,
                hits,
                castDist,
                CombatManager.TileLayerMask);
            transform.position += moveDelta;
        }

        return count;
    }

    public override void ClientMove()
    {
        base.ClientMove();

        // Trail prefabs are used in order, one per timer tick, so with three prefabs the index
        // runs 0, 1, 2, 0. A null entry skips spawning but still uses its turn.
        if (tailFxPrefabs.Length > 0)
            if (tailFxTimer.Update(Time.deltaTime))
            {
                var prefab = tailFxPrefabs.SafeRandomAccess(currentTailFxIdx);
                if (prefab)
                {
                    var fxPos = transform.position;
                    if (tailFxErrorRadius > 0)
                        fxPos += (Vector3) Random.insideUnitCircle * tailFxErrorRadius;
                    var fx = SpriteFx.Pool.Spawn(prefab, fxPos);
                    fx.SetBodyYPos(Bullet.TopdownActor.YPos);
                    if (lookAtDirection)
                        fx.SetRotation(new Vector3(0, 0, moveAngle));
                    fx.SetTransparentOnMultiplayer(Bullet.isTransparentRenderMode, Bullet.ownerIndex);
                }

                currentTailFxIdx++;

                if (currentTailFxIdx >= tailFxPrefabs.Length) currentTailFxIdx = 0;
            }
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);

        // Drawn once per launch. For example, speed 15 with randomSpeedError 2 gives a value from
        // 13 to 17. Homing and Bounce both aim for this speed.
        finalSpeed = speed + Random.Range(-randomSpeedError, randomSpeedError);

        var rangeVector = end - begin;
        moveAngle = BratavexUtility.GetAngleFromVector(rangeVector);

        var initialDir = BratavexUtility.GetVector3FromAngle(moveAngle);
        moveVelocity = initialDir * finalSpeed * startSpeedMultiplier;

        EndPosition = end;

        savedScale = Bullet.TopdownActor.body.localScale;

        if (lookAtDirection)
            Bullet.TopdownActor.body.eulerAngles =
                new Vector3(0, 0, moveAngle);
        if (enableBodyFlip)
        {
            var flipScale = savedScale;
            flipScale.x *= Mathf.Sign(moveVelocity.x);
            Bullet.TopdownActor.body.localScale = flipScale;
        }

        // A decoy is placed only when the timer has a positive duration. The spread is halved
        // twice: fakeTargetAngle 60 with no error gives angle 30, then an offset within ±15
        // degrees of the launch heading, fakeTargetDistance units from begin.
        if (fakeTargetHomingTimer.time > 0)
        {
            var angle = (fakeTargetAngle + Random.Range(-fakeTargetAngleError, fakeTargetAngleError)) / 2f;
            fakeTargetPos = begin + BratavexUtility.GetVector3FromAngle(
                moveAngle + Random.Range(-angle / 2,
                    angle / 2)) * fakeTargetDistance;
            fakeTargetHoming = true;
            fakeTargetHomingTimer.SetTimer();
            fakeTargetHomingTimer.time += Random.Range(-fakeTargetHomingTimerError, fakeTargetHomingTimerError);
        }
        else
        {
            fakeTargetHoming = false;
        }

        CanMove = true;
        destroyTimer.SetTimer(0);
    }

    public void TurnOnFakeTarget(Vector3 pos)
    {
        fakeTargetHoming = true;
        fakeTargetHomingTimer.SetTimer();
        fakeTargetPos = pos;
    }

    public override void Bounce(RaycastHit2D hit)
    {
        base.Bounce(hit);

        // Velocity is mirrored about the wall normal as d − 2(d·n)n and reset to finalSpeed. For
        // example, d (1,0) against normal (−1,0) gives (−1,0).
        var velocityDirection = (Vector2) moveVelocity.normalized;
        var entryDot = Vector2.Dot(velocityDirection, hit.normal);

        if (entryDot >= 0f) return; //이미 법선벡터의 내적이 0보다 크다면 벽 안으로 발사체가 파고들어간 예외적인 경우임
                                    // ex. 등 뒤에서 발사체가 오면 벽 밖인데도 0 이상으로 계산됨
                                    // 이럴 때는 무시해야 벽에서 발사체가 이탈하는 현상을 막을 수 있음

        moveVelocity = (velocityDirection - 2 * Vector2.Dot(velocityDirection, hit.normal) * hit.normal) *
                       finalSpeed;
        //반사각을 계산하기 위해 처리함
        moveAngle = BratavexUtility.GetAngleFromVector(moveVelocity);

        if (lookAtDirection)
        {
            var rotationAngle = BratavexUtility.GetAngleFromVector(moveVelocity);
            Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, rotationAngle);
        }

        if (enableBodyFlip)
        {
            var flipScale = savedScale;
            flipScale.x *= Mathf.Sign(moveVelocity.x);
            Bullet.TopdownActor.body.localScale = flipScale;
        }
    }
}
