/*
 * On selection, looks up the perk prefab that matches targetLv on the passive's entity. It reads
 * that prefab's effect text and opens the shared common tooltip at rectTransform with it.
 * Deselecting or disabling only sets Showing to false.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_PassiveElement_ShowSkill : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
	public RectTransform rectTransform;
	public UI_PassiveElement passive;
	public bool Showing { get; set; }
	public UI_BaseTooltip LastTooltip { get; set; }

	public int targetLv = 5;

	public void OnSelect(BaseEventData eventData)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		// Only 5, 10 and 20 have a case. Any other targetLv adds nothing, so the tooltip opens
		// with an empty body.
		switch (targetLv)
		{
			case 5:
			{
				PassiveObjectMetadata meta = passive.passiveEntity.lv5PerkPrefab.GetComponent<PassiveObjectMetadata>();
				if (meta)
				{
					sb.AppendLine(meta.GetEffectString());
				}
				break;
			}
			case 10:
			{
				PassiveObjectMetadata meta = passive.passiveEntity.lv10PerkPrefab.GetComponent<PassiveObjectMetadata>();
				if (meta)
				{
					sb.AppendLine(meta.GetEffectString());
				}
				break;
			}
			case 20:
			{
				PassiveObjectMetadata meta = passive.passiveEntity.lv20PerkPrefab.GetComponent<PassiveObjectMetadata>();
				if (meta)
				{
					sb.AppendLine(meta.GetEffectString());
				}
				break;
			}
		}

		// This component is passed as the opener. The tooltip title is empty, and the body is the
		// effect line collected above.
		UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, new Vector2(14f, 0f), new SimpleTooltipObject("", sb.ToString()));
	}

	public void OnDeselect(BaseEventData eventData)
	{
		Showing = false;
	}

	void OnDisable()
	{
		Showing = false;
	}
}
