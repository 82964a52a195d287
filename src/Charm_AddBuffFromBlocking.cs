/*
 * Applies a buff to the avatar each time it guards successfully. The value passed with the buff
 * comes from a per-level table. While the effect is enabled it listens both to the avatar's own
 * guards and to guards on each sub shield, including shields added or removed later.
 * OnDisabledEffect undoes each subscription that OnEnabledEffect made.
 */
using UnityEngine;
using Mirror;
using FMODUnity;

public class Charm_AddBuffFromBlocking : Charm_Basic
{
    /// <summary>
    /// When set, only perfect guards apply the buff, and sub shield guards never count.
    /// </summary>
    public bool onOnlyPerfectGuard;

    public int[] basicAttackDamageByLevel = new int[]
    {
        10,
        20,
        30,
        40
    };

    public CharacterBuff buffPrefab;
    public GameObject activateFxPrefab;
    public GameObject inactivateFxPrefab;
    public StudioEventEmitter activateSoundEvent;
    public StudioEventEmitter inactivateSoundEvent;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string basicAttackDamageStr;
        if (!showAllLevel)
        {
            // Formats with a sign, so 20 becomes "+20".
            basicAttackDamageStr = basicAttackDamageByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
        }
        else
        {
            // Shows the first and last level, for example "+10→40"; maxLevel is clamped into the
            // table.
            basicAttackDamageStr = basicAttackDamageByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→"  +
                basicAttackDamageByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("TIME", buffPrefab.defaultDuration.ToString("0.#")),
            new Loc.KeywordValue("BASIC_ATTACK_DAMAGE", basicAttackDamageStr, GetPositiveColor(virtualLevelOffset))
        };
    }

    void OnGuardSucceeded(DamageInstance damage, bool perfectGuard)
    {
        if (onOnlyPerfectGuard && !perfectGuard)
            return;
        // The value is picked by the current level and clamped into the table.
        NetworkAvatar.ApplyBuff(buffPrefab, basicAttackDamageByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
    }
    void OnGuardSucceeded_SubShield(DamageInstance damage, UnitSubShield shield)
    {
        // Sub shield guards are always treated as non-perfect.
        OnGuardSucceeded(damage, false);
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnGuardSucceeded += OnGuardSucceeded;

        NetworkAvatar.OnAddSubShield += OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield += OnRemoveSubShield;

        // Shields that already exist need a direct subscription, because OnAddSubShield only
        // covers shields added later.
        foreach (var shield in NetworkAvatar.subShieldList)
        {
            shield.OnGuardSucceeded += OnGuardSucceeded_SubShield;
        }
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnGuardSucceeded -= OnGuardSucceeded;

        NetworkAvatar.OnAddSubShield -= OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield -= OnRemoveSubShield;

        // Unsubscribing from each shield that is still present mirrors the loop in
        // OnEnabledEffect.
        foreach (var shield in NetworkAvatar.subShieldList)
        {
            shield.OnGuardSucceeded -= OnGuardSucceeded_SubShield;
        }
    }

    void OnAddSubShield(UnitSubShield shield)
    {
        shield.OnGuardSucceeded += OnGuardSucceeded_SubShield;
    }
    void OnRemoveSubShield(UnitSubShield shield)
    {
        shield.OnGuardSucceeded -= OnGuardSucceeded_SubShield;
    }
}
