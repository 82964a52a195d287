/*
 * Steers a lizard axeman that closes in, swings when in range, and then keeps a loose distance
 * while its attack recovers. Two timers run one after the other: attackDelayTimer covers the
 * moment right after a swing, then tryAttackTimer covers the rest of the cooldown. Neither timer
 * is scaled by attack speed. A movement mode (None, Closer or Farther) is chosen by distance bands
 * with gaps between them, so the lizard does not flip back and forth near the thresholds. The
 * chosen mode is then carried out at the end of the update. In rage mode all of this is bypassed
 * and it always closes in.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnitAI_LizardAxeman : UnitAI_NewBasic
{
    public float tryAttackRange = 5f;
    public Timer tryAttackTimer = new Timer(2.5f);
    /// <summary>
    /// The two flags are passed as in the other AIs; this timer is advanced with AddTimer and reset
    /// by setting Ratio to 0.
    /// </summary>
    public Timer attackDelayTimer = new Timer(1.5f, false, false);

    private Unit_LizardAxeman lizard;

    /// <summary>
    /// Kept across frames so the distance bands below can hold a mode until its exit distance is
    /// reached.
    /// </summary>
    private EApproachMovementType currentMovementType;

    /// <summary>
    /// True only when both the post-swing delay and the cooldown have finished.
    /// </summary>
    private bool IsCanAttack => tryAttackTimer.Check() && attackDelayTimer.Check();

    protected override void Awake()
    {
        base.Awake();
        lizard = GetComponent<Unit_LizardAxeman>();
        tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        Vector2 vectToTarget = CurrentTarget.transform.position - transform.position;
        var distToTarget = vectToTarget.magnitude;

        // Rage forces Closer and zeroes the delay each frame, so IsCanAttack stays false and the
        // cooldown does not advance while rage lasts.
        if(lizard.IsRageMode)
        {
            currentMovementType = EApproachMovementType.Closer;
            attackDelayTimer.Ratio = 0f;
        }
        else
        {
            if (!IsCanAttack)
            {
                //회피 전용 쿨타임. 회피조건 제대로 걸릴 수 없따면 결국 공격쿨타임이 회피조건 판정에 있어서는 필수적이긴함.
                if (!attackDelayTimer.Check())
                {
                    // The delay runs first; the cooldown only advances once the delay has
                    // finished.
                    attackDelayTimer.AddTimer(Time.deltaTime);
                }
                else
                {
                    tryAttackTimer.AddTimer(Time.deltaTime);
                }
            }

            // Recomputed after the timer updates above, so a timer that just finished allows an
            // attack in this same frame.
            if (IsCanAttack)
            {
                // When ready, a Farther retreat is cancelled, and an idle lizard outside range
                // starts closing in.
                if (currentMovementType == EApproachMovementType.None)
                {
                    if (distToTarget > tryAttackRange)
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
                else if (currentMovementType == EApproachMovementType.Farther)
                {
                    currentMovementType = EApproachMovementType.None;
                    
                }

                // Swinging consumes the cooldown with a zero update, restarts it at a random Ratio
                // of 0 to 0.3, and restarts the delay from zero.
                if (distToTarget <= tryAttackRange)
                {
                    lizard.StartAttack();
                    // Progress was already added by AddTimer, so a zero update only checks the
                    // timer without adding time.
                    tryAttackTimer.Update(0);
                    tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
                    attackDelayTimer.Ratio = 0f;
                }
            }
            else if (!attackDelayTimer.Check())
            {
                //공격 직후.
                currentMovementType = EApproachMovementType.None;
            }
            else if (currentMovementType == EApproachMovementType.None)
            {
                // While cooling down from None, it backs off under 2.5 units and closes in beyond
                // 5; between those it stays put, for example at 3 units.
                if (distToTarget < 2.5f)
                {
                    currentMovementType = EApproachMovementType.Farther;
                }
                else if (distToTarget > 5f)
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
            }
            else if (currentMovementType == EApproachMovementType.Closer)
            {
                // Closer ends at 2 units, inside the 2.5 threshold, so the lizard does not switch
                // at once to backing away.
                if (distToTarget <= 2f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
            else if (currentMovementType == EApproachMovementType.Farther)
            {
                // Farther ends at 3.5 units, so a retreat that began under 2.5 covers at least a
                // unit before stopping.
                if (distToTarget >= 3.5f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
        }
        
        // Runs every frame, including rage mode, and turns the chosen mode into movement.
        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                // Retreats straight away from the target without using the path.
                Avatar.Move(-vectToTarget);
                break;
            case EApproachMovementType.Closer:
                // Closer follows path nodes when a path exists, advancing within 0.5 units of a
                // node, and otherwise moves straight at the target.
                if (IsPathAvailable)
                {
                    Vector2 direction = CurrentPathNode - transform.position;
                    if (direction.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(direction);
                    }
                }
                else
                {
                    Avatar.Move(vectToTarget);
                }
                break;
        }
        
    }
}
