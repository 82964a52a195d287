/*
 * Unlocks the achievement of every configured boss whose saved "BossCleared_" counter is above
 * zero. Entries with no boss or a blank ID are skipped, so one bad entry does not stop the rest.
 * This runs once, in Start.
 */
using UnityEngine;

public class UnlockSteamAchievementOnStart_BossClear : MonoBehaviour
{
	[System.Serializable]
	public struct BossAchievement
	{
		public SocialIDEntity bossSocialID;
		public string achievementID;
	}
	public BossAchievement[] bossAchievements;

	private void Start()
	{
		if (bossAchievements == null || bossAchievements.Length == 0) return;
		foreach (var bossAchievement in bossAchievements)
		{
			if (bossAchievement.bossSocialID == null ||
				string.IsNullOrWhiteSpace(bossAchievement.achievementID))
			{
				continue;
			}

			// The key matches the one MolelandRootProp reads, built from the boss asset's name.
			if (SaveManager.Current.GetInt("BossCleared_" + bossAchievement.bossSocialID.name) > 0)
			{
				AchievementManager.UnlockAchievement(bossAchievement.achievementID);
			}
		}
	}
}
