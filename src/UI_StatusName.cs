/*
 * Shows a stat's localized keyword label with an icon on the left, optionally in the keyword's
 * color. The text is rebuilt each time the component is enabled and again on every language change
 * while it is enabled.
 */
using TMPro;
using UnityEngine;

public class UI_StatusName : MonoBehaviour
{
    public string statKeyword = "";
    public TextMeshProUGUI text;
    public bool useKeywordColor = true;

    private KeywordEntity keywordEntity;

    private void OnEnable()
    {
        LocalizationManager.Instance.OnLanguageChanged += HandleLanguageChanged;
        UpdateText();
    }

    private void OnDisable()
    {
        LocalizationManager.Instance.OnLanguageChanged -= HandleLanguageChanged;
    }

    public void Initialize()
    {
        keywordEntity = KeywordDatabase.GetEntity(statKeyword);
    }

    private void HandleLanguageChanged(string language)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        // The keyword entity is looked up on first use, so the text works even when Initialize was
        // never called.
        if (keywordEntity == null)
        {
            Initialize();
        }

        text.text = KeywordDatabase.Convert(keywordEntity.Convert_leftIcon(useKeywordColor), false, true);
    }
}
