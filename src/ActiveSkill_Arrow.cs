/*
 * Fires arrows on the server. OnStartMagic computes the damage once. Then each tick of fireTimer
 * in OnServerUpdate spawns either one arrow or a fan of multiShotCount arrows, counting volleys
 * until fireCount is reached and then despawning. All arrows of a cast share one target list and
 * report hits to OnAttack, which stacks burn debuffs. The warning line shown before the cast is
 * capped in length.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActiveSkill_Arrow : ActiveSkill
{
    public string damageId = "Skill_FireArrow";
    public float externalForcePower = 1f;
    public GameObject arrowBulletPrefab;

    [Header("Damage")]
    public EDamageElementalType elementalType = EDamageElementalType.Fire;
    public string relatedDamage = "FireDamage";
    public float[] defaultDamageByLevel = { 26f, 28f, 30f };
    public int[] damagePercentByLevel = { 240, 320, 400 };
    /// <summary>
    /// Set in OnStartMagic and reused for every arrow of the cast.
    /// </summary>
    private float calculatedDamage;

    [Header("Fire Count")]
    public float fireCount = 1f;
    Timer fireTimer = new Timer(0.075f);
    /// <summary>
    /// Counts the volleys fired so far in this cast; it is reset on despawn.
    /// </summary>
    int boltCounter;

    [Header("Multi Shot")]
    public int multiShotCount = 3;
    public float multiShotIntervalAngle = 12f;

    [Header("Debuff")] 
    public float debuffStack = 2f;
    public CharacterDebuff burnDebuffPrefab;

    public bool turnOnHoming;
    
    /// <summary>
    /// Returns the longest of the per-level arrays, since the base returns 0. With both arrays of
    /// length 3, this is 3.
    /// </summary>
    public override int GetPossibleMaxLevel()
    {
        return Mathf.Max(base.GetPossibleMaxLevel(), defaultDamageByLevel.Length, damagePercentByLevel.Length);
    }

    public override List<UI_ObjectPoolable> CreateAOEWarning(Vector3 magicStart, Vector3 magicTarget, float time,
        bool hideOnTime = true)
    {
        // The range is the distance plus 1, capped at 4. A target 2 units away gives 3; one 10
        // units away gives 4.
        var vec     = magicTarget - magicStart;
        var range   = 4f;

        if (vec.magnitude + 1f < range)
            range = vec.magnitude + 1f;
        
        var spawned = new List<UI_ObjectPoolable>();
        spawned.Add(AOEWarningFactory.CreateAoe_RangeAttackLine(magicStart, magicStart + vec.normalized * range, AOEWarningFactory.HostileWarningColor, time));
        
        return spawned;
    }

    /// <summary>
    /// Expects the list from CreateAOEWarning, because its first element is cast to the range line
    /// type. It recomputes the same capped range.
    /// </summary>
    public override void UpdateAOEWarning(List<UI_ObjectPoolable> spawned, Vector3 magicStart, Vector3 magicTarget)
    {
        var direction   = magicTarget - magicStart;
        var range       = 4f;

        if (direction.magnitude + 1f < range)
            range = direction.magnitude + 1f;
        
        ((UI_AOEWarning_RangeAttackLine)spawned[0]).SetFromTo(magicStart, magicStart + direction.normalized * range);
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        if (fireTimer.Update(Time.deltaTime))
        {
            if (multiShotCount > 1)
            {
                // Spreads the arrows evenly around the aim angle. With 3 arrows 12 degrees apart,
                // half is 12 and the angles are a-12, a and a+12.
                var half    = multiShotIntervalAngle * (multiShotCount - 1) * 0.5f;
                var dist    = (CastTargetPos - transform.position).magnitude;
                var a       = BratavexUtility.GetAngleFromVector((CastTargetPos - transform.position).normalized);
                
                for (int i = 0; i < multiShotCount; i++)
                {
                    var angle   = a + (-half + multiShotIntervalAngle * i);
                    // Each arrow spawns at CastStartPos but aims at a point at the target's
                    // distance along its own angle.
                    var bullet = Bullet.Pool.Spawn(arrowBulletPrefab, CastStartPos, true, EDamageFromType.Magic, damageId,
                        calculatedDamage, 25, externalForcePower, Caster, Caster.GetHostileFactionLayers(EDamageFromType.Magic), CastStartHeight,
                        transform.position, transform.position + BratavexUtility.GetVector3FromAngle(angle) * dist, sharedTarget,
                        OnAttack, speedAmp: 0f, elementalType: elementalType, nonCounterAttackable: true);
                    
                    OnCreateProjectile?.Invoke(bullet);

                    if (turnOnHoming)
                    {
                        bullet.TurnOnHoming(true, null);
                    }
                }
            }
            else
            {
                var bullet = Bullet.Pool.Spawn(arrowBulletPrefab, CastStartPos, true, EDamageFromType.Magic, damageId, calculatedDamage, 25, externalForcePower, Caster, Caster.GetHostileFactionLayers(EDamageFromType.Magic), CastStartHeight, transform.position, CastTargetPos, sharedTarget,
                    OnAttack, speedAmp: 0f, elementalType: elementalType, nonCounterAttackable: true);
                
                OnCreateProjectile?.Invoke(bullet);

                if (turnOnHoming)
                {
                    bullet.TurnOnHoming(true, null);
                }
            }

            // fireCount is a float, so a value of 1 ends the cast after the first volley and 2.5
            // ends it after the third.
            if (++boltCounter >= fireCount) Despawn();
        }
    }

    private void OnAttack(CombatBehaviour target, DamageInstance damage, ProjectileBase projectile)
    {
        if (burnDebuffPrefab == null)
            return;

        if (target is UnitAvatar attackedUnit)
        {
            if(damage.origin)
            {
                if (damage.origin is UnitAvatar atk)
                {
                    // debuffStack is a float, so the loop rounds it up. A value of 2 applies two
                    // burns and 2.5 applies three.
                    for (int i = 0; i < debuffStack; i++)
                    {
                        attackedUnit.ApplyDebuff(burnDebuffPrefab, atk);
                    }
                }
            }
        }
    }

    public override void OnDespawn()
    {
        base.OnDespawn();
        boltCounter = 0;
        // Clearing here and at the start keeps hit targets from carrying over into the next cast.
        sharedTarget.Clear();
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        fireTimer.Ratio = 1f;
        sharedTarget.Clear();

        // The level is looked up with Clamp access. Example: base 26, stat 10, percent 240 and
        // power 1 give 26 + 24 = 50. A 20% magic bonus makes that 60, and an MpSkillDamage of 50
        // makes it 90. Power scales only the stat part.
        var damage = defaultDamageByLevel.SafeRandomAccess(Level, ArrayExtensions.ERandomAccessType.Clamp) +
                          Caster.GetCustomStat(relatedDamage) * damagePercentByLevel.SafeRandomAccess(Level, ArrayExtensions.ERandomAccessType.Clamp) * 0.01f * power;

        damage += damage * (Caster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        damage += damage * (MpSkillDamage * 0.01f);
        calculatedDamage = damage;
    }

    private List<CombatBehaviour> sharedTarget = new List<CombatBehaviour>();
    
    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        var statKeyword = KeywordDatabase.GetEntity(relatedDamage);
        
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("STAT", statKeyword.Name),
            new Loc.KeywordValue("DEFAULT_DAMAGE", defaultDamageByLevel.SafeRandomAccess(level, ArrayExtensions.ERandomAccessType.Clamp).ToString()),
            new Loc.KeywordValue("SCALE_DAMAGE", damagePercentByLevel.SafeRandomAccess(level, ArrayExtensions.ERandomAccessType.Clamp).ToString()),
            new Loc.KeywordValue("STACK", debuffStack.ToString()),
        };
    }
}
