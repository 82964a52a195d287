/*
 * Pooled flame that resets on each spawn and alternates between two idle animations, with
 * lifeTimer triggering the END state. While the area check is on and a hostile faction has been
 * set, it circle-casts periodically and applies buffPrefab to each hit UnitAvatar whose faction is
 * in that mask. OnSpawn clears the faction, so SetHostileFactionLayer must be called after
 * spawning. Animation events call UpdateCycle, StartEndAnimation and End.
 */
using System.Collections.Generic;
using UnityEngine;

public class FanaticFlame : ObjectPoolable
{
    private static SingleObjectPoolingFactory<FanaticFlame> pool;
    /// <summary>
    /// The pool is created on first access from the Resources prefab named FanaticFlame.
    /// </summary>
    public static SingleObjectPoolingFactory<FanaticFlame> Pool =>
        pool ??= new SingleObjectPoolingFactory<FanaticFlame>(Resources.Load<FanaticFlame>("FanaticFlame"));

    public CharacterBuff buffPrefab;
    public Timer lifeTimer = new Timer(3f, false, false);

    public Animator2D_SpriteRenderer bodyAnimator;
    public Animator2D_SpriteRenderer groundAnimator;
    public Animator2D_SpriteRenderer fxAnimator;

    public float buffEffectRadius = 0.5f;

    int flameDir = 0;

    bool first = true;
    bool enableFlameAreaCheck = true;

    /// <summary>
    /// Captured in Awake so each spawn restores the prefab's lifetime.
    /// </summary>
    float defaultLifeTime;

    /// <summary>
    /// -1 means unset; Update skips the area check.
    /// </summary>
    long hostileFaction = -1L;
    Timer raycastIntervalTimer = new Timer(0.5f);

    /// <summary>
    /// This static buffer is shared by all flames, so each cast records at most 10 hits.
    /// </summary>
    private static RaycastHit2D[] hits = new RaycastHit2D[10];

    public override void OnSpawn()
    {
        hostileFaction = -1L;

        // Picks the starting side: a float above 0.5 gives 1, otherwise 0.
        this.flameDir = Random.Range(0f, 1f) > 0.5f ? 1 : 0;

        this.first = true;

        enableFlameAreaCheck = true;

        lifeTimer.time = this.defaultLifeTime;
        lifeTimer.SetTimer(0f);
        lifeTimer.ResetActiveCount();

        bodyAnimator.SetEntryState();
        groundAnimator.SetEntryState();
        fxAnimator.SetEntryState();
    }
    public override void OnDespawn()
    {
        
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(this.transform.position, buffEffectRadius);
    }

    private void Awake()
    {
        this.defaultLifeTime = this.lifeTimer.time;
    }

    private void Update()
    {
        // Life keeps advancing even while the area check is off.
        lifeTimer.AddTimer(Time.deltaTime);

        if (!enableFlameAreaCheck || hostileFaction == -1L)
            return;

        if(raycastIntervalTimer.Update(Time.deltaTime))
        {
            // A zero-distance cast acts as a circle overlap at the flame's position.
            int nHits = Physics2D.CircleCastNonAlloc(this.transform.position, this.buffEffectRadius, Vector2.zero, hits, 0, CombatManager.Topdown1FLayerMask);
            if(nHits > 0)
            {
                for (int i = 0; i < nHits; i++)
                {
                    if (hits[i].transform == null)
                        continue;

                    Hitbox hitbox = hits[i].transform.GetComponent<Hitbox>();
                    CombatBehaviour behaviour = (hitbox != null) ? hitbox.GetCombatBehaviour() : null;

                    if (behaviour)
                    {
                        UnitAvatar avatar = behaviour as UnitAvatar;
                        // Buffs only avatars whose faction layer bit is set in hostileFaction.
                        if (avatar != null && (hostileFaction & RuntimeFactionManager.Instance.FindFactionLayer(avatar.faction)) != 0L)
                        {
                            avatar.ApplyBuff<CharacterBuff>(buffPrefab, 1f);
                        }
                    }
                }
            }
        }
    }
    private void Start()
    {
        // Both animators share this list. The first IDLE to IDLE_1 entry applies only before the
        // first cycle, and END leaves either idle when lifeTimer.Check passes.
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "IDLE_1", new FSMTransitionCriteria(() => first && flameDir == 1), false),
            new FSMTransitionMetadata("IDLE", "END", new FSMTransitionCriteria(() => lifeTimer.Check()), true),
            new FSMTransitionMetadata("IDLE_1", "END", new FSMTransitionCriteria(() => lifeTimer.Check()), true),
            new FSMTransitionMetadata("IDLE", "IDLE_1", new FSMTransitionCriteria(() => flameDir == 1), true),
            new FSMTransitionMetadata("IDLE_1", "IDLE", new FSMTransitionCriteria(() => flameDir == 0), true),
        };
        this.bodyAnimator.SetTransition(transitions);
        this.groundAnimator.SetTransition(transitions);
    }
    public void UpdateCycle()
    {
        first = false;
        // Toggles flameDir between 0 and 1, flipping the idle animation.
        flameDir++;
        flameDir %= 2;
    }
    public void StartEndAnimation()
    {
        // Stops buffing while the end animation plays.
        enableFlameAreaCheck = false;
    }
    public void End()
    {
        this.Despawn();
    }

    public void SetHostileFactionLayer(long layer)
    {
        this.hostileFaction = layer;
    }
}
