/*
 * Moves the rabbit fanatic toward its target until it has line of sight within tryAttackRange,
 * then stops and attacks whenever the attack timer is full. The attack timer fills every frame,
 * scaled by bonus attack speed, so it can already be ready on arrival. Movement resumes only after
 * moveDelayTimer completes, and reaching attack range resets that timer.
 */
using UnityEngine;
using Mirror;
using Pathfinding;
using UnityEngine.UI;

public class UnitAI_RabbitFanatic : UnitAI_NewBasic
{
    public float tryAttackRange = 6.0f;
    public Timer tryAttackTimer = new Timer(3.0f);
    private Timer raycastTimer = new Timer(0.166f);
    private bool canAttack;

    public Timer moveDelayTimer = new Timer(0.5f, false, false);

    private Unit_RabbitFanatic unit;

    protected override void Awake()
    {
        base.Awake();

        unit = GetComponent<Unit_RabbitFanatic>();
        // A random starting ratio keeps several of these units from attacking in step.
        tryAttackTimer.Ratio = UnityEngine.Random.Range(0.0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        float actionSpeedRatio = (Avatar.GetBonusAttackSpeed() + 100) / 100.0f;
        tryAttackTimer.AddTimer(Time.deltaTime * actionSpeedRatio);

        Vector2 targetDirection = CurrentTarget.transform.position - transform.position;

        // Line of sight is rechecked about six times a second against the tile layer; canAttack
        // keeps the last result between checks.
        if (raycastTimer.Update(Time.deltaTime) == true)
        {
            if (Physics2D.Raycast(transform.position, targetDirection.normalized, targetDirection.magnitude, CombatManager.TileLayerMask) == true)
            {
                canAttack = false;
            }
            else
            {
                canAttack = true;
            }
        }

        // When out of sight or beyond range, it follows path nodes, taking the next node once
        // within 0.5 units, or walks straight at the target when no path is available; it stands
        // still until moveDelayTimer completes.
        if (canAttack == false || targetDirection.magnitude > tryAttackRange)
        {
            if (moveDelayTimer.Update(Time.deltaTime * actionSpeedRatio) == true)
            {    
                if (IsPathAvailable)
                {
                    Vector2 nodeDirection = (CurrentPathNode - transform.position);
                    if (nodeDirection.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                        Avatar.Move(nodeDirection);
                }
                else
                    Avatar.Move(targetDirection);
            }
            else
            {
                Avatar.Stop();
            }
        }
        else if (canAttack)
        {
            // Resetting the delay timer makes each return to chasing wait out the full delay
            // first, scaled by attack speed.
            moveDelayTimer.SetTimer(0.0f);
            Avatar.Stop();

            // Update with zero adds no time, so this only checks whether AddTimer above has filled
            // the timer; the random Ratio set after an attack varies the gap between attacks.
            if (tryAttackTimer.Update(0.0f) == true)
            {
                tryAttackTimer.Ratio = UnityEngine.Random.Range(0.0f, 0.3f);
                unit.Attack();
            }
        }
    }
}
