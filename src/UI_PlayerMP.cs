/*
 * Points the MP bar at the connected object's UnitAvatar and clears the bar on Disconnect.
 */
using UnityEngine;

public class UI_PlayerMP : UIBase, IUIPlayerSettable
{
	public UI_MpBar mpBar;

	public void Connect(GameObject playerObject)
	{
		UnitAvatar playerAvatar = playerObject.GetComponent<UnitAvatar>();
		mpBar.SetTarget(playerAvatar);
	}

	public void Disconnect()
	{
		mpBar.SetTarget(null);
	}
}
