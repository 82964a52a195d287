/*
 * Drives a rolling charge attack for a unit shared between the server and its clients. When the
 * unit is Idle, Attack locks movement, normalizes the direction to CurrentLookingPosition and
 * sends it by ClientRpc. That RPC sets the Attack state, which moves the FSM to ATTACK_READY, and
 * may draw a warning line as long as the roll. StartRollAnimation sets isRolling and, on the
 * server, spawns the melee collision. Update then moves the unit, spawns direction-matched and
 * silhouette effects, and ends the roll when rollingTimer fires. The FSM leaves ATTACK_CYCLE once
 * isRolling is false, and EndAttackAnimation or the cancel paths restore Idle.
 */
using System.Collections.Generic;
using FMODUnity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Mirror;
using Pathfinding;

public partial class Unit_Hedgehog_Mercenary : UnitAvatar
{
    public enum EState
    {
        Idle = 0,
        Attack = 1
    }
    public EState CurrentState { get; private set; }   
    
    [Header("Attack : Rolling")] 
    public float rollingSpeed = 15.0f;
    /// <summary>
    /// Sets how long the roll lasts. Its time also sets the length of the warning line.
    /// </summary>
    public Timer rollingTimer = new Timer(2.0f);
    public Timer rollingFxTimer = new Timer(0.05f);
    public Timer rollingSilhouetteFxTimer = new Timer(0.05f);
    /// <summary>
    /// Prefab i covers the sector centered on i × 360/Length degrees, as Update computes the index.
    /// </summary>
    public GameObject[] rollingFxPrefabsByDirection = new GameObject[0];
    Vector3 rollingDirection = Vector3.zero;
    
    public MeleeCollision collisionPrefab;
    public StudioEventEmitter rollingLoopSoundEvent;
    
    [Header("Attack Warning")]
    public bool showAttackWarning = true;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> output = base.SetAnimationTransition();
        
        output.Add(new FSMTransitionMetadata("IDLE", "MOVE",
                            new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
        output.Add(new FSMTransitionMetadata("MOVE", "IDLE",
            new FSMTransitionCriteria(() => IsAvailableMoveByInput == false)));
        
        // ATTACK_READY and ATTACK_END pass straight on under always-true criteria. ATTACK_CYCLE
        // holds until the roll finishes.
        output.Add(new FSMTransitionMetadata("MOVE", "ATTACK_READY",
            new FSMTransitionCriteria(() => CurrentState == EState.Attack)));
        output.Add(new FSMTransitionMetadata("IDLE", "ATTACK_READY",
                    new FSMTransitionCriteria(() => CurrentState == EState.Attack)));
        
        output.Add(new FSMTransitionMetadata("ATTACK_READY", "ATTACK_CYCLE",
            new FSMTransitionCriteria(() => true), true));
        
        output.Add(new FSMTransitionMetadata("ATTACK_CYCLE", "ATTACK_END",
                new FSMTransitionCriteria(() => isRolling == false)));
        output.Add(new FSMTransitionMetadata("ATTACK_END", "IDLE",
                new FSMTransitionCriteria(() => true), true));
        
        return output;
    }

    protected override void Update()
    {
        base.Update();

        if (isRolling)
        {
            // Only the server moves the body, by rollingSpeed × deltaTime along rollingDirection.
            // At the default speed that is 15 × 0.02 = 0.3 units in a 0.02-second frame.
            if (isServer)
                TopdownRigidbody.RequestMove(rollingSpeed * Time.deltaTime * rollingDirection);

            // Spawn Fx related to rolling
            if(rollingFxTimer.Update(Time.deltaTime))
            {
        
                // Get the direction to draw Fx.
                // Get the right value from the array that stores rolling Fxs
                float angleInterval = 360.0f / rollingFxPrefabsByDirection.Length;

                // Adding half a sector centers each prefab on its direction. With 8 prefabs the
                // sector is 45 degrees, so an angle of 100 gives 122.5/45, or index 2. An angle of
                // 350 gives 372.5/45, or 8, which wraps to 0 below.
                float angle = BratavexUtility.GetAngleFromVector(rollingDirection) + angleInterval * 0.5f;
                if (angle < 0)
                {
                    angle += 360.0f;
                }

                int index = Mathf.FloorToInt(angle / angleInterval);

                if (index >= rollingFxPrefabsByDirection.Length)
                    index = 0;

                // index to prefabs
                // float를 int로 바꾸는 과정에서 최대값인 360이 넘어가는 경우가 있어요. 이때 0으로 재조정 해줍니다.
                SpriteFx.Pool.Spawn(rollingFxPrefabsByDirection[index], transform.position + (Vector3)Random.insideUnitCircle * 0.2f);
            }

            if (rollingSilhouetteFxTimer.Update(Time.deltaTime))
            {
                // Leaves a trail by copying the body's current sprite in white at the unit's
                // scale, with 0.3f as the last argument.
                SilhouetteFx.Pool.Spawn(transform.position)
                    .SetSprite(TopdownActor.bodyRenderer.sprite, Color.white,
                        transform.localScale,0.3f);
            }
            
            // When the roll time is up, isRolling drops, which lets the FSM move to ATTACK_END.
            // The server then adds an external push of 0.3 × rollingSpeed along the roll, which is
            // 4.5 at the default speed.
            if(rollingTimer.Update(Time.deltaTime))
            {
                isRolling = false;
                rollingLoopSoundEvent.Stop();
                attackPhase = EMonsterAttackPhase.EndOfAttack;
                
                if (isServer)
                    TopdownRigidbody.SetExternalForce(rollingSpeed * 0.3f * rollingDirection);
            }   
        }
        
    }

    bool isRolling = false;
    MeleeCollision rollingCollision;
    UI_AOEWarning_MeleeAttackLine currentAttackingWarning;
    /// <summary>
    /// Removes the roll's collision, which the shown code spawns only on the server.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        if (rollingCollision)
        {
            rollingCollision.Despawn();
            rollingCollision = null;
        }
    }

    /// <summary>
    /// Stops a running roll and its loop sound, returns the unit to Idle and removes the warning
    /// line.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        
        if (isRolling)
        {
            rollingLoopSoundEvent.Stop();
            isRolling = false;
        }
        
        EndAttackAnimation();
        
        if (currentAttackingWarning)
        {
            currentAttackingWarning.Despawn();
            currentAttackingWarning = null;
        }
    }

    /// <summary>
    /// The attack starts only from Idle. The direction is normalized, so roll speed and warning
    /// length do not depend on how far away the look target is.
    /// </summary>
    public void Attack()
    {
        if (CurrentState != EState.Idle)
            return;
        
        CanMove = false;
        steeringSpeed = 0;
        rollingDirection = (CurrentLookingPosition - (Vector2)transform.position).normalized;
        attackPhase = EMonsterAttackPhase.Ready;

        RpcChangeAttackState(rollingDirection);
    }

    /// <summary>
    /// The direction arrives as a parameter that hides the rollingDirection field. The warning uses
    /// the parameter.
    /// </summary>
    [ClientRpc]
    void RpcChangeAttackState(Vector2 rollingDirection)
    {
        CurrentState = EState.Attack;

        if(showAttackWarning)
        {
            if (currentAttackingWarning)
            {
                currentAttackingWarning.Despawn();
                currentAttackingWarning = null;
            }
            
            if(CombatManager.Instance==false
                || CombatManager.Instance.CheckAttackWarningVisible(this))
            {
                float angle = BratavexUtility.GetAngleFromVector(rollingDirection);

                // The warning's width comes from the collision prefab at this angle, and its
                // length is rollingSpeed × rollingTimer.time. If time holds the 2 seconds given to
                // the constructor, that is 15 × 2 = 30 with the defaults.
                Vector2 size = new Vector2(collisionPrefab.GetSize(angle).x, rollingSpeed * rollingTimer.time);
                currentAttackingWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position,
                    size, angle, 0.45f, rollingTimer.time, AOEWarningFactory.HostileWarningColor);
            }
        }
    }

    /// <summary>
    /// Undoes Attack: the state returns to Idle, movement is allowed, steeringSpeed returns to 1.0
    /// and attackPhase to None.
    /// </summary>
    public void EndAttackAnimation()
    {
        if (CurrentState == EState.Attack)
        {
            CurrentState = EState.Idle;
            CanMove = true;
            attackPhase = EMonsterAttackPhase.None;
            steeringSpeed = 1.0f;
        }
    }

    /// <summary>
    /// The isRolling guard stops a repeated call from restarting the sound or spawning a second
    /// collision. The server's collision takes the standard damage, with 25 and 1f passed after it,
    /// and spans from the unit to rollingSpeed units along the roll.
    /// </summary>
    public void StartRollAnimation()
    {
        if (isRolling == false)
        {
            attackPhase = EMonsterAttackPhase.Fire;
            isRolling = true;
            rollingLoopSoundEvent.Play();

            if (isServer)
            {
                rollingCollision = MeleeCollision.Pool.Spawn(collisionPrefab.gameObject, transform.position,
                                                            false, EDamageFromType.DirectAttack,
                                                            "BasicAttack", RequestStandardDamage(), 25, 1f,
                                                            this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                                                            0, transform.position, 
                                                            transform.position + rollingDirection * rollingSpeed);
            }
        }
        
    }
}
