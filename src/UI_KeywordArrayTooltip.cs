/*
 * Fills tooltip rows from a KeywordArray: all name, context and icon slots are hidden, then one
 * row per element is shown and filled. Any other data logs a warning and leaves the slots
 * untouched.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_KeywordArrayTooltip : UI_BaseTooltip
{
	public TextMeshProUGUI[] nameTexts = new TextMeshProUGUI[0];
	public TextMeshProUGUI[] contextTexts = new TextMeshProUGUI[0];
	public Image[] iconImages = new Image[0];

	public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
	{
		base.Open(target, attached, offset, data);

		if (data is not KeywordArray source)
		{
			Debug.LogWarning("키워드 배열이 표시되지 않았습니다.");
			return;
		}

		foreach (TextMeshProUGUI i in nameTexts) { i.gameObject.SetActive(false); }
		foreach (TextMeshProUGUI i in contextTexts) { i.gameObject.SetActive(false); }
		foreach (Image i in iconImages) { i.gameObject.SetActive(false); }

		// Elements must not outnumber any of the three slot arrays, or indexing throws.
		for (int i = 0; i < source.elements.Length; i++)
		{
			nameTexts[i].gameObject.SetActive(true);
			contextTexts[i].gameObject.SetActive(true);
			iconImages[i].gameObject.SetActive(true);

			nameTexts[i].text = source.elements[i].name;
			contextTexts[i].text = source.elements[i].context;
			iconImages[i].sprite = source.elements[i].icon;
			if (iconImages[i].sprite)
			{
				iconImages[i].color = Color.white;
			}
			else
			{
				// A missing sprite gets a clear color so no blank white box shows.
				iconImages[i].color = new Color(0,0,0,0);
			}
		}
	}
}
