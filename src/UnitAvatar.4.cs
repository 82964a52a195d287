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
    public virtual void OnStartHitFeedback(int hitLevel)
    {
        return;
    }

    public virtual void OnStopHitFeedback()
    {
    }

    //Called on Server
    [Server]
    public virtual void CancelCurrentAction()
    {
        StopRun(false);
        RpcCancelCurrentAction();
        foreach (var component in stuckActors)
        {
            component.CancelAction();
        }
        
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
        attackPhase = EMonsterAttackPhase.None;

        if (TopdownActor.animator)
            TopdownActor.animator.SetEntryState();
    }

    protected virtual IAimable GetAimComponent()
    {
        return null;
    }

    //Called on Server
    [Server]
    public bool StartStun(float time)
    {
        if (isInStun)
            return false;

        if (stunCooldown)
            return false;

        stunCooldown = true;

        if (monsterType == EMonsterType.Boss || monsterType == EMonsterType.Miniboss)
        {
            stunCooldownTimer.time += 12f;
            if (stunCooldownTimer.time > 60f)
                stunCooldownTimer.time = 60f;
        }

        NetworkisInStun = true;
        stunTimer.time = time;
        stunTimer.SetTimer(0);
        StartHitFeedback(1, 0, 999); //인라이트 MaxInfinity = 999
        return true;
    }

    //Called on Server
    [Server]
    public void StopStun()
    {
        if (!isInStun)
            return;
        NetworkisInStun = false;
    }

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
        if (isSnared)
            return;

        NetworkisSnared = true;
        CanMove = false;
        snareFx = true;
        
        StartHitFeedback(2, 0, 999);
        TopdownRigidbody.SetGravityVelocityAndScale(0, 0);
        ReqSetPositionForSnare(transform.position + new Vector3(0, 0, 1.5f));

        RpcStartSnare();
    }

    void ReqSetPositionForSnare(Vector3 position)
    {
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

        this.snareFx = snareFx;

        if (snareFx)
            StartHitFeedback(5, 0, 999);
        else
            StartHitFeedback(2, 0, 999);

        NetworkisSnared = false;
        CanMove = true;
        TopdownRigidbody.SetGravityScale(1f);
    }

    void HookSnareValue(bool oldValue, bool newValue)
    {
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

        if (snareFx && GameCamera.Instance)
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.25f, 0.25f), 0.07f, 1);
    }

    void HookMoveSpeedMulValue(float oldValue, float newValue)
    {
        OnMoveSpeedValueChangedClientside?.Invoke(newValue);
    }

    protected virtual Vector3 RunUpdate(Vector3 currentVelocity)
    {
        Vector3 velocity = GetRunningVelocity();
        if (IsRunning && Input.magnitude > 0.5f)
        {
            var moveSpeedRatio = GetMoveSpeedMultiplier();
            var targetSpeed = moveSpeed * runSpeedMultiplier;
            velocity += 40f * moveSpeedRatio * Time.deltaTime * (Vector3)Input;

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
        return currentVelocity + GetRunningVelocity() * Time.deltaTime;
    }

    protected virtual Vector3 MoveUpdate(Vector3 currentVelocity)
    {
        if (!IsRunning)
        {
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
        SetRunningVelocity(Vector3.zero);
    }

    public void StopRun(bool forced = false)
    {
        if (!isServer)
            return;

        if (!isRunning)
            return;

        isRunning = false;

        if (!forced)
            SetRunningVelocity(GetRunningVelocity() / 2f);
        else
            SetRunningVelocity(Vector3.zero);
    }

    [Server]
    public void ServerCallDashAction(Vector2 direction, bool isDashCostPaid)
    {
        OnDashServerside?.Invoke(direction, isDashCostPaid);
    }

    [Server]
    public void ServerCallDashEndAction()
    {
        OnDashEndServerside?.Invoke();
    }

    public void Dash(Vector3 aimedPosition)
    {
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
        if(this.isServer){
            NetworkcurrentMoney = m;
        }else{
            CmdSetMoney(m);
        }
    }

    [Command]
    private void CmdSetMoney(int m){
        this.NetworkcurrentMoney = m;
    }

    // 골드를 획득.
    public void AddMoney(int m)
    {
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
        if (Money < m)
            return false;

        return true;
    }

    // 골드를 사용.
    public void SubMoney(int m)
    {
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
        OnMoneyChanged?.Invoke(newMoney);
    }

    //Called on Server
    [Server]
    public void AddMaxHp(float p, bool keepHpRatio = true)
    {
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

        if (hp >= MaxHp && !allowOverHeal)
            return;

        float healAmount = amount;

        healAmount -= amount * GetCustomStatUnsafe("HEALINGPENALTY") / 100f;

        if (healAmount < 0)
            healAmount = 0;

        Networkhp = hp + healAmount;

        if (hp > MaxHp)
        {
            Networkhp = MaxHp;
        }

        OnHpChangedServerside?.Invoke(hp);
    }

    [Command]
    public void CmdHeal(float amount)
    {
        Heal(amount);
    }

    public void SetHp(float amount)
    {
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

        return damage;
    }

    public float GetShield(string key)
    {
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

        if (GetCustomStat("MPRegenMultiple") > 0)
        {
            Networkmp = mp + p;
        }

        if (mp > MaxMp)
            Networkmp = MaxMp;
    }

    public void HealMp(float p)
    {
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
        float healAmount = MaxMp * percent / 100f;

        HealMp(healAmount);
    }

    public void AddMaxMp(int p)
    {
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

        CleanupDebuffs(); //아직 제거되지 않았지만 Destroy상태이면 제거.
        foreach (var debuff in debuffs)
        {
            if (!debuff)
                continue;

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
        if (buffs.ContainsKey(instantiatedBuff.ID))
            buffs[instantiatedBuff.ID].Destroy();
    }

    public void ClearBuffs()
    {
        if (buffs.Count <= 0)
            return;

        Debug.Log("Clear all buff");
        List<string> keys = new List<string>(buffs.Keys);

        for (int i = 0; i < keys.Count; i++)
        {
            ForcedEndBuff(buffs[keys[i]]);
        }
    }

    public void WriteLog(string log, Color color)
    {
        OnWriteLog?.Invoke(log, color);
    }
    public void WriteSystemMessage(string message, float time, bool showTimer)
    {
        OnWriteSystemMessage?.Invoke(message, time, showTimer);
    }

    public void SellToShop(UnitAvatar shop, GridInventory safe, sbyte x, sbyte y)
    {
        if (isServer)
            ServerSellToShop(shop, safe, x, y);
        else
            CmdSellToShop(shop, safe, x, y);
    }
}
