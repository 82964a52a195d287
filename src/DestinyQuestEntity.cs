using UnityEngine;

/// <summary>
/// A destiny quest: a chain of quests (nextQuest) whose clear is kept in the profile
/// ("DestinyQuest_{id}_Cleared"). An NPC with npcSocialID offers it through npcRoleForQuest
/// while it is acceptable; starting quests are accepted by every player on start.
/// </summary>
[CreateAssetMenu(fileName = "New Destiny Quest", menuName = "Quest/Destiny Quest")]
public class DestinyQuestEntity : ScriptableObject
{
    public string id = "";
    public LocalizedString questName = new LocalizedString("");
    public LocalizedString questDescription = new LocalizedString("");
    public QuestCheckMethod[] objectives = new QuestCheckMethod[0];
    public QuestCheckMethod[] failCriterias = new QuestCheckMethod[0];
    public QuestReward[] rewards = new QuestReward[0];
    public DestinyQuestEntity nextQuest;

    [Header("Offer")]
    public bool isStartingQuest;
    public string npcSocialID = "";
    public RoleGraph npcRoleForQuest;
    /// <summary>Destiny switches that all have to be on before the quest is offered.</summary>
    public string[] requiredDestinySwitches = new string[0];

    public bool IsAcceptable
    {
        get
        {
            foreach (string destinySwitch in requiredDestinySwitches)
            {
                if (!string.IsNullOrEmpty(destinySwitch) && !SwitchManager.GetDestinySwitch(destinySwitch, false))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
