using UnityEngine;

/// <summary>
/// The mark over an NPC that offers a destiny quest. It stays above the NPC's head and goes away
/// with the NPC or once the quest can no longer be accepted.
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
        if (!npc || !quest || !quest.IsAcceptable)
        {
            Destroy(gameObject);
            return;
        }
        Follow();
    }

    private void Follow()
    {
        if (npc) transform.position = npc.transform.position + Vector3.up * height;
    }
}
