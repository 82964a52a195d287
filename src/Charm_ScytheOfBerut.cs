/*
 * While its effect is enabled, the charm adds one to the owner's EXECUTION custom stat, and
 * removes it again on disable.
 */
using UnityEngine;

public class Charm_ScytheOfBerut : Charm_StatusInstance
{
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.AddCustomStat(ECustomStat.EXECUTION, 1);
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.AddCustomStat(ECustomStat.EXECUTION, -1);
    }
}
