using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script to pair with a 2D sprite animation that can then be reused
/// over and over, so that we only need to instantiate the object once.
/// </summary>
public class UI_ReusableSpriteFX : MonoBehaviour
{
    public Animator2D_Basic animator;

    private void Awake()
    {
        animator = GetComponent<Animator2D_Basic>();
        animator.onExit += Deactivate;
    }

    private void OnDestroy()
    {
        animator.onExit -= Deactivate;
    }

    private void OnDisable()
    {
        // Forces the object inactive whenever it is disabled, also when a parent is hidden, so it
        // only reappears through Activate.
        gameObject.SetActive(false);
    }

    void Start()
    {
        animator.SetTransition(new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", FSMTransitionMetadata.ExitState, new FSMTransitionCriteria(() => {return true;}), true)
        });
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        // Restarting at the entry state lets the same instance replay without a new one being
        // created.
        animator.SetEntryState();
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

}
