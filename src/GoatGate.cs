using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A gate that, once opened on the server (e.g. by its JailDoor), stays open: every client plays
/// its opening and the blocking collider goes away, with the A* graph updated under it.
/// </summary>
public class GoatGate : NetworkBehaviour
{
    public Animator2D_SpriteRenderer animator;
    public Collider2D gateCollider;
    public FMODUnity.StudioEventEmitter openSound;

    [SyncVar(hook = nameof(HookIsOpened))]
    public bool isOpened;

    public bool NetworkisOpened
    {
        get => isOpened;
        set => GeneratedSyncVarSetter(value, ref isOpened, 1uL, HookIsOpened);
    }

    private void Awake()
    {
        if (!gateCollider) gateCollider = GetComponent<Collider2D>();
    }

    private void Start()
    {
        if (animator)
        {
            animator.SetTransition(new List<FSMTransitionMetadata>()
            {
                new FSMTransitionMetadata("IDLE", "OPEN", new FSMTransitionCriteria(() => isOpened)),
            });
        }
        ApplyCollider();
    }

    [Server]
    public void Open()
    {
        NetworkisOpened = true;
    }

    void HookIsOpened(bool oldValue, bool newValue)
    {
        if (newValue && openSound) openSound.Play();
        ApplyCollider();
    }

    private void ApplyCollider()
    {
        if (!gateCollider || gateCollider.enabled == !isOpened) return;
        gateCollider.enabled = !isOpened;
        if (AstarPath.active) AstarPath.active.UpdateGraphs(gateCollider.bounds);
    }
}
