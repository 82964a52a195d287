/*
 * Tracks language changes for a UI Text on the same object. It subscribes to LocalizationManager
 * in Awake, applies the current language once in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedFont : MonoBehaviour
{
    private Text text;

    private void Awake()
    {
        text = GetComponent<Text>();
        LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void Start()
    {
        OnLanguageChanged(LocalizationManager.Instance.CurrentLanguage);
    }

    private void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged(string language)
    {
        
    }
}
