/*
 * Chooses between two attacks for a large boss once an enemy is found. The attack timer fills at
 * an attack-speed-scaled rate. When Check passes, a target closer than attackTryDistance gets a
 * melee attack. A farther target gets a hand stomp only if the periodic tile raycast found a clear
 * line, the target is within attackLimitDistance, and no stomp is already firing. Nothing runs
 * unless the current action is None.
 */
using Mirror;
using UnityEngine;

public class UnitAI_HugeSkeleton : UnitAI_NewBasic
{
    public Timer tryAttackTimer = new Timer(3f);

    [Header("Distance")]
    public float attackTryDistance = 5f;
    public float attackLimitDistance = 15f;

    protected Unit_HugeSkeleton hugeSkeleton;
    bool canAttack = false;
    public Timer raycastTimer = new(0.166f);

    protected override void Awake()
    {
        base.Awake();

        tryAttackTimer.Ratio = 0.5f;
        hugeSkeleton = GetComponent<Unit_HugeSkeleton>();

        // With the default of 3 s, this makes the period anywhere from 1.5 to 3.75 s per instance,
        // before attack-speed scaling.
        tryAttackTimer.time *= Random.Range(0.5f, 1.25f);
        tryAttackTimer.Ratio = Random.Range(0.25f, 0.75f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if (hugeSkeleton.currentAction != Unit_HugeSkeleton.EState.None)
            return;

        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);

        var vec = (Vector2)(CurrentTarget.transform.position - transform.position);
        var distance = vec.magnitude;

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

        // This runs after the raycast on every update, so a target beyond attackLimitDistance is
        // never stomped, even right after a clear raycast.
        if (distance > attackLimitDistance)
        {
            canAttack = false;
        }

        if (tryAttackTimer.Check())
        {
            // Melee needs neither line of sight nor the distance limit.
            if (distance < attackTryDistance)
            {
                hugeSkeleton.MeleeAttack();

                // Resetting Ratio to 0 after either attack restarts the wait for the next one.
                tryAttackTimer.Ratio = 0;
            }
            else
            {
                if (canAttack && (hugeSkeleton.IsHandStompFiring == false))
                {
                    hugeSkeleton.HandStomp(CurrentTarget);

                    tryAttackTimer.Ratio = 0;
                }
            }
        }
    }
}
