/*
 * Drives the HUD menu buttons that open and close the character, stats and passive panels for the
 * connected player. Connect caches the player's avatar and subscribes to inventory and character
 * panel events that show or hide the new-item red dot. While the "RebuildHomeClear" switch is off,
 * Connect also hides the passive button and listens for quest clears so the switch can be
 * re-checked later. Disconnect removes those subscriptions, and the open methods return early
 * until Connect has set the avatar. Update blocks raycasts and interaction on the whole canvas
 * group during battle, and the open methods also refuse to run while a screen fade is in progress.
 */
using UnityEngine;

public class UI_HUDMenu : UIBase, IUIPlayerSettable
{
	#region Fields

	public CanvasGroup canvasGroup;

	[Header("Messages")]
	public LocalizedString cannotOpenInBattleState = "";

	//----- references -----
	UnitAvatar avatar = null;
	/// <summary>
	/// Assigned only when the passive button starts hidden, so Disconnect unsubscribes from quest
	/// clears only in that case.
	/// </summary>
	QuestController questController = null;

	/// <summary>
	/// Marker shown whenever an item is added, and hidden when the inventory is cleared or the
	/// character panel opens.
	/// </summary>
	public GameObject inventoryReddot;
	public UI_CharacterStatusPanel characterPanel = null;
	public UI_StatsPanel statsPanel = null;
	public UI_PassivePanel passivePanel = null;
	public UI_BratavexButton inventoryButton = null;
	public UI_BratavexButton statsButton = null;
	public UI_BratavexButton passiveButton = null;

	#endregion

	#region Method Base

	protected override void Awake()
	{
		base.Awake();

		//Disable submit input on the menu buttons
		if (inventoryButton)
			inventoryButton.allowSubmitInput = false;
		if (statsButton)
			statsButton.allowSubmitInput = false;
		if(passiveButton)
			passiveButton.allowSubmitInput = false;
	}

	#endregion

	#region Game Events

	/// <summary>
	/// Cache player-related data and callback stuff needed to setup this UI.
	/// </summary>
	public void Connect(GameObject playerObject)
	{
		// The player object must carry a UnitAvatar, because its Inventory is used on the next
		// lines.
		avatar = playerObject.GetComponent<UnitAvatar>();

		avatar.Inventory.OnItemAddedForClient += HandleItemAdded;
		avatar.Inventory.OnClear += HandleInventoryClear;

		if (characterPanel)
		{
			characterPanel.OnOpenUI += HandleOpenInventoryUI;
		}

		if (passiveButton != null)
		{
			// The passive button is visible only once the "RebuildHomeClear" destiny switch is
			// set.
			bool isActived = SwitchManager.GetDestinySwitch("RebuildHomeClear", false);
			passiveButton.gameObject.SetActive(isActived);

			//If passivePanel is locked
			if (!isActived)
			{
				// Quest clears are watched only while the button is hidden, so a later clear can
				// re-read the switch and reveal the button.
				questController = playerObject.GetComponent<QuestController>();
				if (questController)
				{
					questController.OnQuestCleared += OnQuestClear;
				}
			}
		}
	}

	/// <summary>
	/// Clear any player-related data and callback stuff as though nothing was ever setup with Connect in the first place.
	/// </summary>
	public void Disconnect()
	{
		avatar.Inventory.OnItemAddedForClient -= HandleItemAdded;
		avatar.Inventory.OnClear -= HandleInventoryClear;

		if (characterPanel)
		{
			characterPanel.OnOpenUI -= HandleOpenInventoryUI;
		}

		if (questController)
		{
			questController.OnQuestCleared -= OnQuestClear;
		}

		// Nulling the avatar makes Update and the open methods do nothing until the next Connect.
		avatar = null;
	}

	#endregion

	#region Monobehaviour Messages

	public void Update()
	{
		// Skips the frame when not connected or when no canvas group is assigned.
		if (!avatar || !canvasGroup)
			return;

		// Both flags follow the battle state every frame, so the HUD buttons cannot be clicked or
		// focused during battle and work again as soon as it ends.
		canvasGroup.blocksRaycasts = !avatar.IsInBattle;
		canvasGroup.interactable = !avatar.IsInBattle;
	}

	#endregion

	/// <summary>
	/// For open passive unlock from RebuildHomeClear
	/// </summary>
	private void OnQuestClear(IQuest quest)
	{
		// The switch is re-read after a 0.2 second delay rather than at once. Invoke looks the
		// method up by name, so renaming UpdatePassiveButton would silently break this call.
		Invoke("UpdatePassiveButton", 0.2f);
	}

	private void UpdatePassiveButton()
	{
		bool isActived = SwitchManager.GetDestinySwitch("RebuildHomeClear", false);
		// The quest subscription is kept, so every later quest clear reads the switch again until
		// Disconnect.
		passiveButton.gameObject.SetActive(isActived);
	}

	#region UI Core Events

	/// <summary>
	/// As soon as an item gets added, inform the player something new just got added.
	/// </summary>
	private void HandleItemAdded(NewItemOwnInstance item)
	{
		if (inventoryReddot)
		{
			inventoryReddot.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Hide the new item marker once the inventory gets cleared.
	/// </summary>
	private void HandleInventoryClear()
	{
		if (inventoryReddot)
		{
			inventoryReddot.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hide the new item marker once the inventory UI gets opened.
	/// </summary>
	private void HandleOpenInventoryUI()
	{
		if (inventoryReddot)
		{
			inventoryReddot.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Toggles the character panel. An open panel is always closed; a closed one opens only when no
	/// control stack is active, no fade is running and the player is not in battle.
	/// </summary>
	public void OpenInventoryUI()
	{
		if (!avatar) return;
		if (!ValidateScreenFader_UI()) return;

		if (!characterPanel.IsOpened)
		{
			// Opening is refused while any control stack is active; closing above is not affected.
			if (UIManager.Instance.CurrentControlStack != null)
				return;

			if (avatar.IsInBattle)
			{
				// In battle, a system message is shown for three seconds instead of opening the
				// panel.
				UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotOpenInBattleState.ToString(), 3f);
			}
			else if (UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened)
			{
				// When the reward panel is open, it is paired with combine false; the stats panel
				// below uses combine true. The order of these branches decides which pairing
				// applies when several panels are open.
				characterPanel.ControlCombine(UIManager.Instance.GetElement<UI_SephiriteRewardPanel>(), combine: false);
				characterPanel.Open();
			}
			else if (UIManager.Instance.GetElement<UI_StatsPanel>().IsOpened)
			{
				characterPanel.ControlCombine(UIManager.Instance.GetElement<UI_StatsPanel>(), combine: true);
				characterPanel.Open();
			}
			else if (UIManager.Instance.CurrentControlStack == null || UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_LevelUpPanel>()))
			{
				characterPanel.Open();
			}
			else if (UIManager.Instance.CurrentControlStack == null || UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_NewWorldMapPanel>()))
			{
				characterPanel.Open();
			}
			else if ((UIManager.Instance.CurrentControlStack == null || UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_GameOverLabel>()))
			&& UIManager.Instance.GetElement<UI_GameOverLabel>().IsReadyStatsPanel)
			{
				characterPanel.ControlCombine(UIManager.Instance.GetElement<UI_GameOverLabel>(), combine: false);
				characterPanel.Open();
			}
		}
		else
		{
			characterPanel.Close();
		}
	}

	/// <summary>
	/// Mirrors OpenInventoryUI for the stats panel, with the character status panel as its combined
	/// partner. Keeping the branch order of both methods in step keeps the pairing of the two
	/// panels symmetric.
	/// </summary>
	public void OpenStatsUI()
	{
		if (!avatar) return;
		if (!ValidateScreenFader_UI()) return;

		if (!statsPanel.IsOpened)
		{
			if (UIManager.Instance.CurrentControlStack != null)
				return;

			if (avatar.IsInBattle)
			{
				UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotOpenInBattleState.ToString(), 3f);
			}
			else if (UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened)
			{
				statsPanel.ControlCombine(UIManager.Instance.GetElement<UI_SephiriteRewardPanel>(), combine: false);
				statsPanel.Open();
			}
			else if (UIManager.Instance.GetElement<UI_CharacterStatusPanel>().IsOpened)
			{
				statsPanel.ControlCombine(UIManager.Instance.GetElement<UI_CharacterStatusPanel>(), combine: true);
				statsPanel.Open();
			}
			else if (UIManager.Instance.CurrentControlStack == null || UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_LevelUpPanel>()))
			{
				statsPanel.Open();
			}
			else if (UIManager.Instance.CurrentControlStack == null || UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_NewWorldMapPanel>()))
			{
				statsPanel.Open();
			}
			else if ((UIManager.Instance.CurrentControlStack == null || UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_GameOverLabel>()))
			&& UIManager.Instance.GetElement<UI_GameOverLabel>().IsReadyStatsPanel)
			{
				statsPanel.ControlCombine(UIManager.Instance.GetElement<UI_GameOverLabel>(), combine: false);
				statsPanel.Open();
			}

		}
		else
		{
			statsPanel.Close();
		}
	}

	/// <summary>
	/// The passive panel has no combined partners. It closes if open; otherwise it opens unless a
	/// control stack is active or the player is in battle.
	/// </summary>
	public void OpenPassiveUI()
	{
		if (!avatar) return;
		if (!ValidateScreenFader_UI()) return;

		if (passivePanel.IsOpened)
		{
			passivePanel.Close();
		}
		else
		{
			if (UIManager.Instance.CurrentControlStack != null)
				return;

			if (avatar.IsInBattle)
			{
				UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotOpenInBattleState.ToString(), 3f);
			}
			else
			{
				passivePanel.Open();
			}
		}
	}

	/// <summary>
	/// check if not playing sprite animation for changing stage about wait or chase
	/// </summary>
	private bool ValidateScreenFader_PlayerMove()
	{
		// Player movement is allowed when no fader exists, or when the fade is idle or finished
		// (None or FadeEnd).
		if (ScreenFader.Instance)
		{
			if (ScreenFader.Instance.FadingState == ScreenFader.EFadingState.None
				|| ScreenFader.Instance.FadingState == ScreenFader.EFadingState.FadeEnd)
				return true;
			else
				return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Stricter than the player-move check: only None passes, so the FadeEnd state still blocks
	/// menus. When no ScreenFader exists, the check passes.
	/// </summary>
	private bool ValidateScreenFader_UI()
	{
		if (ScreenFader.Instance)
		{
			if (ScreenFader.Instance.FadingState == ScreenFader.EFadingState.None)
				return true;
			else
				return false;
		}
		else
		{
			return true;
		}
	}

	#endregion
}
