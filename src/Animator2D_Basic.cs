using System;
using System.Collections.Generic;
using System.Reflection;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Sprite animator driven by an AnimationSet: plays the current state's keyframes at its fps on
/// the game clock, fires the state's frame events ([AnimatorEvent] methods on the components of
/// this object or its parents), sound events and transform attributes, and moves between states
/// through the FSMTransitionMetadata list set by its owner. Reaching "EXIT" raises onExit.
/// Subclasses put the current sprite on their renderer.
/// </summary>
public abstract class Animator2D_Basic : MonoBehaviour
{
    [Header("Animation")]
    public AnimationSet animationSet;
    public string entryState = "IDLE";
    [Range(0f, 1f)]
    public float entryStateDefaultFrameOffset = 0f;
    public EAnimator2DFrameMoveType frameMoveType = EAnimator2DFrameMoveType.SCALED;

    /// <summary>Raised when a transition leads to "EXIT".</summary>
    public event Action onExit;

    public string CurrentStateName { get; private set; }

    /// <summary>True once the animator has woken up and entered its first state.</summary>
    public bool IsReady { get; private set; }

    /// <summary>True once the current state has played its last frame (for looping states: at least once).</summary>
    public bool IsStateEnded { get; private set; }

    private List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>();
    private List<FSMTransitionMetadata> temporaryTransitions = new List<FSMTransitionMetadata>();

    private AnimationSet.StateInfo currentState;
    private int currentFrame = -1;
    private float frameTimer;
    private bool isExited;

    /// <summary>Enters the entry state unless an owner already set a state (e.g. on spawn), so
    /// the first frame's events reach components that are awake.</summary>
    protected virtual void Start()
    {
        if (CurrentStateName == null)
        {
            SetEntryState();
        }
        IsReady = true;
    }

    /// <summary>Replaces the transitions of this animator.</summary>
    public void SetTransition(List<FSMTransitionMetadata> newTransitions)
    {
        transitions = newTransitions ?? new List<FSMTransitionMetadata>();
    }

    /// <summary>Adds transitions checked after the regular ones until they are set again.</summary>
    public void SetTemporaryTransition(List<FSMTransitionMetadata> newTransitions)
    {
        temporaryTransitions = newTransitions ?? new List<FSMTransitionMetadata>();
    }

    /// <summary>Restarts at the entry state, at entryStateDefaultFrameOffset of its length.</summary>
    public void SetEntryState()
    {
        isExited = false;
        ChangeState(entryState);
        if (currentState != null && entryStateDefaultFrameOffset > 0f)
        {
            int length = GetStateLength(currentState);
            int offset = Mathf.Clamp(Mathf.FloorToInt(length * entryStateDefaultFrameOffset), 0, length - 1);
            currentFrame = offset;
            ApplyFrame(currentFrame);
        }
    }

    public abstract Color GetColor();

    public abstract void SetColor(Color color);

    /// <summary>Puts the sprite of the current frame on the renderer.</summary>
    protected abstract void ApplySprite(Sprite sprite);

    protected virtual void Update()
    {
        if (isExited)
        {
            return;
        }
        if (CurrentStateName == null)
        {
            SetEntryState();
        }

        float deltaTime = frameMoveType == EAnimator2DFrameMoveType.UNSCALED ? Time.unscaledDeltaTime : Time.deltaTime;
        StepFrames(deltaTime);
        CheckTransitions();
    }

    private void StepFrames(float deltaTime)
    {
        if (currentState == null || currentState.fps <= 0)
        {
            IsStateEnded = true;
            return;
        }

        int length = GetStateLength(currentState);
        frameTimer += deltaTime * currentState.fps;
        while (frameTimer >= 1f && !isExited)
        {
            frameTimer -= 1f;
            int next = currentFrame + 1;
            if (next >= length)
            {
                IsStateEnded = true;
                if (!currentState.repeat)
                {
                    frameTimer = 0f;
                    break;
                }
                next = 0;
            }
            currentFrame = next;
            ApplyFrame(currentFrame);
        }
    }

    private void CheckTransitions()
    {
        if (CheckTransitions(transitions))
        {
            return;
        }
        CheckTransitions(temporaryTransitions);
    }

    private bool CheckTransitions(List<FSMTransitionMetadata> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            FSMTransitionMetadata transition = list[i];
            if (!transition.IsFrom(CurrentStateName))
            {
                continue;
            }
            if (transition.waitForEnd && !IsStateEnded)
            {
                continue;
            }
            if (transition.criteria != null && !transition.criteria())
            {
                continue;
            }

            if (transition.exit == FSMTransitionMetadata.ExitState)
            {
                isExited = true;
                CurrentStateName = FSMTransitionMetadata.ExitState;
                onExit?.Invoke();
            }
            else
            {
                ChangeState(transition.exit);
            }
            return true;
        }
        return false;
    }

    private void ChangeState(string stateName)
    {
        CurrentStateName = stateName;
        currentState = FindState(stateName);
        currentFrame = 0;
        frameTimer = 0f;
        IsStateEnded = false;
        ApplyFrame(0);
    }

    private AnimationSet.StateInfo FindState(string stateName)
    {
        if (animationSet == null)
        {
            return null;
        }
        foreach (AnimationSet.StateInfo info in animationSet.sprites)
        {
            if (info.state == stateName)
            {
                return info;
            }
        }
        return null;
    }

    private static int GetStateLength(AnimationSet.StateInfo state)
    {
        int length = 1;
        foreach (AnimationSet.StateInfo.SpriteKeyFrame key in state.timeline)
        {
            length = Mathf.Max(length, key.frameIdx + 1);
        }
        return length;
    }

    private void ApplyFrame(int frame)
    {
        if (currentState == null)
        {
            return;
        }

        // A keyframe holds until the next one.
        AnimationSet.StateInfo.SpriteKeyFrame shown = null;
        foreach (AnimationSet.StateInfo.SpriteKeyFrame key in currentState.timeline)
        {
            if (key.frameIdx <= frame && (shown == null || key.frameIdx > shown.frameIdx))
            {
                shown = key;
            }
        }
        if (shown != null)
        {
            ApplySprite(shown.sprite);
        }

        foreach (AnimationSet.StateInfo.FrameTramsformAttribute attribute in currentState.transformAttributes)
        {
            if (attribute.frame != frame)
            {
                continue;
            }
            if (attribute.needChangePosition)
            {
                transform.localPosition = attribute.localPosition;
            }
            if (attribute.needChangeRotation)
            {
                transform.localEulerAngles = attribute.localRotation;
            }
            if (attribute.needChangeScale)
            {
                transform.localScale = attribute.localScale;
            }
        }

        foreach (AnimationSet.StateInfo.FrameSoundEvent soundEvent in currentState.soundEvents)
        {
            if (soundEvent.frame != frame)
            {
                continue;
            }
            foreach (AnimationSet.StateInfo.SoundEvent sound in soundEvent.events)
            {
                if (!sound.path.IsNull)
                {
                    RuntimeManager.PlayOneShot(sound.path, transform.position);
                }
            }
        }

        string stateAtFrame = CurrentStateName;
        foreach (AnimationSet.StateInfo.FrameEvent frameEvent in currentState.frameEvents)
        {
            if (frameEvent.frame != frame)
            {
                continue;
            }
            foreach (AnimationSet.StateInfo.Event animationEvent in frameEvent.events)
            {
                InvokeEvent(animationEvent);
                // An event may change the state; the rest of this frame's events belong to the old one.
                if (CurrentStateName != stateAtFrame)
                {
                    return;
                }
            }
        }
    }

    private void InvokeEvent(AnimationSet.StateInfo.Event animationEvent)
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            foreach (MonoBehaviour behaviour in t.GetComponents<MonoBehaviour>())
            {
                if (behaviour == null || behaviour.GetType().Name != animationEvent.componentName)
                {
                    continue;
                }
                MethodInfo method = behaviour.GetType().GetMethod(animationEvent.methodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(behaviour, null);
                    return;
                }
            }
        }
        if (animationEvent.priority == AnimationSet.StateInfo.Event.EPriority.Essential)
        {
            Debug.LogWarning($"{name}: animator event {animationEvent.componentName}.{animationEvent.methodName} has no receiver");
        }
    }
}
