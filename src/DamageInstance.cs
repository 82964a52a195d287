/*
 * Describes one damage event: who caused it, where it lands, which factions it targets, how much
 * it deals, and the flags that shape criticals, hit reactions and how the number is shown.
 * Instances come only from a static ring of twenty reused objects. GetDamage takes the next slot,
 * and Set rewrites every field for the new hit and derives critical chance and bonus from the
 * origin's stats. The index then wraps, so an instance is overwritten by the twentieth call after
 * it and callers must not keep it past that point.
 */
using UnityEngine;


public class DamageInstance
{
    public string                  id = "";
    public CombatBehaviour         origin;
    public EDamageFailType         failed;
    public Vector3                 damagePoint = Vector3.zero;
    public long                    targetFactionLayers;

    public float                   damage;
    public EDamageType             damageType;
        
    public CombatBehaviour         victim;

    /// <summary>
    /// Set overwrites these initial values before any caller gets an instance, so new hits start
    /// from GetDamage's defaults (None, zero stagger, zero force).
    /// </summary>
    public EDamageFromType         fromType = EDamageFromType.Magic;
    public Vector2                 direction = Vector2.zero;
    public float                   criticalChancePercent;
    public int                     criticalDamageRate = 50;
    public int                     ignoreDefense;

    public int                     staggeringLevel = 1;
    public float                   externalForcePower = 1.0f;

    public bool                    boingToHit = true;
    public bool                    showDamage = true;
    public bool                    useCustomColor = false;
    public Color                   color = Color.white;
    public bool                    stun = false;

    public EDamageElementalType    elementalType = EDamageElementalType.Physical;
    public bool                    isSystemDamage = false;
    public float                   hpSteal = 0;
    public bool                    ignoreDebuff = false;
    public float                   absoluteEvasionPercent = 0;

    public GameObject              damageObject;

    public bool                    isExecutionAttack;
    public bool                    isCriticalAttack;

    public int                     damageResult;

    public bool IsCriticalOrExecutionAttack => isExecutionAttack || isCriticalAttack;

    /// <summary>
    /// Chaos matches every element on either side: Chaos with Fire is true, and Fire with Ice is
    /// false.
    /// </summary>
    public static bool IsSameElementalType(EDamageElementalType a, EDamageElementalType b)
    {
        if (a == b)
            return true;

        if (a == EDamageElementalType.Chaos || b == EDamageElementalType.Chaos)
            return true;

        return false;
    }

    private static DamageInstance[] instance;
    private static int currentIdx = 0;


    public static void Initialize()
    {
        // Twenty slots; this count alone decides how many hits can be in use before a slot is
        // reused.
        instance = new DamageInstance[] { new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance(), new DamageInstance() };
        currentIdx = 0;
    }

    public static void Destroy()
    {
        // Drops the pool; the next GetDamage builds a new one and starts again at slot 0.
        instance = null;
        currentIdx = 0;
    }

    /// <summary>
    /// Private so that instances are only made by the pool.
    /// </summary>
    private DamageInstance()
    {

    }

    private void Set(CombatBehaviour origin,
        string id,
        Vector3 damagePoint,
        long targetFactionLayers,
        float damage,
        EDamageType damageType,
        EDamageFromType fromType,
        Vector2 direction,
        int staggeringLevel,
        float externalForcePower)
    {
        this.origin = origin;

        this.id = id;
        this.damagePoint = damagePoint;
        this.targetFactionLayers = targetFactionLayers;

        this.damage = damage;
        this.damageType = damageType;
        this.fromType = fromType;

        // Stored as unit length; a zero direction stays zero.
        this.direction = direction.normalized;

        this.staggeringLevel = staggeringLevel;
        this.externalForcePower = externalForcePower;

        // A unit origin derives critical values from its stats, turning percent into a fraction:
        // Critical 25 and CriticalDamageBonus 30 give 0.25 and 80. Magic hits add the magic
        // critical stats and direct attacks add the weapon ones. Origins that are not units get 0
        // chance and 50.
        if (origin is UnitAvatar availability)
        {
            criticalChancePercent = availability.GetCustomStat(ECustomStat.Critical) / 100f;
            criticalDamageRate = availability.GetCustomStat(ECustomStat.CriticalDamageBonus) + 50;


            if (fromType == EDamageFromType.Magic)
            {
                criticalChancePercent += availability.GetCustomStat(ECustomStat.MagicCritical) / 100f;
                criticalDamageRate += availability.GetCustomStat(ECustomStat.MagicCriticalDamageBonus);
            }
            else if (fromType == EDamageFromType.DirectAttack)
            {
                criticalChancePercent += availability.GetCustomStatUnsafe("WEAPONCRITICAL") / 100f;
                criticalDamageRate += (int)availability.GetCustomStatUnsafe("WEAPONCRITICALDAMAGE");
            }

        }
        else
        {
            criticalChancePercent = 0;
            criticalDamageRate = 50;
        }
        
        // The remaining lines return each per-hit field to its default so nothing from the slot's
        // previous hit carries into this one.
        victim = null;
        
        showDamage = true;
        failed = EDamageFailType.None;

        boingToHit = true;
        useCustomColor = false;
        color = Color.white;
        stun = false;

        elementalType = EDamageElementalType.Physical;

        isSystemDamage = false;
        hpSteal = 0;
        ignoreDebuff = false;
        ignoreDefense = 0;

        absoluteEvasionPercent = 0;

        damageObject = null;

        isCriticalAttack = false;
        isExecutionAttack = false;
        damageResult = 0;
    }

    public void SetCustomColor(bool changeElementalToChaos, Color color)
    {
        // Chaos makes IsSameElementalType match every element for this hit.
        if (changeElementalToChaos)
        {
            elementalType = EDamageElementalType.Chaos;
        }

        useCustomColor = true;
        this.color = color;
    }

    public void SetElementalTypeToNormal(bool useColor, Color color)
    {
        elementalType = EDamageElementalType.Normal;
        useCustomColor = useColor;
        this.color = color;
    }

    public bool IsSameElementalType(EDamageElementalType a)
    {
        return IsSameElementalType(elementalType, a);
    }
    
    public static DamageInstance GetDamage(CombatBehaviour origin,
        string id,
        Vector3 damagePoint,
        long targetFactionLayers,
        float damage,
        EDamageType damageType,
        EDamageFromType fromType = EDamageFromType.None,
        Vector2 direction = default,
        int staggeringLevel = 0,
        float externalForcePower = 0f)
    {
        // Nothing at boot calls Initialize, so the pool is made on the first request.
        if (instance == null) Initialize();
        var di = instance[currentIdx];
        di.Set(origin, id, damagePoint, targetFactionLayers, damage, damageType, fromType, direction, staggeringLevel, externalForcePower);

        // Advance and wrap: with twenty slots, index 19 returns slot 19 and resets the index to 0.
        if (++currentIdx >= instance.Length)
            currentIdx = 0;

        return di;
    }
}
