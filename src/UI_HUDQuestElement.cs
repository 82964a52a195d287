using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD entry for one tracked quest: its name plus one row per objective, with a brief flash when it
/// appears.
/// </summary>
public class UI_HUDQuestElement : MonoBehaviour
{
	#region Fields

	public TextMeshProUGUI nameText;
	public Image flashImage;
	public UI_QuestObjectiveElement[] objectiveElements = new UI_QuestObjectiveElement[0];

	IQuest quest;

	#endregion

	#region Monobehaviour Messages

	/// <summary>
	/// Called once per game frame on any GameObject.
	/// </summary>
	private void Update()
	{
		// Fades the flash at 1 alpha unit per second, so the 0.2 start from OnEnable reaches 0
		// after about 0.2 seconds, then stays clamped at 0.
		Color flashImageColor = flashImage.color;
		flashImageColor.a -= Time.deltaTime * 1f;
		if (flashImageColor.a < 0) flashImageColor.a = 0;
		flashImage.color = flashImageColor;
	}

	/// <summary>
	/// Called on Unity's event bus of gameobject is activated.
	/// </summary>
	private void OnEnable()
	{
		flashImage.color = new Color(1, 1, 1, 0.2f);
		LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
	}

	/// <summary>
	/// Called on Unity's event bus of gameobject is deactivated.
	/// </summary>
	private void OnDisable()
	{
		LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
	}

	#endregion

	/// <summary>
	/// Make this panel display information about a given quest including its objectives and requirements.
	/// </summary>
	public void Connect(IQuest quest, List<QuestCheckMethod> objectives)
	{
		this.quest = quest;

		//Set the key quest text.
		nameText.text = quest.QuestName.ToString();

		//Disable all objective elements first.
		foreach (UI_QuestObjectiveElement objectiveElement in objectiveElements)
		{
			objectiveElement.gameObject.SetActive(false);
		}

		//Connect a number of quest objective element to as many objectives as this quest demands. Ignore the waste that can occur if more UI is loaded prior than necessary.
		for (int i = 0; i < objectives.Count; i++)
		{
			objectiveElements[i].gameObject.SetActive(true);
			objectiveElements[i].Connect(objectives[i]);
		}
	}

	/// <summary>
	/// Undo whatever was done in Connect. This panel's connector will soon get disabled.
	/// </summary>
	public void Disconnect()
	{
		// Only active rows were connected, so only those are disconnected.
		foreach (UI_QuestObjectiveElement objectiveElement in objectiveElements)
		{
			if (objectiveElement.gameObject.activeSelf == false)
				continue;

			objectiveElement.Disconnect();
		}
	}

	/// <summary>
	/// Assumes Connect ran before the element was enabled; otherwise quest is null here.
	/// </summary>
	private void OnLanguageChanged(string cultureAndLanguage)
	{
		nameText.text = quest.QuestName.ToString();
	}
}
