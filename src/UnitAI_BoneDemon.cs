/*
 * Bone demon AI that fires a bullet at its target every 1.5 seconds while idle.
 */
using UnityEngine;

public class UnitAI_BoneDemon : UnitAI_NewBasic
{
    public Unit_BoneDemon boneDemon;

    public Timer tryAttackTimer = new Timer(1.5f);

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Because of the && short-circuit, the attack timer only advances while the unit is idle.
        if(boneDemon.state == Unit_BoneDemon.EState.Idle && tryAttackTimer.Update(Time.deltaTime))
        {
            boneDemon.FireBullet(CurrentTarget);
        }
    }
}
