/*
 * A one-shot explosion projectile that consumes the owner's debuffs on nearby units and deals
 * damage scaled by the stacks it consumed. Initialize stores the damage settings and places the
 * projectile. OnSpawn resets the per-spawn state. On the first server update that has an owner, it
 * checks a circle around its position once and sends each hit to Attack. Successful hits raise
 * hitCount, invoke the onAttack callback and call RpcCollision, which spawns effects on clients.
 * When durationTimer reports true the projectile despawns.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpecialProjectile_WoundExplosion : ProjectileBase
{
    #region Main Elements
    [Header("Main Elements")]
    public string damageId = "";
    public Vector3 motionDataBegin = Vector3.zero;
    public Vector3 motionDataEnd = Vector3.zero;
    public int staggeringLevel = 1;
    public float externalForcePower = 2.0f;
    #endregion

    #region Explosion
    [Header("Explosion")]
    public float woundExplosionDamage = 100f;
    public float radius = 8f;
    /// <summary>
    /// OnSpawn calls SetTimer(0f) on this timer, and OnUpdateServer advances it each server frame.
    /// </summary>
    public Timer durationTimer = new Timer(0.33f);
    public Color woundExplosionColor = new Color(0.78f, 0.192f, 0.604f);
    #endregion

    #region From "NormalProjectile"

    /// <summary>
    /// Counts successful damage applications. It is reset in OnDespawn, not in OnSpawn.
    /// </summary>
    private int hitCount = 0;

    /// <summary>
    /// Cleared in OnSpawn. It keeps one explosion from damaging the same target twice.
    /// </summary>
    private List<CombatBehaviour> attackedInSwing = new List<CombatBehaviour>();

    public float damage;

    public UnitAvatar owner;

    public long targetTeam;

    public EDamageFromType fromType;

    public float height;

    public float rangeBonus;

    public EDamageElementalType elementalType;

    private Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack;

    /// <summary>
    /// This list is passed in from outside. Targets already in it are skipped, and each target
    /// damaged here is added to it.
    /// </summary>
    private List<CombatBehaviour> sharedTarget;

    public override int HitCount => hitCount;

    /// <summary>
    /// CircleCastNonAlloc fills at most these 30 slots, so hits beyond that are not processed.
    /// </summary>
    protected readonly RaycastHit2D[] hits = new RaycastHit2D[30];

    #endregion

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active) return;

        OnUpdateServer();
    }

    protected virtual void OnUpdateServer()
    {
        // explode limits the collision check to one pass per spawn. With no owner, no check runs,
        // but the timer still runs.
        if (owner && !explode)
        {
            // 공격 판정은 "서버"에서.
            int hits = CheckCollision(this.hits);
            for (int i = 0; i < hits; ++i)
            {
                if (this.hits[i].transform == null) continue;
                // Skips the owner's own transform so the explosion never targets its caster.
                if (owner.transform == this.hits[i].transform) continue;

                Attack(0, this.hits[i].point, this.hits[i].transform);
            }
            // Set even when nothing was hit, so the check never repeats for this spawn.
            explode = true;
        }

        if (durationTimer.Update(Time.deltaTime))
        {
            DestroySelf(false);
        }
    }

    public override void Initialize(bool canBeTransparentOnMultiplayer,
        EDamageFromType fromType, string damageId, float damage, int staggeringLevel, float externalForcePower,
        UnitAvatar owner, long targetTeam, float height, Vector2 motionDataBegin, Vector2 motionDataEnd,
        List<CombatBehaviour> sharedTarget, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack,
        float rangeBonus, EDamageElementalType elementalType)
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

        // The Vector2 arguments fill the Vector3 fields with z = 0.
        transform.position = motionDataBegin;
        transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(motionDataEnd, motionDataBegin));
    }

    public override void OnSpawn()
    {
        attackedInSwing.Clear();
        durationTimer.SetTimer(0f);
        explode = false;
    }

    public override void OnSpawnFinalized()
    {

    }

    /// <summary>
    /// forceDestroy is ignored, and the projectile is always returned through Despawn.
    /// </summary>
    public override void DestroySelf(bool forceDestroy)
    {
        Despawn();
    }

    public override void OnDespawn()
    {
        hitCount = 0;
        onAttack = null;
    }

    private bool explode = false;

    public virtual Vector2 GetSize(float degree) { return default; }

    #region Common
    /// <summary>
    /// CombatManager.Collision에서 CheckCollision으로 hit 리스트를 구하여 Attack()
    /// </summary>
    protected virtual int CheckCollision(RaycastHit2D[] hits)
    {
        // A zero direction with distance 0 makes this an overlap test of a circle of the given
        // radius at the current position. It returns the number of slots filled.
        return Physics2D.CircleCastNonAlloc(transform.position, radius, Vector2.zero, hits, 0, CombatManager.Topdown1FLayerMask);
    }

    /// <summary>
    /// CombatManager.Attack()
    /// </summary>
    protected virtual bool Attack(int type, Vector3 hitPoint, Transform hitTransform)
    {
        bool attacked = false;
        // Points from the explosion centre to the target and is passed on as the damage direction.
        var direction = hitTransform.position - transform.position;

        var hb = hitTransform.GetComponent<Hitbox>();
        var hitObject = hb != null ? hb.GetCombatBehaviour(type) : null;
        if (hitObject)
        {
            var unitAvartar = hitObject as UnitAvatar;
            // Only UnitAvatar targets are considered, because only they carry Debuffs.
            if (unitAvartar != null)
            {
                if (!attackedInSwing.Contains(hitObject))
                {
                    if (sharedTarget == null || !sharedTarget.Contains(hitObject))
                    {
                        var debuffCount = 0;
                        // Every debuff applied by the owner is ended here, and its stacks are
                        // summed. For example, stacks of 3 and 2 give debuffCount = 5.
                        foreach (var debuff in unitAvartar.Debuffs)
                        {
                            if (debuff.NetworkAttacker == owner)
                            {
                                debuffCount += debuff.CurrentStack;
                                debuff.RequestEnd();
                            }
                        }
                        Debug.Log($"debuffCount: {debuffCount}");
                        // A target with no stacks from the owner takes no damage and is not
                        // recorded, so a later check can still hit it.
                        if (debuffCount > 0)
                        {
                            attackedInSwing.Add(hitObject);
                            sharedTarget?.Add(hitObject);


                            var damageInstance = DamageInstance.GetDamage(
                                owner, damageId, hitPoint, targetTeam,
                                damage * woundExplosionDamage * debuffCount, EDamageType.Slice, EDamageFromType.DirectAttack, direction, staggeringLevel, externalForcePower);
                            damageInstance.ignoreDefense += ignoreDefense;
                            damageInstance.criticalChancePercent += additionalCriticalChancePercent;
                            damageInstance.criticalDamageRate += additionalCriticalDamageRate;
                            // additionalDamagePercent is a percentage, so a value of 20 turns 5000
                            // into 6000.
                            damageInstance.damage += damageInstance.damage * additionalDamagePercent / 100f;
                            damageInstance.SetCustomColor(true, woundExplosionColor);
                            // ignoreDebuff is set on this damage instance.
                            damageInstance.ignoreDebuff = true;

                            var code = hitObject.ApplyDamage(damageInstance);
                            // Only a Success result counts as a hit, runs the callback and tells
                            // clients to play effects.
                            if (code == EApplyDamageResult.Success)
                            {
                                onAttack?.Invoke(hitObject, damageInstance, this);
                                attacked = true;

                                hitCount += 1;
                                // Sends the explosion centre and the target position, so clients
                                // draw the effects from one to the other.
                                RpcCollision(transform.position, hitObject.transform.position);
                            }
                        }
                    }
                }
            }
        }

        return attacked;
    }

    [ClientRpc]
    void RpcCollision(Vector2 startPoint, Vector2 hitPoint)
    {
        // Runs on clients. Each prefab is optional: the explosion effect appears at the target,
        // and the stab effect appears at the centre, rotated toward the target.
        if (explosionFxPrefab)
        {
            SpriteFx.Pool.Spawn(explosionFxPrefab, hitPoint);
        }
        if (stabFxPrefab)
        {
            var angle = BratavexUtility.GetAngle(hitPoint, startPoint);
            var fx = SpriteFx.Pool.Spawn(stabFxPrefab, startPoint);
            fx.SetRotation(new Vector3(0f, 0f, angle));
        }
    }

    public GameObject explosionFxPrefab;
    public GameObject stabFxPrefab;

    #endregion
}
