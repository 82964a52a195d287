/*
 * Fires a burst of magic bullets from the cast start toward enemies around the cast target. On
 * cast, OnStartMagic works out one damage value from the charging-tier multiplier. On the server,
 * OnServerUpdate waits for delayTime once and then starts FireCoroutine. The coroutine fires
 * fireCountByChargingTier shots 0.1 s apart and despawns the skill after the last shot. Each shot
 * aims at a random living hostile unit within aimRadius of the cast target, or at a random nearby
 * point when none is found.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class ActiveSkill_FireBulletsToEnemies : ActiveSkill
{
    public string damageId = "Skill_CallLightning";
    /// <summary>
    /// Each per-tier table is indexed by ChargingTier. The getters fall back to element 0 when the
    /// tier is past the end, so each array needs at least one entry.
    /// </summary>
    public GameObject[] bulletPrefabByChargingTier = new GameObject[1];
    public float[] damageMultiplierByChargingTier = new float[] { 0.8f };
    public int[] staggeringLevelByChargingTier = new int[] { 1 };
    public int[] fireCountByChargingTier = new int[] { 1 };
    
    // spawning interval config
    public Timer delayTime = new Timer(0.66f);
    /// <summary>
    /// Ensures the coroutine starts only once per cast; OnStartMagic resets it.
    /// </summary>
    private bool isFired = false;

    // target
    List<UnitAvatar> targets = new List<UnitAvatar>();

    public int maxAttackNum = 5;
    public float aimRadius = 3f;
    private float calculatedDamage = 0f;

    /// <summary>
    /// Reused hit buffer: a circle cast records at most 15 hits, and units beyond that are not
    /// considered.
    /// </summary>
    private RaycastHit2D[] cachedHits = new RaycastHit2D[15];

    protected override void OnStartMagic()
    {
        base.OnStartMagic();
        isFired = false;
        targets.Clear();

        float baseDamage = GetDamageMultiplier();
        
        // The bonuses compound. For example, multiplier 0.8 with MagicDamageBonus 25 gives 0.8 +
        // 0.2 = 1.0, MpSkillDamage 10 gives 1.1, and power 2 gives 2.2.
        float levelBonusDamage = baseDamage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) / 100f);
        baseDamage += levelBonusDamage;
        float mpSkillDamage = baseDamage * (MpSkillDamage * 0.01f);
        baseDamage += mpSkillDamage;

        baseDamage *= this.power;
        calculatedDamage = baseDamage;
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        if (!isFired)
        {
            if (delayTime.Update(UnityEngine.Time.deltaTime))
            {
                isFired = true;
                StartCoroutine(FireCoroutine());
            }
        }
    }

    public override string GetEffectString(bool calculateWithAP, float ap)
    {
        // The shown damage is only ap times the tier multiplier, without the caster bonuses or
        // power; ap 50 at multiplier 0.8 shows "40".
        string damageValue = (ap * GetDamageMultiplier()).ToString();
        return Loc.Convert(base.GetEffectString(calculateWithAP, ap),
            new Loc.KeywordValue("DAMAGE", damageValue));
    }

    private GameObject GetBulletPrefab()
    {
        if (ChargingTier >= bulletPrefabByChargingTier.Length)
            return bulletPrefabByChargingTier[0];
        
        return bulletPrefabByChargingTier[ChargingTier];
    }
    
    private float GetDamageMultiplier()
    {
        if (ChargingTier >= damageMultiplierByChargingTier.Length)
            return damageMultiplierByChargingTier[0];
        
        return damageMultiplierByChargingTier[ChargingTier];
    }
    
    private int GetStaggeringLevel()
    {
        if (ChargingTier >= staggeringLevelByChargingTier.Length)
            return staggeringLevelByChargingTier[0];
        
        return staggeringLevelByChargingTier[ChargingTier];
    }

    IEnumerator FireCoroutine()
    {
        // The shot count is read from the per-tier table on every iteration.
        for (int i = 0; i < fireCountByChargingTier.SafeRandomAccess(ChargingTier); i++)
        {
            var creatures = new List<UnitAvatar>();
            // A zero direction and zero distance make the cast an overlap test of radius aimRadius
            // around CastTargetPos.
            int boxCastSize = Physics2D.CircleCastNonAlloc(CastTargetPos, aimRadius, Vector2.zero, cachedHits, 0f, CombatManager.Topdown1FLayerMask);

            // find alive units
            for (int j = 0; j < boxCastSize; j++)
            {
                UnitAvatar creature = cachedHits[j].transform.GetComponent<UnitAvatar>();
                if (creature && creature.IsDead == false
                    && CombatManager.ContainsAttackableFaction(NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic), creature.faction))
                {
                    creatures.Add(creature);
                }
            }

            Vector3 targetPos;

            if (creatures.Count > 0)
            {
                // A target is picked at random for every shot, so the same unit can be chosen
                // several times.
                targetPos = creatures.GetRandom().transform.position;
            }
            else
            {
                // With no valid unit, the shot lands at a random point up to one unit from the
                // cast target.
                targetPos = CastTargetPos + (Vector3)(Random.insideUnitCircle);
            }

            var bullet = Bullet.Pool.Spawn(GetBulletPrefab(), CastStartPos, true, 
                EDamageFromType.Magic, damageId, calculatedDamage, 
                GetStaggeringLevel(), 3f, this.NetworkCaster, NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic), 
                    CastStartHeight, CastStartPos, targetPos);
            OnCreateProjectile?.Invoke(bullet);

            yield return new WaitForSeconds(0.1f);
        }

        // The skill despawns only after the last shot has been spawned.
        Despawn();
    }
}
