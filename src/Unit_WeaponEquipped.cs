using System;
using System.Collections.Generic;
using UnityEngine;
using HeathenEngineering.SteamworksIntegration;

/// <summary>
/// 무기를 장비한 유닛의 모델 스크립트.
/// 사용하는 곳: 플레이어블 캐릭터, 전투형 보조유닛
/// </summary>
public class Unit_WeaponEquipped : UnitAvatar
{
    #region 주요 인스펙터

    [Header("Weapon Equipped Unit")]
    [SerializeField] public bool canLookBack;

    #region 공격 애니메이션

    /// <summary>
    /// One entry per attack animation; name must match the FSM state names, and loop entries also
    /// need a NAME_STOP state.
    /// </summary>
    [Serializable]
    public struct AttackAnimationData
    {
        public string name;
        public bool canLookBack;
        public bool isLoopAnimation;
    }

    /// <summary>
    /// 보유한 공격 애니메이션 목록 (인스펙터 설정)
    /// </summary>
    [SerializeField] public List<AttackAnimationData> attackAnimationDatas = new()
    {
        new() { name = "GREATSWORDSWING", canLookBack = true, isLoopAnimation = false },
        new() { name = "WHIRLWINDREADY", canLookBack = false, isLoopAnimation = true }
    };

    /// <summary>
    /// 공격 애니메이션 트리거
    /// </summary>
    Dictionary<string, Trigger> attackAnimationTriggers = new();

    /// <summary>
    /// 공격 애니메이션 트리거 이니셜라이즈
    /// </summary>
    void InitializeAttackAnimationTriggers()
    {
        // Dictionary.Add throws on a duplicate name, so each attack name in the list must be
        // unique and must not end up equal to another entry's NAME_STOP key.
        foreach (AttackAnimationData data in attackAnimationDatas)
        {
            attackAnimationTriggers.Add(data.name, new(false));
            if (data.isLoopAnimation)
            {
                // Loop animations get a separate stop trigger keyed NAME_STOP;
                // RequestCustomSpriteAnimation sets it by that exact key.
                attackAnimationTriggers.Add(data.name + "_STOP", new(false));
            }
        }
    }

    /// <summary>
    /// Unknown names return false instead of throwing, so FSM conditions can probe any name. The
    /// check goes through IsTriggered on the stored trigger.
    /// </summary>
    public bool CheckAttackAnimation(string name)
    {
        if (attackAnimationTriggers.ContainsKey(name) && attackAnimationTriggers[name].IsTriggered())
        {
            return true;
        }

        return false;
    }

    #endregion

    #region 유닛 - 대쉬
    [Header("Dash")]
    public int dashCount = 2;
    #endregion

    #region 유닛 - 무기
    [Header("Weapon")]
    public WeaponControllerSimple weaponController;

    public enum AttackType { Melee, Range }
    public AttackType attackType;
    #endregion

    #region 애니메이션 이벤트
    /// <summary>
    /// 무기 공격 모션 시작 시 콜백
    /// </summary>
    public event Action onBeginAttackAnimation;

    /// <summary>
    /// 무기 공격 모션 종료 시 콜백
    /// </summary>
    public event Action onEndAttackAnimation;
    #endregion

    #endregion

    /// <summary>
    /// Set and cleared only through the Attack_Start / Attack_Stop requests, and cleared on cancel;
    /// drives the generic ATTACK and ATTACK_BACK states.
    /// </summary>
    bool attackingAnimationRequest;

    #region 초기화

    protected override void Start()
    {
        base.Start();

        // Triggers are built in Start, so RequestCustomSpriteAnimation before Start finds no
        // attack keys and only logs a warning.
        InitializeAttackAnimationTriggers();
    }

    #endregion

    #region 업데이트

    protected override void Update()
    {
        base.Update();

        // A warning whose pooled object is no longer spawned is dropped here, so the melee and
        // range references never outlive it.
        if (warningInstance)
        {
            if (warningInstance.IsSpawned)
            {
                // The warning follows the current aim every frame while it is alive, not just the
                // direction at StartAttack.
                Vector3 dir = (Vector3)CurrentLookingPosition - transform.position;
                switch (attackWarningType)
                {
                    case AttackType.Melee:
                        meleeWarning.SetAngle(dir.GetAngle());
                        break;
                    case AttackType.Range:
                        rangeWarning.SetFromTo(
                            transform.position,
                            transform.position + dir.normalized * rangeWarningDistance);
                        break;
                }
            }
            else
            {
                warningInstance = null;
                meleeWarning = null;
                rangeWarning = null;
            }
        }

        // Runs every frame with no null check, so weaponController must be assigned on every
        // instance.
        weaponController.aimedPositionClientside = CurrentLookingPosition;
    }

    #endregion

    #region 초기화
    public override void OnStartServer()
    {
        base.OnStartServer();

        // 이건 서버에서만 걸어줌, 실제 측정은 서버에서만 이뤄지니까.
        {
            AddCustomStat(ECustomStat.PhysicalDamage, attack);
            AddCustomStat(ECustomStat.FireDamage, attack);
            AddCustomStat(ECustomStat.IceDamage, attack);
            AddCustomStat(ECustomStat.LightningDamage, attack);
            // DashCount is only seeded here on the server; changing the dashCount field after
            // start does not update the stat.
            AddCustomStat(ECustomStat.DashCount, dashCount);
        }

        // 애니메이션 이벤트 구독
        {
            // Subscribed on server start and removed in OnStopServer; keep the two in step or the
            // handlers pile up across restarts.
            weaponController.OnEndAttackAnimation += OnEndAttackAnimation;
            weaponController.OnBeginAttackAnimation += OnBeginAttackAnimation;
        }
    }

    /// <summary>
    /// 구독 해제
    /// </summary>
    public override void OnStopServer()
    {
        base.OnStopServer();

        weaponController.OnEndAttackAnimation -= OnEndAttackAnimation;
        weaponController.OnBeginAttackAnimation -= OnBeginAttackAnimation;
    }

    #endregion

    #region 장비

    public void EquipWeapon(WeaponEntity weapon)
    {
        weaponController.EquipWeapon(false, weapon.id, false);
    }

    #endregion

    #region FSM 트리거 메타데이터

    /// <summary>
    /// The FSM states named here (IDLE, MOVE, ATTACK, the _BACK and _STOP variants) must exist in
    /// the animation set for this unit.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> result = base.SetAnimationTransition();

        // 뒤돌아보기 가능한 유닛인 경우
        if (canLookBack)
        {
            // 이동가능시 뒤돌아보는 모션
            {
                // IDLE_BACK->IDLE: 이동은 하지 않지만 앞만 바라보는 경우
                result.Add(new("IDLE_BACK", "IDLE", new(() => (!weaponController.isUpsideAimed)), false));

                // IDLE->IDLE_BACK: 이동은 하지 않지만 뒤돌아보는 경우
                result.Add(new("IDLE", "IDLE_BACK", new(() => (weaponController.isUpsideAimed)), false));

                // MOVE_BACK->MOVE: 이동은 하면서 앞만 바라보는 경우
                result.Add(new("MOVE_BACK", "MOVE", new(() => (!weaponController.isUpsideAimed)), false));

                // MOVE->MOVE_BACK: 이동은 하면서 뒤도 바라보는 경우
                result.Add(new("MOVE", "MOVE_BACK", new(() => (weaponController.isUpsideAimed)), false));
            }

            // 평소 이동 중간 트리거 구현
            {
                // IDLE->MOVE: 이동 입력이 들어오고 앞을 바라보는 경우
                result.Add(new("IDLE", "MOVE", new(() => (!weaponController.isUpsideAimed) && TopdownRigidbody.IsGrounded && IsAvailableMoveByInput), false));

                // IDLE<-MOVE: 이동 입력이 들어오지 않고 앞을 바라보는 경우
                result.Add(new("MOVE", "IDLE", new(() => (!weaponController.isUpsideAimed) && (!IsAvailableMoveByInput)), false));
            }

            // 평소 공격 중간 트리거 구현
            {
                // IDLE->ATTACK: 공격 트리거가 활성화 되었고 앞을 바라보는 경우
                result.Add(new("IDLE", "ATTACK", new(() => (!weaponController.isUpsideAimed) && attackingAnimationRequest), false));

                // MOVE->ATTACK: 공격 트리거가 활성화 되었고 앞을 바라보는 경우
                result.Add(new("MOVE", "ATTACK", new(() => (!weaponController.isUpsideAimed) && attackingAnimationRequest), false));

                // ATTACK->IDLE: 공격 트리거가 비활성화 된 경우
                result.Add(new("ATTACK", "IDLE", new(() => (!attackingAnimationRequest)), false));
            }

            // 뒤돌아 이동 중간 중간 트리거 구현
            {
                // IDLE_BACK->MOVE_BACK: 이동 입력이 들어오고 뒤돌아보는 경우
                result.Add(new("IDLE_BACK", "MOVE_BACK", new(() => (weaponController.isUpsideAimed) && TopdownRigidbody.IsGrounded && IsAvailableMoveByInput), false));

                // IDLE_BACK<-MOVE_BACK: 이동 입력이 들어오지 않고 뒤돌아보는 경우
                result.Add(new("MOVE_BACK", "IDLE_BACK", new(() => (weaponController.isUpsideAimed) && (!IsAvailableMoveByInput)), false));

                // IDLE_BACK->ATTACK_BACK: 공격 트리거가 활성화 되었고 크게 뒤돌아본 경우
                result.Add(new("IDLE_BACK", "ATTACK_BACK", new(() => ((weaponController.isUpsideAimed) && attackingAnimationRequest)), false));

                // MOVE_BACK->ATTACK_BACK: 공격 트리거가 활성화 되었고 크게 뒤돌아본 경우
                result.Add(new("MOVE_BACK", "ATTACK_BACK", new(() => ((weaponController.isUpsideAimed) && attackingAnimationRequest)), false));

                // ATTACK_BACK->IDLE_BACK: 공격 트리거가 비활성화 된 경우
                result.Add(new("ATTACK_BACK", "IDLE_BACK", new(() => (!attackingAnimationRequest)), false));
            }

            // 공격 애니메이션 구간 구현
            // 뒤돌아보기 가능한 공격 애니메이션인 경우
            foreach (AttackAnimationData data in attackAnimationDatas)
            {
                // Look-back attacks get a separate NAME_BACK state picked by isUpsideAimed. The
                // _BACK route still uses the NAME trigger, so one request covers both facings.
                if (data.canLookBack)
                {
                    // IDLE->XXX : 원한다면 아무때나 공격 가능
                    result.Add(new(
                        "IDLE",
                        data.name,
                        new(() => (!weaponController.isUpsideAimed) && CheckAttackAnimation(data.name)), false));

                    // MOVE->XXX : 원한다면 아무때나 공격 가능
                    result.Add(new(
                        "MOVE",
                        data.name,
                        new(() => (!weaponController.isUpsideAimed) && CheckAttackAnimation(data.name)), false));

                    // IDLE_BACK->XXX_BACK : 원한다면 아무때나 공격 가능
                    result.Add(new(
                        "IDLE_BACK",
                        data.name + "_BACK",
                        new(() => (weaponController.isUpsideAimed) && CheckAttackAnimation(data.name)), false));

                    // MOVE_BACK->XXX_BACK : 원한다면 아무때나 공격 가능
                    result.Add(new(
                        "MOVE_BACK",
                        data.name + "_BACK",
                        new(() => (weaponController.isUpsideAimed) && CheckAttackAnimation(data.name)), false));

                    // One-shot attacks get an unconditional exit with the final flag true, so they
                    // leave as soon as the FSM allows rather than waiting for a trigger.
                    if (!data.isLoopAnimation)
                    {
                        // XXX->IDLE : 일회성 공격 애니메이션의 경우 공격 시작 즉시, 애니메이션 종료 (앞만 바라봄)
                        result.Add(new(
                            data.name,
                            "IDLE",
                            new(() => true), true));

                        // XXX_BACK->IDLE_BACK : 일회성 공격 애니메이션의 경우 공격 시작 즉시, 애니메이션 종료 (뒤도 바라봄)
                        result.Add(new(
                            data.name + "_BACK",
                            "IDLE_BACK",
                            new(() => true), true));
                    }
                    else
                    {
                        // XXX->XXX_STOP : 루프 공격 애니메이션의 경우, 중단 트리거가 있으면 애니메이션 끝 (앞만 바라봄)
                        result.Add(new(
                            data.name,
                            data.name + "_STOP",
                            new(() => CheckAttackAnimation(data.name + "_STOP")), false));

                        // XXX_BACK->XXX_STOP_BACK : 루프 공격 애니메이션의 경우, 중단 트리거가 있으면 애니메이션 끝 (뒤도 바라봄)
                        result.Add(new(
                            data.name + "_BACK",
                            data.name + "_STOP_BACK",
                            new(() => CheckAttackAnimation(data.name + "_STOP")), false));

                        // XXX->IDLE : 루프 공격 애니메이션의 경우, 애니메이션 종료 (앞만 바라봄)
                        result.Add(new(
                            data.name + "_STOP",
                            "IDLE",
                            new(() => true), true));

                        // XXX_BACK->IDLE_BACK : 루프 공격 애니메이션의 경우, 애니메이션 종료 (뒤도 바라봄)
                        result.Add(new(
                            data.name + "_STOP_BACK",
                            "IDLE_BACK",
                            new(() => true), true));
                    }
                }
                else
                {
                    // IDLE->XXX : 원한다면 아무때나 공격 가능 (앞만 바라봄)
                    result.Add(new(
                        "IDLE",
                        data.name,
                        new(() => CheckAttackAnimation(data.name)), false));

                    // MOVE->XXX : 원한다면 아무때나 공격 가능 (앞만 바라봄)
                    result.Add(new(
                        "MOVE",
                        data.name,
                        new(() => CheckAttackAnimation(data.name)), false));

                    // IDLE_BACK->XXX : 원한다면 아무때나 공격 가능 (뒤도 바라봄)
                    result.Add(new(
                        "IDLE_BACK",
                        data.name,
                        new(() => CheckAttackAnimation(data.name)), false));

                    // MOVE_BACK->XXX : 원한다면 아무때나 공격 가능 (뒤도 바라봄)
                    result.Add(new(
                        "MOVE_BACK",
                        data.name,
                        new(() => CheckAttackAnimation(data.name)), false));

                    // Attacks without look-back enter the forward state even from the _BACK
                    // states, so the unit turns forward for the attack.
                    if (!data.isLoopAnimation)
                    {
                        // XXX->IDLE : 일회성 공격 애니메이션의 경우 공격 시작 즉시, 애니메이션 종료
                        result.Add(new(
                            data.name,
                            "IDLE",
                            new(() => true), true));
                    }
                    else
                    {
                        // XXX->XXX_STOP : 루프 공격 애니메이션의 경우, 중단 트리거가 있으면 애니메이션 끝
                        result.Add(new(
                            data.name,
                            data.name + "_STOP",
                            new(() => CheckAttackAnimation(data.name + "_STOP")), false));

                        // XXX->IDLE : 루프 공격 애니메이션의 경우, 애니메이션 종료
                        result.Add(new(
                            data.name + "_STOP",
                            "IDLE",
                            new(() => true), true));
                    }

                }
            }

        }
        else
        {
            #region 정방향으로만 보는 경우
            {
                // IDLE->MOVE: 이동 입력이 들어온 경우
                result.Add(new("IDLE", "MOVE", new(() => TopdownRigidbody.IsGrounded && IsAvailableMoveByInput), false));

                // IDLE<-MOVE: 이동 입력이 들어오지 않은 경우
                result.Add(new("MOVE", "IDLE", new(() => !IsAvailableMoveByInput), false));

                // IDLE->ATTACK: 공격 트리거가 활성화 되었고 앞을 바라보는 경우
                result.Add(new("IDLE", "ATTACK", new(() => attackingAnimationRequest), false));

                // MOVE->ATTACK: 공격 트리거가 활성화 되었고 앞을 바라보는 경우
                result.Add(new("MOVE", "ATTACK", new(() => attackingAnimationRequest), false));

                // ATTACK->IDLE: 공격 트리거가 비활성화 된 경우
                result.Add(new("ATTACK", "IDLE", new(() => !attackingAnimationRequest), false));

                // 공격 애니메이션 구간 구현
                foreach (AttackAnimationData data in attackAnimationDatas)
                {
                    // IDLE->XXX : 원한다면 아무때나 공격 가능 (앞만 바라봄)
                    result.Add(new(
                        "IDLE",
                        data.name,
                        new(() => CheckAttackAnimation(data.name)), false));

                    // MOVE->XXX : 원한다면 아무때나 공격 가능 (앞만 바라봄)
                    result.Add(new(
                        "MOVE",
                        data.name,
                        new(() => CheckAttackAnimation(data.name)), false));

                    // IDLE_BACK->XXX : 원한다면 아무때나 공격 가능 (뒤도 바라봄)
                    result.Add(new(
                        "IDLE_BACK",
                        data.name,
                        new(() => CheckAttackAnimation(data.name)), false));

                    // MOVE_BACK->XXX : 원한다면 아무때나 공격 가능 (뒤도 바라봄)
                    result.Add(new(
                        "MOVE_BACK",
                        data.name,
                        new(() => CheckAttackAnimation(data.name)), false));

                    // Units that never look back still get entries from IDLE_BACK and MOVE_BACK,
                    // with the same triggers as the forward states.
                    if (!data.isLoopAnimation)
                    {
                        // XXX->IDLE : 일회성 공격 애니메이션의 경우 공격 시작 즉시, 애니메이션 종료
                        result.Add(new(
                            data.name,
                            "IDLE",
                            new(() => true), true));
                    }
                    else
                    {
                        // XXX->XXX_STOP : 루프 공격 애니메이션의 경우, 중단 트리거가 있으면 애니메이션 끝
                        result.Add(new(
                            data.name,
                            data.name + "_STOP",
                            new(() => CheckAttackAnimation(data.name + "_STOP")), false));

                        // XXX->IDLE : 루프 공격 애니메이션의 경우, 애니메이션 종료
                        result.Add(new(
                            data.name + "_STOP",
                            "IDLE",
                            new(() => true), true));
                    }
                }
            }
            #endregion
        }

        return result;
    }
    #endregion

    #region 공통 메서드

    /// <summary>
    /// Ordering: despawn the warning, reset steering, release both attack buttons, then fire the
    /// end callback so listeners see a stopped unit.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // Clears all three references together so Update does not move a despawned warning.
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
            meleeWarning = null;
            rangeWarning = null;
        }

        // 이동 속도 복구
        steeringSpeed = 1.0f;

        // Both Stop methods return early if their button is not held, so calling them here is
        // harmless when no attack is running.
        StopAttack();
        StopSpecialAttack();

        onEndAttackAnimation?.Invoke();
    }

    /// <summary>
    /// The client-side half of the cancel: every attack trigger is reset so the FSM cannot re-enter
    /// an attack state after a cancel.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // 모든 커스텀 애니메이션 트리거 클리어
        attackingAnimationRequest = false;
        foreach (var i in attackAnimationTriggers)
        {
            i.Value.SetValue(false);
        }
    }

    /// <summary>
    /// Attack_Start and Attack_Stop are reserved words and take priority over any attack animation
    /// with the same name.
    /// </summary>
    public override void RequestCustomSpriteAnimation(string request)
    {
        // 특수한 경우 
        if (request == "Attack_Start")
        {
            attackingAnimationRequest = true;
            return;
        }
        else if (request == "Attack_Stop")
        {
            attackingAnimationRequest = false;
            return;
        }

        // 공격 애니메이션
        if (attackAnimationTriggers.ContainsKey(request))
        {
            attackAnimationTriggers[request].SetValue(true);

            return;
        }

        // 이도 저도 아닌 경우엔 경고
        Debug.LogWarning("커스텀 스프라이트 애니메이션 지정되지 않음 : " + request);
    }

    bool isAttackButtonDown;
    /// <summary>
    /// Guarded by isAttackButtonDown, so repeated calls before StopAttack neither re-press the
    /// weapon nor respawn the warning.
    /// </summary>
    public void StartAttack(float expectedReleaseTriggerTime = 0f)
    {
        if (isAttackButtonDown) return;
        isAttackButtonDown = true;

        attackPhase = EMonsterAttackPhase.Ready;
        weaponController.AttackButtonDown(CurrentLookingPosition - (Vector2)transform.position, 0);

        if (showAttackWarning)
        {
            // Only the pooled warning object is despawned here; the old melee or range reference
            // is overwritten below.
            if (warningInstance != null)
            {
                warningInstance.Despawn();
                warningInstance = null;
            }

            // With no CombatManager present the warning is always shown; otherwise the manager
            // decides per unit.
            if ((CombatManager.Instance == false) || (CombatManager.Instance.CheckAttackWarningVisible(this)))
            {
                Vector3 dir = (Vector3)CurrentLookingPosition - transform.position;
                switch (attackWarningType)
                {
                    case AttackType.Melee:
                        // The melee line uses a fixed 0.5 argument next to the configured area and
                        // time; the range line lasts expectedReleaseTriggerTime instead.
                        meleeWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine(
                            transform.position,
                            meleeWarningArea,
                            dir.GetAngle(),
                            meleeWarningTime,
                            0.5f,
                            AOEWarningFactory.HostileWarningColor);
                        warningInstance = meleeWarning.GetComponent<UI_ObjectPoolable>();
                        break;
                    case AttackType.Range:
                        rangeWarning = AOEWarningFactory.CreateAoe_RangeAttackLine(
                            transform.position,
                            transform.position + dir.normalized * rangeWarningDistance,
                            AOEWarningFactory.HostileWarningColor,
                            expectedReleaseTriggerTime);
                        warningInstance = rangeWarning.GetComponent<UI_ObjectPoolable>();
                        break;
                }
            }
        }
    }

    public void StopAttack()
    {
        if (isAttackButtonDown == false) return;
        isAttackButtonDown = false;

        // The attack phase goes back to None on release, matching Ready set on press.
        attackPhase = EMonsterAttackPhase.None;
        weaponController.AttackButtonUp();
    }

    bool isSubAttackButtonDown;
    /// <summary>
    /// Uses its own pressed flag, so the main and special attacks can be held at the same time, but
    /// both write the shared attackPhase.
    /// </summary>
    public void StartSpecialAttack()
    {
        if (isSubAttackButtonDown) return;
        isSubAttackButtonDown = true;

        attackPhase = EMonsterAttackPhase.Ready;
        weaponController.SubAttackButtonDown(CurrentLookingPosition - (Vector2)transform.position);
    }

    public void StopSpecialAttack()
    {
        if (isSubAttackButtonDown == false) return;
        isSubAttackButtonDown = false;

        attackPhase = EMonsterAttackPhase.None;
        weaponController.SubAttackButtonUp();
    }

    /// <summary>
    /// The swing id is not passed on; listeners only learn that a swing began.
    /// </summary>
    public void OnBeginAttackAnimation(int swingId)
    {
        onBeginAttackAnimation?.Invoke();
    }

    public void OnEndAttackAnimation()
    {
        onEndAttackAnimation?.Invoke();
    }

    #endregion
    #region 공격 사전 경고
    [Header("Warning")]
    [SerializeField] public bool showAttackWarning = true;
    [SerializeField] public AttackType attackWarningType;
    UI_ObjectPoolable warningInstance;
    UI_AOEWarning_MeleeAttackLine meleeWarning;
    UI_AOEWarning_RangeAttackLine rangeWarning;

    // Melee용
    [Header("MeleeWarning")]
    [SerializeField] public float meleeWarningTime = 1.5f;
    [SerializeField] public Vector2 meleeWarningArea = new(2f, 3f);

    // Range용
    [Header("RangeWarning")]
    [SerializeField] public float rangeWarningDistance = 3f;
    #endregion

    #region 팔로워 투명도
    public override void UpdateFollowerTransparency(int ownerIndex)
    {
        base.UpdateFollowerTransparency(ownerIndex);

        // Stays 0 (fully opaque) for any ownerIndex other than 0 or 1. Index 0 reads PartyMemberFX
        // with default 1, index 1 reads MyFX with default 0.
        int modelAlpha = 0;
        if (ownerIndex == 0)
        {
            modelAlpha = OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1);
        }
        else if (ownerIndex == 1)
        {
            modelAlpha = OptionsBinding.Instance.Options.GetInt("MyFX", 0);
        }

        // Every link in the weapon chain may be missing, for example before a weapon is equipped;
        // then the option is skipped.
        if (weaponController && weaponController.currentWeapon && weaponController.currentWeapon.mainWeaponBody && weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer)
        {
            // Option values map to alpha: 1 gives 0.5, 2 gives 0.15, 3 gives 0, anything else
            // gives 1. Only the main weapon sprite is changed.
            switch (modelAlpha)
            {
                case 1:
                    weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer.color = new(1, 1, 1, 0.5f);
                    break;
                case 2:
                    weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer.color = new(1, 1, 1, 0.15f);
                    break;
                case 3:
                    weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer.color = new(1, 1, 1, 0f);
                    break;
                default:
                    weaponController.currentWeapon.mainWeaponBody.weaponSpriteRenderer.color = new(1, 1, 1, 1);
                    break;
            }
        }
    }
    #endregion
}
