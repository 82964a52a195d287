using UnityEngine;

/// <summary>
/// One step of the main story. It is cleared once its clear destiny switch is on, and it is a
/// current step while it is not cleared but every required step is. Side-story steps name the
/// stages of the quest board.
/// </summary>
[CreateAssetMenu(fileName = "New Main Quest Node", menuName = "Quest/Main Quest Node")]
public class MainQuestNodeEntity : ScriptableObject
{
    public string id = "";
    public LocalizedString[] objectiveNames = new LocalizedString[0];
    public string clearDestinySwitch = "";
    public MainQuestNodeEntity[] requiredNodes = new MainQuestNodeEntity[0];

    [Header("Chapter")]
    public int questChapterNum;
    public int subChapterNum;
    public bool isEndOfChapter;
    public string clearAchievementID = "";
    /// <summary>Race (world) a new run goes to while this step is current; -1 leaves it.</summary>
    public int targetRaceId = -1;
    public bool goToEachOtherSessionOnClear;

    [Header("Side Story")]
    public Sprite sideStoryIcon;
    public string[] relatedSideStoryStages;
}
