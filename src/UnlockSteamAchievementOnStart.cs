/*
 * Unlocks one achievement on Start. A blank achievement ID skips it, and a destiny switch gates it
 * only when a switch ID is given.
 */
using UnityEngine;

public class UnlockSteamAchievementOnStart : MonoBehaviour
{

	[SerializeField] private string relatedDestinySwitchId = "";
	[SerializeField] private string achievementId = "";

	private void Start()
	{
		if (string.IsNullOrWhiteSpace(this.achievementId))
		{
			return;
		}

		if (string.IsNullOrWhiteSpace(this.relatedDestinySwitchId) ||
			SwitchManager.GetDestinySwitch(this.relatedDestinySwitchId))
		{
			AchievementManager.UnlockAchievement(this.achievementId);
		}
	}
}
