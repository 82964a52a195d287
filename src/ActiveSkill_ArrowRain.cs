/*
 * Drops a ring of projectiles on the server. OnStartMagic computes the damage once. After
 * delayTime elapses, OnServerUpdate spawns bulletCount bullets around the cast origin, all aimed
 * at the target, and then despawns. The charge tier picks the bullet prefab and the stagger level,
 * and hits may inflict frostbite.
 */
using UnityEngine;

public class ActiveSkill_ArrowRain : ActiveSkill
{
    public string damageId = "Skill_ArrowRain";
    public GameObject[] bulletPrefabByPower = new GameObject[1];
    /// <summary>
    /// Waited once, after the cast starts and before the burst.
    /// </summary>
    public Timer delayTime = new Timer(0.66f);
    public float positionRadius = 0.5f;
    public int bulletCount = 3;

    [Header("Damage")] 
    public float[] defaultDamageByLevel = { 16f, 18f, 20f };
    public string relatedDamage = "FireDamage";
    public float[] damagePercentByLevel = { 150, 160, 170 };
    public int[] staggeringLevelByPower = { 1 };
    public EDamageElementalType damageElementalType = EDamageElementalType.Fire;
    public float externalForcePower = 1f;
    private float calculatedDamage;

    [Header("Debuff")] 
    public float debuffPercent = 10f;
    public CharacterDebuff frostbiteDebuffPrefab;

    public bool turnOnHoming;
    
    /// <summary>
    /// Returns the longest of the three per-level and per-tier arrays; the base returns 0.
    /// </summary>
    public override int GetPossibleMaxLevel()
    {
        return Mathf.Max(base.GetPossibleMaxLevel(), defaultDamageByLevel.Length, damagePercentByLevel.Length, staggeringLevelByPower.Length);
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        // Example: base 16, stat 10 and percent 150 give 31. With no bonuses and power 2, the
        // result is 62. Unlike the arrow skill, power multiplies the whole total.
        var damage = defaultDamageByLevel.SafeRandomAccess(Level, ArrayExtensions.ERandomAccessType.Clamp) +
                          Caster.GetCustomStat(relatedDamage) * damagePercentByLevel.SafeRandomAccess(Level, ArrayExtensions.ERandomAccessType.Clamp) * 0.01f;

        damage += damage * (Caster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        
        damage += damage * (MpSkillDamage * 0.01f);

        damage *= power;
        calculatedDamage = damage;
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        if (delayTime.Update(Time.deltaTime))
        {
            // Spaces the bullets evenly around the circle. Three bullets sit at 0, 120 and 240
            // degrees, each positionRadius from CastStartPos.
            var angle = 360f / bulletCount;
            for (int i = 0; i < bulletCount; i++)
            {
                var origin = (Vector2)CastStartPos + BratavexUtility.GetVector2FromAngle(i * angle) * positionRadius;
                var bullet = Bullet.Pool.Spawn(GetBulletPrefab(), origin, true, EDamageFromType.Magic, damageId,
                    calculatedDamage, GetStaggeringLevel(), externalForcePower, Caster, 
                    Caster.GetHostileFactionLayers(EDamageFromType.Magic), CastStartHeight, origin, CastTargetPos,
                    null, InflictFrostbite, speedAmp: 0f,elementalType: damageElementalType, nonCounterAttackable: true);
                
                OnCreateProjectile?.Invoke(bullet);

                if (turnOnHoming)
                {
                    bullet.TurnOnHoming(true, null);
                }
            }
            
            // One burst per cast; the skill despawns right after it.
            Despawn();
        }

    }

    private void InflictFrostbite(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase pb)
    {
        if (behaviour != null)
        {
            if (behaviour is UnitAvatar attacked)
            {
                if (instance.origin != null)
                {
                    if (instance.origin is UnitAvatar attacker)
                    {
                        // Random.Range with ints excludes 100, so rolls run from 0 to 99. A
                        // debuffPercent of 10 gives a 10% chance, and 10.5 gives 11%.
                        if (Random.Range(0, 100) < debuffPercent)
                        {
                            attacked.ApplyDebuff(frostbiteDebuffPrefab, attacker);
                        }
                    }
                }
            }
        }
    }
    
    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        var statKeyword = KeywordDatabase.GetEntity(relatedDamage);

        // CHANCE is shown with at most one decimal place.
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("STAT", statKeyword.Name),
            new Loc.KeywordValue("DEFAULT_DAMAGE", defaultDamageByLevel.SafeRandomAccess(level, ArrayExtensions.ERandomAccessType.Clamp).ToString()),
            new Loc.KeywordValue("SCALE_DAMAGE", damagePercentByLevel.SafeRandomAccess(level, ArrayExtensions.ERandomAccessType.Clamp).ToString()),
            new Loc.KeywordValue("CHANCE", debuffPercent.ToString("0.#"))
        };
    }

    private GameObject GetBulletPrefab()
    {
        // Tiers beyond the array fall back to the first prefab, so a single entry serves every
        // tier. With one entry, tier 2 uses element 0.
        if (ChargingTier >= bulletPrefabByPower.Length)
        {
            return bulletPrefabByPower[0];
        }

        return bulletPrefabByPower[ChargingTier];
    }

    private int GetStaggeringLevel()
    {
        // Uses the same fallback as the prefab: out-of-range tiers use the first stagger level.
        if (ChargingTier >= staggeringLevelByPower.Length)
        {
            return staggeringLevelByPower[0];
        }

        return staggeringLevelByPower[ChargingTier];
    }
}
