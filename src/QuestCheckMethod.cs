using System;
using UnityEngine;

/// <summary>
/// Base of a quest objective or fail criterion. The QuestController instantiates one per
/// objective, Connects it to the quest (subclasses subscribe to the avatar's events there) and
/// Disconnects it when the quest ends. Archive marks it done once and raises OnArchive;
/// UpdateObjectiveProgress tells the HUD to redraw the objective text.
/// </summary>
public abstract class QuestCheckMethod : MonoBehaviour
{
    /// <summary>Objective text; subclasses fill in their counters (e.g. {COUNTER}/{GOAL}).</summary>
    public LocalizedString objectiveString = new LocalizedString("");

    public QuestController Controller { get; private set; }
    public IQuest Quest { get; private set; }
    public bool IsArchived { get; private set; }

    public event Action<QuestCheckMethod> OnArchive;
    public event Action<QuestCheckMethod> OnProgressUpdated;

    private bool isConnected;

    public virtual void Connect(QuestController controller, IQuest quest)
    {
        Controller = controller;
        Quest = quest;
        IsArchived = false;
        isConnected = true;
    }

    public virtual void Disconnect()
    {
        isConnected = false;
    }

    public virtual string GetObjectiveString()
    {
        return objectiveString.ToString();
    }

    private void Update()
    {
        if (isConnected && !IsArchived)
        {
            OnUpdate();
        }
    }

    /// <summary>Called every frame while connected and not yet archived.</summary>
    protected virtual void OnUpdate()
    {
    }

    protected void Archive()
    {
        if (IsArchived)
        {
            return;
        }
        IsArchived = true;
        OnArchive?.Invoke(this);
    }

    protected void UpdateObjectiveProgress()
    {
        OnProgressUpdated?.Invoke(this);
    }
}
