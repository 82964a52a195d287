/*
 * Shows targetObject only while the related quest is acceptable and the final quest in its
 * nextQuest chain has no cleared flag in the current save. The server works this out on start and
 * again on each checkDelayTimer tick, then writes it into a synced bool. HookValue applies that
 * bool to targetObject, and OnStartClient calls it once so a client matches the value it already
 * received.
 */
using Mirror;
using UnityEngine;

public class QuestRelatedObject : NetworkBehaviour
{
    public DestinyQuestEntity relatedQuest;
    public GameObject targetObject;
    public Timer checkDelayTimer = new Timer(0.2f);
    [SyncVar(hook=nameof(HookValue))]
    public bool currentValue;
    /// <summary>
    /// Assignments go through GeneratedSyncVarSetter with dirty bit 1, so changes are sent to
    /// clients.
    /// </summary>
    public bool NetworkcurrentValue { get => currentValue; set => GeneratedSyncVarSetter(value, ref currentValue, 1uL, HookValue); }

    public override void OnStartServer()
    {
        base.OnStartServer();
        if(relatedQuest.IsAcceptable)
        {
            var target = relatedQuest;
            // Follow nextQuest to the end of the chain; for A→B→C the cleared flag of C decides.
            while(target.nextQuest)
            {
                target = target.nextQuest;
            }

            if(SaveManager.Current.GetBool($"DestinyQuest_{target.id}_Cleared"))
            {
                NetworkcurrentValue = false;
            }
            else
            {
                NetworkcurrentValue = true;
            }
        }
        else
        {
            NetworkcurrentValue = false;
        }
    }
    public override void OnStartClient()
    {
        base.OnStartClient();
        HookValue(false, currentValue);
    }

    [ServerCallback]
    void Update()
    {
        if(!NetworkServer.active)
        {
            return;
        }
        // Re-evaluation runs only when the timer reports true, not every frame.
        if(checkDelayTimer.Update(Time.deltaTime))
        {
            if(relatedQuest.IsAcceptable)
            {
                var target = relatedQuest;
                while(target.nextQuest)
                {
                    target = target.nextQuest;
                }

                if(SaveManager.Current.GetBool($"DestinyQuest_{target.id}_Cleared"))
                {
                    NetworkcurrentValue = false;
                }
                else
                {
                    NetworkcurrentValue = true;
                }
            }
            else
            {
                NetworkcurrentValue = false;
            }
        }
    }
    void HookValue(bool oldValue, bool newValue)
    {
        // Null targetObject is skipped.
        if(targetObject)
        {
            targetObject.SetActive(newValue);
        }
    }
}
