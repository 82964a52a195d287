using UnityEngine;

/// <summary>
/// Flies in a straight line at a constant speed along the motion direction from the moment its
/// motion is set; it holds its place while CanMove is taken away.
/// </summary>
public class BulletMoveModule_UniformVector2 : BulletMoveModule
{
    [Header("Moving")]
    public float speed = 10f;

    [Header("Rotation")]
    public bool lookAtDirection = true;

    public override int OnMove(RaycastHit2D[] hits)
    {
        if (!CanMove) return 0;

        Vector2 movingVector = (Vector2)CurMovingDirection * speed * Bullet.speedScale * Time.deltaTime;
        Vector2 dir = movingVector.normalized;
        float dist = movingVector.magnitude;

        // Tiles along this frame's path are cast for from the old position.
        int hitCount = Physics2D.CircleCastNonAlloc(Bullet.transform.position, 0.33f, dir, hits, dist, CombatManager.TileLayerMask);

        transform.position += (Vector3)movingVector;
        return hitCount;
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);
        CanMove = true;

        if (lookAtDirection)
        {
            transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngleFromVector((Vector2)CurMovingDirection));
        }
    }
}
