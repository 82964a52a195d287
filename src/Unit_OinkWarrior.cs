/*
 * A unit whose melee attack runs as a phase cycle stepped by callbacks: StartAttack enters Ready
 * and BeginFireAnimation spawns the hit on the server and advances a combo counter.
 * EndFireAnimation removes that hit, StartAttackDelay returns to None and warns about the next
 * strike, and EndAttackDelay re-arms Ready with a fresh aim. The server sends ClientRpcs that set
 * the FSM attack trigger and draw warning shapes, which Update keeps aimed at the looking
 * position. Cancellation tears down the swing, animation state and warning.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Unit_OinkWarrior : UnitAvatar
{
    [Header("Oink Soldier")]
    public WeaponShoulder shoulder;
    public Transform attackPoint;
    #region Attack

    [Header("Attack Data")]
    public NewWeaponFireData[] fireDatas;

    private Trigger attackAnimationTrigger = new Trigger();
    /// <summary>
    /// Index into fireDatas for the next strike. It increments after each fire, so successive
    /// strikes walk through the array, and it resets in StartAttack and on cancel.
    /// </summary>
    private int attackCounter = 0;
    public bool IsAttacking { get; private set; }
    List<CombatBehaviour> hit = new List<CombatBehaviour>();
    ProjectileBase currentSwing;
    /// <summary>
    /// Aim offset from attackPoint, normalized and scaled to length 3. BeginFireAnimation uses it
    /// to place the attack end point.
    /// </summary>
    Vector3 attackDir = Vector3.zero;
    #endregion

    #region Attack Warning
    [Header("공격 경고")]
    public float attackWarningTime = 0.5f;
    UI_AOEWarning_MeleeAttackLine attackWarningObject;
    NewWeaponFireData attackWarningConnection;
    #endregion

    protected override void Update()
    {
        base.Update();

        #region Attack Warning
        if (attackWarningObject && attackWarningConnection)
        {
            if (attackWarningObject.IsSpawned)
            {
                // Example: a dash distance of 2 with projectile size (1, 1) gives a warning size
                // of (1, 2.5), since the length adds half the projectile depth.
                Vector2 attackWarningSize = new Vector2(0f, attackWarningConnection.CalculateAttackDashDistance());

                // Because attackDir is written here, on any instance with a live warning the
                // direction later used by BeginFireAnimation follows the current looking position
                // rather than the value fixed at StartAttack.
                attackDir = (((Vector3)CurrentLookingPosition) - transform.position).normalized * 3f;

                float angle = BratavexUtility.GetAngleFromVector(attackDir);

                Vector2 projectileSize = attackWarningConnection.GetProjectileSize(angle);
                attackWarningSize.x += projectileSize.x;
                attackWarningSize.y += projectileSize.y * 0.5f;

                attackWarningObject.transform.position = attackPoint.position;
                attackWarningObject.SetMatrix(attackWarningSize, angle);
            }
            else
            {
                // Once the warning has despawned, both references are dropped so this block stops
                // running.
                attackWarningObject = null;
                attackWarningConnection = null;
            }
        }
        #endregion


        if (!!shoulder)
        {
            float rotationVector = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);

            shoulder.transform.eulerAngles = new Vector3(0f, 0f, rotationVector);
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        foreach (var v in fireDatas)
        {
            if (!!attackPoint) v.DrawGizmos(attackPoint.position);
        }
    }

    #region FSM

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> retVal = base.SetAnimationTransition();

        retVal.Add(
            new FSMTransitionMetadata("IDLE", "MOVE",
                new FSMTransitionCriteria(() => IsAvailableMoveByInput),
                false
            ));
        retVal.Add(
            new FSMTransitionMetadata("MOVE", "IDLE",
                new FSMTransitionCriteria(() => !IsAvailableMoveByInput),
                false
            ));

        // The trigger's IsTriggered method is passed directly as the criterion.
        // RpcSetAttackAnimationTrigger sets the trigger on clients, entering ATTACK from either
        // move or idle.
        retVal.Add(
            new FSMTransitionMetadata("MOVE", "ATTACK",
                new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered),
                false
            ));
        retVal.Add(
            new FSMTransitionMetadata("IDLE", "ATTACK",
                new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered),
                false
            ));
        // The way back from ATTACK to IDLE uses an always-true criterion and is the only
        // transition here with the final flag set.
        retVal.Add(
            new FSMTransitionMetadata("ATTACK", "IDLE",
                new FSMTransitionCriteria(() => true),
                true
            ));
        return retVal;
    }
    #endregion

    /// <summary>
    /// 일부 조건을 제외하고 현재 유닛이 하고 있는 조작 무시
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        attackCounter = 0;
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // EndFireAnimation must come first: it acts only in the Fire phase, and EndAttackAnimation
        // sets the phase to None, so the reverse order would leave the server's swing undestroyed.
        EndFireAnimation();
        EndAttackAnimation();

        if (attackWarningObject)
        {
            if (attackWarningObject.IsSpawned)
            {
                attackWarningObject.Despawn();
            }

            attackWarningObject = null;
        }
    }

    #region Attack Animation Callback
    /// <summary>
    /// 공격 시작하자마자 호출함
    /// </summary>
    public void StartAttack()
    {
        // The IsAttacking guard keeps repeated calls during an attack from resetting the combo or
        // the aim.
        if(IsAttacking == false)
        {
            IsAttacking = true;
            attackPhase = EMonsterAttackPhase.Ready;
            CanMove = false;
            attackCounter = 0;
            steeringSpeed = 0f;

            attackDir = (((Vector2)CurrentLookingPosition - (Vector2)transform.position).normalized * 3f);
            // Only the server sends this RPC, so clients enter ATTACK and show the warning with
            // index 0 and the server's direction.
            if (isServer)
            {
                RpcSetAttackAnimationTrigger(attackCounter, attackDir);
            }
        }
    }

    [ClientRpc]
    void RpcSetAttackAnimationTrigger(int attackIdx, Vector2 attackDir)
    {
        attackAnimationTrigger.SetValue(true);

        #region 공격 경고
        NewWeaponFireData fireData = fireDatas.SafeRandomAccess(attackIdx, ArrayExtensions.ERandomAccessType.Clamp);

        CreateBasicAttackWarning(fireData, attackDir, 0.5f);
        #endregion
    }

    /// <summary>
    /// 공격이 끝났을 때 호출함
    /// </summary>
    public void EndAttackAnimation()
    {
        if(IsAttacking == true)
        {
            IsAttacking = false;
            attackPhase = EMonsterAttackPhase.None;
            CanMove = true;
            steeringSpeed = 1f;
        }
    }

    /// <summary>
    /// 유닛이 공격 발동하는 프레임에 호출함
    /// </summary>
    public void BeginFireAnimation()
    {
        if (attackPhase == EMonsterAttackPhase.Ready)
        {
            attackPhase = EMonsterAttackPhase.Fire;

            if (isServer)
            {
                #region 공격 실제 발생
                //한번의 ProcessAttack에서 데미지를 줄 유닛 리스트
                hit.Clear();

                // The hit list is cleared above so units struck by a previous strike can be
                // damaged again. The callback keeps the spawned projectile in currentSwing so
                // EndFireAnimation can destroy it.
                fireDatas.SafeRandomAccess(attackCounter, ArrayExtensions.ERandomAccessType.Clamp).CreateAttack(EDamageFromType.DirectAttack, (float)RequestStandardDamage(), "BasicAttack", false, this, attackPoint.position, attackPoint.position + attackDir, 0f, (idx, obj) =>
                {
                    currentSwing = obj;
                }, hit);
                #endregion
            }

            // This increments on every instance that reaches Fire, not only on the server, so the
            // next strike selects the following entry.
            attackCounter++;
        }
    }

    /// <summary>
    /// 유닛의 공격 애니메이션 발동 프레임이 끝나면 호출함
    /// </summary>
    public void EndFireAnimation()
    {
        if (attackPhase == EMonsterAttackPhase.Fire)
        {
            attackPhase = EMonsterAttackPhase.EndOfAttack;

            if (isServer)
            {
                if (!!currentSwing)
                {
                    currentSwing.DestroySelf(false);
                    currentSwing = null;
                }
            }
        }
    }

    /// <summary>
    /// 유닛이 공격동작을 마치고 공격 딜레이 시작하는 프레임에 호출
    /// </summary>
    public void StartAttackDelay()
    {
        if (attackPhase == EMonsterAttackPhase.EndOfAttack)
        {
            steeringSpeed = 1f;
            attackPhase = EMonsterAttackPhase.None;

            if (isServer)
            {
                // This is sent after attackCounter was incremented, so the warning previews the
                // next strike's fire data with the current attackDir.
                RpcStartAttackDelay(attackCounter, attackDir);
            }
        }
        
    }

    [ClientRpc]
    void RpcStartAttackDelay(int attackIdx, Vector2 attackDir)
    {
        NewWeaponFireData fireData = fireDatas.SafeRandomAccess(attackIdx, ArrayExtensions.ERandomAccessType.Clamp);

        CreateBasicAttackWarning(fireData, attackDir, 0.5f);
    }

    /// <summary>
    /// 유닛의 공격 딜레이 끝나면 호출
    /// </summary>
    public void EndAttackDelay()
    {
        if (attackPhase == EMonsterAttackPhase.None)
        {
            steeringSpeed = 0f;

            // Re-arming Ready with a recomputed aim lets the next BeginFireAnimation fire again
            // without StartAttack, continuing the combo.
            attackPhase = EMonsterAttackPhase.Ready;

            attackDir = (((Vector2)CurrentLookingPosition - (Vector2)transform.position).normalized * 3f);
        }
    }
    #endregion

    void CreateBasicAttackWarning(NewWeaponFireData fireData, Vector2 attackDir, float time)
    {
        if (!!attackWarningObject)
        {
            if (attackWarningObject.IsSpawned)
            {
                attackWarningObject.Despawn();
            }

            attackWarningObject = null;
        }

        attackWarningConnection = fireData;

        // attackWarningConnection is set even when the warning is hidden, but with no warning
        // object Update skips its resize block. With no CombatManager the warning is always shown.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            Vector2 attackWarningSize = new Vector2(0f, fireData.CalculateAttackDashDistance());

            float angle = BratavexUtility.GetAngleFromVector(attackDir);

            Vector2 projectileSize = fireData.GetProjectileSize(angle);
            attackWarningSize.x += projectileSize.x;
            attackWarningSize.y += projectileSize.y * 0.5f;

            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(attackPoint.position, attackWarningSize, angle, time, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }
}
