/*
 * Shows an item category's icon and name in one row of a charm tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_CharmTooltipCategoryElement : MonoBehaviour
{
	public Image icon;
	public TextMeshProUGUI nameText;

	public void SetCategory(string category)
	{
		var categoryEntity = ItemDatabase.FindItemCategory(category);
		// For an unknown category, only the raw key is shown (empty for null) and the icon keeps
		// its previous sprite.
		if (categoryEntity == null)
		{
			nameText.text = category ?? "";
			return;
		}
		
		icon.sprite = categoryEntity.categoryIcon;
		nameText.text = $"{categoryEntity.categoryName}";
	}
}
