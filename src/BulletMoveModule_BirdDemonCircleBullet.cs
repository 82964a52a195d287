/*
 * Runs a bullet through a list of speed stages along its launch angle, then lets it home on a
 * target or fly straight. SetMotionData resets the stage state and aim. OnMove builds the velocity
 * each frame, casts against tiles, moves, and returns the hit count. ClientMove spawns tail
 * effects from that velocity, and Bounce reflects it.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class BulletMoveModule_BirdDemonCircleBullet : BulletMoveModule
{
    #region Foldout Data

    /// <summary>
    /// One speed stage. The speed is eased from the previous stage's targetSpeed, or startSpeed for
    /// the first stage, to this targetSpeed over dataLifeTime seconds.
    /// </summary>
    [Serializable]
    public struct CircleBulletData
    {
        public float targetSpeed;
        public float dataLifeTime;
    }

    #endregion

    [Header("Moving")]
    public float startSpeed = 1f;
    public float maxSpeed = 15f;

    [Header("Circle Bullet")]
    public List<CircleBulletData> circleBulletData = new List<CircleBulletData>();
    private bool circleBulletMoving = true;

    [Header("Homing")]
    public float homingAngleSpeed = 200f;

    private float curSpeed;

    [Header("Tail Fx")]
    public GameObject[] tailFxPrefabs = Array.Empty<GameObject>();

    public Timer tailFxTimer = new Timer(0.1f);

    [Header("Rotation")]
    public bool lookAtDirection = true;

    // Private
    private float moveAngle;
    private Vector3 moveVelocity;
    private int dataIndex;
    private float lifeTimer;

    public float tailFxErrorRadius = 0f;

    private int currentTailFxIdx = 0;

    public override int OnMove(RaycastHit2D[] hits)
    {
        int hitsLength = 0;
        if (CanMove)
        {
            // 유도 탄 경우
            if (!circleBulletMoving)
            {
                if (Bullet.isHomingTargetEnabled && Bullet.homingPower > 0.0f)
                {
                    float targetAngle = BratavexUtility.GetAngleFromVector(Bullet.HomingTargetPos - transform.position);
                    // Turns by at most homingAngleSpeed times homingPower degrees per second, for
                    // example 200 × 0.5 = 100. curSpeed is not touched and keeps whatever the last
                    // stage left.
                    moveAngle = Mathf.MoveTowardsAngle(moveAngle, targetAngle, homingAngleSpeed * Bullet.homingPower * Time.deltaTime);
                    moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
                    // Clients get the steered angle through an unreliable RPC on every homing
                    // frame, because it changes continuously.
                    if (lookAtDirection)
                        RpcSetRotation(moveAngle);
                }
                else
                {
                    moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
                }
            }
            // 원형 탄의 경우
            else
            {
                float curBeginSpeed = dataIndex > 0 ? circleBulletData[dataIndex - 1].targetSpeed : startSpeed;
                // Example: startSpeed 1, first stage targetSpeed 15 and dataLifeTime 2. At
                // lifeTimer 1 the speed is Lerp(1, 15, 0.5) = 8. The speed is sampled before
                // lifeTimer advances, so each stage starts exactly at its begin speed.
                curSpeed = Mathf.Lerp(curBeginSpeed, circleBulletData[dataIndex].targetSpeed, lifeTimer / circleBulletData[dataIndex].dataLifeTime);
                lifeTimer += Time.deltaTime;
                if(lifeTimer >= circleBulletData[dataIndex].dataLifeTime)
                {
                    lifeTimer = 0f;
                    // The timer restarts for the next stage. After the last stage the index goes
                    // back to 0 and curSpeed keeps the last sampled value for the homing phase.
                    dataIndex++;
                    if(dataIndex >= circleBulletData.Count)
                    {
                        circleBulletMoving = false;
                        dataIndex = 0;
                    }
                }
                moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
            }

            CurMovingDirection = moveVelocity.normalized;

            Vector3 movement = Bullet.speedScale * Time.deltaTime * moveVelocity;


            var dir = (Vector2)(movement.normalized);
            var distance = movement.magnitude;
            // The 0.33 radius circle is cast from the pre-step position over exactly the step
            // length, so only tiles crossed this frame are reported. The bullet moves anyway and
            // the caller reacts to the hits.
            hitsLength = Physics2D.CircleCastNonAlloc(Bullet.transform.position, 0.33f, dir, hits, distance, CombatManager.TileLayerMask);


            transform.position += movement;
        }
        return hitsLength;
    }

    public override void ClientMove()
    {
        base.ClientMove();
        if(tailFxPrefabs.Length > 0)
        {
            // Each timer tick spawns one effect, cycling through tailFxPrefabs in order. An empty
            // slot still advances the index, so the spacing is kept.
            if (tailFxTimer.Update(Time.deltaTime))
            {
                if (tailFxPrefabs[currentTailFxIdx])
                {
                    Vector3 t_Pos = transform.position;
                    if(tailFxErrorRadius > 0.0f)
                    {
                        t_Pos += (Vector3)UnityEngine.Random.insideUnitCircle * tailFxErrorRadius;
                    }
                    var fx = SpriteFx.Pool.Spawn(tailFxPrefabs[currentTailFxIdx], t_Pos);

                    fx.SetBodyYPos(Bullet.TopdownActor.YPos);

                    var rotAngle = BratavexUtility.GetAngleFromVector(moveVelocity);
                    fx.SetRotation(new Vector3(0, 0, rotAngle));
                    fx.SetTransparentOnMultiplayer(Bullet.isTransparentRenderMode, Bullet.ownerIndex);
                }
                currentTailFxIdx++;

                if (currentTailFxIdx >= tailFxPrefabs.Length)
                {
                    currentTailFxIdx = 0;
                }
            }
        }
    }

    public override void SetMotionData(Vector3 begin, Vector3 end)
    {
        base.SetMotionData(begin, end);

        CanMove = true;

        curSpeed = startSpeed;
        circleBulletMoving = true;
        dataIndex = 0;
        lifeTimer = 0f;

        moveAngle = BratavexUtility.GetAngleFromVector(end - begin);
        moveVelocity = BratavexUtility.GetVector3FromAngle(moveAngle) * curSpeed;
        
        destroyTimer.SetTimer(0.0f);
    }

    [ClientRpc(channel = Mirror.Channels.Unreliable)]
    public void RpcSetRotation(float angle)
    {
        if (Bullet.TopdownActor)
            Bullet.TopdownActor.body.eulerAngles = new Vector3(0f, 0f, angle);
    }
    public override void OnSpawnFinalized()
    {
        base.OnSpawnFinalized();
        // Sends the initial facing, since OnMove only sends rotation while homing.
        if (lookAtDirection)
            RpcSetRotation(moveAngle);
    }

    public override void Bounce(RaycastHit2D hit)
    {
        base.Bounce(hit);
        var dir = (Vector2)moveVelocity.normalized;
        // A velocity already pointing away from the surface (dot with the normal ≥ 0) is left
        // unchanged, so a repeated hit does not flip it back.
        if (Vector2.Dot(dir, hit.normal) >= 0f)
        {
            return;
        }

        curSpeed = maxSpeed;
        // Reflection d − 2(d·n)n: moving (1, 0) into a normal (−1, 0) gives (−1, 0). While stages
        // are still running, the next OnMove recomputes speed from the stage, so maxSpeed only
        // lasts once homing has begun.
        moveVelocity = (dir - 2f * Vector2.Dot(dir, hit.normal) * hit.normal) * curSpeed;
        moveAngle = BratavexUtility.GetAngleFromVector(moveVelocity);
        if (lookAtDirection)
        {
            var rotAngle = BratavexUtility.GetAngleFromVector(moveVelocity);
            Bullet.TopdownActor.body.eulerAngles = new Vector3(0f, 0f, rotAngle);
        }
    }
}
