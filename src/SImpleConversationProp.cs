using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A prop that talks when interacted with: its lines are shown one after another in a speech
/// bubble over it. The skip input (SkipCurrentSpeechBubble) finishes the typing of a line, or goes
/// to the next line once it is fully shown. Only one prop talks at a time.
/// </summary>
[RequireComponent(typeof(Interactable))]
public class SImpleConversationProp : MonoBehaviour
{
    public static SImpleConversationProp CurrentConversationProp { get; private set; }

    public LocalizedString speakerName = new LocalizedString("");
    public bool showName = true;
    public List<LocalizedString> lines = new List<LocalizedString>();
    public ESpeechBubbleType bubbleType = ESpeechBubbleType.Normal;
    public float bubbleHeight = 1.5f;
    /// <summary>How long a fully shown line stays before the next one.</summary>
    public float lineTime = 2.5f;

    private Interactable interactable;
    private UI_SpeechBubble currentBubble;
    private int lineIndex = -1;

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += StartConversation;
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= StartConversation;
        EndConversation();
    }

    private void Update()
    {
        // A bubble that timed out (despawned) moves the conversation on.
        if (lineIndex >= 0 && (!currentBubble || !currentBubble.IsSpawned))
        {
            ShowLine(lineIndex + 1);
        }
    }

    private void StartConversation(GameObject actor)
    {
        if (CurrentConversationProp && CurrentConversationProp != this)
        {
            CurrentConversationProp.EndConversation();
        }
        CurrentConversationProp = this;
        ShowLine(0);
    }

    private void ShowLine(int index)
    {
        if (currentBubble && currentBubble.IsSpawned) currentBubble.Despawn();
        currentBubble = null;

        if (index >= lines.Count)
        {
            EndConversation();
            return;
        }

        lineIndex = index;
        currentBubble = UnitAvatar.CreateSpeechBubble(bubbleType, transform, bubbleHeight, speakerName.ToString(), lines[index].ToString(), showName, lineTime);
    }

    public void SkipCurrentSpeechBubble()
    {
        if (lineIndex < 0) return;
        if (currentBubble && currentBubble.IsSpawned && !currentBubble.IsEOS)
        {
            currentBubble.Skip();
        }
        else
        {
            ShowLine(lineIndex + 1);
        }
    }

    private void EndConversation()
    {
        if (currentBubble && currentBubble.IsSpawned) currentBubble.Despawn();
        currentBubble = null;
        lineIndex = -1;
        if (CurrentConversationProp == this) CurrentConversationProp = null;
    }
}
