/*
 * Talent panel that builds one icon per passive the player may see, shows the points left, and
 * follows the player's synced passiveStats table. Connect must run before the panel opens, because
 * CreateUI reads playerAvatar's stats. Connect also subscribes HandleCallback, so later changes
 * update single icons and the point count without a rebuild. Closing outside a dungeon saves the
 * allocation through SavePassiveStat, and a tutorial box opens on first use under a save flag.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public partial class UI_PassivePanel : UIBase, IUIPlayerSettable
{
	public RectTransform contentsZone;

	/// <summary>
	/// Icons keyed by passive id. CreateUI rebuilds this table, and HandleCallback looks icons up
	/// by the id from the sync callback.
	/// </summary>
	public Dictionary<ulong, UI_PassiveElement> icons = new();

	public UI_PassiveElement prefab;
	public TextMeshProUGUI pointText;

	private PlayerAvatar playerAvatar;

	[Header("Tutorial")]
	public LocalizedString tutorialTitle = new LocalizedString("UI_PassivePanel_TalentTutorialTitle");

	[Header("Dimension Pocket Tutorial")]
	public LocalizedString dimensionPocketTutorialTitle = new LocalizedString("UI_PassivePanel_DimensionPocketTutorialTitle");
	public RectTransform tutorialImagePrefab;
	public RectTransform tutorialTextPrefab;

	public RectTransform[] dimensionPocketTutorialImagePrefab = new RectTransform[0];
	public RectTransform[] dimensionPocketTutorialTextPrefab = new RectTransform[0];

	[Header("System Message")]
	public LocalizedString dimensionPocketDisableWarningString = new LocalizedString("UI_PassivePanel_DimensionPocketDisableWarning");
	public LocalizedString cannotAddPointString = new LocalizedString("UI_PassivePanel_CannotAddPoint");

	public FMODUnity.StudioEventEmitter perkUnlockSound;

	public override void OnOpened()
	{
		base.OnOpened();

		// The flag defaults to true, so the tutorial shows until OpenTutorial sets it to false and
		// saves.
		if (SaveManager.Current.GetBool("TalentTutorial2", true))
		{
			StartCoroutine(OpenTutorial());
		}

		CreateUI();
	}

	public override void OnClosed()
	{
		base.OnClosed();

		// 던전 내에서는 스킬 포인트를 서버로 보내지 않는다.
		if (DungeonManager.Instance.dungeonEnvironment.TryGetValue("IsInDungeon", out int isInDungeon) && isInDungeon != 0)
		{
			return;
		}

		// With no connected avatar, nothing is saved.
		if (playerAvatar)
		{
			playerAvatar.SavePassiveStat();
		}
	}

	public void Connect(GameObject playerObject)
	{
		playerAvatar = playerObject.GetComponent<PlayerAvatar>();

		playerAvatar.passiveStats.Callback += HandleCallback;
		playerAvatar.OnPassivePerkActivatedClientside += PlayPassiveUnlockSound;
	}

	public void Disconnect()
	{
		// Must follow Connect, because playerAvatar is dereferenced here without a null check.
		playerAvatar.passiveStats.Callback -= HandleCallback;
		playerAvatar.OnPassivePerkActivatedClientside -= PlayPassiveUnlockSound;
		playerAvatar = null;
	}

	public void ResetPoints()
	{
		// 던전 내에서는 변경 불가
		if (!ScreenFader.Instance.IsTestMode && DungeonManager.Instance.dungeonEnvironment.TryGetValue("IsInDungeon", out int isInDungeon) && isInDungeon != 0)
		{
			// In test mode the dungeon check is skipped, so this message never blocks a reset
			// there.
			UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotAddPointString.ToString(), 3f, false);
			return;
		}

		// Only a server request is made here. The shown values change when the synced table
		// changes and HandleCallback runs.
		playerAvatar.CmdResetPassiveStat();
	}

	void CreateUI()
	{
		ClearUI();

		// A passive is listed when it is a default passive, when test mode is on, or when its
		// destiny switch Passive_{id}_Unlocked is set.
		foreach (PassiveEntity element in PassiveDatabase.GetAll())
		{
			// 가진 스킬만 표시
			if (element.isDefault || ScreenFader.Instance.IsTestMode || SwitchManager.GetDestinySwitch($"Passive_{element.id}_Unlocked", false))
			{
				UI_PassiveElement icon = Instantiate(prefab, contentsZone);
				icon.Initialize(playerAvatar, element);

				// ClearUI has just emptied the table, so this only triggers if the database yields
				// an id twice. In that case the later icon replaces the earlier one.
				if (icons.ContainsKey(element.id))
				{
					if (icons[element.id])
					{
						Destroy(icons[element.id].gameObject);
					}
				}

				icons[element.id] = icon;
			}
		}

		// The first entry in the dictionary supplies the panel's default selectable.
		if (icons.Count > 0)
		{
			UI_PassiveElement first = icons.First().Value;
			defaultSelectable = first.defaultSelectable;
		}

		// UI
		int activePoint = 0;
		foreach (var statEntry in playerAvatar.passiveStats)
		{
			activePoint += statEntry.Value;
		}

		// Points left are the maximum minus the sum of all allocated points. For example, a
		// maximum of 10 with allocations of 3 and 2 shows 5.
		int leftPoint = playerAvatar.maxPassivePoint - activePoint;
		pointText.text = leftPoint.ToString();
	}

	void ClearUI()
	{
		foreach (KeyValuePair<ulong, UI_PassiveElement> element in icons)
		{
			Destroy(element.Value.gameObject);
		}
		icons.Clear();
	}

	/// <summary>
	/// passiveStats callback: a cleared table zeroes every icon; any other change redraws that
	/// passive's icon and the points left.
	/// </summary>
	private void HandleCallback(SyncIDictionary<ulong, int>.Operation op, ulong id, int point)
	{
		if (op == SyncIDictionary<ulong, int>.Operation.OP_CLEAR)
		{
			ClearAllPoints();
			return;
		}

		if (icons.TryGetValue(id, out UI_PassiveElement icon) && icon)
		{
			// A removed entry shows 0, and other operations show the new value. An id with no icon
			// still updates the total below.
			icon.UpdatePointUI(op == SyncIDictionary<ulong, int>.Operation.OP_REMOVE ? 0 : point);
		}

		int activePoint = 0;
		foreach (var statEntry in playerAvatar.passiveStats)
		{
			activePoint += statEntry.Value;
		}
		pointText.text = (playerAvatar.maxPassivePoint - activePoint).ToString();
	}

	void ClearAllPoints()
	{
		foreach (KeyValuePair<ulong, UI_PassiveElement> element in icons)
		{
			element.Value.UpdatePointUI(0);
		}

		Debug.Log($"ClearAllPoints: {playerAvatar.maxPassivePoint}");
		// After a clear no points are allocated, so the whole of maxPassivePoint is left.
		int leftPoint = playerAvatar.maxPassivePoint;
		pointText.text = leftPoint.ToString();
	}

	IEnumerator OpenTutorial()
	{
		// WaitForSeconds counts scaled time, so the box opens 0.3 s of game time after the panel.
		yield return new WaitForSeconds(0.3f);

		UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenImageYes(tutorialTitle.ToString(), tutorialImagePrefab, tutorialTextPrefab, null);

		SaveManager.Current.SetBool("TalentTutorial2", false);
		SaveManager.Save(true, false);
	}

	private void PlayPassiveUnlockSound()
	{
		// The emitter is optional; when it is missing, no sound plays.
		if (perkUnlockSound)
		{
			perkUnlockSound.Play();
		}
	}
}
