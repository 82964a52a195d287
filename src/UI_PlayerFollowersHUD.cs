/*
 * Mirrors the connected unit's synced followers list as companion icons, one per follower, created
 * under this panel. Connect and Disconnect both clear all icons, so none outlive a player change.
 * OnFollowerUpdated turns each list operation into adding or removing icons.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public partial class UI_PlayerFollowersHUD : UIBase, IUIPlayerSettable
{
	[Space(5f)]
	public UI_CompanionHUD companionHUDPrefab;

	private UnitAvatar playerAvatar;

	private Dictionary<UnitAvatar, UI_CompanionHUD> instantiatedHUDs = new Dictionary<UnitAvatar, UI_CompanionHUD>();

	public void Connect(GameObject playerObject)
	{
		Clear();

		playerAvatar = playerObject.GetComponent<UnitAvatar>();
		playerAvatar.followers.Callback += OnFollowerUpdated;
	}

	public void Disconnect()
	{
		// Must follow Connect, because playerAvatar is used here without a null check.
		playerAvatar.followers.Callback -= OnFollowerUpdated;
		playerAvatar = null;

		Clear();
	}

	/// <summary>
	/// followers callback: an added follower gets an icon, a removed or replaced one loses it, and a
	/// cleared list clears every icon.
	/// </summary>
	private void OnFollowerUpdated(SyncList<UnitAvatar>.Operation op, int index, UnitAvatar oldItem, UnitAvatar newItem)
	{
		switch (op)
		{
			case SyncList<UnitAvatar>.Operation.OP_ADD:
			case SyncList<UnitAvatar>.Operation.OP_INSERT:
				AddFollowerIcon(newItem);
				break;
			case SyncList<UnitAvatar>.Operation.OP_REMOVEAT:
				RemoveFollowerIcon(oldItem);
				break;
			case SyncList<UnitAvatar>.Operation.OP_SET:
				RemoveFollowerIcon(oldItem);
				AddFollowerIcon(newItem);
				break;
			case SyncList<UnitAvatar>.Operation.OP_CLEAR:
				Clear();
				break;
		}
	}

	private void AddFollowerIcon(UnitAvatar follower)
	{
		// Adding a follower that already has an icon replaces it, so each follower keeps at most
		// one icon.
		if (instantiatedHUDs.TryGetValue(follower, out UI_CompanionHUD hud))
		{
			if (hud)
			{
				Destroy(hud.gameObject);
			}
		}

		UI_CompanionHUD iconHUD = Instantiate(companionHUDPrefab, transform);
		iconHUD.Connect(follower);
		instantiatedHUDs[follower] = iconHUD;
	}

	private void RemoveFollowerIcon(UnitAvatar follower)
	{
		if (instantiatedHUDs.TryGetValue(follower, out UI_CompanionHUD hud))
		{
			if (hud)
			{
				Destroy(hud.gameObject);
			}

			// A follower with no entry is ignored.
			instantiatedHUDs.Remove(follower);
		}
	}

	private void Clear()
	{
		foreach (UI_CompanionHUD hud in instantiatedHUDs.Values)
		{
			if (hud)
			{
				Destroy(hud.gameObject);
			}
		}
		instantiatedHUDs.Clear();
	}
}
