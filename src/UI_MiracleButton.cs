/*
 * Icon button linked to a Miracle instance. Initialize stores the instance and shows its image.
 * Selecting the button opens the UI_MiracleTooltip from UIManager beside its own rect, while
 * deselecting or disabling it only clears Showing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_MiracleButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    private RectTransform _rectTransform;

    public RectTransform rectTransform
    {
        get
        {
            if (!_rectTransform)
            {
                // Cached on first use; the cast yields null if the transform is not a
                // RectTransform.
                _rectTransform = (this.transform as RectTransform);
            }
            return _rectTransform;
        }
    }

    public bool Showing { get; set; }

    public UI_BaseTooltip LastTooltip { get; set; }

    private void OnDisable()
    {
        Showing = false;
    }

    public Image iconImage;

    public Miracle connectedInstance;

    public void Initialize(Miracle instance)
    {
        connectedInstance = instance;
        iconImage.sprite = instance.miracleImage;
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Nothing opens until Initialize has linked an instance.
        if (connectedInstance)
        {
            UIManager.Instance.GetElement<UI_MiracleTooltip>().Open(this, rectTransform, new Vector2(10, 10), connectedInstance);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }
}
