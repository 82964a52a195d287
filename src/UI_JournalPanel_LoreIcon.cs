/*
 * A lore list entry: Initialize shows the entity's journal title, sets a background sprite by
 * index and stores a callback, which runs with the entity whenever the entry is selected, by
 * pointer or navigation. Initialize must run before CheckCategory.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UI_JournalPanel_LoreIcon : MonoBehaviour, ISelectHandler
{
	public TextMeshProUGUI text;
	public Image backgroundImage;
	public Sprite[] backgroundSprites = new Sprite[0];

	private LoreEntity loreEntity;
	private System.Action<LoreEntity> onClick;
	
	public void Initialize(LoreEntity loreEntity, System.Action<LoreEntity> onClick, int backgroundIndex = 0)
	{
		text.text = loreEntity.journalTitle.ToString();
		this.loreEntity = loreEntity;
		this.onClick = onClick;
		
		if (backgroundImage != null && backgroundSprites.Length > 0)
		{
			// backgroundIndex must be within backgroundSprites.
			backgroundImage.sprite = backgroundSprites[backgroundIndex];
		}
	}

	public void OnSelect(BaseEventData eventData)
	{
		onClick?.Invoke(loreEntity);
	}

	public void CheckCategory(string category)
	{
		// Entries without a category appear only under Etc.
		if (string.IsNullOrEmpty(loreEntity.category))
		{
			if (category == "Etc")
			{
				this.gameObject.SetActive(true);
			}
			else
			{
				this.gameObject.SetActive(false);
			}
		}
		else if(loreEntity.category == category)
		{
			this.gameObject.SetActive(true);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}
	
	public LoreEntity GetLoreEntity()
	{
		return loreEntity;
	}
}
