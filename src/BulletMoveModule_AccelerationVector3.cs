/*
 * Moves an accelerating bullet that can home in on a target and bounce. OnMove eases speed toward
 * a per-launch maximum and turns moveAngle toward the homing target. It then rebuilds the velocity
 * from that angle, casts the step against tiles and moves. ClientMove eases the body height and
 * emits tail fx in rotation. SetMotionData randomizes speeds and angle per launch and enables
 * movement. Bounce reflects the velocity.
 */
using Mirror;
using UnityEngine;

public class BulletMoveModule_AccelerationVector3 : BulletMoveModule
{
    [Header("Moving")]
    public float startSpeed = 1f;
    float curSpeed;
    float curStartSpeed;
    public float maxSpeed = 15f;
    float curMaxSpeed;
    public float startSpeedError;
    public float maxSpeedError;

    [Header("Homing")]
    public float homingAngleSpeed = 200f;
    public float targetHeight = 0.33f;
    public float moveErrorAngle;
    [Header("Move Height")]
    public bool moveHeight;
    bool moveSpeedSet;
    float moveHeightSpeed;

    float moveAngle;
    Vector3 moveVelocity;
    public bool ignoreHomingScaleBySpeed;

    [Header("Tail Fx")]
    public GameObject[] tailFxPrefabs = new GameObject[0];
    public Timer tailFxTimer = new Timer(0.1f);
    public float tailFxErrorRadius;
    int currentTailFxIdx;


    [Header("Rotation")]
    public bool lookAtDirection = true;

    public override int OnMove(RaycastHit2D[] hits) {
        int hitCount = 0;

        if (CanMove) {
            //SPEED
            {
                // The rate is the start-to-max gap per second, so the ramp takes about one second.
                // Start 1 and max 15 give 14 per second.
                curSpeed = Mathf.MoveTowards(curSpeed, curMaxSpeed, Time.deltaTime * Mathf.Abs(curMaxSpeed - curStartSpeed));
            }

            //HOMING
            {
                if (Bullet.isHomingTargetEnabled && Bullet.homingPower > 0) {
                    float targetAngle = BratavexUtility.GetAngleFromVector(Bullet.HomingTargetPos - transform.position);
                    // This factor is 0 at launch and 1 at max speed, so homing turns slowly at
                    // first. With start 1, max 15 and speed 8, it is 0.5.
                    float idle = Mathf.Abs((curSpeed - curStartSpeed) / (curMaxSpeed - curStartSpeed));

                    if (ignoreHomingScaleBySpeed) {
                        idle = 1f;
                    }

                    moveAngle = Mathf.MoveTowardsAngle(moveAngle, targetAngle, homingAngleSpeed * Bullet.homingPower * idle * Time.deltaTime);
                    moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
                    CurMovingDirection = moveVelocity.normalized;

                    if(lookAtDirection)
                        RpcSetRotation(moveAngle);
                }
                // The velocity is rebuilt every frame even without homing, so speed changes and
                // the angle set by Bounce take effect.
                moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
            }

            Vector3 movingVector = Bullet.speedScale * Time.deltaTime * moveVelocity;
            Vector2 dir = movingVector.normalized;
            float dist = movingVector.magnitude;

            // The cast starts at the position before the step, uses a 0.33 radius over the step
            // length and checks only tiles. The caller gets the count.
            hitCount = Physics2D.CircleCastNonAlloc(Bullet.transform.position, 0.33f, dir, hits, dist, CombatManager.TileLayerMask);

            transform.position += movingVector;
        }

        return hitCount;
    }
    public override void ClientMove() {
        base.ClientMove();

        //HEIGHT
        {
            if (moveHeight) {
                if (moveSpeedSet == false) {
                    moveSpeedSet = true;
                    // Picks a vertical speed that would cover the starting height over the destroy
                    // time. It is computed once per launch; SetMotionData clears moveSpeedSet.
                    moveHeightSpeed = Mathf.Abs(Bullet.TopdownActor.YPos / destroyTimer.time);
                }

                if (Bullet.TopdownActor) {
                    // Vertical speed falls by its own size times deltaTime, so the climb or drop
                    // toward targetHeight slows as it goes.
                    moveHeightSpeed = Mathf.MoveTowards(moveHeightSpeed, 0, Time.deltaTime * Mathf.Abs(0 - moveHeightSpeed));
                    float targetHeight = Bullet.TopdownActor.YPos;
                    targetHeight = Mathf.MoveTowards(targetHeight, this.targetHeight, moveHeightSpeed * Time.deltaTime);
                    Bullet.TopdownActor.YPos = targetHeight;
                }
            }
        }

        //TAIL FX
        {
            if (tailFxPrefabs.Length > 0) {
                if (tailFxTimer.Update(Time.deltaTime)) {

                    // A null prefab spawns nothing but still advances the index. With three
                    // prefabs the order is 0, 1, 2, 0.
                    if (tailFxPrefabs[currentTailFxIdx]) {
                        Vector3 pos = transform.position;
                        if (tailFxErrorRadius > 0) {
                            pos += (Vector3)Random.insideUnitCircle * tailFxErrorRadius;
                        }

                        SpriteFx fx = SpriteFx.Pool.Spawn(tailFxPrefabs[currentTailFxIdx], pos, null);
                        fx.SetBodyYPos(Bullet.TopdownActor.YPos);
                        fx.SetRotation(new Vector3(0, 0, moveAngle));
                        fx.SetTransparentOnMultiplayer(Bullet.isTransparentRenderMode, Bullet.ownerIndex);
                    }

                    currentTailFxIdx++;
                    if (currentTailFxIdx >= tailFxPrefabs.Length) {
                        currentTailFxIdx = 0;
                    }
                }
            }
        }
    }
    public override void SetMotionData(Vector3 begin, Vector3 end) {
        base.SetMotionData(begin, end);

        CanMove = true;
        // The error is split evenly. A startSpeedError of 2 gives startSpeed plus or minus 1.
        curStartSpeed = curSpeed = startSpeed + Random.Range(-startSpeedError / 2, startSpeedError / 2);
        curMaxSpeed = maxSpeed + Random.Range(-maxSpeedError / 2, maxSpeedError / 2);
        moveAngle = BratavexUtility.GetAngleFromVector(end - begin) + Random.Range(-moveErrorAngle / 2, moveErrorAngle / 2);
        moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
        destroyTimer.SetTimer(0);
        moveSpeedSet = false;
    }
    /// <summary>
    /// This is sent every homing frame, so a lost update is replaced by the next one.
    /// </summary>
    [ClientRpc(channel = Channels.Unreliable)]
    public void RpcSetRotation(float angle) {
        if (Bullet.TopdownActor) {
            Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, angle);
        }
    }

    public override void OnSpawnFinalized() {
        base.OnSpawnFinalized();

        if (lookAtDirection) {
            if (moveHeight && Bullet.TopdownActor) {
                // With height movement, the facing follows the line from the current height at
                // launch to the predicted end point at targetHeight after destroyTimer.time.
                Vector3 beginPos = BeginPosition + new Vector3(0, Bullet.TopdownActor.YPos);
                Vector3 endPos = BeginPosition + moveVelocity * destroyTimer.time + new Vector3(0, targetHeight);
                RpcSetRotation(BratavexUtility.GetAngle(endPos, beginPos));
            }
            else {
                RpcSetRotation(moveAngle);
            }
        }
    }
    public override void Bounce(RaycastHit2D hit) {
        base.Bounce(hit);
        Vector2 direction = moveVelocity.normalized;

        // Only velocity heading into the surface is reflected. A bullet already moving away keeps
        // its course, so it isn't flipped back.
        if (Vector2.Dot(direction, hit.normal) < 0) {
            // Reflection v - 2(v·n)n; moveAngle follows the reflected velocity, so next frame's
            // recompute from moveAngle keeps the reflection.
            moveVelocity = (direction - 2 * (Vector2.Dot(direction, hit.normal)) * hit.normal) * curSpeed;
            moveAngle = BratavexUtility.GetAngleFromVector(moveVelocity);

            if (lookAtDirection) {
                float angle = BratavexUtility.GetAngleFromVector(moveVelocity);
                Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, angle);
            }
        }
    }
}
