/*
 * Subscribes OnAddedBuff and OnRemovedBuff to the connected PlayerAvatar's buff events on Connect,
 * and removes them again on Disconnect.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_PlayerBuffHUD : UIBase, IUIPlayerSettable
{
	private UnitAvatar playerAvatar;
	public UI_BuffHUD buffHudPrefab;

	private Dictionary<CharacterBuff, UI_BuffHUD> instantiatedHUDs = new Dictionary<CharacterBuff, UI_BuffHUD>();

	public void Connect(GameObject playerObject)
	{
		playerAvatar = playerObject.GetComponent<PlayerAvatar>();
		// An object without a PlayerAvatar leaves the field null and subscribes nothing, so a
		// later Disconnect returns early.
		if (!playerAvatar)
		{
			return;
		}

		playerAvatar.OnAddedBuff += OnAddedBuff;
		playerAvatar.OnRemovedBuff += OnRemovedBuff;
	}

	public void Disconnect()
	{
		if (!playerAvatar)
		{
			return;
		}

		playerAvatar.OnAddedBuff -= OnAddedBuff;
		playerAvatar.OnRemovedBuff -= OnRemovedBuff;
		playerAvatar = null;
	}

	private void OnAddedBuff(CharacterBuff buff)
	{
	}

	private void OnRemovedBuff(CharacterBuff buff)
	{
	}
}
