/*
 * Runs a networked boss unit with four attacks: a basic swing, a charge dash, a jump stomp and a
 * shout. Each public attack method returns early unless no action is running, freezes steering,
 * works out the attack angle and warning area, and then calls a ClientRpc that sets CurrentAction
 * and shows a warning marker. The animation state machine built in SetAnimationTransition switches
 * on CurrentAction and chargedAttackCollision. Animation event methods then spawn the damage on
 * the server and reset CurrentAction to None, which frees the unit for its next attack. Update
 * drives the dash and its wall and timeout endings, plus the airborne drift of the jump, and
 * OnRpcCancelCurrentAction tears all of this down.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class Unit_GoatSkeleton : UnitAvatar
{
    /// <summary>
    /// None is the only value from which Shout, BasicAttack, ChargedAttack or JumpAttack may start;
    /// any other value makes them return without effect.
    /// </summary>
    public enum ECurrentAction
    {
        None,
        BasicAttack,
        ChargedAttack,
        JumpAttack,
        Shout,
    }

    /// <summary>
    /// Set in the Rpc methods on each client and put back to None only by the matching
    /// Animation_*_End method, so a missed end event leaves the unit unable to start another
    /// attack.
    /// </summary>
    public ECurrentAction CurrentAction { get; private set; }

    [Header("Attack Point")]
    public WeaponShoulder shoulder;
    public Transform attackPoint;

    [Header("Basic Attack")]
    public NewWeaponFireData basicAttackFireData;
    ProjectileBase currentBasicAttack;

    [Header("Charged Attack")]
    public NewWeaponFireData chargedFireData;
    public float chargedAttackSpeed = 14f;
    public Timer chargeMoveTimer = new Timer(1.5f);
    /// <summary>
    /// Cleared at the start of every charged attack and handed to the charge projectile's
    /// CreateAttack, so each charge begins with an empty list.
    /// </summary>
    List<CombatBehaviour> sharedChargeTarget = new List<CombatBehaviour>();
    /// <summary>
    /// True while the dash is moving. Animation_ChargedAttack_MoveStart sets it, and Update or a
    /// cancel clears it; the flag drives both Update's dash branch and the CHARGING and END state
    /// transitions.
    /// </summary>
    bool chargedAttackCollision;
    ProjectileBase currentChargedAttack;
    public Timer chargingSilhouetteTimer = new Timer(0.2f);
    public Timer chargingDustFxTimer = new Timer(0.25f);
    public GameObject[] chargingDustFxPrefabsByDirection = new GameObject[0];
    /// <summary>
    /// Seconds spent against a tile wall during the current dash; once it passes 0.08 the charge
    /// ends, and it is reset to 0 at that point and on cancel.
    /// </summary>
    float wallHitTimer;

    [Header("Jump Attack")]
    public NewWeaponFireData beginJumpData;
    public NewWeaponFireData jumpFireData;
    public float stompArriveTime = 1.2f;
    public Transform stompAttackPoint;
    public GameObject stompAttackFxPrefab;
    /// <summary>
    /// The whole offset from stomp point to target, captured in JumpAttack; Update moves a
    /// deltaTime / stompArriveTime share of it on each airborne frame.
    /// </summary>
    Vector3 jumpAttackStompVeclocity;
    public GameObject stompShockwaveBulletPrefab;

    [Header("Shout")]
    public NewWeaponFireData shoutFireData;

    [Header("공격 경고")]
    public float basicAttackWarningTime = 0.5f;
    UI_AOEWarning_MeleeAttackLine basicAttackWarningObject;
    UI_AOEWarning_MeleeAttackLine chargedAttackWarningObject;

    Trigger jumpAttackAnimTrigger = new Trigger();

    /// <summary>
    /// SyncVar written by BasicAttack and ChargedAttack; the short cast drops fractional degrees,
    /// so 37.9 becomes 37.
    /// </summary>
    [SyncVar] public short attackAngle;

    protected override void Update()
    {
        base.Update();

        if (shoulder)
        {
            var angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
        }

        if (chargedAttackCollision)
        {
            // The dash direction is rebuilt from the synced angle every frame, so every machine
            // moves along the same line.
            var dir = BratavexUtility.GetVector2FromAngle(attackAngle);

            // A wall only counts when the collision layer is the tile layer and at least one of
            // the four sides is blocked.
            if (TopdownRigidbody.collisions.collisionLayer == CombatManager.TileLayer)
                if (TopdownRigidbody.collisions.left ||
                    TopdownRigidbody.collisions.right ||
                    TopdownRigidbody.collisions.above ||
                    TopdownRigidbody.collisions.below)
                {
                    // With the bonus, a wall only adds to wallHitTimer. Without it, while GetTimer
                    // is below 0.25 the server shakes the camera and applies 20 Slice damage to
                    // this unit on every such frame; otherwise wall time accumulates.
                    if (HasEnhancedMiniBossBonus)
                    {
                        wallHitTimer += Time.deltaTime;
                    }
                    else
                    {
                        if (chargeMoveTimer.GetTimer() < 0.25f)
                        {
                            if (isServer)
                            {
                                GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, dir * 0.2f, 0.2f);
                                ApplyDamage(DamageInstance.GetDamage(null, "BasicAttack", transform.position, uint.MaxValue, 20f, EDamageType.Slice, EDamageFromType.DirectAttack, -dir, 500, 10f));
                            }
                        }
                        else
                        {
                            wallHitTimer += Time.deltaTime;
                        }
                    }
                }

            // Only the transform authority moves the body; at 60 fps, 14 * 0.0167 gives about 0.23
            // units per frame along dir.
            if (transformAuthority) TopdownRigidbody.RequestMove(chargedAttackSpeed * Time.deltaTime * dir);

            var moveTimeEnded = chargeMoveTimer.Update(Time.deltaTime);
            // At 60 fps, 0.08 s of wall contact is about five frames. CurrentAction stays
            // ChargedAttack here; only attackPhase changes, and clearing chargedAttackCollision
            // moves the state machine from CHARGING to END.
            if (moveTimeEnded || wallHitTimer > 0.08f)
            {
                // End Charge
                chargedAttackCollision = false;
                if (currentChargedAttack)
                {
                    currentChargedAttack.Despawn();
                    currentChargedAttack = null;
                }
                attackPhase = EMonsterAttackPhase.EndOfAttack;
                wallHitTimer = 0;
                chargeMoveTimer.SetTimer(0);
                if (chargedAttackWarningObject)
                {
                    chargedAttackWarningObject.Despawn();
                    chargedAttackWarningObject = null;
                }
            }

            if (chargingSilhouetteTimer.Update(Time.deltaTime))
            {
                SilhouetteFx.Pool.Spawn(transform.position).SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.4f);
            }
            if (chargingDustFxTimer.Update(Time.deltaTime))
            {
                // Splits the circle into one bucket per prefab, and the half-bucket offset centres
                // each bucket on its direction. With 8 prefabs the unit is 45: an angle of 100
                // gives 122.5 and index 2, -10 gives 12.5 and index 0, and 350 gives 372.5 and
                // index 8, which wraps to 0.
                var angleUnit = 360f / chargingDustFxPrefabsByDirection.Length;
                var dirAngle = BratavexUtility.GetAngleFromVector(dir) + angleUnit * 0.5f;
                if (dirAngle < 0) dirAngle += 360;
                var idx = Mathf.FloorToInt(dirAngle / angleUnit);
                if (idx >= chargingDustFxPrefabsByDirection.Length) idx = 0;
                SpriteFx.Pool.Spawn(chargingDustFxPrefabsByDirection[idx], transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 0.2f);
            }
        }

        // Runs only while the jump attack is in progress and the body is off the ground, so the
        // drift stops on landing.
        if (CurrentAction == ECurrentAction.JumpAttack && !TopdownRigidbody.IsGrounded && transformAuthority)
        {
            var moveDistance = Time.deltaTime / stompArriveTime * jumpAttackStompVeclocity;
            TopdownRigidbody.RequestMove(moveDistance);
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (attackPoint)
        {
            // The basic and jump previews are drawn from the animation anchor, while the charge
            // preview below is drawn from the body position.
            if (basicAttackFireData)
                basicAttackFireData.DrawGizmos(attackPoint.position); // Source is From Animation Anchor

            if (jumpFireData)
                jumpFireData.DrawGizmos(attackPoint.position);
        }

        chargedFireData.DrawGizmos(transform.position); // Source is Direct Position
    }

    /// <summary>
    /// Each attack is a chain of states gated by CurrentAction. CHARGEDATTACK_READY moves to
    /// CHARGING only once the MoveStart event sets chargedAttackCollision, and JUMPATTACK_JUMPING
    /// moves to END only when the rigidbody is grounded again.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var transitions = base.SetAnimationTransition();

        transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; })));
        transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; })));

        transitions.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.BasicAttack; })));
        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.BasicAttack; })));
        transitions.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("IDLE", "CHARGEDATTACK_READY", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.ChargedAttack; })));
        transitions.Add(new FSMTransitionMetadata("MOVE", "CHARGEDATTACK_READY", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.ChargedAttack; })));
        transitions.Add(new FSMTransitionMetadata("CHARGEDATTACK_READY", "CHARGEDATTACK_CHARGING", new FSMTransitionCriteria(() => { return chargedAttackCollision; })));
        transitions.Add(new FSMTransitionMetadata("CHARGEDATTACK_CHARGING", "CHARGEDATTACK_END", new FSMTransitionCriteria(() => { return !chargedAttackCollision; })));
        transitions.Add(new FSMTransitionMetadata("CHARGEDATTACK_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("MOVE", "JUMPATTACK_BEGIN", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.JumpAttack; })));
        transitions.Add(new FSMTransitionMetadata("IDLE", "JUMPATTACK_BEGIN", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.JumpAttack; })));
        transitions.Add(new FSMTransitionMetadata("JUMPATTACK_BEGIN", "JUMPATTACK_JUMPING", new FSMTransitionCriteria(() => { return true; }), true));
        transitions.Add(new FSMTransitionMetadata("JUMPATTACK_JUMPING", "JUMPATTACK_END", new FSMTransitionCriteria(() => { return TopdownRigidbody.IsGrounded; })));
        transitions.Add(new FSMTransitionMetadata("JUMPATTACK_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("IDLE", "SHOUT", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.Shout; })));
        transitions.Add(new FSMTransitionMetadata("MOVE", "SHOUT", new FSMTransitionCriteria(() => { return CurrentAction == ECurrentAction.Shout; })));
        transitions.Add(new FSMTransitionMetadata("SHOUT", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        return transitions;
    }

    /// <summary>
    /// The End methods act only when CurrentAction matches, so calling all of them clears whichever
    /// action is running and leaves the rest untouched. StopFire runs before the End calls so the
    /// live swing projectile is removed.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        if (basicAttackWarningObject) { basicAttackWarningObject.Despawn(); basicAttackWarningObject = null; };
        if (chargedAttackWarningObject) { chargedAttackWarningObject.Despawn(); chargedAttackWarningObject = null; };
        chargeMoveTimer.SetTimer(0);
        Animation_BasicAttack_StopFire();
        Animation_BasicAttack_End();
        Animation_ChargedAttack_End();
        if (currentChargedAttack)
        {
            currentChargedAttack.Despawn();
            currentChargedAttack = null;
        }
        chargedAttackCollision = false;
        wallHitTimer = 0;
        chargeMoveTimer.SetTimer(0);
        Animation_JumpAttack_End();
        Animation_Shout_End();
    }

    #region Attacks

    public void Shout()
    {
        if (CurrentAction != ECurrentAction.None)
        {
            return;
        }

        // Shout freezes movement on this machine before telling clients; CanMove and steeringSpeed
        // come back in Animation_Shout_End.
        Stop();
        CanMove = false;
        steeringSpeed = 0;

        RpcShout();
    }

    [ClientRpc]
    void RpcShout()
    {
        CurrentAction = ECurrentAction.Shout;
    }

    public void BasicAttack()
    {
        if (CurrentAction != ECurrentAction.None)
        {
            return;
        }

        Stop();
        CanMove = false;
        steeringSpeed = 0;


        // The area starts as (0, dash distance), and dir is used only to get the angle. Width then
        // gains the projectile width and length gains half its height: a dash of 2 with projectile
        // size (1.5, 1) gives (1.5, 2.5).
        Vector2 attackArea = new Vector2(0, basicAttackFireData.CalculateAttackDashDistance());
        var dir = ((Vector2)CurrentLookingPosition - (Vector2)transform.position).normalized * attackArea.y;
        attackAngle = (short)BratavexUtility.GetAngleFromVector(dir);
        var projSize = basicAttackFireData.GetProjectileSize(attackAngle);
        attackArea.x += projSize.x;
        attackArea.y += projSize.y * 0.5f;

        RpcBasicAttack(attackArea, attackAngle);
    }

    [ClientRpc]
    void RpcBasicAttack(Vector2 attackArea, short attackAngle)
    {
        CurrentAction = ECurrentAction.BasicAttack;
        attackPhase = EMonsterAttackPhase.Ready;
        // The warning is shown when there is no CombatManager or when it allows one for this unit,
        // and it is kept so a cancel can despawn it.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
            basicAttackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(attackPoint.position, attackArea, attackAngle, basicAttackWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
    }

    public void ChargedAttack()
    {
        if (CurrentAction != ECurrentAction.None)
        {
            return;
        }

        Stop();
        CanMove = false;
        steeringSpeed = 0;
        sharedChargeTarget.Clear();

        var dir = CurrentLookingPosition - (Vector2)transform.position;
        attackAngle = (short)BratavexUtility.GetAngleFromVector(dir);

        // Width is the projectile width and length is dash speed times charge duration; for
        // example, speed 14 and time 1.5 give a 21-unit line.
        var area = new Vector2(chargedFireData.GetProjectileSize(attackAngle).x, chargedAttackSpeed * chargeMoveTimer.time);
        RpcChargedAttack(area, attackAngle);
    }

    [ClientRpc]
    void RpcChargedAttack(Vector2 area, short attackAngle)
    {
        CurrentAction = ECurrentAction.ChargedAttack;
        attackPhase = EMonsterAttackPhase.Ready;
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
            chargedAttackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, area, attackAngle, 0.5f, chargeMoveTimer.time, AOEWarningFactory.HostileWarningColor);
    }

    public void JumpAttack(Vector3 targetPosition)
    {
        if (CurrentAction != ECurrentAction.None)
        {
            return;
        }

        Stop();
        CanMove = false;
        steeringSpeed = 0;

        // Stored only where JumpAttack runs and not sent in the Rpc; only the transform authority
        // uses it in Update.
        jumpAttackStompVeclocity = targetPosition - stompAttackPoint.position;

        RpcJumpAttackBegin(targetPosition);
    }

    [ClientRpc]
    void RpcJumpAttackBegin(Vector3 targetPosition)
    {
        CurrentAction = ECurrentAction.JumpAttack;
        attackPhase = EMonsterAttackPhase.Ready;
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
            AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(targetPosition, jumpFireData.GetProjectileSize(0f), 0, stompArriveTime * 1.5f, 0.5f, AOEWarningFactory.HostileWarningColor);
    }

    /// <summary>
    /// Movement is given back only on the server; clients just clear the action and phase.
    /// </summary>
    public void Animation_BasicAttack_End()
    {
        if (CurrentAction == ECurrentAction.BasicAttack)
        {
            CurrentAction = ECurrentAction.None;
            attackPhase = EMonsterAttackPhase.None;
            if (isServer)
            {
                CanMove = true;
                steeringSpeed = 1f;
            }
        }
    }

    public void Animation_BasicAttack_StartFire()
    {
        if (isServer)
        {
            // Aims 5 units out along attackAngle, and the callback keeps the projectile so
            // StopFire or a cancel can destroy it early.
            basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, attackPoint.position,
                attackPoint.position + BratavexUtility.GetVector3FromAngle(attackAngle) * 5, 0, (idx, obj) => { currentBasicAttack = obj; });
        }
    }

    public void Animation_BasicAttack_StopFire()
    {
        if (currentBasicAttack)
        {
            currentBasicAttack.DestroySelf(false);
            currentBasicAttack = null;
        }
    }

    public void Animation_ChargedAttack_End()
    {
        if (CurrentAction == ECurrentAction.ChargedAttack)
        {
            CurrentAction = ECurrentAction.None;
            attackPhase = EMonsterAttackPhase.None;
            if (isServer)
            {
                CanMove = true;
                steeringSpeed = 1f;
            }
        }
    }

    public void Animation_ChargedAttack_MoveStart()
    {
        // The flag is set on every machine that plays the event, which starts the dash in Update,
        // while the damaging projectile is created only on the server.
        chargedAttackCollision = true;
        if (isServer)
            chargedFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position,
                CurrentLookingPosition, 0, (idx, obj) => { currentChargedAttack = obj; }, sharedChargeTarget);
        attackPhase = EMonsterAttackPhase.Fire;
    }

    public void Animation_JumpAttack_End()
    {
        if (CurrentAction == ECurrentAction.JumpAttack)
        {
            CurrentAction = ECurrentAction.None;
            attackPhase = EMonsterAttackPhase.None;
            if (isServer)
            {
                CanMove = true;
                steeringSpeed = 1f;
            }
        }
    }

    public void Animation_JumpAttack_Jump()
    {
        if (isServer)
        {
            // Setting a gravity velocity of 14 lifts the body off the ground; from then on Update
            // drifts it toward the target until it is grounded again.
            TopdownRigidbody.SetGravityVelocity(14f);
            beginJumpData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition);
        }
    }

    public void Animation_JumpAttack_Stomp()
    {
        if (isServer)
        {
            // With the bonus, the stomp deals 1.5 times damage and fires six bullets at 60-degree
            // steps (0, 60, through 300), each aimed 5 units out from the stomp point.
            if (HasEnhancedMiniBossBonus)
            {
                jumpFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * 1.5f, "BasicAttack",
                    false, this, stompAttackPoint.position, stompAttackPoint.position);

                for (int i = 0; i < 6; i++)
                {
                    if (stompShockwaveBulletPrefab)
                    {
                        var dir = BratavexUtility.GetVector3FromAngle(360f / 6f * i);
                        Bullet.Pool.Spawn(stompShockwaveBulletPrefab, stompAttackPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack",
                            RequestStandardDamage(), 25, 1, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0, stompAttackPoint.position, stompAttackPoint.position + dir * 5);

                    }
                }
            }
            else
            {
                jumpFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack",
                false, this, stompAttackPoint.position, stompAttackPoint.position);
            }
        }
        // The shake, the effect and the phase change run on every machine, not just the server.
        GameCamera.Instance.targetTracker.CreateCameraShaking(stompAttackPoint.position, EShakeCameraType.Impact, Vector2.up * 1, 0.6f);
        SpriteFx.Pool.Spawn(stompAttackFxPrefab, stompAttackPoint.position);
        attackPhase = EMonsterAttackPhase.EndOfAttack;
    }

    /// <summary>
    /// Unlike the other End methods, this one restores movement on every machine, not only on the
    /// server.
    /// </summary>
    public void Animation_Shout_End()
    {
        if (CurrentAction == ECurrentAction.Shout)
        {
            CurrentAction = ECurrentAction.None;
            CanMove = true;
            steeringSpeed = 1f;
        }
    }

    public void Animation_Shout_Attack()
    {
        if (GameCamera.Instance) GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
        if (isServer)
        {
            shoutFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition);
            // Super armor is set to a quarter of MaxHp, so 1000 max health gives 250.
            TurnOnSuperArmor(MaxHp * 0.25f);
        }
    }

    public void Animation_Shout_Shake()
    {
        // Each call shakes in a fresh random direction with a fixed length of 0.125.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, UnityEngine.Random.insideUnitCircle.normalized * 0.125f, 0.2f);
    }

    #endregion
}
