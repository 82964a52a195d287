/*
 * When this element is selected, it opens the shared common tooltip with its localized name and
 * context. It sets Showing to false on deselect or disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_CommonTooltipOpener : UIBase, IUITooltipOpener, ISelectHandler, IDeselectHandler
{
	/// <summary>
	/// Adapts the two LocalizedStrings to ITooltip, converting them through ToString on every read
	/// instead of caching the text.
	/// </summary>
	private class TooltipObject : ITooltip
	{
		private LocalizedString name;
		private LocalizedString context;
		public string Name => name.ToString();

		public string Context => context.ToString();

		public TooltipObject(LocalizedString name, LocalizedString context)
		{
			this.name = name;
			this.context = context;
		}
	}

	public LocalizedString tooltipName = new LocalizedString("");
	public LocalizedString tooltipContext = new LocalizedString("");

	public Vector2 offset = Vector2.zero;
	private TooltipObject tooltip;

	public bool Showing { get; set; }
	public UI_BaseTooltip LastTooltip { get; set; }

	protected override void Awake()
	{
		base.Awake();
		// The tooltip is built in Awake, after serialized values are loaded, so it wraps the
		// strings assigned in the inspector.
		tooltip = new TooltipObject(tooltipName, tooltipContext);
	}

	private void OnDisable()
	{
		Showing = false;
	}

	public void OnDeselect(BaseEventData eventData)
	{
		Showing = false;
	}

	public void OnSelect(BaseEventData eventData)
	{
		UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, offset, tooltip);
	}
}
