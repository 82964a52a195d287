/*
 * Shows an item category's icon and name and, when selected, opens the synergy tooltip for that
 * category, then attaches it to tooltipPosition, which the owner must assign. Deselecting only
 * clears Showing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UI_JournalSetEffectIcon : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
	private string categoryName = "";
	private RectTransform _rectTransform;

	public Image iconImage;
	public TextMeshProUGUI categoryNameText;
	[HideInInspector] public RectTransform tooltipPosition;

	public bool Showing { get; set; }
	public UI_BaseTooltip LastTooltip { get; set; }
	public RectTransform rectTransform => _rectTransform;
	public string CategoryName => categoryName;
	
	private void Awake()
	{
		// Cached so rectTransform can serve as the tooltip anchor; it is null before Awake.
		_rectTransform = GetComponent<RectTransform>();
	}
	
	public void Initialize(string categoryName)
	{
		this.categoryName = categoryName;
		var itemGroupEntity = ItemDatabase.FindItemCategory(categoryName);
		iconImage.sprite = itemGroupEntity.categoryIcon;
		categoryNameText.text = $"{itemGroupEntity.categoryName}";
		
	}

	public void OnSelect(BaseEventData eventData)
	{
		var data = ItemDatabase.FindItemCategory(categoryName);
		SynergyTooltipData tooltipData = new SynergyTooltipData
		{
			itemCategory = data,
			comboCount = 999,
			showDropBonus = false
		};
		
		// The offset is half the icon's size, e.g. (100, 50) for a 200 by 100 icon.
		UIManager.Instance.GetElement<UI_SynergyTooltip>().Open(this, rectTransform, rectTransform.sizeDelta * 0.5f, tooltipData);
		UIManager.Instance.GetElement<UI_SynergyTooltip>().AttachToUITarget(tooltipPosition);
	}

	public void OnDeselect(BaseEventData eventData)
	{
		Showing = false;
	}
	
	public void UpdateCategoryNameText()
	{
		// Re-reads only the name; the icon sprite stays as Initialize set it.
		var itemGroupEntity = ItemDatabase.FindItemCategory(categoryName);
		categoryNameText.text = $"{itemGroupEntity.categoryName}";
	}
}
