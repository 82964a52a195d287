/*
 * Forwards Connect and Disconnect to every direct child's IUIPlayerSettable, so each child must
 * have that component.
 */
using UnityEngine;

public class UI_PlayerSetterContauner : UIBase, IUIPlayerSettable
{
	public void Connect(GameObject playerObject)
	{
		foreach (Transform tr in transform)
		{
			tr.GetComponent<IUIPlayerSettable>().Connect(playerObject);
		}
	}

	public void Disconnect()
	{
		foreach (Transform tr in transform)
		{
			tr.GetComponent<IUIPlayerSettable>().Disconnect();
		}
	}
}
