/*
 * Shows a LocalizedString on a UI Text on the same object. The key is applied in Awake and
 * refreshed by ChangeKey and on every language change; the subscription is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
    public LocalizedString str = new LocalizedString("");

    private Text text;

    private void Awake()
    {
        text = GetComponent<Text>();
        ChangeKey(str.key);
        LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    public void ChangeKey(string key)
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
        // Without a Text component the key is still stored, but nothing is displayed.
        if (text != null)
        {
            text.text = str.ToString();
        }
    }
}
