/*
 * Each frame moves the bullet toward EndPosition by the remaining distance over arriveTime per
 * second, with minSpeed as a floor. A tile cast over the same step gives the returned hit count.
 */
using UnityEngine;

public class BulletMoveModule_FastMove : BulletMoveModule
{
    [Header("Speed")]
    public float arriveTime = 1f;
    public float minSpeed = 4f;

    public override int OnMove(RaycastHit2D[] hits)
    {
        Vector3 movement = EndPosition - transform.position;

        // Example: 8 units left, arriveTime 1 and a 0.02 s frame give max(0.16, 4 × 0.02) = 0.16.
        float delta = Mathf.Max(movement.magnitude / arriveTime * Time.deltaTime, Time.deltaTime * minSpeed);

        var dir = (Vector2)(movement.normalized);
        var distance = delta;
        int hitsLength = Physics2D.CircleCastNonAlloc(Bullet.transform.position, 0.33f, dir, hits, distance, CombatManager.TileLayerMask);



        transform.position = Vector3.MoveTowards(transform.position, EndPosition, delta);

        return hitsLength;
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);
    }
}
