/// <summary>
/// Steps of the main story as PlayerLocalDataStorage.CalculateMainQuestProgress numbers them
/// (chapter 3 phases 1 to 6 are 6 to 11).
/// </summary>
public enum MainQuestProgress
{
    NONE = 0,
    CH1_CLEAR_QUEST = 2,
    CH2_CLEAR_QUEST = 4,
    CH3_CLEAR_QUEST = 11
}
