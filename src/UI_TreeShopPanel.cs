/*
 * Runs a purchasable upgrade tree. It lets the player buy a node by holding the submit button, one
 * sapphire per timer tick, and reveals the nodes linked to it once it is bought. OnOpened gathers
 * every child UI_TreeShopItem and builds a reverse parent map from each entity's nextConnections.
 * From that map and the saved purchase counts it seeds an unlock count per entity. Update drives
 * the gamepad scrolling, the hold-to-pay loop and the cost bump animation. HandleItemSelected
 * fills the tooltip, and RefreshItemsVisibleFromUnlockValues sets each node's visibility and the
 * content height. Connect must run before Update does anything, and OnClosed saves and clears
 * every map so the next open rebuilds them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_TreeShopPanel : UIBase, IUIPlayerSettable
{
	/// <summary>
	/// Holds the selectable that was the default when the panel opened. The purchase flow
	/// overwrites defaultSelectable, so OnClosed puts this value back.
	/// </summary>
	private GameObject cachedDefaultSelectable;
	
	[Header("Pad Scroll")]
	public ScrollRect scrollRect;
	
	List<UI_TreeShopItem> icons = new();

	/// <summary>
	/// Maps each entity to its on-screen node. It is filled with Dictionary.Add in OnOpened, so it
	/// must be empty at that point (OnClosed clears it), or a repeated entity throws.
	/// </summary>
	Dictionary<TreeShopItemEntity, UI_TreeShopItem> itemMap = new();

	/// <summary>
	/// 시작에 있는 아이템들입니다.
	/// </summary>
	List<TreeShopItemEntity> startingItems = new();
	
	List<TreeShopItemEntity> hiddenItems = new();

	// Root=>0, 1 => 1
	Dictionary<TreeShopItemEntity, List<TreeShopItemEntity>> eachParents = new();
	
	/// <summary>
	/// Counts how many unlock sources each entity has: one from OnOpened when it is a root or any
	/// parent was bought, plus one for each parent bought while the panel is open. A value of 1 or
	/// more means the entity can be bought.
	/// </summary>
	Dictionary<TreeShopItemEntity, int> unlockValue = new(); 
	
	[Header("Tree Shop Item")]
	public RectTransform treeShopContents;

	public UI_TreeShopItem treeShopItem;
	
	[Header("Purchase")]
	public AnimationCurve purchaseScaleCurve = new();
	/// <summary>
	/// Set after each sapphire is paid, and cleared once purchaseCostTimer finishes and the cost
	/// text is back at scale 1.
	/// </summary>
	bool purchaseCostAnimation;
	public Timer purchaseCostTimer = new(0.5f);
	
	public EventReference payEventSound;
	public EventReference purchaseCompleteEventSound;
	public EventReference notEnoughEventSound;
	
	UI_TreeShopItem curSelectedItem;

	[Header("Tooltip")]
	public CanvasGroup tooltipContentGroup;
	public TextMeshProUGUI tooltipCategoryText;
	public TextMeshProUGUI tooltipNameText;
	public TextMeshProUGUI tooltipDescriptionText;
	public TextMeshProUGUI tooltipCostText;
	public Image tooltipIconImage;
	public Image purchaseProgressImage;
	public RectTransform tooltipLockedLabel;
	public RectTransform tooltipUnlockedLabel;
	
	public RectTransform tooltipDisabledPanel;
	public RectTransform tooltipDisabledText_Locked;
	public RectTransform tooltipDisabledText_WIP;
	public RectTransform tooltipDisabledText_Locked_DestinySwitch;
	public TextMeshProUGUI tooltipDisabledText_Locked_DestinySwitch_Text;

	[Header("Tooltip Text")]
	public LocalizedString treeItemCategory_Destiny = new("");
	public LocalizedString treeItemCategory_DestinyQuest = new("");
	public LocalizedString treeItemCategory_UnlockItem = new("");
	public LocalizedString treeItemCategory_Stat = new("");
	
	[Header("Tooltip-AddedEffect")]
	public TextMeshProUGUI addedEffectText;
	public LocalizedString addedEffectHeader = new("UI_TreeShopPanel_AddedEffect");
	public LocalizedString addedEffect_PassivePoint = new("UI_TreeShopPanel_AddedEffect_PassivePoint");
	


	/// <summary>
	/// is player pressing the purchase button
	/// </summary>
	bool isPurchasing;
	/// <summary>
	/// Latches once a purchase ends, fails or is interrupted, so holding the button buys at most
	/// one thing. It only rearms when isPurchasing goes false.
	/// </summary>
	bool operationPerformed;
	UI_TreeShopItem currentSelected;
	
	[Header("Selected Entity Purchase")]
	public LocalizedString notEnoughSapphireMessage = new("SystemMessage_NotEnoughSapphire");
	
	[Header("Sapphire")]
	public TextMeshProUGUI sapphireText;
	
	[Header("Tree Shop Tutorial")]
	public LocalizedString tutorialTitle = new("");
	public RectTransform tutorialTextPrefab;
	public RectTransform tutorialImagePrefab;

	private PlayerLocalDataStorage playerAvatar;
	private TreeShopItemStorage playerAvatarStorage;
	
	public Timer purchaseTimer = new Timer(1f);
	/// <summary>
	/// Speeds up the hold timer after each paid sapphire, growing by ×1.5 per tick: 1, 1.5, 2.25,
	/// 3.375, then capped at 5. It is reset to 1 when the button is released.
	/// </summary>
	private float purchaseTimeMultiplier = 1f;
	
	/// <summary>
	/// Needs a fresh submit press on the current item before holding counts, so a press carried
	/// over from another screen does not start paying.
	/// </summary>
	bool buttonDownStart = false;
	
	/// <summary>
	/// Does nothing until Connect has supplied both player components.
	/// </summary>
	private void Update()
	{
		if (playerAvatar == null || playerAvatarStorage == null)
			return;

		//패드 스크롤
		if (ControlsChangeHandler.Current && !ControlsChangeHandler.Current.IsUsingKeyboardAndMouse)
		{
			var selected = EventSystem.current.currentSelectedGameObject;
			if (selected)
			{
				var rt = selected.transform as RectTransform;
				if (rt && rt.parent == scrollRect.content)
				{
					// The view is kept about three item heights above the selected node, and the
					// clamp stops scrolling for nodes near the top. For example, a node at y =
					// -500 with height 60 gives a target of 500 + 180 = 680.
					var targetPos = Mathf.Clamp(-rt.anchoredPosition.y, -9999, -161) + rt.rect.height * 3;

					var diff = Mathf.Abs(targetPos - scrollRect.content.anchoredPosition.y);
					// The view only moves once it is more than 1.5 item heights off target. The
					// step size is diff × 10 per unscaled second, so it eases in quickly without
					// jitter on small changes.
					if (diff > rt.rect.height * 1.5f)
					{
						scrollRect.content.anchoredPosition = new Vector2(
							0,
							Mathf.MoveTowards(
								scrollRect.content.anchoredPosition.y,
								targetPos, diff * GameTimeManager.UnscaledDeltaTime * 10
							)
						);
					}
				}
			}
		}
		
		sapphireText.text = playerAvatar.sapphire.ToString();

		if (IsControlEnabled && currentSelected)
		{
			bool pressButton = false;
			if (ControlsChangeHandler.Current && ControlsChangeHandler.Current.IsUsingKeyboardAndMouse)
			{
				// The preview shortcut is the middle mouse button on keyboard and mouse, and the
				// throw-item action on a gamepad.
				pressButton = UIInputModule.currentModule.middleClick.action.WasPressedThisFrame();
			}
			else
			{
				pressButton = UIInputModule.current.throwItemControlAction.action.WasPressedThisFrame();
			}
			
			bool show = false;
			// Buying is offered only while the item is unlocked and bought fewer than maxQuantity
			// times.
			if (
					unlockValue.TryGetValue(currentSelected.connected, out int i) &&
					SaveManager.Current.GetInt(
							$"TreeShopItem_{currentSelected.connected.id}_PurchasedCount", 0
					) < currentSelected.connected.maxQuantity &&
					i > 0
			)
			{
				show = true;
			}
			
			if (currentSelected.connected.behaviour == TreeShopItemEntity.EBehaviour.UnlockItem)
			{
				if (pressButton)
				{
					// The current selection is stored as the default so it is selected again after
					// the previewer closes.
					defaultSelectable = EventSystem.current.currentSelectedGameObject;
					UIManager.Instance.GetElement<UI_UnlockItemPreviewer>().Open(currentSelected.connected.items.ToList());
					isPurchasing = false;
				}
			}
			
			// The first frame only latches the fresh press. From then on, isPurchasing follows
			// whether submit is still held.
			if (show)
			{
				if(!buttonDownStart)
					buttonDownStart = UIInputModule.currentModule.submit.action.WasPressedThisFrame();
				else
				{
					isPurchasing = UIInputModule.currentModule.submit.action.IsPressed();
				}

				if (buttonDownStart)
				{
					// Uses the same order of checks as the tooltip: a disabled item in a demo
					// build, then a wrong destiny switch value, then not unlocked.
					int errorCode = 0;
					if (
							!currentSelected.connected.isEnabled &&
							ScreenFader.Instance && ScreenFader.Instance.DemoBuild
					)
					{
						errorCode = 1;
					}
					else if (
							!string.IsNullOrWhiteSpace(currentSelected.connected.relatedDestinySwitch) &&
							SwitchManager.GetDestinySwitch(
								currentSelected.connected.relatedDestinySwitch
							) != currentSelected.connected.relatedDestinySwitchTargetValue
					)
					{
						errorCode = 2;
					}
					else if (
							!unlockValue.TryGetValue(currentSelected.connected, out int value) ||
							value < 1
					)
					{
						errorCode = 3;
					}

					//액션을할 수 있는 조건과 돈이 충분한지 확인해야합니다.
					if (playerAvatar.sapphire < 1)
					{
						// With no sapphire, the hold is cancelled only when the next price is
						// above 0, so free items can still be taken at zero balance.
						int paidQuantity = SaveManager.Current.GetInt(
								$"TreeShopItem_{currentSelected.connected.id}_PurchasedCount", 0
						);
						
						int neededMoney = currentSelected.connected.priceByQuantity.SafeRandomAccess(
								paidQuantity, ArrayExtensions.ERandomAccessType.Clamp
						);
						if (neededMoney > 0)
						{
							buttonDownStart = false;
							isPurchasing = false;

							if (!notEnoughEventSound.IsNull)
							{
								RuntimeManager.PlayOneShot(notEnoughEventSound);
							}

							UIManager.Instance.GetElement<UI_SystemMessage>().Open(
								notEnoughSapphireMessage.ToString(), 3f
							);
						}
					}
					else
					{
						// With sapphire available, any blocking error code cancels the hold.
						if (errorCode > 0)
						{
							buttonDownStart = false;
							isPurchasing = false;
						}
					}
				}
			}
			else
			{
				buttonDownStart = false;
				isPurchasing = false;
			}
		}
		else
		{
			buttonDownStart = false;
			isPurchasing = false;
		}
		
		// Releasing the button rearms the purchase and resets the speed-up.
		if (!isPurchasing)
		{
			operationPerformed = false;
			purchaseTimeMultiplier = 1f;
		}

		if (purchaseCostAnimation)
		{
			float value;
			// Scales the cost text along purchaseScaleCurve. When the timer finishes, the scale
			// snaps to exactly 1.
			value = purchaseScaleCurve.Evaluate(purchaseCostTimer.GetTimer());

			if (purchaseCostTimer.Update(Time.deltaTime))
			{
				value = 1f;
				purchaseCostAnimation = false;
			}

			tooltipCostText.transform.localScale = new Vector3(value, value, value);
		}
		
		if (isPurchasing && !operationPerformed)
		{
			// Each time the timer's Update returns true is one tick, and one tick pays at most one
			// sapphire.
			if (purchaseTimer.Update(Time.deltaTime * purchaseTimeMultiplier))
			{
				if (!playerAvatarStorage.CanBuyItem(currentSelected.connected))
				{
					operationPerformed = true;
					return;
				}
				
				// Progress survives closing the shop: the purchase count picks the price slot and
				// PaidPrice holds the partial payment. Indexing is clamped, so counts past the
				// table reuse the last price.
				int paidQuantity = SaveManager.Current.GetInt(
						$"TreeShopItem_{currentSelected.connected.id}_PurchasedCount", 0
				);
				int paidPrice = SaveManager.Current.GetInt(
						$"TreeShopItem_{currentSelected.connected.id}_PaidPrice", 0
				);
					
				int neededMoney = currentSelected.connected.priceByQuantity.SafeRandomAccess(
						paidQuantity, ArrayExtensions.ERandomAccessType.Clamp
				);

				
				if (neededMoney > 0)
				{
					if (playerAvatar.sapphire < 1)
					{
						UIManager.Instance.GetElement<UI_SystemMessage>().Open(
							notEnoughSapphireMessage.ToString(), 3f
						);
						operationPerformed = true;
						return;
					}

					
					// Moves exactly one sapphire into the partial payment and saves the new
					// balance right away.
					paidPrice++;
					playerAvatar.Networksapphire = playerAvatar.sapphire - 1;
					SaveManager.Current.SetInt(
						"Sapphire", playerAvatar.sapphire
					);
				}

				if (!payEventSound.IsNull)
				{
					RuntimeManager.PlayOneShot(payEventSound);
				}

				Debug.Log("값 지불됨");
				purchaseCostTimer.SetTimer(0f);
				purchaseCostAnimation = true;

				// Completes once the paid amount reaches the price. A price of 0 completes on the
				// first tick without taking any sapphire (0 >= 0).
				if (paidPrice >= neededMoney)
				{
					Debug.Log("구매");
					SaveManager.Current.SetInt(
							$"TreeShopItem_{currentSelected.connected.id}_PaidPrice", 0
					);
					
					if (playerAvatarStorage.CanBuyItem(currentSelected.connected))
					{
						playerAvatarStorage.BuyItem(currentSelected.connected.id);
						operationPerformed = true;
						// Each child of the bought node gains one unlock source, which makes it
						// buyable and visible after the refresh below.
						foreach (var connected in currentSelected.connected.nextConnections)
						{
							if (!unlockValue.ContainsKey(connected))
							{
								unlockValue[connected] = 0;
							}

							unlockValue[connected]++;
						}
						
						
						if (!purchaseCompleteEventSound.IsNull)
						{
							RuntimeManager.PlayOneShot(purchaseCompleteEventSound);
						}
						
						// The current selection is stored so focus comes back to this node after
						// the result panel closes.
						defaultSelectable = EventSystem.current.currentSelectedGameObject;
						
						if (currentSelected.connected.behaviour != TreeShopItemEntity.EBehaviour.PassivePoint)
						{
							UIManager.Instance.GetElement<UI_TreeShopPurchasePanel>().Open(
								currentSelected.connected
							);

							if (currentSelected.connected.hasTutorial)
							{
								StartCoroutine(ShowTutorial(currentSelected.connected));
							}
						}
						else
						{
							// passive point : show purchase panel only first time
							if (SaveManager.Current.GetBool("TreeShopPassivePointScreen", true))
							{
								// The save flag defaults to true, so only the first passive point
								// purchase shows the full panel. Later ones only flash the screen.
								SaveManager.Current.SetBool("TreeShopPassivePointScreen", false);

								UIManager.Instance.GetElement<UI_TreeShopPurchasePanel>().Open(
									currentSelected.connected
								);
							}
							else
							{
								// passive point : just flash
								UIManager.Instance.GetElement<UI_FlashScreen>().Flash(
									new Color(1, 1, 1, 0.1f),
									1f, EFlashScreenTImeType.SCALED
								);
							}
						}
					}
				}
				else
				{
					SaveManager.Current.SetInt(
							$"TreeShopItem_{currentSelected.connected.id}_PaidPrice", paidPrice
					);
				}
				
				// Raising the multiplier shortens the next tick, so a long hold pays faster and
				// faster.
				purchaseTimeMultiplier *= 1.5f;
				purchaseTimeMultiplier = Math.Clamp(purchaseTimeMultiplier, 1f, 5f);
				
				HandleItemSelected(currentSelected);
				RefreshItemsVisibleFromUnlockValues();
			}
		}
		else
		{
			// A paused or finished hold empties the progress fill.
			purchaseTimer.SetTimer(0f);
		}
		
		purchaseProgressImage.fillAmount = purchaseTimer.Ratio;
	}

	/// <summary>
	/// Both components are read from the same player object, and Update stays inert until both
	/// exist.
	/// </summary>
	public void Connect(GameObject playerObject)
	{
		playerAvatar = playerObject.GetComponent<PlayerLocalDataStorage>();
		playerAvatarStorage = playerObject.GetComponent<TreeShopItemStorage>();
	}

	public void Disconnect()
	{
		playerAvatar = null;
		playerAvatarStorage = null;
	}
	
	public override void OnOpened()
	{
		//Fade
		tooltipContentGroup.alpha = 0f;

		//Initialize
		cachedDefaultSelectable = defaultSelectable;

		// Passing true includes inactive nodes, so hidden and locked nodes still enter the maps.
		var items = treeShopContents.GetComponentsInChildren<UI_TreeShopItem>(true);

		foreach (var item in items)
		{
			item.Initialize(playerAvatar);
			itemMap.Add(item.connected, item);

			item.OnSelected += HandleItemSelected;

			if (item.connected.group == TreeShopItemEntity.EGroup.Starting)
			{
				startingItems.Add(item.connected);
			}
			else if (item.connected.group == TreeShopItemEntity.EGroup.Hidden)
			{
				hiddenItems.Add(item.connected);
			}
		}
		
		// Reverses nextConnections into a child-to-parents map. Entities that no node links to get
		// no entry and count as roots.
		foreach (var (key, item) in itemMap)
		{
			foreach (var connected in key.nextConnections)
			{
				if (!eachParents.ContainsKey(connected))
				{
					eachParents[connected] = new List<TreeShopItemEntity>();
				}
				eachParents[connected].Add(key);
			}
		}

		// 부모를 보고 잠금이 해제됬는지 판단함
		foreach (var (child, _) in itemMap)
		{
			// Parents are checked only through saved purchase counts, so a partial payment on a
			// parent does not unlock its children here.
			bool parentCanBeActive = false;
			
			if (eachParents.TryGetValue(child, out var parents) && parents != null)
			{
				foreach (var parent in parents)
				{
					if (SaveManager.Current.GetInt($"TreeShopItem_{parent.id}_PurchasedCount") > 0)
					{
						parentCanBeActive = true;
						break;
					}
				}
			}
			else
			{
				parentCanBeActive = true;
			}
			
			if (parentCanBeActive)
			{
				if (!unlockValue.ContainsKey(child))
				{
					unlockValue[child] = 0;
				}
				unlockValue[child]++;
			}
		}

		RefreshItemsVisibleFromUnlockValues();

		// The sapphire tutorial opens after a delay. The scroll position (1,1) puts the view at
		// the top.
		Invoke(nameof(OpenTutorial), 0.5f);

		scrollRect.normalizedPosition = Vector2.one;
		base.OnOpened();
		EventSystem.current.SetSelectedGameObject(defaultSelectable);
	}

	public override void OnClosed()
	{
		base.OnClosed();
		
		// Saving on close keeps the purchase counts and partial payments written during the
		// session.
		SaveManager.Save(true);

		foreach (var (_, item) in itemMap)
		{
			item.OnSelected -= HandleItemSelected;
		}

		// Every map is cleared here, so the next OnOpened rebuilds it from the scene and the saved
		// data.
		itemMap.Clear();
		startingItems.Clear();
		hiddenItems.Clear();
		unlockValue.Clear();
		eachParents.Clear();

		if (curSelectedItem != null)
		{
			curSelectedItem.Deselect();
			curSelectedItem = null;
		}

		defaultSelectable = cachedDefaultSelectable;
	}

	/// <summary>
	/// Destroys each GameObject in icons and then empties the list.
	/// </summary>
	void ClearTreeShopItems()
	{
		foreach (var item in icons)
		{
			Destroy(item.gameObject);
		}

		icons.Clear();
	}
	
	IEnumerator ShowTutorial(TreeShopItemEntity item)
	{
		// WaitForSeconds uses scaled time. The box opens only when the item has both tutorial
		// image and text prefabs.
		yield return new WaitForSeconds(0.5f);

		if (item.hasTutorial && item.tutorialImagePrefab != null && item.tutorialImagePrefab.Length > 0 &&
		    item.tutorialTextPrefab != null && item.tutorialTextPrefab.Length > 0)
		{
			UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(
				item.tutorialTitle.ToString(),
				item.tutorialImagePrefab,
				item.tutorialTextPrefab
			);
		}
	}

	private void OpenTutorial()
	{
		// The flag defaults to true and is saved as false at once, so the tutorial shows only once
		// even if the game exits.
		if (!SaveManager.Current.GetBool("SapphireTutorial", true))
		{
			return;
		}

		SaveManager.Current.SetBool("SapphireTutorial", false);

                SaveManager.Save(true);

		UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenImageYes(
			tutorialTitle.ToString(),
			tutorialImagePrefab,
			tutorialTextPrefab
		);
	}

	/// <summary>
	/// Called for each node's OnSelected event and again after every purchase tick, so the tooltip
	/// always shows the saved values.
	/// </summary>
	void HandleItemSelected(UI_TreeShopItem item)
	{
		if (curSelectedItem != item)
		{
			if (curSelectedItem != null)
			{
				curSelectedItem.Deselect();
			}

			curSelectedItem = item;
			curSelectedItem.Select();
		}

		
		tooltipContentGroup.alpha = 1f;

		var connected = item.connected;
		
		//구문객체에 대한 정보
		int count = SaveManager.Current.GetInt($"TreeShopItem_{connected.id}_PurchasedCount", 0);
		// The count is clamped to maxQuantity, so a maxed item shows the last price and the
		// unlocked label.
		count = Mathf.Min(count, connected.maxQuantity);
				
		int paidPrice = SaveManager.Current.GetInt($"TreeShopItem_{connected.id}_PaidPrice", 0);
				
		int neededPrice = connected.priceByQuantity.SafeRandomAccess(
				count, ArrayExtensions.ERandomAccessType.Clamp
		);
		
		if (currentSelected != item)
		{
			//강제로 operationPerformed를 true로해서 일단 reset
			currentSelected = item;
			// Switching items latches operationPerformed, so a hold that started on another node
			// cannot pay for this one until the button is released.
			operationPerformed = true;
		}
		
		// 선택한 객체에 대한 정보 표시
		tooltipNameText.text = connected.aName.ToString();
		tooltipDescriptionText.text = connected.aDescription.ToString();
		tooltipIconImage.sprite = connected.icon;
		tooltipIconImage.rectTransform.sizeDelta =
				new Vector2(tooltipIconImage.preferredWidth, tooltipIconImage.preferredHeight);
		
		if (neededPrice > 0)
		{
			// Shows the paid amount in smaller type before the price, for example
			// "<size=16>2/</size>5".
			tooltipCostText.text =
					$"<size=16>{paidPrice}/</size>" + $"{neededPrice}";
		}
		else
		{
			tooltipCostText.text =
					$"<size=16>FREE</size>";
		}

		switch (connected.behaviour)
		{
			case TreeShopItemEntity.EBehaviour.DestinyChange:
				tooltipCategoryText.text = treeItemCategory_Destiny.ToString();
				break;
			case TreeShopItemEntity.EBehaviour.DestinyQuest:
				tooltipCategoryText.text = treeItemCategory_DestinyQuest.ToString();
				break;
			case TreeShopItemEntity.EBehaviour.UnlockItem:
				tooltipCategoryText.text = treeItemCategory_UnlockItem.ToString();
				break;
			case TreeShopItemEntity.EBehaviour.Status:
				tooltipCategoryText.text = treeItemCategory_Stat.ToString();
				break;
			case TreeShopItemEntity.EBehaviour.PassivePoint:
				// Passive points use the stat category label.
				tooltipCategoryText.text = treeItemCategory_Stat.ToString();
				break;
		}

		if (connected.behaviour == TreeShopItemEntity.EBehaviour.PassivePoint)
		{
			var passivePointCount = count;

			addedEffectText.gameObject.SetActive(true);
			// The saved purchase count replaces the POINT token in the localized line.
			addedEffectText.text = 
					$"{addedEffectHeader.ToString()}" + 
					$"\n{Loc.Convert(addedEffect_PassivePoint.ToString(), "POINT", passivePointCount.ToString())}";
		}
		else if (connected.behaviour == TreeShopItemEntity.EBehaviour.Status)
		{
			if (connected.showStatus)
			{
				//아이템에 대해서 상태값을 적용받지 못한 상태.
				string addedEffectValue;
				
				//구매횟수가 0이면 구매하지 않은것으로 판단하고 x 출력
				if (count > 0)
				{
					int tempCount = 0;
					//출력할 상태 목록들
					Dictionary<string, StatusInstance> printStatues = new();

					// Sums the first count entries of statusByLevel, each in the form
					// "name/value". For example "Atk/2", "Atk/3", "Hp/10" with count 2 gives Atk
					// 5. Each entry needs a '/', and entries whose value does not parse are
					// skipped without counting.
					foreach (var str in connected.statusByLevel)
					{
						if (tempCount >= count)
						{
							break;
						}

						var split = str.Split('/');
						if (int.TryParse(split[1], out var statValue))
						{
							if (!printStatues.TryGetValue(split[0], out var result))
							{
								printStatues[split[0]] = StatusDatabase.CreateStatusEntity(split[0], statValue);
							}
							else
							{
								// A repeated stat name adds its value to the instance already
								// created rather than adding a new line.
								result.SetValue(result.Value + statValue);
							}

							tempCount++;
						}
					}

					StringBuilder addedEffectValueBuilder = new();
					foreach (var statusInstance in printStatues.Values)
					{
						addedEffectValueBuilder.AppendLine(
								statusInstance.ToString(
										true, false, false
								)
						);
					}

					addedEffectValue = addedEffectValueBuilder.ToString().Trim();
				}
				else
				{
					addedEffectValue = "-";
				}

				addedEffectText.gameObject.SetActive(true);
				addedEffectText.text = $"{addedEffectHeader.ToString()}" + $"\n{addedEffectValue}";

			}
			else
			{
				addedEffectText.gameObject.SetActive(false);
				// When stats are not shown, the category line is blanked too.
				tooltipCategoryText.text = "";
			}
		}
		else
		{
			addedEffectText.gameObject.SetActive(false);
		}
		
		// The two labels are mutually exclusive, and the switch happens once the count reaches
		// maxQuantity.
		tooltipLockedLabel.gameObject.SetActive(count < connected.maxQuantity);
		tooltipUnlockedLabel.gameObject.SetActive(count >= connected.maxQuantity);

		tooltipDisabledText_Locked.gameObject.SetActive(false);
		tooltipDisabledText_Locked_DestinySwitch.gameObject.SetActive(false);
		tooltipDisabledText_WIP.gameObject.SetActive(false);

		//해금이 안되는 경우를 전수조사함.
		int errorCode = 0;
		// Only the first failing check is shown, and the disabled panel covers the tooltip
		// whenever any check fails.
		if (
				!item.connected.isEnabled &&
				ScreenFader.Instance && ScreenFader.Instance.DemoBuild
		)
		{
			errorCode = 1;
			tooltipDisabledText_WIP.gameObject.SetActive(true);
		}
		else if (
				!string.IsNullOrWhiteSpace(connected.relatedDestinySwitch) &&
				SwitchManager.GetDestinySwitch(
					connected.relatedDestinySwitch
				) != connected.relatedDestinySwitchTargetValue
		)
		{
			errorCode = 2;
			tooltipDisabledText_Locked_DestinySwitch.gameObject.SetActive(true);
			tooltipDisabledText_Locked_DestinySwitch_Text.text = connected.relatedDestinySwitchText.ToString();
		}
		else if (
				!unlockValue.TryGetValue(item.connected, out int value) ||
				value < 1
		)
		{
			errorCode = 3;
			tooltipDisabledText_Locked.gameObject.SetActive(true);
		}

		tooltipDisabledPanel.gameObject.SetActive(errorCode > 0);
	}

	void RefreshItemsVisibleFromUnlockValues()
	{
		// The content height ends as the largest anchoredPosition.y + 90 among the counted nodes,
		// or 0 if none are counted, and the scroll area follows it.
		float totalHeight = 0;

		foreach (var (key, value) in itemMap)
		{
			// Disabled entities are hidden whatever their unlock state.
			if (!key.isEnabled)
			{
				value.SetVisible(UI_TreeShopItem.EVisibleState.NONE);
				continue;
			}
			
			if (unlockValue.TryGetValue(key, out var unlockedCount))
			{
				if (unlockedCount >= 1)
				{
					// Hidden-group nodes stay invisible even when unlocked, until their hiddenKey
					// save flag is true.
					if (hiddenItems.Contains(key) && !SaveManager.Current.GetBool(key.hiddenKey, false))
					{
						value.SetVisible(UI_TreeShopItem.EVisibleState.NONE);
					}
					else
					{
						var rect = value.rectTransform;
						value.SetVisible(UI_TreeShopItem.EVisibleState.SHOW_UNLOCKED);
						totalHeight = Mathf.Max(totalHeight, rect.anchoredPosition.y + 90f);
					}
				}
				else
				{
					// An entry present but below 1 is drawn as unlocked without adding to the
					// content height.
					value.SetVisible(UI_TreeShopItem.EVisibleState.SHOW_UNLOCKED);
				}
			}
			else
			{ //for those no locked values... less priority!

				// A node with no unlock entry appears as locked only when some parent has a
				// partial payment saved. Otherwise it stays invisible.
				int visibleState = (int)UI_TreeShopItem.EVisibleState.NONE;
				if (
						eachParents.TryGetValue(key, out var parents) &&
						parents != null
				)
				{
					foreach (var parent in parents)
					{
						if (
								SaveManager.Current.GetInt(
										$"TreeShopItem_{parent.id}_PaidPrice",
										0
								) > 0
						)
						{
							visibleState = (int)UI_TreeShopItem.EVisibleState.SHOW_LOCKED;
							
							var rect = value.rectTransform;
							totalHeight = Mathf.Max(totalHeight, rect.anchoredPosition.y + 90f);
							break;
						}
					}
				}
				
				value.SetVisible((UI_TreeShopItem.EVisibleState)visibleState);
			}
		}

		// Only the height changes, and the width keeps its current value.
		treeShopContents.sizeDelta = new Vector2(treeShopContents.sizeDelta.x, totalHeight);
	}
}
