/*
 * Opens the shared common tooltip for the parent passive element's entity when this object is
 * selected. It clears Showing on deselect or when disabled. OnSelect does not set Showing itself,
 * and both properties only hold values for the IUITooltipOpener interface.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_PassiveElement_ShowDescription : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    public RectTransform rectTransform;
    public UI_PassiveElement passive;

    public bool Showing
    {
        get;
        set;
    }

    public UI_BaseTooltip LastTooltip
    {
        get;
        set;
    }

    public void OnSelect(BaseEventData eventData)
    {
        // The tooltip is anchored to this rect with a zero offset.
        UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, new Vector2(), passive.passiveEntity);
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
