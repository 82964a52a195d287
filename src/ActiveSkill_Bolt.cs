/*
 * Fires bolt projectiles from the skill toward the cast target, one volley per fireTimer interval,
 * and despawns once fireCount volleys have gone out. OnStartMagic sets the damage and primes the
 * timer. OnServerUpdate spawns either one bolt or a fan set up by SetMultiShot. OnDespawn clears
 * the counter and the multi-shot setting so that a reused instance starts as a single shot. A
 * positive BOLTMAGICHOMING stat on the caster turns on homing and widens the fan, and the AOE
 * warning methods draw the bolt's path as a line.
 */
using UnityEngine;

public class ActiveSkill_Bolt : ActiveSkill
{
    public string damageId = "Skill_FireBolt";
    public GameObject boltBulletPrefab;

    [Header("Damage")]
    public float[] defaultDamageByLevel = { 16f, 18f, 20f };
    public string relatedDamage = "FireDamage";
    public float[] damagePercentByLevel = { 150f, 160f, 170f };

    public float externalForcePower = 1f;

    [Header("Fire Count")]
    public EDamageElementalType elementalType = EDamageElementalType.Fire;
    /// <summary>
    /// Compared with an integer counter, so 1 means one volley and 2.5 means three.
    /// </summary>
    public float fireCount = 1f;
    private Timer fireTimer = new Timer(0.1f);
    /// <summary>
    /// Read only while isMultiShot is set, and SetMultiShot sets both together.
    /// </summary>
    private float multiShotDamageRatio = 1f;

    private float calculatedDamage;
    private int boltCounter;

    private bool isMultiShot;
    private int multiShotCount;

    public override int GetPossibleMaxLevel()
    {
        return Mathf.Max(base.GetPossibleMaxLevel()
            , defaultDamageByLevel.Length
            , damagePercentByLevel.Length
            );
    }

    /// <summary>
    /// Draws a line of at most 4 units toward the target; when the target is closer than 3 units
    /// the line is distance + 1 (2 units away gives 3), so near targets are overshot by one unit.
    /// </summary>
    public override System.Collections.Generic.List<UI_ObjectPoolable> CreateAOEWarning(Vector3 magicStart, Vector3 magicTarget, float time, bool hideOnTime = true)
    {
        //시작과 끝이 가까우면 올리고.
        var dist = (magicTarget - magicStart);
        float length = 4f;
        float check = length - 1f;
        if (dist.magnitude < check)
        {
            length = dist.magnitude + 1f;
        }

        var result = new System.Collections.Generic.List<UI_ObjectPoolable>();
        result.Add(AOEWarningFactory.CreateAoe_RangeAttackLine(magicStart, magicStart + dist.normalized * length, AOEWarningFactory.HostileWarningColor, time));
        return result;
    }

    /// <summary>
    /// Applies the same length rule to the line made by CreateAOEWarning, which must be the first
    /// entry of spawned.
    /// </summary>
    public override void UpdateAOEWarning(System.Collections.Generic.List<UI_ObjectPoolable> spawned, Vector3 magicStart, Vector3 magicTarget)
    {
        //시작과 끝이 가까우면 올리고.
        var dist = (magicTarget - magicStart);
        float length = 4f;
        float check = length - 1f;
        if (dist.magnitude < check)
        {
            length = dist.magnitude + 1f;
        }

        var warningUI = (UI_AOEWarning_RangeAttackLine)spawned[0];
        warningUI.SetFromTo(magicStart, magicStart + dist.normalized * length);
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        if (fireTimer.Update(Time.deltaTime))
        {
            var stat = NetworkCaster.GetCustomStatUnsafe("BOLTMAGICHOMING");
            var isHoming = stat > 0;

            if (isMultiShot)
            {
                var singleDamage = calculatedDamage * multiShotDamageRatio;
                // Homing bolts spread 44 degrees apart and straight ones 13 degrees apart.
                var interval = isHoming ? 44f : 13f;
                // The fan is centered on the aim; for three straight bolts, 26 degrees in total
                // gives offsets of -13, 0 and 13.
                var totalDegrees = interval * (multiShotCount - 1);
                var startDegrees = -totalDegrees * 0.5f;

                // Each fanned bolt aims at a point as far from the skill's position as the cast
                // target.
                var magicRange = (CastTargetPos - transform.position).magnitude;

                float playerAngle = BratavexUtility.GetAngleFromVector((CastTargetPos - transform.position).normalized);
                for (int i = 0; i < multiShotCount; i++)
                {
                    float angle = playerAngle + (startDegrees + interval * i);
                    var bullet = Bullet.Pool.Spawn(boltBulletPrefab
                        , CastStartPos
                        , true
                        , EDamageFromType.Magic
                        , damageId
                        , singleDamage
                        , 25
                        , externalForcePower
                        , NetworkCaster
                        , NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic)
                        , CastStartHeight
                        , transform.position
                        , transform.position + BratavexUtility.GetVector3FromAngle(angle) * magicRange
                        , null
                        , null
                        , 0f
                        , elementalType
                        );
                    this.OnCreateProjectile?.Invoke(bullet);
                    if (isHoming)
                        bullet.TurnOnHoming(true);
                }
            }
            else
            {
                var bullet = Bullet.Pool.Spawn(boltBulletPrefab
                    , CastStartPos
                    , true
                    , EDamageFromType.Magic
                    , damageId
                    , calculatedDamage
                    , 25
                    , externalForcePower
                    , NetworkCaster
                    , NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic)
                    , CastStartHeight
                    , transform.position
                    , CastTargetPos
                    , null
                    , null
                    , 0f
                    , elementalType
                    );
                this.OnCreateProjectile?.Invoke(bullet);
                if (isHoming)
                    bullet.TurnOnHoming(true);
            }

            // Counts volleys, not bolts, so a fan counts once.
            if (++boltCounter >= fireCount)
            {
                Despawn();
            }
        }
    }

    /// <summary>
    /// Resets the volley count and multi-shot mode so that a pooled instance starts fresh.
    /// </summary>
    public override void OnDespawn()
    {
        base.OnDespawn();

        boltCounter = 0;

        isMultiShot = false;
        multiShotCount = 0;
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        // Sets the timer to full so the first volley need not wait a whole interval.
        fireTimer.Ratio = 1f;

        // Same formula as the other damage skills: for example, 16 + 10 × 150 × 0.01 = 31 before
        // the magic and MP bonuses and power.
        var damage = defaultDamageByLevel.SafeRandomAccess(Level) + NetworkCaster.GetCustomStat(relatedDamage) * damagePercentByLevel.SafeRandomAccess(Level) * 0.01f;
        damage += damage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        damage += damage * (MpSkillDamage * 0.01f);
        damage *= power;
        calculatedDamage = damage;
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
    /// Turns later volleys into a fan of shotCount bolts, each dealing damageRatio of the
    /// calculated damage; 3 and 0.5 give three bolts at half damage.
    /// </summary>
    public void SetMultiShot(int shotCount, float damageRatio)
    {
        this.isMultiShot = true;
        this.multiShotCount = shotCount;
        this.multiShotDamageRatio = damageRatio;
    }
}
