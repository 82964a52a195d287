/// <summary>
/// Hosts the four journal pages (items, weapons, miracles, lore) and switches between them by tab
/// index 0 to 3. Connect takes the PlayerSpawner from the player object and initializes each
/// assigned page; Disconnect cleans each up and drops the spawner. Opening the panel or SelectTab
/// selects the tab, takes its default selection, then activates only the matching page and
/// refreshes it; the miracle refresh runs after and can replace that default with its first icon.
/// On close, a set isChanged flag is cleared and a save runs only when the player avatar exists and
/// its isInDungeon is 0.
/// </summary>
public class UI_JournalPanel : UIBase, IUIPlayerSettable
{
	public UI_Tab tab;
	public UnityEngine.InputSystem.InputActionAsset actions;

	[UnityEngine.Header("Content Panels")]
	public UI_JournalContent_Item itemJournalContent;
	public UI_JournalContent_Weapon weaponJournalContent;
	public UI_JournalContent_Miracle miracleJournalContent;
	public UI_JournalContent_Lore loreJournalContent;

	private PlayerSpawner playerSpawner;
	[UnityEngine.HideInInspector] public bool isChanged;

	public void Connect(UnityEngine.GameObject playerObject)
	{
		playerSpawner = playerObject.GetComponent<PlayerSpawner>();

		if (itemJournalContent != null)
		{
			itemJournalContent.Initialize(playerSpawner, this);
		}

		if (weaponJournalContent != null)
		{
			weaponJournalContent.Initialize(this);
		}
		
		if (miracleJournalContent != null)
		{
			miracleJournalContent.Initialize(this);
		}
		
		if (loreJournalContent != null)
		{
			loreJournalContent.Initialize(playerSpawner, this);
		}
	}

	public void Disconnect()
	{
		if (itemJournalContent != null)
		{
			itemJournalContent.Cleanup();
		}
		
		if (weaponJournalContent != null)
		{
			weaponJournalContent.Cleanup();
		}
		
		if (miracleJournalContent != null)
		{
			miracleJournalContent.Cleanup();
		}
		
		if (loreJournalContent != null)
		{
			loreJournalContent.Cleanup();
		}

		playerSpawner = null;
	}

	public override void OnOpened()
	{
		base.OnOpened();
		tab.SelectTab(0, out var defaultSelection);
		defaultSelectable = defaultSelection;
		RefreshActivePanel(0);
	}

	public override void OnClosed()
	{
		base.OnClosed();

		if (isChanged)
		{
			isChanged = false;
			if (playerSpawner && playerSpawner.PlayerAvatar && playerSpawner.PlayerAvatar.isInDungeon == 0)
			{
				SaveManager.Save(true);
			}
		}
	}

	public void SelectTab(int i)
	{
		tab.SelectTab(i, out var defaultSelection);
		defaultSelectable = defaultSelection;
		RefreshActivePanel(i);
	}

	private void RefreshActivePanel(int tabIndex)
	{
		if (itemJournalContent != null)
		{
			itemJournalContent.gameObject.SetActive(tabIndex == 0);
			if (tabIndex == 0) 
			{
				itemJournalContent.RefreshItems(EItemCategory.Charm);
				itemJournalContent.UpdateButtonTexts();
			}
		}
		
		if (weaponJournalContent != null)
		{
			weaponJournalContent.gameObject.SetActive(tabIndex == 1);
			if (tabIndex == 1) weaponJournalContent.RefreshWeapons();
		}
		
		if (miracleJournalContent != null)
		{
			miracleJournalContent.gameObject.SetActive(tabIndex == 2);
			if (tabIndex == 2)
			{
				miracleJournalContent.RefreshMiracles();
			}
		}
		
		if (loreJournalContent != null)
		{
			loreJournalContent.gameObject.SetActive(tabIndex == 3);
			if (tabIndex == 3) loreJournalContent.RefreshLore();
		}
	}
}
