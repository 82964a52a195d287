/*
 * Displays one quest-board event's title and objective, refreshes both texts on a language change
 * while active, and shows a completed mark. SetEvent must have stored an event before a language
 * change arrives, because the handler reads that stored entity.
 */
using System;
using TMPro;
using UnityEngine;

public class UI_HUDQuestElement_FromQuestBoard : MonoBehaviour
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;
    public GameObject completedMark;
    [NonSerialized] public FloorGenerator floorGenerator;

    private bool isCompleted = false;
	public bool IsCompleted => isCompleted;

    private GrasslandTownEventEntity eventEntity;
    #region Monobehaviour Messages

    /// <summary>
    /// Called on Unity's event bus of gameobject is activated.
    /// </summary>
    private void OnEnable()
    {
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

    public void SetEvent(FloorGenerator floorGenerator, GrasslandTownEventEntity eventEntity)
	{
        this.floorGenerator = floorGenerator;
        this.eventEntity = eventEntity;
        titleText.text = eventEntity.eventName.ToString();
        descriptionText.text = eventEntity.objectiveText.ToString();
    }

    public void MarkAsCompleted()
	{
        // Completion is one-way: repeated calls do nothing, and nothing here clears the flag or
        // hides the mark.
        if (!isCompleted)
        {
            isCompleted = true;
            completedMark.SetActive(true);
        }
	}

    private void OnLanguageChanged(string cultureAndLanguage)
    {
        titleText.text = eventEntity.eventName.ToString();
        descriptionText.text = eventEntity.objectiveText.ToString();
    }
}
