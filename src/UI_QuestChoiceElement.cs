/*
 * One row in the quest choice list. It shows a quest's name and description and a reward icon for
 * every quest in its NextQuest chain. The Details button hands the quest and its accept callback
 * on to the accept panel.
 */
using UnityEngine;
using TMPro;

public class UI_QuestChoiceElement : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    public RectTransform rewardIconContentsZone;
    public GameObject questRewardIconPrefab;

    private IQuest quest;
    /// <summary>
    /// Only stored here and passed on, so the accept panel can report back to whoever built the
    /// choice list.
    /// </summary>
    private event System.Action<IQuest> OnAcceptQuest;

    public void SetQuest(IQuest q, System.Action<IQuest> onAcceptQuest)
    {
        quest = q;
        OnAcceptQuest = onAcceptQuest;

        nameText.text = quest.QuestName.ToString();
        descriptionText.text = quest.QuestDescription.ToString();
        for (IQuest currentQuest = quest; currentQuest != null; currentQuest = currentQuest.NextQuest)
        {
            foreach (var reward in currentQuest.GetQuestRewards())
            {
                var icon = Instantiate(questRewardIconPrefab, rewardIconContentsZone).GetComponent<UI_QuestRewardIcon>();
                icon.Initialize(reward);
            }
        }
    }

    public void ResetQuest()
    {
        quest = null;
        OnAcceptQuest = null;
    }

    public void DetailsButton()
    {
        // SetQuest has to come before Open because the panel's OnOpened reads the quest.
        UIManager.Instance.GetElement<UI_QuestAcceptPanel>().SetQuest(quest, OnAcceptQuest);

        UIManager.Instance.GetElement<UI_QuestAcceptPanel>().Open();
    }
}
