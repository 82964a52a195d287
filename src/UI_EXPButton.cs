/*
 * Opens the shared common tooltip for a level controller when the event system selects this
 * button, anchored at half the button's size. Deselecting or disabling the button only clears the
 * Showing flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_EXPButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    private RectTransform _rectTransform;
    /// <summary>
    /// Looks up the RectTransform on first access and caches it for later calls.
    /// </summary>
    private RectTransform rectTransform
    {
        get
        {
            if (!_rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }
    public LevelController levelController;
    public bool Showing { get; set; } = false;

    public UI_BaseTooltip LastTooltip { get; set; }

    private void OnDisable()
    {
        Showing = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, rectTransform.sizeDelta * 0.5f, levelController);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }
}
