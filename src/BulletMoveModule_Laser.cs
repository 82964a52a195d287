/*
 * Runs a fixed laser beam that stays at its launch point. The server aims it by sending the angle
 * and then a resize to every client over RPCs, and each client casts a ray against the tile layer
 * and stretches the body sprite, box collider and end piece to the hit. With isDelayActivate,
 * collision turns on only after delayActivateTimer elapses in OnMove. Initialize must run before
 * the rest, since it finds the collider and the Head and End children.
 */
using Mirror;
using UnityEngine;

public class BulletMoveModule_Laser : BulletMoveModule
{
    [Header("Laser")] [SyncVar] public float maxLaserDistance = 99;
    public float minLaserDistance;
    public float headPartSize;
    public float endPartSize;

    [Header("Delay Activate")] public bool isDelayActivate;
    public Timer delayActivateTimer = new Timer(1);
    protected bool delayActivateChecker;

    private float defaultDelayActivateTime;
    public bool ignoreRayCast;
    private float bodyAngle;
    private BoxCollider2D boxCollider2D;
    private Transform headPart;
    private Transform endPart;
    private float height;
    private Vector3? aimedBodyPosition;

    /// <summary>
    /// Only acts on the server and mirrors the time to clients. SetMotionData resets the delay to
    /// the default, so this must be called after launch for its value to hold.
    /// </summary>
    public void SetDelayActiveTime(float time)
    {
        if (isServer)
        {
            delayActivateTimer.time = time;
            RpcSetDelayActivateTimer(time);
        }
    }

    [ClientRpc]
    public void RpcSetDelayActivateTimer(float time)
    {
        delayActivateTimer.time = time;
    }

    private void Awake()
    {
        height = Bullet.TopdownActor.body.localPosition.y;
    }

    public override void Initialize(Bullet bullet)
    {
        base.Initialize(bullet);
        boxCollider2D = bullet.attackingCollider as BoxCollider2D;
        if (!boxCollider2D) Debug.LogError("레이저는 무조건 박스 컬라이더 2D를 사용해야만 합니다.");

        headPart = bullet.TopdownActor.body.Find("Head");
        endPart = bullet.TopdownActor.body.Find("End");

        // Stored so each launch starts again from the configured delay instead of one set for an
        // earlier shot.
        defaultDelayActivateTime = delayActivateTimer.time;
    }

    public override int OnMove(RaycastHit2D[] hits)
    {
        // Clearing the flag means ActivateCollision is called once per launch, not on every later
        // tick.
        if (delayActivateChecker && delayActivateTimer.Update(Time.deltaTime))
        {
            delayActivateChecker = false;
            Bullet.ActivateCollision();
        }

        return 0;
    }

    public override void ClientMove()
    {
        base.ClientMove();
        SetLaserLength();
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);

        delayActivateTimer.time = defaultDelayActivateTime;
        delayActivateTimer.SetTimer();
        if (isDelayActivate) delayActivateChecker = true;

        transform.position = begin;
        // Body height is re-read each launch because RpcSetBodyAngle overwrites the body's local
        // position with it; a body still where the last aim left it carries that aim's offset, so
        // the height is kept then.
        if (Bullet.TopdownActor.body.localPosition != aimedBodyPosition)
            height = Bullet.TopdownActor.body.localPosition.y;
    }

    public override void OnSpawnFinalized()
    {
        RpcSetBodyAngle(BratavexUtility.GetAngle(EndPosition, BeginPosition));
        RpcSetLaserLength();
    }

    /// <summary>
    /// On the unreliable channel a lost resize is not resent, and the next call replaces it. The
    /// angle RPC has no channel set.
    /// </summary>
    public void SetLaserAngle(float angle, bool reliable)
    {
        RpcSetBodyAngle(angle);
        if (reliable)
            RpcSetLaserLength();
        else
            RpcSetLaserLengthUnreliable();
    }


    [ClientRpc]
    private void RpcSetLaserLength()
    {
        SetLaserLength();
    }

    [ClientRpc(channel = Channels.Unreliable)]
    private void RpcSetLaserLengthUnreliable()
    {
        SetLaserLength();
    }

    private void SetLaserLength()
    {
        float length;
        // The ray follows the body angle. Length is the distance to the first tile hit, or
        // maxLaserDistance with no hit or with ignoreRayCast, and is then raised to at least
        // minLaserDistance.
        if (!ignoreRayCast)
        {
            var endPos = transform.position +
                         BratavexUtility.GetVector3FromAngle(bodyAngle) * maxLaserDistance;
            var posDir = endPos - transform.position;
            var ray = Physics2D.Raycast(transform.position, posDir.normalized, maxLaserDistance,
                CombatManager.TileLayerMask);
            if (ray)
                length = ((Vector3) ray.point - transform.position).magnitude;
            else
                length = maxLaserDistance;
        }
        else
        {
            length = maxLaserDistance;
        }
        
        if (length < minLaserDistance) length = minLaserDistance;

        // Example: length 10 with headPartSize 1 and endPartSize 1 gives a sprite 8 tall, a
        // collider 10 tall with offset 5 (so it spans its local y from 0 to 10), and the end piece
        // at y 8.
        var bodySize = Bullet.TopdownActor.bodyRenderer.size;
        bodySize.y = length - headPartSize - endPartSize;
        Bullet.TopdownActor.bodyRenderer.size = bodySize;

        var boxCollider2DSize = boxCollider2D.size;
        boxCollider2DSize.y = length;
        boxCollider2D.size = boxCollider2DSize;

        var boxCollider2DOffset = boxCollider2D.offset;
        boxCollider2DOffset.y = length * 0.5f;
        boxCollider2D.offset = boxCollider2DOffset;

        if (endPart != null)
            endPart.localPosition = new Vector3(0, length - headPartSize - endPartSize, 0);
    }

    /// <summary>
    ///     발사체 회전을 하고,
    ///     동시에 해당 방향으로 레이저가 보호할 수 있도록 Body의 로컬 위치를 이동시킴
    /// </summary>
    [ClientRpc]
    private void RpcSetBodyAngle(float angle)
    {
        // The body is pushed headPartSize along the aim and raised by height, and the head piece
        // is placed headPartSize down in body space. The collider is rotated on its own transform,
        // because it may not follow the body.
        bodyAngle = angle;
        var dir = BratavexUtility.GetVector3FromAngle(angle);
        aimedBodyPosition = dir * headPartSize + Vector3.up * height;
        Bullet.TopdownActor.body.localPosition = aimedBodyPosition.Value;
        Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, angle);

        if (headPart)
            headPart.localPosition = Vector3.down * headPartSize;

        boxCollider2D.transform.eulerAngles = new Vector3(0, 0, angle);

        CurMovingDirection = BratavexUtility.GetVector3FromAngle(angle);
    }

    public float GetBodyAngle()
    {
        return bodyAngle;
    }
}
