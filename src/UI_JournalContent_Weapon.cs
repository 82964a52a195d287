/*
 * Builds the journal weapon page: base weapon icons gated by unlock switches, and for the selected
 * base weapon its tier 2 icons plus one cloned row of tier 3 icons per tier 2 icon. Right click on
 * any shown icon calls TryEquipWeaponFromJournal with its id. ClearWeapons resets every list and
 * selection field, so RefreshWeapons always redraws from scratch; the select button is moved
 * between icons, not recreated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_JournalContent_Weapon : MonoBehaviour
{
	[System.Serializable]
	public class BaseWeaponData
	{
		public WeaponEntity weaponEntity;
		/// <summary>
		/// Empty means the weapon is always shown; otherwise its destiny switch decides.
		/// </summary>
		public string unlockKey = "";
	}
	
	[HideInInspector] public UI_JournalPanel parentPanel;

	[Header("Base Weapon")]
	public List<BaseWeaponData> baseWeaponDatas = new List<BaseWeaponData>();

	[Header("Containers")]
	public Transform baseWeaponContainer;
	public Transform tier2WeaponContainer;
	public Transform tier3WrapperContainer;
	
	[Header("Prefabs")]
	public UI_WeaponIcon iconPrefab;
	[Space(10)]
	public Transform tier3WrapperOrigin;
	public GameObject baseWeaponSelectButton;
	public RectTransform tooltipAnchor;

	private List<UI_WeaponIcon> weaponIcons = new List<UI_WeaponIcon>();
	private List<UI_WeaponIcon> weaponTreeNodes = new List<UI_WeaponIcon>();
	/// <summary>
	/// -1 means no tree is shown; ShowWeaponTree ignores a request for the id already stored here.
	/// </summary>
	private int selectedWeaponId = -1;
	private UI_WeaponIcon lastClickedIcon;

	public void Initialize(UI_JournalPanel parentPanel)
	{
		this.parentPanel = parentPanel;

		// Parks the select button, hidden, until a weapon is chosen.
		if (baseWeaponSelectButton != null)
		{
			baseWeaponSelectButton.SetActive(false);
			baseWeaponSelectButton.transform.SetParent(baseWeaponContainer.transform, false);
		}

		RefreshWeapons();
	}

	public void Cleanup()
	{
		ClearWeapons();
	}
	
	public void RefreshWeapons()
	{
		ClearWeapons();

		List<WeaponEntity> instantiatedBaseWeapons = new List<WeaponEntity>();
		foreach (var data in baseWeaponDatas)
		{
			var icon = Instantiate(iconPrefab, baseWeaponContainer);
			
			bool isUnlocked = true;
			
			if (data.unlockKey != "")
			{
				isUnlocked = SwitchManager.GetDestinySwitch(data.unlockKey);
			}
			
			// A locked entry keeps its instantiated icon but gets no weapon and no handlers; it is
			// still tracked below so ClearWeapons destroys it.
			if (isUnlocked)
			{
				icon.SetWeapon(data.weaponEntity);
				icon.tooltipPosition = tooltipAnchor;

				Button btn = icon.GetComponent<Button>();
				if (btn == null) btn = icon.gameObject.AddComponent<Button>();

				// Read into a local so each closure keeps this entry's id as it is now.
				int currentId = data.weaponEntity.id;
				btn.onClick.AddListener(()=> {
					// Must be set before ShowWeaponTree, which reads it to place the select
					// button.
					lastClickedIcon = icon; 
					ShowWeaponTree(currentId);
				});
				
				// Right click needs an EventTrigger because Button's onClick only reacts to the
				// left button.
				EventTrigger trigger = icon.GetComponent<EventTrigger>();
				if (trigger == null) trigger = icon.gameObject.AddComponent<EventTrigger>();
				
				EventTrigger.Entry entry = new EventTrigger.Entry();
				entry.eventID = EventTriggerType.PointerClick;
				
				entry.callback.AddListener((BaseEventData data) => {
					var pointerData = data as PointerEventData;
					if (pointerData != null && pointerData.button == PointerEventData.InputButton.Right)
					{
						UI_DevCommandlinePanel.TryEquipWeaponFromJournal(currentId);
					}
				});
				trigger.triggers.Add(entry);
				
				instantiatedBaseWeapons.Add(data.weaponEntity);
			}
			
			weaponIcons.Add(icon);
		}

		// Shows the tree of the first unlocked base weapon without waiting for a click.
		if(instantiatedBaseWeapons.Count > 0) 
		{
			if (weaponIcons.Count > 0) lastClickedIcon = weaponIcons[0];
			ShowWeaponTree(instantiatedBaseWeapons[0].id);
		}
	}

	private void ShowWeaponTree(int weaponId)
	{
		// Clicking the selected weapon again does nothing; ClearWeapons resets the id to -1 so a
		// refresh redraws.
		if (selectedWeaponId == weaponId) return;
		
		ClearTreeNodes();
		// Stored before the lookup, so an id with no database entry still counts as selected and
		// leaves an empty tree.
		selectedWeaponId = weaponId;

		WeaponEntity selectedWeapon = WeaponDatabase.FindWeaponById(weaponId);
		if (selectedWeapon == null) return;

		if (baseWeaponSelectButton != null && lastClickedIcon != null)
		{
			baseWeaponSelectButton.transform.SetParent(lastClickedIcon.transform, false);
			baseWeaponSelectButton.transform.localPosition = Vector3.zero;
			baseWeaponSelectButton.SetActive(true);
		}

		DrawWeaponTree(selectedWeapon);
	}

	/// <summary>
	/// Clears old nodes itself, so it can redraw without ShowWeaponTree's duplicate check; disabled
	/// or null enhancements are skipped at both tiers. Example: two enabled tier 2 entries, the
	/// first with three tier 3 entries, give two tier 2 icons and two rows, the first holding three
	/// icons.
	/// </summary>
	public void DrawWeaponTree(WeaponEntity baseWeapon)
	{
		if (baseWeapon == null) return;

		ClearTreeNodes();

		var tier2Wrappers = WeaponDatabase.GetWeaponEnhancements(baseWeapon.id);
		
		if (tier2Wrappers != null)
		{
			foreach (var tier2Wrapper in tier2Wrappers)
			{
				if (tier2Wrapper.enabled == false) continue;
				if (tier2Wrapper.enhanced == null) continue;

				UI_WeaponIcon tier2Node = Instantiate(iconPrefab, tier2WeaponContainer);
				
				if (tier2Node != null)
				{
					tier2Node.SetWeapon(tier2Wrapper.enhanced);
					tier2Node.tooltipPosition = tooltipAnchor;
					
					weaponTreeNodes.Add(tier2Node);
					EventTrigger trigger = tier2Node.GetComponent<EventTrigger>();
					if (trigger == null) trigger = tier2Node.gameObject.AddComponent<EventTrigger>();
					
					EventTrigger.Entry entry = new EventTrigger.Entry();
					entry.eventID = EventTriggerType.PointerClick;
					int tier2WeaponId = tier2Wrapper.enhanced.id;
					
					entry.callback.AddListener((BaseEventData data) => {
						var pointerData = data as PointerEventData;
						if (pointerData != null && pointerData.button == PointerEventData.InputButton.Right)
						{
							UI_DevCommandlinePanel.TryEquipWeaponFromJournal(tier2WeaponId);
						}
					});
					trigger.triggers.Add(entry);

					// One row per drawn tier 2 icon, even when no tier 3 entry passes, so rows
					// line up with tier 2 icons; the clone is activated explicitly.
					Transform tier3Wrapper = Instantiate(tier3WrapperOrigin, tier3WrapperContainer);
					tier3Wrapper.gameObject.SetActive(true);
					
					var tier3Wrappers = WeaponDatabase.GetWeaponEnhancements(tier2Wrapper.enhanced.id);
					if (tier3Wrappers != null)
					{
						foreach (var tier3Data in tier3Wrappers)
						{
							if (tier3Data.enabled == false) continue;
							if (tier3Data.enhanced == null) continue;

							UI_WeaponIcon tier3Node = Instantiate(iconPrefab, tier3Wrapper.transform);
							if (tier3Node != null)
							{
								tier3Node.SetWeapon(tier3Data.enhanced);
								tier3Node.tooltipPosition = tooltipAnchor;
								
								weaponTreeNodes.Add(tier3Node);
								EventTrigger t3Trigger = tier3Node.GetComponent<EventTrigger>();
								if (t3Trigger == null) t3Trigger = tier3Node.gameObject.AddComponent<EventTrigger>();
								
								EventTrigger.Entry t3Entry = new EventTrigger.Entry();
								t3Entry.eventID = EventTriggerType.PointerClick;
								int tier3WeaponId = tier3Data.enhanced.id;
								
								t3Entry.callback.AddListener((BaseEventData data) => {
									var pointerData = data as PointerEventData;
									if (pointerData != null && pointerData.button == PointerEventData.InputButton.Right)
									{
										UI_DevCommandlinePanel.TryEquipWeaponFromJournal(tier3WeaponId);
									}
								});
								t3Trigger.triggers.Add(t3Entry);
							}
						}
					}
				}
			}
		}
		
		
	}

	private void ClearTreeNodes()
	{
		foreach (var node in weaponTreeNodes)
		{
			if (node != null && node.gameObject != null) Destroy(node.gameObject);
		}
		weaponTreeNodes.Clear();

		if (tier3WrapperContainer != null)
		{
			// Destroy is deferred to the end of the frame, so destroying children does not disturb
			// this enumeration.
			foreach (Transform child in tier3WrapperContainer) Destroy(child.gameObject);
		}
	}
	
	private void ClearWeapons()
	{
		// Moved out first because it may be parented to an icon destroyed below.
		if (baseWeaponSelectButton != null)
		{
			baseWeaponSelectButton.SetActive(false);
			baseWeaponSelectButton.transform.SetParent(baseWeaponContainer.transform, false);
		}

		foreach (var icon in weaponIcons) Destroy(icon.gameObject);
		weaponIcons.Clear();
		
		ClearTreeNodes();
		selectedWeaponId = -1;
		lastClickedIcon = null;
	}
}
