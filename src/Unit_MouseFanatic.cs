/*
 * Drives a unit that dashes toward its looking position and swings while moving. StartAttack sets
 * IsAttacking, clears CanMove and sends a ClientRpc whose trigger moves the state machine into
 * ATTACK; animation events then step attackPhase from Ready to Fire to EndOfAttack and back to
 * None, and the server creates the swing hitbox in the Fire phase. StartAttackMove,
 * AttackMove_Slow and EndAttackMove switch moveSpeed for the dash, and CheckNextAttack chains
 * attacks until moveAttackCount is reached. The isAttackMoving SyncVar lets clients draw
 * afterimages during the dash.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
public class Unit_MouseFanatic : UnitAvatar
{
    Trigger attackAnimationTrigger = new Trigger();

    public bool IsAttacking { get; private set; } = false;
    Vector3 attackDir = Vector3.zero;

    /// <summary>
    /// Attacks already chained; set back to 0 when the chain ends or on cancel.
    /// </summary>
    int curMoveAttackCount = 0;
    public int moveAttackCount = 2;
    [SyncVar]
    public bool isAttackMoving = false;
    /// <summary>
    /// Captured once in Awake; EndAttackMove restores this value, so the unit returns to the speed
    /// it had at Awake.
    /// </summary>
    float savedMoveSpeed = 0;
    public NewWeaponFireData attackFireData;

    [Header("Attack Move")]
    public float attackMoveSpeed = 8;


    [Header("Attack Move Fx")]
    public Timer movingFxTimer = new Timer(0.02f);


    UI_AOEWarning_MeleeAttackLine_Windmill attackWarningObject;
    public Material moveFxMaterial;
    ProjectileBase currentSwing;

    protected override void Awake()
    {
        base.Awake();
        savedMoveSpeed = moveSpeed;
    }

    protected override void Update()
    {
        if (isServer)
        {
            if (IsAttacking)
            {
                // While attacking, the server re-aims each frame toward the looking position with
                // a length of 3, and passes that to Move only during the dash.
                Vector2 attackDirV2 = CurrentLookingPosition - (Vector2)transform.position;
                attackDir = attackDirV2.normalized * 3;

                if (isAttackMoving)
                    Move(attackDir);

                // Stops once within 0.5 units of the looking position.
                if (attackDirV2.magnitude < 0.5f)
                    Stop();
            }
        }

        if (isClient)
        {
            if (isAttackMoving)
            {
                if (movingFxTimer.Update(Time.deltaTime))
                {
                    // The afterimage sits 0.001 higher on y, copies the current body sprite and
                    // keeps the unit's x scale.
                    var c = SilhouetteFx.Pool.Spawn(transform.position + Vector3.up * 0.001f);
                    c.SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, new Vector3(transform.localScale.x, 1, 1), 0.5f);
                }
            }
            if (attackWarningObject)
            {
                // Drops the reference once the warning has despawned; otherwise keeps the warning
                // on the unit as it moves.
                if (!attackWarningObject.IsSpawned)
                    attackWarningObject = null;
                else
                    attackWarningObject.transform.position = transform.position;
            }
        }

        base.Update();
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var transitions = base.SetAnimationTransition();

        //move
        transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; }), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; }), false));

        //attack
        transitions.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => { return attackAnimationTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return attackAnimationTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        return transitions;
    }

    public void StartAttackMove()
    {
        if (isAttackMoving)
            return;

        isAttackMoving = true;
        forceMoveByInput.SetValue(true);
        moveSpeed = attackMoveSpeed;
        // Slower turning while dashing; EndAttackAnimation puts steering back to 1.
        steeringSpeed = 0.4f;
    }
    public void AttackMove_Slow()
    {
        if (!isAttackMoving)
            return;
        // Halves the dash speed, so the default 8 becomes 4, and shows a windmill warning at the
        // unit using the projectile size at angle 0.
        moveSpeed = attackMoveSpeed * 0.5f;

        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            var dd = attackFireData.GetProjectileSize(0);
            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(transform.position, dd, 0, 0.3f, 0.2f, AOEWarningFactory.HostileWarningColor);
        }
    }

    public void EndAttackMove()
    {
        if (!isAttackMoving)
            return;

        isAttackMoving = false;
        forceMoveByInput.SetValue(false);
        moveSpeed = savedMoveSpeed;
        Stop();
    }

    public override void CancelCurrentAction()
    {
        // EndFireAnimation must run before EndAttackAnimation: it only removes the swing while
        // attackPhase is Fire, and EndAttackAnimation resets the phase to None.
        EndFireAnimation();
        EndAttackAnimation();
        EndAttackMove();
        curMoveAttackCount = 0;

        base.CancelCurrentAction();
    }

    public void StartAttack()
    {
        // Ignored while already attacking, so CheckNextAttack can only chain after
        // EndAttackAnimation has cleared IsAttacking.
        if (!IsAttacking)
        {
            IsAttacking = true;
            CanMove = false;
            RpcAttackAnimation();
        }
    }

    [ClientRpc]
    public void RpcAttackAnimation()
    {
        attackAnimationTrigger.SetValue(true);
    }

    public void BeginAttack()
    {
        // Ready is set only during an attack, and ChangeFirePhase then turns Ready into Fire.
        if (IsAttacking)
            attackPhase = EMonsterAttackPhase.Ready;
    }

    public void ChangeFirePhase()
    {
        if (attackPhase == EMonsterAttackPhase.Ready)
            attackPhase = EMonsterAttackPhase.Fire;
    }

    public void EndAttackAnimation()
    {
        if (IsAttacking)
        {
            IsAttacking = false;
            attackPhase = EMonsterAttackPhase.None;
            CanMove = true;
            steeringSpeed = 1f;
        }
    }

    public void CheckNextAttack()
    {
        if (!isServer)
            return;

        // With moveAttackCount 2, the first call makes the count 1 and starts another attack; the
        // second makes it 2, resets it to 0 and stops, so a chain has moveAttackCount attacks
        // counting the one that began it.
        curMoveAttackCount++;

        if (curMoveAttackCount >= moveAttackCount)
        {
            curMoveAttackCount = 0;
            return;
        }
        StartAttack();
    }

    public void BeginFireAnimation()
    {
        if (attackPhase == EMonsterAttackPhase.Fire)
        {
            Vector3 pos = transform.position;
            // The swing is aimed along the rigidbody's Direction on the x axis only, one unit from
            // the unit's position.
            float dir = TopdownRigidbody.Direction;

            // Only the server creates the hitbox, and only when fire data is set.
            if (attackFireData && isServer)
            {
                attackFireData.CreateAttack(
                        EDamageFromType.DirectAttack,
                        RequestStandardDamage(),
                        "BasicAttack",
                        false,
                        this,
                        pos,
                        pos + Vector3.right * dir,
                          0,
                        (int _, ProjectileBase obj) =>
                        {
                            currentSwing = obj;
                        }
                    );
            }
        }
    }

    public void EndFireAnimation()
    {
        if (attackPhase == EMonsterAttackPhase.Fire)
        {
            // Moving on to EndOfAttack means a second call does nothing.
            attackPhase = EMonsterAttackPhase.EndOfAttack;

            if (currentSwing)
            {
                currentSwing.DestroySelf();
                currentSwing = null;
            }
        }
    }

    public void CreateCastCircle()
    {
        // Spawns the curse casting circle just above the unit and parents it so it follows the
        // unit.
        SpriteFx a = SpriteFx.Pool.Spawn(ActiveSkillDatabase.FindCastingCircleByClass(EMagicClass.Curse), transform.position + new Vector3(0, 0.001f));
        a.SetParent(transform);
        a.SetBodyYPos(TopdownActor.CenterYPos);

        // When the circle has an override animation, its EndRequest is set right away.
        if (a.overrideAnimationTransition)
            (a.overrideAnimationTransition as SpriteFxAnimation_MagicCircle).EndRequest = true;
    }
}
