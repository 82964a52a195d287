/*
 * Runs a charging unit: on the server, ChargeAttack fixes chargeDir, grants super armor, freezes
 * steering and tells clients to play the wind-up and show a warning line, then StartCharge sets
 * the synced isCharging flag. While that flag is set, Update spawns directional trail effects on
 * every peer. On the server it also keeps a melee hitbox, can spray projectiles, moves the unit
 * along chargeDir and reflects it off walls. The charge ends on every bounceCount-th bounce, on a
 * stall, or through CancelCurrentAction, and the animation state machine follows isCharging back
 * to IDLE.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Unit_GolemBall : UnitAvatar
{
    [Header("Golem Ball")]
    public List<Unit_LibraryLivingStatue_Fragment> breakFxFragments = new();
    /// <summary>
    /// One effect per equal angle sector, in order of increasing angle, with sector 0 centred on
    /// angle zero; spawned each time chargingFxTimer fires.
    /// </summary>
    public GameObject[] chargingFxByDirection = new GameObject[0];
    Timer chargingFxTimer = new(0.1f);  

    [Header("Charge")]
    public NewWeaponFireData chargedFireData;
    public StudioEventEmitter crashSoundEvent;

    public float chargingMoveSpeed = 10;
    /// <summary>
    /// Every bounceCount-th wall hit ends the charge; it is used as a modulo divisor, so it must be
    /// positive because zero throws.
    /// </summary>
    public int bounceCount = 5;
    /// <summary>
    /// Unit direction of the charge, set in ChargeAttack and reflected off walls in Update.
    /// </summary>
    Vector2 chargeDir = Vector2.zero;
    Trigger chargeAttackTrigger = new();

    /// <summary>
    /// Written only on the server and synced so clients run the trail effects and leave
    /// ATTACK_CYCLE when it clears.
    /// </summary>
    [SyncVar]
    public bool isCharging;
    /// <summary>
    /// Wall and stall checks are skipped until this timer has accumulated enough time since
    /// StartCharge reset it.
    /// </summary>
    Timer chargeMinTimer = new(0.5f, false, false);

    [Header("Fire Projectile")]
    public bool isCreateProjectile;
    public GameObject projectilePrefab;

    Vector3 prevPos;
    /// <summary>
    /// Incremented per bounce and not cleared when a charge starts, so the stop test uses the
    /// running total.
    /// </summary>
    int hitCount;

    /// <summary>
    /// Set only on the server, from ChargeAttack until EndAttackAnimation; while true, ChargeAttack
    /// is ignored.
    /// </summary>
    public bool IsAttacking
    {
        get;
        private set;
    }

    MeleeCollision currentChargedAttack;
    UI_AOEWarning_MeleeAttackLine attackWarningObject;

    protected override void Update()
    {
        base.Update();

        // Drops the reference once the warning has despawned elsewhere, so CancelCurrentAction
        // does not despawn it a second time.
        if(attackWarningObject != null && attackWarningObject.IsSpawned == false)
        {
            attackWarningObject = null;
        }

        if (isCharging)
        {
            // 회전 이펙트 생성
            if (chargingFxTimer.Update(Time.deltaTime))
            {
                if (chargingFxByDirection.Length > 0)
                {
                    // Half a sector is added so each sector is centred on its direction. With 8
                    // effects, div is 45: an angle of 30 gives 52.5 and index 1, while -30 gives
                    // -7.5, then 352.5 and index 7. A value past the last sector wraps to 0.
                    float div = 360f / chargingFxByDirection.Length;
                    float value = BratavexUtility.GetAngleFromVector(chargeDir) + div * 0.5f;

                    if (value < 0)
                        value += 360;

                    int index = Mathf.FloorToInt(value / div);

                    if (index >= chargingFxByDirection.Length)
                        index = 0;

                    SpriteFx.Pool.Spawn(chargingFxByDirection[index], transform.position);
                }
            }

            // Everything below runs only on the server; clients only render the trail.
            if (!isServer)
                return;

            // 랜덤 퍼짐 투사체 발사
            if (isCreateProjectile)
            {
                if (projectileTimer.Update(Time.deltaTime))
                {
                    // Each time projectileTimer fires, a bullet is aimed at a random point within
                    // 2.5 units of the unit.
                    Bullet.Pool.Spawn(
                    projectilePrefab,
                    this.transform.position,
                    false,
                    EDamageFromType.DirectAttack,
                    "BasicAttack",
                    RequestStandardDamage(),
                    25,
                    1f,
                    this,
                    GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    0.25f,
                    this.transform.position,
                    (Vector2)this.transform.position + UnityEngine.Random.insideUnitCircle * 2.5f);
                }
            }

            // 바라보는 방향으로 돌진 공격 판정 생성
            if (currentChargedAttack == null)
            {
                // Creates the hitbox whenever none is stored; the callback stores it so later
                // frames reuse it until the charge ends.
                chargedFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false,
                    this, this.transform.position, CurrentLookingPosition, 0, (idx, obj) => { currentChargedAttack = obj as MeleeCollision; });
            }

            // 진행 방향에 부딪히면 벽에 튕기도록 설정 
            if (chargeMinTimer.Check())
            {
                bool stopCharge = false;
                bool newChargeAttack = false;

                // The else-if chain reflects only one axis per frame. Abs points that component
                // away from the touched side, e.g. (-0.6, 0.8) hitting a left wall becomes (0.6,
                // 0.8).
                if (TopdownRigidbody.collisions.left)
                {
                    chargeDir.x = UnityEngine.Mathf.Abs(chargeDir.x);
                    newChargeAttack = true;
                }
                else if(TopdownRigidbody.collisions.right)
                {
                    chargeDir.x = -UnityEngine.Mathf.Abs(chargeDir.x);
                    newChargeAttack = true;
                }
                else if(TopdownRigidbody.collisions.above) 
                {
                    chargeDir.y = -UnityEngine.Mathf.Abs(chargeDir.y);
                    newChargeAttack = true;
                }
                else if (TopdownRigidbody.collisions.below)
                {
                    chargeDir.y = UnityEngine.Mathf.Abs(chargeDir.y);
                    newChargeAttack = true;
                }

                if (newChargeAttack)
                {
                    crashSoundEvent.Play();
                    TopdownRigidbody.Direction = chargeDir.x;

                    hitCount++;
                    // With bounceCount 5, bounces 1 to 4 keep going and the fifth stops the
                    // charge.
                    if (hitCount % bounceCount == 0)
                        stopCharge = true;
                }

                Vector3 moved = transform.position - prevPos;

                // && binds tighter than ||, so the stall timer advances only when no bounce stop
                // occurred and the unit moved less than one unit since prevPos; a frame moving one
                // unit or more resets it instead.
                if (stopCharge || moved.magnitude < 1f && stopCheckTimer.Update(Time.deltaTime))
                {
                    // Clearing the SyncVar stops the trail on clients and lets the FSM go from
                    // ATTACK_CYCLE to IDLE.
                    isCharging = false;
                    EndAttackAnimation();
                    TurnOffSuperArmor();

                    if (currentChargedAttack != null) 
                    {
                        currentChargedAttack.Despawn();
                        currentChargedAttack = null;
                    }
                }
                else if (moved.magnitude >= 1f)
                    stopCheckTimer.SetTimer(0);
            }
            else
                chargeMinTimer.AddTimer(Time.deltaTime);

            // 돌진 방향으로 부드럽게 이동
            if (transformAuthority)
            {
                // Rechecked because the stop logic above may have just cleared isCharging. prevPos
                // is stored right after the move request as the baseline for the next frame's
                // stall test.
                if (isCharging)
                {
                    TopdownRigidbody.RequestMove(chargingMoveSpeed * Time.deltaTime * chargeDir);
                    prevPos = transform.position;
                }
            }
        }
    }

    Timer stopCheckTimer = new(2);
    public Timer projectileTimer = new(0.5f);

    /// <summary>
    /// The charge states hang on two signals: the client-side trigger enters ATTACK_READY, and the
    /// synced isCharging drives ATTACK_CYCLE and the return to IDLE.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> results = base.SetAnimationTransition();
        results.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
        results.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput)));

        results.Add(new FSMTransitionMetadata("IDLE", "ATTACK_READY", new FSMTransitionCriteria(() => chargeAttackTrigger.IsTriggered())));
        results.Add(new FSMTransitionMetadata("MOVE", "ATTACK_READY", new FSMTransitionCriteria(() => chargeAttackTrigger.IsTriggered())));
        results.Add(new FSMTransitionMetadata("ATTACK_READY", "ATTACK_CYCLE", new FSMTransitionCriteria(() => isCharging), true));
        results.Add(new FSMTransitionMetadata("ATTACK_CYCLE", "IDLE", new FSMTransitionCriteria(() => isCharging == false)));

        return results;
    }

    [ClientRpc]
    public void RpcSetChargeAttackAnimation()
    {
        chargeAttackTrigger.SetValue(true);
    }

    protected override void DieClientside()
    {
        base.DieClientside();

        // 파편 확산/부숴지는 연출
        if (breakFxFragments.Count > 0)
        {
            // Reparenting to this unit's parent takes the fragments out of its hierarchy, so they
            // stay active and placed independently of the dying unit.
            foreach (Unit_LibraryLivingStatue_Fragment fragment in breakFxFragments)
            {
                Component comp = fragment;
                comp.transform.SetParent(this.transform.parent);
                comp.gameObject.SetActive(true);
            }
        }
    }

    [ClientRpc]
    public void RpcSetSteeringSpeed(float value)
    {
        steeringSpeed = value;
    }

    [ClientRpc]
    public void RpcSetLookAtAimedDir(bool value)
    {
        lookAtAimedDir = value;
    }

    /// <summary>
    /// Runs on every peer; synced and RPC state is changed only on the server, and local references
    /// are cleared everywhere.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        EndAttackAnimation();

        // 돌진 이펙트가 있는 상태를 취소
        if (isServer)
            isCharging = false;
        // Reset on every peer so a pending wind-up trigger cannot move the FSM into ATTACK_READY
        // afterwards.
        chargeAttackTrigger.SetValue(false);

        // 공격 경고 취소
        if(attackWarningObject != null)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        if (currentChargedAttack != null)
        {
            currentChargedAttack.Despawn();
            currentChargedAttack = null;
        }

        if (isServer)
        {
            RpcSetLookAtAimedDir(true);
            RpcSetSteeringSpeed(1);
        }
    } 

    public void BeginAttackAnimation()
    {
        if (!isServer) return;
        IsAttacking = true;
    }

    /// <summary>
    /// Only the first call after an attack restores steering, so both the stop path in Update and
    /// CancelCurrentAction can call it.
    /// </summary>
    public void EndAttackAnimation()
    {
        if (!isServer) return;
        if (!IsAttacking) return;

        IsAttacking = false;

        RpcSetSteeringSpeed(1);
    }

    /// <summary>
    /// Super armor gets a quarter of MaxHp, e.g. 100 for 400 MaxHp. chargeDir is fixed here from
    /// the look position, and StartCharge relies on it.
    /// </summary>
    public void ChargeAttack()
    {
        if (!isServer) return;
        if (IsAttacking) return;

        TurnOnSuperArmor(MaxHp * 0.25f);
        IsAttacking = true;

        // 유닛이 돌진할 벡터를 구한다.
        chargeDir = (CurrentLookingPosition - (Vector2)transform.position).normalized;

        // 제자리에 선 상태에서 돌진 공격을 준비한다.
        RpcSetSteeringSpeed(0);
        RpcSetLookAtAimedDir(false);
        RpcSetChargeAttackAnimation();
        RpcCreateChargeAttackWarning();
    }

    /// <summary>
    /// Must follow ChargeAttack, which sets chargeDir; resetting chargeMinTimer makes the wall
    /// checks wait again.
    /// </summary>
    public void StartCharge()
    {
        if (!isServer) return;

        // 돌진 시작
        isCharging = true;
        chargeMinTimer.SetTimer(0);
    }

    [ClientRpc]
    public void RpcCreateChargeAttackWarning()
    {
        // Shown when there is no CombatManager or it allows warnings for this unit. The first size
        // component comes from the charge attack's projectile size at the aim angle, and the
        // second is fixed at 8.
        if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float angle = BratavexUtility.GetAngleFromVector((CurrentLookingPosition - (Vector2)transform.position).normalized);
            Vector2 size = new Vector2(chargedFireData.GetProjectileSize(angle).x, 8);
            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(this.transform.position, size, angle,
                0.75f, 0.5f,
                AOEWarningFactory.HostileWarningColor);
        }
    }
}
