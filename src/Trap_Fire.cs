/*
 * Floor fire trap that starts when a grounded, living unit avatar enters its burn box. It then
 * plays a grid of flame particles and repeatedly damages grounded avatars inside the box. The
 * server-side Update runs a three-stage cycle driven by isActive, isBrunActive and isAttackActive:
 * sense, wait on attackDelayTimer, then burn. Stage changes go out through two ClientRpc methods,
 * and the ActivateBurn coroutine sets and clears the later flags on a fixed timeline. isActive and
 * isAvailable also feed the animator transitions registered in Start, and OnDisable resets the
 * whole cycle.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;
using Mirror;
using UnityEngine;

public class Trap_Fire : NetworkBehaviour, ITrap
{
    [SyncVar]
    public bool isAvailable;

    [Header("Spike")]
    public Animator2D_Basic animator;

    /// <summary>
    /// Start fills this with one particle system per grid cell, and ActivateBurn and OnDisable play
    /// and stop every entry.
    /// </summary>
    public List<ParticleSystem> burnFxList = new List<ParticleSystem>();
    public ParticleSystem burnFxPrefab;

    /// <summary>
    /// Number of flame cells across and up the burn box. With 6 by 6 cells and a 1.875 by 1.75 box,
    /// each cell is 0.3125 by about 0.29 units.
    /// </summary>
    public Vector2Int burnFxCount = new Vector2Int(6, 6);
    public Vector2 burnOffset = new Vector2(0.0f, 0.1f);
    public Vector2 burnSize = new Vector2(1.875f, 1.75f);

    public float trapActiveTime = 1.0f;
    public float damage = 30.0f;
    public int staggeringLevel = 2;
    public int externalForcePower = 2;

    public StudioEventEmitter activeSoundEvent;
    public StudioEventEmitter fireSoundLoopEvent;
    public EventReference attackSucceededSoundEvent;

    private bool isActive;
    private bool isBrunActive;
    private bool isAttackActive;

    public Timer trapCheckTimer = new Timer(0.2f);
    public Timer attackCheckTimer = new Timer(0.5f);
    public Timer attackDelayTimer = new Timer(0.6f);

    /// <summary>
    /// Scratch buffer for both spatial-hash casts, and its length caps how many bodies one sample
    /// can return.
    /// </summary>
    TopdownRigidbody[] hits = new TopdownRigidbody[10];

    public void SetAvailable(bool active)
    {
        isAvailable = active;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position + (Vector3)burnOffset, new Vector3(burnSize.x, burnSize.y, 1.0f));

        // Previews the same cell centres where Start spawns the flames.
        var belayX = burnSize.x / burnFxCount.x;
        var belayY = burnSize.y / burnFxCount.y;
        for (int x = 0; x < burnFxCount.x; x++)
        {
            for (int y = 0; y < burnFxCount.y; y++)
            {
                Gizmos.DrawWireSphere(transform.position - (Vector3)burnSize * 0.5f + new Vector3(belayX, belayY) * 0.5f + (Vector3)burnOffset + new Vector3(belayX * x, belayY * y), 0.1f);
            }
        }
    }

    void OnDisable()
    {
        // Stopping coroutines cuts ActivateBurn off mid-timeline. The flags are cleared below so
        // that a re-enabled trap starts again from sensing rather than from the interrupted stage.
        StopAllCoroutines();
        for (int i = 0; i < burnFxList.Count; i++)
        {
            burnFxList[i].Stop();
        }
        isAttackActive = false;
        isBrunActive = false;
        isActive = false;
    }

    void Start()
    {
        var transitions = new List<FSMTransitionMetadata>();
        transitions.Add(new FSMTransitionMetadata("IDLE", "ACTIVE", new FSMTransitionCriteria(() =>
            {
                return isActive;
            })));
        // ACTIVE returns to IDLE once ActivateBurn finally clears isActive. The DISABLE pair
        // connects only to IDLE, so an unavailable trap is shown only after the trap has returned
        // to IDLE.
        transitions.Add(new FSMTransitionMetadata("ACTIVE", "IDLE", new FSMTransitionCriteria(() =>
            {
                return !isActive;
            }), true));
        transitions.Add(new FSMTransitionMetadata("IDLE", "DISABLE", new FSMTransitionCriteria(() =>
            {
                return !isAvailable;
            })));
        transitions.Add(new FSMTransitionMetadata("DISABLE", "IDLE", new FSMTransitionCriteria(() =>
            {
                return isAvailable;
            })));
        animator.SetTransition(transitions);

        var belayX = burnSize.x / burnFxCount.x;
        var belayY = burnSize.y / burnFxCount.y;
        for (int x = 0; x < burnFxCount.x; x++)
        {
            for (int y = 0; y < burnFxCount.y; y++)
            {
                // Starting from the box's lower-left corner plus half a cell puts the first flame
                // at the centre of cell (0, 0). With the defaults, its x offset is -0.9375 +
                // 0.15625 = -0.78125 before burnOffset is added.
                var pos = transform.position - (Vector3)burnSize * 0.5f + new Vector3(belayX, belayY) * 0.5f;
                // The flames are parented to the trap, so they move and are destroyed along with
                // it.
                var ps = Instantiate(burnFxPrefab, pos + new Vector3(belayX * x, belayY * y) + (Vector3)burnOffset, Quaternion.identity, transform);
                burnFxList.Add(ps);
            }
        }
    }

    /// <summary>
    /// ServerCallback makes Mirror skip this method on clients, so sensing and damage run only on
    /// the server or host.
    /// </summary>
    [ServerCallback]
    public void Update()
    {
        if (!isAvailable)
            return;

        // Peace mode stops sensing and damage checks, but a burn coroutine that has already
        // started still runs its timeline.
        if (CombatManager.Instance.PeaceMode)
            return;

        if (!isActive)
        {
            if (trapCheckTimer.Update(Time.deltaTime))
            {
                int count = TopdownSpatialHash.BoxCastNonAlloc(transform.position + (Vector3)burnOffset, burnSize, hits);
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Bodies that are not grounded are skipped, and dead avatars are skipped
                        // below.
                        if (hits[i].IsGrounded == false)
                            continue;

                        var unitAvatar = hits[i].gameObject.GetComponent<UnitAvatar>();
                        if (unitAvatar && unitAvatar.IsDead == false)
                        {
                            // One qualifying avatar is enough, and the break stops a single sample
                            // from sending several RPCs.
                            RpcActive();
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            if (!isBrunActive)
            {
                // attackDelayTimer sets the gap between the trap triggering and the flames
                // starting.
                if (attackDelayTimer.Update(Time.deltaTime))
                {
                    RpcStartBurnCoroutine();
                }
            }
            else
            {
                if (isAttackActive)
                {
                    // While the burn window is open, bodies in the box are checked once per
                    // attackCheckTimer tick rather than every frame, and that tick sets the damage
                    // rate.
                    if (attackCheckTimer.Update(Time.deltaTime))
                    {
                        int count = TopdownSpatialHash.BoxCastNonAlloc(transform.position + (Vector3)burnOffset, burnSize, hits);
                        for (int i = 0; i < count; i++)
                        {
                            var attackBehaviour = hits[i].transform.GetComponent<CombatBehaviour>();
                            if (attackBehaviour)
                            {
                                var dir = (hits[i].transform.position - transform.position).normalized;

                                // Only grounded UnitAvatar targets are affected; other
                                // CombatBehaviours found in the box take no damage.
                                if (attackBehaviour is UnitAvatar unitAvatar && hits[i].IsGrounded)
                                {
                                    if (!unitAvatar.IsDead)
                                    {
                                        float dmg = damage;
                                        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("TRAPDAMAGE", out var hardModeVal))
                                        {
                                            // TRAPDAMAGE adds a percentage, so the default 30
                                            // damage with a value of 100 becomes 60.
                                            dmg += dmg * (hardModeVal / 100f);
                                        }

                                        unitAvatar.ApplyDamage(DamageInstance.GetDamage(null, null, unitAvatar.transform.position, 0xFFFFFFFFL, dmg, EDamageType.Projectile, EDamageFromType.Trap, Vector2.zero, 0, 0));
                                    }
                                    else
                                    {
                                        // Dead avatars still lying in the flames are pushed
                                        // outward from the trap centre at strength 2 and given a
                                        // gravity velocity of 5.
                                        unitAvatar.TopdownRigidbody.SetExternalForce(((unitAvatar.transform.position - transform.position).normalized * 2.0f), false);
                                        unitAvatar.TopdownRigidbody.SetGravityVelocity(5.0f);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    [ClientRpc]
    private void RpcActive()
    {
        isActive = true;

        if (activeSoundEvent)
            activeSoundEvent.Play();
    }

    [ClientRpc]
    private void RpcStartBurnCoroutine()
    {
        StartCoroutine(ActivateBurn());
    }

    /// <summary>
    /// Burn timeline, started wherever RpcStartBurnCoroutine runs. The flames start, attacks are
    /// enabled 0.3 seconds later for trapActiveTime, and then the flames stop. After another 0.4
    /// seconds isActive clears so sensing can resume. With the default trapActiveTime of 1.0, the
    /// whole burn lasts 1.7 seconds.
    /// </summary>
    private IEnumerator ActivateBurn()
    {
        isBrunActive = true;
        foreach (var ps in burnFxList)
            ps.Play();

        yield return new WaitForSeconds(0.3f);

        isAttackActive = true;
        attackCheckTimer.Ratio = 1.0f;
        yield return new WaitForSeconds(trapActiveTime);

        foreach (var ps in burnFxList)
            ps.Stop();

        isAttackActive = false;
        isBrunActive = false;

        yield return new WaitForSeconds(0.4f);
        // isActive clears last, after the flames have stopped, which also sends the animator from
        // ACTIVE back to IDLE.
        isActive = false;
    }
}
