/*
 * Banner shown when the player accepts a new quest. Connect subscribes to the player's
 * QuestController. Each non-continued acceptance closes any banner already showing, stores the
 * quest, and reopens. OnOpened resets both timers and fills and sizes the texts. Update then steps
 * a four-state fade: it waits for an empty UI control stack, fades in, holds, fades out, and
 * closes. OnClosed drops the quest, and text is refreshed whenever the language changes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_QuestAcceptNotification : UIBase, IUIPlayerSettable
{
    private Timer fadeInTimer = new Timer(0.44f);
    private Timer waitingTimer = new Timer(3f);
    /// <summary>
    /// 0 waits for the control stack, 1 fades in, 2 holds, 3 fades out and closes.
    /// </summary>
    private int fadeState = 0;

    public CanvasGroup canvasGroup;
    public Image nameLabelImage;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI subNameText;

    private QuestController questController;
    private IQuest quest;

    private void OnEnable()
    {
        LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDisable()
    {
        LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    private void Update()
    {
        switch (fadeState)
        {
            case 0:
                // The banner stays invisible while any UI sits on the control stack, so it never
                // fades in over an open menu.
                if (UIManager.Instance.CurrentControlStack == null || UIManager.Instance.CurrentControlStack.Count == 0)
                {
                    fadeState = 1;
                }
                break;
            case 1:
                if (fadeInTimer.Update(Time.deltaTime))
                {
                    fadeState = 2;
                    canvasGroup.alpha = 1.0f;
                }
                else
                {
                    canvasGroup.alpha = fadeInTimer.Ratio;
                }
                break;
            case 2:
                // Alpha is pinned to 1 for the whole hold, which lasts the 3-second waitingTimer.
                if (waitingTimer.Update(Time.deltaTime))
                {
                    fadeState = 3;
                }
                canvasGroup.alpha = 1.0f;
                break;
            case 3:
                // The fade-out reuses fadeInTimer with delta time tripled, so it advances three
                // times faster than the fade-in did.
                if (fadeInTimer.Update(Time.deltaTime * 3.0f))
                {
                    canvasGroup.alpha = 0.0f;
                    Close();
                }
                else
                {
                    canvasGroup.alpha = 1.0f - fadeInTimer.Ratio;
                }
                break;
        }

    }

    public override void OnOpened()
    {
        base.OnOpened();

        // Both timers are zeroed so a banner reopened mid-fade starts again from state 0 at alpha
        // 0.
        fadeInTimer.SetTimer(0.0f);
        waitingTimer.SetTimer(0.0f);
        fadeState = 0;
        canvasGroup.alpha = 0;
        nameText.text = quest.QuestName.ToString();
        // The name text is widened to its preferred width, and the label image below is set 70
        // units wider than the text. A 200-wide name gives a 270-wide label.
        nameText.rectTransform.sizeDelta = new Vector2(nameText.preferredWidth, nameText.rectTransform.sizeDelta.y);

        subNameText.text = quest.QuestDescription.ToString();

        nameLabelImage.rectTransform.sizeDelta = new Vector2(nameText.preferredWidth + 70, nameLabelImage.rectTransform.sizeDelta.y);
    }

    public override void OnClosed()
    {
        base.OnClosed();

        quest = null;
    }

    public void Connect(GameObject playerObject)
    {
        questController = playerObject.GetComponent<QuestController>();
        // Disconnect removes this same handler, so the two calls must be paired.
        questController.OnQuestAccepted += OnQuestAccepted;
    }

    public void Disconnect()
    {
        questController.OnQuestAccepted -= OnQuestAccepted;
        questController = null;
    }

    public void SetQuest(IQuest quest)
    {
        this.quest = quest;
    }

    private void OnQuestAccepted(IQuest quest, bool continued)
    {
        // Continued quests are ignored, so only fresh acceptances show the banner.
        if (continued)
        {
            return;
        }

        // Closing first lets Open run OnOpened again with the new quest and reset the fade.
        if (IsOpened)
        {
            Close();
        }
        SetQuest(quest);
        Open();
    }

    /// <summary>
    /// Repeats the text and sizing steps of OnOpened so the label width matches the new language.
    /// </summary>
    private void OnLanguageChanged(string cultureAndLanguage)
    {
        nameText.text = quest.QuestName.ToString();
        nameText.rectTransform.sizeDelta = new Vector2(nameText.preferredWidth, nameText.rectTransform.sizeDelta.y);

        subNameText.text = quest.QuestDescription.ToString();

        nameLabelImage.rectTransform.sizeDelta = new Vector2(nameText.preferredWidth + 70, nameLabelImage.rectTransform.sizeDelta.y);
    }
}
