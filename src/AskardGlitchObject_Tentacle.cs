/*
 * Drives a networked tentacle's animation state machine and its sprite effects, so that every
 * client plays the same attack. The public Play*, Create* and SetDir methods do nothing unless
 * called on the server, where each forwards to a ClientRpc. On each client the Rpc either sets one
 * of the three Triggers that the animator's transitions read, or spawns or despawns pooled
 * SpriteFx. The two fx fields hold per-client handles, so each spawn first despawns the previous
 * effect in the same slot, and OnStopClient despawns whatever is left.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class AskardGlitchObject_Tentacle : NetworkBehaviour
{
    public Animator2D_SpriteRenderer animator;
    public TopdownRigidbody topdownRigidbody;

    [Header("Fx")]
    public GameObject attackPointCycleFxPrefab;
    public GameObject attackPointDoingFxPrefab;
    public GameObject rangeAttackFxPrefab;
    /// <summary>
    /// Slot shared by the ready-cycle effect and the range-attack effect, so spawning either one
    /// replaces the other.
    /// </summary>
    private SpriteFx curAttackFx;
    /// <summary>
    /// Effect for the active attack; unlike curAttackFx it is never parented, so it stays where it
    /// was spawned.
    /// </summary>
    private SpriteFx curDoingAttackFx;

    /// <summary>
    /// Read by the IDLE to PHASE_1_ATTACK_READY transition; set on clients by
    /// RpcAttackReadyTrigger.
    /// </summary>
    Trigger attackReadyTrigger = new Trigger();
    Trigger attackDoingCycleEndTrigger = new Trigger();
    Trigger rangeAttackTrigger = new Trigger();

    void Start()
    {
        // Two loops out of IDLE: ready, doing cycle, cycle end, end, and back to IDLE; or range
        // attack and back. Transitions whose criteria return true can be taken at once, so only
        // the triggered steps wait on the server.
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>()
        {
            new ("IDLE", "PHASE_1_ATTACK_READY", new FSMTransitionCriteria(() => attackReadyTrigger.IsTriggered())),
            new ("PHASE_1_ATTACK_READY", "PHASE_1_ATTACK_DOING_CYCLE", new FSMTransitionCriteria(() => true), leaveTrigger: true),
            new ("PHASE_1_ATTACK_DOING_CYCLE", "PHASE_1_ATTACK_DOING_CYCLE_END", new FSMTransitionCriteria(() => attackDoingCycleEndTrigger.IsTriggered())),
            new ("PHASE_1_ATTACK_DOING_CYCLE_END", "PHASE_1_ATTACK_END", new FSMTransitionCriteria(() => true), leaveTrigger: true),
            new ("PHASE_1_ATTACK_END", "IDLE", new FSMTransitionCriteria(() => true), leaveTrigger: true),

            new ("IDLE", "PHASE_1_RANGEATTACK", new FSMTransitionCriteria(() => rangeAttackTrigger.IsTriggered())),
            new ("PHASE_1_RANGEATTACK", "IDLE", new FSMTransitionCriteria(() => true), leaveTrigger: true),
        };

        animator.SetTransition(transitions);
    }

    public void Destroy()
    {
        // Only the server may destroy a networked object; the gameObject check skips an object
        // that is already gone.
        if(isServer == false) 
            return;
        if(gameObject)
            NetworkServer.Destroy(gameObject);
    }

    public override void OnStopClient() {
        base.OnStopClient();

        // Pooled effects outlive this object unless they are returned here when the client stops.
        if (curDoingAttackFx) {
            curDoingAttackFx.Despawn();
            curDoingAttackFx = null;
        }

        if (curAttackFx) {
            curAttackFx.Despawn();
            curAttackFx = null;
        }
    }

    public void PlayAttackReadyAnimation()
    {
        if(isServer == false) 
            return;

        RpcAttackReadyTrigger();
    }

    [ClientRpc]
    public void RpcAttackReadyTrigger()
    {
        attackReadyTrigger.SetValue(true);
    }

    public void PlayAttackAnimation() {
        if(isServer == false) {
            return;
        }

        // Sets the trigger that ends the doing-cycle state, which then runs through CYCLE_END and
        // END back to IDLE.
        RpcAttackDoingCycleEndTrigger();
    }

    [ClientRpc]
    public void RpcAttackDoingCycleEndTrigger() {
        attackDoingCycleEndTrigger.SetValue(true);
    }

    public void PlayRangeAttackAnimation()
    {
        if(isServer == false) 
            return;

        RpcRangeAttackTrigger();
    }

    [ClientRpc]
    public void RpcRangeAttackTrigger()
    {
        rangeAttackTrigger.SetValue(true);
    }

    public void CreateAttackReadyFx() {
        if (isServer == false)
            return;

        RpcOnCreateAttackReadyFx();
    }

    [ClientRpc]
    public void RpcOnCreateAttackReadyFx() {
        // Despawning first keeps a repeated ready call from leaving an orphaned effect in the
        // pool.
        if (curAttackFx) {
            curAttackFx.Despawn();
            curAttackFx = null;
        }

        curAttackFx = SpriteFx.Pool.Spawn(attackPointCycleFxPrefab, transform.position + Vector3.down * 0.0001f);
        // The effect copies the facing once, at spawn time, so send SetDir before creating fx for
        // it to take effect.
        curAttackFx.Direction = topdownRigidbody.Direction;
        // Parented so the effect follows the tentacle as it moves.
        curAttackFx.SetParent(transform);
    }

    public void CreateAttackFx() {
        if (isServer == false)
            return;

        // The ready effect is removed before the doing effect is created, so the two are not meant
        // to show together.
        RpcRemoveAttackFx();
        RpcCreateAttackPointDoingFx();
    }

    [ClientRpc]
    public void RpcRemoveAttackFx() {
        if (curAttackFx) {
            curAttackFx.Despawn();
            curAttackFx = null;
        }
    }

    [ClientRpc]
    public void RpcCreateAttackPointDoingFx() {
        curDoingAttackFx = SpriteFx.Pool.Spawn(attackPointDoingFxPrefab, transform.position + Vector3.down * 0.0001f);
        curDoingAttackFx.Direction = topdownRigidbody.Direction;
    }

    [ClientRpc]
    public void RpcRemoveAttackPointDoingFx() {
        if (curDoingAttackFx) {
            curDoingAttackFx.Despawn();
            curDoingAttackFx = null;
        }
    }

    public void CreateRangeAttackFx() {
        if (isServer == false)
            return;

        RpcCreateRangeAttackFx();
    }

    [ClientRpc]
    public void RpcCreateRangeAttackFx() {
        if (curAttackFx) {
            curAttackFx.Despawn();
            curAttackFx = null;
        }

        // The range effect is optional; without a prefab the slot is simply left empty after the
        // despawn.
        if (rangeAttackFxPrefab != null) {
            curAttackFx = SpriteFx.Pool.Spawn(rangeAttackFxPrefab, transform.position + Vector3.down * 0.0001f);
            curAttackFx.Direction = topdownRigidbody.Direction;
            curAttackFx.SetParent(transform);
        }
    }

    public void SetDir(float dir) {
        if (isServer == false)
            return;

        // Only clients' rigidbodies get the direction here; fx spawned later read it.
        RpcSetDir(dir);
    }

    [ClientRpc]
    public void RpcSetDir(float dir) {
        topdownRigidbody.Direction = dir;
    }
}
