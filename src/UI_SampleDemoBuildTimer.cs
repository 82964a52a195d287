/*
 * Shows the remaining sample-build time as mm:ss. The value is the ScreenFader's
 * SampleDemoBuildTime minus the player's sampleDemoBuildTimer, and it updates only while a player
 * is connected in a sample build. Connect opens the UI in that case.
 */
using TMPro;
using UnityEngine;

public class UI_SampleDemoBuildTimer : UIBase, IUIPlayerSettable
{
    public TextMeshProUGUI timerText;
    private PlayerAvatar playerAvatar;

    private void Update()
    {
        if (playerAvatar && ScreenFader.Instance && ScreenFader.Instance.SampleBuild)
        {

            // The remaining seconds are floored first, so 125.7 becomes 125 and displays as
            // "02:05".
            int dummyTimerRaw = Mathf.FloorToInt(ScreenFader.Instance.SampleDemoBuildTime - playerAvatar.sampleDemoBuildTimer);
            int dummyTimerMin = dummyTimerRaw / 60;
            int dummyTimerSec = dummyTimerRaw % 60;
            timerText.text = string.Format("{0:00}:{1:00}", dummyTimerMin, dummyTimerSec);
        }
    }

    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();

        if (ScreenFader.Instance && ScreenFader.Instance.SampleBuild)
        {
            Open();
        }
    }

    public void Disconnect()
    {
        playerAvatar = null;
    }
}
