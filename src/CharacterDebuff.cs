using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

/// <summary>
/// Base class for a networked timed harmful effect that an attacker puts on a unit. Only the
/// server counts down, applies or removes the status, adds stacks and ends the debuff. Clients
/// play the start effects and keep the looping effect on the target. The duration is the default
/// plus the subclass's additional seconds, raised by the attacker's DebuffDuration percent.
/// </summary>
public abstract class CharacterDebuff : NetworkBehaviour, IKeywordValueConvertible
{
    [Header("Start Fx")]
    public GameObject startFxPrefab;
    public EventReference startFxEvent;

    [Header("Loop Fx")]
    public GameObject loopFxPrefab;
    protected GameObject loopFxObject;

    [Header("Duration")]
    public float defaultDuration = 5;

    /// <summary>
    /// The 10 s here is only a placeholder; InitializeAndSpawn and AddStack set the duration.
    /// </summary>
    private Timer buffTimer = new Timer(10);
    public float BuffDuration { get => buffTimer.time; set => buffTimer.time = value; }
    public float BuffTimerRatio => buffTimer.Ratio;

    [Header("Stack")]
    public bool renewDurationOnStacked = true;
    public virtual int MaxStackCount => 1;

    /// <summary>
    /// When true, a second attacker cannot put another debuff of this id on the same target.
    /// </summary>
    public virtual bool DenySameID => false;

    [Header("HUD Prefab")]
    public string HUD_ID;

    public abstract string ID { get; }
    public virtual string GetBuffHUDID()
    {
        return $"Debuff_{ID}";
    }

    public float Amplified { get; private set; } = 1;
    public int CurrentStack { get; protected set; }
    public bool IsEndBuff { get; private set; }
    public bool IsSpawnFinalized { get; private set; }

    [SyncVar] public UnitAvatar Target;
    [SyncVar] public UnitAvatar Attacker;

    public UnitAvatar NetworkTarget
    {
        get => Target;
        set => Target = value;
    }

    public UnitAvatar NetworkAttacker
    {
        get => Attacker;
        set => Attacker = value;
    }

    public System.Action<CharacterDebuff> onDestroy;

    private bool isStatusApplied;

    protected virtual void Start()
    {
        if (loopFxPrefab)
        {
            // Spawned far off-screen so the effect does not flash at the world origin before the
            // first client update moves it onto the target.
            loopFxObject = Instantiate(loopFxPrefab, new Vector3(-4000, 4000, 0), Quaternion.identity);
        }
    }

    protected virtual void OnDestroy()
    {
        if (loopFxObject)
        {
            Destroy(loopFxObject);
            loopFxObject = null;
        }
    }

    private void Update()
    {
        if (isServer)
        {
            OnUpdate_Server();

            // IsEndBuff stays set after Destroy, so Destroy runs once during the delay before the
            // network despawn.
            if (!IsEndBuff)
            {
                if (!NetworkTarget || NetworkTarget.IsDead || buffTimer.Update(Time.deltaTime))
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
        if (NetworkTarget && !string.IsNullOrEmpty(HUD_ID))
        {
            NetworkTarget.SetEffectHUDFillAmount(GetBuffHUDID(), BuffTimerRatio);
            NetworkTarget.SetEffectHUDValue(GetBuffHUDID(), CurrentStack.ToString());
        }
    }

    protected virtual void OnUpdate_Client()
    {
        if (!loopFxObject)
        {
            return;
        }

        if (NetworkTarget && !IsEndBuff)
        {
            loopFxObject.transform.localScale = new Vector3(Mathf.Sign(NetworkTarget.transform.localScale.x), 1, 1);
            loopFxObject.transform.position = NetworkTarget.TopdownActor
                ? NetworkTarget.transform.position + new Vector3(0, NetworkTarget.TopdownActor.size.y * 0.5f)
                : NetworkTarget.transform.position;
        }
        else
        {
            loopFxObject.transform.position = new Vector3(-4000, 4000, 0);
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Applied once the debuff exists on the network, after InitializeAndSpawn has set the
        // target, attacker, stacks and duration.
        buffTimer.SetTimer(0);
        ApplyStatus();
        if (NetworkTarget && !string.IsNullOrEmpty(HUD_ID))
        {
            NetworkTarget.CreateEffectHUD(HUD_ID, GetBuffHUDID());
        }

        IsSpawnFinalized = true;
        OnSpawnFinalized();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        var startPos = NetworkTarget && NetworkTarget.TopdownActor
            ? NetworkTarget.transform.position + new Vector3(0, NetworkTarget.TopdownActor.size.y * 0.5f)
            : transform.position;

        if (startFxPrefab)
        {
            SpriteFx.Pool.Spawn(startFxPrefab, startPos);
        }

        if (startFxEvent.IsNull == false)
        {
            RuntimeManager.PlayOneShot(startFxEvent, startPos);
        }
    }

    /// <summary>
    /// Runs on the server right after the debuff is spawned; RPCs can be sent from here on.
    /// </summary>
    protected virtual void OnSpawnFinalized()
    {
    }

    [Server]
    public void InitializeAndSpawn(UnitAvatar caster, UnitAvatar target, float amplified)
    {
        NetworkAttacker = caster;
        NetworkTarget = target;
        Amplified = amplified;
        CurrentStack = 1;

        float bonusPercent = caster ? caster.GetCustomStat(ECustomStat.DebuffDuration) : 0;
        InitializeInner(caster, target, amplified, defaultDuration, bonusPercent);
        SetDuration(defaultDuration, bonusPercent);

        NetworkServer.Spawn(gameObject);
    }

    protected virtual void InitializeInner(UnitAvatar caster, UnitAvatar target, float amplified, float defaultDuration, float durationBonusPercent)
    {
    }

    /// <summary>
    /// Seconds the attacker's stats add to (or, negative, take from) the default duration.
    /// </summary>
    protected virtual float GetAdditionalDuration(UnitAvatar attacker)
    {
        return 0f;
    }

    /// <summary>
    /// A renewal of the debuff: the duration is set again to the default plus the additional
    /// seconds, raised by bonusPercent (5 s with +20 gives 6 s), and the countdown restarts. The
    /// duration never drops below 0.1 s.
    /// </summary>
    public virtual void RefreshDurationTimer(float defaultDuration, float bonusPercent)
    {
        SetDuration(defaultDuration, bonusPercent);
    }

    private void SetDuration(float defaultDuration, float bonusPercent)
    {
        float duration = defaultDuration + GetAdditionalDuration(NetworkAttacker);
        duration += duration * bonusPercent / 100f;
        buffTimer.time = Mathf.Max(0.1f, duration);
        buffTimer.SetTimer(0);
    }

    /// <summary>
    /// Another hit of the same attacker: the duration is refreshed and, below the cap, one stack
    /// is added with the status rebuilt for the new count.
    /// </summary>
    public virtual void AddStack()
    {
        if (renewDurationOnStacked)
        {
            RefreshDurationTimer(defaultDuration, NetworkAttacker ? NetworkAttacker.GetCustomStat(ECustomStat.DebuffDuration) : 0);
        }

        if (CurrentStack < MaxStackCount)
        {
            RemoveStatus();
            CurrentStack += 1;
            AddStackInner();
            ApplyStatus();
        }
        else
        {
            AddStackFailedByMaxStackCount();
        }
    }

    protected virtual void AddStackInner()
    {
    }

    protected virtual void AddStackFailedByMaxStackCount()
    {
    }

    /// <summary>
    /// Rebuilds the status with a new amplification; the old value is replaced, not multiplied.
    /// </summary>
    public virtual void Amplify(float amplify)
    {
        RemoveStatus();
        Amplified = amplify;
        ApplyStatus();
    }

    [Server]
    public void Destroy()
    {
        IsEndBuff = true;
        RemoveStatus();

        DestroyInner();

        if (NetworkTarget && !string.IsNullOrEmpty(HUD_ID))
        {
            NetworkTarget.DestroyEffectHUD(GetBuffHUDID());
        }

        onDestroy?.Invoke(this);

        // The status is removed at once, but the network object stays for 0.5 s so clients see
        // the end before the despawn.
        StartCoroutine(DestroyDelay(0.5f));
    }

    /// <summary>
    /// Ends the debuff through the normal path on the next server Update.
    /// </summary>
    [Server]
    public void RequestEnd()
    {
        buffTimer.SetTimer(9999);
    }

    protected virtual void DestroyInner()
    {
    }

    IEnumerator DestroyDelay(float time)
    {
        yield return new WaitForSeconds(time);
        NetworkServer.Destroy(gameObject);
    }

    protected void ApplyStatus()
    {
        // The flag keeps the status from being applied or removed twice, so the Inner hooks stay
        // balanced.
        if (isStatusApplied == false)
        {
            isStatusApplied = true;
            ApplyStatusInner();
        }
    }

    protected virtual void ApplyStatusInner()
    {
    }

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

    /// <summary>
    /// Keyword values for the debuff's description; subclasses add their own after these.
    /// </summary>
    public virtual List<(string key, string value)> ConvertValue()
    {
        return new List<(string key, string value)>
        {
            ("ID", ID),
            ("MAXSTACK", MaxStackCount.ToString())
        };
    }

    List<(string, string)> IKeywordValueConvertible.ConvertValue() => ConvertValue();
}
