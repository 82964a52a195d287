/*
 * Finds the highest hard-mode score saved for any costume, with missing keys read as 0. It then
 * unlocks achievements at thresholds 1, 15 and 30, which add up. For example, a best score of 20
 * unlocks the first two.
 */
using UnityEngine;

public class UnlockSteamAchievementOnStart_HardMode : MonoBehaviour
{
	public string achievementID_HardMode_1  = "HARD_MODE_1";
	public string achievementID_HardMode_15 = "HARD_MODE_15";
	public string achievementID_HardMode_30 = "HARD_MODE_30";

	private void Start()
	{
		int highestHardModeScore = 0;

		foreach (var costume in CostumeDatabase.GetAll())
		{
			var score = SaveManager.Current.GetInt("HardModeClearedHighestPoint_Costume_" + costume.id, 0);
			if (score > highestHardModeScore)
			{
				highestHardModeScore = score;
			}
		}
		if(highestHardModeScore >= 1)
		{
			AchievementManager.UnlockAchievement(this.achievementID_HardMode_1);
		}
		if(highestHardModeScore >= 15)
		{
			AchievementManager.UnlockAchievement(this.achievementID_HardMode_15);
		}
		if(highestHardModeScore >= 30)
		{
			AchievementManager.UnlockAchievement(this.achievementID_HardMode_30);
		}
	}
}
