/*
 * Carries out a unit's actions, mostly on the server: hit feedback with stun and snare, aiming,
 * walking and running velocity, dash and attack-move hooks, money, hp, max hp and healing, layered
 * shields, mp, and the debuff and buff lists. Server-side state goes through the Network-prefixed
 * setters, and client calls for money and hp go through Commands. StartHitFeedback sets hitStuck
 * and currentHitStuckLevel, and the transitions built in SetAnimationTransition read those two
 * values. Buffs are kept in a dictionary by ID and debuffs in a list, and each one leaves its
 * collection through its onDestroy event.
 */
using FMODUnity;
using FMOD.Studio;

using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

public partial class UnitAvatar : CombatBehaviour, IRandomID
    {
    /// <summary>
    /// Subclass hook, called last in StartHitFeedback with the final level, which may have been
    /// raised to the running one; the base does nothing.
    /// </summary>
    public virtual void OnStartHitFeedback(int hitLevel)
    {
        return;
    }

    /// <summary>
    /// Subclass hook, called from StopHitFeedback only when a hit feedback was actually running.
    /// </summary>
    public virtual void OnStopHitFeedback()
    {
    }

    /// <summary>
    /// 피격 경직을 시작합니다. hitLevel 1은 경직, 2는 브레이크, 3은 다운, 그 위는 강한 피격(아머 브레이크, 사망, 추락)이며
    /// 999 이상은 StopHitFeedback이 불리거나 maxTime이 지날 때까지 쓰러져 있습니다. staggeringScale(0~1)은 같은 단계 안의
    /// 세기로 회복 시간을 늘리고, maxTime은 회복 시간의 상한입니다(999 = 사실상 무한). 회복은 Update의 hitRestoreTimer가 합니다.
    /// </summary>
    [Server]
    public void StartHitFeedback(int hitLevel, float staggeringScale = 0f, float maxTime = 999f)
    {
        // A weaker hit never lowers a hit feedback that is still running.
        if (hitStuck && currentHitStuckLevel > hitLevel)
            hitLevel = currentHitStuckLevel;

        // Example: level 2 with staggeringScale 0.5 gives Lerp(0.4, 0.75, 0.5) = 0.575 s, then
        // capped by maxTime. Mathf.Lerp clamps the scale to 0..1.
        float restoreTime;
        switch (hitLevel)
        {
            case 1: restoreTime = Mathf.Lerp(0.2f, 0.4f, staggeringScale); break;  // 경직
            case 2: restoreTime = Mathf.Lerp(0.4f, 0.75f, staggeringScale); break; // 브레이크
            case 3: restoreTime = Mathf.Lerp(0.75f, 1.25f, staggeringScale); break; // 다운
            // Any other level below 999, including 0 or less, gets a fixed 1.25 s whatever the
            // scale. Levels of 999 and above use maxTime itself.
            default: restoreTime = hitLevel >= 999 ? maxTime : 1.25f; break;
        }
        // Restarting the timer means a repeat hit refreshes the whole restore time. A weaker hit
        // during a stronger one restarts with the stronger level's time.
        hitRestoreTimer.time = Mathf.Min(restoreTime, maxTime);
        hitRestoreTimer.SetTimer(0f);

        // Movement is blocked once per hit feedback, so StopHitFeedback releases exactly one count.
        if (!hitStuck)
        {
            NetworkhitStuck = true;
            CanMove = false;
        }
        // The level is written on every call, so a stronger hit upgrades one that is already
        // running.
        NetworkcurrentHitStuckLevel = hitLevel;

        // Cancelling before the subclass hook clears running, the guard where enabled, the attack
        // dash and the stuck actors' actions.
        CancelCurrentAction();
        OnStartHitFeedback(hitLevel);
    }

    [Server]
    public void StopHitFeedback()
    {
        // Returning when not stuck keeps CanMove paired with the single CanMove = false in
        // StartHitFeedback.
        if (!hitStuck)
            return;

        NetworkhitStuck = false;
        NetworkcurrentHitStuckLevel = 0;
        CanMove = true;
        OnStopHitFeedback();
    }

    /// <summary>
    /// 모든 유닛이 공유하는 피격/사망 상태 전이입니다(IDLE, HITFEEDBACK, AIRBORNE, FALL, DEADAIRBORNE, DEADFALL).
    /// 하위 클래스는 이 목록에 자기 상태를 덧붙이며, 앞쪽 전이가 먼저 검사되므로 사망과 피격이 다른 동작보다 우선합니다.
    /// 피격은 CancelCurrentAction으로 IDLE에 돌아온 뒤 시작됩니다.
    /// </summary>
    public virtual List<FSMTransitionMetadata> SetAnimationTransition()
    {
        // A unit without a TopdownRigidbody always counts as grounded, so it goes to FALL or
        // DEADFALL and never to AIRBORNE or back to DEADAIRBORNE.
        FSMTransitionCriteria grounded = () => !TopdownRigidbody || TopdownRigidbody.IsGrounded;

        // A level 1 hit stays in HITFEEDBACK until hitStuck clears. Levels of 2 and above leave it
        // for AIRBORNE or FALL, and both of those return to IDLE when hitStuck clears.
        return new List<FSMTransitionMetadata>
        {
            // 사망: 피격 도중이나 대기 중에 죽으면 공중의 시체가 되고, 땅에 닿으면 쓰러진 시체가 됩니다.
            new("HITFEEDBACK", "DEADAIRBORNE", new FSMTransitionCriteria(() => IsDead)),
            new("IDLE", "DEADAIRBORNE", new FSMTransitionCriteria(() => IsDead)),
            new("DEADAIRBORNE", "DEADFALL", grounded),
            new("DEADFALL", "DEADAIRBORNE", new FSMTransitionCriteria(() => !grounded())),
            // 부활
            new("DEADFALL", "IDLE", new FSMTransitionCriteria(() => !IsDead)),

            // 피격: 단계 2 이상은 띄워지거나 넘어집니다.
            new("IDLE", "HITFEEDBACK", new FSMTransitionCriteria(() => hitStuck)),
            new("HITFEEDBACK", "AIRBORNE", new FSMTransitionCriteria(() => currentHitStuckLevel > 1 && !grounded())),
            new("HITFEEDBACK", "FALL", new FSMTransitionCriteria(() => currentHitStuckLevel > 1 && grounded())),
            new("HITFEEDBACK", "IDLE", new FSMTransitionCriteria(() => !hitStuck), true),
            new("AIRBORNE", "FALL", grounded),
            new("FALL", "AIRBORNE", new FSMTransitionCriteria(() => !grounded())),
            new("AIRBORNE", "IDLE", new FSMTransitionCriteria(() => !hitStuck)),
            new("FALL", "IDLE", new FSMTransitionCriteria(() => !hitStuck)),
        };
    }

    /// <summary>
    /// 무기 애니메이션 이벤트(WeaponControllerSimple.OnCustomAnimationRequest)로 들어온 커스텀 스프라이트 애니메이션 요청입니다.
    /// 기본 유닛에는 커스텀 애니메이션이 없어 경고만 남기며, 무기를 든 유닛이 재정의합니다.
    /// </summary>
    public virtual void RequestCustomSpriteAnimation(string request)
    {
        // The base only logs the request and plays nothing.
        Debug.LogWarning("커스텀 스프라이트 애니메이션 지정되지 않음 : " + request);
    }

    //Called on Server
    [Server]
    public virtual void CancelCurrentAction()
    {
        // StopRun(false) halves the running velocity instead of zeroing it, so some momentum
        // remains after the cancel.
        StopRun(false);
        RpcCancelCurrentAction();
        foreach (var component in stuckActors)
        {
            component.CancelAction();
        }
        
        // The guard is dropped only for units with stopGuardOnCancelAction set.
        if (stopGuardOnCancelAction)
        {
            InactivateGuard();
        }

        ResetAttackDash();
    }

    [ClientRpc]
    void RpcCancelCurrentAction()
    {
        OnRpcCancelCurrentAction();
    }

    protected virtual void OnRpcCancelCurrentAction()
    {
        // Runs on every client through the ClientRpc: the attack phase goes back to None and the
        // animator to its entry state.
        attackPhase = EMonsterAttackPhase.None;

        if (TopdownActor.animator)
            TopdownActor.animator.SetEntryState();
    }

    protected virtual IAimable GetAimComponent()
    {
        // The default null makes Aim and ForceAimToPosition skip the forwarding step.
        return null;
    }

    /// <summary>
    /// 조준 목표를 정합니다. 스티어링 조준을 쓰는 유닛은 Update에서 steeringSpeed에 따라 천천히 돌아보고,
    /// 쓰지 않는 유닛은 즉시 바라봅니다. 조준 컴포넌트(GetAimComponent)에도 전달됩니다.
    /// </summary>
    public void Aim(Vector2 position)
    {
        // Units without steering aim turn at once.
        if (!useSteeringAim)
        {
            ForceAimToPosition(position);
            return;
        }

        // With steering only the target is stored here; the angle and looking positions are left
        // alone by this call.
        AimedPosition = position;
        GetAimComponent()?.Aim(position);
    }

    /// <summary>
    /// 스티어링 없이 즉시 position을 바라봅니다. 조준 각도와 서버/클라 조준 위치를 함께 맞추고, 서버에서는 바로 동기화합니다.
    /// </summary>
    public void ForceAimToPosition(Vector2 position)
    {
        AimedPosition = position;
        // Example: unit at (2, 1) aiming at (5, 5) gives the local offset (3, 4), written to both
        // the server and client copies.
        Vector2 local = position - (Vector2)transform.position;
        aimedAngle = BratavexUtility.GetAngle(position, (Vector2)transform.position);
        currentLookingLocalPosition_Server = local;
        currentLookingLocalPosition_Client = local;
        if (isServer)
        {
            // Resetting the sync timer and writing the synced value sends the new look direction
            // now instead of at the next periodic sync.
            lookingPositionSyncTimer = 0f;
            NetworkcurrentLookingLocalPosition = local;
        }
        GetAimComponent()?.Aim(position);
    }

    //Called on Server
    [Server]
    public bool StartStun(float time)
    {
        // Returns false when already stunned or still on cooldown. True means the stun started.
        if (isInStun)
            return false;

        if (stunCooldown)
            return false;

        // The cooldown flag is set by every successful stun and is cleared elsewhere.
        stunCooldown = true;

        if (monsterType == EMonsterType.Boss || monsterType == EMonsterType.Miniboss)
        {
            // Each stun of a boss or miniboss adds 12 s to its cooldown, capped at 60. Example: 50
            // becomes 62, then 60, and from 0 five stuns reach the cap.
            stunCooldownTimer.time += 12f;
            if (stunCooldownTimer.time > 60f)
                stunCooldownTimer.time = 60f;
        }

        NetworkisInStun = true;
        stunTimer.time = time;
        stunTimer.SetTimer(0);
        // Level 1 with scale 0 gives a restore time of Lerp(0.2, 0.4, 0) = 0.2 s, because maxTime
        // only caps it. The stun itself lasts stunTimer's time.
        StartHitFeedback(1, 0, 999); //인라이트 MaxInfinity = 999
        return true;
    }

    //Called on Server
    [Server]
    public void StopStun()
    {
        if (!isInStun)
            return;
        // Only the flag is cleared; any hit feedback keeps running.
        NetworkisInStun = false;
    }

    /// <summary>
    /// Hook for isInStun. The old effect is always despawned first, so repeated changes never leave
    /// two effects. On true it plays the stun sound and spawns the effect on the body at the top of
    /// the unit.
    /// </summary>
    void HookStunValue(bool oldValue, bool newValue)
    {
        if (stunFx)
        {
            stunFx.Despawn();
            stunFx = null;
        }

        if (newValue)
        {
            FMODUnity.RuntimeManager.PlayOneShot("event:/Scene/stun", transform.position);

            stunFx = SpriteFx.Pool.Spawn("CCStunFx", transform.position, null);
            stunFx.SetBodyYPos(TopdownActor.YPos + TopdownActor.size.y);
            stunFx.SetParent(TopdownActor.body);
        }
    }

    //Called on Server
    [Server]
    public void StartSnare()
    {
        // A second snare while snared does nothing.
        if (isSnared)
            return;

        NetworkisSnared = true;
        // The snare sets CanMove itself, and StopSnare sets it back, apart from the pair inside
        // hit feedback.
        CanMove = false;
        snareFx = true;
        
        // Level 2 restores after 0.4 s. Zeroing gravity velocity and scale keeps the unit hanging
        // at the raised height.
        StartHitFeedback(2, 0, 999);
        TopdownRigidbody.SetGravityVelocityAndScale(0, 0);
        // The unit is lifted 1.5 on z while held.
        ReqSetPositionForSnare(transform.position + new Vector3(0, 0, 1.5f));

        RpcStartSnare();
    }

    void ReqSetPositionForSnare(Vector3 position)
    {
        // The side with transform authority moves directly. A client without it asks the server by
        // Command, and a server without it tells the owning client by TargetRpc.
        if (transformAuthority)
        {
            transform.position = position;
            return;
        }

        if (!isServer)
        {
            CmdSetPositionForSnare(position);
        }
        else
        {
            TargetSetPositionForSnare(this.connectionToClient, position);
        }
    }

    [Command]
    void CmdSetPositionForSnare(Vector3 position)
    {
        transform.position = position;
    }

    [TargetRpc]
    void TargetSetPositionForSnare(NetworkConnectionToClient conn, Vector3 position)
    {
        transform.position = position;
    }

    [Server]
    public void StopSnare(bool snareFx = true)
    {
        if (!isSnared)
            return;

        // Stored before isSnared is cleared, so the hook on this instance knows whether to play
        // the break effect and shake the camera.
        this.snareFx = snareFx;

        // With the effect a level 5 hit follows, which is above 3 and so lasts a fixed 1.25 s.
        // Without it a level 2 hit follows, lasting 0.4 s.
        if (snareFx)
            StartHitFeedback(5, 0, 999);
        else
            StartHitFeedback(2, 0, 999);

        NetworkisSnared = false;
        CanMove = true;
        // Only the gravity scale is restored here; the zeroed gravity velocity is not set back.
        TopdownRigidbody.SetGravityScale(1f);
    }

    void HookSnareValue(bool oldValue, bool newValue)
    {
        // An existing snare object is always destroyed first. On release with the effect, a break
        // effect spawns 0.1875 toward the snare's facing, taken from the sign of its lossyScale.x,
        // and 0.125 up. Spawn exceptions are ignored.
        if (snareObject)
        {
            if (!newValue && snareFx)
            {
                try
                {
                    SpriteFx.Pool.Spawn("SnareDestroyFx", snareObject.transform.position + new Vector3(Mathf.Sign(snareObject.transform.lossyScale.x) * 0.1875f, 0.125f));
                }
                catch { }
            }

            Destroy(snareObject);
            snareObject = null;
        }

        // A new snare is parented to the unit with a fixed offset and mirrored on x. The weapon
        // shoulders are hidden while snared and shown again on release.
        if (newValue)
        {
            snareObject = Instantiate(CombatManager.Instance.snarePrefab, transform.position, Quaternion.identity, transform);
            snareObject.transform.localPosition = new Vector3(0.125f, -0.125f);
            snareObject.transform.localScale = new Vector3(-1, 1, 1);

            var weaponController = GetComponent<WeaponControllerSimple>();
            if (weaponController)
            {
                weaponController.shoulder.gameObject.SetActive(false);
                weaponController.subShoulder.gameObject.SetActive(false);
            }
        }
        else
        {
            var weaponController = GetComponent<WeaponControllerSimple>();
            if (weaponController)
            {
                weaponController.shoulder.gameObject.SetActive(true);
                weaponController.subShoulder.gameObject.SetActive(true);
            }
        }

        // The camera shakes on snare and on an effect release, whenever snareFx is set and a
        // camera exists.
        if (snareFx && GameCamera.Instance)
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.25f, 0.25f), 0.07f, 1);
    }

    void HookMoveSpeedMulValue(float oldValue, float newValue)
    {
        OnMoveSpeedValueChangedClientside?.Invoke(newValue);
    }

    /// <summary>
    /// Running speed is kept apart from currentVelocity. With input above 0.5 it gains 40 × ratio
    /// per second along the input, capped at moveSpeed × runSpeedMultiplier × ratio; otherwise it
    /// slows toward zero at 10 per second. Example: moveSpeed 4, multiplier 1.5 and ratio 1 cap it
    /// at 6.
    /// </summary>
    protected virtual Vector3 RunUpdate(Vector3 currentVelocity)
    {
        Vector3 velocity = GetRunningVelocity();
        if (IsRunning && Input.magnitude > 0.5f)
        {
            var moveSpeedRatio = GetMoveSpeedMultiplier();
            var targetSpeed = moveSpeed * runSpeedMultiplier;
            velocity += 40f * moveSpeedRatio * Time.deltaTime * (Vector3)Input;

            // Squared lengths are compared, so the ratio appears squared to match the cap.
            if (velocity.sqrMagnitude > targetSpeed * targetSpeed * moveSpeedRatio * moveSpeedRatio)
            {
                velocity = moveSpeedRatio * targetSpeed * velocity.normalized;
            }
        }
        else
        {
            velocity = Vector3.MoveTowards(velocity, Vector3.zero, 10f * Time.deltaTime);
        }

        SetRunningVelocity(velocity);
        // The running velocity is added scaled by the frame time.
        return currentVelocity + GetRunningVelocity() * Time.deltaTime;
    }

    protected virtual Vector3 MoveUpdate(Vector3 currentVelocity)
    {
        if (!IsRunning)
        {
            // The walking target per frame is moveSpeed times both multipliers times deltaTime.
            // Only the shortfall from the current magnitude is added, floored at 0, so faster
            // motion is never slowed. Example: target 0.1 and current 0.04 add Input × 0.06.
            var speedOffset = (moveSpeed * GetMoveSpeedMultiplier() * localMoveSpeedMultiplier * Time.deltaTime) - currentVelocity.magnitude;
            if (speedOffset < 0)
                speedOffset = 0;

            currentVelocity += (Vector3)Input * speedOffset;
        }

        return currentVelocity;
    }

    //Server Only
    public void Move(Vector2 dir)
    {
        if (!isServer)
            return;

        // Normalizing keeps diagonal input from being faster. A zero vector stays zero.
        input = dir.normalized;

        NetworkisInputReceived = true;
    }

    public void Stop()
    {
        if (!isServer)
            return;

        input = Vector2.zero;

        NetworkisInputReceived = false;
    }

    public void StartRun()
    {
        if (!isServer)
            return;

        if (isRunning)
            return;

        isRunning = true;
        // A run always starts from zero running velocity.
        SetRunningVelocity(Vector3.zero);
    }

    public void StopRun(bool forced = false)
    {
        if (!isServer)
            return;

        if (!isRunning)
            return;

        isRunning = false;

        // A normal stop keeps half the running velocity for RunUpdate to slow down; a forced stop
        // drops it.
        if (!forced)
            SetRunningVelocity(GetRunningVelocity() / 2f);
        else
            SetRunningVelocity(Vector3.zero);
    }

    [Server]
    public void ServerCallDashAction(Vector2 direction, bool isDashCostPaid)
    {
        // Only raises the events; the handlers do the dash work.
        OnDashServerside?.Invoke(direction, isDashCostPaid);
    }

    [Server]
    public void ServerCallDashEndAction()
    {
        OnDashEndServerside?.Invoke();
    }

    public void Dash(Vector3 aimedPosition)
    {
        // Needs movement allowed, CanDash not false and a dash module; otherwise nothing happens.
        if (!CanMove)
            return;

        if (CanDash.IsFalse())
            return;

        if (CurrentDashModule)
            CurrentDashModule.StartDash(aimedPosition);
    }

    public bool GetAttackDashState()
    {
        return isAttackDashEnabled;
    }

    public void SetAttackDash(Vector3 velocity, EAttackDashCurveType curve, float time)
    {
        // Only the server acts, by RPC to clients; on a client both calls do nothing.
        if (isServer)
            RpcSetAttackDash(velocity, curve, time);
    }

    public void ResetAttackDash()
    {
        if (isServer)
            RpcResetAttackDash();
    }

    public void SetAttackMove(Vector3 velocity)
    {
        // Attack move is kept on this instance only and is not sent over the network here.
        isAttackMoveEnabled = true;
        attackMoveVelocity = velocity;
    }

    public void ResetAttackMove()
    {
        isAttackMoveEnabled = false;
        attackMoveVelocity = Vector3.zero;
    }

    public void SetMoney(int m)
    {
        // The server sets any value. A client's Command accepts only 0 to the current amount, so a
        // client can only lower its own money this way.
        if(this.isServer){
            NetworkcurrentMoney = m;
        }else{
            CmdSetMoney(m);
        }
    }

    [Command]
    private void CmdSetMoney(int m){
        if (m < 0 || m > currentMoney)
        {
            Debug.LogError($"SetMoney Is Out Of Range {m}");
            return;
        }
        this.NetworkcurrentMoney = m;
    }

    // 골드를 획득.
    public void AddMoney(int m)
    {
        // No sign check, so a negative amount lowers the money.
        if(this.isServer){
            NetworkcurrentMoney = currentMoney + m;
        }else{
            CmdAddMoney(m);
        }
    }

    [Command]
    private void CmdAddMoney(int m){
        this.NetworkcurrentMoney = currentMoney + m;
    }

    // 골드를 체크.
    public bool HasMoney(int m)
    {
        // Compares against Money, so an equal amount counts as enough.
        if (Money < m)
            return false;

        return true;
    }

    // 골드를 사용.
    public void SubMoney(int m)
    {
        // Negative amounts are rejected on both paths, so this never adds money.
        if(this.isServer){
            if (m < 0)
            {
                Debug.LogError($"SubMoney Is Negative {m}");
                return;
            }
            NetworkcurrentMoney = currentMoney - m;
        }else{
            CmdSubMoney(m);
        }
    }

    [Command]
    private void CmdSubMoney(int m){
        if (m < 0)
        {
            Debug.LogError($"SubMoney Is Negative {m}");
            return;
        }
        NetworkcurrentMoney = currentMoney - m;
    }

    public void GiveMoney(UnitAvatar avatar, int m)
    {
        // Moves the amount from this unit to the other. The Command path ignores a missing target
        // or a negative amount; the server path moves the amount as given.
        if(this.isServer){
            NetworkcurrentMoney = currentMoney - m;
            avatar.NetworkcurrentMoney = avatar.currentMoney + m;
        }else{
            CmdGiveMoney(avatar, m);
        }
    }

    [Command]
    private void CmdGiveMoney(UnitAvatar avatar, int m){
        if (avatar == null)
            return;
        if (m < 0)
        {
            Debug.LogError($"GiveMoney Is Negative {m}");
            return;
        }
        this.NetworkcurrentMoney = currentMoney - m;
        avatar.NetworkcurrentMoney = avatar.currentMoney + m;
    }

    void HandleMoneyChanged(int oldMoney, int newMoney)
    {
        // Money hook: forwards the new amount to listeners.
        OnMoneyChanged?.Invoke(newMoney);
    }

    /// <summary>
    /// 유닛의 기본 공격 대미지(attack)입니다. 패턴마다 배율을 곱해 쓰고, 공격자 보너스(AllDamageBonus 등)는 ApplyDamage에서 더해집니다.
    /// </summary>
    public int RequestStandardDamage()
    {
        return attack;
    }

    public void AddStaggerResist(int value)
    {
        // Add and remove are plain sums, so each value added must be removed with the same value.
        staggerResist += value;
    }

    public void RemoveStaggerResist(int value)
    {
        staggerResist -= value;
    }

    //Called on Server
    [Server]
    public void AddMaxHp(float p, bool keepHpRatio = true)
    {
        // The hp ratio is kept. Example: 50 of 100 with +50 becomes 75 of 150. While isHPCursed is
        // above 0, hp stays as it was.
        float hpRatio = hp / MaxHp;
        NetworkmaxHp = maxHp + p;
        if (keepHpRatio && isHPCursed <= 0)
            Networkhp = MaxHp * hpRatio;

        OnHpChangedServerside?.Invoke(hp);
    }

    //Called on Server
    [Server]
    public void AddMaxHpPercent(float percent, bool keepHpRatio = true)
    {
        // Same as AddMaxHp but on finalMaxHp, so the bonus is added to finalMaxHp instead of
        // maxHp.
        float hpRatio = hp / MaxHp;
        NetworkfinalMaxHp = finalMaxHp + percent;
        if (keepHpRatio && isHPCursed <= 0)
            Networkhp = MaxHp * hpRatio;

        OnHpChangedServerside?.Invoke(hp);
    }

    //Called on Server
    [Server]
    public void Heal(float amount, bool allowOverHeal = false)
    {
        if (IsDead)
            return;

        // A full unit gets nothing unless overheal is allowed.
        if (hp >= MaxHp && !allowOverHeal)
            return;

        float healAmount = amount;

        // HEALINGPENALTY is a percent cut. Example: 100 with a penalty of 30 heals 70, and a
        // penalty of 100 or more heals nothing.
        healAmount -= amount * GetCustomStatUnsafe("HEALINGPENALTY") / 100f;

        if (healAmount < 0)
            healAmount = 0;

        Networkhp = hp + healAmount;

        if (!allowOverHeal && hp > MaxHp)
        {
            Networkhp = MaxHp;
        }

        OnHpChangedServerside?.Invoke(hp);
    }

    [Command]
    public void CmdHeal(float amount)
    {
        // A client heal never overheals.
        Heal(amount);
    }

    public void SetHp(float amount)
    {
        // SetHp does no clamping on either path.
        if (isServer)
        {
            LocalSetHP(amount);
        }
        else
        {
            CmdSetHP(amount);
        }
    }

    [Server]
    void LocalSetHP(float amount)
    {
        Networkhp = amount;
        OnHpChangedServerside?.Invoke(hp);
    }

    [Command]
    public void CmdSetHP(float amount)
    {
        Networkhp = amount;
        OnHpChangedServerside?.Invoke(hp);
    }

    [Server]
    public void HealPercent(float percent, bool preventOverHeal = true)
    {
        if (IsDead)
            return;

        // Example: 20 percent of MaxHp 150 is 30 before the penalty. Unlike Heal, a full unit
        // still runs through, and the flag here means prevent rather than allow.
        float healAmount = MaxHp * (percent / 100f);

        healAmount -= healAmount * GetCustomStatUnsafe("HEALINGPENALTY") / 100f;

        if (healAmount < 0)
            healAmount = 0;

        Networkhp = hp + healAmount;

        if (preventOverHeal && hp > MaxHp)
        {
            Networkhp = MaxHp;
        }

        OnHpChangedServerside?.Invoke(hp);
    }

    public virtual void AddReceivedDamage(float damage)
    {
        NetworkreceivedDamage = receivedDamage + damage;
    }

    public virtual void AddReceivedShieldDamage(float damage)
    {
        NetworkreceivedShieldDamage = receivedShieldDamage + damage;
    }

    [Server]
    public void AddShield(float shield, string key)
    {
        // A shield with the same key is replaced, not added to, and its max only grows. A new key
        // goes to the end of the list, so it is used last.
        bool isExistedShield = false;
        foreach (var shieldData in curShieldDatas)
        {
            //같은 키의 쉴드를 먹으면 그것으로 치환
            if (shieldData.key == key)
            {
                shieldData.shield = shield;
                if (shieldData.maxShield < shield)
                    shieldData.maxShield = shield;

                isExistedShield = true;
				break;
            }
        }
        if (isExistedShield == false)
        {
            //기존에 있는 data에 존재하지 않으면 새로운 데이터 생성 후 리스트에 저장
            ShieldData data = new ShieldData();
            data.key = key;
            data.shield = shield;
            data.maxShield = shield;
            curShieldDatas.Add(data);
        }
    }

    [Server]
    public float UseShield(float damage)
    {
        // Shields are spent in list order. Example: [A 30, B 50] with damage 60 removes A, leaves
        // B at 20 and returns 0. Damage exactly equal to a shield leaves it in the list at 0.
        while (damage > 0 && curShieldDatas.Count > 0)
        {
            var data = curShieldDatas.First();

            if (data == null)
                break;

            if (damage > data.shield)
            {
                damage -= data.shield;
                curShieldDatas.Remove(data);
                OnRemoveShield?.Invoke(data.key);
            }
            else
            {
                data.shield -= damage;
                damage = 0;
                break;
            }
        }

        // The returned damage is what the shields did not absorb.
        return damage;
    }

    public float GetShield(string key)
    {
        // Returns the first shield with the key, or 0 when none has it.
        for (int i = 0; i < curShieldDatas.Count; i++)
        {
            if (curShieldDatas[i].key == key)
                return curShieldDatas[i].shield;
        }
        return 0;
    }

    [Server]
    public void RemoveShield(string key)
    {
        // Unlike UseShield, removing a shield here raises no OnRemoveShield.
        for (int i = curShieldDatas.Count - 1; i >= 0; i--)
        {
            if (curShieldDatas[i].key == key)
            {
                curShieldDatas.RemoveAt(i);
                break;
            }
        }
    }

    public void UseMp(int m)
    {
        if (mp < 0)
            return;

        // Any use marks mp as just used and restarts the peace regen timer. The event fires even
        // under INFINITYMP, where mp is left unchanged.
        mpJustUsed = true;
        mpPeaceRegenTimer.SetTimer(0);

        OnMpUsedServerside?.Invoke(m);
        if (GetCustomStatUnsafe("INFINITYMP") <= 0)
        {
            Networkmp = mp - m;
            if (mp < 0)
                Networkmp = 0;
        }
    }

    public void HealMp(int p)
    {
        Networkmp = mp + p;

        // With MPRegenMultiple above 0 the amount is added twice. The result is capped at MaxMp.
        if (GetCustomStat("MPRegenMultiple") > 0)
        {
            Networkmp = mp + p;
        }

        if (mp > MaxMp)
            Networkmp = MaxMp;
    }

    public void HealMp(float p)
    {
        // Fractions build up in mpStack, doubled under MPRegenMultiple. Example: 0.4 doubled gives
        // 0.8, then 1.6 on the next call adds 1 and keeps 0.6. A stack of exactly 1 waits.
        mpStack += p;

        if (GetCustomStat("MPRegenMultiple") > 0)
        {
            mpStack += p;
        }

        if (mpStack > 1)
        {
            Networkmp = mp + (int)mpStack;
            mpStack -= (int)mpStack;

            if (mp > MaxMp)
                Networkmp = MaxMp;
        }
    }

    public void HealMpPercent(int percent)
    {
        // Goes through the fractional path. Example: MaxMp 50 at 3 percent is 1.5, giving 1 point
        // with 0.5 carried over.
        float healAmount = MaxMp * percent / 100f;

        HealMp(healAmount);
    }

    public void AddMaxMp(int p)
    {
        // Max mp is floored at 0; current mp is not clamped here.
        NetworkmaxMp = maxMp + p;
        if (maxMp < 0)
            NetworkmaxMp = 0;
    }

    public virtual void ApplyDebuff(CharacterDebuff debuffPrefab, UnitAvatar caster)
    {
        // 피어 개념 생각하면 안되는 조건문
        if (GetCustomStatUnsafe("DEBUFFIMMUNITY") > 0)
            return;

        //만약 시전자가 없다면 중단되어야 함.
        if (!caster)
            return;

        // Destroyed or ended debuffs are dropped before the scan so they cannot take a new stack.
        CleanupDebuffs(); //아직 제거되지 않았지만 Destroy상태이면 제거.
        foreach (var debuff in debuffs)
        {
            if (!debuff)
                continue;

            // For the same ID, the same caster always adds a stack. With DenySameID another caster
            // is ignored; without it, another caster gets its own instance below.
            if (debuff.ID == debuffPrefab.ID)
            {
                if (debuff.DenySameID)
                {
                    if (debuff.NetworkAttacker == caster) //같은 시전자이면 스택을 쌓고
                    {
                        debuff.AddStack();
                        caster.OnAddedDebuffOnTarget?.Invoke(debuff, debuff.ID);
                    }

                    return; //스택도 안쌓이는게 맞다.
                }
                else
                {
                    if (debuff.NetworkAttacker == caster) //같은 시전자이면 스택을 쌓고
                    {
                        debuff.AddStack();
                        caster.OnAddedDebuffOnTarget?.Invoke(debuff, debuff.ID);
                        return;
                    }
                }
            }
        }

        //중복되지 않으면 인스턴스를 생성해서
        var newDebuff = Instantiate(debuffPrefab, transform.position, Quaternion.identity);
        newDebuff.InitializeAndSpawn(caster, this,1);
        // The subscription lets the debuff remove itself from the list when it is destroyed.
        newDebuff.onDestroy += UpdateDebuff;
        caster.OnAddedDebuffOnTarget?.Invoke(newDebuff, newDebuff.ID);

        debuffs.Add(newDebuff);
    }

    void UpdateDebuff(CharacterDebuff debuff)
    {
        if (!debuff)
            return;

        debuff.onDestroy -= UpdateDebuff;
        debuffs.Remove(debuff);
    }

    void CleanupDebuffs()
    {
        for (int i = debuffs.Count - 1; i >= 0; i--)
        {
            if (!debuffs[i] || debuffs[i].IsEndBuff)
            {
                debuffs.RemoveAt(i);
            }
        }
    }

    [Server]
    public T ApplyBuff<T>(T buffPrefab, float amplified = 1, UnitAvatar caster = null, bool hudFlash = true) where T : CharacterBuff
    {
        if (buffPrefab == null)
        {
            Debug.LogError($"ApplyBuff: buffPrefab is null");
            return null;
        }
        
        // Only one buff exists per ID. A repeat adds a stack from the caster, or from the unit
        // itself when there is no caster, amplifies it and may flash the HUD; OnAddedBuff is
        // raised only for new buffs.
        if (buffs.ContainsKey(buffPrefab.ID))
        {
            var buff = buffs[buffPrefab.ID];
            buff.AddStack(caster ? caster : this);
            buff.Amplify(amplified);

            if (hudFlash)
                SetEffectHUDFlash(buff.GetBuffHUDID());

            var tmpBuff = buff as T;
            if (tmpBuff != null)
            {
                return tmpBuff;
            }
            else
            {
                // A type mismatch returns null, though the stack and amplify have already been
                // applied.
                Debug.LogError("버프 값 반환에 실패하였음. 버프 타입 관련 문제 있음");
                return null;
            }
        }

        var instantiatedBuff = Instantiate(buffPrefab, transform.position, Quaternion.identity);
        instantiatedBuff.Initialize(caster ? caster : this, this, amplified);
        instantiatedBuff.onDestroy += RemoveBuff;
        
        buffs.Add(instantiatedBuff.ID, instantiatedBuff);

        OnAddedBuff?.Invoke(instantiatedBuff);
        return instantiatedBuff;
    }

    public void ForcedEndBuff(string buffID)
    {
        // An unknown ID is ignored.
        if (buffs.ContainsKey(buffID))
        {
            CharacterBuff buff = buffs[buffID];
            ForcedEndBuff(buff);           
        }
    }

    public CharacterBuff GetBuffInstanceByPrefab(CharacterBuff prefab)
    {
        if (buffs.ContainsKey(prefab.ID))
        {
            return buffs[prefab.ID];
        }
        return null;
    }

    void RemoveBuff(CharacterBuff instantiatedBuff)
    {
        if (instantiatedBuff)
        {
            instantiatedBuff.onDestroy -= RemoveBuff;
            buffs.Remove(instantiatedBuff.ID);

            OnRemovedBuff?.Invoke(instantiatedBuff);
        }
    }

    public void ForcedEndBuff(CharacterBuff instantiatedBuff)
    {
        // Destroys whatever instance is stored under that ID.
        if (buffs.ContainsKey(instantiatedBuff.ID))
            buffs[instantiatedBuff.ID].Destroy();
    }

    public void ClearBuffs()
    {
        if (buffs.Count <= 0)
            return;

        Debug.Log("Clear all buff");
        // The keys are copied so the loop does not run over the dictionary while ending buffs
        // remove themselves.
        List<string> keys = new List<string>(buffs.Keys);

        for (int i = 0; i < keys.Count; i++)
        {
            ForcedEndBuff(buffs[keys[i]]);
        }
    }

    public void WriteLog(string log, Color color)
    {
        // WriteLog and WriteSystemMessage only raise their events for listeners.
        OnWriteLog?.Invoke(log, color);
    }
    public void WriteSystemMessage(string message, float time, bool showTimer)
    {
        OnWriteSystemMessage?.Invoke(message, time, showTimer);
    }

    public void SellToShop(UnitAvatar shop, GridInventory safe, sbyte x, sbyte y)
    {
        // The server sells directly; a client asks by Command.
        if (isServer)
            ServerSellToShop(shop, safe, x, y);
        else
            CmdSellToShop(shop, safe, x, y);
    }
}
