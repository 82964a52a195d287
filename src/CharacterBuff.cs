/*
 * Runs a timed status effect attached to one target unit and keeps its lifetime in step over the
 * network. On the server, Initialize sets the target, strength and duration and then spawns the
 * object. OnStartServer restarts the timer and applies the status. Each server Update refreshes
 * the target's HUD entry until the timer expires or the target dies; Destroy then removes the
 * status and despawns the object after a delay. Clients play the start effects and keep the
 * looping effect on the target, and subclasses hook in through the Inner methods and the virtual
 * update methods.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public abstract class CharacterBuff : NetworkBehaviour
{
    [Header("Start Fx")] 
    public GameObject startFxPrefab;
    public EventReference startFxEvent;
    
    [Header("Loop Fx")] 
    public ELoopFxType loopFxType;
    public GameObject loopFxPrefab;
    protected GameObject loopFxObject;
    protected ElementalParticle loopElementalParticle;
    
    public EStickLocalPositionType stickLocalPositionType;
    public Vector3 stickPosition;
    
    [Header("Duration")] 
    public float defaultDuration = 5;

    /// <summary>
    /// The constructor value is replaced by Initialize or AddStack before use; BuffDuration and
    /// BuffTimerRatio expose its duration and Ratio.
    /// </summary>
    private Timer buffTimer = new Timer(10);
    public float BuffDuration { get => buffTimer.time; set => buffTimer.time = value; }

    [Header("Stack")] 
    public bool renewDurationOnStacked = true;
    /// <summary>
    /// With the default of 1, AddStack only refreshes the duration and never reapplies the status;
    /// subclasses override this to allow stacking.
    /// </summary>
    public virtual int MaxStackCount { get; } = 1;

    [Header("HUD Prefab")] 
    public string HUD_ID;
    public void CreateEffectHUD()
    {
        // HUD_ID picks what to create, while GetBuffHUDID keys the instance, and the fill, value
        // and removal calls reuse that same key.
        NetworkTarget.CreateEffectHUD(HUD_ID, GetBuffHUDID());
    }
    public void RemoveEffectHUD()
    {
        NetworkTarget.DestroyEffectHUD(GetBuffHUDID());
    }
    public float BuffTimerRatio { get => buffTimer.Ratio; }
    
    public abstract string ID { get; }
    public virtual string GetBuffHUDID()
    {
        return $"Buff_{ID}";
    }

    public float Amplified { get; private set; } = 1;
    public int CurrentStack { get; protected set; }
    public bool IsEndBuff { get; private set; }
    [SyncVar] public UnitAvatar Target;
    /// <summary>
    /// Assigning through this property rather than the field lets Mirror mark the SyncVar dirty so
    /// clients receive the target.
    /// </summary>
    public UnitAvatar NetworkTarget { get => Target; set => GeneratedSyncVarSetter(value, ref Target, 1uL, null); }

    protected virtual void Start()
    {
        if (loopFxPrefab)
        {
            // Created at a far off-screen point so nothing shows until OnUpdate_Client moves it
            // onto the target.
            loopFxObject = Instantiate(loopFxPrefab, new Vector3(-4000, 4000, 0), Quaternion.identity);
            loopElementalParticle = loopFxObject.GetComponent<ElementalParticle>();
        }
    }

    protected virtual void OnDestroy()
    {
        if (loopFxObject)
        {
            if (loopElementalParticle)
            {
                loopElementalParticle.Stop();
                loopElementalParticle = null;
            }
            // Moved to the same off-screen parking point used for hidden effects before being
            // destroyed.
            loopFxObject.transform.position = new Vector3(-4000, 4000, 0);
            Destroy(loopFxObject.gameObject);
            loopFxObject = null;
        }
    }

    private void Update()
    {
        if (isServer)
        {
            OnUpdate_Server();
            
            if (!IsEndBuff)
            {
                // IsEndBuff keeps Destroy from being called again on later frames while the
                // delayed despawn is pending.
                if (NetworkTarget.IsDead || buffTimer.Update(Time.deltaTime))
                {
                    Destroy();
                }
            }
        }

        if (isClient)
        {
            OnUpdate_Client();
        }
    }

    protected virtual void OnUpdate_Server()
    {
        NetworkTarget.SetEffectHUDFillAmount(GetBuffHUDID(), BuffTimerRatio);
        NetworkTarget.SetEffectHUDValue(GetBuffHUDID(), CurrentStack.ToString());
    }
    
    protected virtual void OnUpdate_Client()
    {
        if (loopFxObject)
        {
            if (NetworkTarget && !IsEndBuff)
            {
                // Only the sign of the target's x scale is copied, so the effect mirrors with the
                // target's facing without taking on its size.
                loopFxObject.transform.localScale = new Vector3(Mathf.Sign(NetworkTarget.transform.localScale.x), 1, 1);
                SetLoopFxPositionClientside(loopFxObject, NetworkTarget);
            }
            else
            {
                // With no target, or once the buff has ended, the effect is parked off-screen
                // instead of destroyed.
                loopFxObject.transform.position = new Vector3(-4000, 4000, 0);
            }
        }
    }

    protected virtual void SetLoopFxPositionClientside(GameObject loopFxObject, UnitAvatar target)
    {
        if (target.TopdownActor)
        {
            if (loopElementalParticle && loopElementalParticle.ParticlePhase == 0)
            {
                // The particle matrix is set only while the particle reports phase 0; the point is
                // half the actor height above the target, so size.y 2 puts it 1 unit up.
                loopElementalParticle.SetMatrix(false, target.transform.position + new Vector3(0, target.TopdownActor.size.y * 0.5f), target.TopdownActor.size);
            }
            
            loopFxObject.transform.position = target.transform.position + new Vector3(0, target.TopdownActor.size.y * 0.5f);
        }
        else
        {
            loopFxObject.transform.position = target.transform.position;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Restarts elapsed time before the status goes on; Initialize has already set the duration
        // before spawning.
        buffTimer.SetTimer(0);
        ApplyStatus();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // Start effects play at the target's centre when it has a TopdownActor, otherwise at the
        // buff's own position.
        var startPos = NetworkTarget && NetworkTarget.TopdownActor ? NetworkTarget.transform.position + new Vector3(0, NetworkTarget.TopdownActor.size.y * 0.5f) : (Vector3)transform.position;
        
        if (startFxPrefab)
        {
            SpriteFx.Pool.Spawn(startFxPrefab, startPos);
        }

        if (startFxEvent.IsNull == false)
        {
            RuntimeManager.PlayOneShot(startFxEvent, startPos);
        }
    }

    [Server]
    public void Initialize(UnitAvatar caster, UnitAvatar target, float amplified = 1f)
    {
        NetworkTarget = target;
        Amplified = amplified;

        var duration = defaultDuration;
        
        buffTimer.time = duration;
        
        if (caster)
        {
            // The caster's BuffDuration stat acts as a percentage: defaultDuration 5 with a stat
            // of 20 gives 5 + 5 * 20 / 100 = 6 seconds, and with no caster it stays 5.
            buffTimer.time += buffTimer.time * caster.GetCustomStat(ECustomStat.BuffDuration) / 100;
        }
        
        CurrentStack = 1;
        InitializeInner(target, amplified);
        
        // Spawning last means target, duration and stack are already set when the server start
        // hook applies the status and when clients receive the SyncVar.
        NetworkServer.Spawn(gameObject);
    }

    protected virtual void InitializeInner(UnitAvatar target, float amplified)
    {
        
    }

    [Server]
    public void Destroy()
    {
        // Set first so Update stops checking expiry during the despawn delay.
        IsEndBuff = true;
        RemoveStatus();
        
        DestroyInner();
        
        onDestroy?.Invoke(this);
        
        // The object lives 0.5 seconds after its status is removed before being despawned over the
        // network.
        StartCoroutine(DestroyDelay(0.5f));
    }

    [Server]
    public void RequestEnd()
    {
        // Does not end the buff directly; it sets the timer to 9999 so that the ending happens
        // from Update through Destroy, like a normal expiry.
        buffTimer.SetTimer(9999);
    }

    protected virtual void DestroyInner()
    {
        
    }
    
    public System.Action<CharacterBuff> onDestroy;
    
    protected void ApplyStatus()
    {
        // The flag keeps apply and remove paired, so repeated ApplyStatus calls add the effect
        // once and RemoveStatus undoes it only while it is on.
        if (isStatusApplied == false)
        {
            isStatusApplied = true;
            ApplyStatusInner();
        }
    }

    protected virtual void ApplyStatusInner()
    {
        
    }

    private bool isStatusApplied;
    protected void RemoveStatus()
    {
        if (isStatusApplied)
        {
            isStatusApplied = false;
            RemoveStatusInner();
        }
    }

    protected virtual void RemoveStatusInner()
    {
        
    }
    
    IEnumerator DestroyDelay(float time = 0.1f)
    {
        yield return new WaitForSeconds(time);
        NetworkServer.Destroy(gameObject);
    }

    public virtual void AddStack(UnitAvatar caster)
    {
        // Duration is recomputed with the same percentage rule as Initialize but from the new
        // caster; when renewDurationOnStacked is false, elapsed time is kept and counts against
        // the new duration.
        buffTimer.time = defaultDuration;
        
        if (caster)
        {
            buffTimer.time += buffTimer.time * caster.GetCustomStat(ECustomStat.BuffDuration) / 100;
        }
        
        if (renewDurationOnStacked)
        {
            buffTimer.SetTimer(0);
        }

        if (CurrentStack < MaxStackCount)
        {
            // Removing and reapplying around the increment lets ApplyStatusInner see the new
            // CurrentStack, and the HUD is refreshed at once instead of waiting for the next
            // Update.
            RemoveStatus();
            CurrentStack += 1;
            ApplyStatus();
        
            NetworkTarget.SetEffectHUDFillAmount(GetBuffHUDID(), BuffTimerRatio);
            NetworkTarget.SetEffectHUDValue(GetBuffHUDID(), CurrentStack.ToString());
        }
    }

    public virtual void Amplify(float amplify)
    {
        // Same remove–change–apply pattern as stacking, so the status is rebuilt with the new
        // Amplified value.
        RemoveStatus();
        Amplified = amplify;
        ApplyStatus();
    }
}
