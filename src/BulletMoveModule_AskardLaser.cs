/*
 * A laser variant whose synced isStart flag is true from launch, or turns true once the inherited
 * delay timer fires. OnMove casts nothing and always reports zero hits.
 */
using Mirror;
using UnityEngine;

public class BulletMoveModule_AskardLaser : BulletMoveModule_Laser
{
    [SyncVar] public bool isStart;
    public bool NetworkisStart { get => isStart; set => isStart = value; }
    public override int OnMove(RaycastHit2D[] hits) {
        if (delayActivateChecker && delayActivateTimer.Update(Time.deltaTime)) {
            NetworkisStart = true;
            delayActivateChecker = false;
        }

        return 0;
    }
    public override void SetMotionData(Vector3 begin, Vector3 end) {
        base.SetMotionData(begin, end);
        // Delayed lasers start false, and OnMove later raises the flag.
        if(isDelayActivate) {
            NetworkisStart = false;
        }
        else {
            NetworkisStart = true;
        }
    }
}
