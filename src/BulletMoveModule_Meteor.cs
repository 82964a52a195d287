/*
 * Drops a bullet from its starting height to the ground, moving it in a straight line from the
 * begin point to the end point over fallingTimer, then destroys it on landing. SetMotionData
 * resets the fall and records the height, OnMove advances it each frame, and ClientMove emits tail
 * effects at a fixed interval.
 */
using UnityEngine;

public class BulletMoveModule_Meteor : BulletMoveModule
{
    [Header("Meteor Falling")]
    public Timer fallingTimer = new(1f);
    public EShapeOfAttack shape = EShapeOfAttack.Point;

    public override EShapeOfAttack ShapeOfAttack => shape;

    private float startingYPos;

    [Header("Meteor Tail Fx")]
    public GameObject tailFxPrefab;
    public Timer tailFxTimer = new(0.1f);

    public override int OnMove(RaycastHit2D[] hits)
    {
        if (fallingTimer.Update(Time.deltaTime))
        {
            // On the landing frame the bullet is snapped exactly to the end point at ground
            // height, so no partial step is left before destruction.
            Bullet.transform.position = EndPosition;
            Bullet.TopdownActor.YPos = 0f;
            Bullet.DestroySelf(false);
        }
        else
        {
            Bullet.transform.position = Vector3.Lerp(BeginPosition, EndPosition, fallingTimer.Ratio);
            Bullet.TopdownActor.YPos = Mathf.Lerp(startingYPos, 0f, fallingTimer.Ratio);
        }

        return 0;
    }

    public override void ClientMove()
    {
        base.ClientMove();

        if (tailFxPrefab && tailFxTimer.Update(Time.deltaTime))
        {
            Vector3 center = transform.position;
            var fx = SpriteFx.Pool.Spawn(tailFxPrefab, center + Vector3.up * 1e-4f, null);
            fx.SetBodyYPos(Bullet.TopdownActor.YPos);
            fx.Direction = Random.Range(0, 2) == 0 ? 1 : -1;
            fx.SetTransparentOnMultiplayer(Bullet.isTransparentRenderMode, Bullet.ownerIndex);
        }
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);
        fallingTimer.SetTimer(0f);
        Bullet.transform.position = begin;
        // The current height is captured here, so it must already be set when motion data is
        // applied.
        startingYPos = Bullet.TopdownActor.YPos;
    }

    public override bool Weaved()
    {
        return true;
    }
}
