/*
 * Implements a flying ranged unit whose attack is split between server and clients. The server
 * starts an attack with StartAttack. StartAttack locks movement and broadcasts RpcAttack, so
 * clients trigger the ATTACK animation and show a warning line toward the current look position,
 * and Update keeps that line aimed each frame. FireAnimation, also server-only, broadcasts the
 * attack effect and creates the attack from fireData. EndAttackAnimation or CancelCurrentAction
 * unlocks movement afterwards. The animation transition table also covers hit reactions, knockback
 * into the air and a death fall, and break fragments are released on death.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_LibraryDrone : UnitAvatar
{
    [Header("Library Drone")]
    public List<Unit_LibraryLivingStatue_Fragment> breakFxFragments = new List<Unit_LibraryLivingStatue_Fragment>();
    
    public Transform attackPoint;
    
    public bool IsAttacking { get; private set; }
    
    [Header("Attack")]
    public Timer attackTimer = new Timer(2f);
    public GameObject attackFxPrefab;
    private Trigger attackAnimationTrigger = new Trigger();
    
    public NewWeaponFireData fireData;
    
    private Trigger hitFeedbackAttackFxAnimationTrigger = new Trigger();
    public Animator2D_Basic attackFxAnimator;
    /// <summary>
    /// Set once the effect animator's transitions are installed, so Update installs them only on
    /// its first run.
    /// </summary>
    private bool attackFxTransitionSet;
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        
        if(fireData && attackPoint)
            fireData.DrawGizmos(attackPoint.position);
    }
    public override void OnStartServer()
    {
        base.OnStartServer();

        if (isServer)
        {
            // Only on the server, marks the body as flying and raises externalForceAirborneControl
            // by one.
            this.TopdownRigidbody.SetFlyState(true);
            this.TopdownRigidbody.NetworkexternalForceAirborneControl = (sbyte)(TopdownRigidbody.externalForceAirborneControl + 1);
        }
    }
    
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // When an action is cancelled on clients, the pending warning line is removed so it does
        // not outlive the attack.
        if (rangedAttackWarningObject)
        {
            rangedAttackWarningObject.Despawn();
            rangedAttackWarningObject = null;
        }
    }
    protected override void Update()
    {
        base.Update();

        if (!attackFxTransitionSet)
        {
            attackFxTransitionSet = true;
            // The effect animator follows the body animator: it enters ATTACK whenever the body's
            // current state is ATTACK, and returns to IDLE from ATTACK, or from any state when the
            // hit-feedback trigger fires.
            attackFxAnimator.SetTransition(new List<FSMTransitionMetadata>
            {
                new("IDLE", "ATTACK", new FSMTransitionCriteria(() =>
                {
                    return TopdownActor.animator.CurrentStateName == "ATTACK";
                })),

                new("ATTACK", "IDLE", new FSMTransitionCriteria(() =>
                {
                    return true;
                }), true),

                new("ANY", "IDLE", new FSMTransitionCriteria(() =>
                {
                    return hitFeedbackAttackFxAnimationTrigger.IsTriggered();
                }))
            });
        }

        if (rangedAttackWarningObject)
        {
            var pos = (Vector2)transform.position;
            var dir = CurrentLookingPosition - pos;
            // Fixes the warning length at 4 units however far away the looked-at point is; if that
            // point equals the drone's position, the normalized vector is zero and the line has no
            // length.
            dir = dir.normalized * 4f;

            rangedAttackWarningObject.SetFromTo(transform.position, pos + dir);
        }
    }

    [Header("공격 경고")]
    public bool showAttackWarning = true;
    public float rangedAttackWarningTime = 0.5f;
    private UI_AOEWarning_RangeAttackLine rangedAttackWarningObject;
    
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        return new List<FSMTransitionMetadata>
        {
            # region 저력 박살 이후 같이 땅에 추락.
            
            // 저력이 죽을 때, 피격 상태에서 바로 죽었을 수 있으니 Wait에서도 상태 전이 한 번 해줌.
            new("HITFEEDBACK", "DEADAIRBORNE", new FSMTransitionCriteria(() =>
            {
                return IsDead;
            })),
            new("IDLE", "DEADAIRBORNE", new FSMTransitionCriteria(() =>
            {
                return IsDead;
            })),

            new("DEADAIRBORNE", "DEADFALL", new FSMTransitionCriteria(() =>
            {
                return TopdownRigidbody.IsGrounded;
            })),
            // 저력이 부서지기 직전까지 약점 상태여서 다시 공중에 떠 있을 수 있음.
            new("DEADFALL", "DEADAIRBORNE", new FSMTransitionCriteria(() =>
            {
                return !TopdownRigidbody.IsGrounded;
            })),
            // 피격 도중에 부서져도 스탠바이로 나가질 수 있도록. 
            new("DEADFALL", "IDLE", new FSMTransitionCriteria(() =>
            {
                return !IsDead;
            })),
            # endregion

            # region 마법에 맞는 상태.

            new("IDLE", "HITFEEDBACK", new FSMTransitionCriteria(() =>
            {
                return hitStuck;
            })),

            new("HITFEEDBACK", "AIRBORNE", new FSMTransitionCriteria(() =>
            {
                // A hit-stuck level above 1 sends the unit into the knockback chain, to AIRBORNE
                // when off the ground or FALL when grounded; at level 1 it only leaves HITFEEDBACK
                // for IDLE once hitStuck clears.
                return currentHitStuckLevel > 1 && !TopdownRigidbody.IsGrounded;
            })),

            new("HITFEEDBACK", "FALL", new FSMTransitionCriteria(() =>
            {
                return currentHitStuckLevel > 1 && TopdownRigidbody.IsGrounded;
            })),

            new("HITFEEDBACK", "IDLE", new FSMTransitionCriteria(() =>
            {
                return !hitStuck;
            }), true),
                
            new("AIRBORNE", "FALL", new FSMTransitionCriteria(() =>
            {
                return TopdownRigidbody.IsGrounded;
            })),
                
            new("FALL", "AIRBORNE", new FSMTransitionCriteria(() =>
            {
                return !TopdownRigidbody.IsGrounded;
            })),
                
            new("AIRBORNE", "AWAKE", new FSMTransitionCriteria(() =>
            {
                // Recovery from the air or the ground always passes through AWAKE before IDLE.
                return !hitStuck;
            })),
                
            new("FALL", "AWAKE", new FSMTransitionCriteria(() =>
            {
                return !hitStuck;
            })),

            new("AWAKE", "IDLE", new FSMTransitionCriteria(() =>
            {
                return true;
            }), true),

            new("IDLE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered)),

            new ("ATTACK", "AWAKE", new FSMTransitionCriteria(() =>
            {
                // After an attack the body also goes through AWAKE and then IDLE.
                return true;
            }), true)

            # endregion
        };
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        
        // Cancelling also clears the attack lock, though on clients EndAttackAnimation returns
        // early.
        EndAttackAnimation();
    }
    
    public void StartAttack()
    {
        // The guard makes a second StartAttack during an attack do nothing, so the RPC and warning
        // are not repeated.
        if (IsAttacking == false)
        {
            RpcAttack();
            
            IsAttacking = true;
            // Movement stays locked until EndAttackAnimation runs on the server.
            CanMove = false;
            attackPhase = EMonsterAttackPhase.Ready;
        }
    }

    [ClientRpc]
    public void RpcAttack()
    {
        attackAnimationTrigger.SetValue(true);
        
        if (showAttackWarning)
        {
            // Any earlier warning is despawned first, so each drone keeps at most one line.
            if (rangedAttackWarningObject != null)
            {
                rangedAttackWarningObject.Despawn();
                rangedAttackWarningObject = null;
            }
            
            // Without a CombatManager the warning is always shown; with one, the manager decides
            // for this drone.
            if(!CombatManager.Instance || (CombatManager.Instance && CombatManager.Instance.CheckAttackWarningVisible(this)))
            {
                var pos = (Vector2)transform.position;
                var dir = CurrentLookingPosition - pos;
                dir = dir.normalized * 4f;

                rangedAttackWarningObject = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, pos + dir, AOEWarningFactory.HostileWarningColor, rangedAttackWarningTime);
            }
        }
    }
    
    public void EndAttackAnimation()
    {
        // Attack state and movement are changed only on the server; on clients this returns
        // without effect.
        if(isServer == false)
            return;
        
        if (IsAttacking)
        {
            IsAttacking = false;
            CanMove = true;
            attackPhase = EMonsterAttackPhase.None;
        }
    }

    public void FireAnimation()
    {
        if(isServer == false)
            return;
        
        RpcCreateAttackFx();
        // Damage comes from RequestStandardDamage, and the attack runs from attackPoint toward
        // CurrentLookingPosition; the phase then moves to EndOfAttack.
        fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, attackPoint.position, CurrentLookingPosition);
        attackPhase = EMonsterAttackPhase.EndOfAttack;
    }

    [ClientRpc]
    public void RpcCreateAttackFx()
    {
        if(attackFxPrefab == null)
            return;
        
        // Four instances of the effect are spawned at the same point, each set to the actor's body
        // height through SetBodyYPos.
        for (int i = 0; i < 4; i++)
        {
            SpriteFx.Pool.Spawn(attackFxPrefab, attackPoint.position, null).SetBodyYPos(TopdownActor.YPos);
        }
    }

    protected override void DieClientside()
    {
        base.DieClientside();
        
        TopdownActor.InactiveShadow();
        // The shadow and the attack effect are hidden on each client when the drone dies.
        attackFxAnimator.gameObject.SetActive(false);
        
        if (breakFxFragments.Count > 0)
        {
            foreach (var fragment in breakFxFragments)
            {
                // Each fragment is moved to the drone's parent before it is activated, so it no
                // longer sits under the drone's transform.
                fragment.transform.SetParent(transform.parent);
                fragment.gameObject.SetActive(true);
            }
        }
    }

    public override bool Weaved() => true;

}
