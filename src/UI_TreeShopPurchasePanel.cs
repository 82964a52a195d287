/*
 * Shows the result screen after a tree shop purchase: the item's name, unlock text, icon and, for
 * item unlocks, one icon per unlocked item. Open resets the fade, rebuilds the icons and hides the
 * close button. Update then fades the panel in and, after a fixed delay, shows the close button
 * and allows closing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FMODUnity;

public class UI_TreeShopPurchasePanel : UIBase
{
	private Timer changeClosableTimer = new(1.1f);

	public TextMeshProUGUI nameText;
	public TextMeshProUGUI descriptionText;

	public Image backgrounImage;
	/// <summary>
	/// The background colour is captured on the first Open only. Every later Open restores it,
	/// undoing any SetBackgroundColor tint.
	/// </summary>
	private Color backgroundDefaultColor;

	public Image iconImage;

	public GameObject tempSelectable;
	public Button button;
	private bool closable;
	
	public RectTransform itemUnlockZone;
	public RectTransform itemIconContentZone;
	public UI_ItemIcon itemIconPrefab;

	public List<UI_ItemIcon> itemIcons = new();
	
	public int unlockZoneDefaultSize = 42;
	public int unlockZoneMaxSize = 76;
	public int unlockZoneAddLineSize = 34;
	
	//Sound
	public StudioEventEmitter unlockItem;

	private bool initializedDefaultColor;

	private void Update()
	{
		// Fades in at 1.75 alpha per second, so it reaches full opacity about 0.57 s after Open
		// sets the alpha to 0.
		canvasAlpha += Time.deltaTime * 1.75f;
		if (canvasAlpha > 1f)
		{
			canvasAlpha = 1f;
		}

		CanvasGroup.alpha = canvasAlpha;

		if (!closable)
		{
			if (changeClosableTimer.Update(Time.deltaTime))
			{
				button.gameObject.SetActive(true);

				// When Open left no default selectable, which is every case except item unlocks,
				// the revealed button becomes the focus.
				if (!defaultSelectable)
				{
					defaultSelectable = button.gameObject;
					DoControlSelection(defaultSelectable);
				}

				closable = true;
			}
		}
		else
		{
			if (ControlsChangeHandler.Current.IsUsingKeyboardAndMouse)
			{
				if (UIInputModule.currentModule.submit.action.WasPressedThisFrame())
				{
					// With keyboard and mouse, a submit press closes the panel after 0.25 s.
					Invoke(nameof(Close), 0.25f);
				}
			}
		}
	}

	public float canvasAlpha = 1f;
	
	public void Open(TreeShopItemEntity item)
	{
		if (!initializedDefaultColor)
		{
			backgroundDefaultColor = backgrounImage.color;
		}
		
		initializedDefaultColor = true;

		backgrounImage.color  = backgroundDefaultColor;
		
		changeClosableTimer.SetTimer(0f);
		closable = false;
		
		button.gameObject.SetActive(false);
		defaultSelectable = null;

		nameText.text = item.aName.ToString();
		descriptionText.text = item.anUnlockDescription.ToString();
		iconImage.sprite = item.icon;
		iconImage.rectTransform.sizeDelta =
				new Vector2(iconImage.preferredWidth, iconImage.preferredHeight) * 2f;
		
		UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0.9f, 0.9f, 0.9f, 0.05f), 0.25f,
				EFlashScreenTImeType.SCALED);

		foreach (var i in itemIcons)
		{
			Destroy(i.gameObject);
		}
		
		itemIcons.Clear();

		itemUnlockZone.gameObject.SetActive(item.behaviour == TreeShopItemEntity.EBehaviour.UnlockItem);

		if (item.behaviour == TreeShopItemEntity.EBehaviour.UnlockItem)
		{
			// Item unlocks keep focus on tempSelectable, so Update does not move it to the button.
			defaultSelectable = tempSelectable;
		}

		// Integer division makes this 0 below 11 items. Any 11 or more gives at least 34, which
		// pushes the size to the 76 cap, so 12 items give 42 + 34 × 34 clamped to 76.
		var lines = item.items.Length / 11 * 34; //한 줄에 11개임
		
		var tempAreaSize = itemUnlockZone.sizeDelta;
		tempAreaSize.y = Mathf.Clamp(unlockZoneDefaultSize + (unlockZoneAddLineSize * lines),
				unlockZoneDefaultSize, unlockZoneMaxSize);
		itemUnlockZone.sizeDelta = tempAreaSize;
		
		foreach (var i in item.items)
		{
			var instance = Instantiate(itemIconPrefab, itemIconContentZone);
			instance.SetItem(new ItemMetadata(-1, i, 1));
			itemIcons.Add(instance);
		}

		if (item.behaviour == TreeShopItemEntity.EBehaviour.UnlockItem && unlockItem)
		{
			//잠금 해제 이펙트 사운드 재생
			unlockItem.Play();
		}
		
		Open();

		// Open runs first, then alpha is forced to 0 so Update fades the panel in from
		// transparent.
		CanvasGroup.alpha = 0f;
		canvasAlpha = 0f;
	}

	public void SetBackgroundColor(Color color)
	{
		backgrounImage.color = color;
	}
}
