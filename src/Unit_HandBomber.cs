/*
 * Runs a bomb-throwing unit's attack across the server and its clients. Attack marks the unit as
 * attacking and sends a ClientRpc that sets the trigger the animation FSM reads to enter ATTACK.
 * CreateBombAnimation then shows the bomb and starts boomTimer; on the server it also asks clients
 * to draw a warning line. When boomTimer fires in Update, every instance hides the bomb and plays
 * the blast effect and sound, while only the server damages the unit itself and spawns four
 * bullets. EndAttackAnimation and OnRpcCancelCurrentAction restore movement, and the cancel path
 * also clears the bomb and the warning so no blast follows.
 */
using System.Collections.Generic;
using FMODUnity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Mirror;
using Pathfinding;


public partial class Unit_HandBomber : UnitAvatar
{
    /// <summary>
    /// Guards Attack against re-entry. Attack sets it, and only EndAttackAnimation clears it.
    /// </summary>
    public bool IsAttacking { get; private set; }

    [Header("폭탄")]
    public Animator2D_Basic bombObject;
    public GameObject bombFxPrefab;
    public StudioEventEmitter bombSoundEvent;
    /// <summary>
    /// True from CreateBombAnimation until the blast or a cancel. While it is set, Update advances
    /// boomTimer toward the blast.
    /// </summary>
    bool bombAlert;
    
    [Header("폭탄에서 발사될 총알들")]
    public GameObject bulletPrefab;

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        

    }


    protected override void Start()
    {
        base.Start();
        // The bomb's single IDLE to ALERT transition is set while its object is active. The object
        // is then hidden until CreateBombAnimation shows it and calls SetEntryState.
        if (bombObject)
        {
            bombObject.gameObject.SetActive(true);
            List<FSMTransitionMetadata> bombTransitions = new List<FSMTransitionMetadata>();
            bombTransitions.Add(new FSMTransitionMetadata("IDLE", "ALERT", new FSMTransitionCriteria(() => true), true));
            bombObject.SetTransition(bombTransitions);
            
            bombObject.gameObject.SetActive(false);
        }
    }
    
    protected override void Update()
    {
        base.Update();
        
        // Keeps the warning line anchored on the unit, pointing 2 units toward
        // CurrentLookingPosition. The reference is dropped once the warning is no longer spawned,
        // so a later cancel does not despawn it again.
        if (warningInstance)
        {
            if (warningInstance.IsSpawned)
            {
                Vector3 normalizedDir = (Vector3)CurrentLookingPosition - transform.position;
                warningInstance.SetFromTo(transform.position, transform.position 
                                                              + normalizedDir.normalized * 2.0f);
            }
            else
                warningInstance = null;
        }
        
        if (bombAlert)
        {
            if (boomTimer.Update(Time.deltaTime))
            {
                Vector2 dir = CurrentLookingPosition - (Vector2)transform.position;

                // Only the server applies this damage, to this unit itself, with uint.MaxValue
                // among the arguments and -dir as the direction. With the unit at (0,0) looking at
                // (3,4), that direction is (-0.6,-0.8).
                if (isServer)
                {
                    ApplyDamage(DamageInstance.GetDamage(null, null, CurrentLookingPosition, 
                        uint.MaxValue, 0, EDamageType.Fall, EDamageFromType.DirectAttack, 
                        -dir.normalized, 5, 2.5f));
                }

                bombObject.gameObject.SetActive(false);
                bombAlert = false;

                // The blast effect is placed at the bomb's x but just below the unit's own y. Its
                // body height is set from the bomb's local y.
                Vector3 pos = new Vector3(bombObject.transform.position.x, transform.position.y - 0.0001f);
                SpriteFx.Pool.Spawn(bombFxPrefab, pos)
                        .SetBodyYPos(bombObject.transform.localPosition.y);
                
                if(bombSoundEvent)
                    bombSoundEvent.Play();

                // One list instance is passed to all four bullets spawned below.
                List<CombatBehaviour> ignoreTargets = new List<CombatBehaviour>();
                if (isServer)
                {
                    // Each of the four bullets starts within ±0.6 of the bomb's x and the unit's
                    // y, at the bomb's height plus -0.15 to 0.1. All of them aim at
                    // CurrentLookingPosition.
                    for (int i = 0; i < 4; i++)
                    {
                        Vector3 targetPos = new Vector3(bombObject.transform.position.x + Random.Range(-0.6f, 0.6f),
                                                        transform.position.y + Random.Range(-0.6f, 0.6f));
                        
                        Bullet.Pool.Spawn(bulletPrefab, targetPos, false,
                                        EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 10, 1f,
                                        this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                                        bombObject.transform.localPosition.y + Random.Range(-0.15f, 0.1f),
                                        targetPos,
                                        CurrentLookingPosition,
                                        ignoreTargets);
                    }
                }
            }

        }
    }

    
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> output = base.SetAnimationTransition();
        
        output.Add(new FSMTransitionMetadata("IDLE", "MOVE",
                            new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
        output.Add(new FSMTransitionMetadata("MOVE", "IDLE",
            new FSMTransitionCriteria(() => IsAvailableMoveByInput == false)));

        // ATTACK is entered from IDLE or MOVE when attackAnimationTrigger, which
        // RpcSetAttackAnimationTrigger sets, reports that it was triggered.
        output.Add(new FSMTransitionMetadata("IDLE", "ATTACK",
            new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered)));
        output.Add(new FSMTransitionMetadata("MOVE", "ATTACK",
            new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered)));
        output.Add(new FSMTransitionMetadata("ATTACK", "IDLE",
            new FSMTransitionCriteria(() => true), true));
        
        return output;
    }


    private Trigger attackAnimationTrigger = new Trigger();

    /// <summary>
    /// CreateBombAnimation sets it to 0 at the moment bombAlert turns on. Update blasts once its
    /// Update call returns true.
    /// </summary>
    private Timer boomTimer = new Timer(0.66f);
    
    [Header("공격 경고 시간")]
    public bool showAttackWarning = true;
    public float attackWarningTime = 0.5f;
    UI_AOEWarning_RangeAttackLine warningInstance;

    /// <summary>
    /// Ends the attack state and resets boomTimer. It also hides a pending bomb so Update cannot
    /// blast, and removes any warning line.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        EndAttackAnimation();

        boomTimer.SetTimer(0);

        if (bombAlert)
        {
            bombAlert = false;
            bombObject.gameObject.SetActive(false);
        }

        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }
    }

    /// <summary>
    /// Blocks movement and halves steeringSpeed while attacking. The RPC is sent only on the first
    /// call until EndAttackAnimation clears IsAttacking.
    /// </summary>
    public void Attack()
    {
        if (IsAttacking == false)
        {
            IsAttacking = true;
            CanMove = false;
            steeringSpeed = 0.5f;

            RpcSetAttackAnimationTrigger();
        }
    }

    
    [ClientRpc]
    void RpcSetAttackAnimationTrigger()
    {
        attackAnimationTrigger.SetValue(true);
    }

    /// <summary>
    /// Undoes what Attack changed: movement is allowed again, steeringSpeed returns to 1.0 and
    /// attackPhase to None. It does nothing if the unit is not attacking.
    /// </summary>
    public void EndAttackAnimation()
    {
        if (IsAttacking)
        {
            IsAttacking = false;
            CanMove = true;
            attackPhase = EMonsterAttackPhase.None;
            steeringSpeed = 1.0f;
        }
    }

    public void StopSteering()
    {
        steeringSpeed = 0.0f;
    }

    /// <summary>
    /// Sets attackPhase to Ready and arms the bomb. The warning RPC is sent only from the server,
    /// and only when showAttackWarning is on.
    /// </summary>
    public void CreateBombAnimation()
    {
        attackPhase = EMonsterAttackPhase.Ready;
        bombAlert = true;
        boomTimer.SetTimer(0);
        bombObject.gameObject.SetActive(true);
        bombObject.SetEntryState();

        if (showAttackWarning && isServer)
        {
            RpcCreateAttackWarning();
        }
    }

    [ClientRpc]
    void RpcCreateAttackWarning()
    {
        // Any earlier warning is despawned first, so at most one line is tracked. A new line is
        // made when no CombatManager exists or the manager allows this unit's warning. It starts
        // on the unit, reaches 2 units toward CurrentLookingPosition and is given
        // attackWarningTime.
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }

        if (CombatManager.Instance==false
            || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            Vector3 normalizedDir = (Vector3)CurrentLookingPosition - transform.position;
            warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position 
                                                        + normalizedDir.normalized * 2.0f,
                                                          AOEWarningFactory.HostileWarningColor,
                                                          attackWarningTime);
        }
    }
}
