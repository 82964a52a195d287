/*
 * Controls a stationary totem that attacks whenever both of its timers allow it, with the rate
 * scaled by the unit's bonus attack speed. Because of the && short-circuit, the attack timer only
 * advances on updates where the first-delay timer's Update returns true.
 */
using System;
using UnityEngine;

public class UnitAI_OinkTotem : UnitAI_NewBasic
{
    [Header("Oink Totem")]
    public float firstAttackDelayTime = 4.0f;

    public Timer tryAttackTimer = new Timer(6.0f);

    private Timer firstAttackDelayTimer;

    private Unit_OinkTotem totem;

    protected override void Awake()
    {
        base.Awake();

        totem = GetComponent<Unit_OinkTotem>();

        tryAttackTimer.Ratio = UnityEngine.Random.Range(0.0f, 0.7f);

        // Built from firstAttackDelayTime during Awake, so changing that field afterwards has no
        // effect on the delay.
        firstAttackDelayTimer = new Timer(firstAttackDelayTime, false, false);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if(totem.IsAttacking)
        {
            return;
        }

        var attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100.0f;

        if(firstAttackDelayTimer.Update(Time.deltaTime * attackSpeed) && tryAttackTimer.Update(Time.deltaTime * attackSpeed))
        {
            totem.Attack();
        }
    }
}
