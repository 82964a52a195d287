/*
 * Fills a scrollable list with one selection row per side stage related to each given quest,
 * wiring every row to the same player and request position. Open shows the panel, then Clear
 * destroys the rows of any earlier opening before new ones are built. The first row, if any,
 * becomes the default selection for navigation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_SideStageSelectionPanel : UIBase
{
    public RectTransform contentsZone;
    public UI_SideStageSelectionElement prefab;
    public TextMeshProUGUI titleText;
    /// <summary>
    /// Tracks every spawned row so Clear can destroy them on the next opening.
    /// </summary>
    private List<UI_SideStageSelectionElement> sideStageSelectionElements = new List<UI_SideStageSelectionElement>();
    private PlayerAvatar playerAvatar;

    public void Open(IEnumerable<PlayerAvatar.QuestClearData> questClearDataList, PlayerAvatar playerAvatar, Vector3 requestPosition)
    {
        Open();
        Clear();

        foreach (var questClearData in questClearDataList)
        {
            foreach (var stageName in questClearData.quest.relatedSideStoryStages)
            {
                var element = Instantiate(prefab, contentsZone);
                // The clears still required: the opening player's own, or none once it is made.
                element.Initialize(playerAvatar, questClearData.quest, stageName, requestPosition, 1 - questClearData.clearedUserCount);
                sideStageSelectionElements.Add(element);
            }
        }

        // With no rows, the previous default selectable is left as it was.
        if (sideStageSelectionElements.Count > 0)
        {
            defaultSelectable = sideStageSelectionElements[0].gameObject;
        }
    }

    private void Clear()
    {
        foreach (var element in sideStageSelectionElements)
        {
            Destroy(element.gameObject);
        }
        sideStageSelectionElements.Clear();
    }

}
