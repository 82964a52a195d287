/*
 * Creates a ground wave along the cast direction, running both ways from the skill's position. On
 * cast, OnStartMagic computes the damage and starts a coroutine. The coroutine spawns one stoning
 * bullet at the centre and then, every 0.032 s, a pair stepping waveDistance further out in
 * opposite directions. Points that overlap blocking layers are skipped. Every bullet of one cast
 * gets the same sharedTarget list. The AOE warning draws two opposite lines along the cast
 * direction. On clients, the start also triggers continuous camera shaking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActiveSkill_OinkShamanStoning : ActiveSkill
{
    [Header("Damage")]
    public float[] defaultDamageByLevel = new float[3] { 16f, 18f, 20f };
    public string relatedDamage = nameof(ECustomStat.FireDamage);
    public float[] damagePercentByLevel = new float[3] { 150, 160, 170 };
    
    public float waveDistance = 1.5f;
    public int staggeringLevel = 2;
    public float externalForcePower = 3f;
    [Header("OinkShaman Stoning")]
    public GameObject stoningBulletPrefab;
    
    private float calculatedDamage = 0f;
    /// <summary>
    /// The same list instance is handed to every bullet of one cast, and it is cleared at the start
    /// of each cast.
    /// </summary>
    List<CombatBehaviour> sharedTarget = new List<CombatBehaviour>();

    public override int GetPossibleMaxLevel()
    {
        return Mathf.Max(base.GetPossibleMaxLevel(), defaultDamageByLevel.Length, damagePercentByLevel.Length);
    }

    public override List<UI_ObjectPoolable> CreateAOEWarning(Vector3 magicStart, Vector3 magicTarget, float time, bool hideOnTime = true)
    {
        // Create and Update use the same scale and angles, so the two lines stay aligned when the
        // target moves.
        Vector2 aoeLineScale = new Vector2(1.5f, 20f);
        float angle = BratavexUtility.GetAngle(magicTarget, magicStart);
        
        var result = new List<UI_ObjectPoolable>();
        result.Add(AOEWarningFactory.CreateAoe_MeleeAttackLine(magicStart, aoeLineScale, angle, time, 0.3f, AOEWarningFactory.HostileWarningColor));
        // The second line points the opposite way, matching the bullets spawned behind the caster.
        result.Add(AOEWarningFactory.CreateAoe_MeleeAttackLine(magicStart, aoeLineScale, angle + 180f, time, 0.3f, AOEWarningFactory.HostileWarningColor));
        return result;
    }

    public override void UpdateAOEWarning(List<UI_ObjectPoolable> spawned, Vector3 magicStart, Vector3 magicTarget)
    {
        Vector2 aoeLineScale = new Vector2(1.5f, 20f);
        float angle = BratavexUtility.GetAngle(magicTarget, magicStart);

        var line1 = (UI_AOEWarning_MeleeAttackLine)spawned[0];
        line1.transform.position = magicStart;
        line1.SetMatrix(aoeLineScale, angle);
        
        var line2 = (UI_AOEWarning_MeleeAttackLine)spawned[1];
        line2.transform.position = magicStart;
        line2.SetMatrix(aoeLineScale, angle + 180f);
    }
    
    protected override void OnStartMagic()
    {
        base.OnStartMagic();
        // Cleared before any bullet is spawned, so bullets of an earlier cast share nothing with
        // this one.
        sharedTarget.Clear();
        
        float baseDamage;
        baseDamage = defaultDamageByLevel.SafeRandomAccess(this.Level) + NetworkCaster.GetCustomStat(this.relatedDamage) * (damagePercentByLevel.SafeRandomAccess(this.Level)) * 0.01f;
        baseDamage += baseDamage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        baseDamage += baseDamage * (MpSkillDamage * 0.01f);
        
        baseDamage *= power;

        calculatedDamage = baseDamage;
        
        StartCoroutine(CreateStoningBullet());
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        GameCamera.Instance.targetTracker.CreateCameraShaking(gameObject.transform.position, EShakeCameraType.Continous, Vector2.up * 0.125f);
    }

    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        KeywordEntity b = KeywordDatabase.GetEntity(this.relatedDamage);

        var keywords = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("STAT", b.Name),
            new Loc.KeywordValue("DEFAULT_DAMAGE", defaultDamageByLevel.SafeRandomAccess(level).ToString()),
            new Loc.KeywordValue("SCALE_DAMAGE", damagePercentByLevel.SafeRandomAccess(level).ToString()),
        };

        return keywords;
    }

    IEnumerator CreateStoningBullet()
    {
        // A unit direction from the skill toward the target. If the target sits on the skill's
        // position, this is zero and every pair lands on the centre.
        var delta = (this.CastTargetPos - transform.position).normalized;
        
        // The first bullet lands on the skill's own position.
        var spawned = Bullet.Pool.Spawn(stoningBulletPrefab, CastStartPos, true, EDamageFromType.Magic, "Skill_OinkShamanStoning", calculatedDamage, staggeringLevel,
            externalForcePower, NetworkCaster, NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic), 0f, CastStartPos, transform.position, sharedTarget);
        OnCreateProjectile?.Invoke(spawned);
        
        // The number of steps grows with the charging tier. Tier 0 gives i from 1 to 9, reaching
        // 13.5 units each way at waveDistance 1.5. Tier 1 reaches 19 steps, or 28.5 units.
        float count = (10 * (ChargingTier + 1));
        for (int i = 1; i < count; i++)
        {
            var delta2 = i * waveDistance * delta;

            Vector3 target = this.transform.position + delta2;
            // A zero-distance circle cast works as an overlap test of radius 0.3 against blocking
            // layers.
            if (!Physics2D.CircleCast(target, 0.3f, Vector2.zero, 0f, CombatManager.BlockCharacterLayerMask))
            {
                spawned = Bullet.Pool.Spawn(stoningBulletPrefab, CastStartPos, true, EDamageFromType.Magic, "Skill_OinkShamanStoning", calculatedDamage, staggeringLevel, 
                    externalForcePower, NetworkCaster, NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic), 0f, CastStartPos, this.transform.position + delta2, sharedTarget);
                OnCreateProjectile?.Invoke(spawned);
            }
            
            // The mirrored step on the other side is checked separately, so one side can be
            // blocked while the other still spawns.
            target = this.transform.position - delta2;
            if (!Physics2D.CircleCast(target, 0.3f, Vector2.zero, 0f, CombatManager.BlockCharacterLayerMask))
            {
                spawned = Bullet.Pool.Spawn(stoningBulletPrefab, CastStartPos, true, EDamageFromType.Magic, "Skill_OinkShamanStoning", this.calculatedDamage, this.staggeringLevel, 
                    this.externalForcePower, NetworkCaster, NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic), 0f, CastStartPos, this.transform.position - delta2, sharedTarget);
                OnCreateProjectile?.Invoke(spawned);
            }

            // At tier 0 the wave takes about 0.29 s to reach its last step.
            yield return new WaitForSeconds(0.032f);
        }
        
        // The skill despawns right after the last pair has been spawned.
        Despawn();
    }
}
