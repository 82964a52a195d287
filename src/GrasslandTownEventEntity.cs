using UnityEngine;

/// <summary>
/// A quest board event of a town stage: the floor it takes place on, its threat, and the objective
/// (what to count and how many) that completes it.
/// </summary>
[CreateAssetMenu(fileName = "New Grassland Town Event", menuName = "Dungeon/GrasslandTownEvent")]
public class GrasslandTownEventEntity : ScriptableObject
{
    public enum EEventObjectiveType
    {
        BattleZoneClear,
        GatherQuestProp,
    }

    public string id = "";
    /// <summary>Essential events are always put on the board; the others are drawn at random.</summary>
    public bool isEssential;

    [Header("Floor")]
    public FloorGenerator floorPrefab;
    public EFloorThreatType threatType = EFloorThreatType.Battle;

    [Header("Objective")]
    public EEventObjectiveType eventObjectiveType = EEventObjectiveType.BattleZoneClear;
    public int targetObjectiveCount = 1;

    [Header("Text")]
    public LocalizedString eventName = new LocalizedString("TownEvent_AAA_Name");
    public LocalizedString eventDescription = new LocalizedString("TownEvent_AAA_Description");
    public LocalizedString objectiveText = new LocalizedString("TownEvent_AAA_Objective");
}
