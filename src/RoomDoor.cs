using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The door a procedural floor puts in a room's open passage. It starts open; the room's spawner
/// closes it on the server while the battle runs and opens it when the room is cleared. Every client
/// plays the door's animation and turns its collider (and the A* graph under it) on or off.
/// </summary>
public class RoomDoor : NetworkBehaviour
{
    public Animator2D_SpriteRenderer animator;
    public Collider2D doorCollider;

    [SyncVar(hook = nameof(HookIsClosed))]
    public bool isClosed;

    public bool NetworkisClosed
    {
        get => isClosed;
        set => GeneratedSyncVarSetter(value, ref isClosed, 1uL, HookIsClosed);
    }

    private void Awake()
    {
        if (!doorCollider) doorCollider = GetComponent<Collider2D>();
    }

    private void Start()
    {
        if (animator)
        {
            animator.SetTransition(new List<FSMTransitionMetadata>()
            {
                new FSMTransitionMetadata("OPEN", "CLOSE", new FSMTransitionCriteria(() => isClosed)),
                new FSMTransitionMetadata("CLOSE", "OPEN", new FSMTransitionCriteria(() => !isClosed)),
            });
        }
        ApplyCollider();
    }

    [Server]
    public void Close()
    {
        NetworkisClosed = true;
    }

    [Server]
    public void Open()
    {
        NetworkisClosed = false;
    }

    void HookIsClosed(bool oldValue, bool newValue)
    {
        ApplyCollider();
    }

    private void ApplyCollider()
    {
        if (!doorCollider) return;
        doorCollider.enabled = isClosed;
        if (AstarPath.active) AstarPath.active.UpdateGraphs(doorCollider.bounds);
    }
}
