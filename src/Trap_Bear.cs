/*
 * Spring trap that watches a box in front of it and switches to its active state once a unit
 * avatar steps inside. While inactive, Update samples the box on a timer, and the isActive flag it
 * sets drives the animator's IDLE to ACTIVE transition registered in Start. AttackCheck is a
 * separate public entry point that samples the same box again and deals slice damage to every
 * CombatBehaviour it finds, reusing the hits buffer that Update also writes.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class Trap_Bear : AreaProp
{
    public Vector2 trapOffset = new Vector2(0.0f, 0.125f);
    public Vector2 trapCheckSize = new Vector2(1, 1);
    public Vector2 attackAreaSize = new Vector2(0.75f, 0.75f);

    [Header("Spike")]
    public Animator2D_Basic animator;

    public float trapActiveTime = 1.0f;
    public float damage = 250.0f;
    public int staggeringLevel = 2;
    public int externalForcePower = 2;

    public StudioEventEmitter activeSoundEvent;
    public EventReference attackSucceededSoundEvent;

    private bool isActive;
    public Timer trapCheckTimer = new Timer(0.2f);

    /// <summary>
    /// Scratch buffer shared by both box casts. BoxCastNonAlloc writes at most 10 results, so any
    /// further overlaps in one sample are ignored.
    /// </summary>
    RaycastHit2D[] hits = new RaycastHit2D[10];

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(transform.position + (Vector3)trapOffset, new Vector3(trapCheckSize.x, trapCheckSize.y, 1.0f));

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position + (Vector3)trapOffset, new Vector3(attackAreaSize.x, attackAreaSize.y, 1.0f));
    }

    protected override void Start()
    {
        base.Start();

        // Only one transition is registered: the animator leaves IDLE for ACTIVE as soon as
        // isActive reads true.
        var trasitions = new List<FSMTransitionMetadata>();
        trasitions.Add(new FSMTransitionMetadata("IDLE", "ACTIVE", new FSMTransitionCriteria(() =>
            {
                return isActive;
            })));
        animator.SetTransition(trasitions);
    }

    public void Update()
    {
        // Sampling happens only while inactive and only on timer ticks, not every frame. The cast
        // has zero direction and zero distance, so it works as an overlap test of the box at
        // trapOffset.
        if (!isActive && trapCheckTimer.Update(Time.deltaTime))
        {
            int count = Physics2D.BoxCastNonAlloc(transform.position + (Vector3)trapOffset, trapCheckSize, 0, Vector2.zero, hits, 0, CombatManager.Topdown1FLayerMask);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // Any collider whose GameObject carries a UnitAvatar triggers the trap, and
                    // the break stops at the first one so the activation sound plays once.
                    if (hits[i].collider.gameObject.GetComponent<UnitAvatar>())
                    {
                        isActive = true;
                        if (activeSoundEvent)
                            activeSoundEvent.Play();
                        break;
                    }
                }
            }
        }
    }

    public void AttackCheck()
    {
        // Casts the same trapCheckSize box as Update, with zero distance, so every overlapping
        // collider on the layer mask is a candidate target.
        int count = Physics2D.BoxCastNonAlloc(transform.position + (Vector3)trapOffset, trapCheckSize, 0, Vector2.zero, hits, 0, CombatManager.Topdown1FLayerMask);
        for (int i = 0; i < count; i++)
        {
            var outBehaviour = hits[i].transform.GetComponent<CombatBehaviour>();
            if (outBehaviour)
            {
                // Knockback direction points from the trap centre to the victim, so a target 1
                // unit to the right gets (1, 0, 0).
                var dir = (hits[i].transform.position - transform.position).normalized;
                EApplyDamageResult result = outBehaviour.ApplyDamage(
                    DamageInstance.GetDamage(null, null, hits[i].point, 0xFFFFFFFFL, damage, EDamageType.Slice, EDamageFromType.DirectAttack, dir, staggeringLevel, externalForcePower));

                // Only hits that return Success play the impact sound, with the FMOD "Material"
                // parameter set from the target's body material.
                if (result == EApplyDamageResult.Success)
                {
                    if (!attackSucceededSoundEvent.IsNull)
                    {
                        var eventInstance = RuntimeManager.CreateInstance(attackSucceededSoundEvent);
                        eventInstance.setParameterByName("Material", (int)outBehaviour.BodyMaterial);
                        eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(hits[i].point));
                        eventInstance.start();
                        // Releasing right after start lets FMOD free the instance once the
                        // one-shot finishes, so no handle is kept here.
                        eventInstance.release();
                    }
                }
            }
        }
    }
}
