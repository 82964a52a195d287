/*
 * Moves a bullet in a straight line from begin to end while its drawn height follows a parabola,
 * all inside ClientMove. SetMotionData derives the flight time and ground velocity. Each frame the
 * elapsed fraction t sets the height, and only the server instance moves the transform. Tail
 * effects are spawned from the prefab list in turn.
 */
using UnityEngine;

public class BulletMoveModule_Parabola : BulletMoveModule
{
    [Header("Moving")]
    private Vector3 moveVelocity;

    [Header("Parabola")]
    public float currentY;
    public float parabolaHeight = 10f;
    private float parabolaTime;
    private float parabolaTimer;
    public bool overrideParabolaTime;
    public float overrideParabolaTimeValue;

    [Header("Tail Fx")]
    public GameObject[] tailFxPrefabs = new GameObject[0];
    public Timer tailFxTimer = new(0.1f);
    public float tailFxErrorRadius;
    private int currentTailFxIdx;

    public override int OnMove(RaycastHit2D[] hits)
    {
        return 0;
    }

    public override void ClientMove()
    {
        base.ClientMove();

        if (tailFxPrefabs.Length != 0 && tailFxTimer.Update(Time.deltaTime))
        {
            // Null slots are skipped but still advance the index below, so the cycle order is
            // kept.
            if (tailFxPrefabs[currentTailFxIdx])
            {
                Vector3 center = transform.position + Vector3.up * 1e-4f;
                if (tailFxErrorRadius > 0f) center += (Vector3) Random.insideUnitCircle * tailFxErrorRadius;
                var fx = SpriteFx.Pool.Spawn(tailFxPrefabs[currentTailFxIdx], center, null);

                if (Bullet.TopdownActor)
                {
                    fx.SetBodyYPos(Bullet.TopdownActor.CenterYPos);
                }
                fx.SetTransparentOnMultiplayer(Bullet.isTransparentRenderMode, Bullet.ownerIndex);
            }

            if (++currentTailFxIdx >= tailFxPrefabs.Length)
            {
                currentTailFxIdx = 0;
            }
        }

        parabolaTimer += Time.deltaTime;
        float t = parabolaTimer / parabolaTime;
        t = Mathf.Clamp01(t);
        var a = Bullet.height;
        // Adds 4h·t(1−t) above the base height, which is zero at t=0 and t=1 and peaks at h when
        // t=0.5; with h=10 and t=0.5 this is +20−10=+10.
        currentY = a + 4f * parabolaHeight * t - 4f * parabolaHeight * t * t;

        if (isServer)
        {
            if (parabolaTimer < parabolaTime)
            {
                transform.position += moveVelocity * Time.deltaTime;
            }
            else
            {
                // Once time is up the position is pinned to the end point, so summed frame steps
                // cannot overshoot it.
                transform.position = EndPosition;
            }
        }

        if (Bullet.TopdownActor)
        {
            Bullet.TopdownActor.YPos = currentY;
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        currentY = Bullet.height;
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);
        parabolaTime = destroyTimer.time;
        if (overrideParabolaTime)
        {
            parabolaTime = overrideParabolaTimeValue;
        }
        // Speed is distance over flight time, so the bullet reaches the end as the arc lands; a
        // 6-unit trip over 2 seconds moves at 3 units per second.
        float speed = (EndPosition - BeginPosition).magnitude / parabolaTime;
        moveVelocity = ((EndPosition - BeginPosition).normalized) * speed;
        CanMove = true;
        parabolaTimer = 0f;
        // destroyTimer's length has already been read above before it is reset here.
        destroyTimer.SetTimer(0f);
    }

    public override bool Weaved()
    {
        return true;
    }
}
