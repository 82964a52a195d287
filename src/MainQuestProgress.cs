/// <summary>
/// Steps of the main story as PlayerLocalDataStorage.CalculateMainQuestProgress numbers them
/// (chapter 3 phases 1 to 6 are 6 to 11).
/// </summary>
public enum MainQuestProgress
{
    NONE = 0,
    PROLOGUE_CLEAR = 1,
    CH1_CLEAR_QUEST = 2,
    CH1_COMPLETE = 3,
    CH2_CLEAR_QUEST = 4,
    CH3_BEGIN = 5,
    CH3_CLEAR_QUEST = 11
}
