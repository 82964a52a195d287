/*
 * Fills the journal miracle page with one icon per database miracle, skipping tier None, and makes
 * the first icon the panel's default selection. Icons are destroyed on refresh, cleanup and
 * disable, so each refresh starts from an empty list.
 */
using UnityEngine;

public class UI_JournalContent_Miracle : MonoBehaviour
{
	[HideInInspector] public UI_JournalPanel parentPanel;
	
	public RectTransform contentsContainer;
	public UI_MiracleIcon iconPrefab;
	public Sprite unknownMiracleSprite;
	public RectTransform tooltipAnchor;

	private void OnDisable()
	{
		Clear();
	}

	public void Initialize(UI_JournalPanel parentPanel)
	{
		this.parentPanel = parentPanel;
	}

	public void Cleanup()
	{
		Clear();
	}

	public void RefreshMiracles()
	{
		Clear();

		foreach (Miracle m in MiracleDatabase.GetAll())
		{
			if (m.tier == MiracleTier.None) continue;

			var icon = Instantiate(iconPrefab, contentsContainer);

			icon.SetMiracle(m);
			icon.tooltipPosition = tooltipAnchor;

			icons.Add(icon);
		}

		if (icons.Count > 0)
		{
			// Initialize must run first, or parentPanel is null here whenever any icon exists.
			parentPanel.defaultSelectable = icons[0].gameObject;
		}
	}

	private void Clear()
	{
		foreach (var icon in icons) Destroy(icon.gameObject);
		icons.Clear();
	}

	#region PRIVATE FIELDS

	private System.Collections.Generic.List<UI_MiracleIcon> icons = new System.Collections.Generic.List<UI_MiracleIcon>();

	#endregion
}
