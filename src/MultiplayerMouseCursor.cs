/*
 * Drives a UI cursor animator whose states are a bare IDLE and ACTION pair plus numbered pairs
 * IDLE_0..IDLE_14 and ACTION_0..ACTION_14. SetPlayerIdx chooses which numbered pair the animator
 * branches into from IDLE, and Action fires a trigger that moves any IDLE state to its ACTION
 * state, or restarts an ACTION state. The transition conditions are lambdas that read currentIdx
 * and actionTrigger each time they are checked, so later changes to those fields take effect
 * without rebuilding the table.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerMouseCursor : MonoBehaviour
{
    public RectTransform rectTransform;
    public Animator2D_UI animator;

    /// <summary>
    /// Shared by all 48 trigger-gated transitions and set by Action.
    /// </summary>
    Trigger actionTrigger = new Trigger();
    /// <summary>
    /// Starts at -1, which matches none of the IDLE_n branches, so the animator stays on the bare
    /// IDLE and ACTION pair until SetPlayerIdx gives an index from 0 to 14.
    /// </summary>
    private int currentIdx = -1;

    void Start()
    {
        // The table has 63 entries: 16 always-true returns from each ACTION state to its own IDLE
        // state (the only ones whose last argument is true), 16 self-loops that restart an ACTION
        // state on the trigger, 16 IDLE-to-ACTION moves on the trigger, and 15 branches from IDLE
        // to IDLE_n when currentIdx equals n. For example, with currentIdx 3 the animator goes
        // IDLE → IDLE_3, then Action sends it to ACTION_3, and it later returns to IDLE_3.
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("ACTION", "IDLE", new (() => true), true),
            new FSMTransitionMetadata("ACTION_0", "IDLE_0", new (() => true), true),
            new FSMTransitionMetadata("ACTION_1", "IDLE_1", new (() => true), true),
            new FSMTransitionMetadata("ACTION_2", "IDLE_2", new (() => true), true),
            new FSMTransitionMetadata("ACTION_3", "IDLE_3", new (() => true), true),
            new FSMTransitionMetadata("ACTION_4", "IDLE_4", new (() => true), true),
            new FSMTransitionMetadata("ACTION_5", "IDLE_5", new (() => true), true),
            new FSMTransitionMetadata("ACTION_6", "IDLE_6", new (() => true), true),
            new FSMTransitionMetadata("ACTION_7", "IDLE_7", new (() => true), true),
            new FSMTransitionMetadata("ACTION_8", "IDLE_8", new (() => true), true),
            new FSMTransitionMetadata("ACTION_9", "IDLE_9", new (() => true), true),
            new FSMTransitionMetadata("ACTION_10", "IDLE_10", new (() => true), true),
            new FSMTransitionMetadata("ACTION_11", "IDLE_11", new (() => true), true),
            new FSMTransitionMetadata("ACTION_12", "IDLE_12", new (() => true), true),
            new FSMTransitionMetadata("ACTION_13", "IDLE_13", new (() => true), true),
            new FSMTransitionMetadata("ACTION_14", "IDLE_14", new (() => true), true),

            new FSMTransitionMetadata("ACTION", "ACTION", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_0", "ACTION_0", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_1", "ACTION_1", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_2", "ACTION_2", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_3", "ACTION_3", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_4", "ACTION_4", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_5", "ACTION_5", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_6", "ACTION_6", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_7", "ACTION_7", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_8", "ACTION_8", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_9", "ACTION_9", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_10", "ACTION_10", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_11", "ACTION_11", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_12", "ACTION_12", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_13", "ACTION_13", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ACTION_14", "ACTION_14", new (() => actionTrigger.IsTriggered()), false),

            new FSMTransitionMetadata("IDLE", "ACTION", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_0", "ACTION_0", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_1", "ACTION_1", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_2", "ACTION_2", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_3", "ACTION_3", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_4", "ACTION_4", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_5", "ACTION_5", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_6", "ACTION_6", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_7", "ACTION_7", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_8", "ACTION_8", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_9", "ACTION_9", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_10", "ACTION_10", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_11", "ACTION_11", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_12", "ACTION_12", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_13", "ACTION_13", new (() => actionTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("IDLE_14", "ACTION_14", new (() => actionTrigger.IsTriggered()), false),

            new FSMTransitionMetadata("IDLE", "IDLE_0", new (() => currentIdx == 0), false),
            new FSMTransitionMetadata("IDLE", "IDLE_1", new (() => currentIdx == 1), false),
            new FSMTransitionMetadata("IDLE", "IDLE_2", new (() => currentIdx == 2), false),
            new FSMTransitionMetadata("IDLE", "IDLE_3", new (() => currentIdx == 3), false),
            new FSMTransitionMetadata("IDLE", "IDLE_4", new (() => currentIdx == 4), false),
            new FSMTransitionMetadata("IDLE", "IDLE_5", new (() => currentIdx == 5), false),
            new FSMTransitionMetadata("IDLE", "IDLE_6", new (() => currentIdx == 6), false),
            new FSMTransitionMetadata("IDLE", "IDLE_7", new (() => currentIdx == 7), false),
            new FSMTransitionMetadata("IDLE", "IDLE_8", new (() => currentIdx == 8), false),
            new FSMTransitionMetadata("IDLE", "IDLE_9", new (() => currentIdx == 9), false),
            new FSMTransitionMetadata("IDLE", "IDLE_10", new (() => currentIdx == 10), false),
            new FSMTransitionMetadata("IDLE", "IDLE_11", new (() => currentIdx == 11), false),
            new FSMTransitionMetadata("IDLE", "IDLE_12", new (() => currentIdx == 12), false),
            new FSMTransitionMetadata("IDLE", "IDLE_13", new (() => currentIdx == 13), false),
            new FSMTransitionMetadata("IDLE", "IDLE_14", new (() => currentIdx == 14), false),
        };

        // Registered in Start, so SetPlayerIdx or Action calls made before Start have no
        // transitions to act on.
        animator.SetTransition(transitions);
    }

    public void SetPlayerIdx(int idx)
    {
        // Must be stored before the animator is reset, because the IDLE branch conditions read
        // this field.
        currentIdx = idx;

        // Resetting the animator lets the IDLE_n branch be chosen again for the new index instead
        // of staying in the old numbered pair.
        animator.SetEntryState();
    }

    public void Action()
    {
        // Sets the value that the IsTriggered conditions in the table check.
        actionTrigger.SetValue(true);
    }
}
