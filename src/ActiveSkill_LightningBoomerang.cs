/*
 * Throws one lightning boomerang bullet toward the cast target and keeps the skill alive for as
 * long as that bullet exists. If the bullet uses the boomerang move module, it returns to the
 * caster. Each return event gives the charm a 0.5 cooldown bonus. The AOE warning is a line from
 * the cast start toward the target, at most 4 units long.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActiveSkill_LightningBoomerang : ActiveSkill
{
    [Header("Damage")]
    public string damageId = "Skill_LightningBoomerang";
    public float[] defaultDamageByLevel = new float[3] { 16f, 18f, 20f };
    public string relatedDamage = nameof(ECustomStat.LightningDamage);
    public float[] damagePercentByLevel = new float[3] { 150, 160, 170 };
    public EDamageElementalType elementalType = EDamageElementalType.Fire;
    public GameObject bulletPrefab;
    
    /// <summary>
    /// The skill's lifetime depends on this reference: the server despawns the skill once it
    /// compares equal to false.
    /// </summary>
    private Bullet bulletInstance;

    public override int GetPossibleMaxLevel()
    {
        return Mathf.Max(base.GetPossibleMaxLevel(), defaultDamageByLevel.Length, damagePercentByLevel.Length);
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        // Unity's overloaded comparison treats a null or destroyed bullet as false.
        if (bulletInstance == false)
        {
            Despawn();
        }
    }

    public override List<UI_ObjectPoolable> CreateAOEWarning(Vector3 magicStart, Vector3 magicTarget, float time, bool hideOnTime = true)
    {
        var delta = magicTarget - magicStart;
        float distance = 4f;

        // The line length is the smaller of 4 and the distance plus one. A target 2 units away
        // gives 3, and one 10 units away gives 4.
        if (delta.magnitude + 1f < distance)
        {
            distance = delta.magnitude + 1f;
        }
        
        var result = new List<UI_ObjectPoolable>();
        result.Add(AOEWarningFactory.CreateAoe_RangeAttackLine(magicStart, magicStart + delta.normalized * distance, AOEWarningFactory.HostileWarningColor, time));
        return result;
    }

    public override void UpdateAOEWarning(List<UI_ObjectPoolable> spawned, Vector3 magicStart, Vector3 magicTarget)
    {
        var delta = magicTarget - magicStart;
        float distance = 4f;

        if (delta.magnitude + 1f < distance)
        {
            distance = delta.magnitude + 1f;
        }

        // Expects the list built by CreateAOEWarning, whose first element is the range attack
        // line.
        var line1 = (UI_AOEWarning_RangeAttackLine)spawned[0];
        line1.SetFromTo(magicStart, magicStart + delta.normalized * distance);
    }
    
    public override void OnDespawn()
    {
        base.OnDespawn();
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();
        
        float damage;
        // Flat level damage plus a percent of the related caster stat, then compounded by the two
        // bonuses and scaled by power. At level 0 with a stat of 10 the base is 16 + 15 = 31.
        damage = defaultDamageByLevel.SafeRandomAccess(this.Level) + NetworkCaster.GetCustomStat(this.relatedDamage) * (damagePercentByLevel.SafeRandomAccess(this.Level)) * 0.01f;
        damage += damage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        damage += damage * (MpSkillDamage * 0.01f);
        
        damage *= power;

        bulletInstance = Bullet.Pool.Spawn(bulletPrefab, CastStartPos, true, EDamageFromType.Magic,
            damageId, damage,
            25, 1f, NetworkCaster,
            NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic), 
            CastStartHeight, CastStartPos, CastTargetPos, 
            elementalType: elementalType);
        
        var moveModule = bulletInstance.MoveModule as BulletMoveModule_LightningBoomerang;
        // The return target and handler are wired only when the bullet's move module is the
        // boomerang type.
        if (moveModule is not null)
        {
            moveModule.returnTarget = NetworkCaster.transform;
            moveModule.OnReturn += OnReturn;
        }
        
        OnCreateProjectile?.Invoke(bulletInstance);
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

    void OnReturn(Bullet bullet)
    {
        // The cooldown bonus applies only when a charm is attached.
        if (this.Charm)
            this.Charm.AddCooldownBonus(0.5f);
    }
}
