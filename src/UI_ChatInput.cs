/*
 * Chat entry panel. Opening it hooks the field's submit event and shows the full, opaque log, and
 * closing it unhooks the event and makes the log transparent again. A submitted message that is
 * not blank goes to DungeonManager under the connected avatar's name.
 */
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_ChatInput : UIBase, IUIPlayerSettable
{
	public UI_HUDLogViewer logViewer;

	public TMP_InputField inputField;

	private PlayerAvatar playerAvatar;

	public override void OnOpened()
	{
		base.OnOpened();

		inputField.onSubmit.AddListener(OnSubmitCommand);
		if(logViewer)
		{
			logViewer.ShowAllLogs();
			logViewer.SetTransparency(false);
		}
	}

	public override void OnClosed()
	{
		base.OnClosed();
		inputField.onSubmit.RemoveListener(OnSubmitCommand);
		if(logViewer)
		{
			logViewer.SetTransparency(true);
		}
	}

	protected override void OnControlEnabled()
	{
		base.OnControlEnabled();
		inputField.text = "";
		inputField.ActivateInputField();
	}

	public void Connect(GameObject playerObject)
	{
		playerAvatar = playerObject.GetComponent<PlayerAvatar>();
	}

	public void Disconnect()
	{
		playerAvatar = null;
	}

	public void Chat()
	{
		if(IsOpened == false)
		{
			Open();
		}
	}

	private void OnSubmitCommand(string command)
	{
		// The panel closes before the blank check, so even an empty submit dismisses it.
		Close();

		if (string.IsNullOrWhiteSpace(inputField.text))
		{
			return;
		}

		// This reads inputField.text rather than the command argument, and it relies on Connect
		// having set playerAvatar.
		DungeonManager.Instance.Chat(playerAvatar, playerAvatar.Name, inputField.text);
	}
	
}
