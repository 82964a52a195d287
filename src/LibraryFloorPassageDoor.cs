/*
 * A powered door whose synced open and light flags are set on the server and shown on every peer.
 * isOpened feeds one shared transition table given to the door, door-light and ground-light
 * animators, so all three play opening and closing in step. isLightOn fades the two light sprites'
 * alpha each frame. Levers reach the door through IPower, and the server applies isOpenedDefault
 * once it starts; separate methods toggle the blocking collider with a pathfinding refresh and
 * swap the sorting layer.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;

public class LibraryFloorPassageDoor : NetworkBehaviour, IPower
{
    public BoxCollider2D boxCollider;
    public Animator2D_Basic doorAnimator;
    public Animator2D_Basic doorLightAnimator;
    public Animator2D_Basic goundLightAnimator;
    private SpriteRenderer doorLightSpriteRenderer;
    private SpriteRenderer goundLightSpriteRenderer;

    public SortingGroup sortingGroup;

    public bool isOpenedDefault;

    [SyncVar]
    public bool isOpened;

    [SyncVar]
    public bool isLightOn = true;

    private UpdateAstarProp astarProp;

    private void Awake()
    {
        astarProp = GetComponent<UpdateAstarProp>();
        // The light renderers are taken from the animator objects so Update can fade their alpha.
        doorLightSpriteRenderer = doorLightAnimator.GetComponent<SpriteRenderer>();
        goundLightSpriteRenderer = goundLightAnimator.GetComponent<SpriteRenderer>();
    }
    private void Start()
    {
        // OPENING and CLOSING can reverse into each other mid-way when isOpened flips, so the door
        // need not finish one motion before starting the other.
        var fsmTransitions = new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "OPENING", new FSMTransitionCriteria(() => isOpened), false),
            new FSMTransitionMetadata("CLOSING", "OPENING", new FSMTransitionCriteria(() => isOpened), false),
            new FSMTransitionMetadata("OPENING", "OPEN", new FSMTransitionCriteria(() => true), true),
            new FSMTransitionMetadata("OPEN", "CLOSING", new FSMTransitionCriteria(() => !isOpened), false),
            new FSMTransitionMetadata("OPENING", "CLOSING", new FSMTransitionCriteria(() => !isOpened), false),
            new FSMTransitionMetadata("CLOSING", "IDLE", new FSMTransitionCriteria(() => true), true),
        };
        doorAnimator.SetTransition(fsmTransitions);
        doorLightAnimator.SetTransition(fsmTransitions);
        goundLightAnimator.SetTransition(fsmTransitions);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Runs only on the server; the starting state reaches clients through the SyncVar.
        if (isOpenedDefault)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    public void SetGroundLayer()
    {
        sortingGroup.sortingLayerName = "Ground";
    }

    public void SetDefaultLayer()
    {
        sortingGroup.sortingLayerName = "Default";
    }

    [Server]
    public void SetPowerByLever(bool value)
    {
        // Lever on opens the door, lever off closes it.
        if (value)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    [Server]
    public void Open()
    {
        if (isOpened == false)
        {
            isOpened = true;
        }
    }

    [Server]
    public void Close()
    {
        if (isOpened == true)
        {
            isOpened = false;
        }
    }

    /// <summary>
    /// Disabling the collider and refreshing the path lets units route through the doorway;
    /// ColliderOn does the reverse.
    /// </summary>
    public void ColliderOff()
    {
        if (boxCollider)
        {
            boxCollider.enabled = false;
        }

        if (astarProp)
        {
            astarProp.UpdateAstarPath();
        }
    }

    public void ColliderOn()
    {
        if (boxCollider)
        {
            boxCollider.enabled = true;
        }

        if (astarProp)
        {
            astarProp.UpdateAstarPath();
        }
    }

    [Server]
    public void LightOn()
    {
        isLightOn = true;
    }

    [Server]
    public void LightOff()
    {
        isLightOn = false;
    }

    private void Update()
    {
        Color color;
        // Alpha moves 10 per second, so a full fade takes 0.1 seconds.
        if (isLightOn)
        {
            color = doorLightSpriteRenderer.color;
            color.a = Mathf.MoveTowards(color.a, 1f, Time.deltaTime * 10f);
            doorLightSpriteRenderer.color = color;

            color = goundLightSpriteRenderer.color;
            color.a = Mathf.MoveTowards(color.a, 1f, Time.deltaTime * 10f);
            goundLightSpriteRenderer.color = color;
        }
        else
        {
            color = doorLightSpriteRenderer.color;
            color.a = Mathf.MoveTowards(color.a, 0f, Time.deltaTime * 10f);
            doorLightSpriteRenderer.color = color;
            
            color = goundLightSpriteRenderer.color;
            color.a = Mathf.MoveTowards(color.a, 0f, Time.deltaTime * 10f);
            goundLightSpriteRenderer.color = color;

        }
    }
}
