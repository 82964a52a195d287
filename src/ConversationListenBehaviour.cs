/*
 * Choice state for a listening unit: OpenChoices raises OnChoiceOpened with the options and keeps
 * the caller's callback, and CloseChoices clears IsInChoice and passes the picked index to that
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ConversationListenBehaviour : MonoBehaviour
{
    [Header("Choice")]
    private int chosenIdx = -1;
    public event Action<ConversationListenBehaviour, List<ConversationChoice>> OnChoiceOpened;
    public event Action<int> OnChoiceClosed;

    public UnitAvatar UnitAvatar { get; private set; }
    public bool IsInChoice { get; private set; }

    private void Awake()
    {
        UnitAvatar = GetComponent<UnitAvatar>();
    }

    public void OpenChoices(List<ConversationChoice> choices, Action<int> closeEvent)
    {
        IsInChoice = true;

        this.OnChoiceOpened?.Invoke(this, choices);

        chosenIdx = -1;
        // Plain assignment replaces every earlier subscriber, so only the latest opener receives
        // the index.
        this.OnChoiceClosed = closeEvent;
    }

    public void CloseChoices(int idx)
    {
        IsInChoice = false;

        chosenIdx = idx;
        this.OnChoiceClosed?.Invoke(chosenIdx);
    }
}
