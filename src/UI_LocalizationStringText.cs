using TMPro;
using UnityEngine;

/// <summary>
/// A TextMesh Pro text showing the localized string of a key, written again when the language
/// changes.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class UI_LocalizationStringText : MonoBehaviour
{
    public LocalizedString str = new LocalizedString("");

    private TextMeshProUGUI text;

    private void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
        UpdateText();
        LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// Shows the string of another key.
    /// </summary>
    public void UpdateKey(string key)
    {
        str.key = key;
        UpdateText();
    }

    private void OnLanguageChanged(string language)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        if (!text)
            text = GetComponent<TextMeshProUGUI>();

        if (text)
            text.text = str.ToString();
    }
}
