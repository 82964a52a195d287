/*
 * The networked base for one cast of a skill, pooled through a shared static spawner. On the
 * server, CreateMagic stores the cast data. StartMagic then runs the subclass OnStartMagic hook
 * and sends RpcStartMagic, so every client plays the start effect and sound. While IsSpawned is
 * true, the server calls OnServerUpdate each frame; once despawned, destroyTimer runs and the
 * object is destroyed across the network. The description strings and BuildKeywords produce
 * tooltip text.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class ActiveSkill : NetworkBehaviour
{
    public static ActiveSkillSpawner<ActiveSkill> Pool { get; set; } = new ActiveSkillSpawner<ActiveSkill>();

    public enum EAnimationType
    {
        None,
        WhirlWind
    }

    public enum EStartFxAttachmentType
    {
        MagicStartPos,
        MagicTargetPos
    }
    
    /// <summary>
    /// A SyncVar, so clients see the caster. OnDespawn clears it.
    /// </summary>
    [SyncVar] public UnitAvatar Caster;
    public UnitAvatar NetworkCaster { get => Caster; set => Caster = value; }

    [Header("Description")] 
    public LocalizedString effectString = new LocalizedString("Skill_Effect_????");
    public LocalizedString specsString = new LocalizedString("Skill_Specs_????");
    public LocalizedString specsValueString = new LocalizedString("Skill_SpecsValue_????");
    public LocalizedString byAPString = new LocalizedString("");

    public float power = 1f;
    /// <summary>
    /// Advances only on the server while IsSpawned is false. When it reports elapsed, the object is
    /// destroyed across the network.
    /// </summary>
    Timer destroyTimer = new Timer(1f);
    public Action<ProjectileBase> OnCreateProjectile;

    public EStartFxAttachmentType startFxAttachmentType;
    public GameObject startFxPrefab;
    public StudioEventEmitter startSoundEvent;
    
    public Vector3 CastStartPos { get; private set; }
    public Vector3 CastTargetPos { get; private set; }
    public float CastStartHeight { get; private set; }
    public virtual EAnimationType CastBodyAnimation => EAnimationType.None;
    public int ChargingTier { get; private set; }
    public float ChargingRatio { get; private set; }

    public int Cost { get; private set; }
    public int Level { get; private set; }
    public bool IsSpawned { get; private set; }
    
    public ActiveSkillEntity Entity { get; private set; }
    public Charm_Magic Charm { get; private set; }
    public int MpSkillDamage { get; private set; }

    public virtual int GetPossibleMaxLevel()
    {
        return 0;
    }

    public virtual bool HasSequenceAction => false;
    public virtual float SequenceActionCooldownRatio => 1f;

    public virtual Sprite SequenceActionIcon => null;

    public virtual List<UI_ObjectPoolable> CreateAOEWarning(Vector3 magicStart, Vector3 magicTarget, float time, bool hideOnTime = true) =>
        null;
    
    public virtual void UpdateAOEWarning(List<UI_ObjectPoolable> spawned, Vector3 magicStart, Vector3 magicTarget)
    {
    }

    /// <summary>
    /// Clients do nothing here; all per-frame skill logic and cleanup runs on the server.
    /// </summary>
    protected virtual void Update()
    {
        if (isServer)
        {
            if (IsSpawned)
            {
                OnServerUpdate();
            }
            else if(destroyTimer.Update(Time.deltaTime))
            {
                NetworkServer.Destroy(gameObject);
            }
        }
    }

    public virtual void OnSpawn()
    {
        IsSpawned = true;
    }
    
    /// <summary>
    /// Resets caster and power so that a pooled instance starts its next cast from the defaults.
    /// </summary>
    public virtual void OnDespawn()
    {
        IsSpawned = false;
        Caster = null;
        this.power = 1f;
    }

    public virtual void Despawn()
    {
        // Dropping the handlers first keeps a reused instance from calling subscribers of an
        // earlier cast.
        OnCreateProjectile = null;
        
        OnDespawn();
    }

    /// <summary>
    /// Must run before StartMagic, because StartMagic and the subclass hooks read the cast
    /// positions, Level, Caster and MpSkillDamage stored here. The object itself is moved to
    /// startPos.
    /// </summary>
    [Server]
    public void CreateMagic(Charm_Magic charm, ActiveSkillEntity entity, int lv, int cost, int chargingTier, UnitAvatar caster, Vector3 startPos, Vector3 targetPos, float height, int mpSkillDamage)
    {
        Charm = charm;
        Entity = entity;
        MpSkillDamage = mpSkillDamage;
        Cost = cost;
        Level = lv;
        ChargingTier = chargingTier;
        Caster = caster;
        transform.position = startPos;

        CastStartPos = startPos;
        CastTargetPos = targetPos;
        CastStartHeight = height;
    }
    
    [Server]
    public void StartMagic()
    {
        OnStartMagic();

        Vector3 pos;
        // Picks where the start effect appears: the cast origin by default, otherwise the target
        // point.
        if (startFxAttachmentType == EStartFxAttachmentType.MagicStartPos)
        {
            pos = CastStartPos;
        }
        else
        {
            pos = CastTargetPos;
        }

        RpcStartMagic(pos, CastStartHeight);
    }

    public void StartSequenceAction()
    {
        OnStartSequenceAction();
    }


    [ClientRpc]
    void RpcStartMagic(Vector3 position, float height)
    {
        // Spawns the start effect at the chosen point, lifted by the cast height. This is skipped
        // when no prefab is assigned.
        if (startFxPrefab)
        {
            SpriteFx.Pool.Spawn(startFxPrefab, position).SetBodyYPos(height);
        }

        if (startSoundEvent)
        {
            startSoundEvent.Play();
        }
    }

    protected virtual void OnStartMagic()
    {
        
    }

    protected virtual void OnStartSequenceAction()
    {
        
    }

    protected virtual void OnServerUpdate()
    {
        
    }

    /// <summary>
    /// Returning null makes GetSpecsValue fall back to the raw specs text without keyword
    /// substitution.
    /// </summary>
    public virtual Loc.KeywordValue[] BuildKeywords(int level)
    {
        return null;
    }
    
    public virtual string GetSpecsHeader(int level)
    {
        return KeywordDatabase.Convert(specsString.ToString(), false, true);
    }

    public virtual string GetSpecsValue(int level)
    {
        var kv = BuildKeywords(level);
        if (kv != null)
        {
            return Loc.Convert(specsValueString.ToString(), kv);
        }
        
        return specsValueString.ToString();
    }

    public virtual string GetEffectString(bool calculateWithAP, float ap)
    {
        var effectText = KeywordDatabase.Convert(effectString.ToString(), false, true);

        return effectText;
    }
}
