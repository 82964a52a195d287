/*
 * Drives a charging unit once an enemy is found. Each update it fills an attack timer at a rate
 * scaled by bonus attack speed and refreshes a cached line-of-sight flag with a tile raycast about
 * six times a second. It then either walks toward the target or stands still and charges. Walking
 * follows path nodes when a path exists and heads straight at the target otherwise. Nothing runs
 * while a charge is in progress.
 */
using Mirror;
using UnityEngine;

public class UnitAI_GolemCow : UnitAI_NewBasic
{
    public Timer tryAttackTimer = new Timer(3f);
    bool canAttack = false;
    Timer raycastTimer = new(0.166f);
    Unit_GolemCow golemCow;

    protected override void Awake()
    {
        base.Awake();
        golemCow = GetComponent<Unit_GolemCow>();
        // Each instance gets a different random starting point for its first charge.
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();


        // Returning before AddTimer means the attack timer does not fill during a charge.
        if (golemCow.IsAttacking)
            return;

        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);

        var vec = (Vector2)(CurrentTarget.transform.position - transform.position);

        if (raycastTimer.Update(Time.deltaTime))
        {
            var raycast = Physics2D.Raycast(transform.position, vec.normalized, vec.magnitude, CombatManager.TileLayerMask);
            if (raycast)
            {
                canAttack = false;
            }
            else
            {
                canAttack = true;
            }
        }

        // There is no range check: a clear line of sight alone is enough to charge, from any
        // distance.
        if (canAttack == false)
        {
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
        }
        else
        {
            Avatar.Stop();
            if (tryAttackTimer.Update(0))
            {
                tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                golemCow.ChargeAttack();
            }
        }
    }
}
