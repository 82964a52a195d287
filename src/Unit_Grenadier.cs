/*
 * Fires a fan of fireCount projectiles toward the look position, spaced 10 degrees apart, with
 * optional line warnings that track the aim until they expire. Attack raises IsAttacking and sends
 * clients a random animation trigger and the warnings. FireAnimation then starts the server
 * coroutine that spawns the shots, and EndAttackAnimation or a cancel clears the attack state.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_Grenadier : UnitAvatar
{
    [Header("Grenadier")] public NewWeaponFireData fireData;

    public bool IsAttacking { get; private set; }

    public float aimErrorRadius = 0.6f;

    public int fireCount = 1;
    public float multiShotAngle = 5.0f;

    /// <summary>
    /// Client-side warning lines, one per fan direction; Update re-aims them and drops any that
    /// have despawned.
    /// </summary>
    private List<UI_AOEWarning_RangeAttackLine> warningInstances = new List<UI_AOEWarning_RangeAttackLine>();

    [Header("공격 경고 시간")] public bool showAttackWarning = true;
    public float attackWarningTime = 0.5f;

    [Header("두번 공격 기능")] public bool canAttackTwice;

    public float debuffAmplify = 1.0f;

    [Header("탄환 버프 & 디버프")] public CharacterDebuff bulletDebuffPrefab;

    protected override void Update()
    {
        base.Update();

        if (warningInstances.Count > 0)
        {
            // This matches the fan of shots: with fireCount 3, halfAngle is 10 and the lines point
            // at -10, 0 and +10 degrees from the look angle.
            float offset = 10.0f;

            float halfAngle = offset * (warningInstances.Count - 1) * 0.5f;

            Vector3 delta = (Vector3)CurrentLookingPosition - transform.position;

            float lookAngle = BratavexUtility.GetAngle(delta);

            for (int i = 0; i < warningInstances.Count; ++i)
            {
                var item = warningInstances[i];

                if (item.IsSpawned)
                {
                    Vector3 forward = BratavexUtility.GetVector3FromAngle(lookAngle + (-halfAngle + offset * i));

                    float dist = 4.0f;
                    // Lines are at most 4 long but shorter for close targets: a target 2 away
                    // gives a length of 3.
                    if (delta.magnitude + 1.0f < dist)
                    {
                        dist = delta.magnitude + 1.0f;
                    }

                    item.SetFromTo(transform.position, transform.position + forward * dist);
                }
                else
                {
                    // Decrementing i after the removal keeps the next entry from being skipped.
                    warningInstances.RemoveAt(i--);
                }
            }
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var metas2 = base.SetAnimationTransition();
        metas2.Add(new FSMTransitionMetadata("IDLE", "MOVE", () => IsAvailableMoveByInput, false));
        metas2.Add(new FSMTransitionMetadata("MOVE", "IDLE", () => !IsAvailableMoveByInput, false));
        metas2.Add(new FSMTransitionMetadata("IDLE", "ATTACK", attackAnimationTrigger.IsTriggered, false));
        metas2.Add(new FSMTransitionMetadata("MOVE", "ATTACK", attackAnimationTrigger.IsTriggered, false));
        metas2.Add(new FSMTransitionMetadata("ATTACK", "IDLE", () => true, true));

        // The ATTACKTWICE states are registered only if canAttackTwice is set when the transitions
        // are built.
        if (canAttackTwice)
        {
            metas2.Add(new FSMTransitionMetadata("IDLE", "ATTACKTWICE", attackTwiceAnimationTrigger.IsTriggered, false));
            metas2.Add(new FSMTransitionMetadata("MOVE", "ATTACKTWICE", attackTwiceAnimationTrigger.IsTriggered, false));
            metas2.Add(new FSMTransitionMetadata("ATTACKTWICE", "IDLE", () => true, true));
        }

        return metas2;
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        // Despawns all warnings and ends the attack, so that a new one can start.
        if (warningInstances.Count > 0)
        {
            for (int i = 0; i < warningInstances.Count; ++i)
            {
                warningInstances[i].Despawn();
            }

            warningInstances.Clear();
        }

        EndAttackAnimation();
    }

    public void Attack()
    {
        if (!IsAttacking)
        {
            IsAttacking = true;
            // Integer Random.Range excludes 3, so type is 0, 1 or 2. With canAttackTwice, type 0
            // (one time in three) plays ATTACKTWICE instead of ATTACK.
            RpcSetAttackTrigger(Random.Range(0, 3));
            attackPhase = EMonsterAttackPhase.Ready;

            if (showAttackWarning)
            {
                RpcCreateAttackWarning();
            }
        }
    }

    private Trigger attackAnimationTrigger = new Trigger();
    private Trigger attackTwiceAnimationTrigger = new Trigger();

    [ClientRpc]
    private void RpcSetAttackTrigger(int type)
    {
        if (canAttackTwice)
        {
            if (type == 0)
            {
                attackTwiceAnimationTrigger.SetValue(true);
            }
            else
            {
                attackAnimationTrigger.SetValue(true);
            }
        }

        else
        {
            attackAnimationTrigger.SetValue(true);
        }
    }

    [ClientRpc]
    private void RpcCreateAttackWarning()
    {
        // Old warnings are removed first, so repeated attacks do not stack lines.
        if (warningInstances.Count > 0)
        {
            for (int i = 0; i < warningInstances.Count; ++i)
            {
                warningInstances[i].Despawn();
            }

            warningInstances.Clear();
        }

        // Warnings are shown when no CombatManager exists or it allows them for this unit.
        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float offset = 10.0f;

            float halfAngle = offset * (fireCount - 1) * 0.5f;

            Vector3 delta = (Vector3)CurrentLookingPosition - transform.position;

            float lookAngle = BratavexUtility.GetAngle(delta);

            for (int i = 0; i < fireCount; ++i)
            {
                Vector3 forward = BratavexUtility.GetVector3FromAngle(lookAngle + (-halfAngle + offset * i));

                float dist = 4.0f;
                if (delta.magnitude + 1.0f < dist)
                {
                    dist = delta.magnitude + 1.0f;
                }

                warningInstances.Add(AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + forward * dist, AOEWarningFactory
                    .HostileWarningColor, attackWarningTime));
            }
        }
    }

    public void EndAttackAnimation()
    {
        if (IsAttacking)
        {
            IsAttacking = false;
            attackPhase = EMonsterAttackPhase.None;
        }
    }

    public void FireAnimation()
    {
        if (isServer)
        {
            int count = 1;
            // A positive JELLYFISHDOUBLEATTACK stat makes every fan direction fire twice.
            if (GetCustomStatUnsafe("JELLYFISHDOUBLEATTACK") > 0)
            {
                count++;
            }

            StartCoroutine(CreateAttackCoroutineServer(count));
        }

        // Clears the phase on every peer, while only the server spawns projectiles.
        attackPhase = EMonsterAttackPhase.None;
    }

    private IEnumerator CreateAttackCoroutineServer(int count)
    {
        float fireOffset = 10.0f;

        float halfAngle = fireOffset * (fireCount - 1) * 0.5f;

        Vector2 lookDeltaExceptSelf = CurrentLookingPosition - (Vector2)transform.position;

        // Shots start 0.42 units from the centre toward the target. Each direction's target lies
        // at the original target distance from that point, jittered inside a circle of
        // aimErrorRadius.
        Vector2 pos = (Vector2)transform.position + lookDeltaExceptSelf.normalized * 0.42f;

        float lookAngle = BratavexUtility.GetAngle(lookDeltaExceptSelf);

        // True only when this unit's leader is a PlayerAvatar; passed to CreateAttack.
        bool onTransparent = NetworkLeader != null && NetworkLeader is PlayerAvatar;

        for (int i = 0; i < fireCount; ++i)
        {
            Vector2 forward = BratavexUtility.GetVector2FromAngle(lookAngle + (-halfAngle + fireOffset * i));

            Vector2 motionTo = pos + forward * lookDeltaExceptSelf.magnitude;

            for (int j = 0; j < count; ++j)
            {
                fireData.CreateAttack(
                    EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", onTransparent,
                    this,
                    pos,
                    motionTo + Random.insideUnitCircle * aimErrorRadius, TopdownActor.size.y * 0.5f +
                    TopdownRigidbody.YPosition,
                    null, null, 1.0f, OnAttack);

                // Only doubled shots are spaced 0.2 seconds apart, including after the last one;
                // single shots of a fan all leave in the same frame.
                if (count > 1)
                {
                    yield return new WaitForSeconds(0.2f);
                }
            }
        }
    }

    private void OnAttack(CombatBehaviour target, DamageInstance damage, ProjectileBase projectile)
    {
        // Applies the bullet debuff to any hit unit, credited to the network leader when there is
        // one and otherwise to this unit.
        if (bulletDebuffPrefab == null) return;

        if (target is UnitAvatar unitAvatar)
        {
            if (NetworkLeader != null)
            {
                unitAvatar.ApplyDebuff(bulletDebuffPrefab, NetworkLeader);
            }
            else
            {
                unitAvatar.ApplyDebuff(bulletDebuffPrefab, this);
            }
        }
    }
}
