/*
 * Drives the mole chieftain's moves on the server. Each public move hands its coroutine to
 * RunMove, which refuses to start it on a client, while another move runs, or after death.
 * Otherwise RunMove wraps the move in MoveCoroutine, so IsAttackingServerside and a frozen CanMove
 * last exactly as long as the move. Swings, the windmill, the stomp, the dash and the dynamite
 * throw act on the ground. The super-jump moves first run SuperJump, which shields the unit in the
 * air and teleports it mid-flight, then act where it lands. The dramatic-death calls bypass
 * RunMove, because ReadyDramaticDie leaves IsAttackingServerside set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The mole chieftain boss (and its ally version). Each move runs on the server with
/// IsAttackingServerside set while it lasts; the AI starts no other move meanwhile. Super jumps
/// carry it across the arena: onto the drum stage (where it beats the drum and stones fall on the
/// challengers), to a spot, into drill and dynamite patterns, and onto the stage hole for its
/// death dance.
/// </summary>
public class Unit_MoleChieftain : UnitAvatar
{
    /// <summary>
    /// Synced to clients; assigned by the drum pattern and by the death jump.
    /// </summary>
    [SyncVar] public MoleDrumStage drumStage;
    public MoleDrumStage NetworkdrumStage { get => drumStage; set => drumStage = value; }

    /// <summary>
    /// Server-only busy flag, not synced. RunMove drops any move requested while it is true, and
    /// ReadyDramaticDie sets it, blocking every later move.
    /// </summary>
    public bool IsAttackingServerside { get; private set; }
    /// <summary>
    /// True from take-off to landing of every super jump; clients see it and enter the JUMP
    /// animation state.
    /// </summary>
    [SyncVar] public bool isInAir;
    [SyncVar] public bool isDancing;

    [Header("Melee")]
    public NewWeaponFireData basicAttackFireData;
    public NewWeaponFireData windmillFireData;
    /// <summary>
    /// Wind-up in seconds before each swing, stomp, dash or throw takes effect; meleeRecovery is
    /// the pause after the whole move, before the busy flag clears.
    /// </summary>
    public float meleeDelay = 0.45f;
    public float meleeRecovery = 0.45f;
    /// <summary>
    /// Number of strikes, spread evenly around a full circle and 0.2 s apart.
    /// </summary>
    public int windmillHits = 4;

    [Header("Hand Stomp & Dash")]
    public GameObject handStompBulletPrefab;
    public NewWeaponFireData dashAttackFireData;
    public float dashSpeed = 12f;
    public float dashTime = 0.4f;

    [Header("Dynamite & Drill")]
    public GameObject dynamiteBulletPrefab;
    public GameObject drillBulletPrefab;

    [Header("Super Jump")]
    public float superJumpTime = 0.8f;
    public float superJumpVelocity = 18f;
    /// <summary>
    /// Multiplied by the phase (at least 1): 3 beats in phase 2 give 6 beats, drumBeatInterval
    /// apart, about 4.8 s at 0.8 s.
    /// </summary>
    public int drumBeatsPerPhase = 3;
    public float drumBeatInterval = 0.8f;

    [Header("Die Dance")]
    public float dieDanceTime = 5f;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        // JUMP follows the synced isInAir from any state and returns to IDLE on landing; DANCE can
        // interrupt any state while isDancing.
        list.Add(new FSMTransitionMetadata("ANY", "JUMP", new FSMTransitionCriteria(() => isInAir)));
        list.Add(new FSMTransitionMetadata("JUMP", "IDLE", new FSMTransitionCriteria(() => !isInAir)));
        list.Add(new FSMTransitionMetadata("ANY", "DANCE", new FSMTransitionCriteria(() => isDancing)));
        return list;
    }

    private void RunMove(IEnumerator body)
    {
        // Calls made while busy are dropped, not queued.
        if (!isServer || IsAttackingServerside || IsDead)
        {
            return;
        }
        StartCoroutine(MoveCoroutine(body));
    }

    private IEnumerator MoveCoroutine(IEnumerator body)
    {
        IsAttackingServerside = true;
        // Movement is frozen and current motion stopped before the body runs. Both flags are
        // restored only if the coroutine completes, so StopAllCoroutines mid-move leaves them as
        // they are.
        CanMove = false;
        Stop();
        // Yielding the enumerator runs the move as a nested coroutine and resumes here only after
        // it finishes.
        yield return body;
        CanMove = true;
        IsAttackingServerside = false;
    }

    private IEnumerator Swing(NewWeaponFireData fireData, float damageMultiplier)
    {
        // Aim is captured before the wind-up, so a target that moves during meleeDelay can step
        // out of the swing.
        Vector2 aimed = CurrentLookingPosition;
        yield return new WaitForSeconds(meleeDelay);
        // Checked after the wait, because the unit can die during the wind-up.
        if (fireData && !IsDead)
        {
            fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * damageMultiplier, "BasicAttack", false, this,
                transform.position, aimed, TopdownActor.size.y * 0.5f);
        }
    }

    /// <summary>
    /// Damage is the standard damage times the multiplier. The stomp, drill and rain pass one point
    /// as both from and to, spawning the bullet at that spot; the dynamite throw starts it at the
    /// body and aims it at the captured point.
    /// </summary>
    private void SpawnBullet(GameObject prefab, Vector3 from, Vector3 to, float damageMultiplier = 1f)
    {
        if (!prefab || IsDead)
        {
            return;
        }
        Bullet.Pool.Spawn(prefab, from, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * damageMultiplier,
            10, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, from, to);
    }

    #region Ground moves
    public void BasicAttack()
    {
        RunMove(BasicAttackCoroutine(1));
    }

    public void BasicAttack_Double()
    {
        RunMove(BasicAttackCoroutine(2));
    }

    /// <summary>
    /// The swings run back to back, each with its own wind-up, and one recovery follows. A double
    /// attack takes 2 × 0.45 + 0.45 = 1.35 s at the defaults.
    /// </summary>
    private IEnumerator BasicAttackCoroutine(int count)
    {
        for (int i = 0; i < count; i++)
        {
            yield return Swing(basicAttackFireData, 1f);
        }
        yield return new WaitForSeconds(meleeRecovery);
    }

    /// <summary>
    /// Spins with its arms out, hitting all around several times.
    /// </summary>
    public void Windmill()
    {
        RunMove(WindmillCoroutine());
    }

    private IEnumerator WindmillCoroutine()
    {
        yield return new WaitForSeconds(meleeDelay);
        for (int i = 0; i < windmillHits && !IsDead; i++)
        {
            if (windmillFireData)
            {
                // The angle steps through the circle: with 4 hits, 0, 90, 180 and 270 degrees.
                // Each strike deals 0.6× damage toward a point one unit out in that direction.
                Vector2 around = BratavexUtility.GetVector2FromAngle(360f * i / Mathf.Max(1, windmillHits));
                windmillFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * 0.6f, "BasicAttack", false, this,
                    transform.position, (Vector2)transform.position + around, TopdownActor.size.y * 0.5f);
            }
            yield return new WaitForSeconds(0.2f);
        }
        yield return new WaitForSeconds(meleeRecovery);
    }

    public void HandStomp(UnitAvatar target)
    {
        RunMove(HandStompCoroutine(target));
    }

    private IEnumerator HandStompCoroutine(UnitAvatar target)
    {
        // The spot is fixed when the move starts, or is the looking position if there is no
        // target. The stomp lands there after meleeDelay at 1.2× damage, wherever the target has
        // gone.
        Vector3 position = target ? target.transform.position : (Vector3)CurrentLookingPosition;
        yield return new WaitForSeconds(meleeDelay);
        SpawnBullet(handStompBulletPrefab, position, position, 1.2f);
        yield return new WaitForSeconds(meleeRecovery);
    }

    /// <summary>
    /// Charges toward where it looks count times, hitting at the end of each charge.
    /// </summary>
    public void DashAttack(int count)
    {
        RunMove(DashAttackCoroutine(count));
    }

    private IEnumerator DashAttackCoroutine(int count)
    {
        for (int i = 0; i < count && !IsDead; i++)
        {
            // The direction is re-read for each dash from the current looking position, so
            // successive dashes can turn.
            Vector2 direction = (CurrentLookingPosition - (Vector2)transform.position).normalized;
            yield return new WaitForSeconds(meleeDelay);
            float elapsed = 0f;
            while (elapsed < dashTime && !IsDead)
            {
                // Moves by speed × frame time each frame until dashTime has passed: 12 × 0.4 gives
                // about 4.8 units per dash. The hit follows at the end, one unit ahead.
                ReqSetPosition(transform.position + (Vector3)(direction * dashSpeed * Time.deltaTime), false);
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (dashAttackFireData && !IsDead)
            {
                dashAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                    transform.position, (Vector2)transform.position + direction, TopdownActor.size.y * 0.5f);
            }
        }
        yield return new WaitForSeconds(meleeRecovery);
    }

    public void ThrowDynamite()
    {
        RunMove(ThrowDynamiteCoroutine());
    }

    private IEnumerator ThrowDynamiteCoroutine()
    {
        // The throw point is captured before the wind-up; the dynamite starts at the body and
        // travels toward it.
        Vector2 aimed = CurrentLookingPosition;
        yield return new WaitForSeconds(meleeDelay);
        SpawnBullet(dynamiteBulletPrefab, transform.position, aimed);
        yield return new WaitForSeconds(meleeRecovery);
    }
    #endregion

    #region Super jumps
    private IEnumerator SuperJump(Vector3 destination)
    {
        isInAir = true;
        // canBeTarget is a counter, so this decrement pairs with the increment at landing.
        // isInAir, this decrement and the invulnerability are each undone at landing, or by
        // ReadyDramaticDie if the jump is cut short.
        NetworkcanBeTarget--;
        StartInvulnerable();
        if (TopdownRigidbody)
        {
            TopdownRigidbody.SetGravityVelocity(superJumpVelocity);
        }
        yield return new WaitForSeconds(superJumpTime * 0.5f);
        // Teleports at the halfway mark while airborne; the remaining half passes at the new spot
        // before landing.
        ReqSetPosition(destination, true);
        yield return new WaitForSeconds(superJumpTime * 0.5f);
        StopInvulnerable();
        NetworkcanBeTarget++;
        isInAir = false;
    }

    public void SuperJump_Move(Vector3 position)
    {
        RunMove(SuperJump(position));
    }

    /// <summary>
    /// Leaps onto the drum stage and beats the drum drumBeatsPerPhase times per phase; every beat
    /// brings a stone down on each challenger.
    /// </summary>
    public void SuperJump_DrumPattern(int phase, MoleDrumStage stage, Vector2 stageBottomLeft, Vector2 stageTopRight)
    {
        RunMove(DrumPatternCoroutine(phase, stage, stageBottomLeft, stageTopRight));
    }

    private IEnumerator DrumPatternCoroutine(int phase, MoleDrumStage stage, Vector2 stageBottomLeft, Vector2 stageTopRight)
    {
        // Assigned before the jump, so the stage is already set while the chieftain is airborne.
        NetworkdrumStage = stage;
        // Lands at the centre of the stage rectangle: corners (0,0) and (4,2) give (2,1).
        yield return SuperJump((stageBottomLeft + stageTopRight) * 0.5f);
        for (int i = 0; i < drumBeatsPerPhase * Mathf.Max(1, phase) && !IsDead; i++)
        {
            // Each beat walks every server connection and hits the stage once per living player
            // avatar, at that player's current position, for 0.6× damage. Connections without a
            // player object are skipped.
            foreach (var conn in NetworkServer.connections.Values)
            {
                if (stage && conn.identity && conn.identity.TryGetComponent<PlayerAvatar>(out var player) && !player.IsDead)
                {
                    stage.Hit(RequestStandardDamage() * 0.6f, this, player.transform.position, player.transform.position);
                }
            }
            yield return new WaitForSeconds(drumBeatInterval);
        }
    }

    /// <summary>
    /// Leaps into the drill zone and drills drillCount times across it toward the target's side,
    /// each drill spawnDelay apart and scattered by moveVariance of the zone.
    /// </summary>
    public void SuperJump_Drill(UnitAvatar target, Vector2 zoneBottomLeft, Vector2 zoneTopRight, int drillCount, int direction, float spawnDelay, float moveVariance)
    {
        RunMove(DrillCoroutine(target, zoneBottomLeft, zoneTopRight, drillCount, direction, spawnDelay, moveVariance));
    }

    private IEnumerator DrillCoroutine(UnitAvatar target, Vector2 zoneBottomLeft, Vector2 zoneTopRight, int drillCount, int direction, float spawnDelay, float moveVariance)
    {
        Vector2 size = zoneTopRight - zoneBottomLeft;
        // The drill line starts on the zone's left edge for a positive direction and on the right
        // edge otherwise; the jump lands there at mid-height.
        float startX = direction > 0 ? zoneBottomLeft.x : zoneTopRight.x;
        yield return SuperJump(new Vector3(startX, (zoneBottomLeft.y + zoneTopRight.y) * 0.5f));
        for (int i = 0; i < drillCount && !IsDead; i++)
        {
            // t spreads the drills evenly from edge to edge. Five drills over x 0..10 going right
            // give x 0, 2.5, 5, 7.5 and 10; a single drill sits at the centre.
            float t = drillCount > 1 ? (float)i / (drillCount - 1) : 0.5f;
            float x = direction > 0 ? Mathf.Lerp(zoneBottomLeft.x, zoneTopRight.x, t) : Mathf.Lerp(zoneTopRight.x, zoneBottomLeft.x, t);
            // Each drill follows the target's current y, or mid-height if there is no target.
            float y = target ? target.transform.position.y : (zoneBottomLeft.y + zoneTopRight.y) * 0.5f;
            // Offsets are random fractions of the zone size: moveVariance 0.1 on a 10-wide zone
            // shifts x by up to ±1. Only y is clamped back into the zone.
            var position = new Vector3(x + UnityEngine.Random.Range(-moveVariance, moveVariance) * size.x,
                Mathf.Clamp(y + UnityEngine.Random.Range(-moveVariance, moveVariance) * size.y, zoneBottomLeft.y, zoneTopRight.y));
            SpawnBullet(drillBulletPrefab, position, position);
            yield return new WaitForSeconds(spawnDelay);
        }
    }

    /// <summary>
    /// Leaps up and rains count dynamites on random spots of the zone, interval apart.
    /// </summary>
    public void SuperJump_Dynamite(Vector2 zoneBottomLeft, Vector2 zoneTopRight, float interval, int count)
    {
        RunMove(DynamiteRainCoroutine(zoneBottomLeft, zoneTopRight, interval, count));
    }

    private IEnumerator DynamiteRainCoroutine(Vector2 zoneBottomLeft, Vector2 zoneTopRight, float interval, int count)
    {
        // Jumps in place. The rain starts only after landing: count drops, interval apart, at
        // uniformly random points of the zone.
        yield return SuperJump(transform.position);
        for (int i = 0; i < count && !IsDead; i++)
        {
            var position = new Vector3(UnityEngine.Random.Range(zoneBottomLeft.x, zoneTopRight.x), UnityEngine.Random.Range(zoneBottomLeft.y, zoneTopRight.y));
            SpawnBullet(dynamiteBulletPrefab, position, position);
            yield return new WaitForSeconds(interval);
        }
    }
    #endregion

    #region Dramatic death
    /// <summary>
    /// Drops whatever it was doing; a jump cut short gives back what it took.
    /// </summary>
    [Server]
    public void ReadyDramaticDie()
    {
        // StopAllCoroutines also cuts a running MoveCoroutine and SuperJump and skips their
        // clean-up. This method therefore gives back what an interrupted jump took and leaves the
        // busy flag set, so RunMove starts nothing more.
        StopAllCoroutines();
        IsAttackingServerside = true;
        if (isInAir)
        {
            StopInvulnerable();
            NetworkcanBeTarget++;
        }
        isInAir = false;
        CanMove = false;
        Stop();
    }

    [Server]
    public void SuperJump_DramaticDie(MoleDrumStage stage)
    {
        if (!stage)
        {
            return;
        }
        NetworkdrumStage = stage;
        // Started directly because RunMove would refuse while the busy flag is set. It lands on
        // the stage hole, or on the stage itself if there is no hole.
        StartCoroutine(SuperJump(stage.hole ? stage.hole.transform.position : stage.transform.position));
    }

    /// <summary>
    /// Dances for dieDanceTime, then calls onEnd.
    /// </summary>
    [Server]
    public void DieDance(Action onEnd)
    {
        // Also started directly; onEnd may be null.
        StartCoroutine(DieDanceCoroutine(onEnd));
    }

    private IEnumerator DieDanceCoroutine(Action onEnd)
    {
        isDancing = true;
        yield return new WaitForSeconds(dieDanceTime);
        isDancing = false;
        onEnd?.Invoke();
    }
    #endregion
}
