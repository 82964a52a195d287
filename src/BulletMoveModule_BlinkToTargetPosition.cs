/*
 * Places the bullet at the target point at once, keeping its own z. A positive maxDistance limits
 * how far from begin it may land.
 */
using UnityEngine;

public class BulletMoveModule_BlinkToTargetPosition : BulletMoveModule
{
    [Header("Max Distance")]
    public float maxDistance = 0f;

    public override EShapeOfAttack ShapeOfAttack => shape;

    public EShapeOfAttack shape = EShapeOfAttack.Point;

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);

        var tempVector = new Vector3(0, 0, transform.position.z);
        if (maxDistance <= 0f)
        {
            transform.position = end + tempVector;
            return;
        }

        var distance = end - begin;

        if (distance.magnitude < maxDistance)
        {
            transform.position = end + tempVector;
            return;
        }

        // Example: begin (0, 0), end (10, 0) and maxDistance 4 put it at (4, 0) in x and y.
        transform.position = begin + (distance.normalized * maxDistance) + tempVector;
    }
}
