/*
 * Accumulates the damage dealt by the avatar's basic and dash attacks and, each time the running
 * total reaches the current level's threshold, resets it and adds clouds to the DARKCLOUD combo
 * effect if that effect is found and enabled. Enabling subscribes both attack handlers on the
 * weapon controller, and disabling removes them, so hits are counted only while the effect is on.
 * The HUD shows "total/threshold" and is refreshed on enable, on level change and after every
 * counted hit. BuildKeywords formats the threshold and the cloud amount for tooltips.
 */
using UnityEngine;
using Mirror;

public class Charm_BasicLightning : Charm_Basic
{
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string supplyStr = "";
        if (showAllLevel == false)
        {
            // A single level reads its own index, clamped, so a level past the end of the array
            // uses the last entry.
            supplyStr = damageCutByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            // The all-levels view shows "first→last"; index maxLevel is clamped, so the two-entry
            // default reads "200→100".
            supplyStr = damageCutByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" +
                damageCutByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
        }

        string costStr = "";
        if (showAllLevel == false)
        {
            costStr = cloudByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            costStr = cloudByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" +
                cloudByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
        }

        Loc.KeywordValue[] values = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("DAMAGE", supplyStr, GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("CLOUD", costStr, GetPositiveColor(virtualLevelOffset)),
        };

        return values;
    }



    /// <summary>
    /// Running damage total, synced to clients; it is never cleared on disable, so progress carries
    /// over when the effect is re-enabled.
    /// </summary>
    [SyncVar]
    public float damage = 0;

    /// <summary>
    /// Damage needed to trigger, per level index: 200 at the first, 100 at the second.
    /// </summary>
    public int[] damageCutByLevel = new int[] { 200, 100 };
    /// <summary>
    /// Clouds added to DARKCLOUD per trigger, indexed the same way as the threshold.
    /// </summary>
    public int[] cloudByLevel = new int[] { 200, 100 };

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        if (WeaponController)
        {
            WeaponController.OnBasicAttack += HandleBasicAttack;
            WeaponController.OnDashAttack += HandleDashAttack;
        }

        // Shows the truncated total over the threshold, e.g. 150.7 of 200 displays as "150/200".
        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{(int)damage}/{damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)}");
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if (WeaponController)
        {
            WeaponController.OnBasicAttack -= HandleBasicAttack;
            WeaponController.OnDashAttack -= HandleDashAttack;
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{(int)damage}/{damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)}");
    }

    private void HandleBasicAttack(CombatBehaviour arg1, DamageInstance arg2, ProjectileBase arg3)
    {
        // Only hits whose attacker is a UnitAvatar add to the total.
        if (arg1 is not UnitAvatar)
            return;

        damage = this.damage + arg2.damage;

        // Example: threshold 200, total 150, hit of 80 gives 230, which resets the total to 0; the
        // 30 over the threshold is dropped.
        if (damage >= damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp))
        {
            damage = 0;

            // The counter resets even when DARKCLOUD is absent or disabled; those clouds are
            // simply not granted, but the HUD still flashes.
            if (NetworkAvatar && NetworkAvatar.Inventory)
            {
                var comboEffect = NetworkAvatar.Inventory.FindComboEffect("DARKCLOUD");
                if (comboEffect != null && comboEffect.isEnabled)
                {
                    var darkCloudEffect = comboEffect as ComboEffect_DarkCloud;
                    if (darkCloudEffect is not null)
                    {
                        darkCloudEffect.AddCloud(cloudByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
                    }
                }
                
                NetworkAvatar.SetEffectHUDFlash(GetCharmHUDID());
            }
        }

        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{(int)damage}/{damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)}");
    }

    /// <summary>
    /// Same counting as HandleBasicAttack, for dash attacks; a change to one handler should be made
    /// in both.
    /// </summary>
    private void HandleDashAttack(CombatBehaviour arg1, DamageInstance arg2, ProjectileBase arg3)
    {
        if (arg1 is not UnitAvatar)
            return;

        damage = this.damage + arg2.damage;

        if (damage >= damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp))
        {
            damage = 0;

            if (NetworkAvatar && NetworkAvatar.Inventory)
            {
                var comboEffect = NetworkAvatar.Inventory.FindComboEffect("DARKCLOUD");
                if (comboEffect != null && comboEffect.isEnabled)
                {
                    var darkCloudEffect = comboEffect as ComboEffect_DarkCloud;
                    if (darkCloudEffect is not null)
                    {
                        darkCloudEffect.AddCloud(cloudByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
                    }
                }
                NetworkAvatar.SetEffectHUDFlash(GetCharmHUDID());
            }
        }

        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{(int)damage}/{damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)}");
    }
}
