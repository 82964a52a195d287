/*
 * Fires horizontal spears of ice, or of fire while the FROSTRELICFLAME stat is positive, whenever
 * its ChargingCharm fires. OnUpdate activates the charge while the living avatar is in battle
 * outside peace mode, and the enable and disable overrides attach and detach FireSpear on the
 * charge's OnFire event. FireSpear reads the spear count for the current level and hands it to a
 * coroutine that, for each fire, launches that many spears along the row of the nearest hostile
 * unit.
 */
using System.Collections;
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_IceSpear : Charm_Basic
{
    [Header("Damage")]
    public string damageId = "Charm_IceSpear";
    public float defaultDamage = 10f;

    /// <summary>
    /// Five entries here against nine in fireCountByLevel; both are read in Clamp mode.
    /// </summary>
    public float[] damagePercentByLevel = new float[] { 50f, 90f, 140f, 200f, 280f };
    /// <summary>
    /// One spear per fire up to index 5, two from index 6.
    /// </summary>
    public int[] fireCountByLevel = new int[] { 1, 1, 1, 1, 1, 1, 2, 2, 2 };

    public GameObject bulletPrefab;
    public GameObject bulletPrefab_Flame;
    public ChargingCharm chargingCharm;

    /// <summary>
    /// Static, so one buffer serves every Charm_IceSpear; SearchTarget fills and reads it within a
    /// single call and examines at most 25 hits.
    /// </summary>
    private static RaycastHit2D[] cachedSearchHits = new RaycastHit2D[25];

    /// <summary>
    /// With an avatar whose status counts, DAMAGE appends the spear count when it exceeds one, e.g.
    /// "55x2" for a base of 55 and two spears; that base omits FROSTRELICDAMAGE, VOLUSPAUPGRADE, MP
    /// damage and the multipliers.
    /// </summary>
    public override KeywordValue[] BuildKeywords(UnitAvatar avatar , int level, int virtualLevelOffset, bool showAllLevel,bool ignoreAvatarStatus)
    {
        string damage = "";
        string count = "";

        if (!showAllLevel)
        {
            damage = (damagePercentByLevel.SafeRandomAccess<float>(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#");
            count = (fireCountByLevel.SafeRandomAccess<int>(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp)).ToString();
        }
        else
        {
            damage = (damagePercentByLevel.SafeRandomAccess<float>(0, ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#") + "→" + (damagePercentByLevel.SafeRandomAccess<float>(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)).ToString();
            count = (fireCountByLevel.SafeRandomAccess<int>(0, ArrayExtensions.ERandomAccessType.Clamp)).ToString() + "→" + (fireCountByLevel.SafeRandomAccess<int>(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)).ToString();
        }

        if(avatar && !ignoreAvatarStatus)
        {
            bool isFameRelic = avatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            float baseDamage = defaultDamage + avatar.GetCustomStat(isFameRelic ? ECustomStat.FireDamage : ECustomStat.IceDamage) * (this.damagePercentByLevel.SafeRandomAccess<float>(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp) / 100f);

            int fireCount = fireCountByLevel.SafeRandomAccess<int>(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp);

            string finalDamage = baseDamage.ToString("#");
            if (fireCount > 1) finalDamage += "x" + fireCount.ToString();

            return new KeywordValue[]
            {
                new KeywordValue("ELEMENTAL", isFameRelic ? "<tag=Elemental_Fire>" : "<tag=Elemental_Ice>"),
                new KeywordValue("ELEMENTALDAMAGE", isFameRelic ? "<tag=FireDamage>" : "<tag=IceDamage>" ), 
                new KeywordValue("TIME", this.chargingCharm.GetChargeTimer().ToString("0.#")),
                new KeywordValue("DEF_DMG", this.defaultDamage.ToString("#.#")),
                new KeywordValue("ICE_DMG", damage, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
                new KeywordValue("COUNT", count, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
                new KeywordValue("DAMAGE", finalDamage, Charm_Basic.GetPositiveColor(virtualLevelOffset)),

            };
        }


        return new KeywordValue[]
        {
            new KeywordValue("ELEMENTAL", "<tag=Elemental_Ice>"),
            new KeywordValue("ELEMENTALDAMAGE", "<tag=IceDamage>"),
            new KeywordValue("TIME", this.chargingCharm.defaultChargeTimer.ToString("0.#")),
            new KeywordValue("DEF_DMG", this.defaultDamage.ToString("#.#")),
            new KeywordValue("ICE_DMG", damage, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
            new KeywordValue("COUNT", count, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
            new KeywordValue("DAMAGE", this.defaultDamage.ToString("#"), Charm_Basic.GetPositiveColor(virtualLevelOffset)),
        };
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);
        this.chargingCharm.SetAvatar(NetworkAvatar);
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        chargingCharm.EnableEffect();

        chargingCharm.OnFire += FireSpear;
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        chargingCharm.DisableEffect();

        chargingCharm.OnFire -= FireSpear;
    }

    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();
        if (isServer)
        {
            chargingCharm.UpdateChargeTime();
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        // The charge is activated automatically only for a living avatar in battle outside peace
        // mode, and only when it is available.
        if (NetworkAvatar.IsDead) return;
        if (CombatManager.Instance.PeaceMode) return;

        if (NetworkAvatar.IsInBattle)
        {
            if (chargingCharm.isAvailable) chargingCharm.ActivateChargingCharm(1f);
        }
    }
    /// <summary>
    /// Same nearest-hostile search as the hammer's, but over 25 hits and also skipping units whose
    /// canBeTarget is false; returns null when none qualifies.
    /// </summary>
    private UnitAvatar SearchTarget()
    {
        var searchThreshold = 18f;
        Vector2 boxSize = new Vector2(searchThreshold, searchThreshold);
        var count = Physics2D.BoxCastNonAlloc(NetworkAvatar.transform.position, boxSize, 0f, Vector2.zero, cachedSearchHits, 0f, CombatManager.Topdown1FLayerMask);

        UnitAvatar closestTarget = null;
        for (int i = 0; i < count; i++)
        {
            var hit = cachedSearchHits[i];
            var hitTransform = hit.transform;

            var hitbox = hitTransform.GetComponent<Hitbox>();
            if (hitbox == null) continue;

            var hitbehaviour = hitbox.GetCombatBehaviour(0);
            if (!hitbehaviour) continue;

            var targetAvatar = hitbehaviour as UnitAvatar;
            if (!targetAvatar) continue;
            if (targetAvatar.IsDead) continue;
            if (targetAvatar == NetworkAvatar) continue;
            if (targetAvatar.canBeTarget.IsFalse()) continue;
            if (CombatManager.ContainsAttackableFaction(targetAvatar.GetHostileFactionLayers(EDamageFromType.None), this.NetworkAvatar.faction) == false) continue;
            // The first valid hit becomes the candidate; later hits replace it only when strictly
            // closer.
            if (!closestTarget)
            {
                closestTarget = targetAvatar;
                continue;
            }

            var distance_Closest = Vector3.Distance(closestTarget.transform.position, NetworkAvatar.transform.position);
            var cur = Vector3.Distance(targetAvatar.transform.position, NetworkAvatar.transform.position);
            if (cur < distance_Closest) closestTarget = targetAvatar;
        }

        return closestTarget;
    }

    private void FireSpear(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
    {
        // Spear count follows the level at fire time, while fireCount comes from the charge.
        int numberOfSpears = fireCountByLevel.SafeRandomAccess<int>(this.CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
        base.StartCoroutine(FireSpearCoroutine(numberOfSpears, fireCount, damageMultiplier, mpBonus, mpDamage_MaxMP));
    }
    private IEnumerator FireSpearCoroutine(int numberOfSpears, int fireCount,float damageMultiplier,float mpBonus, float mpDamage_MaxMP)
    {
        bool isFameRelic = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;

        // Spears are 0.25 s apart with an extra 0.25 s after each group, e.g. two fires of two
        // spears spawn at 0, 0.25, 0.75 and 1.0 s.
        for (int i = 0; i < fireCount; i++)
        {
            for (int spear=0; spear < numberOfSpears; spear++)
            {
                // Searched per spear, so one burst can switch rows as targets move or die.
                var target = SearchTarget();

                // Base per spear: defaultDamage plus the elemental stat times the level percent,
                // then the FROSTRELICDAMAGE percent and mpDamage_MaxMP are added.
                var damage = this.defaultDamage + NetworkAvatar.GetCustomStat(isFameRelic ? ECustomStat.FireDamage : ECustomStat.IceDamage) * (this.damagePercentByLevel.SafeRandomAccess<float>(this.CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f);
                damage = damage + damage * (NetworkAvatar.GetCustomStatUnsafe("FROSTRELICDAMAGE")) / 100f;    //狮王阿尼克遗物
                damage += mpDamage_MaxMP;

                var voluspaUpgrade = NetworkAvatar.GetCustomStatUnsafe("VOLUSPAUPGRADE");
                // VOLUSPAUPGRADE adds its value as a percent after MP damage and before the
                // multipliers, e.g. 70 with 25 becomes 87.5.
                if(voluspaUpgrade > 0)
                {
                    damage = damage  * ((100+voluspaUpgrade) / 100f);
                }
                damage *= damageMultiplier;
                damage *= mpBonus;

                // Mathf.Sign returns 1 for zero, so sign is always ±1 and picks the left or right
                // side.
                var sign = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
                var spawnedX = NetworkAvatar.transform.position.x + sign * 10f;
                // Without a target the row is the avatar's y plus an integer from -5 to 4, since
                // the int Random.Range excludes its maximum.
                var spawnedY = target? target.transform.position.y : NetworkAvatar.transform.position.y + UnityEngine.Random.Range(-5, 5);

                var startPos = new Vector2(spawnedX, spawnedY);
                var bulletPfb = isFameRelic ? bulletPrefab_Flame : bulletPrefab;
                // The spear starts 10 units beside the avatar and heads back 10 units to the
                // avatar's x at spawn time, e.g. avatar x 3 and sign +1 start at 13 and aim at 3.
                Bullet.Pool.Spawn(bulletPfb,
                                  startPos,
                                  true,
                                  EDamageFromType.None,
                                  this.damageId,
                                  damage,
                                  25,
                                  2f,
                                  NetworkAvatar,
                                  NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                                  0.5f,
                                  startPos,
                                  startPos + new Vector2(-sign * 10f,0f),
                                  null,
                                  null,
                                  0f,
                                  isFameRelic ? EDamageElementalType.Fire : EDamageElementalType.Ice,
                                  true);

                yield return new WaitForSeconds(0.25f);
            }
            yield return new WaitForSeconds(0.25f);

        }

    }
}
