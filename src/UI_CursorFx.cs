/*
 * Plays a one-shot cursor effect. Spawn activates the object and restarts the animator, the single
 * IDLE-to-EXIT transition passes at once, and the animator's onExit callback deactivates the
 * object again.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_CursorFx : MonoBehaviour
{
    public Animator2D_UI animator;

    private void Start()
    {
        var actionTable = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata(
                entry: AnimationNames.IDLE.ToString(),
                exit: AnimationNames.EXIT.ToString(),
                criteria: new FSMTransitionCriteria(() => true),
                leaveTrigger: true
            ),
        };

        animator.SetTransition(actionTable);

        animator.onExit += Despawn;
    }

    private void OnDestroy()
    {
        // Removes the handler added in Start.
        animator.onExit -= Despawn;
    }

    public void SetMaskable(bool maskable)
    {
        animator.image.maskable = maskable;
    }

    public void Spawn()
    {
        gameObject.SetActive(true);
        animator.SetEntryState();
    }

    private void Despawn()
    {
        gameObject.SetActive(false);
    }
}
