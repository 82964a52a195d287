/*
 * Runs a unit's magic casting over Mirror networking and keeps a client-side quick slot bar in
 * step with the charms in its GridInventory. A cast starts with CastStart, which runs on the
 * server directly or goes there through a command. LocalCastStart checks whether the cast may
 * begin, then hands control to castBehaviour along with callbacks: begin animation, channeling
 * poll, fire, stop and end animation. The server-side callbacks share isCasting,
 * currentUsingMagicServerside, the move-block flag and the global cooldown, and they send
 * ClientRpcs that spawn or remove casting and charging effects. Inventory changes only raise a
 * flag, and Update turns that flag into a RefreshQuickSlot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Febucci.UI;
using FMODUnity;

public class SkillController : NetworkBehaviour, IAvatarStuckModule
{
    public ICastAnimation castBehaviour;

    //Quickslot
    bool quickSlotUpdateRequest = false;
    /// <summary>
    /// Raised with true when the bar ended up empty after an automatic refresh, and with false
    /// after a manual slot change from SetQuickSlot.
    /// </summary>
    public event System.Action<bool> OnUpdatedQuickSlot;
    
    [Header("마법 퀵슬롯")]
    public Charm_Magic[] magicCharmsOnEachClient = new Charm_Magic[8];
    
    [Header("마법 차징")] 
    private Timer chargingTimer = new Timer();

    public int ChargingTier { get; private set; }
    [SyncVar]
    public float chargingRatioForUI;
    
    private SpriteFx currentChargingFx;
    
    [Header("마법 사용")]
    public Transform castPoint;
    public GameObject castFailedFx;
    public float castHeight = 0.2f;
    //캐스팅이 끝나는 분기점도 서버만 알아도 충분하기 때문에, 캐스팅중 관련 함수는 다 서버에서 개별처리해도 충분함.
    public FMODUnity.StudioEventEmitter useSkillEvent;
    
    //서버 캐스팅 상황 변수.
    Charm_Magic currentUsingMagicServerside;
    
    public Vector2 castTargetPosServerside;//캐스팅 마법의 날아갈 방향.
    SyncAutoAim syncAutoAim;
    public event Action OnCastMotionSkippedServerside;
    public event Action OnBeginCastMagicServerside;
    public event Action OnEndCastMagicServerside;
    
    bool isCasting = false;
    bool isChannelingButtonDown = false;


    //CanCast가 false가 되면 액션 실패 + 코스트 절약 + 채널링 중단.
    int canCast = 0;
    /// <summary>
    /// Works as a counter, not a plain flag: setting false decrements and setting true increments,
    /// and casting is allowed while the count is at least zero. For example, two false sets take it
    /// from 0 to -2, so it takes two true sets before casting is allowed again.
    /// </summary>
    public bool CanCast
    {
        get => canCast >= 0;
        set
        {
            if(value == true)
            {
                canCast++;
                return;
            }
            canCast--;
        }
    }

    SpriteFxAnimation_MagicCircle currentCastingCircle;
    MagicBook magicBook;

    //Cooldown
    public float CastingSpeed => 1.0f;
    [Header("쿨다운")]
    Timer globalCooldownTimer = new Timer(0.001f + 0.25f);
    public bool IsInGlobalCooldown { get; private set; } //같은 소유자간 스킬 연속사용 제한
    /// <summary>
    /// Goes from 0 toward 1 as the cooldown runs out, because it inverts the timer's own ratio.
    /// </summary>
    public float GlobalCooldownRatio => 1.0f - globalCooldownTimer.Ratio;


    //Components
    public UnitAvatar UnitAvatar { get; private set; }
    public GridInventory GridInventory { get; private set; }


    //Initializers
    protected virtual void Awake()
    {
        UnitAvatar = GetComponent<UnitAvatar>();
        // The handler destroys the magic book when the avatar dies.
        UnitAvatar.OnDie += HandleDied;
        
        GridInventory = GetComponent<GridInventory>();
        if(GridInventory)
        {
            // Inventory changes only mark the quick slot as stale; the rebuild happens in Update.
            GridInventory.charms.Callback += HandleCharmsChanged;
        }
        syncAutoAim = GetComponent<SyncAutoAim>();
    }
    
    //Generic Methods
    protected virtual void OnDestroy()
    {
        UnitAvatar.OnDie -= HandleDied;
        UnitAvatar = null;
        
        if(GridInventory)
        {
            GridInventory.charms.Callback -= HandleCharmsChanged;
        }
        GridInventory = null;
    }


    //Commands
    [Client]
    public void SetQuickSlot(int idx, Charm_Magic mc)
    {
        // Indices outside the eight-slot array are ignored silently.
        if (idx < 0 || idx >= magicCharmsOnEachClient.Length)
        {
            return;
        }

        // Clicking the charm already in this slot clears the slot. It also switches off
        // auto-binding so RefreshQuickSlot will not put the charm back.
        if (magicCharmsOnEachClient[idx] == mc) //idx와 일치하는 CharmMagic 있으면 지우기
        {
            magicCharmsOnEachClient[idx].autoBindQuickSlotClientside = false; //자동 슬롯바인드에서 제거
            magicCharmsOnEachClient[idx] = null; 
        }
        else
        {
            // Assigning a charm moves it, so any other slot holding the same charm is emptied and
            // each charm sits in at most one slot.
            magicCharmsOnEachClient[idx] = mc;
            // 기존에 있던 같은 CharmMagic 제거
            for (int i = 0; i < magicCharmsOnEachClient.Length; ++i)
                if (i != idx && magicCharmsOnEachClient[i] == mc)
                    magicCharmsOnEachClient[i] = null;
        }
        
        // Open이 false라는건, 새로고침이 아니라 클릭이 있었다는 뜻.
        OnUpdatedQuickSlot?.Invoke(false);
    }

    //해당 마법을 Cast
    public void CastStart(Charm_Magic charm, Vector2 attackPoint, UnitAvatar autoAimedTarget = null)
    {
        if (charm == null) return;

        // A host calls the server logic directly; a pure client has to go through the command.
        if (isServer)
        {
            LocalCastStart(charm, attackPoint, autoAimedTarget);
            return;
        }
        CmdCastStart(charm, attackPoint, autoAimedTarget);
    }

    [Command]
    void CmdCastStart(Charm_Magic charm, Vector2 attackPoint, UnitAvatar autoAimedTarget)
    {
        if (!charm) return;
        // Checks that the requested charm is in this unit's own inventory before the server acts
        // on it.
        if (!GridInventory || !GridInventory.charms.Values.Contains(charm)) return;
        LocalCastStart(charm, attackPoint, autoAimedTarget);
    }
    
    [Server]
    void LocalCastStart(Charm_Magic charm, Vector2 attackPoint, UnitAvatar autoAimedTarget)
    {
        if (!charm) return;
        // Only one magic can be in progress at a time, and a second request is dropped without any
        // client feedback.
        if (currentUsingMagicServerside) return;
        
        // Set before the checks below, so a failed start still marks the button as held until
        // CastStop.
        isChannelingButtonDown = true;

        //스킬 착탄 불가능 상황 사전에 파악.
        if (!CanCast) //ex. 쇼크웨이브가 채널링->쿨타임이 되어 이 값이 false가 됨.
        {
            // This is the only early exit before charm.CanCast that tells clients about the
            // failure; the checks after it return silently.
            RpcUseMagic(ECanUseSkillResult.Failed_Common);
            return;
        }
        
        //스킬 캐스팅 불가능 상황
        if (isCasting || IsInGlobalCooldown)
            return;
        else if(castBehaviour == null || !castBehaviour.DoCastValidation())
            return;
        else if (!UnitAvatar.CanMove)
            return;
        
        //스킬 기타 사용불가 상황
        var res = charm.CanCast(UnitAvatar);
        // Charm-specific refusals are sent to clients with their exact result code.
        if (res != ECanUseSkillResult.Succeeded)
        {
            RpcUseMagic(res);
            return;
        }

        // An auto-aimed target replaces the raw attack point. Its TopdownActor centre is used when
        // present, otherwise its transform position.
        if (autoAimedTarget)
        {
            if (autoAimedTarget.TopdownActor) //우선순위 - TopdownActor(몸체) 
                attackPoint = autoAimedTarget.TopdownActor.Position_Center_JustSize;
            else //적은 무조건 TopdownActor가 있다고 치고, 다른 오브젝트는 걍 사이즈 무시하고 중앙값 다라.
                attackPoint = autoAimedTarget.transform.position; //우선순위 - Transform(UnitAvatar)
        }
        
        castTargetPosServerside = attackPoint;
        currentUsingMagicServerside = charm;
        
        // Writes the target through the sync property so clients also see the aim point.
        if(syncAutoAim)
            syncAutoAim.Networksync = attackPoint;
        
        //마법 캐스팅 시작!
        if (currentUsingMagicServerside)
        {
            // From here castBehaviour decides the timing: it calls these callbacks to begin, poll
            // channeling, fire, stop and end the cast.
            castBehaviour.CastButtonDownServerside(this, currentUsingMagicServerside, attackPoint,
                OnBeginCastAnimation,
                GetChannelingMagic,
                OnStartFireMagic,
                GetUsingMagic,
                OnStopFireMagic,
                OnEndCastAnimation);
        }
    }
    

    //시전 중단
    public void CastStop()
    {
        if (isServer)
        {
            LocalCastStop();
            return;
        }
        CmdCastStop();
    }

    [Command]
    void CmdCastStop()
    {
        LocalCastStop();
    }
    
    //서버에서 활성화 코드
    [Server]
    void LocalCastStop()
    {
        isChannelingButtonDown = false;
    }
    
    //캐스팅 취소
    public virtual void CancelAction()
    {
        // Ending the animation first releases any movement block and fires the end event, so
        // cancelling leaves the same state as a normal finish.
        OnEndCastAnimation();
        isCasting = false;
        currentUsingMagicServerside = null;
        isChannelingButtonDown = false;
        if (magicBook) magicBook.castingState = MagicBook.EState.Idle;
        
        RpcCancelAction();
    }

    [ClientRpc]
    void RpcCancelAction()
    {
        //캐스팅 취소시, 차징 이펙트 삭제.
        if(currentChargingFx)
        {
            currentChargingFx.Despawn();
            currentChargingFx = null;
        }

        //캐스팅 원 즉시 사라짐. (SpriteFx에서 애니메이션 적용했지만, 캐스팅 취소에서는 사라지지 않음. -> coAnimation은 꺼지니까)
        if(currentCastingCircle)
        {
            // Unlike RpcDestroyChargeFx, cancelling despawns the circle at once instead of letting
            // it play an end animation.
            currentCastingCircle.FX.Despawn();
            currentCastingCircle = null;
        }
    }
    
    #region 마법 사용과정 파트 - 캐스팅 서버전용, Cast관련 함수만 작동함.
    //이 타이밍에 캐스팅 FX가 만들어짐
    void OnBeginCastAnimation() 
    {
        // The global cooldown starts when the cast animation begins, not when the spell fires.
        IsInGlobalCooldown = true;
        isCasting = true;
        if(currentUsingMagicServerside)
        {
            var activeSkill = currentUsingMagicServerside.ContainedMagic;
            // Clients receive only the name of the first charging tier effect, so the charm's tier
            // effect array needs at least one entry.
            RpcCreateCastFx(activeSkill.castingType, activeSkill.GetMajorClass(), activeSkill.castingCircleOverride, activeSkill.chagingFxByTier[0].name);

            // movemementBlock
            if (!moveBlockedFromServer)
            {
                // moveBlockedFromServer keeps this increment to once per cast, so the matching
                // decrement in OnEndCastAnimation keeps the shared counter balanced.
                UnitAvatar.NetworkblockMoveByInput = (sbyte)(UnitAvatar.blockMoveByInput + 1);
                moveBlockedFromServer = true;
            }
        }

        if (magicBook) magicBook.castingState = MagicBook.EState.Casting;
        
        OnBeginCastMagicServerside?.Invoke();
    }

    [ClientRpc]
    void RpcCreateCastFx(ECastingType castingType, EMagicClass magicClass, string castingCircleFxOverride, string chargingFx)
    {
        //캐스팅 서클 생성
        SpriteFx castingCircle;
        if (!string.IsNullOrEmpty(castingCircleFxOverride))
        {
            // The small vertical offset is added to the cast point when the circle spawns.
            castingCircle = SpriteFx.Pool.Spawn(castingCircleFxOverride, castPoint.position + new Vector3(0, 0.001f));
        }
        else
        {
            castingCircle = SpriteFx.Pool.Spawn(ActiveSkillDatabase.FindCastingCircleByClass(magicClass), castPoint.position + new Vector3(0, 0.001f));
        }
        castingCircle.SetParent(castPoint);
        castingCircle.SetBodyYPos(castHeight);
        
        if (castingCircle.overrideAnimationTransition)
        {
            currentCastingCircle = castingCircle.overrideAnimationTransition as SpriteFxAnimation_MagicCircle;
        }

        //다른 클라이언트에서 본 Musca는 투명하게.
        bool found = false;
        // Transparency is applied only when this avatar is one of the listed multiplayer players.
        foreach (var i in PlayerSpawner.MultiplayerList)
        {
            if (i && this.UnitAvatar.gameObject == i.gameObject)
            {
                found = true;
                break;
            }
        }

        if (found)
        {
            // Passes 1 for the owning client and 0 for everyone else.
            int sign = -1;
            if (UnitAvatar.isOwned)
            {
                sign = 1;
            }
            else
            {
                sign = 0;
            } 
            castingCircle.SetTransparentOnMultiplayer(true, sign);
        }
        
        //차징 FX 재생
        if (currentChargingFx)
        {
            // Removes any leftover charging effect so two effects never stack on one cast point.
            currentChargingFx.Despawn();
            currentChargingFx = null;
        }
        
        if (castingType == ECastingType.Charge)
        {
            currentChargingFx = SpriteFx.Pool.Spawn(chargingFx, castPoint.position);
            currentChargingFx.SetParent(castPoint);
            currentChargingFx.SetBodyYPos(castHeight);
        }
    }

    //시전 중일때 불림
    EChannelingType GetChannelingMagic()
    {
        if (!currentUsingMagicServerside)
            return EChannelingType.Cancel;
        
        // A Charge magic keeps channeling while the button is held. Once released, it cancels if
        // no charging tier was reached and succeeds otherwise; every other casting type succeeds
        // right away.
        if (currentUsingMagicServerside.ContainedMagic.castingType == ECastingType.Charge)
        {
            if (isChannelingButtonDown)
                return EChannelingType.Channeling;
            else if(ChargingTier == 0)
                return EChannelingType.Cancel;
        }
        return EChannelingType.Success;
    }


    //시전 성공시 메소드
    void OnStartFireMagic(Vector2 motionFrom)
    {
        try
        {
            if (magicBook) magicBook.castingState = MagicBook.EState.Firing;
            
            if (isServer)
            {
                // Fires toward the target stored at cast start, passing the current charging tier.
                if(currentUsingMagicServerside) currentUsingMagicServerside.FireCasting(motionFrom, castTargetPosServerside, 0.33f, ChargingTier);
                RpcUseMagic(ECanUseSkillResult.Succeeded);
            }
        }
            catch (Exception e)
        {
            // Exceptions are logged rather than rethrown, so castBehaviour can continue to the end
            // callbacks.
            Debug.LogError(e);
        }
    }
    
    void OnStopFireMagic()
    {
    }

    void OnEndCastAnimation()
    {
        RpcDestroyChargeFx();
        if (magicBook) magicBook.castingState = MagicBook.EState.Idle;
        currentUsingMagicServerside = null;
        isCasting = false;       
        // Releases the block only if this controller added it, so the counter never drops from an
        // unmatched decrement.
        if (moveBlockedFromServer)
        {
            UnitAvatar.NetworkblockMoveByInput = (sbyte)(UnitAvatar.blockMoveByInput - 1);
            moveBlockedFromServer = false;
        }
        
        OnEndCastMagicServerside?.Invoke();
    }

    [ClientRpc]
    void RpcDestroyChargeFx()
    {
        if(currentChargingFx)
        {
            currentChargingFx.Despawn();
            currentChargingFx = null;
        }

        if(currentCastingCircle)
        {
            // The circle is detached and asked to finish its own end animation instead of being
            // despawned on the spot.
            currentCastingCircle.FX.SetParent(null);
            currentCastingCircle.EndRequest = true; //여기서 서클 삭제, 위로 작동했으면 그거 삭제
            currentCastingCircle = null;
        }
    }
    #endregion

    #region 마법 상태값 변화에 따른 메소드
    void HandleDied(DamageInstance damage)
    {
        //마법책 삭제
        if (magicBook)
        {
            Destroy(magicBook.gameObject);
            magicBook = null;
        }
    }

    void HandleCharmsChanged(SyncIDictionary<ItemPosition, Charm_Basic>.Operation op, ItemPosition key, Charm_Basic item)
    {
        // Several changes within one frame result in a single refresh.
        quickSlotUpdateRequest = true;
    }

    //UnitAvatar, Behavior에서 동시사용 조건에 이 메소드 활용.
    bool GetUsingMagic()
    {
        return false;
    }

    [ClientRpc]
    void RpcUseMagic(ECanUseSkillResult res)
    {
        OnUsedMagicClientside?.Invoke(res);
    }
    
    //혹시 모를 확장성을 위해 Common 메서드에서 이벤트콜 제공.
    public event Action<ECanUseSkillResult> OnUsedMagicClientside;

    #endregion

    #region 스킵

    public void SkipCastMotion()
    {
        OnCastMotionSkippedServerside?.Invoke();
    }
    #endregion

    #region 정리:Update
    protected virtual void Update()
    {
        if (quickSlotUpdateRequest)
        {
            RefreshQuickSlot();
            quickSlotUpdateRequest = false;
        }

        if (magicBook)
        {
            // The book orbits 90 degrees per second on an ellipse 0.875 wide and 0.5 high. At
            // angle 0 it sits 0.5 above the unit, and a full circle takes four seconds.
            angle += Time.deltaTime * 90.0f;
            magicBook.transform.position = transform.position + new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad) * 0.875f, Mathf.Cos(angle * Mathf.Deg2Rad) * 0.5f ,0);
        }

        if (IsInGlobalCooldown && globalCooldownTimer.Update(Time.deltaTime))
        {
            IsInGlobalCooldown = false;
        }
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
        
        // Replays the current inventory as adds, which only raises the refresh flag for the next
        // Update.
        foreach (var i in GridInventory.charms)
        {
            HandleCharmsChanged(SyncIDictionary<ItemPosition, Charm_Basic>.Operation.OP_ADD, i.Key, i.Value);
        }
    }
    
    void RefreshQuickSlot()
    {
        bool isEmpty = true;
        bool shouldRequestOpen = false;
        
        var charms = new List<Charm_Magic>();
        foreach (var i in GridInventory.charms.Values)
        {
            Charm_Magic result = i as Charm_Magic;
            if (result != null)
                charms.Add(result);
        }

        //퀵슬롯에서 제거
        for(int i = 0; i < magicCharmsOnEachClient.Length; ++i)
        {
            // Any empty slot, or any slot whose charm is no longer in the inventory, is cleared
            // and counts as a change. So a bar with any gap raises the event on every refresh.
            if (!charms.Contains(magicCharmsOnEachClient[i]) //퀵슬롯과 인벤토리에 같은것이 없거나
                || magicCharmsOnEachClient[i] == null)  //퀵슬롯에 아무것이 없으면.
            {
                shouldRequestOpen = true;
                magicCharmsOnEachClient[i] = null;
            }
        }
        
        //심겨있지 않은 CharmMagic들을 퀵슬롯에 넣기
        foreach (var i in charms)
        {
            //null인 항목이 있음
            for(int j = 0; j < magicCharmsOnEachClient.Length; ++j)
            {
                //magicCharmsOnEachClient의 null이 아닌 CharmMagic중에 i와 일치하는게 없을 때
                if(magicCharmsOnEachClient[j] == null && !magicCharmsOnEachClient.Contains(i) && i.autoBindQuickSlotClientside)
                {
                    shouldRequestOpen = true;
                    magicCharmsOnEachClient[j] = i;
                }
            }
        }

        //퀵슬롯 비어있는지 검사
        foreach (var i in magicCharmsOnEachClient)
        {
            if (i != null)
            {
                isEmpty = false;
                break;
            }
        }
        if(shouldRequestOpen)
            OnUpdatedQuickSlot?.Invoke(isEmpty);
    }

    float angle;
    [Header("마법 책")]
    public bool createMagicBook = true;
    #endregion

    #region Block Movement
    /// <summary>
    /// Records whether this controller currently holds one unit of the avatar's input movement
    /// block.
    /// </summary>
    bool moveBlockedFromServer;

    #endregion
   
}
