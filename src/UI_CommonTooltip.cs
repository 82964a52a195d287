/*
 * A tooltip that shows an ITooltip's name as the title and its context as flavour text, hiding
 * either field when its text is empty.
 */
using TMPro;
using UnityEngine;

public class UI_CommonTooltip : UI_BaseTooltip
{
	public TextMeshProUGUI titleText;
	public TextMeshProUGUI flavorText;

	public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
	{
		base.Open(target, attached, offset, data);
		titleText.text = data.Name;
		titleText.gameObject.SetActive(titleText.text != "");
		flavorText.text = data.Context;
		flavorText.gameObject.SetActive(flavorText.text != "");
	}
}
