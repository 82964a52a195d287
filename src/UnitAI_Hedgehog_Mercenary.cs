/*
 * Moves a ranged mercenary toward its target until it is close enough. It fires whenever the
 * target is inside 6.5 units and the attack timer, filled at an attack-speed-scaled rate,
 * completes. Movement uses two modes with hysteresis: the unit starts approaching beyond 9 units
 * and stops once within 6.5. All of this is skipped while the unit is in its attack state.
 */
using Mirror;
using UnityEngine;

public class UnitAI_Hedgehog_Mercenary : UnitAI_NewBasic
{
    public Timer tryAttackTimer = new Timer(3f);
    EApproachMovementType currentMovementType = EApproachMovementType.None;
    Unit_Hedgehog_Mercenary avatar;

    protected override void Awake()
    {
        base.Awake();
        avatar = GetComponent<Unit_Hedgehog_Mercenary>();
        tryAttackTimer.Ratio = Random.Range(0f, 0.75f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Returning before AddTimer means the timer does not fill during an attack.
        if (avatar.CurrentState == Unit_Hedgehog_Mercenary.EState.Attack)
            return;

        var vec = (Vector2)(CurrentTarget.transform.position - transform.position);
        var distance = vec.magnitude;

        // Example: at 10 units the mode becomes Closer. The unit follows the path until it is 6.5
        // or less away, then stands still until the target is beyond 9 again.
        if (currentMovementType == EApproachMovementType.None)
        {
            if (distance > 9f)
            {
                currentMovementType = EApproachMovementType.Closer;
            }
        }
        else if (currentMovementType == EApproachMovementType.Closer)
        {
            if (distance <= 6.5f)
            {
                currentMovementType = EApproachMovementType.None;
            }
        }

        // A bonus attack speed of 25 gives 1.25, so the timer fills a quarter faster than real
        // time.
        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);

        // Because of the short-circuit, the timer is tested only when the target is inside 6.5
        // units.
        if (distance < 6.5f && tryAttackTimer.Update(0))
        {
            avatar.Attack();
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-vec);
                break;
            case EApproachMovementType.Closer:
                if (IsPathAvailable)
                {
                    var vec2 = (Vector2)(CurrentPathNode - transform.position);
                    if (vec2.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(vec2);
                    }
                }
                else
                {
                    Avatar.Move(vec);
                }
                break;
        }
    }
}
