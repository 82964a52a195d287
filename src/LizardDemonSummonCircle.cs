/*
 * Plays a one-shot summon animation and then hides its GameObject. StartSummon sets summonTrigger,
 * IDLE moves to SUMMON, SUMMON leaves to the animator's exit state, and the onExit handler
 * deactivates the object.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class LizardDemonSummonCircle : MonoBehaviour
{
    public Animator2D_Basic animator;
    Trigger summonTrigger = new Trigger();

    void Start()
    {
        animator.SetTransition(new List<FSMTransitionMetadata>(){
            new FSMTransitionMetadata("IDLE", "SUMMON", new FSMTransitionCriteria(summonTrigger.IsTriggered), false),
            new FSMTransitionMetadata("SUMMON", FSMTransitionMetadata.ExitState, new FSMTransitionCriteria(()=>
            {
                return true;
            }), true),
        });
        animator.onExit += Hide;
    }

    void OnDestroy ()
    {
        // Unsubscribes so the animator stops calling Hide on a destroyed object.
        animator.onExit -= Hide;
    }
    
    public void StartSummon ()
    {
        summonTrigger.SetValue(true);
    }

    void Hide ()
    {
        gameObject.SetActive(false);
    }
}
