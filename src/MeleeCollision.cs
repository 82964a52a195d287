/*
 * Runs a short-lived, pooled melee hit volume. The server resolves its damage, and clients replay
 * its visuals and sounds through RPCs. Initialize stores the swing's parameters and places the
 * volume, OnSpawn resets per-use state, and OnSpawnFinalized announces the swing to clients. Each
 * server frame, OnUpdateServer has the subclass's CheckCollision fill the shared hits buffer and
 * passes each entry to Attack, which skips repeated targets, builds a DamageInstance and applies
 * it. When durationTimer runs out the volume despawns, and until then LateUpdate keeps it fixed
 * relative to its owner.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using Mirror;
using UnityEngine;

public abstract partial class MeleeCollision : ProjectileBase
{
    [Header("Main Elements")]
    public string damageId = "";
    /// <summary>
    /// Start and end of the swing in world space. The angle between them sets the rotation, and
    /// their difference is the knockback direction for non-Point shapes.
    /// </summary>
    public Vector3 motionDataBegin = Vector3.zero, motionDataEnd = Vector3.zero;
    public int staggeringLevel = 1;
    public float externalForcePower = 2f;
    public bool attachOwnerPosition = true;
    /// <summary>
    /// Full width in degrees of the random spread on hit effects, so the default of 20 gives plus
    /// or minus 10.
    /// </summary>
    public float attackSucceededFxAngleError = 20f;
    /// <summary>
    /// Lifetime of one swing. OnSpawn zeroes it, and OnUpdateServer despawns the volume once its
    /// Update returns true.
    /// </summary>
    public Timer durationTimer = new Timer(0.33f);
    public bool setParentToOwner = true;

    public enum ESwingFxAngleType
    {
        Aimed, Fixed, Random90
    }

    public static ProjectileSpawner<MeleeCollision> Pool { get; set; } = new ProjectileSpawner<MeleeCollision>();

    /// <summary>
    /// One overlap buffer shared by every instance and subclass. Results are read right after each
    /// query, and overlaps beyond 30 are not reported.
    /// </summary>
    protected static readonly Collider2D[] hits = new Collider2D[30];

    /// <summary>
    /// Position relative to the owner captured in Initialize, including the height lift. LateUpdate
    /// re-applies it every frame.
    /// </summary>
    private Vector3 offsetFromAvatarPosition = Vector3.zero;
    private int hitCount = 0;
    public override int HitCount
    {
        get
        {
            return hitCount;
        }
    }

    /// <summary>
    /// Targets already damaged by this volume in the current hit interval.
    /// </summary>
    private List<CombatBehaviour> attackedInSwing = new List<CombatBehaviour>();
    /// <summary>
    /// Optional caller-owned list that several volumes can share, so a target hit by one of them is
    /// skipped by the others.
    /// </summary>
    private List<CombatBehaviour> sharedTarget;
    private Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack;
    /// <summary>
    /// Sign of the owner's x scale at Initialize, either +1 or -1.
    /// </summary>
    private float attachedDirection;
    private bool canBeTransparentOnMultiplayer;

    public float damage;
    public UnitAvatar owner;
    public long targetTeam;
    public EDamageFromType fromType;
    public float height;
    public float rangeBonus;
    public EDamageElementalType elementalType;

    [Header("다단히트 (기본 = 1)")]
    public int multiHit = 1;
    public Timer multiHitIntervalTimer = new Timer(0.1f);
    /// <summary>
    /// Counts started hit intervals. Initialize resets it to 1, so at most multiHit - 1 interval
    /// resets happen per swing.
    /// </summary>
    protected int currentHitCount = 1;

    [Header("Custom Elements")]
    public EShapeOfAttack fireShape = EShapeOfAttack.Directional;

    public EventReference attackSucceededSoundEvent;
    public StudioEventEmitter swingSoundEvent;

    public float additionalDamage = 0f;

    public GameObject swingFxPrefab;
    public GameObject attackSucceededFxPrefab;
    public ESwingFxAngleType angleType = ESwingFxAngleType.Aimed;
    public float aimedAngleRandomError = 0f;
    public float fixedAngleValue = 0f;
    public float attackSucceededFxAngleOffset;

    private SpriteFx currentSwingFx;
    public bool isIgnoreOwnerDirection = false;

    private bool isFirstFrame = false;

    /// <summary>
    /// Removes this volume's own targets from the shared list before forgetting them, which
    /// unblocks those targets for this volume and its siblings. Entries added by other volumes stay
    /// in the shared list.
    /// </summary>
    public void ClearAttackedInSwing()
    {
        if (sharedTarget != null)
        {
            foreach (CombatBehaviour target in attackedInSwing)
            {
                sharedTarget.Remove(target);
            }
        }
        attackedInSwing.Clear();
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;
        OnUpdateServer();
    }

    /// <summary>
    /// Without an owner nothing is hit, but the lifetime still runs down, so an orphaned volume
    /// still despawns.
    /// </summary>
    protected virtual void OnUpdateServer()
    {
        if (owner)
        {
            if (currentHitCount < multiHit)
            {
                // Each reset lets the same targets be hit again, so with multiHit 3 a target can
                // take at most three hits in one swing.
                if (multiHitIntervalTimer.Update(Time.deltaTime))
                {
                    ClearAttackedInSwing();
                    currentHitCount++;
                }
            }

            int hitSize = CheckCollision(hits);
            for (int a = 0; a < hitSize; a++)
            {
                // Skips empty slots and the owner's own collider. The hit point is the spot on the
                // hit collider closest to the volume's center.
                if (hits[a] && owner.transform != hits[a].transform)
                {
                    Vector2 hitPoint = hits[a].ClosestPoint(transform.position);
                    Attack(0, hitPoint, hits[a].transform);
                }
            }
        }

        // Runs after the collision pass, so a hit in the expiring frame still lands.
        if (durationTimer.Update(Time.deltaTime))
            DestroySelf(false);
    }

    [ServerCallback]
    void LateUpdate()
    {
        if (!NetworkServer.active)
            return;
        if (owner && attachOwnerPosition)
        {
            // Multiplying by attachedDirection and the current x scale keeps the offset on its
            // original side while the owner keeps facing the same way, and mirrors it when the
            // owner turns. For example, an offset of -1.5 made while facing -1 gives -1.5 * -1 *
            // -1 = -1.5, and after the owner turns to +1 it becomes 1.5. The y part includes
            // height, so the attached volume sits height above motionDataBegin.
            Vector3 offset = new Vector3(offsetFromAvatarPosition.x * attachedDirection * owner.transform.localScale.x, offsetFromAvatarPosition.y);
            transform.position = owner.transform.position + offset;
        }
    }

    void OnDestroy()
    {
        // Runs only on real destruction. A pooled despawn just drops the reference in OnDespawn.
        if (currentSwingFx && currentSwingFx.IsSpawned)
        {
            currentSwingFx.Despawn();
        }
    }

    /// <summary>
    /// Replaces onAttack, so handlers from AddAttackEvent survive only if they are added after this
    /// call. The owner must be non-null, because its transform is read below.
    /// </summary>
    public override void Initialize(bool canBeTransparentOnMultiplayer, EDamageFromType fromType, string damageId, float damage, int staggeringLevel, float externalForcePower, UnitAvatar owner, long targetTeam, float height, Vector2 motionDataBegin, Vector2 motionDataEnd, List<CombatBehaviour> sharedTarget, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack, float rangeBonus, EDamageElementalType elementalType)
    {
        this.fromType = fromType;
        this.damageId = damageId;
        this.damage = damage;
        this.owner = owner;
        this.staggeringLevel = staggeringLevel;
        this.externalForcePower = externalForcePower;
        this.targetTeam = targetTeam;
        this.height = height;
        this.motionDataBegin = motionDataBegin;
        this.motionDataEnd = motionDataEnd;
        this.sharedTarget = sharedTarget;
        this.onAttack = onAttack;
        this.rangeBonus = rangeBonus;
        this.elementalType = elementalType;
        this.canBeTransparentOnMultiplayer = canBeTransparentOnMultiplayer;

        transform.position = motionDataBegin;
        transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(motionDataEnd, motionDataBegin));
        // The height is folded into the stored offset rather than into the current position, so
        // the lift appears from the first LateUpdate onward.
        offsetFromAvatarPosition = transform.position - owner.transform.position + new Vector3(0, height);

        float dir = Mathf.Sign(owner.transform.localScale.x);
        attachedDirection = dir;
        currentHitCount = 1;
    }

    public override void OnSpawn()
    {
        // Clears targets left over from a previous use of this pooled instance and restarts the
        // lifetime.
        attackedInSwing.Clear();

        durationTimer.SetTimer(0f);
    }
    public override void OnSpawnFinalized()
    {
        // showSwingFx is inherited. Clients receive the swing geometry as RPC arguments but read
        // the prefab and angle settings from their own copy of the component.
        if (showSwingFx)
        {
            RpcSpawn(owner, canBeTransparentOnMultiplayer, motionDataBegin, motionDataEnd, height, attachedDirection, rangeBonus);
        }
    }

    public override void DestroySelf(bool forceDestroy)
    {
        // forceDestroy is ignored, so both cases despawn.
        Despawn();
    }

    public override void OnDespawn()
    {
        // Per-use state is reset for pooling. onAttack is dropped so its handlers never carry into
        // the next swing.
        currentSwingFx = null;
        hitCount = 0;

        onAttack = null;
    }

    public virtual Vector2 GetSize(float degree) { return new Vector2(); }
    /// <summary>
    /// Subclasses supply the shape. CheckCollision must fill hits from index 0 and return the count
    /// of valid entries.
    /// </summary>
    protected virtual int CheckCollision(Collider2D[] hits) { return 0; }
    /// <summary>
    /// type is passed through to GetDamageInstance so subclasses can vary damage by hit zone.
    /// Returns true only when a hit succeeds.
    /// </summary>
    protected virtual bool Attack(int type, Vector3 hitPoint, Transform hitTransform)
    {
        bool isAttacked = false;
        EApplyDamageResult result = EApplyDamageResult.Fail_Absolute;

        Vector3 motionData;
        // Point shapes push the target away from the volume's center. Other shapes push along the
        // swing, so begin (0,0) to end (2,0) pushes along +x wherever the target stands.
        if (fireShape == EShapeOfAttack.Point)
        {
            motionData = hitTransform.position - transform.position;
        }
        else
        {
            motionData = motionDataEnd - motionDataBegin;
        }

        // Only colliders whose Hitbox resolves to a CombatBehaviour take damage. A behaviour
        // reached through several hitboxes is damaged once per interval.
        CombatBehaviour cb = hitTransform.GetComponent<Hitbox>() is Hitbox hitbox && hitbox ? hitbox.GetCombatBehaviour() : null;
        if (cb)
        {
            if (!attackedInSwing.Contains(cb))
            {
                // The target is recorded before ApplyDamage and whatever the result, so a blocked
                // or failed hit still uses up this interval.
                if (sharedTarget == null || !sharedTarget.Contains(cb))
                {
                    attackedInSwing.Add(cb);
                    if (sharedTarget != null)
                        sharedTarget.Add(cb);


                    DamageInstance damageInstance = GetDamageInstance(type, hitPoint, motionData.normalized);

                    result = cb.ApplyDamage(damageInstance);

                    if (result == EApplyDamageResult.Success)
                    {
                        onAttack?.Invoke(cb, damageInstance, this);

                        isAttacked = true;
                        hitCount++;

                        // Both Success and Fail_Block notify clients, but only Success raises
                        // onAttack and counts toward hitCount.
                        RpcCollision(owner, cb, hitPoint, motionData, result);
                    }
                    else if(result == EApplyDamageResult.Fail_Block)
                    {
                        RpcCollision(owner, cb, hitPoint, motionData, result);
                    }
                }
            }
        }
        else if(isFirstFrame)
        {
            Bullet b = hitTransform.GetComponent<Bullet>();
            if (b && CombatManager.ContainsAttackableFaction(b.AttackableFactionLayers, owner.faction) && b.ApplyDamage(motionData))
            {
                result = EApplyDamageResult.Success;
                isAttacked = true;
            }

        }

        return isAttacked;
    }

    [ClientRpc]
    void RpcSpawn(UnitAvatar owner, bool canBeTransparentOnMultiplayer, Vector2 motionDataBegin, Vector2 motionDataEnd, float height, float attachedDirection, float rangeBonus)
    {
        if (swingFxPrefab)
        {
            // Clients spawn the effect height above the swing start. The owner's facing comes in
            // as attachedDirection rather than being re-read.
            currentSwingFx = SpriteFx.Pool.Spawn(swingFxPrefab, motionDataBegin + new Vector2(0, height));
            switch (angleType)
            {
                case ESwingFxAngleType.Aimed:
                    // The error value is the full spread, so 30 gives a random offset within plus
                    // or minus 15 degrees.
                    float error = aimedAngleRandomError * 0.5f;
                    currentSwingFx.SetRotation(new Vector3(0, 0, BratavexUtility.GetAngle(motionDataEnd, motionDataBegin) + UnityEngine.Random.Range(-error, error)));
                    break;
                case ESwingFxAngleType.Fixed:
                    currentSwingFx.SetRotation(new Vector3(0, 0, fixedAngleValue));
                    break;
                case ESwingFxAngleType.Random90:
                    // Integer Range excludes its upper bound, so the angle is 0, 90, 180 or 270.
                    currentSwingFx.SetRotation(new Vector3(0, 0, UnityEngine.Random.Range(0, 4) * 90));
                    break;
                default:
                    break;
            }

            if (owner)
            {
                if (setParentToOwner)
                    currentSwingFx.SetParent(owner.transform);
                // Mirrors by the facing captured at Initialize and grows with rangeBonus, so a
                // bonus of 0.25 gives 1.25 times the prefab scale.
                Vector3 scale = currentSwingFx.transform.localScale;
                if (!isIgnoreOwnerDirection)
                    scale.x *= attachedDirection;
                scale *= 1 + rangeBonus;
                currentSwingFx.SetScale(scale);

                bool isExist = false;
                int compareResult = -1;
                // Looks for the owner, or its network leader, in the multiplayer list.
                // compareResult is 1 if that player is owned by this client, 0 if owned elsewhere,
                // and -1 if not found; an owner not found leaves the effect opaque.
                foreach (var item in PlayerSpawner.MultiplayerList)
                {
                    if (item)
                    {
                        if (owner.gameObject == item.gameObject || (owner.NetworkLeader && owner.NetworkLeader.gameObject == item.gameObject))
                        {
                            isExist = true;
                            compareResult = item.isOwned ? 1 : 0;
                            break;
                        }
                    }
                }
                bool isTransparent = false;
                if (isExist)
                {
                    isTransparent = true;
                }
                currentSwingFx.SetTransparentOnMultiplayer(isTransparent, compareResult);
            }
        }

        if (swingSoundEvent)
        {
            swingSoundEvent.Play();
        }
    }

    [ClientRpc]
    void RpcCollision(UnitAvatar owner, CombatBehaviour combatBehaviour, Vector2 hitPoint, Vector2 direction, EApplyDamageResult result)
    {
        if (result == EApplyDamageResult.Success || result == EApplyDamageResult.Fail_Block)
        {
            if (attackSucceededFxPrefab)
            {
                float angle = BratavexUtility.GetAngleFromVector(direction);
                // Uses the owner's current facing on this client, which both mirrors the effect
                // and flips the angle offset.
                float direction2 = Mathf.Sign(owner.transform.localScale.x);

                // The position is jittered within a 0.2-unit circle around the hit point.
                SpriteFx fx = SpriteFx.Pool.Spawn(attackSucceededFxPrefab, hitPoint + UnityEngine.Random.insideUnitCircle * 0.2f);
                float error = attackSucceededFxAngleError * 0.5f;
                fx.SetRotation(new Vector3(0, 0, angle + attackSucceededFxAngleOffset * direction2 + UnityEngine.Random.Range(-error, error)));
                Vector3 scale = fx.transform.localScale;
                scale.x *= direction2;
                fx.SetScale(scale);
            }
        }

        if (result == EApplyDamageResult.Success && combatBehaviour && !attackSucceededSoundEvent.IsNull)
        {
            // 충돌 소리
            EventInstance attackSucceedEv = RuntimeManager.CreateInstance(attackSucceededSoundEvent);
            // Blocks get the effect but no sound. Releasing the event right after start lets FMOD
            // free the instance once playback ends.
            attackSucceedEv.setParameterByName("Material", (float)combatBehaviour.BodyMaterial);
            attackSucceedEv.set3DAttributes(((Vector3)hitPoint).To3DAttributes());
            attackSucceedEv.start();
            attackSucceedEv.release();
        }
    }

    /// <summary>
    /// Bonuses are layered onto GetDamage's result. The flat additionalDamage is added first, then
    /// additionalDamagePercent of whatever damage GetDamage stored. For example, 10 + 2 at 50
    /// percent gives 18 if GetDamage keeps 12.
    /// </summary>
    protected virtual DamageInstance GetDamageInstance(int type, Vector3 hitPoint, Vector2 direction)
    {
        DamageInstance damageInstance = DamageInstance.GetDamage(owner, damageId,
            hitPoint, targetTeam,
            damage + additionalDamage, EDamageType.Slice, fromType,
            direction, staggeringLevel, externalForcePower);

        damageInstance.ignoreDefense += ignoreDefense;
        damageInstance.criticalChancePercent += additionalCriticalChancePercent;
        damageInstance.criticalDamageRate += additionalCriticalDamageRate;
        damageInstance.damage += damageInstance.damage * additionalDamagePercent / 100;

        damageInstance.elementalType = elementalType;

        // The chaos color applies only when the inherited useChaosDamageColor flag is set.
        if (elementalType == EDamageElementalType.Chaos && useChaosDamageColor)
        {
            damageInstance.SetCustomColor(true, chaosDamageColor);
        }

        return damageInstance;
    }

    /// <summary>
    /// Adds to the handlers set by Initialize, and OnDespawn clears all of them.
    /// </summary>
    public void AddAttackEvent(Action<CombatBehaviour, DamageInstance, ProjectileBase> ev)
    {
        onAttack += ev;
    }
}
