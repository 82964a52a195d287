/*
 * Moves a lobbed shell. SetMotionData fixes a ground velocity that covers the launch-to-end
 * distance in moveTime and gives the shell's rigidbody an upward speed. OnMove then only steps the
 * position. ClientMove leaves a cycling trail of pooled effects, and Bounce mirrors the ground
 * velocity off a wall.
 */
using UnityEngine;

public class BulletMoveModule_Howitzer : BulletMoveModule
{
    [Header("Moving")] public float moveTime = 2.5f;

    private Vector3 moveVelocity;

    private Vector3 savedScale = Vector3.one;

    [Header("Body Flip")] public bool enableBodyFlip;

    [Header("Tail Fx")] public GameObject[] tailFxPrefabs = new GameObject[0];
    public Timer tailFxTimer = new Timer(0.1f);
    public float tailFxErrorRadius;
    private int currentTailFxIdx;

    public override int OnMove(RaycastHit2D[] hits)
    {
        if (CanMove)
        {
            var moveDelta = Bullet.speedScale * Time.deltaTime * moveVelocity;
            // No collision cast is made here, so OnMove always reports 0 hits.
            transform.position += moveDelta;
        }

        return 0;
    }

    public override void ClientMove()
    {
        base.ClientMove();

        if (tailFxPrefabs.Length > 0)
            if (tailFxTimer.Update(Time.deltaTime))
            {
                var prefab = tailFxPrefabs.SafeRandomAccess(currentTailFxIdx);
                if (prefab)
                {
                    var fxPos = transform.position + Vector3.up * 0.0001f;
                    if (tailFxErrorRadius > 0)
                        fxPos += (Vector3) Random.insideUnitCircle * tailFxErrorRadius;
                    var fx = SpriteFx.Pool.Spawn(prefab, fxPos);
                    fx.SetBodyYPos(Bullet.TopdownActor.YPos);
                    fx.SetTransparentOnMultiplayer(Bullet.isTransparentRenderMode, Bullet.ownerIndex);
                }

                currentTailFxIdx++;

                if (currentTailFxIdx >= tailFxPrefabs.Length) currentTailFxIdx = 0;
            }
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);

        // Example: an end 10 units from begin with moveTime 2.5 gives 4 units per second, reaching
        // the end after 2.5 seconds at speedScale 1.
        moveVelocity = (end - begin) / moveTime;

        // Vertical speed is (0.5·25·gravityScale·moveTime² − YPosition)/moveTime. With
        // gravityScale 1, moveTime 2.5 and YPosition 0, that is 31.25.
        TopdownRigidbody.SetGravityVelocity(
            (0.5f * 25 * TopdownRigidbody.gravityScale * moveTime * moveTime - TopdownRigidbody.YPosition) /
            moveTime);

        savedScale = Bullet.TopdownActor.body.localScale;
        if (enableBodyFlip)
        {
            var flipScale = savedScale;
            flipScale.x *= Mathf.Sign(moveVelocity.x);
            Bullet.TopdownActor.body.localScale = flipScale;
        }

        CanMove = true;
        destroyTimer.SetTimer(0);
    }


    public override void Bounce(RaycastHit2D hit)
    {
        base.Bounce(hit);

        // The mirrored direction is scaled by the old velocity's magnitude, so the shell keeps its
        // ground speed after a bounce.
        var velocityDirection = (Vector2) moveVelocity.normalized;
        var entryDot = Vector2.Dot(velocityDirection, hit.normal);

        if (entryDot >= 0f) return; //이미 법선벡터의 내적이 0보다 크다면 벽 안으로 발사체가 파고들어간 예외적인 경우임
                                    // ex. 등 뒤에서 발사체가 오면 벽 밖인데도 0 이상으로 계산됨
                                    // 이럴 때는 무시해야 벽에서 발사체가 이탈하는 현상을 막을 수 있음

        moveVelocity = (velocityDirection - 2 * Vector2.Dot(velocityDirection, hit.normal) * hit.normal) *
                       moveVelocity.magnitude;

        if (enableBodyFlip)
        {
            var flipScale = savedScale;
            flipScale.x *= Mathf.Sign(moveVelocity.x);
            Bullet.TopdownActor.body.localScale = flipScale;
        }
    }
}
