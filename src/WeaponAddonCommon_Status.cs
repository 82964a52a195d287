using UnityEngine;

/// <summary>
/// Adds a custom stat to the weapon's owner while the addon is enabled, and takes the same amount
/// back from the same unit when it is disabled.
/// </summary>
public class WeaponAddonCommon_Status : WeaponAddon
{
    [Header("Status")]
    public ECustomStat stat;
    public int value;

    private UnitAvatar appliedAvatar;

    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();

        if (!parent || !parent.Networkowner || !parent.Networkowner.unitAvatar) return;

        appliedAvatar = parent.Networkowner.unitAvatar;
        appliedAvatar.AddCustomStat(stat, value);
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();

        if (appliedAvatar)
        {
            appliedAvatar.AddCustomStat(stat, -value);
        }
        appliedAvatar = null;
    }
}
