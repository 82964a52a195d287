/*
 * Runs a floor spike trap that arms when a grounded player avatar steps onto its box and then hits
 * everything grounded on it. The server's Update polls the box; RpcActive and
 * RpcStartPikeCoroutine set isActive and start ActivateSpike. The coroutine's timed steps drive
 * the spike animators and open and close the damage window that Update checks. Each target is hit
 * at most once per activation through sharedTarget, which the coroutine and OnDisable clear. The
 * animators follow isActive, isAvailable and the per-spike triggers set up in Start.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Trap_Spike : NetworkBehaviour, ITrap
{
    /// <summary>
    /// One animator per spike; Start pairs each one with its own Trigger at the same index.
    /// </summary>
    public List<Animator2D_SpriteRenderer> spikeAnimators = new List<Animator2D_SpriteRenderer>();
    List<Trigger> spikeTriggers = new List<Trigger>();
    public Vector2 spikeOffset = new Vector2(0.0f, 0.1f);
    /// <summary>
    /// Width and height of the box cast, centred at the trap position plus spikeOffset.
    /// </summary>
    public Vector2 spikeSize = new Vector2(1.875f, 1.75f);

    [Header("Spike")]
    public Animator2D_Basic animator;
    public float trapDelayTime = 1.0f;
    [SyncVar]
    public bool isAvailable = false;

    public float damage = 30;
    public int staggeringLevel = 2;
    public int externalForcePower = 2;
    /// <summary>
    /// Poll interval for detecting a player while idle.
    /// </summary>
    public Timer trapCheckTimer = new Timer(0.2f);
    /// <summary>
    /// Interval between damage checks while the spikes are out.
    /// </summary>
    public Timer spikeAttackCheckTimer = new Timer(0.2f);
    /// <summary>
    /// Wait between arming and starting the spike sequence.
    /// </summary>
    public Timer spikeActiveDelayTimer = new Timer(0.6f);

    public FMODUnity.StudioEventEmitter activeSoundEvent;
    public FMODUnity.EventReference attackSucceededSoundEvent;

    /// <summary>
    /// Buffer for box casts; bodies beyond the 10th are not checked.
    /// </summary>
    private TopdownRigidbody[] rigidbodies = new TopdownRigidbody[10];
    /// <summary>
    /// Targets already damaged in the current activation.
    /// </summary>
    List<CombatBehaviour> sharedTarget = new List<CombatBehaviour>();

    /// <summary>
    /// Set in RpcActive and cleared at the end of ActivateSpike; while it is true, Update skips
    /// player detection.
    /// </summary>
    private bool isActive = false;
    /// <summary>
    /// True from the start of the coroutine until the damage window closes; it moves the spikes to
    /// READY and back.
    /// </summary>
    private bool isSpikeActive = false;
    /// <summary>
    /// The damage window, opened 0.4 s into the coroutine.
    /// </summary>
    private bool isSpikeAttack = false;

    public void SetAvailable(bool active)
    {
        isAvailable = active;
    }

    // Unity 에디터 기즈모 그리기
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position + (Vector3)spikeOffset, new Vector3(spikeSize.x, spikeSize.y, 1));
    }

    private void OnDisable()
    {
        // Stopping the coroutine part-way would leave flags set, so every flag, the hit list and
        // each trigger is reset here, and a re-enabled trap starts idle.
        StopAllCoroutines();

        isSpikeActive = false;
        isSpikeAttack = false;
        sharedTarget.Clear();

        for (int j = 0; j < spikeTriggers.Count; ++j)
        {
            spikeTriggers[j].SetValue(false);
        }

        isActive = false;
    }

    private void Start()
    {
        // The main animator goes ACTIVE while armed, and it can reach DISABLE only from IDLE when
        // the trap is turned off.
        var animators = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "ACTIVE", new FSMTransitionCriteria(() => { return isActive; }), false),
            new FSMTransitionMetadata("ACTIVE", "IDLE", new FSMTransitionCriteria(() => { return !isActive; }), true),
            new FSMTransitionMetadata("IDLE", "DISABLE", new FSMTransitionCriteria(() => { return !isAvailable; }), false),
            new FSMTransitionMetadata("DISABLE", "IDLE", new FSMTransitionCriteria(() => { return isAvailable; }), true),
        };

        animator.SetTransition(animators);

        for(int i = 0; i < spikeAnimators.Count; ++i)
        {
            var pairAnimator = spikeAnimators[i];

            // The trigger is declared inside the loop, so each closure below captures its own
            // spike's trigger.
            var trigger = new Trigger();
            spikeTriggers.Add(trigger);

            // Each spike waits in READY while armed, pops to ACTIVE when its trigger fires, and
            // passes through INACTIVATE back to IDLE when isSpikeActive clears.
            var spikeTransitions = new List<FSMTransitionMetadata>
            {
                new FSMTransitionMetadata("IDLE", "READY", new FSMTransitionCriteria(() => { return isSpikeActive; }), false),
                new FSMTransitionMetadata("READY", "IDLE", new FSMTransitionCriteria(() => { return !isSpikeActive; }), false),
                new FSMTransitionMetadata("READY", "ACTIVE", new FSMTransitionCriteria(() => { return trigger.IsTriggered(); }), false),
                new FSMTransitionMetadata("ACTIVE", "INACTIVATE", new FSMTransitionCriteria(() => { return !isSpikeActive; }), true),
                new FSMTransitionMetadata("INACTIVATE", "IDLE", new FSMTransitionCriteria(() => { return true; }), true),
            };

            pairAnimator.SetTransition(spikeTransitions);
        }
    }

    [ServerCallback]
    public void Update()
    {
        // Returns when no server is running.
        if(NetworkServer.active == false)
        {
            return;
        }

        // Off or peace mode pauses the timers and damage checks; an ActivateSpike coroutine
        // already running is not stopped by this.
        if (isAvailable == false || CombatManager.Instance.PeaceMode == true)
        {
            return;
        }

        if (isActive)
        {
            if(isSpikeActive == false)
            {
                // While armed but before the spikes are up, the delay timer gates the RPC that
                // starts the sequence.
                if (spikeActiveDelayTimer.Update(Time.deltaTime))
                {
                    RpcStartPikeCoroutine();
                }
            }
            else
            {
                if(isSpikeAttack)
                {
                    if(spikeAttackCheckTimer.Update(Time.deltaTime))
                    {
                        int count = TopdownSpatialHash.BoxCastNonAlloc(transform.position + (Vector3)spikeOffset, spikeSize, rigidbodies);

                        for (int i = 0; i < count; ++i)
                        {
                            var rigidbody = rigidbodies[i];

                            if (rigidbody)
                            {
                                var combatBehaviour = rigidbody.GetComponent<CombatBehaviour>();

                                // Only grounded bodies with a CombatBehaviour that have not been
                                // hit this activation take damage, so a target standing on the
                                // spikes for the whole window is hit once.
                                if (combatBehaviour && rigidbody.IsGrounded && sharedTarget.Contains(combatBehaviour) == false)
                                {
                                    sharedTarget.Add(combatBehaviour);

                                    float finalDamage = damage;
                                    // TRAPDAMAGE adds a percentage: 30 damage with value 20 gives
                                    // 36.
                                    if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("TRAPDAMAGE", out int value))
                                    {
                                        finalDamage += finalDamage * ((float)value / 100.0f);
                                    }

                                    var damageInstance = DamageInstance.GetDamage(null, null, rigidbody.transform.position, 0xffffffff, finalDamage, EDamageType.Slice, EDamageFromType.Trap, Vector2.zero, staggeringLevel, externalForcePower);
                                    var characterHittedResult = combatBehaviour.ApplyDamage(damageInstance);

                                    if (characterHittedResult == ECharacterHittedResult.Hitted)
                                    {
                                        RpcCreateAttackSound(combatBehaviour);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            if (trapCheckTimer.Update(Time.deltaTime))
            {
                int count = TopdownSpatialHash.BoxCastNonAlloc(transform.position + (Vector3)spikeOffset, spikeSize, rigidbodies);

                if (count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        var rigidbody = rigidbodies[i];

                        // Only a grounded body that carries a UnitAvatar arms the trap; other
                        // bodies on the box do not, and the first match ends the scan.
                        if (rigidbody && rigidbody.IsGrounded && rigidbody.GetComponent<UnitAvatar>())
                        {
                            RpcActive();
                            return;
                        }
                    }
                }
            }
        }
    }

    // RPC

    [ClientRpc]
    private void RpcActive()
    {
        isActive = true;

        if (activeSoundEvent)
            activeSoundEvent.Play();
    }

    [ClientRpc]
    private void RpcStartPikeCoroutine()
    {
        StartCoroutine(ActivateSpike());
    }

    // RPC 코루틴
    IEnumerator ActivateSpike()
    {
        // Timeline from here: the spikes go READY; at 0.4 s the damage window opens and the
        // even-indexed spikes pop; at 0.6 s the odd-indexed ones follow. After trapDelayTime more
        // (1.0 s by default, 1.6 s in total) the window closes and the hit list clears, and 0.4 s
        // later (2.0 s) isActive drops so the trap can re-arm.
        isSpikeActive = true;

        yield return new WaitForSeconds(0.4f);
        isSpikeAttack = true; spikeAttackCheckTimer.Ratio = 1.0f;

        for (int i = 0; i < spikeTriggers.Count; i+=2)
        {
            spikeTriggers[i].SetValue(true);
        }

        yield return new WaitForSeconds(0.2f);

        for (int i = 1; i < spikeTriggers.Count; i+=2)
        {
            spikeTriggers[i].SetValue(true);
        }

        yield return new WaitForSeconds(trapDelayTime);

        isSpikeActive = false;
        isSpikeAttack = false;
        // Clearing here lets the same targets be hit again in the next activation.
        sharedTarget.Clear();

        yield return new WaitForSeconds(0.4f);

        isActive = false;
    }

    [ClientRpc]
    private void RpcCreateAttackSound(CombatBehaviour combatBehaviour)
    {
        // Material and position are read from the target on the receiving side. Releasing after
        // start lets FMOD free the instance once it ends.
        if (attackSucceededSoundEvent.IsNull == false)
        {
            var instance = FMODUnity.RuntimeManager.CreateInstance(attackSucceededSoundEvent);
            instance.setParameterByName("Material", (int)combatBehaviour.BodyMaterial);
            instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(combatBehaviour.transform.position));
            instance.start();
            instance.release();
        }
    }
}
