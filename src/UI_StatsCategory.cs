/*
 * Groups status tooltip openers under a category name; UpdateStats hands the same stats hooker to
 * each child in array order.
 */
using UnityEngine;

public class UI_StatsCategory : MonoBehaviour
{
    public string categoryName = "";

    public UI_StatusTooltipOpener[] childs = new UI_StatusTooltipOpener[0];

    public void UpdateStats(AvatarStatsHooker hooker)
    {
        UI_StatusTooltipOpener[] array = childs;
        foreach (UI_StatusTooltipOpener obj in array)
        {
            obj.SetAvatar(hooker);
        }
    }
}
