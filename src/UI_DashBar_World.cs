/*
 * Keeps a bar a quarter unit below the connected player, 11 units wide per dash charge, where
 * charges are the max minus currentDashCount.
 */
using TMPro;
using UnityEngine;

public class UI_DashBar_World : UIBase, IUIPlayerSettable
{
    PlayerAvatar player;

    private void Update()
    {
        if (player && player.CurrentDashModule)
        {
            transform.position = (Vector2)player.transform.position + new Vector2(0, -0.25f);
            var allCount = player.CurrentDashModule.MaxDashCount - player.CurrentDashModule.currentDashCount;
            rectTransform.sizeDelta = new Vector2(11 * allCount, 9f);
        }
    }

    public void Connect(GameObject playerObject)
    {
        player = playerObject.GetComponent<PlayerAvatar>();
    }

    public void Disconnect()
    {
        player = null;
    }
}
