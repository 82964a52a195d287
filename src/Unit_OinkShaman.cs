/*
 * Gives this unit two-way idle and move animation transitions, both driven by whether input
 * currently allows movement. On server start it sets the physical, fire, ice and lightning damage
 * stats all from the same attack value, and adds a fixed cooldown recovery speed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Unit_OinkShaman : UnitAvatar
{
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        // The base list is extended rather than replaced, so inherited transitions stay in place.
        List<FSMTransitionMetadata> retVal = base.SetAnimationTransition();

        retVal.Add(
            new FSMTransitionMetadata("IDLE", "MOVE",
                new FSMTransitionCriteria(() => IsAvailableMoveByInput),
                false
            ));
        retVal.Add(
            new FSMTransitionMetadata("MOVE", "IDLE",
                new FSMTransitionCriteria(() => !IsAvailableMoveByInput),
                false
            ));

        return retVal;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        AddCustomStat(ECustomStat.PhysicalDamage, attack);
        AddCustomStat(ECustomStat.FireDamage, attack);
        AddCustomStat(ECustomStat.IceDamage, attack);
        AddCustomStat(ECustomStat.LightningDamage, attack);

        AddCustomStat(ECustomStat.CooldownRecoverySpeed, 200);
    }
}
