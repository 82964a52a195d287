/*
 * Runs a hammer-wielding unit with two attacks, driven by the server. StartAttack records the
 * index, raises stagger resistance and slows steering, then tells clients to trigger either ATTACK
 * (0) or SPINATTACK (1), where the spin also shows a hammer effect animator. BeginFireAnimation
 * creates a projectile from the matching fire data and keeps it in currentSwing; EndFireAnimation
 * destroys it, and EndAttackAnimation restores movement and hides the hammer effect.
 * StartAttackMove and EndAttackMove run a dash toward the look position, at a speed chosen by
 * attack index, which Update steers each frame. attackPhase goes Ready, Fire, EndOfAttack, then
 * None.
 */
using System.Collections.Generic;
using UnityEngine;
using Febucci.UI;
using FMODUnity;
using Mirror;

public class Unit_DuckSmith : UnitAvatar
{
    public bool IsAttacking { get; private set; }

    public Animator2D_SpriteRenderer hammerFxAnimator;

    public WeaponShoulder shoulder;
    public Transform attackPoint;
    public NewWeaponFireData attackFireData;
    public NewWeaponFireData spinAttackFireData;
    /// <summary>
    /// Holds the projectile from the latest fire so that EndFireAnimation can destroy it early.
    /// </summary>
    private ProjectileBase currentSwing;
    private Trigger attackAnimationTrigger = new Trigger();
    private Trigger spinAttackAnimationTrigger = new Trigger();
    /// <summary>
    /// Recomputed every server frame while attacking, as a vector 3 units long toward the look
    /// position; the normal swing aims at orig plus this vector.
    /// </summary>
    private Vector3 attackDir = Vector3.zero;
    /// <summary>
    /// 0 selects the normal swing and 1 the spin; StartAttackMove and BeginFireAnimation read it.
    /// </summary>
    private int curAttackIndex;
    public float attackMoveSpeed = 12f;
    public float spinAttackMoveSpeed = 15f;
    private bool isAttackMoving;
    private Vector2 attackMovePoint;
    /// <summary>
    /// Taken in Awake before any dash changes moveSpeed, so EndAttackMove can restore the base
    /// speed.
    /// </summary>
    private float savedMoveSpeed;

    protected override void Awake() {
        base.Awake();
        savedMoveSpeed = moveSpeed;
    }

    protected override void Start() {
        base.Start();
        hammerFxAnimator.SetTransition(SetHammerAnimationTransition());
        hammerFxAnimator.gameObject.SetActive(false);
    }

    protected override void Update() {
        // The dash steering runs before base.Update within the same frame.
        if (isServer) {
            if (isAttackMoving) {
                Vector2 dir = (CurrentLookingPosition -(Vector2)transform.position);
                // The dash stops within 2 units of the look position; at 1.5 units EndAttackMove
                // runs, and at 5 units the unit moves along the normalized direction.
                if (dir.magnitude < 2) {
                    EndAttackMove();
                }
                else {
                    Move(dir.normalized);
                }
            }
            
            if (IsAttacking) {
                attackDir = (CurrentLookingPosition -
                             (Vector2)transform.position).normalized * 3f;
            }
        }

        base.Update();
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition() {
        var result = base.SetAnimationTransition();

        result.Add(new FSMTransitionMetadata("IDLE", "MOVE",
            new FSMTransitionCriteria(() => IsAvailableMoveByInput), false)
        );

        result.Add(new FSMTransitionMetadata("MOVE", "IDLE",
            new FSMTransitionCriteria(() => !IsAvailableMoveByInput), false)
        );

        result.Add(new FSMTransitionMetadata("MOVE", "ATTACK",
            new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered()), false)
        );
        result.Add(new FSMTransitionMetadata("IDLE", "ATTACK",
            new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered()), false)
        );

        result.Add(new FSMTransitionMetadata("MOVE", "SPINATTACK",
            new FSMTransitionCriteria(() => spinAttackAnimationTrigger.IsTriggered()), false)
        );
        result.Add(new FSMTransitionMetadata("IDLE", "SPINATTACK",
            new FSMTransitionCriteria(() => spinAttackAnimationTrigger.IsTriggered()), false)
        );

        result.Add(new FSMTransitionMetadata("ATTACK", "IDLE",
            new FSMTransitionCriteria(() => true), true)
        );
        result.Add(new FSMTransitionMetadata("SPINATTACK", "IDLE",
            new FSMTransitionCriteria(() => true), true)
        );

        return result;
    }
    
    /// <summary>
    /// Builds the hammer effect's own state machine, with two exits from SPINATTACK: one flagged
    /// true, and one taken when IsAttacking becomes false.
    /// </summary>
    public List<FSMTransitionMetadata> SetHammerAnimationTransition() {
        var result = new List<FSMTransitionMetadata>();

        result.Add(new FSMTransitionMetadata("IDLE", "SPINATTACK",
            new FSMTransitionCriteria(() => IsAttacking), false)
        );

        result.Add(new FSMTransitionMetadata("SPINATTACK", "IDLE",
            new FSMTransitionCriteria(() => true), true)
        );
        
        result.Add(new FSMTransitionMetadata("SPINATTACK", "IDLE",
            new FSMTransitionCriteria(() => !IsAttacking), false)
        );

        return result;
    }

    public void StartAttackMove() {
        if (!isServer) {
            return;
        }
        if (isAttackMoving) {
            return;
        }
        isAttackMoving = true;
        forceMoveByInput.SetValue(true);

        // For any index other than 0 or 1, moveSpeed keeps its current value during the dash.
        switch (curAttackIndex) {
            case 0:
                NetworkmoveSpeed = attackMoveSpeed;
                break;
            case 1:
                NetworkmoveSpeed = spinAttackMoveSpeed;
                break;
        }
        
        attackMovePoint = CurrentLookingPosition;
    }

    public void EndAttackMove() {
        if (!isServer) {
            return;
        }
        if (!isAttackMoving) {
            return;
        }
        isAttackMoving = false;
        forceMoveByInput.SetValue(false);
        NetworkmoveSpeed = savedMoveSpeed;
        // Stop runs after the saved speed is restored, ending the forced movement.
        Stop();
    }

    public override void CancelCurrentAction() {
        // Resets stagger resistance, then destroys any live swing, restores movement and ends any
        // dash before the base cancel runs.
        staggerResist = 0;
        EndFireAnimation();
        EndAttackAnimation();
        EndAttackMove();
        base.CancelCurrentAction();
    }

    protected override void OnRpcCancelCurrentAction() {
        base.OnRpcCancelCurrentAction();
        attackAnimationTrigger.SetValue(false);
        spinAttackAnimationTrigger.SetValue(false);
    }

    public void StartAttack(int index) {
        if (!isServer) {
            return;
        }

        // Negative indices are ignored; indices above 1 still start an attack but trigger no
        // animation and create no projectile.
        if (index < 0) {
            return;
        }

        // A second call while attacking is ignored, so curAttackIndex cannot change mid-attack.
        if (!IsAttacking) {
            IsAttacking = true;
            staggerResist = 100;
            curAttackIndex = index;
            RpcStartAttack(index);
            attackPhase = EMonsterAttackPhase.Ready;
            CanMove = false;
            steeringSpeed = 0.2f;
        }
    }

    [ClientRpc]
    void RpcStartAttack(int index) {
        switch (index) {
            case 0:
                attackAnimationTrigger.SetValue(true);
                break;
            case 1:
                spinAttackAnimationTrigger.SetValue(true);
                hammerFxAnimator.gameObject.SetActive(true);
                break;
        }
    }

    public void EndAttackAnimation() {
        if (!isServer) {
            return;
        }
        if (IsAttacking) {
            IsAttacking = false;
            staggerResist = 0;
            attackPhase = EMonsterAttackPhase.None;
            CanMove = true;
            steeringSpeed = 1;
            RpcDisableHammerFx();
        }
    }

    [ClientRpc]
    void RpcDisableHammerFx() {
        // Resets the animator to its entry state before hiding it, but only if the spin had shown
        // it.
        if (hammerFxAnimator.gameObject.activeSelf) {
            hammerFxAnimator.SetEntryState();
            hammerFxAnimator.gameObject.SetActive(false);
        }
    }

    //hit anim event
    public void BeginFireAnimation() {
        if (!isServer) {
            return;
        }
        // Only the Ready phase set by StartAttack can fire, so a repeated call cannot create a
        // second projectile.
        if (attackPhase == EMonsterAttackPhase.Ready) {
            attackPhase = EMonsterAttackPhase.Fire;
            switch (curAttackIndex) {
                case 0:
                    // The origin is offset 0.3 along Vector3.right scaled by
                    // TopdownRigidbody.Direction, and the swing aims 3 units further along
                    // attackDir.
                    Vector3 orig = (Vector3)transform.position + TopdownRigidbody.Direction * Vector3.right * 0.3f;
                    if (attackFireData) {
                        attackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack"
                            , false, this, orig, orig+attackDir, 0, (_, proj) => {
                                currentSwing = proj;
                            });
                    }
                    break;
                case 1:
                    if (spinAttackFireData) {
                        spinAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(),
                            "BasicAttack", false, this, transform.position, (Vector2)transform.position + (Vector2)attackDir,
                            0, (_, proj) => {
                                currentSwing = proj;
                            });
                    }
                    break;
            }
        }
    }

    public void EndFireAnimation() {
        if (!isServer) {
            return;
        }
        // Only a swing in the Fire phase is ended; in any other phase this does nothing, including
        // during a cancel.
        if (attackPhase == EMonsterAttackPhase.Fire) {
            attackPhase = EMonsterAttackPhase.EndOfAttack;
            if (currentSwing) {
                currentSwing.DestroySelf(false);
                currentSwing = null;
            }
        }
    }
}
