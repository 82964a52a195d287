/*
 * Adds additionalDamage to the owner unit's damage stat for the chosen element while the addon is
 * enabled. GetStat maps the element to its stat, and enable and disable run as a pair through the
 * base class's flag.
 */
using UnityEngine;

/// <summary>
/// Raises the owner's damage stat of one element while the addon is enabled; disabling takes the
/// same amount back from the same unit.
/// </summary>
public class WeaponAddonCommon_AdditionalElementalDamage : WeaponAddon
{
    [Header("Additional Damage")]
    public EDamageElementalType elementalType = EDamageElementalType.Physical;
    public int additionalDamage;

    private UnitAvatar appliedAvatar;
    private ECustomStat appliedStat;

    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();

        if (!parent || !parent.Networkowner || !parent.Networkowner.unitAvatar) return;

        // The unit and stat are stored so the later disable subtracts from the same unit and stat,
        // even if the owner or elementalType changes in between.
        appliedAvatar = parent.Networkowner.unitAvatar;
        appliedStat = GetStat(elementalType);
        appliedAvatar.AddCustomStat(appliedStat, additionalDamage);
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();

        // When enable returned early, appliedAvatar is null and nothing is subtracted. The stat
        // stays balanced.
        if (appliedAvatar)
        {
            appliedAvatar.AddCustomStat(appliedStat, -additionalDamage);
        }
        appliedAvatar = null;
    }

    static ECustomStat GetStat(EDamageElementalType type)
    {
        switch (type)
        {
            case EDamageElementalType.Fire:
                return ECustomStat.FireDamage;
            case EDamageElementalType.Ice:
                return ECustomStat.IceDamage;
            case EDamageElementalType.Lightning:
                return ECustomStat.LightningDamage;
            // Any element not listed, Physical included, maps to PhysicalDamage.
            default:
                return ECustomStat.PhysicalDamage;
        }
    }
}
