using UnityEngine;

/// <summary>
/// The mark over an NPC that offers a destiny quest. It stays above the NPC's head and goes away
/// with the NPC, once the quest can no longer be accepted or once its chain is cleared.
/// </summary>
public class DestinyQuestMarker : MonoBehaviour
{
    private UnitAI_NewBasic npc;
    private float height;
    private DestinyQuestEntity quest;

    public void Initialize(UnitAI_NewBasic npc, float height, DestinyQuestEntity quest)
    {
        this.npc = npc;
        this.height = height;
        this.quest = quest;
        Follow();
    }

    private void LateUpdate()
    {
        if (!npc || !quest || !quest.IsAcceptable || IsChainCleared())
        {
            Destroy(gameObject);
            return;
        }
        Follow();
    }

    /// <summary>The last quest of the chain is cleared in the profile: the NPC no longer offers it.</summary>
    private bool IsChainCleared()
    {
        DestinyQuestEntity last = quest;
        while (last.nextQuest)
        {
            last = last.nextQuest;
        }
        return SaveManager.Current.GetBool(string.Format("DestinyQuest_{0}_Cleared", last.id), false);
    }

    private void Follow()
    {
        if (npc) transform.position = npc.transform.position + Vector3.up * height;
    }
}
