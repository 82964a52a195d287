/*
 * Makes the poison demon attack on a timer while an enemy is found, but only while the unit is
 * idle and has fewer than 3 followers.
 */
using UnityEngine;

public class UnitAI_PoisonDemon : UnitAI_NewBasic
{
    public Timer tryAttackTimer = new Timer(3.0f);

    private Unit_PoisonDemon poisonDemon;

    protected override void Awake()
    {
        base.Awake();

        poisonDemon = GetComponent<Unit_PoisonDemon>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if (poisonDemon.currentState != Unit_PoisonDemon.EState.Idle)
            return;

        // Bonus attack speed is a percentage: +50 gives a ratio of 1.5, so the 3 s timer fires
        // every 2 s.
        float actionSpeedRatio = (Avatar.GetBonusAttackSpeed() + 100) / 100.0f;



        if (tryAttackTimer.Update(Time.deltaTime * actionSpeedRatio) == true)
        {
            if(Avatar.FollowersCount < 3)
                poisonDemon.Attack();
        }

    }
}
