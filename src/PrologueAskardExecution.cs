/*
 * Plays an execution sequence on two layered animators. The root animator moves IDLE → HIT1 → HIT2
 * → END, each step gated by attackTrigger, and the unlit animator follows it by stepping only when
 * the root's current state name matches its own next state.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrologueAskardExecution : MonoBehaviour
{
    /// <summary>
    /// Set by Attack and read by all three root transitions.
    /// </summary>
    private Trigger attackTrigger = new Trigger(false);

    public Animator2D_Basic animator;
    public Animator2D_Basic animatorRoot;
    public Animator2D_Basic animatorUnlit;
    void Start()
    {
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "HIT1", new (attackTrigger.IsTriggered), false),
            new FSMTransitionMetadata("HIT1", "HIT2", new (attackTrigger.IsTriggered), false),
            new FSMTransitionMetadata("HIT2", "END", new (attackTrigger.IsTriggered), false),
        };

        animatorRoot.SetTransition(transitions);

        // The unlit layer reads the root's state instead of the trigger itself, which keeps the
        // two layers on the same frame sequence.
        Animator2D_Basic animatorControl = animatorUnlit;

        List<FSMTransitionMetadata> transitionsControl = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "HIT1", new (() => animatorRoot.CurrentStateName == "HIT1"), false),
            new FSMTransitionMetadata("HIT1", "HIT2", new (() => animatorRoot.CurrentStateName == "HIT2"), false),
            new FSMTransitionMetadata("HIT2", "END", new (() => animatorRoot.CurrentStateName == "END"), false),
        };

        animatorControl.SetTransition(transitionsControl);
    }

    public void Attack()
    {
        attackTrigger.SetValue(true);
    }
}
