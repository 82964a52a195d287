/*
 * Reads the local observer's main quest progress after refreshing it and unlocks chapter
 * achievements for each stage reached. Chapters are checked in order, 1 to 3. Reaching the chapter
 * 3 stage also unlocks the clear achievements of every end-of-chapter quest node recorded as
 * cleared.
 */
using UnityEngine;

public class UnlockSteamAchievementOnStart_ChapterClear : MonoBehaviour
{
	public string		chater1AchievementID;
	public string		chater2AchievementID;
	public string		chater3AchievementID;

	private PlayerAvatar playerAvatar;
	private PlayerLocalDataStorage localDataStorage;

	private void Start()
	{
		playerAvatar = GameCamera.Instance.Observer;

		if (playerAvatar == null)
		{
			// Without an observer the component disables itself and unlocks nothing.
			enabled = false;
			return;
		}
		localDataStorage = playerAvatar.GetComponent<PlayerLocalDataStorage>();
		if (localDataStorage != null)
		{
			localDataStorage.UpdateMainQuestProgress();
			int mainQuestProgress = localDataStorage.mainQuestProgress;

			ChapterClearAchievement(mainQuestProgress);
		}
	}
	
	private void ChapterClearAchievement(int progress)
	{
		// A blank ID for an earlier chapter returns here and skips the later chapters.
		if (progress >= (int)MainQuestProgress.CH1_CLEAR_QUEST)
		{
			if (string.IsNullOrWhiteSpace(this.chater1AchievementID))
			{
				return;
			}
			AchievementManager.UnlockAchievement(this.chater1AchievementID);
		}

		if (progress >= (int)MainQuestProgress.CH2_CLEAR_QUEST)
		{
			if (string.IsNullOrWhiteSpace(this.chater2AchievementID))
			{
				return;
			}
			AchievementManager.UnlockAchievement(this.chater2AchievementID);
		}

		if (progress >= (int)MainQuestProgress.CH3_CLEAR_QUEST)
		{
			if (string.IsNullOrWhiteSpace(this.chater3AchievementID))
			{
				return;
			}
			AchievementManager.UnlockAchievement(this.chater3AchievementID);

			// Each end-of-chapter node that is cleared in the current save and has a non-blank
			// clear ID unlocks its own achievement.
			MainQuestNodeEntity[] mainQuestNodes = QuestDatabase.GetAllMainQuestNodes();

			foreach (MainQuestNodeEntity node in mainQuestNodes)
			{
				if (node.isEndOfChapter && QuestDatabase.IsMainQuestCleared(SaveManager.Current, node))
				{
					if( !string.IsNullOrWhiteSpace(node.clearAchievementID))
					{
						AchievementManager.UnlockAchievement(node.clearAchievementID);
					}
				}
			}
		}
	}
}
