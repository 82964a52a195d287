/*
 * Fires an extra projectile toward the aimed point on special-attack swings, at most once per
 * cooldown. The weapon controller's swing event drives CreateBullet, and OnUpdate advances
 * cooldownTimer. OnWeaponActivated records the active weapon in applied, which must be set for a
 * bullet to spawn. Targets hit by the bullet can receive debuffPrefab through InflictDebuff.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_CreateBulletOnSweep : Charm_Basic
{
    [Header("Bullet")]
    public string damageId = "Charm_IcicleVine";
    /// <summary>
    /// Percent of the owner's effectElemental stat that is added on top of defaultDamage.
    /// </summary>
    public float[] damagePercentByLevel = new float[] { 50, 90, 100 };
    public float defaultDamage = 10;
    public ECustomStat effectElemental = ECustomStat.PhysicalDamage;
    public EDamageElementalType damageElementalType;
    public Timer cooldownTimer = new Timer(0.8f, false, false);
    public GameObject bulletPrefab;

    /// <summary>
    /// The weapon currently activated. It is cleared on disable, so no bullets fire until a weapon
    /// is activated again.
    /// </summary>
    private WeaponSimple applied;

    [Header("Debuff")]
    public CharacterDebuff debuffPrefab;

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string percent;

        if (!showAllLevel)
            percent = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("#.#");
        else
            percent = damagePercentByLevel.SafeRandomAccess(0).ToString("#.#") + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel).ToString();

        return new KeywordValue[]
        {
            new KeywordValue("DEF_DMG", defaultDamage.ToString("#.#")),
            new KeywordValue("ELEMENTAL", KeywordDatabase.GetEntity(effectElemental.ToString()).Name),
            new KeywordValue("PERCENT", percent, GetPositiveColor(virtualLevelOffset)),
            new KeywordValue("TIME", cooldownTimer.time.ToString("0.#")),
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        if (WeaponController)
        {
            WeaponController.OnSpecialAttackSwing += CreateBullet;
        }

        // A full ratio leaves the cooldown finished, so the first swing after enabling can fire
        // right away.
        cooldownTimer.Ratio = 1;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if (WeaponController)
        {
            WeaponController.OnSpecialAttackSwing -= CreateBullet;
        }
        Remove();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // The timer advances only while it is not yet ready. CreateBullet resets it to ratio 0
        // when it fires.
        if (!cooldownTimer.Check())
        {
            cooldownTimer.Update(Time.deltaTime);
        }
    }

    protected override void OnWeaponActivated(WeaponSimple weapon)
    {
        base.OnWeaponActivated(weapon);
        // Clearing first lets Apply store the new weapon, because Apply keeps any weapon already
        // stored.
        Remove();
        Apply(weapon);
    }

    private void Apply(WeaponSimple weapon)
    {
        if (!weapon)
            return;

        if (!applied)
        {
            applied = weapon;
        }
    }

    private void Remove()
    {
        if (applied)
        {
            applied = null;
        }
    }

    private void CreateBullet(int swing)
    {
        if (applied && cooldownTimer.Check())
        {
            cooldownTimer.Ratio = 0;
            var d = WeaponController.aimedPositionClientside - NetworkAvatar.transform.position;

            // The bullet starts 0.5 units from the owner toward the aimed point. Its damage is
            // defaultDamage plus the stat times the level percent: with a stat of 20 at 90
            // percent, 10 + 18 = 28.
            Bullet.Pool.Spawn(bulletPrefab,
                NetworkAvatar.transform.position + d.normalized * 0.5f,
                true,
                EDamageFromType.DirectAttack,
                damageId,
                defaultDamage + NetworkAvatar.GetCustomStat(effectElemental) * (damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f),
                25,
                5,
                NetworkAvatar,
                NetworkAvatar.GetHostileFactionLayers(EDamageFromType.DirectAttack),
                0, NetworkAvatar.transform.position, WeaponController.aimedPositionClientside, null, InflictDebuff, 0, damageElementalType, true);
        }
    }

    /// <summary>
    /// Hit callback. The debuff is applied only while the owner is alive and the target is a living
    /// UnitAvatar.
    /// </summary>
    private void InflictDebuff(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase @base)
    {
        if (debuffPrefab && NetworkAvatar && !NetworkAvatar.IsDead)
        {
            if (behaviour is UnitAvatar avatar && !avatar.IsDead)
            {
                avatar.ApplyDebuff(debuffPrefab, NetworkAvatar);
            }
        }
    }
}
