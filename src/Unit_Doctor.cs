/*
 * Runs a healer unit that turns a shoulder toward its look position every frame and performs an
 * area heal. On the server, StartHeal locks movement and sends the aim angle to every client,
 * where a trigger moves the animation state machine into HEAL. BeginHealAnimation,
 * StartFireHealAnimation and EndHealAnimation then move attackPhase through Ready, Fire and None.
 * During the fire step the server circle-casts around the shoulder's swing point, heals allied
 * living units found through their hitboxes, and broadcasts a success effect for each one.
 * isAttackingServer blocks overlapping heals until EndHealAnimation or CancelCurrentAction clears
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Febucci.UI;
using FMODUnity;
using Mirror;
using Random = UnityEngine.Random;

public class Unit_Doctor : UnitAvatar
{
    public WeaponShoulder shoulder;

    [Header("Heal")]
    public GameObject healFxPrefab;
    public GameObject healSuccessFxPrefab;
    public StudioEventEmitter healSound;
    public StudioEventEmitter healSuccessSound;

    public float healRange = 0.7f;
    public float healAmount = 400;
    public bool isIgnoreLeader;
    public bool isIgnoreOtherDoctor;

    /// <summary>
    /// Fixed buffer for CircleCastNonAlloc: one cast records at most 20 hits, so no more than 20
    /// units are healed per fire.
    /// </summary>
    private RaycastHit2D[] cachedHits = new RaycastHit2D[20];
    /// <summary>
    /// Set on each client by RpcSetHealAnimation and used to rotate the heal effect when
    /// StartFireHealAnimation spawns it.
    /// </summary>
    private float healAngle = 0;
    private Trigger healAnimationTrigger = new();
    /// <summary>
    /// Set only by StartHeal on the server; while true, further StartHeal calls return at once.
    /// </summary>
    private bool isAttackingServer;

    protected bool isHealReady = false;

    protected override void Awake() {
        base.Awake();
        if (shoulder) {
            shoulder.SetPosition(shoulder.transform.localPosition);
        }
    }

    protected override void Update() {
        base.Update();
        if (shoulder) {
            float dest = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, dest);
            
            // The shoulder is aimed as behind the body when the look position is level with or
            // above the unit on y.
            bool isBehind = transform.position.y <= CurrentLookingPosition.y;
            shoulder.Aim(isBehind);
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition() {
        var result = base.SetAnimationTransition();
        
        result.Add(new FSMTransitionMetadata("IDLE", "MOVE",
            new FSMTransitionCriteria(() => IsAvailableMoveByInput), false)
        );

        result.Add(new FSMTransitionMetadata("MOVE", "IDLE",
            new FSMTransitionCriteria(() => !IsAvailableMoveByInput), false)
        );
        
        result.Add(new FSMTransitionMetadata("MOVE", "HEAL",
            new FSMTransitionCriteria(healAnimationTrigger.IsTriggered), false)
        );
        result.Add(new FSMTransitionMetadata("IDLE", "HEAL",
            new FSMTransitionCriteria(healAnimationTrigger.IsTriggered), false)
        );

        result.Add(new FSMTransitionMetadata("HEAL", "IDLE",
            new FSMTransitionCriteria(() => true), true)
        );

        return result;
    }

    /// <summary>
    /// Clients also end the heal on cancel, which resets isHealReady and attackPhase; the movement
    /// branch inside EndHealAnimation runs only where isServer is true.
    /// </summary>
    protected override void OnRpcCancelCurrentAction() {
        base.OnRpcCancelCurrentAction();
        EndHealAnimation();
    }

    public override void CancelCurrentAction() {
        base.CancelCurrentAction();
        // Restores movement only if a heal was running, undoing the zero steering and CanMove lock
        // from StartHeal.
        if (isAttackingServer) { 
            isAttackingServer = false;
            CanMove = true;
            steeringSpeed = 1;
        }
    }

    public virtual void StartHeal() {
        if (isAttackingServer) {
            return;
        }
        isAttackingServer = true;
        CanMove = false;
        steeringSpeed = 0;
        
        // The factor 3 does not change the angle; for example, looking 2 units straight up gives
        // dir (0, 3), and only its direction reaches the RPC.
        Vector2 dir = (CurrentLookingPosition - (Vector2)transform.position).normalized * 3f; 

        RpcSetHealAnimation(
            BratavexUtility.GetAngleFromVector(dir)
        );
    }

    [ClientRpc]
    void RpcSetHealAnimation(float a) {
        healAngle = a;
        healAnimationTrigger.SetValue(true);
    }

    public void BeginHealAnimation() {
        isHealReady = true;
        attackPhase = EMonsterAttackPhase.Ready;
    }

    public void EndHealAnimation() {
        // This method also runs on clients through the cancel RPC, but isAttackingServer is only
        // ever set on the server, so only the server restores movement here.
        if (isServer && isAttackingServer) {
            isAttackingServer = false;
            CanMove = true;
            steeringSpeed = 1;
        }
        
        isHealReady = false;
        attackPhase = EMonsterAttackPhase.None;
    }

    public void StartFireHealAnimation() {
        Vector3 healOrigin = shoulder.swingPoint.position;
        SpriteFx.Pool.Spawn(healFxPrefab, healOrigin, null).SetRotation(new Vector3(0, 0, healAngle));
        if (healSound) {
            healSound.Play();
        }

        attackPhase = EMonsterAttackPhase.Fire;
        if (isServer) {
            // A zero-distance cast along Vector2.zero acts as an overlap test of radius healRange
            // (0.7 by default) around the swing point.
            int size = Physics2D.CircleCastNonAlloc(healOrigin, healRange, Vector2.zero, cachedHits, 0,
                CombatManager.Topdown1FLayerMask);
            for (int i = 0; i < size; i++) {
                if (cachedHits[i].transform == null) {
                    continue;}
                Hitbox hitbox = cachedHits[i].transform.GetComponent<Hitbox>();
                // Objects hit without a Hitbox component give a null behaviour and are skipped.
                CombatBehaviour behaviour = hitbox != null ? hitbox.GetCombatBehaviour(0) : null;
                // The doctor never heals itself; other doctors are skipped when
                // isIgnoreOtherDoctor is set.
                if (behaviour && behaviour != this) {
                    if (behaviour is UnitAvatar unit) {
                        if (isIgnoreOtherDoctor && unit is Unit_Doctor) {
                            continue;
                        }

                        // With isIgnoreLeader set, the unit stored as NetworkLeader is skipped,
                        // but only when a leader exists.
                        if (isIgnoreLeader && NetworkLeader
                            && unit == NetworkLeader) {
                            continue;
                        }

                        // Only living units of the doctor's own faction reach the heal.
                        if (unit.IsDead || faction != unit.faction) {
                            continue;
                        }

                        unit.Heal(healAmount, false);
                        // One success RPC is sent for each healed unit, at that unit's position.
                        RpcHealSuccess(unit.transform.position);
                    }
                }
            }
        }

    }

    [ClientRpc]
    void RpcHealSuccess(Vector3 pos) {
        SpriteFx.Pool.Spawn(healSuccessFxPrefab, pos, null);
        if (healSuccessSound) {
            healSuccessSound.Play();
        }
    }
}
