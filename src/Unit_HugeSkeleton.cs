/*
 * Runs the huge skeleton's two attacks as server coroutines. currentAction feeds the IDLE/ATTACK
 * and IDLE/CAST animation transitions and blocks any new attack while it is set. IsHandStompFiring
 * lasts longer than currentAction, so a hand stomp cannot start again until its last hand has
 * landed, though a melee attack can. Movement is frozen through CanMove only while currentAction
 * is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Huge skeleton. MeleeAttack swings attackFireData in front of it. HandStomp casts for
/// stompCastTime, after which a hand falls on the target's position for stompCount times,
/// stompInterval apart: the skeleton can act again once the cast ends, while IsHandStompFiring
/// stays true until the last hand has landed.
/// </summary>
public class Unit_HugeSkeleton : UnitAvatar
{
    public enum EState
    {
        None = 0,
        MeleeAttack,
        HandStomp
    }

    public EState currentAction { get; private set; }
    public bool IsHandStompFiring { get; private set; }

    [Header("Melee")]
    public NewWeaponFireData meleeFireData;
    public float meleeDelay = 0.6f;
    public float meleeRecovery = 0.5f;

    [Header("Hand Stomp")]
    public GameObject handStompBulletPrefab;
    public float stompCastTime = 0.8f;
    public int stompCount = 3;
    public float stompInterval = 0.6f;
    public float stompDamageMultiplier = 1.5f;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => currentAction == EState.MeleeAttack)));
        list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => currentAction != EState.MeleeAttack)));
        list.Add(new FSMTransitionMetadata("IDLE", "CAST", new FSMTransitionCriteria(() => currentAction == EState.HandStomp)));
        list.Add(new FSMTransitionMetadata("CAST", "IDLE", new FSMTransitionCriteria(() => currentAction != EState.HandStomp)));
        return list;
    }

    public void MeleeAttack()
    {
        // Ignored on clients, while another action is running, or after death.
        if (!isServer || currentAction != EState.None || IsDead)
        {
            return;
        }
        StartCoroutine(MeleeCoroutine());
    }

    private IEnumerator MeleeCoroutine()
    {
        currentAction = EState.MeleeAttack;
        CanMove = false;
        // The aim is taken before the wind-up, so the swing goes where the skeleton was looking
        // when it began, not where the target has moved since.
        Vector2 aimed = CurrentLookingPosition;

        yield return new WaitForSeconds(meleeDelay);
        if (!IsDead && meleeFireData)
        {
            // The swing is skipped if the skeleton died during the wind-up or has no fire data.
            // The recovery wait still runs either way.
            meleeFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                transform.position, aimed, TopdownActor.size.y * 0.5f);
        }

        yield return new WaitForSeconds(meleeRecovery);
        CanMove = true;
        currentAction = EState.None;
    }

    public void HandStomp(UnitAvatar target)
    {
        // IsHandStompFiring is checked as well, so volleys never overlap, even though
        // currentAction is already None while a volley is falling.
        if (!isServer || currentAction != EState.None || IsHandStompFiring || !target || IsDead)
        {
            return;
        }
        StartCoroutine(HandStompCoroutine(target));
    }

    private IEnumerator HandStompCoroutine(UnitAvatar target)
    {
        currentAction = EState.HandStomp;
        IsHandStompFiring = true;
        CanMove = false;

        yield return new WaitForSeconds(stompCastTime);
        // Freed here, right after the cast, so a melee attack can run while the hands are still
        // falling.
        CanMove = true;
        currentAction = EState.None;

        // With the defaults, the hands land 0.8, 1.4 and 2.0 s after the call, and
        // IsHandStompFiring clears at 2.6 s. Death stops any remaining hands.
        for (int i = 0; i < stompCount && !IsDead; i++)
        {
            // Each hand falls where the target stands at that moment.
            Vector3 position = target ? target.transform.position : transform.position;
            if (handStompBulletPrefab)
            {
                // Each hand deals standard damage times stompDamageMultiplier (1.5 times by
                // default) and is spawned with the same point as both its start and its end.
                Bullet.Pool.Spawn(handStompBulletPrefab, position, false, EDamageFromType.DirectAttack, "BasicAttack",
                    RequestStandardDamage() * stompDamageMultiplier, 20, 3f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    0f, position, position);
            }
            yield return new WaitForSeconds(stompInterval);
        }

        IsHandStompFiring = false;
    }
}
