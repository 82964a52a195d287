/*
 * Runs the knight demon soldier's melee attack as a server coroutine. IsAttacking both blocks
 * overlapping attacks and drives the IDLE/ATTACK animation transitions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Knight demon soldier. StartAttack (server) winds up for attackDelay, swings attackFireData
/// toward where it looks, and recovers for attackRecovery; it stands still meanwhile.
/// </summary>
public class Unit_KnightDemon : Unit_Boss_KnightDemon
{
    [Header("Attack")]
    public NewWeaponFireData attackFireData;
    public float attackDelay = 0.45f;
    public float attackRecovery = 0.35f;

    public bool IsAttacking { get; private set; }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => IsAttacking)));
        list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => !IsAttacking)));
        return list;
    }

    public void StartAttack()
    {
        if (!isServer || IsAttacking || IsDead)
        {
            return;
        }
        StartCoroutine(AttackCoroutine());
    }

    private IEnumerator AttackCoroutine()
    {
        IsAttacking = true;
        CanMove = false;
        // The aim is fixed before the wind-up, so the swing does not follow a target that moves
        // during it.
        Vector2 aimed = CurrentLookingPosition;

        yield return new WaitForSeconds(attackDelay);
        // No swing happens if it died during the wind-up or has no fire data.
        if (!IsDead && attackFireData)
        {
            attackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                transform.position, aimed, TopdownActor.size.y * 0.5f);
        }

        yield return new WaitForSeconds(attackRecovery);
        // With the defaults, it stands still for 0.45 + 0.35 = 0.8 s per attack.
        CanMove = true;
        IsAttacking = false;
    }
}
