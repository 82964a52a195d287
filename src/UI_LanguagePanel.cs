using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Language choice: one button per language the localization manager knows, named in that
/// language and written in its font. A button loads its language and closes the panel.
/// </summary>
public class UI_LanguagePanel : UIBase
{
    public UI_LanguageButton buttonPrefab;
    public RectTransform buttonContainer;

    private readonly List<UI_LanguageButton> buttons = new List<UI_LanguageButton>();

    public override void OnOpened()
    {
        base.OnOpened();

        foreach (UI_LanguageButton button in buttons)
        {
            if (button)
                Destroy(button.gameObject);
        }
        buttons.Clear();

        LocalizationManager manager = LocalizationManager.Instance;
        if (manager == null || !buttonPrefab)
            return;

        foreach (string language in manager.Languages)
        {
            UI_LanguageButton button = Instantiate(buttonPrefab, buttonContainer ? buttonContainer : rectTransform);
            button.gameObject.SetActive(true);

            string languageName = manager.LanguageNames.TryGetValue(language, out string n) ? n : language;
            manager.fontAssets.TryGetValue(language, out TMP_FontAsset font);
            button.SetLanguage(this, language, languageName, font);

            buttons.Add(button);
        }

        if (buttons.Count > 0)
        {
            defaultSelectable = buttons[0].gameObject;
            DoControlSelection(defaultSelectable);
        }
    }
}
