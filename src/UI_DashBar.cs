/*
 * Draws dash charges, taken as MaxDashCount minus currentDashCount, as bars split into segments of
 * countPerSplit. The base bar is 11 units per charge up to one segment. The value bar is 11 units
 * per remaining charge plus 2 units, plus up to 7 more from cooldown progress. Its sprite is
 * chosen by the number of full segments, wrapping through valueSprites.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_DashBar : UIBase, IUIPlayerSettable
{
    PlayerAvatar player;

    public Image image;
    public Image valueImage;

    public Image nextValueImage;

    public int countPerSplit = 5;

    public Sprite[] valueSprites;

    // Update is called once per frame
    void Update()
    {
        if (player && player.CurrentDashModule)
        {
            var allCount = player.CurrentDashModule.MaxDashCount - player.CurrentDashModule.currentDashCount;
            
            var nextSegmentCount = allCount / countPerSplit;
            #region Slider
            // 기본 바
            image.rectTransform.sizeDelta = new Vector2(11 * Mathf.Min(player.CurrentDashModule.MaxDashCount, countPerSplit), 9f);

            // 현재 대쉬 횟수 바
            valueImage.rectTransform.sizeDelta = new Vector2(11 * (allCount % countPerSplit) + 2f + 7f * player.CurrentDashModule.cooldownTimer.Ratio, 9f);

            // 뒤에 있는 바
            valueImage.sprite = valueSprites.SafeRandomAccess(nextSegmentCount, ArrayExtensions.ERandomAccessType.Repeat);
            // A back bar appears once a full segment exists, e.g. 7 charges with 5 per split give
            // a value bar of 2 charges on sprite 1 over a full sprite 0 bar.
            if (allCount >= countPerSplit)
            {
                nextValueImage.enabled = true;
                nextValueImage.sprite = valueSprites.SafeRandomAccess(nextSegmentCount - 1, ArrayExtensions.ERandomAccessType.Repeat);
            }
            else
            {
                nextValueImage.enabled = false;
            }
            #endregion
        }
    }

    public void Connect(GameObject playerObject)
    {
        player = playerObject.GetComponent<PlayerAvatar>();
        // The back bar always spans one full segment.
        nextValueImage.rectTransform.sizeDelta = new Vector2(11 * countPerSplit, 9f);
    }

    public void Disconnect()
    {
        player = null;
    }
}
