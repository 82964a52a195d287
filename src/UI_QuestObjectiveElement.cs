/*
 * Line in a quest tracker for one objective. Connect subscribes to the objective's archive and
 * progress events, and Disconnect removes both. Progress updates rewrite the text and play an
 * optional sound. Clearing shows the clear mark with a short stamp animation that Update drives.
 * The text is also refreshed when the language changes.
 */
using UnityEngine;
using TMPro;
using FMODUnity;

public class UI_QuestObjectiveElement : MonoBehaviour
{
    public TextMeshProUGUI objectiveName;
    public RectTransform clearMark;

    private Timer clearMarkTimer = new Timer(0.2f);
    /// <summary>
    /// True only while the stamp animation runs; otherwise Update holds the mark at its resting
    /// 10x10 size.
    /// </summary>
    private bool stamping = false;

    public StudioEventEmitter progressUpdateSoundEvent;
    public StudioEventEmitter clearSoundEvent;

    public QuestCheckMethod Objective
    {
        get; private set;
    }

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
        if (stamping)
        {
            // The mark shrinks from 60 to 10 over the 0.2-second timer; a ratio of 0.5 gives 35.
            // The ratio is read before the timer advances, so each frame shows the previous
            // frame's progress.
            float targetSize = Mathf.Lerp(60.0f, 10.0f, clearMarkTimer.Ratio);
            clearMark.sizeDelta = new Vector2(targetSize, targetSize);
            if (clearMarkTimer.Update(Time.deltaTime))
            {
                stamping = false;
            }
        }
        else
        {
            clearMark.sizeDelta = new Vector2(10.0f, 10.0f);
        }
    }

    public void Connect(QuestCheckMethod objective)
    {
        Objective = objective;
        Objective.OnArchive += OnObjectiveCleared;
        Objective.OnProgressUpdated += OnObjectiveProgressUpdated;

        objectiveName.text = objective.GetObjectiveString();
        // The clear mark stays hidden until the objective reports it is archived.
        clearMark.gameObject.SetActive(false);
    }

    public void Disconnect()
    {
        Objective.OnArchive -= OnObjectiveCleared;
        Objective.OnProgressUpdated -= OnObjectiveProgressUpdated;
        // Cleared after unsubscribing, because the handlers and OnLanguageChanged both read
        // Objective.
        Objective = null;
    }

    private void OnObjectiveProgressUpdated(QuestCheckMethod objective)
    {
        objectiveName.text = objective.GetObjectiveString();
        if (progressUpdateSoundEvent)
        {
            progressUpdateSoundEvent.Play();
        }
    }

    private void OnObjectiveCleared(QuestCheckMethod objective)
    {
        clearMark.gameObject.SetActive(true);
        stamping = true;
        // Restarting the timer lets a repeated clear event play the stamp again from full size.
        clearMarkTimer.SetTimer(0.0f);
        if (clearSoundEvent)
        {
            clearSoundEvent.Play();
        }
    }

    private void OnLanguageChanged(string cultureAndLanguage)
    {
        objectiveName.text = Objective.GetObjectiveString();
    }
}
