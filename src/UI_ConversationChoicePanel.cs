/*
 * On open, the panel builds one icon per ConversationChoice passed to SetChoices, so SetChoices
 * must come first. Each click records and reports the choice index and, when clickToClose is set,
 * closes the panel. The first visible icon becomes the default selection for navigation, and all
 * icons are destroyed on close.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using XNode;

public class UI_ConversationChoicePanel : UIBase
{
	public RectTransform contentsZone;
	public UI_ConversationChoiceIcon iconPrefab;
	
	private readonly List<UI_ConversationChoiceIcon> icons = new List<UI_ConversationChoiceIcon>();

	public int SelectedChoiceIdx { get; private set; } = 0;

	private System.Action<int> onSelectChoice;

	private List<ConversationChoice> choices;

	private bool clickToClose = true;

    public void SetChoices(List<ConversationChoice> choices ,System.Action<int> onSelectChoice ,bool clickToClose = true)
    {
		this.choices = choices;
		this.onSelectChoice = onSelectChoice;
		this.clickToClose = clickToClose;
    }

    public override void OnOpened()
	{
		base.OnOpened();

		for(int iter = 0; iter < choices.Count; iter++)
        {
			var icon = Instantiate(iconPrefab, Vector3.zero, Quaternion.identity, contentsZone);
			icon.Initialize(choices[iter],iter);
			
			if(clickToClose)
			{
				// Both handlers store the index before invoking the callback, and this variant
				// then closes, which destroys the icons through OnClosed.
				icon.onClick += (UI_ConversationChoiceIcon button) =>
				{
					SelectedChoiceIdx = button.idxInChoices;
					onSelectChoice?.Invoke(button.idxInChoices);
					Close();
				};
			}
			else
			{
				icon.onClick += (UI_ConversationChoiceIcon button) =>
				{
					SelectedChoiceIdx = button.idxInChoices;
					onSelectChoice?.Invoke(button.idxInChoices);
				};
			}


			icons.Add(icon);
		}
		// Icons for inactive choices already hid themselves in Initialize, so they are skipped; if
		// none is active, the previous defaultSelectable is kept.
		var firstActiveIcon = icons.Find(i => i.gameObject.activeSelf);
		if(firstActiveIcon != null)
        {
			// The first active icon becomes the default selection.
			defaultSelectable = firstActiveIcon.gameObject;
		}
	}

	protected override void OnControlEnabled()
	{
		base.OnControlEnabled();
		// Puts focus on the default choice whenever control returns, so a gamepad can pick without
		// pointing.
		if(defaultSelectable && EventSystem.current)
		{
			EventSystem.current.SetSelectedGameObject(defaultSelectable);
		}
	}

    public override void OnClosed()
	{
		base.OnClosed();
		// Icons are rebuilt on every open, so they are destroyed here to avoid duplicates on the
		// next open.
		ClearIcons();
	}

	private void ClearIcons()
    {
		foreach(var icon in icons)
        {
			Destroy(icon.gameObject);
        }
		icons.Clear();
    }

}
