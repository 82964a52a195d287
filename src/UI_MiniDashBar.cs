/*
 * Small dash gauge that reads the player's current dash module every frame. While currentDashCount
 * is 0, it collapses to zero width. Otherwise it widens to fit the maximum count, fills to the
 * remaining count and shows the cooldown ratio on a separate image. Connect only looks up the
 * PlayerAvatar, and Disconnect does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_MiniDashBar : MonoBehaviour, IUIPlayerSettable
{
    public Image dashBarValueImage;
    public RectTransform dashBarBackgroundImage;
    public Image lastDashImage;

    private PlayerAvatar playerAvatar;

    private void Update()
    {
        if (playerAvatar && playerAvatar.CurrentDashModule)
        {
            CharacterDash dashModule = playerAvatar.CurrentDashModule;
            if (dashModule)
            {
                var currentCount = dashModule.MaxDashCount - dashModule.currentDashCount;
                if (currentCount == dashModule.MaxDashCount)
                {
                    dashBarBackgroundImage.sizeDelta = new Vector2(0, 2.5f);
                    dashBarValueImage.rectTransform.sizeDelta = new Vector2(0, 1.5f);
                    lastDashImage.fillAmount = 0;
                }
                else
                {
                    // Each dash takes 2 units and the background one more; with max 3 and 1 left,
                    // the background is 7 wide and the value 2 wide.
                    dashBarBackgroundImage.sizeDelta = new Vector2(dashModule.MaxDashCount * 2 + 1, 2.5f);
                    dashBarValueImage.rectTransform.sizeDelta = new Vector2(currentCount * 2, 1.5f);
                    lastDashImage.fillAmount = dashModule.cooldownTimer.Ratio;
                }
            }
        }
    }

    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
    }

    public void Disconnect()
    {
    }
}
