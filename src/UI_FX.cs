/*
 * Pooled UI effect that, when an animator is assigned, plays from its entry state on each spawn
 * and calls Despawn once the animator reaches its exit. Despawning restores a white color and
 * identity rotation so the object can be reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_FX : ObjectPoolable
{
    private RectTransform _rectTransform;
    public RectTransform rectTransform
    {
        get
        {
            // Caches the cast on first use. If the transform is not a RectTransform, the cast
            // gives null and is retried on each call.
            if (!_rectTransform)
            {
                _rectTransform = transform as RectTransform;
            }
            return _rectTransform;
        }
    }

    public Animator2D_UI animator2D;

    protected virtual void Start()
    {
        if (animator2D)
        {
            List<FSMTransitionMetadata> transitions = GetAnimationTransition();
            animator2D.SetTransition(transitions);
            // Subscribed once in Start, so each later exit of the animator calls Despawn.
            animator2D.onExit += Despawn;
        }
    }

    /// <summary>
    /// Start reads this once, so an override must return its transitions before the first frame.
    /// </summary>
    public virtual List<FSMTransitionMetadata> GetAnimationTransition()
    {
        return GetDefaultFxTransition();
    }

    protected List<FSMTransitionMetadata> GetDefaultFxTransition()
    {
        List<FSMTransitionMetadata> transition = new List<FSMTransitionMetadata>();

        // The criteria returns true, so IDLE moves to the exit state as soon as the transition is
        // checked.
        transition.Add(new FSMTransitionMetadata("IDLE", FSMTransitionMetadata.ExitState, new FSMTransitionCriteria(() =>
        {
            return true;
        }), true));

        return transition;
    }

    public override void OnSpawn()
    {
        if (animator2D)
        {
            animator2D.SetEntryState();
        }
    }

    public override void OnDespawn()
    {
        SetColor(Color.white);

        if (animator2D)
        {
            animator2D.transform.rotation = Quaternion.identity;
        }
    }

    public void SetColor(Color color)
    {
        if (animator2D)
        {
            animator2D.image.color = color;
        }
    }
}
