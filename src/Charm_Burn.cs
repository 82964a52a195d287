/*
 * Raises the critical damage rate of the avatar's attacks that match one elemental type (Fire by
 * default) by a per-level amount. It listens to the avatar's OnAttackUnitBeforeOperation event, so
 * the bonus is added to the DamageInstance before that damage is processed, and it stops listening
 * when disabled.
 */
using UnityEngine;

public class Charm_Burn : Charm_StatusInstance
{
    public EDamageElementalType targetElementalType = EDamageElementalType.Fire;
    /// <summary>
    /// Added to criticalDamageRate per level index: 10, 20, 30.
    /// </summary>
    public int[] addCriticalDamageByLevel = new int[3] { 10, 20, 30};

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string supplyStr = "";
        if (showAllLevel == false)
        {
            // Shown with a sign and a percent, e.g. "+10%", or "+10→30%" for the all-levels view.
            supplyStr = addCriticalDamageByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
        }
        else
        {
            supplyStr = addCriticalDamageByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" +
                addCriticalDamageByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
        }

        Loc.KeywordValue[] values = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("PERCENT", supplyStr + "%", GetPositiveColor(virtualLevelOffset)),
        };

        return values;
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        this.NetworkAvatar.OnAttackUnitBeforeOperation += OnCalculateDamage;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        this.NetworkAvatar.OnAttackUnitBeforeOperation -= OnCalculateDamage;
    }

    private void OnCalculateDamage(UnitAvatar avatar, DamageInstance instance)
    {
        // No bonus is added while the avatar is dead.
        if (NetworkAvatar.IsDead)
            return;

        // IsSameElementalType decides whether the hit matches targetElementalType.
        if (instance.IsSameElementalType(targetElementalType))
        {
            instance.criticalDamageRate += addCriticalDamageByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
        }
    }
}
