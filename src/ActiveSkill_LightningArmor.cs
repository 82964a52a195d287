/*
 * Keeps a lightning armor active around the caster: on every damage tick the server creates a
 * chain lightning from the caster, and it despawns when the duration timer ends. Damage is
 * computed once at cast. A child visual object is detached on Awake so that Update can move it
 * toward the caster smoothly. OnDestroy destroys it along with the skill.
 */
using Mirror;
using UnityEngine;

public class ActiveSkill_LightningArmor : ActiveSkill
{
    public float[] damagesByLevel = new float[2] { 5f, 10f };
    public float[] damagePercentByLevel = new float[3] { 150, 160, 170 };
    public string damageId = "Magic_LightningArmor";
    public Timer durationTimer = new Timer(10f);
    public Timer damageTickTimer = new Timer(0.33f);
    private float calculatedDamage = 0f;
    public GameObject childObject = null;
    /// <summary>
    /// State of the child object: 0 means not yet placed, 1 means following the caster, and 2 means
    /// the caster is gone and the object is parked far away.
    /// </summary>
    private int initialChildObjectPos = 0;

    public override int GetPossibleMaxLevel()
    {
        // The level count is the longest of the base count and the two damage tables.
        return Mathf.Max(base.GetPossibleMaxLevel(), damagesByLevel.Length, damagePercentByLevel.Length);
    }

    void Awake()
    {
        if (this.childObject != null)
        {
            // Once unparented, the object no longer moves with the skill's transform. It must
            // therefore be destroyed explicitly in OnDestroy.
            this.childObject.transform.SetParent(null);
        }
    }
    void OnDestroy()
    {
        if (this.childObject != null)
        {
            Destroy(this.childObject);
        }
    }

    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        var b = KeywordDatabase.GetEntity(nameof(ECustomStat.LightningDamage));
        
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("STAT", b.Name),
            new Loc.KeywordValue("DEFAULT_DAMAGE", damagesByLevel.SafeRandomAccess(level).ToString()),
            new Loc.KeywordValue("SCALE_DAMAGE", damagePercentByLevel.SafeRandomAccess(level).ToString()),
            new Loc.KeywordValue("DAMAGETICKTIME", damageTickTimer.time.ToString()),
            new Loc.KeywordValue("DURATION", durationTimer.time.ToString()),
        };
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        // Flat damage plus a percent of the caster's LightningDamage stat, then compounded by the
        // two bonuses. At level 1 with stat 20 this is 10 + 20 × 1.6 = 42. MagicDamageBonus 50
        // makes it 63.
        float baseDamage = damagesByLevel.SafeRandomAccess(this.Level) + NetworkCaster.GetCustomStat(ECustomStat.LightningDamage) * (damagePercentByLevel.SafeRandomAccess(this.Level)) * 0.01f;
        baseDamage += baseDamage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        baseDamage += baseDamage * (MpSkillDamage * 0.01f);
        calculatedDamage = baseDamage;
    }

    protected override void Update()
    {
        base.Update();

        if (this.childObject != null)
        {
            if (this.initialChildObjectPos == 0)
            {
                if (this.NetworkCaster != null)
                {
                    // The first placement snaps to the caster so the object does not glide in from
                    // its old position.
                    this.childObject.transform.position = this.NetworkCaster.transform.position;
                    this.initialChildObjectPos = 1;
                }
            }
            else if (this.initialChildObjectPos == 1)
            {
                if (this.NetworkCaster != null)
                {
                    var targetPos = this.NetworkCaster.transform.position;
                    var currentPos = this.childObject.transform.position;
                    var delta = targetPos - currentPos;
                    var distance = delta.magnitude;

                    // Within one unit the object stays still. Beyond that it moves a fraction of
                    // the gap each frame, rising from 0 at distance 1 to 0.1 at distance 3 or
                    // more. At distance 2 the factor is 0.1 × 0.5, so it moves 5% of the gap.
                    if (distance > 1f)
                    {
                        var timeScale = 0.1f;
                        delta *= timeScale * Mathf.Clamp01((distance - 1f) / 2);
                        this.childObject.transform.position = currentPos + delta;
                    }
                }
                else
                {
                    this.initialChildObjectPos = 2;
                }
            }
            else if (this.initialChildObjectPos == 2)
            {
                // Moved far off-screen instead of destroyed; OnDestroy still removes it.
                this.childObject.transform.position = new Vector3(0f, -1000f, -1000f);
            }
        }
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        if (damageTickTimer.Update(UnityEngine.Time.deltaTime))
        {
            // Runs on each frame the tick timer reports as elapsed, with the caster passed in both
            // caster positions.
            DungeonManager.Instance.CreateChainLightning(3, damageId, calculatedDamage, NetworkCaster, NetworkCaster);
        }

        if (durationTimer.Update(UnityEngine.Time.deltaTime))
        {
            Despawn();
        }
    }
}
