/*
 * Moves a boomerang bullet through the phases kept in movePhase. It flies out slowing down and
 * optionally turning toward a homing target, pauses, heads back toward returnTarget or its launch
 * point, and finally invokes OnReturn and destroys the bullet. SetMotionData resets the phase,
 * heading and speed, so it must run before OnMove. Each moving frame ends with a tile-layer circle
 * cast over that frame's path and the step itself.
 */
using System;
using UnityEngine;

public class BulletMoveModule_LightningBoomerang : BulletMoveModule
{
    [Header("Speed")] public float startSpeed = 15;
    public float returnSpeed = 15;

    public float acceleration = 5;

    [Header("Stop")] public bool useStopTime = true;
    public Timer stopTimer = new Timer(2);

    [Header("Homing")] public float homingAngleSpeed = 400;

    [Header("Rotate Body")] public bool lookAtDirection;

    [Header("Return Target")] public Transform returnTarget;
    public Action<Bullet> OnReturn;

    [Header("Tail Fx")] public GameObject[] tailFxPrefabs = new GameObject[0];
    public Timer tailFxTimer = new Timer(0.1f);
    public float tailFxErrorRadius;
    private int currentTailFxIdx;

    private float currentSpeed = 15;
    private float moveAngle;
    private Vector3 moveVelocity;

    // 0 이동, 1 범위 최대 지점에서 잠깐 멈춤, 2 리턴 3 돌아온 후 사라짐
    private int movePhase;

    private void OnDestroy()
    {
        // Dropping the callback on destroy releases whatever it references.
        OnReturn = null;
    }

    public override int OnMove(RaycastHit2D[] hits)
    {
        var count = 0;
        if (CanMove)
        {
            //앞으로 가는 도중
            if (movePhase == 0)
            {
                // Speed falls by acceleration per second, so startSpeed 15 with acceleration 5
                // reaches zero after 3 seconds.
                currentSpeed = Mathf.MoveTowards(currentSpeed, 0, acceleration * Time.deltaTime);
                if (Bullet.isHomingTargetEnabled && Bullet.homingPower > 0)
                {
                    var posDir = Bullet.HomingTargetPos - transform.position;
                    var targetAngle = BratavexUtility.GetAngleFromVector(posDir);
                    // The heading turns at most homingAngleSpeed·homingPower degrees per second,
                    // for example 400 per second at power 1, taking the shorter way round.
                    moveAngle = Mathf.MoveTowardsAngle(moveAngle, targetAngle,
                        homingAngleSpeed * Bullet.homingPower * Time.deltaTime);

                    CurMovingDirection = moveVelocity.normalized;
                    if (lookAtDirection)
                        Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, moveAngle);
                }

                // On the frame speed reaches zero, velocity also becomes zero, so the bullet holds
                // still through the pause.
                moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * currentSpeed;

                //스피드가 0이 되면 잠시 멈춤
                if (currentSpeed <= float.Epsilon) movePhase = 1;
            }
            //잠깐 멈춤 단계
            else if (movePhase == 1)
            {
                var endStop = false;

                //잠깐 멈춤 시간이 끝나면 돌아가기 시작
                if (useStopTime)
                {
                    // Without useStopTime the pause lasts a single OnMove call.
                    if (stopTimer.Update(Time.deltaTime)) endStop = true;
                }
                else
                {
                    endStop = true;
                }

                if (endStop)
                {
                    //돌아가기 시작
                    movePhase = 2;
                    // The return heading is set once here and is not updated in phase 2, so a
                    // returnTarget that moves afterwards is not followed.
                    if (returnTarget)
                    {
                        var dir = returnTarget.transform.position - transform.position;
                        moveAngle = BratavexUtility.GetAngleFromVector(dir);
                    }
                    else
                    {
                        var dir = BeginPosition - transform.position;
                        moveAngle = BratavexUtility.GetAngleFromVector(dir);
                    }

                    CurMovingDirection = moveVelocity.normalized;
                    if (lookAtDirection)
                        Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, moveAngle);
                }
            }
            //돌아가는 중
            else if (movePhase == 2)
            {
                // Phase 2 starts at speed zero and builds toward returnSpeed at the same
                // acceleration.
                currentSpeed = Mathf.MoveTowards(currentSpeed, returnSpeed, acceleration * Time.deltaTime);

                // Arrival means a squared distance of at most 1.5, about 1.22 units. Only a
                // returnTarget can end the return this way.
                if (returnTarget)
                    if ((returnTarget.transform.position - transform.position).sqrMagnitude <= 1.5f)
                        movePhase = 3; //돌아오기 성공함

                moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * currentSpeed;
            }
            //끝났음
            else if (movePhase == 3)
            {
                // Phase 3 runs on the call after arrival and fires the callback before the bullet
                // is destroyed.
                OnReturn?.Invoke(Bullet);
                Bullet.Destroy();
            }

            var moveDelta = Bullet.speedScale * Time.deltaTime * moveVelocity;
            var castDir = moveDelta.normalized;
            var castDist = moveDelta.magnitude;
            // The radius is fixed at 0.33. The hit count goes back to the caller, and the step
            // happens whatever the cast finds.
            count = Physics2D.CircleCastNonAlloc(Bullet.transform.position,
                0.33f,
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

        // Prefabs are used in order with the index wrapping to 0. A null entry is skipped but
        // still uses its turn.
        if (tailFxPrefabs.Length > 0)
            if (tailFxTimer.Update(Time.deltaTime))
            {
                var prefab = tailFxPrefabs.SafeRandomAccess(currentTailFxIdx);
                if (prefab)
                {
                    var fxPos = transform.position;
                    if (tailFxErrorRadius > 0)
                        fxPos += (Vector3) UnityEngine.Random.insideUnitCircle * tailFxErrorRadius;
                    var fx = SpriteFx.Pool.Spawn(prefab, fxPos);
                    fx.SetBodyYPos(Bullet.TopdownActor.YPos);
                    if (lookAtDirection)
                        fx.SetRotation(new Vector3(0, 0, moveAngle));
                }

                currentTailFxIdx++;

                if (currentTailFxIdx >= tailFxPrefabs.Length) currentTailFxIdx = 0;
            }
    }


    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);

        CanMove = true;

        stopTimer.Ratio = 0;
        movePhase = 0;

        var rangeVector = end - begin;
        moveAngle = BratavexUtility.GetAngleFromVector(rangeVector);

        // Each launch restarts at startSpeed, and phase 0 then winds that speed down.
        currentSpeed = startSpeed;
        var initialDir = BratavexUtility.GetVector3FromAngle(moveAngle) * currentSpeed;
        moveVelocity = initialDir;

        EndPosition = begin + initialDir * rangeVector.magnitude;

        if (lookAtDirection)
            Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, moveAngle);

        destroyTimer.SetTimer(0);
    }
}
