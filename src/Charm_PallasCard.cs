/*
 * Gives each weapon swing a chance to throw a fan of three card bullets toward the aimed
 * direction. OnEnabledEffect hooks the weapon controller's attack-animation event, and
 * OnDisabledEffect unhooks it. Each swing rolls a chance made of a default value plus a per-level
 * value times Luck, all scaled by the weapon's attack weight. throwIntervalTimer limits how often
 * cards are thrown: OnUpdate advances it until it is ready, and a throw resets it. BuildKeywords
 * uses the same formula to show the chance in the description.
 */
using static Loc;
using UnityEngine;

public class Charm_PallasCard : Charm_Basic
{
    [Header("PallasCard")]
    public string damageId = "Charm_PallasCard";

    public GameObject[] bulletBigPrefab;
    public GameObject[] bulletSmallPrefab;

    /// <summary>
    /// Percent chance added for each point of Luck, indexed by level.
    /// </summary>
    public float[] throwChanceByLevel = new float[] { 10 };
    /// <summary>
    /// Percent chance that applies even when Luck is zero.
    /// </summary>
    public float defaultChance = 2;
    /// <summary>
    /// Total damage shared across the fan. See the spawn call for each card's share.
    /// </summary>
    public float bulletDamage = 20;
    public int staggeringLevel = 1;
    public float externalForcePower = 1f;

    /// <summary>
    /// Cooldown between throws, counted up with frame time in OnUpdate.
    /// </summary>
    public Timer throwIntervalTimer = new Timer(0.4f, false);

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        float attackWeight = 1;
        // Uses the equipped weapon's attack weight per swing, or 1 when there is no weapon, so
        // that the shown chance matches the chance rolled on a swing.
        if (avatar && avatar.TryGetComponent<WeaponControllerSimple>(out var weapon) && weapon.currentWeapon)
        {
            attackWeight = weapon.currentWeapon.AttackWeightPerSwing;
        }

        string chanceStr;
        float chanceBase;
        if (showAllLevel == false)
        {
            chanceBase = throwChanceByLevel.SafeRandomAccess(LevelToIdx(level));
            chanceBase *= attackWeight;
            chanceStr = chanceBase.ToString("0.#") + "%";
        }
        else
        {
            chanceBase = throwChanceByLevel.SafeRandomAccess(0);
            chanceBase *= attackWeight;
            string chanceStr1 = chanceBase.ToString("0.#");
            const string chanceStrMid = "→";
            chanceBase = throwChanceByLevel.SafeRandomAccess(maxLevel);
            chanceBase *= attackWeight;
            string chanceStr2 = chanceBase.ToString("0.#");
            chanceStr = $"{chanceStr1}{chanceStrMid}{chanceStr2}%";
        }

        // With a live avatar, CURRENT shows the real chance. Default 2 and level value 10 with
        // Luck 3 and weight 1 give 2 + 10 × 3 = 32%.
        if (avatar && !ignoreAvatarStatus)
        {
            float defaultCurrent = defaultChance;
            defaultCurrent *= attackWeight;
            // Luck is clamped to 0..9999, so negative Luck cannot push the chance below the
            // default.
            float luckiness = defaultCurrent + throwChanceByLevel.SafeRandomAccess(LevelToIdx(level))
                * Mathf.Clamp(avatar.GetCustomStat(ECustomStat.Luck), 0, 9999) * attackWeight;
            return new KeywordValue[] {
                new KeywordValue("DEFAULT", defaultCurrent.ToString("0.#")),
                new KeywordValue("CHANCE", chanceStr, GetPositiveColor(virtualLevelOffset)),
                new KeywordValue("DAMAGE" , bulletDamage.ToString()),
                new KeywordValue("CURRENT" , luckiness.ToString("0.#") + "%")
            };
        }
        else
        {
            // Without avatar data the current chance cannot be worked out, so a placeholder is
            // shown.
            return new KeywordValue[] {
                new KeywordValue("DEFAULT" , defaultChance.ToString()),
                new KeywordValue("CHANCE", chanceStr, GetPositiveColor(virtualLevelOffset)),
                new KeywordValue("DAMAGE" , bulletDamage.ToString()),
                new KeywordValue("CURRENT" , "-%")
            };
        }
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        if (WeaponController)
        {
            WeaponController.OnBeginAttackAnimation += OnBeginAttackAnimation;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if (WeaponController)
        {
            WeaponController.OnBeginAttackAnimation -= OnBeginAttackAnimation;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Time is added only while the timer is not yet ready.
        if (throwIntervalTimer.Check() == false)
        {
            throwIntervalTimer.AddTimer(Time.deltaTime);
        }
    }

    private void OnBeginAttackAnimation(int idx)
    {
        if (!WeaponController || !WeaponController.currentWeapon)
            return;
        // Swings made during the cooldown never roll.
        if (throwIntervalTimer.Check() == false)
            return;

        // Pallas Card effect
        float chance = defaultChance + throwChanceByLevel.SafeRandomAccess(CurrentLevelToIdx())
            * Mathf.Clamp(NetworkAvatar.GetCustomStat(ECustomStat.Luck), 0, 9999);
        // Scales by the weapon's attack weight, so 12% at weight 0.5 becomes 6%.
        chance *= WeaponController.currentWeapon.AttackWeightPerSwing;
        // The chance is a percent, so it is divided by 100 before being compared with a roll from
        // 0 to 1. At 100 or more, every swing throws.
        if (UnityEngine.Random.Range(0f, 1f) > chance / 100)
            return;

        int bulletCount = 3;
        float spawnAngleWidth = 30;
        // Half of the fan's total spread: 30 × 2 × 0.5 = 30 degrees. The three cards therefore
        // leave at -30, 0 and +30 degrees around the aim.
        float spawnAngleWidthInverse = spawnAngleWidth * (bulletCount - 1) * 0.5f;
        float startAngle = BratavexUtility.GetAngle(WeaponController.aimedPositionClientside - WeaponController.transform.position);
        for (int i = 0; i < bulletCount; i++)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(startAngle + (-spawnAngleWidthInverse + (spawnAngleWidth * i)));
            Vector3 start = NetworkAvatar.transform.position + dir * 0.2f;
            Vector3 end = NetworkAvatar.transform.position + dir * 8f;
            // About one card in five is big.
            var isBig = UnityEngine.Random.Range(0f, 1f) < 0.2f;
            // Each card carries a third of bulletDamage, doubled when the card is big. That gives
            // 20 / 3 ≈ 6.67 for a small card and about 13.33 for a big one.
            var bullet = Bullet.Pool.Spawn(isBig ? bulletBigPrefab.GetRandom() : bulletSmallPrefab.GetRandom(), NetworkAvatar.transform.position, true, EDamageFromType.None, damageId,
                bulletDamage / bulletCount * (isBig ? 2 : 1),
                staggeringLevel,
                externalForcePower,
                NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                NetworkAvatar.TopdownActor.CenterYPos, start, end);
            // Turns on homing with a random value between 0.1 and 0.5, so the cards differ from
            // one another.
            bullet.TurnOnHoming(true, null, UnityEngine.Random.Range(0.1f, 0.5f));
            // Setting fake target.
            Vector3 fireTarget = NetworkAvatar.transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * 3f);
            var module = (bullet.MoveModule) as BulletMoveModule_FireworkHoming;
            // This is null when the prefab uses a different move module, and then no fake target
            // is set.
            module?.TurnOnFakeTarget(fireTarget);
        }

        // Restarts the cooldown only after a throw. A failed roll leaves the timer ready for the
        // next swing.
        throwIntervalTimer.Ratio = 0;
    }
}
