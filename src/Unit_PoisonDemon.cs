/*
 * Runs a server-driven summon attack. Attack moves the synced state from Idle to Attack, the state
 * hook sets the animation trigger on clients, and the StartFireAnimation event sets
 * fireBulletPhase to 1. On the server, Update then summons one avatar per attack. Once
 * attackWaitingTimer.Update reports true, Update returns the state to Idle and clears the phase.
 * The animation graph leaves its attacking state only when the synced state stops being Attack, so
 * either the server's timer or CancelCurrentAction ends the attack clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Mirror;
using Steamworks;
using FMODUnity;

public class Unit_PoisonDemon : UnitAvatar
{
    public enum EState
    {
        Idle,
        Moving,
        Attack
    }
    
    [SyncVar(hook = nameof(OnStateChanged))]
    public EState currentState;
    /// <summary>
    /// Server code assigns through this property rather than the field, so each change replicates
    /// and OnStateChanged runs.
    /// </summary>
    public EState NetworkcurrentState { get => currentState; set => GeneratedSyncVarSetter(value, ref currentState, 8796093022208uL, OnStateChanged); }
    
    public Trigger attackAnimationTrigger = new Trigger();

    // 발사 타이밍
    public int fireBulletPhase;
    public Timer fireBulletTimer = new Timer(0.064f);
    public Timer attackWaitingTimer = new Timer(1f);
    public Vector2 attackSize = new Vector2(3f, 2f);
    
    [Header("Summon")] 
    public GameObject summonAvatarPrefab;
    public GameObject summonFxPrefab;
    
    /// <summary>
    /// Limits each attack to at most one summoned avatar; Attack and CancelCurrentAction clear it.
    /// </summary>
    private bool summoned;

    [Header("Attack")]
    public GameObject bulletPrefab;
    
    [Header("공격 경고")]
    private UI_AOEWarning_MeleeAttackLine_Windmill attackWarningObject;

    #region 루프

    protected override void Update()
    {
        base.Update();
        
        if (isServer)
        {
            // fireBulletPhase becomes 1 only through the StartFireAnimation animation event, so
            // the summon waits for the attack clip to reach that frame.
            if (currentState == EState.Attack && fireBulletPhase == 1)
            {
                if (!summoned)
                {
                    SummonAvatar();
                    
                    summoned = true;
                }
                
                // Writing Idle replicates to clients, which lets their animation graph move from
                // ATTACKING to ATTACK_END.
                if (attackWaitingTimer.Update(Time.deltaTime))
                {
                    NetworkcurrentState = EState.Idle;
                    fireBulletPhase = 0;
                }
            }
        }
    }

    /// <summary>
    /// Clears every attack field and despawns the warning. Without the Idle write, Attack would
    /// refuse to run again.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        NetworkcurrentState = EState.Idle;
        fireBulletPhase = 0;
        summoned = false;
        attackWaitingTimer.SetTimer(0f);
        fireBulletTimer.SetTimer(0f);

        if (attackWarningObject)
        {
            if (attackWarningObject.IsSpawned)
            {
                attackWarningObject.Despawn();
            }

            attackWarningObject = null;
        }
    }

    #endregion

    #region Server 전용 로직

    [Server]
    public void SummonAvatar()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_PoisonDemon::SummonAvatar()' called when server was not active");
            return;
        }
        if (summoned == true)
            return;
        
        GameObject instantiate = (GameObject)UnityEngine.Object.Instantiate(summonAvatarPrefab, transform.position, Quaternion.identity);

        UnitAvatar avatar = instantiate.GetComponent<UnitAvatar>();
        
        //스테이지에 따라서 hp 증가
        avatar.SetLeader(this);
        
        // Stage scaling applies only when the camera observer's current floor is found in
        // generatedFloors. Healing to 100 percent fills the added max HP, and the summon inherits
        // the demon's damage reduction.
        if (GameCamera.Instance && GameCamera.Instance.Observer)
        {
            string currentFloorGuid = GameCamera.Instance.Observer.currentFloorGuid;
            if (DungeonManager.Instance.generatedFloors.TryGetValue(currentFloorGuid, out FloorData floor))
            {
                StageEntity stage = DungeonManager.Instance.FindStage(floor.stageName);
                avatar.AddMaxHp(stage.additionalHP);
                avatar.HealPercent(100f);
                avatar.AddCustomStat(ECustomStat.DamageReduction, GetCustomStat(ECustomStat.DamageReduction));
            }
        }

        // Copies each of the five prevent-position areas enabled on the demon's rigidbody to the
        // summon, confining it to the same bounds.
        for (int i = 0; i < 5; i++)
        {
            if (TopdownRigidbody.isPreventPosition[i])
            {
                avatar.TopdownRigidbody.PreventPosition(i, TopdownRigidbody.preventAreaBottomLeft[i], TopdownRigidbody.preventAreaTopRight[i]);
            }
        }
        
        // decayHp is five times the summon's max HP after stage scaling, e.g. max HP 200 gives
        // 1000.
        instantiate.AddComponent<UnitAddon_TimedHPDecay>().decayHp = avatar.MaxHp * 5f;
        
        NetworkServer.Spawn(instantiate);
        
        RpcCreateSummonFx(transform.position, 0.5f);
    }

    [ClientRpc]
    public void RpcCreateSummonFx(Vector2 pos, float height)
    {
        var fx = SpriteFx.Pool.Spawn(summonFxPrefab, pos);
        fx.SetBodyYPos(height);
        fx.SetBodyYPos(height);
    }
    
    [Server]
    public void Attack()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_PoisonDemon::Attack()' called when server was not active");
            return;
        }

        // Only an idle demon can start an attack, so repeated calls during an attack or its wait
        // do nothing.
        if (currentState != EState.Idle)
            return;
        
        NetworkcurrentState = EState.Attack;
        fireBulletPhase = 0;
        attackWaitingTimer.SetTimer(0f);
        summoned = false;
    }

    [ClientRpc]
    public void RpcCreateAoe()
    {
        if (attackWarningObject && attackWarningObject.IsSpawned)
        {
            attackWarningObject.Despawn();
        }
        
        // The warning's duration comes from attackWaitingTimer.time, the same wait that ends the
        // attack on the server.
        attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(transform.position, attackSize, 0, attackWaitingTimer.time, 0, AOEWarningFactory.HostileWarningColor);
    }
    
    #endregion

    #region 클라이언트 Animation Event용 함수들

    /// <summary>
    /// Ignored unless the synced state is Attack, so an event arriving after a cancel does not
    /// cause a summon.
    /// </summary>
    public void StartFireAnimation()
    {
        if (currentState != EState.Attack)
        {
            return;
        }

        fireBulletPhase = 1;
    }

    #endregion
    
    #region 원격 변수들 갱신 시 호출하는 메소드
    
    /// <summary>
    /// Only entering Attack sets the animation trigger.
    /// </summary>
    void OnStateChanged(EState oldState, EState newState)
    {
        currentState = newState;
        
        if (newState == EState.Attack)
        {
            attackAnimationTrigger.SetValue(true);
        }
    }

    #endregion

    #region FSM

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> transitionList = base.SetAnimationTransition();
        
        // ATTACK passes to ATTACKING unconditionally, and ATTACKING holds until currentState
        // leaves Attack. ATTACK_END then returns to IDLE unconditionally.
        transitionList.Add(new FSMTransitionMetadata("IDLE", "ATTACK",
            new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));
        transitionList.Add(new FSMTransitionMetadata("ATTACK", "ATTACKING",
            new FSMTransitionCriteria(() =>
            {
                return true;
            }), true));
        transitionList.Add(new FSMTransitionMetadata("ATTACKING", "ATTACK_END",
            new FSMTransitionCriteria(() => currentState != EState.Attack), false));
        transitionList.Add(new FSMTransitionMetadata("ATTACK_END", "IDLE",
            new FSMTransitionCriteria(() =>
            {
                return true;
            }), true));
        
        return transitionList;
    }

    #endregion
}
