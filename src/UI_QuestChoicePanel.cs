/*
 * Lists several quests to choose from. SetQuests stores the array and the accept callback;
 * OnOpened then creates one choice element per quest. OnClosed resets and destroys those elements
 * and drops the array, so SetQuests must be called again before each Open.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_QuestChoicePanel : UIBase
{
    private IQuest[] quests;
    private UI_QuestChoiceElement[] questElements;

    public UI_QuestChoiceElement prefab;
    public Transform contentsZone;

    private event System.Action<IQuest> OnAcceptQuest;

    public void SetQuests(IQuest[] q, System.Action<IQuest> onAcceptQuest)
    {
        quests = q;
        OnAcceptQuest = onAcceptQuest;
    }

    public override void OnOpened()
    {
        base.OnOpened();

        // Reads quests.Length, so opening without SetQuests having run fails here; an empty array
        // opens an empty list.
        questElements = new UI_QuestChoiceElement[quests.Length];
        for(int i = 0; i < quests.Length; i++)
        {
            var element = GameObject.Instantiate(prefab, contentsZone);
            element.SetQuest(quests[i], OnAcceptQuest);

            questElements[i] = element;
        }
    }

    public override void OnClosed()
    {
        base.OnClosed();
        Clear();

        quests = null;
        OnAcceptQuest = null;
    }

    private void Clear()
    {
        foreach(var element in questElements)
        {
            // Each row is reset before it is destroyed, so it lets go of its quest and callback.
            element.ResetQuest();
            Destroy(element.gameObject);
        }
        questElements = null;
    }
}
