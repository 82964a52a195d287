using UnityEngine;

/// <summary>
/// Adds a custom stat, named by its string id, to the weapon's owner while the addon is enabled,
/// and takes the same amount back from the same unit when it is disabled.
/// </summary>
public class WeaponAddonCommon_StatusUnsafe : WeaponAddon
{
    [Header("Status")]
    public string statId = "";
    public int value;

    private UnitAvatar appliedAvatar;

    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();

        if (string.IsNullOrEmpty(statId)) return;
        if (!parent || !parent.Networkowner || !parent.Networkowner.unitAvatar) return;

        appliedAvatar = parent.Networkowner.unitAvatar;
        appliedAvatar.AddCustomStatUnsafe(statId, value);
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();

        if (appliedAvatar)
        {
            appliedAvatar.AddCustomStatUnsafe(statId, -value);
        }
        appliedAvatar = null;
    }
}
