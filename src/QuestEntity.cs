using UnityEngine;

/// <summary>
/// A quest given by an NPC: its objectives and fail criteria (QuestCheckMethod prefabs the
/// QuestController instantiates), its rewards and the quest that follows it.
/// </summary>
[CreateAssetMenu(fileName = "New Quest", menuName = "Quest/Quest")]
public class QuestEntity : ScriptableObject
{
    public string id = "";
    public LocalizedString questName = new LocalizedString("");
    public LocalizedString questDescription = new LocalizedString("");
    public QuestCheckMethod[] objectives = new QuestCheckMethod[0];
    public QuestCheckMethod[] failCriterias = new QuestCheckMethod[0];
    public QuestReward[] rewards = new QuestReward[0];
    public QuestEntity nextQuest;
}
