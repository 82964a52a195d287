/*
 * Tracks the Interactable objects whose triggers overlap this checker and picks one target each
 * frame. Update compares the new pick with the previous one and fires highlightInteraction or
 * disableInteraction on each change. OnInteractionStart, called from outside, either triggers the
 * target at once or, for delayed targets, starts a timer. Update advances that timer until it
 * completes or the interaction is cancelled. canDoInteractive gates both selection and any running
 * delayed interaction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InteractableChecker : MonoBehaviour
{
    public GameObject actorBody;

    /// <summary>
    /// Holds no duplicates; each entry has RemoveInteractable subscribed to its OnDisabled event.
    /// </summary>
    private readonly List<Interactable> interactables = new List<Interactable>();

    [Header("Delayed Interaction")]
    private Interactable currentInteractionTarget;

    private Timer interactionTimer = new Timer();

    public System.Action<Interactable> highlightInteraction;

    public System.Action<Interactable> disableInteraction;

    public bool canDoInteractive { get; set; }

    /// <summary>
    /// Counts entries that pass IsInteractable for actorBody; 0 whenever canDoInteractive is false.
    /// </summary>
    public int CurrentInteractableCount
    {
        get
        {
            int num = 0;
            if (canDoInteractive)
            {
                foreach (Interactable item in interactables)
                {
                    if (item.IsInteractable(actorBody))
                    {
                        num++;
                    }
                }
                return num;
            }
            return num;
        }
    }

    public Interactable CurrentNearby { get; private set; }

    public bool IsInteraction { get; private set; }

    public float InteractingTimeProgress
    {
        get
        {
            return this.interactionTimer.Ratio;
        }
    }

    private void Update()
    {
        Interactable currentNearby = CurrentNearby;
        CurrentNearby = this.GetNearby(base.transform.position);
        // Transitions: none to A highlights A; A to B disables A, then highlights B; A to none
        // disables A; an unchanged pick fires nothing.
        if ((bool)CurrentNearby)
        {
            if (currentNearby == null)
            {
                this.highlightInteraction?.Invoke(CurrentNearby);
            }
            else if (CurrentNearby != currentNearby)
            {
                this.disableInteraction?.Invoke(currentNearby);
                this.highlightInteraction?.Invoke(CurrentNearby);
            }
        }
        else if (currentNearby != null)
        {
            this.disableInteraction?.Invoke(currentNearby);
        }
        if (this.IsInteraction)
        {
            // A running delayed interaction is cancelled when interaction is blocked, when the
            // target stops being interactable, or when it leaves the trigger. Otherwise the timer
            // advances, and once it reports done the target's Interactive runs before the state is
            // reset.
            if (!this.canDoInteractive)
            {
                this.OnInteractionStop();
            }
            else if (currentInteractionTarget == null || !currentInteractionTarget.IsInteractable(actorBody))
            {
                this.OnInteractionStop();
            }
            else if (!this.interactables.Contains(currentInteractionTarget))
            {
                this.OnInteractionStop();
            }
            else if (this.interactionTimer.Update(Time.deltaTime))
            {
                currentInteractionTarget.Interactive(actorBody);
                this.OnInteractionStop();
            }
        }
    }

    private void OnDisable()
    {
        // Unsubscribes from every tracked object so none keeps a handler pointing at a disabled
        // checker.
        ClearInteractables();
    }

    public void AddInteractable(Interactable i)
    {
        if (!this.interactables.Contains(i))
        {
            this.interactables.Add(i);
            // Disabling the object later removes it from the list automatically.
            i.OnDisabled += RemoveInteractable;
        }
    }

    public void RemoveInteractable(Interactable i)
    {
        if (this.interactables.Contains(i))
        {
            i.OnDisabled -= RemoveInteractable;
            this.interactables.Remove(i);
        }
    }

    public void ClearInteractables()
    {
        foreach (Interactable interactable in this.interactables)
        {
            interactable.OnDisabled -= RemoveInteractable;
        }
        this.interactables.Clear();
    }

    public void OnInteractionStart()
    {
        if (CurrentNearby != null)
        {
            // NoAction targets fall through both branches, and nothing happens.
            if (CurrentNearby.interactionType == Interactable.EInteractionType.Normal)
            {
                CurrentNearby.Interactive(actorBody);
            }
            else if (CurrentNearby.interactionType == Interactable.EInteractionType.Delayed)
            {
                this.IsInteraction = true;
                this.currentInteractionTarget = CurrentNearby;
                this.currentInteractionTarget.InteractionStart(actorBody);
                // The timer is reset and given the target's GetDelayTime, so an override of that
                // method sets the hold duration.
                this.interactionTimer.SetTimer(0f);
                this.interactionTimer.time = CurrentNearby.GetDelayTime();
            }
        }
    }

    public void OnInteractionStop()
    {
        // Calling this while no delayed interaction is running has no effect.
        if (this.IsInteraction)
        {
            this.IsInteraction = false;
            if (this.currentInteractionTarget != null)
            {
                this.currentInteractionTarget.InteractionStop(actorBody);
            }
            this.currentInteractionTarget = null;
        }
    }

    /// <summary>
    /// Among entries passing IsInteractable, the highest interactOrder wins. Ties go to the entry
    /// nearer pos, and the earlier entry is kept on equal distance. Example: A order 1 at distance
    /// 3, B order 1 at distance 2 and C order 0 at distance 0.5 gives B, because C's lower order
    /// rules it out even though it is closest.
    /// </summary>
    private Interactable GetNearby(Vector3 pos)
    {
        if (!this.canDoInteractive)
        {
            return null;
        }
        if (this.interactables.Count == 0)
        {
            return null;
        }
        Interactable interactable = null;
        for (int i = 0; i < this.interactables.Count; i++)
        {
            if (!this.interactables[i].IsInteractable(actorBody))
            {
                continue;
            }
            if (interactable == null)
            {
                interactable = this.interactables[i];
                continue;
            }
            if (this.interactables[i].interactOrder > interactable.interactOrder)
            {
                interactable = this.interactables[i];
                continue;
            }
            if (this.interactables[i].interactOrder == interactable.interactOrder)
            {
                float magnitude = (pos - interactable.transform.position).magnitude;
                float magnitude2 = (pos - this.interactables[i].transform.position).magnitude;
                if (magnitude > magnitude2)
                {
                    interactable = this.interactables[i];
                }
            }
        }
        return interactable;
    }
}
