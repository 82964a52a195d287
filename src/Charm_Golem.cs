/// <summary>
/// Base of the golem companion charms: a golem fights alongside its owner, so it attacks while
/// the owner's weapon is swinging.
/// </summary>
public class Charm_Golem : Charm_StatusInstance
{
    /// <summary>
    /// True on the server while the owner's weapon plays an attack (basic, dash or special).
    /// </summary>
    protected bool IsAttackingOnServer
    {
        get
        {
            return isServer && IsEffectEnabled && WeaponController && WeaponController.currentWeaponSwing != -1;
        }
    }
}
