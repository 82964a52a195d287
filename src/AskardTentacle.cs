/*
 * Runs a boss tentacle prop that rejects all damage and, on the server, switches between timed
 * bullet bursts and a melee strike on close hostiles. After Activate and the attack delay, Update
 * sets the synced bulletState each time bulletStateTimer fires, or sets meleeState when the
 * tracked target comes within 3 units. The FSM that GetTransition gives groundAnimator reads these
 * flags to leave HOLD for MELEE, BULLET or BULLET_DESTROY. The public spawn methods create
 * warnings, effects, melee collisions and bullets; the damage-dealing spawns happen only on the
 * server. While the owner AI reports decreased life, bullet phases are cancelled.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class AskardTentacle : BreakableProp
{
    private const string HitFxId = "CommonHitFx";

    public UnitAI_BossBasic ownerAI;

    public UnitOverlaySprite unitOverlaySprite;

    private bool isActivate;

    [Header("First Attack")]
    public MeleeCollision firstAttackCollisionPrefab;
    [Header("Melee")]
    public MeleeCollision meleeCollisionPrefab;
    [SyncVar]
    public bool meleeState;

    [Header("Bullet")]
    public GameObject bulletPrefab;
    [SyncVar]
    public bool bulletState;
    /// <summary>
    /// Counts the bullet phases started. It is raised before bulletState is set and compared with
    /// bulletStateLimit to choose between BULLET and BULLET_DESTROY.
    /// </summary>
    int bulletStateCounter=0;

    [Header("Animators")]
    public Animator2D_Basic groundAnimator;
    [Header("Fx Prefabs")]
    public GameObject rootOutFxPrefab;
    public GameObject openEyeFxPrefab;
    public GameObject meleeFxPrefab;
    public GameObject explosionFxPrefab;

    public Timer AtdelayTimer = new Timer(0.5f,false,false);

    public int bulletCount = 4;
    public Timer bulletStateTimer = new Timer(3f);
    public int bulletStateLimit = 3;

    
    public Timer targetSearchTimer = new Timer(1.5f);
    Transform target;

    float meleeDamage;
    float rangeDamage;
    public void SetDamage(float melee, float range)
    {
        meleeDamage = melee;
        rangeDamage = range;
    }
    protected override List<FSMTransitionMetadata> GetTransition()
    {
        var transitions = new List<FSMTransitionMetadata>();

        transitions.Add(new FSMTransitionMetadata("IDLE", "HOLD",
            new FSMTransitionCriteria(() =>
            {
                return true;
            }), true)
        );
        transitions.Add(new FSMTransitionMetadata("IDLE", "BROKEN",
            new FSMTransitionCriteria(() =>
            {
                return IsBroken;
            }), false)
        );
        transitions.Add(new FSMTransitionMetadata("HOLD", "BROKEN",
            new FSMTransitionCriteria(() =>
            {
                return IsBroken;
            }), false)
        );
        transitions.Add(new FSMTransitionMetadata("HOLD", "MELEE",
            new FSMTransitionCriteria(() =>
            {
                return meleeState;
            }), false)
        );
        transitions.Add(new FSMTransitionMetadata("HOLD", "BULLET_DESTROY",
            new FSMTransitionCriteria(() =>
            {
                // With bulletStateLimit 3, the first two bullet phases go to BULLET, and the
                // third, where the counter equals 3, goes to BULLET_DESTROY.
                return bulletState && bulletStateCounter == bulletStateLimit;
            }), false)
        );
        transitions.Add(new FSMTransitionMetadata("HOLD", "BULLET",
            new FSMTransitionCriteria(() =>
            {
                return bulletState && !(bulletStateCounter == bulletStateLimit);
            }), false)
        );
        transitions.Add(new FSMTransitionMetadata("BULLET", "HOLD",
            new FSMTransitionCriteria(() =>
            {
                return true;
            }), true)
        );
        return transitions;
    }
    /// <summary>
    /// Static, so every tentacle shares this five-slot search buffer; hits beyond five are not
    /// seen.
    /// </summary>
    static TopdownRigidbody[] cachedSearchHits = new TopdownRigidbody[5];

    protected override void Start()
    {
        base.Start();

        groundAnimator.SetTransition(GetTransition());
    }    
    
    protected override void Update()
    {
        if (!isServer) return;
        // Zeroed every server frame before base.Update, so the base update always starts from no
        // external force.
        externalForce =Vector3.zero;
        base.Update();
        if (!isActivate)
        {
            return;
        }
        if (!AtdelayTimer.Update(Time.deltaTime))
        {
            return;
        }
        // While the owner's life is decreased, a pending bullet phase is cancelled and no search
        // or melee check happens.
        if(ownerAI.IsLifeDecreased)
        {
            bulletState = false;
            return;
        }

        // Because of short-circuiting, bulletStateTimer only ticks while bulletState is false, and
        // targeting is skipped until CreateBullet clears the flag.
        if (bulletState || bulletStateTimer.Update(Time.deltaTime))
        {
            if (!bulletState)
            {
                bulletStateCounter++;
                bulletState = true;
            }
            return;
        }
        if (targetSearchTimer.Update(Time.deltaTime))
        {
            SearchTarget();
        }
        if(target!=null)
        {
            var delta = target.transform.position - transform.position;
            // Within 3 units the melee flag is raised and isActivate is cleared, so Update does
            // nothing more until Activate is called again. Beyond 5 units the target is dropped,
            // and between 3 and 5 it is kept.
            if(delta.magnitude<=3)
            {
                meleeState = true;
                isActivate = false;
                return;
            }
            if(delta.magnitude>5)
            {
                target = null;
                return;
            }
        }
    }

    /// <summary>
    /// Picks the nearest hostile, targetable, non-invulnerable unit in a 4-unit circle, skipping
    /// the owner boss. The unit is taken only if it lies under 4 units away and is closer than the
    /// current target.
    /// </summary>
    protected void SearchTarget()
    {
        var num = TopdownSpatialHash.CircleCastNonAlloc(transform.position, 4f, cachedSearchHits);
        ERelationBehaviour curRelation = ERelationBehaviour.Friendly;
        UnitAvatar curTarget = null;

        for (int i = 0; i < num; i++)
        {
            if(cachedSearchHits[i].transform==ownerAI.transform)
            {
                continue;
            }
            CombatBehaviour combat = cachedSearchHits[i].transform.GetComponent<CombatBehaviour>();
            if (combat)
            {
                var unit = combat as UnitAvatar;
                if (unit == null || unit.IsDead || unit.canBeTarget.IsFalse())
                    continue;
                var r = GetRelation(unit);

                // Example: hostiles at 3.5 and 2 units both qualify; the first is taken, then
                // replaced because 2 is less than 3.5.
                if (r == ERelationBehaviour.Hostile && !unit.IsInvulnerable)
                {
                    if (!curTarget)
                    {
                        curRelation = r;
                        curTarget = unit;
                        continue;
                    }

                    if (curRelation == ERelationBehaviour.Hostile)
                    {
                        var curTargetDistance = Vector2.Distance(curTarget.transform.position, transform.position);
                        var unitDistance = Vector2.Distance(unit.transform.position, transform.position);
                        if (unitDistance < curTargetDistance)
                        {
                            curRelation = r;
                            curTarget = unit;
                        }
                    }
                    else
                    {
                        curRelation = r;
                        curTarget = unit;
                    }
                }
            }
        }
        if(curTarget)
        {
            var delta = curTarget.transform.position - transform.position;
            if(delta.magnitude<4)
            {
                // An existing target is replaced only by a strictly closer candidate, so the
                // tentacle does not switch between equally near units.
                if (target!=null)
                {
                    var deltaCurrent = target.position - transform.position;

                    if (deltaCurrent.magnitude > delta.magnitude)
                        target = curTarget.transform ;
                }
                else
                {
                    target = curTarget.transform ;
                }
            }
        } 
    }
    public ERelationBehaviour GetRelation(UnitAvatar target)
    {
        // A null unit counts as Neutral; otherwise the relation uses the owner avatar's faction
        // and its attackable target selector.
        if (!target)
            return ERelationBehaviour.Neutral;
        return RuntimeFactionManager.Instance.GetRelationBehaviour(ownerAI.Avatar.faction, target.faction, ownerAI.Avatar.attackableTargetSelector);
    }

    /// <summary>
    /// Rejects every damage instance with Fail_Absolute, so hits through this method never hurt the
    /// tentacle.
    /// </summary>
    public override EApplyDamageResult ApplyDamage(DamageInstance damage)
    {
        return EApplyDamageResult.Fail_Absolute;
    }
    /// <summary>
    /// Server-only; calling it also re-arms the loop after a melee trigger has cleared isActivate.
    /// </summary>
    public void Activate()
    {
        if (!isServer)
            return;
        isActivate = true;
    }
    public void CreateMeleeWarning()
    {
        var size = meleeCollisionPrefab.GetSize(0);
        AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(transform.position, size, 0, 0.4f, 0.5f, AOEWarningFactory.HostileWarningColor);
    }
    /// <summary>
    /// Camera shake and the effect play on every instance that calls this. The damaging melee
    /// collision spawns only on the server and uses meleeDamage from SetDamage.
    /// </summary>
    public void CreateMeleeAttack()
    {
        var targetPosition = transform.position + new Vector3(0, 0, 0);
        GameCamera.Instance.targetTracker.CreateCameraShaking(targetPosition, EShakeCameraType.Impact, Vector2.up * (0.25f * 0.75f), 0.2f, 1);
        SpriteFx.Pool.Spawn(meleeFxPrefab, transform.position + Vector3.down * 0.0001f);

        if (!isServer)
            return;

        var owner = ownerAI.Avatar;

        MeleeCollision.Pool.Spawn(meleeCollisionPrefab.gameObject, targetPosition, false
            , EDamageFromType.DirectAttack, null, meleeDamage, 25, 5, owner, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack)
            , 0, targetPosition, targetPosition, null, null, 0, EDamageElementalType.Physical);
    }

    public void CreateBullet()
    {
        SpriteFx.Pool.Spawn(explosionFxPrefab, transform.position + Vector3.down * 0.0001f);
        // Cleared before the server check so every caller resets its own copy; the server's value
        // is the synced one.
        bulletState = false;
        if (!isServer)
            return;

        // No bullets are fired while the owner's life is decreased, although the explosion effect
        // has already played.
        if(ownerAI.IsLifeDecreased)
        {
            return;
        }

        var owner = ownerAI.Avatar;
        // Bullets are spaced 360/bulletCount degrees apart and offset by half a step: with 4
        // bullets the angles are 45, 135, 225 and 315.
        float div = 360f / bulletCount * 0.5f;
        for (float i = 0; i < 360; i+=(360f/bulletCount))
        {
            var dir = BratavexUtility.GetVector3FromAngle(div + i);
            // Scaling the vertical part by 0.75 flattens the ring, and each bullet starts one unit
            // out along its direction.
            dir.y *= 0.75f;
            Bullet.Pool.Spawn(bulletPrefab, transform.position + dir*1f, false
                , EDamageFromType.DirectAttack, null, rangeDamage, 25, 5, ownerAI.Avatar, ownerAI.Avatar.GetHostileFactionLayers(EDamageFromType.DirectAttack)
                , 0.3f, transform.position, transform.position + dir, null, null, 0, EDamageElementalType.Physical);

        }
    }

    public void RootDestroy()
    {
        if (!isServer)
            return;
        // NetworkServer.Destroy removes the tentacle on the server and on all clients.
        NetworkServer.Destroy(gameObject);
    }
    public void CreateRootOutFx()
    {
        SpriteFx.Pool.Spawn(rootOutFxPrefab, transform.position + Vector3.down * 0.0001f);
    }
    public void CreateRootOpenEyeFx()
    {
        SpriteFx.Pool.Spawn(openEyeFxPrefab, transform.position + Vector3.down * 0.0001f);
    }
}
