/*
 * A button bound to one language code: SelectLanguage loads that language at once, then saves it
 * as GamePlayLanguage and closes the panel, directly when no message box holder exists, or only
 * after a yes answer to a prompt of the language name with a question mark.
 */
using System;
using UnityEngine;
using Steamworks;
using TMPro;

public class UI_LanguageButton : MonoBehaviour
{
	public UI_LanguagePanel panel;
	public TextMeshProUGUI text;
	public string connected = "";

	public void SetLanguage(UI_LanguagePanel parent, string languageCode, string name, TMP_FontAsset font)
	{
		panel = parent;
		text.text = name;
		connected = languageCode;

		if (font) text.font = font;
	}

	public void SelectLanguage()
	{
		LocalizationManager.Instance.LoadLanguage(connected);

		if (!UIManager.Instance.GetElement<UI_MessageBoxHolder>())
		{
			// Save errors are logged, not thrown, so the panel still closes.
			try
			{
				if (OptionsBinding.Instance)
				{
					OptionsBinding.Instance.Options.SetString("GamePlayLanguage", connected);
					OptionsBinding.Instance.Options.Save();
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}

			panel.Close();
		}
		else
		{
			UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(text.text + "?",
				() =>
				{
					try
					{
						if (OptionsBinding.Instance)
						{
							OptionsBinding.Instance.Options.SetString("GamePlayLanguage", connected);
							OptionsBinding.Instance.Options.Save();
						}
					}
					catch (Exception e)
					{
						UnityEngine.Debug.LogException(e);
					}

					panel.Close();
				});
		}
	}
}
