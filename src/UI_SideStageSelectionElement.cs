/*
 * One row in the side-stage list. Initialize fills its title, icon and enabled state from a quest,
 * and GoToStage asks the server to load that stage at the stored request position.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using System.Text;

public class UI_SideStageSelectionElement : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI titleText;
    public Image iconImage;
    public PlayerAvatar playerAvatar;
    public MainQuestNodeEntity quest;
    public string stageName = "";
    public Vector3 requestPosition = Vector3.zero;
    public LocalizedString completePostfix = new LocalizedString("UI_SideStageSelectionElement_CompletePostfix");

    public void Initialize(PlayerAvatar playerAvatar, MainQuestNodeEntity quest, string stageName, Vector3 requestPosition, int requireClearCount)
    {
        this.playerAvatar = playerAvatar;
        this.quest = quest;
        this.stageName = stageName;
        this.requestPosition = requestPosition;

        if (quest)
        {
            StringBuilder sb = new StringBuilder();
            // Each objective becomes one line after keyword conversion, and TrimEnd drops the
            // trailing newline that AppendLine leaves after the last one.
            foreach (var objective in quest.objectiveNames)
            {
                sb.AppendLine(KeywordDatabase.Convert(objective.ToString(), true, true));
            }
            titleText.text = sb.ToString().TrimEnd();
            iconImage.sprite = quest.sideStoryIcon;
        }
        else
        {
            iconImage.sprite = null;
            titleText.text = stageName + "(UNKNOWN QUEST)";
        }

        // The panel passes 1 minus the cleared count. With one clear that is 0, so the row is
        // greyed, gets the yellow complete suffix and cannot be clicked. With no clears it is 1,
        // and the row stays white and clickable.
        if (requireClearCount <= 0)
        {
            titleText.color = Color.gray;
            titleText.text += Loc._("#SeparatorSpace") + "<color=yellow>"+completePostfix.ToString() + "</color>";
            button.interactable = false;
        }
        else
        {
            titleText.color = Color.white;
            button.interactable = true;
        }
    }

    public void GoToStage()
    {
        // Only the server side loads the stage; anywhere else the request is just logged and
        // nothing moves.
        if (playerAvatar.isServer)
        {
            playerAvatar.ServerLoadStage(requestPosition, stageName);
        }
        else
        {
            Debug.Log("<color=red>Server에서만 이동할 수 있습니다.</color>");
        }
    }
}
