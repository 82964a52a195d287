/*
 * Detail panel for accepting one quest. SetQuest must run before Open: it stores the quest and an
 * optional callback, and it builds reward icons for the quest and every quest chained after it.
 * OnOpened fills the name and description. AcceptQuest tells the player's QuestController, invokes
 * the callback, and closes. OnClosed forgets the quest and the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_QuestAcceptPanel : UIBase, IUIPlayerSettable
{
    private IQuest quest;
    private event System.Action<IQuest> OnAcceptQuest;
    /// <summary>
    /// Tracked so the next SetQuest can destroy the icons from the previous quest.
    /// </summary>
    private List<UI_QuestRewardIcon> icons = new List<UI_QuestRewardIcon>();

    public TextMeshProUGUI questNameText;
    public TextMeshProUGUI questDescriptionText;

    public GameObject questRewardIconPrefab;
    public RectTransform rewardIconContentZone;

    private QuestController questController;

    public override void OnOpened()
    {
        base.OnOpened();

        questNameText.text = quest.QuestName.ToString();
        questDescriptionText.text = quest.QuestDescription.ToString();
    }

    public override void OnClosed()
    {
        base.OnClosed();

        quest = null;
        OnAcceptQuest = null;
    }

    public void Connect(GameObject playerObject)
    {
        questController = playerObject.GetComponent<QuestController>();
    }

    public void Disconnect()
    {
        questController = null;
    }

    public void SetQuest(IQuest q, System.Action<IQuest> onAcceptQuest)
    {
        ClearIcons();

        quest = q;
        OnAcceptQuest = onAcceptQuest;
        // Follows NextQuest until null, so the rewards of the whole chain are shown. A chain of
        // two quests with two rewards each gives four icons.
        for (IQuest currentQuest = quest; currentQuest != null; currentQuest = currentQuest.NextQuest)
        {
            foreach (var reward in currentQuest.GetQuestRewards())
            {
                var icon = Instantiate(questRewardIconPrefab, rewardIconContentZone).GetComponent<UI_QuestRewardIcon>();
                icon.Initialize(reward);
                icons.Add(icon);
            }
        }
    }

    public void AcceptQuest()
    {
        // The second argument is false, the same value the notification treats as a fresh,
        // non-continued acceptance.
        questController.AcceptQuest(quest, false);

        // The callback runs before Close, while quest and OnAcceptQuest are still set.
        OnAcceptQuest?.Invoke(quest);

        Close();
    }

    private void ClearIcons()
    {
        foreach (var icon in icons)
        {
            Destroy(icon.gameObject);
        }

        icons.Clear();
    }
}
