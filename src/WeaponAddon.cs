using UnityEngine;
using Mirror;

/// <summary>
/// An effect carried by a weapon (listed in WeaponSimple.addons). The weapon enables its addons
/// on the server when it is fitted to an owner and disables them when it stops; subclasses put
/// their effect in OnEnableAddon / OnDisableAddon.
/// </summary>
public class WeaponAddon : NetworkBehaviour
{
    [Header("Tooltip")]
    public LocalizedString effectText = new LocalizedString("");

    private WeaponSimple _parent;

    /// <summary>
    /// The weapon this addon belongs to (found on this object or above it).
    /// </summary>
    public WeaponSimple parent
    {
        get
        {
            if (!_parent) _parent = GetComponentInParent<WeaponSimple>();
            return _parent;
        }
    }

    public bool IsAddonEnabled { get; private set; }

    /// <summary>
    /// Enabling twice has no further effect, so the weapon can call this on every re-fit.
    /// </summary>
    public void EnableAddon()
    {
        if (IsAddonEnabled) return;
        IsAddonEnabled = true;
        OnEnableAddon();
    }

    public void DisableAddon()
    {
        if (!IsAddonEnabled) return;
        IsAddonEnabled = false;
        OnDisableAddon();
    }

    protected virtual void OnEnableAddon()
    {
    }

    protected virtual void OnDisableAddon()
    {
    }

    public virtual string GetEffectText()
    {
        return effectText != null ? effectText.ToString() : "";
    }
}
