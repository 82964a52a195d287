/*
 * Binds a horizontal selection box to the loaded language list and stores the choice under
 * GamePlayLanguage.
 */
using UnityEngine;

public class UI_LanguageBox : MonoBehaviour
{
	public UI_HorizontalSelectionBox box;

	private void OnEnable()
	{
		box.OnValueChanged += HandleValueChanged;
		string language = LocalizationManager.English;

		if (OptionsBinding.Instance)
		{
			language = OptionsBinding.Instance.Options.GetString("GamePlayLanguage", LocalizationManager.English);
			// An unknown saved code falls back to English before the index lookup.
			if (!LocalizationManager.Instance.Languages.Contains(language)) language = LocalizationManager.English;
		}
		
		box.numberOfElements = LocalizationManager.Instance.Languages.Count;
		// Set without notify so opening the box does not reload the language.
		box.ChangeValueWithoutNotify(LocalizationManager.Instance.Languages.IndexOf(language));
	}

	private void OnDisable()
	{
		box.OnValueChanged -= HandleValueChanged;
	}

	/// <summary>
	/// Stores the choice only when options exist, but loads the language either way.
	/// </summary>
	private void HandleValueChanged(int idx)
	{
		if (OptionsBinding.Instance)
		{
			OptionsBinding.Instance.Options.SetString("GamePlayLanguage", LocalizationManager.Instance.Languages[idx]);
		}
		LocalizationManager.Instance.LoadLanguage(LocalizationManager.Instance.Languages[idx]);
	}
}
