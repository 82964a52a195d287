/*
 * Spawns a ring of bulletCount projectiles around the cast start once delayTime has passed, all
 * aimed at the cast target, and despawns in that same frame. Damage is fixed once in OnStartMagic
 * from the level tables, the caster's stat and the bonuses. The prefab and stagger level come from
 * ChargingTier through GetBulletPrefab and GetStaggeringLevel.
 */
using UnityEngine;

public class ActiveSkill_FireBullet : ActiveSkill
{
    public string damageId = "Skill_LightningArrow";

    public GameObject[] bulletPrefabByPower = new GameObject[1];

    public Timer delayTime = new Timer(0.66f);
    public float positionRadius = 0.5f;

    public int bulletCount = 3;
    public bool turnOnHoming = false;

    [Header("Damage")]
    public float[] defaultDamageByLevel = { 16f, 18f, 20f };
    public string relatedDamage = "FireDamage";
    public float[] damagePercentByLevel = { 150f, 160f, 170f };
    /// <summary>
    /// Indexed by charging tier, with element 0 as the fallback.
    /// </summary>
    public int[] staggeringLevelByPower = { 1 };

    public EDamageElementalType damageElementalType = EDamageElementalType.Fire;
    private float calculatedDamage;

    public float externalForcePower = 1f;

    public override int GetPossibleMaxLevel()
    {
        return Mathf.Max(base.GetPossibleMaxLevel()
            , defaultDamageByLevel.Length
            , damagePercentByLevel.Length
            , staggeringLevelByPower.Length
            );
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        // Base plus scaled stat, then the magic bonus, MP skill damage and power, as in the other
        // damage skills.
        var damage = defaultDamageByLevel.SafeRandomAccess(Level) + NetworkCaster.GetCustomStat(relatedDamage) * damagePercentByLevel.SafeRandomAccess(Level) * 0.01f;
        damage += damage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        damage += damage * (MpSkillDamage * 0.01f);
        damage *= power;
        calculatedDamage = damage;
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        if (delayTime.Update(Time.deltaTime))
        {
            // Spreads the bullets evenly; 3 bullets sit 120 degrees apart at 0, 120 and 240, each
            // positionRadius from the cast start.
            float interval = 360f / bulletCount;
            for (int i = 0; i < bulletCount; i++)
            {
                // Each bullet both starts and is positioned at its own ring point, while all share
                // the same target.
                var position2D = (Vector2)CastStartPos + BratavexUtility.GetVector2FromAngle(i * interval) * positionRadius;
                var bullet = Bullet.Pool.Spawn(GetBulletPrefab(), position2D
                    , true
                    , EDamageFromType.Magic
                    , damageId
                    , calculatedDamage
                    , GetStaggeringLevel()
                    , externalForcePower
                    , NetworkCaster
                    , NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic)
                    , CastStartHeight
                    , position2D
                    , CastTargetPos
                    , null
                    , null
                    , 0f
                    , damageElementalType
                    );

                this.OnCreateProjectile?.Invoke(bullet);

                if (turnOnHoming)
                    bullet.TurnOnHoming(true);
            }

            // Fires only one ring per cast.
            Despawn();
        }
    }

    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        var statEntity = KeywordDatabase.GetEntity(relatedDamage);
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("STAT", statEntity.Name),
            new Loc.KeywordValue("DEFAULT_DAMAGE", defaultDamageByLevel.SafeRandomAccess(level).ToString()),
            new Loc.KeywordValue("SCALE_DAMAGE", damagePercentByLevel.SafeRandomAccess(level).ToString()),
        };
    }

    /// <summary>
    /// A tier beyond the array falls back to the first prefab; with one entry, every tier uses it.
    /// </summary>
    private GameObject GetBulletPrefab()
    {
        if (ChargingTier >= bulletPrefabByPower.Length)
            return bulletPrefabByPower[0];
        return bulletPrefabByPower[ChargingTier];
    }

    private int GetStaggeringLevel()
    {
        if (ChargingTier >= staggeringLevelByPower.Length)
            return staggeringLevelByPower[0];
        return staggeringLevelByPower[ChargingTier];
    }
}
