/*
 * Moves a bullet straight along its launch angle at startSpeed. Once stopTimer fires, speed drops
 * to 0; once maxSpeedTimer fires, it jumps to maxSpeed. Both run from launch, so with the defaults
 * of 1.4 and 2 the bullet pauses between them. SetMotionData resets the timers, the one-shot
 * flags, the angle and the facing. Bounce reflects the angle. ClientMove emits tail fx while
 * movement is enabled.
 */
using Mirror;
using UnityEngine;

public class BulletMoveModule_AskardDarkness : BulletMoveModule
{
    [Header("Moving")]
    public float startSpeed = 1f;
    float curSpeed;
    public float maxSpeed = 15f;
    public Timer stopTimer = new Timer(1.4f);
    public Timer maxSpeedTimer = new Timer(2f);
    bool stopCheck = true;
    bool maxSpeedCheck = true;

    float moveAngle;
    Vector3 moveVelocity;


    [Header("Tail Fx")]
    public GameObject[] tailFxPrefabs = new GameObject[0];
    public Timer tailFxTimer = new Timer(0.1f);
    public float tailFxErrorRadius;
    int currentTailFxIdx;

    public override int OnMove(RaycastHit2D[] hits) {
        int hitCount = 0;

        if (CanMove) {
            // The velocity is rebuilt from moveAngle every frame, so the speed changes from the
            // timers and the angle set by Bounce apply.
            moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;

            Vector3 movingVector = Bullet.speedScale * Time.deltaTime * moveVelocity;
            Vector2 dir = movingVector.normalized;
            float dist = movingVector.magnitude;

            hitCount = Physics2D.CircleCastNonAlloc(Bullet.transform.position, 0.33f, dir, hits, dist, CombatManager.TileLayerMask);

            transform.position += movingVector;
        }

        // Both timers run even while movement is blocked. Each fires once per launch, and
        // SetMotionData resets the flags. If maxSpeedTimer fired first, the later stop would zero
        // the speed.
        if (stopCheck && stopTimer.Update(Time.deltaTime)) {
            curSpeed = 0;
            stopCheck = false;
        }

        if (maxSpeedCheck && maxSpeedTimer.Update(Time.deltaTime)) {
            curSpeed = maxSpeed;
            maxSpeedCheck = false;
        }

        return hitCount;
    }
    public override void ClientMove() {
        base.ClientMove();

        //TAIL FX
        {
            // Tail fx depend on CanMove, not on speed, so they continue during the zero-speed
            // pause.
            if(CanMove && tailFxPrefabs.Length > 0) {
                if (tailFxTimer.Update(Time.deltaTime)) {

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
        curSpeed = startSpeed;
        stopTimer.SetTimer(0);
        maxSpeedTimer.SetTimer(0);
        maxSpeedCheck = true;
        stopCheck = true;
        moveAngle = BratavexUtility.GetAngleFromVector(end - begin);
        moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
        // The facing is set directly on whichever side calls SetMotionData, not through an RPC.
        Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, moveAngle);
        destroyTimer.SetTimer(0);
    }
    public override void Bounce(RaycastHit2D hit) {
        base.Bounce(hit);
        Vector2 direction = moveVelocity.normalized;

        if (Vector2.Dot(direction, hit.normal) < 0) {
            // moveAngle becomes the reflected direction, so the next frame's rebuild keeps the
            // bullet on the reflection.
            moveVelocity = (direction - 2 * (Vector2.Dot(direction, hit.normal)) * hit.normal) * curSpeed;
            float angle = BratavexUtility.GetAngleFromVector(moveVelocity);
            moveAngle = angle;
            Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, angle);
        }
    }
}
