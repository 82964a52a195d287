/*
 * Runs the panther rogue's moves on the server as coroutines guarded by two local flags:
 * IsAttacking covers the leap, the dagger and the shadow strike, and IsJumpAttackReady covers the
 * crouch. A jump attack goes through three steps. JumpAttackReadyStart crouches, then sets the
 * synced isJumpAttack and adds runSpeedMultiplier to the move speed. JumpAttackRunningEnd removes
 * the bonus again. JumpAttack ends the run and leaps. Each attack hits only if, after its delay,
 * the rogue is alive and its fire data or prefab is set.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Panther rogue. Its three moves, all started by its AI on the server:
/// a jump attack (a crouch of jumpReadyTime, then a run at runSpeedMultiplier until JumpAttack
/// leaps onto the target, or JumpAttackRunningEnd calls it off), a thrown dagger, and a shadow
/// attack that steps behind the target and strikes. The AI waits while IsAttacking or
/// IsJumpAttackReady.
/// </summary>
public class Unit_PantherRogue : UnitAvatar
{
    [Header("Jump Attack")]
    public float jumpReadyTime = 0.6f;
    public float runSpeedMultiplier = 0.6f;
    public float jumpTime = 0.35f;
    public float jumpHeightVelocity = 8f;
    public NewWeaponFireData jumpAttackFireData;

    [Header("Throw Dagger")]
    public GameObject daggerBulletPrefab;
    public float throwDelay = 0.3f;
    public float throwRecovery = 0.3f;

    [Header("Shadow Attack")]
    public GameObject shadowFxPrefab;
    public float shadowDistance = 1f;
    public float shadowAttackDelay = 0.25f;
    public float shadowAttackRecovery = 0.4f;
    public NewWeaponFireData shadowAttackFireData;

    public bool IsAttacking { get; private set; }
    public bool IsJumpAttackReady { get; private set; }
    /// <summary>
    /// Synced run flag. While it is true the move speed carries the extra runSpeedMultiplier, and
    /// clearing it removes that same amount.
    /// </summary>
    [SyncVar] public bool isJumpAttack;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        list.Add(new FSMTransitionMetadata("IDLE", "READY", new FSMTransitionCriteria(() => IsJumpAttackReady)));
        list.Add(new FSMTransitionMetadata("READY", "RUN", new FSMTransitionCriteria(() => isJumpAttack)));
        // RUN returns to IDLE only once the run has ended and no attack is running.
        list.Add(new FSMTransitionMetadata("RUN", "IDLE", new FSMTransitionCriteria(() => !isJumpAttack && !IsAttacking)));
        list.Add(new FSMTransitionMetadata("ANY", "ATTACK", new FSMTransitionCriteria(() => IsAttacking)));
        list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => !IsAttacking)));
        return list;
    }

    [Server]
    public void JumpAttackReadyStart()
    {
        // Refuses while crouching, running, attacking or dead, so a second start cannot stack the
        // speed bonus.
        if (IsAttacking || IsJumpAttackReady || isJumpAttack || IsDead)
        {
            return;
        }
        StartCoroutine(JumpReadyCoroutine());
    }

    private IEnumerator JumpReadyCoroutine()
    {
        IsJumpAttackReady = true;
        // Stops in place for the crouch; if the rogue dies meanwhile, the run never starts.
        Stop();
        yield return new WaitForSeconds(jumpReadyTime);
        IsJumpAttackReady = false;
        if (!IsDead)
        {
            isJumpAttack = true;
            // The bonus is additive: a multiplier of 1 with runSpeedMultiplier 0.6 runs at 1.6,
            // and JumpAttackRunningEnd brings it back to 1.
            NetworkmoveSpeedMultiplier = moveSpeedMultiplier + runSpeedMultiplier;
        }
    }

    /// <summary>
    /// Ends the run. With success the leap that follows keeps the attack going; otherwise the
    /// rogue just stops running.
    /// </summary>
    [Server]
    public void JumpAttackRunningEnd(bool success)
    {
        // Does nothing unless running, so repeated calls, or one from JumpAttack without a run,
        // never remove the bonus twice.
        if (!isJumpAttack)
        {
            return;
        }
        isJumpAttack = false;
        NetworkmoveSpeedMultiplier = moveSpeedMultiplier - runSpeedMultiplier;
        if (!success)
        {
            // A failed run also halts the remaining motion; on success the motion is left for the
            // leap that follows.
            Stop();
        }
    }

    [Server]
    public void JumpAttack(UnitAvatar target)
    {
        if (!target || IsAttacking || IsDead)
        {
            return;
        }
        // Ends any run first, restoring normal speed. The target's position is read now, so the
        // leap heads for where the target stood.
        JumpAttackRunningEnd(true);
        StartCoroutine(JumpAttackCoroutine(target.transform.position));
    }

    private IEnumerator JumpAttackCoroutine(Vector3 targetPosition)
    {
        IsAttacking = true;
        Aim(targetPosition);
        Vector2 jump = targetPosition - transform.position;
        if (TopdownRigidbody)
        {
            TopdownRigidbody.SetGravityVelocity(jumpHeightVelocity);
            // The horizontal push is the offset divided by jumpTime: 4 units over 0.35 s gives
            // about 11.4 per second. The 0.05 floor keeps a zero jumpTime from dividing by zero.
            TopdownRigidbody.SetExternalForce(jump / Mathf.Max(0.05f, jumpTime), true);
        }

        yield return new WaitForSeconds(jumpTime);
        // The strike comes at landing, aimed one unit along the leap's direction from wherever the
        // body ended up; IsAttacking then stays up another 0.3 s.
        if (!IsDead && jumpAttackFireData)
        {
            jumpAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                transform.position, (Vector2)transform.position + jump.normalized, TopdownActor.size.y * 0.5f);
        }
        yield return new WaitForSeconds(0.3f);
        IsAttacking = false;
    }

    [Server]
    public void ThrowDagger(UnitAvatar target)
    {
        if (!target || IsAttacking || IsDead)
        {
            return;
        }
        StartCoroutine(ThrowDaggerCoroutine(target));
    }

    private IEnumerator ThrowDaggerCoroutine(UnitAvatar target)
    {
        IsAttacking = true;
        Stop();
        Aim(target.transform.position);

        yield return new WaitForSeconds(throwDelay);
        if (!IsDead && daggerBulletPrefab)
        {
            // The target may be gone after throwDelay; the dagger then flies at the looking
            // position.
            Vector3 to = target ? target.transform.position : (Vector3)CurrentLookingPosition;
            Bullet.Pool.Spawn(daggerBulletPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack",
                RequestStandardDamage(), 5, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                TopdownActor.size.y * 0.5f, transform.position, to);
        }
        yield return new WaitForSeconds(throwRecovery);
        IsAttacking = false;
    }

    /// <summary>
    /// Vanishes and reappears shadowDistance behind the target, facing it, then strikes.
    /// </summary>
    [Server]
    public void ShadowAttack(UnitAvatar target)
    {
        if (!target || IsAttacking || IsDead)
        {
            return;
        }
        StartCoroutine(ShadowAttackCoroutine(target));
    }

    private IEnumerator ShadowAttackCoroutine(UnitAvatar target)
    {
        IsAttacking = true;
        Stop();
        // The effect plays on every client, at both the vanishing and the arriving spot.
        RpcShadowFx(transform.position);

        // z is zeroed so only the planar offset counts. The rogue lands on the far side of the
        // target: from (0,0), with the target at (3,0) and shadowDistance 1, it appears at (4,0).
        // When the two overlap it picks the right-hand side.
        Vector3 away = target.transform.position - transform.position;
        away.z = 0;
        Vector3 behind = target.transform.position + (away.sqrMagnitude > 0.0001f ? away.normalized : Vector3.right) * shadowDistance;
        ReqSetPosition(behind, true);
        RpcShadowFx(behind);
        Aim(target.transform.position);

        yield return new WaitForSeconds(shadowAttackDelay);
        if (!IsDead && shadowAttackFireData)
        {
            // Falls back to the looking position if the target is gone after the delay.
            Vector2 aimed = target ? (Vector2)target.transform.position : CurrentLookingPosition;
            shadowAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                transform.position, aimed, TopdownActor.size.y * 0.5f);
        }
        yield return new WaitForSeconds(shadowAttackRecovery);
        IsAttacking = false;
    }

    [ClientRpc]
    private void RpcShadowFx(Vector3 position)
    {
        if (shadowFxPrefab)
        {
            SpriteFx.Pool.Spawn(shadowFxPrefab, position);
        }
    }
}
