/*
 * Shows the local player's networked inventory as a grid of icons and keeps it in step with synced
 * state. Connect subscribes to the inventory's synced matrices and client events, and
 * CreateItemIcons builds one icon per storage slot and caches its parts in [x][y] arrays so most
 * slot callbacks touch only the slot they name. Clicks, drops and controller buttons go through
 * OnItemClicked, HandleDrop and Update, which pick up, swap, throw, rotate, engrave, buy or sell;
 * the inventoryMode set by SetInventoryMode diverts clicks to identification, enchanting or the
 * mystic pot. OnItemSelected opens the matching tooltip and lights tablet frames, while the panel
 * also lists applied set effects and skills with quick slot markers. Callbacks that would rebuild
 * many elements only raise a flag or queue a key, and Update does that work once per frame;
 * Disconnect reverses the subscriptions Connect makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class UI_CharacterStatusPanel : UIBase, IUIPlayerSettable
{
	/// <summary>
	/// SetInventoryMode is the only method here that assigns the mode. None lets items be picked
	/// up; Identification, Enchant and MysticPot set IsPickable to false and raise the sorting of
	/// the icons the mode can act on. Close backs out of Identification or Enchant without closing
	/// the panel.
	/// </summary>
	public enum EInventoryMode
	{
		None,
		Identification,
		Enchant,
		MysticPot
	}

	/// <summary>
	/// Slot (x, y) sits at x*cellSize.x + paddingBottomLeft.x + x*spacing.x and at minus
	/// (y*cellSize.y + paddingTopRight.y + y*spacing.y). With the defaults, slot (2, 1) lands at 76
	/// + 21 + 4 = 101 and at -(38 + 23 + 2) = -63; UpdateInventorySize sizes the zone with the same
	/// four vectors.
	/// </summary>
	[HeaderAttribute("Grid")]
	public Vector2 paddingBottomLeft = new Vector2(21f, 14f);

	public Vector2 paddingTopRight = new Vector2(21f, 23f);

	public Vector2 spacing = new Vector2(2f, 2f);

	public Vector2 cellSize = new Vector2(38f, 38f);

	[Header("Inventory Icon Prefab")]
	public UI_InventoryIconMergedData itemIconPrefab;

	[Header("Cached List")]
	private List<UI_NewInventoryIcon> itemIcons = new List<UI_NewInventoryIcon>();

	private List<UI_InventoryIconMergedData> itemIconMergedDatas = new List<UI_InventoryIconMergedData>();

	/// <summary>
	/// The six cached grids are indexed [x][y] with one column per inventory column and one row per
	/// height. Cells for slots past the current storage stay null, and ClearItemIcons sets every
	/// grid to null, so the slot handlers check both before they touch a cell.
	/// </summary>
	private UI_NewInventoryIcon[][] cachedItemIcons;

	private UI_StoneTabletAppliedFrame[][] cachedStoneTabletFrames;

	private UI_CharmCriteriaFrame[][] cachedCharmCriteriaFrames;

	private UI_InventoryLevelFrame[][] cachedInventoryLevelFrames;

	private Canvas[][] cachedItemIconCanvases;

	private GameObject[][] cachedItemReddots;

	/// <summary>
	/// Potion slots are addressed as (index, 100). Throughout the class, a Y of 100 or more marks a
	/// potion slot and a smaller Y marks a grid slot.
	/// </summary>
	public UI_NewInventoryIcon[] potionIcons = new UI_NewInventoryIcon[0];

	public LocalizedString dropWarningMessage = new LocalizedString("");

	public LocalizedString dropDestroyWarningMessage = new LocalizedString("");

	public LocalizedString dropNumberMessage = new LocalizedString("");

	public LocalizedString dropUniqueItemMessage = new LocalizedString("");

	public LocalizedString dropConnectedUniqueItemMessage = new LocalizedString("");

	public GameObject[] itemReddots = new GameObject[0];

	/// <summary>
	/// Local position of each discarded temporary icon, keyed by instance id. UpdaeTempInventoryUI
	/// writes it before destroying an icon and reads it after recreating one, so a rebuilt icon
	/// reappears where the player left it.
	/// </summary>
	public Dictionary<int, Vector3> tempPositions = new Dictionary<int, Vector3>();

	public LocalizedString identificationScreenMessage = new LocalizedString("UI_CharacterPanel_IdentificationMessage");

	public Image[] identifiedSubCursors = new Image[0];

	/// <summary>
	/// Once Update returns true for this timer, the identified cursor group's alpha drops by
	/// deltaTime each frame and is clamped at 0. HandleItemIdentified resets the timer and sets
	/// alpha back to 1.
	/// </summary>
	private Timer identifiedCursorTimer = new Timer(2f, false, false);

	[Header("Enchant")]
	public LocalizedString enchantScreenMessage = new LocalizedString("UI_CharacterPanel_EnchantMessage");

	public LocalizedString enchangConfirmMessage = new LocalizedString("ItemEnchantConfirm");

	public LocalizedString cantEnchantLevelZeroString = new LocalizedString("");

	public LocalizedString cantEnchantLevelMaxString = new LocalizedString("");

	[Header("Mystic Pot")]
	public LocalizedString mysticPotConfirmMessage = new LocalizedString("ItemMixConfirm");

	/// <summary>
	/// Advanced by deltaTime times anchorAnimationSpeed. SetInventoryAnchorX sets the speed to 3,
	/// and Update lowers it by 6 per second down to 1. At 60 fps the first frames run at about 2.9
	/// and 2.8, so the slide starts fast and settles to normal speed after a third of a second.
	/// </summary>
	private Timer anchorChangeTimer = new Timer(0.5f);

	private float anchorAnimationSpeed = 1f;

	/// <summary>
	/// Counts the engrave button hold: it is reset on press, its Ratio fills the engraving image,
	/// and completion triggers OnItemLongClicked. OnItemClicked ignores clicks once Ratio passes
	/// 0.45, so a hold that is nearly finished does not also act as a click.
	/// </summary>
	public Timer engravingInputTimer = new Timer(1f);

	private List<UI_DraggableTempItemIcon> discardedTempItemIcons = new List<UI_DraggableTempItemIcon>();

	/// <summary>
	/// One element per key of lastAppliedComboEffects, built only by RebuildSetEffectElements.
	/// </summary>
	private Dictionary<string, UI_SetEffectElement> setEffectElements = new Dictionary<string, UI_SetEffectElement>();

	[Header("Skill")]
	public UI_SkillQuickSlotNumberImage[] castQuickSlotImages = new UI_SkillQuickSlotNumberImage[4];

	public UI_SkillQuickSlotNumberImage[] castQuickSlotImagesWeapon = new UI_SkillQuickSlotNumberImage[3];

	public LocalizedString weaponOverrideDisableMessage = new LocalizedString("UI_CharacterPanel_WeaponOverrideDisableMessage");

	private List<UI_PlayerSkillIcon> skillIcons = new List<UI_PlayerSkillIcon>();

	/// <summary>
	/// Shown only while showWeaponToggle is on; BindQuickSkill refuses slots 100, 101 and 102 while
	/// the toggle is off.
	/// </summary>
	public UI_PlayerSkillIcon[] weaponIcons = new UI_PlayerSkillIcon[3];

	public UI_PlayerSkillIcon skillIconPrefab;

	/// <summary>
	/// HandleComboEffectMessageReceived enqueues category names here, and Update dequeues one per
	/// frame to replay the combo animation on matching icons.
	/// </summary>
	private Queue<string> requestComboEffectChanged = new Queue<string>();

	public AltarOfEnchant EnchantBinding { get; set; }

	/// <summary>
	/// A value of -1 means no potion drives the enchant. When a potion is set, the enchant confirm
	/// consumes that potion instead of using the altar in EnchantBinding.
	/// </summary>
	public int EnchantPotionEntityID { get; set; } = -1;

	public MysticPot MysticPotBinding { get; set; }

	private UI_CharacterStatusPanel.EInventoryMode inventoryMode;

	[Header("Inventory")]
	public RectTransform inventoryParent;

	public RectTransform inventoryZone;

	public RectTransform inventoryScrollParent;

	[Header("Inventory Potion Storage")]
	public RectTransform potionZone;

	[Header("Iventory Cover Image")]
	public RectTransform inventoryCover;

	public RectTransform potionStorageCover;

	[Header("Item Drop")]
	public RectTransform itemDropPositionOnController;

	public UI_ItemDropZone itemDropZone;

	[Header("Discarded Temp Item")]
	public RectTransform draggableItemZone;

	public UI_DraggableTempItemIcon draggableItemIconPrefab;

	[Header("Identification")]
	public TextMeshProUGUI selectItemScreenText;

	public CanvasGroup identifiedCursorGroup;

	public Image identifiedCursor;

	public GameObject[] identifyFxPrefabs;

	public UI_ReusableSpriteFX identifyFx;

	public RectTransform identificationScreen;

	public CanvasGroup inventoryLevelMap;

	[Header("Local Tooltips")]
	public RectTransform tooltipsParent;

	private RectTransform currentTooltipsParent;

	[Header("Sound")]
	public StudioEventEmitter tabletStoneRotateSoundEvent;

	public StudioEventEmitter tabletStoneRotateErrorSoundEvent;

	public StudioEventEmitter itemEnchantSoundEvent;

	public StudioEventEmitter mysticPotItemSelectSoundEvent;

	[Header("Anchor Change Animation")]
	private bool anchorAnimation;

	private float startAnchorX;

	private float targetAnchorX;

	[Header("Unique Pair Highlight")]
	public RectTransform uniquePairHighlightIcon;

	public SimpleAnimator2D_UI uniquePairHighlightAnimator;

	/// <summary>
	/// When set, Update reorders the set effect elements by comboCount once and clears the flag.
	/// </summary>
	private bool setEffectOrderChanged;

	[Header("Engraving Input")]
	public Image engravingImagePrefab;

	public StudioEventEmitter engravingSoundEvent;

	private Image engravingImage;

	private UI_NewInventoryIcon engravingIcon;

	[Header("Belt")]
	public Image beltImage;

	[Header("Set Effect")]
	public RectTransform setAndSkillParent;

	public RectTransform setEffectPanel;

	public RectTransform setEffectZone;

	public UI_SetEffectElement setEffectElementPrefab;

	/// <summary>
	/// Raised by the set effect and combo sync callbacks, so several changes in one frame lead to a
	/// single rebuild in Update.
	/// </summary>
	private bool requestRebuildSetEffectElements;

	/// <summary>
	/// Set by OnOpened while the mystic pot panel is open. It keeps the set and skill panel at its
	/// saved position even when something in it is selected.
	/// </summary>
	private bool ignoreMouseUpAction;

	public Toggle showWeaponToggle;

	public RectTransform skillPanel;

	public RectTransform skillIconZone;

	/// <summary>
	/// Set by the set effect panel's select handlers. Together with isSetEffectElementSelected, it
	/// makes Update slide setAndSkillParent toward targetSetEffectAnchorX instead of
	/// savedSetEffectAnchorX.
	/// </summary>
	private bool isSetEffectSelected;

	private bool isSetEffectElementSelected;

	/// <summary>
	/// Both X values are computed in OnOpened: the saved one is where the panel opens, and the
	/// target is shifted so the set effect panel fits on screen.
	/// </summary>
	private float savedSetEffectAnchorX;

	private float targetSetEffectAnchorX;

	[Header("Components")]
	private PlayerAvatar playerAvatar;

	private IntegratedActionController integratedActionController;

	/// <summary>
	/// Tooltips attach to the override parent when one is set and to tooltipsParent otherwise.
	/// OnClosed clears the override, so each opening starts from the default.
	/// </summary>
	public RectTransform TooltipsParent
	{
		get
		{
			if ((bool)currentTooltipsParent)
			{
				return currentTooltipsParent;
			}
			return tooltipsParent;
		}
		set
		{
			currentTooltipsParent = value;
		}
	}

	public event Action OnOpenUI;

	public event Action<UI_NewInventoryIcon, PointerEventData> OnDrop;

	/// <summary>
	/// The order matters. The engrave hold is handled first and returns early while a hold is
	/// active, which also skips the fade, anchor, set effect, combo and charm updates for that
	/// frame. After that come throw or rotate, the identified cursor fade, the anchor slide, the
	/// deferred set effect work, the set panel slide, one queued combo key, and the charm icons
	/// marked dirty.
	/// </summary>
	private void Update()
	{
		if ((bool)UIInputModule.current)
		{
			// A press restarts the hold timer, but a hold starts only on a selected inventory icon
			// while the player has engravings left. The target is valid when it is a grid tablet
			// (potion icons are not in itemIcons) or when either picker holds a tablet reward; in
			// the reward case the selected slot is where the reward is engraved.
			if (UIInputModule.current.engraveTabletAction.action.WasPressedThisFrame())
			{
				engravingInputTimer.SetTimer(0f);
				if ((bool)EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.TryGetComponent<UI_NewInventoryIcon>(out var selectedIcon))
				{
					if (playerAvatar.Inventory.tabletEngravingCount == 0)
					{
						return;
					}
					if (selectedIcon.Item != null && selectedIcon.Item.Entity.type == EItemType.StoneTablet)
					{
						if (itemIcons.Contains(selectedIcon))
						{
							engravingIcon = selectedIcon;
							engravingImage = UnityEngine.Object.Instantiate(engravingImagePrefab, selectedIcon.transform);
						}
					}
					else if ((bool)UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentSephiriteReward)
					{
						if (ItemDatabase.FindItemById(UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentSephiriteReward.reward.entityID).type == EItemType.StoneTablet)
						{
							engravingIcon = selectedIcon;
							engravingImage = UnityEngine.Object.Instantiate(engravingImagePrefab, selectedIcon.transform);
						}
					}
					else if ((bool)UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentSephiriteReward && ItemDatabase.FindItemById(UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentSephiriteReward.reward.entityID).type == EItemType.StoneTablet)
					{
						engravingIcon = selectedIcon;
						engravingImage = UnityEngine.Object.Instantiate(engravingImagePrefab, selectedIcon.transform);
					}
				}
			}
			else if (!UIInputModule.current.engraveTabletAction.action.IsPressed())
			{
				engravingIcon = null;
				if ((bool)engravingImage)
				{
					UnityEngine.Object.Destroy(engravingImage.gameObject);
					engravingImage = null;
				}
			}
			// While a hold is in progress, the fill tracks the timer ratio, and the rest of Update
			// is skipped by the return below.
			if ((bool)engravingIcon)
			{
				if ((bool)engravingImage)
				{
					engravingImage.fillAmount = engravingInputTimer.Ratio;
				}
				// When the timer completes, the long click fires exactly once; clearing
				// engravingIcon stops it from firing again until the button is pressed anew.
				if (engravingInputTimer.Update(Time.deltaTime))
				{
					OnItemLongClicked(engravingIcon);
					engravingIcon = null;
					if ((bool)engravingImage)
					{
						UnityEngine.Object.Destroy(engravingImage.gameObject);
						engravingImage = null;
					}
				}
				return;
			}
			// Throwing works only in None mode and never while the game over label is open. Only
			// grid icons qualify, because the loop searches itemIcons. A single item drops at
			// once. A stack opens a number box with range 1 to Quantity and default Quantity, and
			// the item and slot are captured at press time for the callback.
			if (UIInputModule.current.throwItemControlAction.action.WasPressedThisFrame())
			{
				if (UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened)
				{
					return;
				}
				if (inventoryMode == EInventoryMode.None && (bool)EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.TryGetComponent<UI_NewInventoryIcon>(out var throwIcon))
				{
					foreach (UI_NewInventoryIcon itemIcon in itemIcons)
					{
						if (!(itemIcon == throwIcon))
						{
							continue;
						}
						if (throwIcon.Item != null)
						{
							NewItemOwnInstance item = throwIcon.Item;
							sbyte xIdx = throwIcon.X;
							sbyte yIdx = throwIcon.Y;
							if (item.Quantity == 1)
							{
								// The drop lands near itemDropPositionOnController with an integer
								// offset. Random.Range excludes its upper bound, so X varies over
								// -200..199 and Y over -60..59.
								itemDropZone.DropItem(itemDropPositionOnController.transform.position + new Vector3(UnityEngine.Random.Range(-200, 200), UnityEngine.Random.Range(-60, 60)), playerAvatar.Inventory, item, xIdx, yIdx);
							}
							else
							{
								UIManager.Instance.GetElement<UI_MessageBox_Number>().Open(dropNumberMessage.ToString(), delegate(int quantity)
								{
									itemDropZone.DropItem(itemDropPositionOnController.transform.position + new Vector3(UnityEngine.Random.Range(-200, 200), UnityEngine.Random.Range(-60, 60)), playerAvatar.Inventory, item, xIdx, yIdx, (sbyte)quantity);
								}, null, item.Quantity, 1, item.Quantity);
							}
						}
						break;
					}
				}
			}
			else if (UIInputModule.current.rotateItemControlAction.action.WasPressedThisFrame())
			{
				GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
				if ((bool)UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentPickedUp)
				{
					Debug.Log("UI_NewItemPicker 아이템 회전");
					UI_NewInventoryIcon pickedUp = UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentPickedUp;
					if ((bool)pickedUp && pickedUp.Item != null && pickedUp.Item.Entity.type == EItemType.StoneTablet)
					{
						// A picked-up tablet is rotated through DoClickAction at its own position,
						// the same path OnTabletRotate uses for a tablet in the grid.
						pickedUp.Inventory.DoClickAction(new ItemPosition(pickedUp.Item.XIdx, pickedUp.Item.YIdx));
					}
				}
				else if ((bool)UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentPickedUp)
				{
					Debug.Log("UI_NewItemPicker_Controller 아이템 회전");
					UI_NewInventoryIcon controllerPickedUp = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentPickedUp;
					if ((bool)controllerPickedUp && controllerPickedUp.Item != null && controllerPickedUp.Item.Entity.type == EItemType.StoneTablet)
					{
						controllerPickedUp.Inventory.DoClickAction(new ItemPosition(controllerPickedUp.Item.XIdx, controllerPickedUp.Item.YIdx));
					}
				}
				else if ((bool)UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentDraggable)
				{
					UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentDraggable.Rotate();
				}
				else if ((bool)UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentDraggable)
				{
					UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentDraggable.Rotate();
				}
				else if ((bool)UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentSephiriteReward)
				{
					Sephirite sephirite = UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentSephiriteReward.Sephirite;
					if ((bool)sephirite)
					{
						// Rotation steps through 0..3 and wraps, so 3 becomes (3 + 1) % 4 = 0.
						sephirite.Rotate((sephirite.rotation + 1) % 4);
					}
				}
				else if ((bool)UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentSephiriteReward)
				{
					Sephirite controllerSephirite = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentSephiriteReward.Sephirite;
					if ((bool)controllerSephirite)
					{
						controllerSephirite.Rotate((controllerSephirite.rotation + 1) % 4);
					}
				}
				else if ((bool)currentSelectedGameObject)
				{
					if (currentSelectedGameObject.TryGetComponent<UI_NewInventoryIcon>(out var inventoryIcon))
					{
						if (itemIcons.Contains(inventoryIcon))
						{
							OnTabletRotate(inventoryIcon);
						}
					}
					else if (currentSelectedGameObject.TryGetComponent<UI_DraggableTempItemIcon>(out var draggableIcon))
					{
						draggableIcon.Rotate();
					}
				}
			}
		}
		// Fades the identified cursor once its timer is done; from alpha 1 it reaches 0 about one
		// second later.
		if (identifiedCursorTimer.Update(Time.deltaTime))
		{
			float alpha = identifiedCursorGroup.alpha;
			alpha -= Time.deltaTime;
			if (alpha < 0f)
			{
				alpha = 0f;
			}
			identifiedCursorGroup.alpha = alpha;
		}
		// Moves the tooltips and inventory anchors together. When the timer finishes, both snap to
		// targetAnchorX and the icon buttons disabled at the start are re-enabled. Otherwise they
		// lerp: from 0.5 to 0.66 at ratio 0.5 the anchor is 0.58. anchoredPosition is zeroed every
		// frame so only the anchor moves the inventory.
		if (anchorAnimation)
		{
			anchorAnimationSpeed -= Time.deltaTime * 6f;
			if (anchorAnimationSpeed < 1f)
			{
				anchorAnimationSpeed = 1f;
			}
			if (anchorChangeTimer.Update(Time.deltaTime * anchorAnimationSpeed))
			{
				anchorAnimation = false;
				tooltipsParent.anchorMin = (tooltipsParent.anchorMax = new Vector2(targetAnchorX, 0.5f));
				inventoryParent.anchorMin = new Vector2(targetAnchorX, inventoryParent.anchorMin.y);
				inventoryParent.anchorMax = new Vector2(targetAnchorX, inventoryParent.anchorMax.y);
				foreach (UI_NewInventoryIcon itemIcon in itemIcons)
				{
					itemIcon.button.interactable = true;
				}
			}
			else
			{
				float anchorX = Mathf.Lerp(startAnchorX, targetAnchorX, anchorChangeTimer.Ratio);
				tooltipsParent.anchorMin = (tooltipsParent.anchorMax = new Vector2(anchorX, 0.5f));
				inventoryParent.anchorMin = new Vector2(anchorX, inventoryParent.anchorMin.y);
				inventoryParent.anchorMax = new Vector2(anchorX, inventoryParent.anchorMax.y);
			}
			inventoryParent.anchoredPosition = Vector2.zero;
		}
		// The list is sorted ascending by comboCount, and each element is then moved to first
		// sibling, so the last one moved ends up first. Counts 2, 4, 3 sort to 2, 3, 4 and end in
		// sibling order 4, 3, 2, with the highest combo first.
		if (setEffectOrderChanged)
		{
			List<UI_SetEffectElement> list = setEffectElements.Values.ToList();
			list.Sort((UI_SetEffectElement a, UI_SetEffectElement b) => a.comboCount - b.comboCount);
			foreach (UI_SetEffectElement item in list)
			{
				item.transform.SetAsFirstSibling();
			}
			setEffectOrderChanged = false;
		}
		if (requestRebuildSetEffectElements)
		{
			RebuildSetEffectElements();
			requestRebuildSetEffectElements = false;
		}
		// A lerp by deltaTime*5 per frame eases the panel toward its goal. It moves toward the
		// clamped target while the panel or an element is selected and ignoreMouseUpAction is off,
		// and back to the saved position otherwise.
		if (setAndSkillParent.gameObject.activeSelf)
		{
			if ((isSetEffectSelected || isSetEffectElementSelected) && !ignoreMouseUpAction)
			{
				float positionX = Mathf.Lerp(setAndSkillParent.anchoredPosition.x, targetSetEffectAnchorX, Time.deltaTime * 5f);
				setAndSkillParent.anchoredPosition = new Vector2(positionX, 0f);
			}
			else
			{
				float positionX = Mathf.Lerp(setAndSkillParent.anchoredPosition.x, savedSetEffectAnchorX, Time.deltaTime * 5f);
				setAndSkillParent.anchoredPosition = new Vector2(positionX, 0f);
			}
		}
		// Only one queued key is handled per frame. Every icon whose entity lists that category
		// restarts its combo effect animator.
		if (requestComboEffectChanged.Count > 0)
		{
			string key = requestComboEffectChanged.Dequeue();
			Debug.Log("HandleComboEffectMessageReceived : " + key);
			foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
			{
				if ((bool)itemIconMergedData && (bool)itemIconMergedData.icon)
				{
					NewItemOwnInstance comboItem = itemIconMergedData.icon.Item;
					if (comboItem != null && !(comboItem.Entity == null) && comboItem.Entity.categories.Contains(key) && (bool)itemIconMergedData.comboEffectAnimator)
					{
						itemIconMergedData.comboEffectAnimator.gameObject.SetActive(value: true);
						itemIconMergedData.comboEffectAnimator.ResetAnimation();
					}
				}
			}
		}
		// The dirty bit is cleared before the refresh, so a failing charm is not retried each
		// frame. If the refreshed icon is the selected one, OnItemSelected runs again so its
		// tooltip and frames show the new state. Exceptions are logged so one charm cannot stop
		// the rest of the loop.
		foreach (Charm_Basic charm in playerAvatar.Inventory.charms.Values)
		{
			if (!charm || !charm.itemUpdateDirtyBit)
			{
				continue;
			}
			charm.itemUpdateDirtyBit = false;
			try
			{
				if ((bool)cachedItemIcons[charm.xIdx][charm.yIdx])
				{
					cachedItemIcons[charm.xIdx][charm.yIdx].UpdateIcon();
					if (EventSystem.current.currentSelectedGameObject == cachedItemIcons[charm.xIdx][charm.yIdx].gameObject)
					{
						OnItemSelected(cachedItemIcons[charm.xIdx][charm.yIdx]);
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Error updating charm icon: " + ex.Message);
			}
		}
	}

	/// <summary>
	/// Replaces every slot icon. Old icons are unhooked and destroyed first, and the cached grids
	/// are allocated width by height with null cells. Then one prefab is created per storage index,
	/// positioned, hooked to the click, select and drop handlers, and cached. Each slot takes its
	/// starting level, multiply level, max level, disable and criteria state from the synced
	/// matrices.
	/// </summary>
	private void CreateItemIcons(int width, int height, int itemStorage)
	{
		ClearItemIcons();
		cachedItemIcons = new UI_NewInventoryIcon[width][];
		cachedStoneTabletFrames = new UI_StoneTabletAppliedFrame[width][];
		cachedCharmCriteriaFrames = new UI_CharmCriteriaFrame[width][];
		cachedInventoryLevelFrames = new UI_InventoryLevelFrame[width][];
		cachedItemReddots = new GameObject[width][];
		cachedItemIconCanvases = new Canvas[width][];
		for (int i = 0; i < playerAvatar.Inventory.Width; i++)
		{
			cachedItemIcons[i] = new UI_NewInventoryIcon[height];
			cachedStoneTabletFrames[i] = new UI_StoneTabletAppliedFrame[height];
			cachedCharmCriteriaFrames[i] = new UI_CharmCriteriaFrame[height];
			cachedInventoryLevelFrames[i] = new UI_InventoryLevelFrame[height];
			cachedItemReddots[i] = new GameObject[height];
			cachedItemIconCanvases[i] = new Canvas[height];
			for (int j = 0; j < height; j++)
			{
				cachedItemIcons[i][j] = null;
				cachedStoneTabletFrames[i][j] = null;
				cachedCharmCriteriaFrames[i][j] = null;
				cachedInventoryLevelFrames[i][j] = null;
				cachedItemReddots[i][j] = null;
				cachedItemIconCanvases[i][j] = null;
			}
		}
		for (int k = 0; k < itemStorage; k++)
		{
			// IdxToPos turns the linear storage index into the grid position used both for layout
			// and for the cache cell.
			ItemPosition itemPosition = playerAvatar.Inventory.IdxToPos(k);
			UI_InventoryIconMergedData mergedData = UnityEngine.Object.Instantiate(itemIconPrefab, inventoryZone);
			mergedData.gameObject.SetActive(value: true);
			itemIconMergedDatas.Add(mergedData);
			UI_NewInventoryIcon icon = mergedData.icon;
			icon.rectTransform.sizeDelta = cellSize;
			// Rows grow downward, which is why Y is negated; see the worked slot (2, 1) on the
			// grid fields.
			icon.rectTransform.anchoredPosition = new Vector2((float)itemPosition.x * cellSize.x + paddingBottomLeft.x + spacing.x * (float)itemPosition.x, 0f - ((float)itemPosition.y * cellSize.y + paddingTopRight.y + spacing.y * (float)itemPosition.y));
			icon.SetItemReference(playerAvatar.Inventory, itemPosition.x, itemPosition.y);
			icon.OnClick += OnItemClicked;
			icon.OnSelected += OnItemSelected;
			icon.OnDeselected += OnItemDeselected;
			icon.OnDroppedSomething += HandleDrop;
			itemIcons.Add(icon);
			cachedItemIcons[itemPosition.x][itemPosition.y] = icon;
			cachedStoneTabletFrames[itemPosition.x][itemPosition.y] = mergedData.stoneTabletFrame;
			cachedCharmCriteriaFrames[itemPosition.x][itemPosition.y] = mergedData.charmCriteriaFrame;
			cachedInventoryLevelFrames[itemPosition.x][itemPosition.y] = mergedData.inventoryLevelFrame;
			cachedItemIconCanvases[itemPosition.x][itemPosition.y] = mergedData.itemIconCanvas;
			cachedItemReddots[itemPosition.x][itemPosition.y] = mergedData.itemReddot;
			// The caches are filled before these calls, because each handler returns early on a
			// null grid or null cell. The handlers re-read the matrix by key, so the value passed
			// here only mirrors it; a missing key yields 0.
			HandleSlotLevelChanged(SyncIDictionary<ItemPosition, int>.Operation.OP_SET, new ItemPosition(itemPosition.x, itemPosition.y), playerAvatar.Inventory.levelMatrix.GetValueOrDefault(new ItemPosition(itemPosition.x, itemPosition.y)));
			HandleSlotMultiplyLevelChanged(SyncIDictionary<ItemPosition, int>.Operation.OP_SET, new ItemPosition(itemPosition.x, itemPosition.y), playerAvatar.Inventory.multiplyLevelMatrix.GetValueOrDefault(new ItemPosition(itemPosition.x, itemPosition.y)));
			HandleSlotMaxLevelChanged(SyncIDictionary<ItemPosition, int>.Operation.OP_SET, new ItemPosition(itemPosition.x, itemPosition.y), playerAvatar.Inventory.maxLevelMatrix.GetValueOrDefault(new ItemPosition(itemPosition.x, itemPosition.y)));
			HandleSlotDisableChanged(SyncIDictionary<ItemPosition, int>.Operation.OP_SET, new ItemPosition(itemPosition.x, itemPosition.y), playerAvatar.Inventory.disableMatrix.GetValueOrDefault(new ItemPosition(itemPosition.x, itemPosition.y)));
			HandleSlotCriteriaChanged(SyncIDictionary<ItemPosition, int>.Operation.OP_SET, new ItemPosition(itemPosition.x, itemPosition.y), playerAvatar.Inventory.ignoreCriteriaMatrix.GetValueOrDefault(new ItemPosition(itemPosition.x, itemPosition.y)));
		}
		// With zero storage, defaultSelectable stays null as ClearItemIcons left it.
		if (itemIcons.Count > 0)
		{
			defaultSelectable = itemIcons[0].gameObject;
		}
	}

	/// <summary>
	/// Binds the panel to one player: it subscribes to the inventory, stats and action controller,
	/// then builds the potion slots, grid, size, and set effect list. Disconnect undoes the
	/// subscriptions.
	/// </summary>
	public void Connect(GameObject playerObject)
	{
		playerAvatar = playerObject.GetComponent<PlayerAvatar>();
		playerAvatar.Inventory.levelMatrix.Callback += HandleSlotLevelChanged;
		playerAvatar.Inventory.multiplyLevelMatrix.Callback += HandleSlotMultiplyLevelChanged;
		playerAvatar.Inventory.maxLevelMatrix.Callback += HandleSlotMaxLevelChanged;
		playerAvatar.Inventory.disableMatrix.Callback += HandleSlotDisableChanged;
		playerAvatar.Inventory.ignoreCriteriaMatrix.Callback += HandleSlotCriteriaChanged;
		playerAvatar.Inventory.OnItemAddedForClient += HandleItemAdded;
		playerAvatar.Inventory.OnItemUpdatedForClient += OnItemUpdated;
		playerAvatar.Inventory.OnItemRemovedForClient += OnItemRemoved;
		playerAvatar.Inventory.OnInventoryStorageChangedClientside += OnInventoryStorageChanged;
		playerAvatar.Inventory.OnItemIdentified += HandleItemIdentified;
		playerAvatar.Inventory.OnClear += HandleInventoryClear;
		playerAvatar.Inventory.currentAppliedSetEffect.Callback += HandleSetEffectChanged;
		playerAvatar.Inventory.lastAppliedComboEffects.Callback += HandleLastAppliedComboEffectsChanged;
		playerAvatar.Inventory.OnPotionStorageCountChanged += SetPotionStorageCount;
		playerAvatar.Inventory.temporaryInventory.Callback += UpdaeTempInventoryUI;
		playerAvatar.Inventory.OnUniquePairEnchantedClientside += HandleUniquePairEnchanted;
		playerAvatar.customStats.Callback += HandleCustomStatChanged;
		playerAvatar.Inventory.OnCharmEffectRefreshedForClient += HandleCharmEffectRefreshed;
		playerAvatar.Inventory.OnTabletRotatedClientside += HandleTabletRotated;
		playerAvatar.Inventory.charms.Callback += HandleCharmChanged;
		playerAvatar.Inventory.OnComboEffectMessageReceivedClientside += HandleComboEffectMessageReceived;
		integratedActionController = playerObject.GetComponent<IntegratedActionController>();
		integratedActionController.OnUpdatedTotalAction += UpdateTotalAction;
		integratedActionController.OnUpdatedQuickSlot += UpdateCastQuickSlot;
		// Potion icons point at (b, 100), the row reserved for potion storage.
		for (sbyte b = 0; b < potionIcons.Length; b = (sbyte)(b + 1))
		{
			potionIcons[b].SetItemReference(playerAvatar.Inventory, b, 100);
			potionIcons[b].OnClick += OnItemClicked;
			potionIcons[b].OnSelected += OnItemSelected;
			potionIcons[b].OnDeselected += OnItemDeselected;
			potionIcons[b].OnDroppedSomething += HandleDrop;
		}
		// SetPotionStorageCount also calls UpdateInventorySize, and the second call below sizes
		// again after the grid exists.
		SetPotionStorageCount(playerAvatar.Inventory.numberOfPotionStorage);
		CreateItemIcons(playerAvatar.Inventory.Width, playerAvatar.Inventory.Height, playerAvatar.Inventory.CurrentInventoryStorage);
		UpdateInventorySize(playerAvatar.Inventory.Width, playerAvatar.Inventory.Height, playerAvatar.Inventory.numberOfPotionStorage);
		RebuildSetEffectElements();
		// These handlers must be assigned after CreateItemIcons, because its ClearItemIcons call
		// sets them to null.
		UI_BratavexSelectable setEffectSelectable = setEffectPanel.GetComponent<UI_BratavexSelectable>();
		setEffectSelectable.OnSelected = delegate
		{
			isSetEffectSelected = true;
		};
		setEffectSelectable.OnDeselected = delegate
		{
			isSetEffectSelected = false;
		};
	}

	/// <summary>
	/// Unhooks the slot handlers before destroying the prefabs and nulls the cached grids. Until
	/// the next CreateItemIcons, the slot handlers see a null grid and do nothing.
	/// </summary>
	private void ClearItemIcons()
	{
		foreach (UI_NewInventoryIcon itemIcon in itemIcons)
		{
			itemIcon.OnClick -= OnItemClicked;
			itemIcon.OnSelected -= OnItemSelected;
			itemIcon.OnDeselected -= OnItemDeselected;
			itemIcon.OnDroppedSomething -= HandleDrop;
		}
		foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
		{
			UnityEngine.Object.Destroy(itemIconMergedData.gameObject);
		}
		itemIcons.Clear();
		itemIconMergedDatas.Clear();
		cachedItemIcons = null;
		cachedStoneTabletFrames = null;
		cachedCharmCriteriaFrames = null;
		cachedInventoryLevelFrames = null;
		cachedItemReddots = null;
		cachedItemIconCanvases = null;
		defaultSelectable = null;
		// The set panel's select handlers are cleared here and set again by Connect or by a
		// storage rebuild.
		UI_BratavexSelectable setEffectSelectable = setEffectPanel.GetComponent<UI_BratavexSelectable>();
		setEffectSelectable.OnSelected = null;
		setEffectSelectable.OnDeselected = null;
	}

	public void Disconnect()
	{
		// playerAvatar and integratedActionController are needed to remove each handler, so they
		// are set to null only after their handlers are removed.
		playerAvatar.Inventory.levelMatrix.Callback -= HandleSlotLevelChanged;
		playerAvatar.Inventory.multiplyLevelMatrix.Callback -= HandleSlotMultiplyLevelChanged;
		playerAvatar.Inventory.maxLevelMatrix.Callback -= HandleSlotMaxLevelChanged;
		playerAvatar.Inventory.disableMatrix.Callback -= HandleSlotDisableChanged;
		playerAvatar.Inventory.ignoreCriteriaMatrix.Callback -= HandleSlotCriteriaChanged;
		playerAvatar.Inventory.OnItemAddedForClient -= HandleItemAdded;
		playerAvatar.Inventory.OnItemUpdatedForClient -= OnItemUpdated;
		playerAvatar.Inventory.OnInventoryStorageChangedClientside -= OnInventoryStorageChanged;
		playerAvatar.Inventory.OnItemIdentified -= HandleItemIdentified;
		playerAvatar.Inventory.OnItemRemovedForClient -= OnItemRemoved;
		playerAvatar.Inventory.OnClear -= HandleInventoryClear;
		playerAvatar.Inventory.currentAppliedSetEffect.Callback -= HandleSetEffectChanged;
		playerAvatar.Inventory.lastAppliedComboEffects.Callback -= HandleLastAppliedComboEffectsChanged;
		playerAvatar.Inventory.OnPotionStorageCountChanged -= SetPotionStorageCount;
		playerAvatar.Inventory.temporaryInventory.Callback -= UpdaeTempInventoryUI;
		playerAvatar.customStats.Callback -= HandleCustomStatChanged;
		playerAvatar.Inventory.OnUniquePairEnchantedClientside -= HandleUniquePairEnchanted;
		playerAvatar.Inventory.charms.Callback -= HandleCharmChanged;
		playerAvatar.Inventory.OnCharmEffectRefreshedForClient -= HandleCharmEffectRefreshed;
		playerAvatar.Inventory.OnComboEffectMessageReceivedClientside -= HandleComboEffectMessageReceived;
		playerAvatar.Inventory.OnTabletRotatedClientside -= HandleTabletRotated;
		playerAvatar = null;
		integratedActionController.OnUpdatedQuickSlot -= UpdateCastQuickSlot;
		integratedActionController.OnUpdatedTotalAction -= UpdateTotalAction;
		integratedActionController = null;
		// The potion icons stay in the scene, so only their handlers are removed; grid icons and
		// skill icons are destroyed.
		foreach (UI_NewInventoryIcon potionIcon in potionIcons)
		{
			potionIcon.OnClick -= OnItemClicked;
			potionIcon.OnSelected -= OnItemSelected;
			potionIcon.OnDeselected -= OnItemDeselected;
			potionIcon.OnDroppedSomething -= HandleDrop;
		}
		ClearItemIcons();
		foreach (UI_SkillQuickSlotNumberImage quickSlotImage in castQuickSlotImages)
		{
			quickSlotImage.gameObject.SetActive(value: false);
			quickSlotImage.SetParent(null);
		}
		foreach (UI_SkillQuickSlotNumberImage weaponQuickSlotImage in castQuickSlotImagesWeapon)
		{
			weaponQuickSlotImage.gameObject.SetActive(value: false);
			weaponQuickSlotImage.SetParent(null);
		}
		foreach (UI_PlayerSkillIcon skillIcon in skillIcons)
		{
			UnityEngine.Object.Destroy(skillIcon.gameObject);
		}
		skillIcons.Clear();
	}

	/// <summary>
	/// Runs when an engrave hold completes, and does nothing without engravings left. A held reward
	/// takes priority: first the controller picker's, then the mouse picker's. When a reward is
	/// held, the method returns even if it is not a tablet, so the slot's own tablet is not
	/// engraved. Only with no reward held does the slot's own placed tablet get engraved.
	/// </summary>
	private void OnItemLongClicked(UI_NewInventoryIcon icon)
	{
		if (playerAvatar.Inventory.tabletEngravingCount == 0)
		{
			return;
		}
		UI_SephiriteRewardElement controllerReward = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentSephiriteReward;
		if (controllerReward != null)
		{
			ItemEntity controllerRewardEntity = ItemDatabase.FindItemById(controllerReward.reward.entityID);
			if ((bool)controllerRewardEntity && controllerRewardEntity.type == EItemType.StoneTablet)
			{
				// The reward is engraved at the target slot with its current rotation. When the
				// reward panel is open, the reward is also acquired into that slot, and the picker
				// is then emptied.
				playerAvatar.Inventory.CmdCreateFixedEngravingFromExternalItem(controllerReward.reward.entityID, controllerReward.reward.instanceID, controllerReward.Sephirite.rotation, icon.X, icon.Y);
				// A green flash at 0.2 alpha for 0.2 seconds of unscaled time confirms the
				// engraving.
				UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0f, 1f, 0f, 0.2f), 0.2f, EFlashScreenTImeType.UNSCALED);
				engravingSoundEvent.Play();
				UI_SephiriteRewardPanel rewardPanel = UIManager.Instance.GetElement<UI_SephiriteRewardPanel>();
				if ((bool)rewardPanel && rewardPanel.IsOpened)
				{
					rewardPanel.AcquireSephiriteRewardByUIElement(controllerReward, new ItemPosition(icon.X, icon.Y), dressOnIdentify: true);
				}
				UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickSephiriteReward(null);
			}
			return;
		}
		UI_SephiriteRewardElement pickerReward = UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentSephiriteReward;
		if (pickerReward != null)
		{
			ItemEntity pickerRewardEntity = ItemDatabase.FindItemById(pickerReward.reward.entityID);
			if ((bool)pickerRewardEntity && pickerRewardEntity.type == EItemType.StoneTablet)
			{
				playerAvatar.Inventory.CmdCreateFixedEngravingFromExternalItem(pickerReward.reward.entityID, pickerReward.reward.instanceID, pickerReward.Sephirite.rotation, icon.X, icon.Y);
				UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0f, 1f, 0f, 0.2f), 0.2f, EFlashScreenTImeType.UNSCALED);
				engravingSoundEvent.Play();
				UI_SephiriteRewardPanel rewardPanel = UIManager.Instance.GetElement<UI_SephiriteRewardPanel>();
				if ((bool)rewardPanel && rewardPanel.IsOpened)
				{
					rewardPanel.AcquireSephiriteRewardByUIElement(pickerReward, new ItemPosition(icon.X, icon.Y), dressOnIdentify: true);
				}
				UIManager.Instance.GetElement<UI_NewItemPicker>().PickSephiriteReward(null);
			}
			return;
		}
		if (icon.Item != null)
		{
			ItemEntity entity = icon.Item.Entity;
			if ((bool)entity && entity.type == EItemType.StoneTablet && icon.Item.StoneTablet != null)
			{
				playerAvatar.Inventory.CmdCreateFixedEngravingFromInventory(icon.Item.StoneTablet);
				UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0f, 1f, 0f, 0.2f), 0.2f, EFlashScreenTImeType.UNSCALED);
				engravingSoundEvent.Play();
			}
		}
	}

	/// <summary>
	/// Refreshes the icons, hides tablet frames, and resets the drop zone before placing the panel.
	/// With the reward, shop or mystic pot panel open, the inventory anchors at 0.66 and the set
	/// and skill panel opens at +226. Otherwise it opens at -226 and the inventory anchor is left
	/// as it is. The drop zone narrows to 308 only for the reward and shop panels.
	/// </summary>
	public override void OnOpened()
	{
		base.OnOpened();
		for (int i = 0; i < weaponIcons.Length; i++)
		{
			weaponIcons[i].SetWeaponInfo(i);
		}
		Refresh();
		foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
		{
			itemIconMergedData.stoneTabletFrame.HideAll();
		}
		itemDropZone.gameObject.SetActive(value: true);
		itemDropZone.ResetSize();
		ignoreMouseUpAction = false;
		if (UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened)
		{
			SetInventoryAnchorX(0.66f, immediately: true);
			setAndSkillParent.anchoredPosition = new Vector2(226f, 0f);
			setAndSkillParent.gameObject.SetActive(value: true);
			itemDropZone.SetSize(308f);
		}
		else if (UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened)
		{
			SetInventoryAnchorX(0.66f, immediately: true);
			setAndSkillParent.anchoredPosition = new Vector2(226f, 0f);
			setAndSkillParent.gameObject.SetActive(value: true);
			itemDropZone.SetSize(308f);
		}
		else if (UIManager.Instance.GetElement<UI_MysticPotPanel>().IsOpened)
		{
			SetInventoryAnchorX(0.66f, immediately: true);
			setAndSkillParent.anchoredPosition = new Vector2(226f, 0f);
			setAndSkillParent.gameObject.SetActive(value: true);
			// With the mystic pot open, selections in the set panel do not move it; see
			// ignoreMouseUpAction in Update.
			ignoreMouseUpAction = true;
		}
		else
		{
			setAndSkillParent.anchoredPosition = new Vector2(-226f, 0f);
			setAndSkillParent.gameObject.SetActive(value: true);
		}
		// The set effect panel's corners are compared with Screen.width, and any overflow is
		// converted to parent units by scale = parent width / screen width. With a 1920-wide
		// parent on a 3840-pixel screen, scale is 0.5, so a left corner at -100 moves the target
		// 50 units right.
		Vector3[] corners = new Vector3[4];
		setEffectPanel.GetWorldCorners(corners);
		float width = Screen.width;
		float scale = (transform.parent as RectTransform).rect.width / width;
		float targetX;
		if (corners[0].x < 0f)
		{
			targetX = setAndSkillParent.anchoredPosition.x - corners[0].x * scale;
		}
		else if (corners[2].x > width)
		{
			targetX = setAndSkillParent.anchoredPosition.x + (width - corners[2].x) * scale;
		}
		else
		{
			targetX = setAndSkillParent.anchoredPosition.x;
		}
		savedSetEffectAnchorX = setAndSkillParent.anchoredPosition.x;
		targetSetEffectAnchorX = targetX;
		this.OnOpenUI?.Invoke();
	}

	/// <summary>
	/// In Identification or Enchant mode, the first Close only returns to None and keeps the panel
	/// open. In MysticPot mode, it clears the pot's selections, returns to None, and then closes.
	/// In None mode it just closes.
	/// </summary>
	public override void Close()
	{
		if (inventoryMode == EInventoryMode.Identification)
		{
			SetInventoryMode(EInventoryMode.None);
			return;
		}
		if (inventoryMode == EInventoryMode.Enchant)
		{
			EnchantBinding = null;
			SetInventoryMode(EInventoryMode.None);
			return;
		}
		if (inventoryMode == EInventoryMode.MysticPot)
		{
			if ((bool)MysticPotBinding)
			{
				MysticPotBinding.ClearSelectedItems();
			}
			MysticPotBinding = null;
			SetInventoryMode(EInventoryMode.None);
		}
		base.Close();
	}

	/// <summary>
	/// Resets every binding and mode. CmdThrowAllTempStorage drops all temporary items at the
	/// player's position, so discarded items still unplaced are thrown on close. Any engrave hold
	/// is cancelled, and set highlights and category frames are hidden.
	/// </summary>
	public override void OnClosed()
	{
		base.OnClosed();
		TooltipsParent = null;
		SetInventoryMode(EInventoryMode.None);
		playerAvatar.Inventory.BindedAltarOfIdentify = null;
		EnchantBinding = null;
		EnchantPotionEntityID = -1;
		MysticPotBinding = null;
		SetInventoryAnchorX(0.5f, immediately: true);
		playerAvatar.Inventory.CmdThrowAllTempStorage(playerAvatar.transform.position);
		engravingIcon = null;
		if ((bool)engravingImage)
		{
			UnityEngine.Object.Destroy(engravingImage.gameObject);
			engravingImage = null;
		}
		isSetEffectElementSelected = false;
		isSetEffectSelected = false;
		foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
		{
			if ((bool)itemIconMergedData && (bool)itemIconMergedData.categoryFrame)
			{
				itemIconMergedData.categoryFrame.SetActive(value: false);
			}
		}
		UnhighlightUniquePair();
	}

	/// <summary>
	/// Immediate moves set the anchors and re-enable the icons at once. Animated moves start the
	/// timer at speed 3, and the icons stay non-interactable until Update finishes the slide.
	/// Tooltips sit on the side away from the inventory: for an anchor at or below 0.5 they go 223
	/// units right, and for 0.66 they go 223 units left.
	/// </summary>
	public void SetInventoryAnchorX(float anchorX, bool immediately)
	{
		if (immediately)
		{
			anchorAnimation = false;
			tooltipsParent.anchorMin = (tooltipsParent.anchorMax = new Vector2(anchorX, 0.5f));
			inventoryParent.anchorMin = new Vector2(anchorX, inventoryParent.anchorMin.y);
			inventoryParent.anchorMax = new Vector2(anchorX, inventoryParent.anchorMax.y);
			inventoryParent.anchoredPosition = new Vector2(0f, inventoryParent.anchoredPosition.y);
			foreach (UI_NewInventoryIcon itemIcon in itemIcons)
			{
				itemIcon.button.interactable = true;
			}
		}
		else
		{
			anchorAnimationSpeed = 3f;
			anchorChangeTimer.SetTimer(0f);
			anchorAnimation = true;
			startAnchorX = inventoryParent.anchorMin.x;
			targetAnchorX = anchorX;
			foreach (UI_NewInventoryIcon itemIcon2 in itemIcons)
			{
				itemIcon2.button.interactable = false;
			}
		}
		if (anchorX <= 0.5f)
		{
			tooltipsParent.anchoredPosition = new Vector2(223f, 0f);
		}
		else
		{
			tooltipsParent.anchoredPosition = new Vector2(-223f, 0f);
		}
	}

	/// <summary>
	/// Hides every potion slot and then shows the first obj, so obj must not exceed
	/// potionIcons.Length. At zero the whole potion zone is hidden, and the inventory is resized
	/// for the new row.
	/// </summary>
	private void SetPotionStorageCount(int obj)
	{
		foreach (UI_NewInventoryIcon potionIcon in potionIcons)
		{
			potionIcon.gameObject.SetActive(value: false);
		}
		for (int j = 0; j < obj; j++)
		{
			potionIcons[j].gameObject.SetActive(value: true);
		}
		potionZone.gameObject.SetActive(obj > 0);
		UpdateInventorySize(playerAvatar.Inventory.Width, playerAvatar.Inventory.Height, obj);
	}

	/// <summary>
	/// Does nothing when the mode is unchanged. Each mode first turns both covers off. The pick
	/// modes lock picking and turn on overrideSorting for the icons they can act on: identifiables
	/// for Identification, charms for Enchant and MysticPot. Only MysticPot shows the covers. None
	/// unlocks picking, clears selection images, and turns overrideSorting off on every slot.
	/// </summary>
	public void SetInventoryMode(EInventoryMode mode)
	{
		if (inventoryMode == mode)
		{
			return;
		}
		inventoryMode = mode;
		inventoryCover.SetAsLastSibling();
		inventoryCover.gameObject.SetActive(value: false);
		potionStorageCover.gameObject.SetActive(value: false);
		if (inventoryMode == EInventoryMode.Identification)
		{
			playerAvatar.Inventory.IsPickable = false;
			identificationScreen.gameObject.SetActive(value: true);
			selectItemScreenText.text = identificationScreenMessage.ToString();
			foreach (UI_NewInventoryIcon itemIcon in itemIcons)
			{
				if (itemIcon.gameObject.activeSelf && itemIcon.Item != null && itemIcon.Item.Entity.type == EItemType.Identifiable)
				{
					cachedItemIconCanvases[itemIcon.X][itemIcon.Y].overrideSorting = true;
				}
			}
		}
		else if (inventoryMode == EInventoryMode.Enchant)
		{
			playerAvatar.Inventory.IsPickable = false;
			identificationScreen.gameObject.SetActive(value: true);
			selectItemScreenText.text = enchantScreenMessage.ToString();
			foreach (UI_NewInventoryIcon itemIcon2 in itemIcons)
			{
				if (itemIcon2.gameObject.activeSelf && itemIcon2.Item != null && itemIcon2.Item.Entity.type == EItemType.Charm)
				{
					cachedItemIconCanvases[itemIcon2.X][itemIcon2.Y].overrideSorting = true;
				}
			}
		}
		else if (inventoryMode == EInventoryMode.MysticPot)
		{
			playerAvatar.Inventory.IsPickable = false;
			identificationScreen.gameObject.SetActive(value: false);
			foreach (UI_NewInventoryIcon itemIcon3 in itemIcons)
			{
				if (itemIcon3.gameObject.activeSelf && itemIcon3.Item != null && itemIcon3.Item.Entity.type == EItemType.Charm)
				{
					cachedItemIconCanvases[itemIcon3.X][itemIcon3.Y].overrideSorting = true;
				}
			}
			inventoryCover.gameObject.SetActive(value: true);
			potionStorageCover.gameObject.SetActive(value: true);
		}
		else
		{
			playerAvatar.Inventory.IsPickable = true;
			identificationScreen.gameObject.SetActive(value: false);
			foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
			{
				itemIconMergedData.icon.DeactivateSeletedImage(true);
				itemIconMergedData.itemIconCanvas.overrideSorting = false;
			}
		}
	}

	/// <summary>
	/// Converts a position to the list index; a negative or too large index returns null instead of
	/// throwing.
	/// </summary>
	public UI_NewInventoryIcon GetItemIcon(ItemPosition pos)
	{
		int index = playerAvatar.Inventory.PosToIdx(pos);
		if (index >= 0 && index < itemIcons.Count)
		{
			return itemIcons[index];
		}
		return null;
	}

	/// <summary>
	/// Only active icons are updated, but every level frame is closed, reset and redrawn.
	/// </summary>
	private void Refresh()
	{
		foreach (UI_NewInventoryIcon itemIcon in itemIcons)
		{
			if (itemIcon.gameObject.activeSelf)
			{
				itemIcon.UpdateIcon();
			}
		}
		foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
		{
			itemIconMergedData.inventoryLevelFrame.Close();
			itemIconMergedData.inventoryLevelFrame.ResetFrame();
			itemIconMergedData.inventoryLevelFrame.UpdateFrame();
		}
	}

	/// <summary>
	/// Like the other slot-matrix handlers, this ignores op and item and re-reads the synced matrix
	/// by key; a missing key counts as 0. The bounds check uses the first column's length as the
	/// height, and cells past storage are null and skipped.
	/// </summary>
	private void HandleSlotMultiplyLevelChanged(SyncIDictionary<ItemPosition, int>.Operation op, ItemPosition key, int item)
	{
		if (cachedItemIcons == null)
		{
			return;
		}
		int level = 0;
		if (playerAvatar.Inventory.multiplyLevelMatrix.TryGetValue(key, out var value))
		{
			level = value;
		}
		if (key.x >= 0 && key.y >= 0 && key.x < cachedItemIcons.Length && key.y < cachedItemIcons[0].Length)
		{
			if (cachedItemIcons[key.x][key.y] == null)
			{
				return;
			}
			cachedItemIcons[key.x][key.y].SetMultiplyLevel(level);
		}
	}

	private void HandleSlotLevelChanged(SyncIDictionary<ItemPosition, int>.Operation op, ItemPosition key, int item)
	{
		if (cachedItemIcons == null)
		{
			return;
		}
		int level = 0;
		if (playerAvatar.Inventory.levelMatrix.TryGetValue(key, out var value))
		{
			level = value;
		}
		if (key.x >= 0 && key.y >= 0 && key.x < cachedItemIcons.Length && key.y < cachedItemIcons[0].Length)
		{
			if (cachedItemIcons[key.x][key.y] == null)
			{
				return;
			}
			cachedItemIcons[key.x][key.y].SetLevel(level);
		}
	}

	private void HandleSlotMaxLevelChanged(SyncIDictionary<ItemPosition, int>.Operation op, ItemPosition key, int item)
	{
		if (cachedItemIcons == null)
		{
			return;
		}
		// A missing max-level entry is passed on as -1 rather than 0.
		int maxLevel = -1;
		if (playerAvatar.Inventory.maxLevelMatrix.TryGetValue(key, out var value))
		{
			maxLevel = value;
		}
		if (key.x >= 0 && key.y >= 0 && key.x < cachedItemIcons.Length && key.y < cachedItemIcons[0].Length)
		{
			if (cachedItemIcons[key.x][key.y] == null)
			{
				return;
			}
			cachedItemIcons[key.x][key.y].SetMaxLevel(maxLevel);
		}
	}

	private void HandleSlotDisableChanged(SyncIDictionary<ItemPosition, int>.Operation op, ItemPosition key, int item)
	{
		if (cachedItemIcons == null)
		{
			return;
		}
		int disabled = 0;
		if (playerAvatar.Inventory.disableMatrix.TryGetValue(key, out var value))
		{
			disabled = value;
		}
		if (key.x >= 0 && key.y >= 0 && key.x < cachedItemIcons.Length && key.y < cachedItemIcons[0].Length)
		{
			if (cachedItemIcons[key.x][key.y] == null)
			{
				return;
			}
			// Any positive count chains the slot, and zero or less frees it.
			if (disabled <= 0)
			{
				cachedItemIcons[key.x][key.y].ChainFree();
			}
			else
			{
				cachedItemIcons[key.x][key.y].ChainTiedUp();
			}
		}
	}

	private void HandleSlotCriteriaChanged(SyncIDictionary<ItemPosition, int>.Operation op, ItemPosition key, int item)
	{
		if (cachedItemIcons == null)
		{
			return;
		}
		int ignoreCriteria = 0;
		if (playerAvatar.Inventory.ignoreCriteriaMatrix.TryGetValue(key, out var value))
		{
			ignoreCriteria = value;
		}
		if (key.x >= 0 && key.y >= 0 && key.x < cachedItemIcons.Length && key.y < cachedItemIcons[0].Length)
		{
			if (cachedItemIcons[key.x][key.y] == null)
			{
				return;
			}
			// The icon is redrawn before the visual is set, and a value of 1 or more shows the
			// slot as ignoring criteria.
			cachedItemIcons[key.x][key.y].UpdateIcon();
			cachedItemIcons[key.x][key.y].SetIgnoreCriteriaVisual(ignoreCriteria >= 1);
		}
	}

	/// <summary>
	/// Width is padding plus w cells plus w-1 gaps: for w = 6 that is 21 + 21 + 228 + 10 = 280. For
	/// h = 4, height is 14 + 23 + 152 + 6 = 195. Potion storage adds 37 to the scroll area (232)
	/// and shifts the zone down by half of that, 18.5.
	/// </summary>
	private void UpdateInventorySize(int w, int h, int potionStorage)
	{
		float zoneWidth = paddingBottomLeft.x + paddingTopRight.x + (float)w * cellSize.x + spacing.x * (float)(w - 1);
		float zoneHeight = paddingBottomLeft.y + paddingTopRight.y + (float)h * cellSize.y + spacing.y * (float)(h - 1);
		inventoryZone.sizeDelta = new Vector2(zoneWidth, zoneHeight);
		if (potionStorage > 0)
		{
			inventoryZone.anchoredPosition = new Vector2(0f, -18.5f);
			inventoryScrollParent.sizeDelta = new Vector2(inventoryScrollParent.sizeDelta.x, zoneHeight + 37f);
			inventoryScrollParent.anchoredPosition = new Vector2(0f, 0f);
		}
		else
		{
			inventoryZone.anchoredPosition = new Vector2(0f, 0f);
			inventoryScrollParent.sizeDelta = new Vector2(inventoryScrollParent.sizeDelta.x, zoneHeight);
			inventoryScrollParent.anchoredPosition = new Vector2(0f, 0f);
		}
	}

	/// <summary>
	/// The height comes from GetHeight(newStorage), because the inventory's own Height may not
	/// match yet. The set panel handlers are assigned again because CreateItemIcons cleared them.
	/// </summary>
	private void OnInventoryStorageChanged(int oldStorage, int newStorage)
	{
		CreateItemIcons(playerAvatar.Inventory.Width, playerAvatar.Inventory.GetHeight(newStorage), newStorage);
		UpdateInventorySize(playerAvatar.Inventory.Width, playerAvatar.Inventory.GetHeight(newStorage), playerAvatar.Inventory.numberOfPotionStorage);
		UI_BratavexSelectable setEffectSelectable = setEffectPanel.GetComponent<UI_BratavexSelectable>();
		setEffectSelectable.OnSelected = delegate
		{
			isSetEffectSelected = true;
		};
		setEffectSelectable.OnDeselected = delegate
		{
			isSetEffectSelected = false;
		};
	}

	private void HandleInventoryClear()
	{
		foreach (UI_NewInventoryIcon itemIcon in itemIcons)
		{
			itemIcon.ResetIconAnimation();
		}
	}

	/// <summary>
	/// Grid items show a red dot and play the add animation if their icon is visible. The selected
	/// slot is skipped, since selecting it hides the dot anyway. Potion items only animate their
	/// potion icon.
	/// </summary>
	private void HandleItemAdded(NewItemOwnInstance item)
	{
		if (item.YIdx < 100)
		{
			if (cachedItemIcons == null)
			{
				return;
			}
			if ((bool)EventSystem.current && (bool)EventSystem.current.currentSelectedGameObject && cachedItemIcons[item.XIdx][item.YIdx].gameObject == EventSystem.current.currentSelectedGameObject)
			{
				return;
			}
			if (item.XIdx >= 0 && item.YIdx >= 0 && item.XIdx < cachedItemIcons.Length && item.YIdx < cachedItemIcons[0].Length)
			{
				if (cachedItemIcons[item.XIdx][item.YIdx] == null)
				{
					return;
				}
				cachedItemReddots[item.XIdx][item.YIdx].SetActive(value: true);
				if (cachedItemIcons[item.XIdx][item.YIdx].gameObject.activeInHierarchy)
				{
					cachedItemIcons[item.XIdx][item.YIdx].AddAnimation();
				}
			}
		}
		else
		{
			potionIcons[item.XIdx].AddAnimation();
		}
	}

	/// <summary>
	/// Redraws the updated slot. An emptied slot loses its raised sorting and red dot, and in
	/// Identification mode a newly arrived identifiable is raised. If the slot is selected,
	/// OnItemSelected runs again so the tooltip matches the new item. Potion slots are indexed by
	/// pos.x.
	/// </summary>
	private void OnItemUpdated(NewItemOwnInstance item, ItemPosition pos)
	{
		if (pos.y < 100)
		{
			int index = playerAvatar.Inventory.PosToIdx(pos);
			if (index >= itemIcons.Count)
			{
				return;
			}
			itemIcons[index].UpdateIcon();
			if (item == null)
			{
				cachedItemIconCanvases[pos.x][pos.y].overrideSorting = false;
				cachedItemReddots[pos.x][pos.y].SetActive(value: false);
			}
			else if (inventoryMode == EInventoryMode.Identification && item.Entity.type == EItemType.Identifiable)
			{
				cachedItemIconCanvases[pos.x][pos.y].overrideSorting = true;
			}
			if (EventSystem.current.currentSelectedGameObject == itemIcons[index].gameObject)
			{
				OnItemSelected(itemIcons[index]);
			}
		}
		else
		{
			potionIcons[pos.x].UpdateIcon();
			if (EventSystem.current.currentSelectedGameObject == potionIcons[pos.x].gameObject)
			{
				OnItemSelected(potionIcons[pos.x]);
			}
		}
	}

	private void OnItemRemoved(ItemPosition pos)
	{
		if (pos.y < 100)
		{
			cachedItemReddots[pos.x][pos.y].SetActive(value: false);
		}
	}

	/// <summary>
	/// A tablet that cannot rotate plays the error sound, but the click action is still sent to the
	/// inventory, which decides the outcome.
	/// </summary>
	private void OnTabletRotate(UI_NewInventoryIcon icon)
	{
		if (icon.Item == null)
		{
			return;
		}
		if (icon.Item.Entity.type == EItemType.StoneTablet && (bool)icon.Item.StoneTablet && !icon.Item.StoneTablet.isRotatable && (bool)tabletStoneRotateErrorSoundEvent)
		{
			tabletStoneRotateErrorSoundEvent.Play();
		}
		icon.Inventory.DoClickAction(new ItemPosition(icon.X, icon.Y));
	}

	/// <summary>
	/// Handles the first matching case and stops. The order is: a controller-held draggable temp
	/// item, a held replenishment, a held picked-up icon, a held sephirite reward, and finally the
	/// slot's own item by mode. Afterwards, Identification mode ends by itself once no identifiable
	/// items remain.
	/// </summary>
	private void OnItemClicked(PointerEventData.InputButton button, UI_NewInventoryIcon icon)
	{
		Debug.Log($"OnItemClicked {button} {((UnityEngine.Object)icon).name}");
		if (engravingInputTimer.Ratio > 0.45f)
		{
			Debug.Log("Engraving Input is too long. ignored.");
			return;
		}
		UI_DraggableTempItemIcon currentDraggable = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentDraggable;
		if ((bool)currentDraggable)
		{
			// Clicking an occupied slot drops the held temp item back to the picker without
			// placing it.
			if (currentDraggable.Inventory.FindItem(new ItemPosition(icon.X, icon.Y)) != null)
			{
				UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickDraggable(null);
				return;
			}
			ItemEntity itemEntity = ItemDatabase.FindItemById(currentDraggable.EntityID);
			if (itemEntity.type == EItemType.Charm && (bool)itemEntity.resourcePrefab && itemEntity.resourcePrefab.TryGetComponent<Charm_Basic>(out var charm) && charm.isUniqueEffect)
			{
				// A unique charm is refused when no unique pair is left and the player already
				// owns it, or when the player owns any of its connected unique items. Either
				// refusal shows a message naming the item and discards the hold.
				if (currentDraggable.Inventory.uniquePairCount <= 0 && currentDraggable.Inventory.HasItem(itemEntity, out var _, out var _, out var _))
				{
					UIManager.Instance.GetElement<UI_SystemMessage>().Open(dropUniqueItemMessage.ToString().Convert("ITEMNAME", itemEntity.Name));
					UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickDraggable(null, deinitialize: true);
					return;
				}
				if (charm.connectedUniqueItems.Count > 0)
				{
					bool hasConnectedItem = false;
					foreach (ItemEntity connectedUniqueItem in charm.connectedUniqueItems)
					{
						if (currentDraggable.Inventory.HasItem(connectedUniqueItem, out var _, out var _, out var _))
						{
							hasConnectedItem = true;
							UIManager.Instance.GetElement<UI_SystemMessage>().Open(dropConnectedUniqueItemMessage.ToString().Convert("ITEMNAME", connectedUniqueItem.Name));
							break;
						}
					}
					if (hasConnectedItem)
					{
						UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickDraggable(null, deinitialize: true);
						return;
					}
				}
			}
			// Otherwise the temp item moves to the clicked slot with the rotation it had while
			// held.
			currentDraggable.Inventory.CmdTempStorageToInventory(currentDraggable.InstanceID, icon.X, icon.Y, currentDraggable.Rotation);
			UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickDraggable(null, deinitialize: true);
			return;
		}
		UI_ReplenishmentIcon currentReplenishment = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentReplenishment;
		if ((bool)currentReplenishment)
		{
			// A replenishment is bought only while the shop is open, but the hold is cleared
			// either way.
			if (UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened)
			{
				UIManager.Instance.GetElement<UI_ShopPanel>().BuyReplenishmentItem(currentReplenishment.Shop, currentReplenishment.ReplenishmentIdx, icon.X, icon.Y);
			}
			UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickReplenishment(null);
			return;
		}
		UI_NewInventoryIcon currentPickedUp = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentPickedUp;
		if ((bool)currentPickedUp)
		{
			bool swapped = false;
			// A left click in the same inventory swaps the two slots and refreshes the selection.
			// A left click on a shop item buys it into the clicked slot. Any other button just
			// drops the hold, and the swapped flag tells the picker which happened.
			if (button == PointerEventData.InputButton.Left)
			{
				if (currentPickedUp.Inventory == icon.Inventory)
				{
					playerAvatar.Inventory.Swap(icon.X, icon.Y, currentPickedUp.X, currentPickedUp.Y);
					OnItemSelected(icon);
					swapped = true;
				}
				else if (UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened && currentPickedUp.Inventory == UIManager.Instance.GetElement<UI_ShopPanel>().Shop)
				{
					UIManager.Instance.GetElement<UI_ShopPanel>().BuyFromShop(currentPickedUp.X, currentPickedUp.Y, icon.X, icon.Y);
				}
				Debug.Log("Icon Swapped (Click and Click)");
			}
			UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickItemIcon(null, swapped);
			return;
		}
		UI_SephiriteRewardElement currentSephiriteReward = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentSephiriteReward;
		if ((bool)currentSephiriteReward)
		{
			// Only a left click acts on a held reward. An occupied slot shows a message, a potion
			// slot accepts only potion rewards, and an empty grid slot accepts any reward. The
			// hold is cleared after any left click, even one that placed nothing.
			if (button == PointerEventData.InputButton.Left)
			{
				UI_SephiriteRewardPanel rewardPanel = UIManager.Instance.GetElement<UI_SephiriteRewardPanel>();
				if ((bool)rewardPanel && rewardPanel.IsOpened)
				{
					if ((bool)playerAvatar && playerAvatar.Inventory.inventoryMatrix.TryGetValue(new ItemPosition(icon.X, icon.Y), out var existingItem) && existingItem != null)
					{
						rewardPanel.PrintInventorySlotAlreadyFullMsg();
					}
					else if (icon.Y >= 100)
					{
						if (ItemDatabase.FindItemById(currentSephiriteReward.reward.entityID).type == EItemType.Potion)
						{
							rewardPanel.AcquireSephiriteRewardByUIElement(currentSephiriteReward, new ItemPosition(icon.X, icon.Y), dressOnIdentify: false);
						}
					}
					else
					{
						rewardPanel.AcquireSephiriteRewardByUIElement(currentSephiriteReward, new ItemPosition(icon.X, icon.Y), dressOnIdentify: false);
					}
				}
				UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickSephiriteReward(null);
			}
			return;
		}
		if (icon.Item != null)
		{
			if (inventoryMode == EInventoryMode.Enchant)
			{
				// Only charms with a max level above 0 can be enchanted. An enchant stat that
				// cannot be parsed counts as enchantable. For max level 3, a stat of "2" opens the
				// confirm box and "3" shows the max-level message.
				if (icon.Item.Entity.type == EItemType.Charm && icon.Item.Charm.maxLevel > 0)
				{
					if (!int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(icon.Item.InstanceID, "Enchant"), out var enchantLevel) || icon.Item.Charm.maxLevel > enchantLevel)
					{
						// The binding and potion id are captured at click time, because the fields
						// can be cleared before the player answers.
						AltarOfEnchant savedEnchantBinding = EnchantBinding;
						int savedEnchantPotionEntityID = EnchantPotionEntityID;
						UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(enchangConfirmMessage.ToString().Convert("ITEMNAME", icon.Item.Entity.Name), delegate
						{
							if ((bool)itemEnchantSoundEvent)
							{
								itemEnchantSoundEvent.Play();
							}
							Debug.Log("부적 레벨 1 증가 : " + icon.Item?.ToString());
							playerAvatar.Inventory.Enchant(icon.Item.Position);
							icon.UpdateIcon();
							// A potion enchant consumes one potion from the inventory, applies its
							// drink event, and leaves the mode. An altar enchant leaves the mode
							// only when Use returns true.
							if (savedEnchantPotionEntityID != -1)
							{
								ItemEntity potionEntity = ItemDatabase.FindItemById(savedEnchantPotionEntityID);
								if ((bool)potionEntity && potionEntity.type == EItemType.Potion && playerAvatar.Inventory.HasItem(potionEntity, out var xIdx, out var yIdx, out var _))
								{
									playerAvatar.Inventory.DecreaseItemQuantity(xIdx, yIdx, 1);
									playerAvatar.ReceivePotionDrinkEvent(potionEntity.resourcePrefab.GetComponent<PotionEffect>());
									SetInventoryMode(EInventoryMode.None);
									EnchantPotionEntityID = -1;
								}
							}
							else if ((bool)savedEnchantBinding && savedEnchantBinding.Use())
							{
								savedEnchantBinding = null;
								SetInventoryMode(EInventoryMode.None);
								EnchantBinding = null;
							}
						});
					}
					else if (icon.Item.Charm.maxLevel <= enchantLevel)
					{
						UIManager.Instance.GetElement<UI_SystemMessage>().Open(cantEnchantLevelMaxString.ToString(), 2.75f);
					}
				}
				else if (icon.Item.Entity.type == EItemType.Charm)
				{
					UIManager.Instance.GetElement<UI_SystemMessage>().Open(cantEnchantLevelZeroString.ToString(), 2.75f);
				}
			}
			else if (inventoryMode == EInventoryMode.Identification)
			{
				if (icon.Item.Entity.type == EItemType.Identifiable)
				{
					icon.Inventory.DoClickAction(new ItemPosition(icon.X, icon.Y));
				}
			}
			else if (inventoryMode == EInventoryMode.MysticPot)
			{
				if (!MysticPotBinding)
				{
					SetInventoryMode(EInventoryMode.None);
					MysticPotBinding = null;
				}
				else
				{
					// A charm can be selected only when nothing is selected yet or it matches the
					// rarity of the first selected item. SetSelectedItem's result turns the
					// selection image on or off.
					if (icon.Item.Entity.type == EItemType.Charm)
					{
						if (MysticPotBinding.SelectedItems.Count == 0 || MysticPotBinding.SelectedItems[0].Entity.rarity == icon.Item.Entity.rarity)
						{
							if (MysticPotBinding.SetSelectedItem(icon.Item))
							{
								icon.ActivateSeletedImage();
								if ((bool)mysticPotItemSelectSoundEvent)
								{
									mysticPotItemSelectSoundEvent.Play();
								}
							}
							else
							{
								icon.DeactivateSeletedImage();
							}
						}
						// Sorting is re-evaluated for every active icon, so only charms matching
						// the first selection's rarity stay raised; with nothing selected, every
						// charm is raised.
						foreach (UI_NewInventoryIcon itemIcon in itemIcons)
						{
							if (!itemIcon.gameObject.activeSelf)
							{
								continue;
							}
							if (itemIcon.Item != null && itemIcon.Item.Entity.type == EItemType.Charm)
							{
								if (MysticPotBinding.SelectedItems.Count == 0 || MysticPotBinding.SelectedItems[0].Entity.rarity == itemIcon.Item.Entity.rarity)
								{
									cachedItemIconCanvases[itemIcon.X][itemIcon.Y].overrideSorting = true;
									continue;
								}
							}
							cachedItemIconCanvases[itemIcon.X][itemIcon.Y].overrideSorting = false;
						}
						if (MysticPotBinding.SelectedItems.Count > 0)
						{
							icon.Showing = false;
						}
					}
				}
			}
			else
			{
				// A left click picks the item up with the controller picker. A right click sells
				// it while the shop is open and otherwise tries to rotate it, and other buttons do
				// nothing.
				if (button == PointerEventData.InputButton.Left)
				{
					if (icon.Item != null)
					{
						UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickItemIcon(icon, true);
					}
				}
				else
				{
					if (button != PointerEventData.InputButton.Right)
					{
						return;
					}
					if ((bool)currentPickedUp)
					{
						return;
					}
					if (UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened)
					{
						UIManager.Instance.GetElement<UI_ShopPanel>().SellToShop(icon.X, icon.Y);
					}
					else
					{
						OnTabletRotate(icon);
					}
				}
			}
		}
		if (inventoryMode == EInventoryMode.Identification && !playerAvatar.Inventory.HasAnyItemOfType(EItemType.Identifiable))
		{
			SetInventoryMode(EInventoryMode.None);
		}
	}

	/// <summary>
	/// Marks every slot inside current storage where the charm's criteria would be active, passing
	/// a null instance since the charm is not placed. HidePositionGuide clears the marks.
	/// </summary>
	public void ShowPositionGuide(ItemEntity item)
	{
		if (cachedStoneTabletFrames == null)
		{
			return;
		}
		if (item.type == EItemType.Charm && (bool)item.resourcePrefab)
		{
			Charm_Basic charm = item.resourcePrefab.GetComponent<Charm_Basic>();
			if (!charm || charm.criteria == null)
			{
				return;
			}
			for (sbyte x = 0; x < cachedStoneTabletFrames.Length; x++)
			{
				for (sbyte y = 0; y < cachedStoneTabletFrames[0].Length; y++)
				{
					if (!(cachedStoneTabletFrames[x][y] == null) && playerAvatar.Inventory.PosToIdx(x, y) < playerAvatar.Inventory.CurrentInventoryStorage && charm.criteria.IsActivePosition(null, playerAvatar.Inventory, new ItemPosition(x, y)))
					{
						cachedStoneTabletFrames[x][y].SetActivePlaced(item.Icon, true);
					}
				}
			}
		}
	}

	public void HidePositionGuide()
	{
		foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
		{
			itemIconMergedData.stoneTabletFrame.SetActivePlaced(null, false);
		}
	}

	/// <summary>
	/// A rotation of -1 tells the full overload to use the icon's own rotation.
	/// </summary>
	public void OnItemSelected(UI_NewInventoryIcon icon)
	{
		OnItemSelected(icon, -1);
	}

	/// <summary>
	/// Hides a grid slot's red dot, clears all level frames and tablet marks, and then shows the
	/// tooltip and marks that fit the item type. Empty slots stop after the clearing.
	/// </summary>
	public void OnItemSelected(UI_NewInventoryIcon icon, int rotation)
	{
		if (icon.Y < 100)
		{
			cachedItemReddots[icon.X][icon.Y].SetActive(value: false);
		}
		foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
		{
			itemIconMergedData.inventoryLevelFrame.Close();
			itemIconMergedData.stoneTabletFrame.LVUpSetActive(false);
			itemIconMergedData.stoneTabletFrame.LVDownSetActive(false);
			itemIconMergedData.stoneTabletFrame.SetActivePlaced(null, false);
			itemIconMergedData.stoneTabletFrame.SetActiveCharm(false);
		}
		if (icon.Item == null)
		{
			return;
		}
		ItemEntity entity = icon.Item.Entity;
		if (entity.type == EItemType.Charm)
		{
			UIManager.Instance.GetElement<UI_CharmTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
			UIManager.Instance.GetElement<UI_CharmTooltip>().AttachToUITarget(TooltipsParent);
			if (!setEffectPanel.gameObject.activeSelf)
			{
				UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateCategorySet(false);
			}
			if (UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened)
			{
				// Sell price comes from the shop character's and buyer's Negotiation stats. The
				// sell guide replaces the enchant and throw guides while the shop is open.
				int itemSellPrice = ItemDatabase.GetItemSellPrice(entity, UIManager.Instance.GetElement<UI_ShopPanel>().ShopCharacter.GetCustomStat(ECustomStat.Negotiation), UIManager.Instance.GetElement<UI_ShopPanel>().BuyerCharacter.GetCustomStat(ECustomStat.Negotiation));
				string text = itemSellPrice.ToString();
				UIManager.Instance.GetElement<UI_CharmTooltip>().ShowPrice(text);
				UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateSellGuide();
			}
			else if (inventoryMode == EInventoryMode.Enchant)
			{
				UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateEnchantGuide();
			}
			else if (inventoryMode == EInventoryMode.None && !entity.cannotThrow && !UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened)
			{
				UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateThrowGuide();
			}
			// Each connected charm position inside the grid is marked with the sprite that comes
			// with it.
			Charm_Basic.CharmConnectionData[] connectedCharmPositions = icon.Item.Charm.GetConnectedCharmPositions();
			if (connectedCharmPositions != null && cachedStoneTabletFrames != null)
			{
				foreach (Charm_Basic.CharmConnectionData charmConnectionData in connectedCharmPositions)
				{
					Vector2Int position = charmConnectionData.position;
					if (position.x >= 0 && position.x < cachedStoneTabletFrames.Length && position.y >= 0 && position.y < cachedStoneTabletFrames[0].Length && !(cachedStoneTabletFrames[position.x][position.y] == null))
					{
						cachedStoneTabletFrames[position.x][position.y].SetActivePlaced(charmConnectionData.sprite, true);
					}
				}
			}
			bool ignoreCriteria = false;
			if (icon.Item.Charm.Inventory.ignoreCriteriaMatrix.TryGetValue(new ItemPosition(icon.Item.XIdx, icon.Item.YIdx), out var value) && value > 0)
			{
				ignoreCriteria = true;
			}
			// When a charm has criteria, is not set to ignore them, and is inactive where it
			// stands, every slot inside storage where it would be active is marked with its icon.
			if (!(icon.Item.Charm.criteria != null) || ignoreCriteria || icon.Item.Charm.criteria.IsActivePosition(icon.Item, playerAvatar.Inventory, new ItemPosition(icon.Item.XIdx, icon.Item.YIdx)) || cachedStoneTabletFrames == null)
			{
				return;
			}
			for (sbyte x = 0; x < cachedStoneTabletFrames.Length; x++)
			{
				for (sbyte y = 0; y < cachedStoneTabletFrames[0].Length; y++)
				{
					if (playerAvatar.Inventory.PosToIdx(x, y) < playerAvatar.Inventory.CurrentInventoryStorage && icon.Item.Charm.criteria.IsActivePosition(icon.Item, playerAvatar.Inventory, new ItemPosition(x, y)))
					{
						cachedStoneTabletFrames[x][y].SetActivePlaced(entity.Icon, true);
					}
				}
			}
		}
		else
		{
			if (entity.type == EItemType.StoneTablet)
			{
				// Effect and condition queries are parsed for this position and rotation, so a
				// tablet previewed while rotating shows the areas it would cover.
				int tabletRotation = ((rotation == -1) ? icon.rotation : rotation);
				List<StoneTablet.AdditionMetadata> effects = null;
				List<StoneTablet.AdditionMetadata> conditions = null;
				GameObject resourcePrefab = entity.resourcePrefab;
				if ((bool)resourcePrefab)
				{
					StoneTablet tablet = resourcePrefab.GetComponent<StoneTablet>();
					if ((bool)tablet)
					{
						effects = StoneTablet.ParseQuery(tablet.query, playerAvatar.Inventory.Width, playerAvatar.Inventory.Height, playerAvatar.Inventory.CurrentInventoryStorage, new ItemPosition(icon.X, icon.Y), tabletRotation, out var _);
						conditions = StoneTablet.ParseQuery(tablet.conditionQuery, playerAvatar.Inventory.Width, playerAvatar.Inventory.Height, playerAvatar.Inventory.CurrentInventoryStorage, new ItemPosition(icon.X, icon.Y), tabletRotation, out var _);
					}
				}
				UIManager.Instance.GetElement<UI_StoneTabletTooltip>().SetCustomRotation(tabletRotation);
				UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
				UIManager.Instance.GetElement<UI_StoneTabletTooltip>().AttachToUITarget(TooltipsParent);
				if (UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened)
				{
					int itemSellPrice2 = ItemDatabase.GetItemSellPrice(entity, UIManager.Instance.GetElement<UI_ShopPanel>().ShopCharacter.GetCustomStat(ECustomStat.Negotiation), UIManager.Instance.GetElement<UI_ShopPanel>().BuyerCharacter.GetCustomStat(ECustomStat.Negotiation));
					string text2 = itemSellPrice2.ToString();
					UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ShowPrice(text2);
					UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ActivateSellGuide();
				}
				else
				{
					if (inventoryMode == EInventoryMode.None && !entity.cannotThrow && !UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened)
					{
						UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ActivateThrowGuide();
					}
					if ((bool)icon.Item.StoneTablet && icon.Item.StoneTablet.isRotatable)
					{
						UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ActivateRotateGuide();
					}
				}
				if (playerAvatar.Inventory.tabletEngravingCount > 0)
				{
					UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ActivateEngravingGuide();
				}
				if (cachedStoneTabletFrames == null)
				{
					return;
				}
				// Only Placed conditions are marked with the tablet's icon.
				foreach (StoneTablet.AdditionMetadata item in conditions)
				{
					StoneTablet.AdditionCriteriaData additionCriteriaData = new StoneTablet.AdditionCriteriaData(item);
					if (additionCriteriaData.effectType == StoneTablet.CriteriaType.Placed)
					{
						cachedStoneTabletFrames[additionCriteriaData.position.x][additionCriteriaData.position.y].SetActivePlaced(entity.Icon, true);
					}
				}
				bool isApplied = true;
				if ((bool)icon.Item.StoneTablet)
				{
					isApplied = icon.Item.StoneTablet.IsApplied;
				}
				// Effects are shown only for an applied tablet, or when no tablet instance exists.
				// A value above 0 lights level-up, below 0 lights level-down, and 0 or an
				// unparsable value shows nothing.
				if (!isApplied)
				{
					return;
				}
				foreach (StoneTablet.AdditionMetadata effect in effects)
				{
					Vector2Int position = effect.position;
					if (position.x >= 0 && position.y >= 0 && position.x < cachedStoneTabletFrames.Length && position.y < cachedStoneTabletFrames[0].Length && !(cachedStoneTabletFrames[position.x][position.y] == null) && int.TryParse(effect.value, out var amount))
					{
						if (amount > 0)
						{
							cachedStoneTabletFrames[position.x][position.y].LVUpSetActive(true);
						}
						else if (amount < 0)
						{
							cachedStoneTabletFrames[position.x][position.y].LVDownSetActive(true);
						}
					}
				}
			}
			else if (inventoryMode == EInventoryMode.Identification && entity.type == EItemType.Identifiable)
			{
				UI_ItemTooltip itemTooltip = UIManager.Instance.GetElement<UI_ItemTooltip>();
				itemTooltip.ShowIdentifyCost();
				itemTooltip.Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
				itemTooltip.AttachToUITarget(TooltipsParent);
			}
			else
			{
				UIManager.Instance.GetElement<UI_ItemTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
				UIManager.Instance.GetElement<UI_ItemTooltip>().AttachToUITarget(TooltipsParent);
				if (UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened)
				{
					int itemSellPrice3 = ItemDatabase.GetItemSellPrice(entity, UIManager.Instance.GetElement<UI_ShopPanel>().ShopCharacter.GetCustomStat(ECustomStat.Negotiation), UIManager.Instance.GetElement<UI_ShopPanel>().BuyerCharacter.GetCustomStat(ECustomStat.Negotiation));
					string text3 = itemSellPrice3.ToString();
					UIManager.Instance.GetElement<UI_ItemTooltip>().ShowPrice(text3);
					UIManager.Instance.GetElement<UI_ItemTooltip>().ActivateSellGuide();
				}
				else if (inventoryMode == EInventoryMode.None && !entity.cannotThrow && !UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened)
				{
					UIManager.Instance.GetElement<UI_ItemTooltip>().ActivateThrowGuide();
				}
			}
		}
	}

	/// <summary>
	/// Clears flashes on every icon and every tablet frame mark, regardless of which icon lost
	/// selection.
	/// </summary>
	private void OnItemDeselected(UI_NewInventoryIcon icon)
	{
		foreach (UI_NewInventoryIcon itemIcon in itemIcons)
		{
			itemIcon.ClearFlash();
		}
		foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
		{
			itemIconMergedData.stoneTabletFrame.LVUpSetActive(false);
			itemIconMergedData.stoneTabletFrame.LVDownSetActive(false);
			itemIconMergedData.stoneTabletFrame.SetActivePlaced(null, false);
			itemIconMergedData.stoneTabletFrame.SetActiveCharm(false);
		}
	}

	/// <summary>
	/// Without a mouse-picked item, the drop goes to the drop zone and the OnDrop event. An item
	/// from another inventory only raises OnDrop and returns. An item from this inventory is
	/// swapped into the slot. Clearing and setting the selection makes the slot newly selected, and
	/// the picker is emptied.
	/// </summary>
	private void HandleDrop(UI_NewInventoryIcon icon, PointerEventData eventData)
	{
		UI_NewItemPicker itemPicker = UIManager.Instance.GetElement<UI_NewItemPicker>();
		if (!itemPicker.CurrentPickedUp)
		{
			if ((bool)itemDropZone)
			{
				itemDropZone.HandleDrop(icon, eventData);
			}
			this.OnDrop?.Invoke(icon, eventData);
		}
		else
		{
			if (itemPicker.CurrentPickedUp.Inventory != playerAvatar.Inventory)
			{
				this.OnDrop?.Invoke(icon, eventData);
				return;
			}
			if ((bool)EventSystem.current)
			{
				EventSystem.current.SetSelectedGameObject(null);
				EventSystem.current.SetSelectedGameObject(icon.gameObject);
				icon.Showing = false;
				Debug.Log("Icon Swapped (Drag and Drop)");
			}
			playerAvatar.Inventory.Swap(icon.X, icon.Y, itemPicker.CurrentPickedUp.X, itemPicker.CurrentPickedUp.Y);
			UIManager.Instance.GetElement<UI_NewItemPicker>().PickItemIcon(null, true);
		}
		OnItemSelected(icon);
	}

	private void HandleCustomStatChanged(SyncIDictionary<string, int>.Operation op, string key, int item)
	{
		// The belt image shows while the BeltUi custom stat is above 0, checked again on any
		// custom stat change.
		beltImage.gameObject.SetActive(playerAvatar.GetCustomStat("BeltUi") > 0);
	}

	/// <summary>
	/// Only a successful identification is shown. The cursor takes the item's icon at native size
	/// over its slot. Sub-cursors are cleared, filled for each sub icon the charm reports, and
	/// sized to their preferred size, and the effect plays at the slot.
	/// </summary>
	private void HandleItemIdentified(EItemIdentificationResult result, Vector2Int origin, NewItemOwnInstance identified)
	{
		if (result != EItemIdentificationResult.Success)
		{
			return;
		}
		UI_NewInventoryIcon icon = cachedItemIcons[identified.XIdx][identified.YIdx];
		identifiedCursorGroup.alpha = 1f;
		identifiedCursorTimer.SetTimer(0f);
		identifiedCursor.sprite = icon.Item.Entity.Icon;
		identifiedCursor.SetNativeSize();
		identifiedCursor.transform.position = icon.transform.position;
		foreach (Image subCursor in identifiedSubCursors)
		{
			subCursor.sprite = null;
		}
		for (int j = 0; j < identified.Charm.GetSubIconCount(); j++)
		{
			identifiedSubCursors[j].sprite = identified.Charm.GetSubIconImage(identified.Position, identified.Charm, j);
			identifiedSubCursors[j].rectTransform.anchoredPosition = identified.Charm.GetSubIconImageOffset(j);
		}
		foreach (Image subCursor in identifiedSubCursors)
		{
			subCursor.rectTransform.sizeDelta = new Vector2(subCursor.preferredWidth, subCursor.preferredHeight);
		}
		identifyFx.Activate();
		identifyFx.transform.position = icon.transform.position;
	}

	/// <summary>
	/// Destroys old elements after unhooking them, then creates one per applied combo effect. An
	/// element whose Initialize throws is logged but still listed. The final order matches Update's
	/// sort, highest comboCount first.
	/// </summary>
	private void RebuildSetEffectElements()
	{
		foreach (KeyValuePair<string, UI_SetEffectElement> setEffectElement in setEffectElements)
		{
			if (!(setEffectElement.Value == null))
			{
				setEffectElement.Value.OnSelected = null;
				setEffectElement.Value.OnDeselected = null;
				UnityEngine.Object.Destroy(setEffectElement.Value.gameObject);
			}
		}
		setEffectElements.Clear();
		foreach (KeyValuePair<string, ComboEffectBase> lastAppliedComboEffect in playerAvatar.Inventory.lastAppliedComboEffects)
		{
			ComboEffectBase comboEffect = lastAppliedComboEffect.Value;
			UI_SetEffectElement setEffectElement = UnityEngine.Object.Instantiate(setEffectElementPrefab, setEffectZone);
			try
			{
				setEffectElement.Initialize(lastAppliedComboEffect.Key, playerAvatar, comboEffect, tooltipsParent, comboEffect.comboCount);
			}
			catch (Exception)
			{
				Debug.LogError("Failed to initialize set effect element");
			}
			setEffectElement.OnSelected += OnSetEffectElementSelected;
			setEffectElement.OnDeselected += OnSetEffectElementDeselected;
			setEffectElements.Add(lastAppliedComboEffect.Key, setEffectElement);
		}
		List<UI_SetEffectElement> list = setEffectElements.Values.ToList();
		list.Sort((UI_SetEffectElement a, UI_SetEffectElement b) => a.comboCount - b.comboCount);
		foreach (UI_SetEffectElement item in list)
		{
			item.transform.SetAsFirstSibling();
		}
	}

	/// <summary>
	/// Shows the category frame on every icon whose entity belongs to the element's category;
	/// deselecting hides them again.
	/// </summary>
	private void OnSetEffectElementSelected(UI_SetEffectElement element)
	{
		if ((bool)element)
		{
			foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
			{
				if ((bool)itemIconMergedData && (bool)itemIconMergedData.icon)
				{
					NewItemOwnInstance item = itemIconMergedData.icon.Item;
					if (item != null && !(item.Entity == null) && item.Entity.categories.Contains(element.CategoryName) && (bool)itemIconMergedData.categoryFrame)
					{
						itemIconMergedData.categoryFrame.SetActive(value: true);
					}
				}
			}
		}
	}

	private void OnSetEffectElementDeselected(UI_SetEffectElement element)
	{
		if ((bool)element)
		{
			foreach (UI_InventoryIconMergedData itemIconMergedData in itemIconMergedDatas)
			{
				if ((bool)itemIconMergedData && (bool)itemIconMergedData.icon)
				{
					NewItemOwnInstance item = itemIconMergedData.icon.Item;
					if (item != null && !(item.Entity == null) && item.Entity.categories.Contains(element.CategoryName) && (bool)itemIconMergedData.categoryFrame)
					{
						itemIconMergedData.categoryFrame.SetActive(value: false);
					}
				}
			}
		}
	}

	private void HandleLastAppliedComboEffectsChanged(SyncIDictionary<string, ComboEffectBase>.Operation op, string key, ComboEffectBase item)
	{
		// Only flags the rebuild, so Update rebuilds once per frame however many entries changed.
		requestRebuildSetEffectElements = true;
	}

	private void HandleSetEffectChanged(SyncIDictionary<string, int>.Operation op, string key, int item)
	{
		requestRebuildSetEffectElements = true;
	}

	/// <summary>
	/// Marks the enchanted unique pair with a green flash and the highlight animation at its slot,
	/// and plays the enchant sound.
	/// </summary>
	private void HandleUniquePairEnchanted(ItemPosition pos)
	{
		UI_NewInventoryIcon icon = cachedItemIcons[pos.x][pos.y];
		icon.CreateFlash(new Color32(0, byte.MaxValue, 0, byte.MaxValue));
		uniquePairHighlightAnimator.transform.position = icon.transform.position;
		uniquePairHighlightAnimator.gameObject.SetActive(value: true);
		uniquePairHighlightAnimator.ResetAnimation();
		itemEnchantSoundEvent.Play();
	}

	public void HighlightUniquePair(int instanceID)
	{
		// Shows the highlight over the item with this instance id; an unknown id leaves the
		// highlight as it was.
		NewItemOwnInstance itemInstance = playerAvatar.Inventory.FindItemByInstanceID(instanceID);
		if (itemInstance == null)
		{
			return;
		}
		UI_NewInventoryIcon icon = cachedItemIcons[itemInstance.XIdx][itemInstance.YIdx];
		uniquePairHighlightIcon.gameObject.SetActive(value: true);
		uniquePairHighlightIcon.transform.position = icon.transform.position;
	}

	public void UnhighlightUniquePair()
	{
		uniquePairHighlightIcon.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Refreshes the charm's slot when it is selected: clearing and re-setting the selected object
	/// fires the select handlers again, so the tooltip is rebuilt. Unselected slots and slots
	/// outside the grid are left alone.
	/// </summary>
	private void HandleCharmLevelChanged(Charm_Basic charm, int level)
	{
		if (!charm)
		{
			Debug.LogError("Charm is null");
			return;
		}
		if (cachedItemIcons == null)
		{
			return;
		}
		Vector2Int position = new Vector2Int(charm.xIdx, charm.yIdx);
		if (position.x >= 0 && position.y >= 0 && position.x < cachedItemIcons.Length && position.y < cachedItemIcons[0].Length)
		{
			if (cachedItemIcons[position.x][position.y] == null)
			{
				return;
			}
			UI_NewInventoryIcon icon = cachedItemIcons[charm.xIdx][charm.yIdx];
			if (EventSystem.current.currentSelectedGameObject == icon.gameObject)
			{
				EventSystem.current.SetSelectedGameObject(null);
				EventSystem.current.SetSelectedGameObject(icon.gameObject);
			}
		}
	}

	/// <summary>
	/// charms callback: a charm placed or replaced on a slot refreshes that slot like a level change,
	/// so an open tooltip shows the new charm.
	/// </summary>
	private void HandleCharmChanged(SyncIDictionary<ItemPosition, Charm_Basic>.Operation op, ItemPosition position, Charm_Basic charm)
	{
		// Removals and null charms are ignored.
		if ((op == SyncIDictionary<ItemPosition, Charm_Basic>.Operation.OP_ADD || op == SyncIDictionary<ItemPosition, Charm_Basic>.Operation.OP_SET) && charm)
		{
			HandleCharmLevelChanged(charm, charm.DisplayedLevel);
		}
	}

	/// <summary>
	/// temporaryInventory callback: the discarded items are drawn again as draggable icons in
	/// draggableItemZone, each one back where it was left (tempPositions, by instance id).
	/// </summary>
	private void UpdaeTempInventoryUI(SyncList<ItemMetadata>.Operation op, int index, ItemMetadata oldItem, ItemMetadata newItem)
	{
		foreach (UI_DraggableTempItemIcon icon in discardedTempItemIcons)
		{
			if (icon)
			{
				// The position is saved before the icon is destroyed, so the new icon with the
				// same instance id can restore it.
				tempPositions[icon.InstanceID] = icon.transform.localPosition;
				Destroy(icon.gameObject);
			}
		}
		discardedTempItemIcons.Clear();

		foreach (ItemMetadata metadata in playerAvatar.Inventory.temporaryInventory)
		{
			UI_DraggableTempItemIcon icon = Instantiate(draggableItemIconPrefab, draggableItemZone);
			icon.Initialize(playerAvatar.Inventory, metadata);
			if (tempPositions.TryGetValue(metadata.instanceID, out Vector3 position))
			{
				icon.transform.localPosition = position;
			}
			discardedTempItemIcons.Add(icon);
		}
	}

	private void HandleCharmEffectRefreshed()
	{
	}

	/// <summary>
	/// Turning weapons off resets the weapon quick slot and shows a message only while this panel
	/// is open and the game is not over. Weapon icons follow the toggle, and the slot markers are
	/// redrawn.
	/// </summary>
	public void OnShowWeaponToggle(bool isOn)
	{
		if (!isOn)
		{
			Debug.Log("Reset weapon binding");
			if (!UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened && IsOpened)
			{
				UIManager.Instance.GetElement<UI_SystemMessage>().Open(weaponOverrideDisableMessage.ToString(), 3f);
			}
			integratedActionController.ResetQuickSlotWeapon();
		}
		foreach (UI_PlayerSkillIcon weaponIcon in weaponIcons)
		{
			weaponIcon.gameObject.SetActive(isOn);
		}
		UpdateCastQuickSlot();
	}

	public void BindQuickSkill(int idx, bool isMouseClick)
	{
		BindQuickSkill(idx, EventSystem.current.currentSelectedGameObject, isMouseClick);
	}

	/// <summary>
	/// Slots 100, 101 and 102 are refused while the weapon toggle is off. A skill icon binds its
	/// magic first, then its active, then its weapon button. An inventory icon binds its charm as
	/// magic or active, but only for non-mouse input.
	/// </summary>
	public void BindQuickSkill(int idx, GameObject obj, bool isMouseClick)
	{
		if (obj != null)
		{
			if (obj.TryGetComponent<UI_PlayerSkillIcon>(out var skillIcon))
			{
				if (idx == 100 || idx == 101 || idx == 102)
				{
					if (!showWeaponToggle.isOn)
					{
						Debug.Log("Weapon binding disabled");
						return;
					}
				}
				if ((bool)skillIcon.Magic)
				{
					integratedActionController.SetQuickSlot(idx, skillIcon.Magic);
				}
				else if (skillIcon.Active != null)
				{
					integratedActionController.SetQuickSlot(idx, skillIcon.Active);
				}
				else if (skillIcon.weaponButton != -1)
				{
					if (!showWeaponToggle.isOn)
					{
						Debug.Log("Weapon binding disabled");
					}
					else
					{
						integratedActionController.SetQuickSlotWeapon(idx, skillIcon.weaponButton);
					}
				}
			}
			else
			{
				if (!obj.TryGetComponent<UI_NewInventoryIcon>(out var inventoryIcon) || isMouseClick)
				{
					return;
				}
				if (idx == 100 || idx == 101 || idx == 102)
				{
					if (!showWeaponToggle.isOn)
					{
						Debug.Log("Weapon binding disabled");
						return;
					}
				}
				NewItemOwnInstance item = inventoryIcon.Item;
				if (item != null && (bool)item.Charm)
				{
					if (item.Charm is Charm_Magic magic)
					{
						integratedActionController.SetQuickSlot(idx, magic);
					}
					else if (item.Charm is IActiveCasting active)
					{
						integratedActionController.SetQuickSlot(idx, active);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reuses each existing icon that matches a magic or active and creates the rest, so skillIcons
	/// lists magics first and then actives. Leftover icons are destroyed. The quick slot images
	/// were released beforehand, because UpdateCastQuickSlot hands them skill icon transforms.
	/// Weapon icons reappear only with the toggle on.
	/// </summary>
	private void UpdateTotalAction()
	{
		foreach (UI_SkillQuickSlotNumberImage quickSlotImage in castQuickSlotImages)
		{
			quickSlotImage.gameObject.SetActive(value: false);
			quickSlotImage.SetParent(null);
		}
		foreach (UI_SkillQuickSlotNumberImage weaponQuickSlotImage in castQuickSlotImagesWeapon)
		{
			weaponQuickSlotImage.gameObject.SetActive(value: false);
			weaponQuickSlotImage.SetParent(null);
		}
		foreach (UI_PlayerSkillIcon weaponIcon in weaponIcons)
		{
			weaponIcon.gameObject.SetActive(value: false);
		}
		List<UI_PlayerSkillIcon> unusedIcons = new List<UI_PlayerSkillIcon>(skillIcons);
		skillIcons.Clear();
		foreach (Charm_Magic totalMagic in integratedActionController.totalMagics)
		{
			Charm_Magic charm = totalMagic;
			UI_PlayerSkillIcon existingMagicIcon = unusedIcons.FirstOrDefault((UI_PlayerSkillIcon icon) => icon.IsSameMagic(charm));
			if (existingMagicIcon != null)
			{
				unusedIcons.Remove(existingMagicIcon);
				skillIcons.Add(existingMagicIcon);
				continue;
			}
			UI_PlayerSkillIcon newMagicIcon = UnityEngine.Object.Instantiate(skillIconPrefab, skillIconZone);
			newMagicIcon.OnSelected += OnSkillSelected;
			newMagicIcon.SetMagicInfo(charm);
			skillIcons.Add(newMagicIcon);
		}
		foreach (IActiveCasting totalActive in integratedActionController.totalActives)
		{
			IActiveCasting active = totalActive;
			UI_PlayerSkillIcon existingActiveIcon = unusedIcons.FirstOrDefault((UI_PlayerSkillIcon icon) => icon.IsSameActive(active));
			if (existingActiveIcon != null)
			{
				unusedIcons.Remove(existingActiveIcon);
				skillIcons.Add(existingActiveIcon);
				continue;
			}
			UI_PlayerSkillIcon newActiveIcon = UnityEngine.Object.Instantiate(skillIconPrefab, skillIconZone);
			newActiveIcon.OnSelected += OnSkillSelected;
			newActiveIcon.SetActiveInfo(active);
			skillIcons.Add(newActiveIcon);
		}
		foreach (UI_PlayerSkillIcon item in unusedIcons)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		if (showWeaponToggle.isOn)
		{
			foreach (UI_PlayerSkillIcon weaponIcon in weaponIcons)
			{
				weaponIcon.gameObject.SetActive(value: true);
			}
		}
		UpdateCastQuickSlot();
	}

	/// <summary>
	/// Magic and charm actives open the charm tooltip. A combo effect opens the synergy tooltip,
	/// built from its category and combo count, and errors are logged. Any other active opens the
	/// skill tooltip.
	/// </summary>
	public void OnSkillSelected(UI_PlayerSkillIcon icon)
	{
		if ((bool)icon.Magic)
		{
			Charm_Magic magic = icon.Magic;
			UIManager.Instance.GetElement<UI_CharmTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, magic.Item);
			UIManager.Instance.GetElement<UI_CharmTooltip>().AttachToUITarget(TooltipsParent);
		}
		else if (icon.Active != null)
		{
			IActiveCasting active = icon.Active;
			if (active is Charm_Active charm_Active)
			{
				UIManager.Instance.GetElement<UI_CharmTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, charm_Active.Item);
				UIManager.Instance.GetElement<UI_CharmTooltip>().AttachToUITarget(TooltipsParent);
			}
			else if (active is ComboEffectBase comboEffectBase)
			{
				try
				{
					ItemCategoryEntity itemCategory = ItemDatabase.FindItemCategory(comboEffectBase.categoryName);
					SynergyTooltipData synergyTooltipData = new SynergyTooltipData
					{
						itemCategory = itemCategory,
						comboCount = comboEffectBase.comboCount
					};
					UIManager.Instance.GetElement<UI_SynergyTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, synergyTooltipData);
					UIManager.Instance.GetElement<UI_SynergyTooltip>().AttachToUITarget(TooltipsParent);
				}
				catch (Exception ex)
				{
					Debug.LogError("Error showing synergy tooltip: " + ex);
				}
			}
			else
			{
				ActiveSkillTooltipInstance activeSkillTooltip = new ActiveSkillTooltipInstance(active);
				UIManager.Instance.GetElement<UI_SkillTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, activeSkillTooltip);
				UIManager.Instance.GetElement<UI_SkillTooltip>().AttachToUITarget(TooltipsParent);
			}
		}
	}

	private void HandleComboEffectMessageReceived(string categoryName, int combo)
	{
		// The combo count is not kept; Update only needs the category to replay animations.
		requestComboEffectChanged.Enqueue(categoryName);
	}

	/// <summary>
	/// Every marker is hidden and released first. For each icon, the first quick slot matching its
	/// magic, active or weapon button takes marker j: if quickSlots[2].magic is the icon's magic,
	/// marker 2 goes on that icon. An icon bound to two slots shows only the first. Markers left
	/// unused are cleared.
	/// </summary>
	private void UpdateCastQuickSlot(bool empty = false)
	{
		List<UI_SkillQuickSlotNumberImage> unusedImages = new List<UI_SkillQuickSlotNumberImage>(castQuickSlotImages);
		List<UI_SkillQuickSlotNumberImage> unusedWeaponImages = new List<UI_SkillQuickSlotNumberImage>(castQuickSlotImagesWeapon);
		foreach (UI_SkillQuickSlotNumberImage quickSlotImage in castQuickSlotImages)
		{
			quickSlotImage.gameObject.SetActive(value: false);
			quickSlotImage.SetParent(null);
		}
		foreach (UI_SkillQuickSlotNumberImage weaponQuickSlotImage in castQuickSlotImagesWeapon)
		{
			weaponQuickSlotImage.gameObject.SetActive(value: false);
			weaponQuickSlotImage.SetParent(null);
		}
		foreach (UI_PlayerSkillIcon skillIcon in skillIcons)
		{
			for (int j = 0; j < integratedActionController.quickSlots.Length; j++)
			{
				if ((bool)skillIcon.Magic && skillIcon.Magic == integratedActionController.quickSlots[j].magic)
				{
					castQuickSlotImages[j].gameObject.SetActive(value: true);
					castQuickSlotImages[j].SetParent(skillIcon.transform);
					castQuickSlotImages[j].Ping(skillIcon.Magic);
					unusedImages.Remove(castQuickSlotImages[j]);
					break;
				}
				if (skillIcon.Active != null && skillIcon.Active == integratedActionController.quickSlots[j].active)
				{
					castQuickSlotImages[j].gameObject.SetActive(value: true);
					castQuickSlotImages[j].SetParent(skillIcon.transform);
					castQuickSlotImages[j].Ping(null, skillIcon.Active);
					unusedImages.Remove(castQuickSlotImages[j]);
					break;
				}
				if (skillIcon.weaponButton != -1 && skillIcon.weaponButton == integratedActionController.quickSlots[j].weaponButton)
				{
					castQuickSlotImages[j].gameObject.SetActive(value: true);
					castQuickSlotImages[j].SetParent(skillIcon.transform);
					castQuickSlotImages[j].Ping(null, null, skillIcon.weaponButton);
					unusedImages.Remove(castQuickSlotImages[j]);
					break;
				}
			}
			for (int j = 0; j < integratedActionController.quickSlotsWeapon.Length; j++)
			{
				if ((bool)skillIcon.Magic && skillIcon.Magic == integratedActionController.quickSlotsWeapon[j].magic)
				{
					castQuickSlotImagesWeapon[j].gameObject.SetActive(value: true);
					castQuickSlotImagesWeapon[j].SetParent(skillIcon.transform);
					castQuickSlotImagesWeapon[j].Ping(skillIcon.Magic);
					unusedWeaponImages.Remove(castQuickSlotImagesWeapon[j]);
					break;
				}
				if (skillIcon.Active != null && skillIcon.Active == integratedActionController.quickSlotsWeapon[j].active)
				{
					castQuickSlotImagesWeapon[j].gameObject.SetActive(value: true);
					castQuickSlotImagesWeapon[j].SetParent(skillIcon.transform);
					castQuickSlotImagesWeapon[j].Ping(null, skillIcon.Active);
					unusedWeaponImages.Remove(castQuickSlotImagesWeapon[j]);
					break;
				}
				if (skillIcon.weaponButton != -1 && skillIcon.weaponButton == integratedActionController.quickSlotsWeapon[j].weaponButton)
				{
					castQuickSlotImagesWeapon[j].gameObject.SetActive(value: true);
					castQuickSlotImagesWeapon[j].SetParent(skillIcon.transform);
					castQuickSlotImagesWeapon[j].Ping(null, null, skillIcon.weaponButton);
					unusedWeaponImages.Remove(castQuickSlotImagesWeapon[j]);
					break;
				}
			}
		}
		// Weapon icons get markers only while the toggle shows them.
		if (showWeaponToggle.isOn)
		{
			foreach (UI_PlayerSkillIcon weaponIcon in weaponIcons)
			{
				for (int k = 0; k < integratedActionController.quickSlots.Length; k++)
				{
					if ((bool)weaponIcon.Magic && weaponIcon.Magic == integratedActionController.quickSlots[k].magic)
					{
						castQuickSlotImages[k].gameObject.SetActive(value: true);
						castQuickSlotImages[k].SetParent(weaponIcon.transform);
						castQuickSlotImages[k].Ping(weaponIcon.Magic);
						unusedImages.Remove(castQuickSlotImages[k]);
						break;
					}
					if (weaponIcon.Active != null && weaponIcon.Active == integratedActionController.quickSlots[k].active)
					{
						castQuickSlotImages[k].gameObject.SetActive(value: true);
						castQuickSlotImages[k].SetParent(weaponIcon.transform);
						castQuickSlotImages[k].Ping(null, weaponIcon.Active);
						unusedImages.Remove(castQuickSlotImages[k]);
						break;
					}
					if (weaponIcon.weaponButton != -1 && weaponIcon.weaponButton == integratedActionController.quickSlots[k].weaponButton)
					{
						castQuickSlotImages[k].gameObject.SetActive(value: true);
						castQuickSlotImages[k].SetParent(weaponIcon.transform);
						castQuickSlotImages[k].Ping(null, null, weaponIcon.weaponButton);
						unusedImages.Remove(castQuickSlotImages[k]);
						break;
					}
				}
				for (int k = 0; k < integratedActionController.quickSlotsWeapon.Length; k++)
				{
					if ((bool)weaponIcon.Magic && weaponIcon.Magic == integratedActionController.quickSlotsWeapon[k].magic)
					{
						castQuickSlotImagesWeapon[k].gameObject.SetActive(value: true);
						castQuickSlotImagesWeapon[k].SetParent(weaponIcon.transform);
						castQuickSlotImagesWeapon[k].Ping(weaponIcon.Magic);
						unusedWeaponImages.Remove(castQuickSlotImagesWeapon[k]);
						break;
					}
					if (weaponIcon.Active != null && weaponIcon.Active == integratedActionController.quickSlotsWeapon[k].active)
					{
						castQuickSlotImagesWeapon[k].gameObject.SetActive(value: true);
						castQuickSlotImagesWeapon[k].SetParent(weaponIcon.transform);
						castQuickSlotImagesWeapon[k].Ping(null, weaponIcon.Active);
						unusedWeaponImages.Remove(castQuickSlotImagesWeapon[k]);
						break;
					}
					if (weaponIcon.weaponButton != -1 && weaponIcon.weaponButton == integratedActionController.quickSlotsWeapon[k].weaponButton)
					{
						castQuickSlotImagesWeapon[k].gameObject.SetActive(value: true);
						castQuickSlotImagesWeapon[k].SetParent(weaponIcon.transform);
						castQuickSlotImagesWeapon[k].Ping(null, null, weaponIcon.weaponButton);
						unusedWeaponImages.Remove(castQuickSlotImagesWeapon[k]);
						break;
					}
				}
			}
		}
		foreach (UI_SkillQuickSlotNumberImage item in unusedImages)
		{
			item.Clear();
		}
		foreach (UI_SkillQuickSlotNumberImage item2 in unusedWeaponImages)
		{
			item2.Clear();
		}
	}

	/// <summary>
	/// Finds the grid icon holding this tablet, plays the rotate sound, and redraws its selection
	/// with the new rotation so the tooltip and frames match. Only the first match is handled.
	/// </summary>
	private void HandleTabletRotated(StoneTablet tablet, int rotation)
	{
		if (!tablet)
		{
			return;
		}
		foreach (UI_NewInventoryIcon itemIcon in itemIcons)
		{
			if (!itemIcon)
			{
				continue;
			}
			NewItemOwnInstance item = itemIcon.Item;
			if (item != null && item.Entity.type == EItemType.StoneTablet && (bool)item.StoneTablet && item.StoneTablet == tablet)
			{
				if ((bool)tabletStoneRotateSoundEvent)
				{
					tabletStoneRotateSoundEvent.Play();
				}
				OnItemSelected(itemIcon, rotation);
				break;
			}
		}
	}
}
