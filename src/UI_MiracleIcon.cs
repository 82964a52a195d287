/*
 * Shows a miracle's icon and opens the shared miracle tooltip when the icon is selected.
 * SetMiracle stores the miracle that OnSelect hands to the tooltip. SetMiracleToUnknown swaps in a
 * placeholder sprite and turns tooltips off. Both methods resize the image to its sprite's
 * preferred size.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_MiracleIcon : UIBase, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    private Miracle miraclePrefab;
    public bool showTooltip = true;
    public Image iconImage;
    public RectTransform tooltipPosition;
    public bool Showing { get; set; }
    public UI_BaseTooltip LastTooltip { get; set; }

    /// <summary>
    /// Only the Showing flag is cleared here and in OnDeselect; the tooltip is not closed by this
    /// class.
    /// </summary>
    private void OnDisable()
    {
        Showing = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        if(showTooltip == false)
        {
            return;
        }

        if(miraclePrefab == null)
        {
            return;
        }

        // The tooltip opens against this icon with zero offset, then is re-attached to
        // tooltipPosition when one is set.
        UIManager.Instance.GetElement<UI_MiracleTooltip>().Open(this, rectTransform, Vector2.zero, miraclePrefab);

        if(tooltipPosition != null)
        {
            UIManager.Instance.GetElement<UI_MiracleTooltip>().AttachToUITarget(tooltipPosition);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }

    public void SetMiracleToUnknown(Sprite unknownMiracleSprite)
    {
        // SetMiracle does not set showTooltip back to true, so the icon stays tooltip-less until
        // the public field is changed.
        showTooltip = false;
        iconImage.sprite = unknownMiracleSprite;

        UpdateIconSizes();
    }

    public void SetMiracle(Miracle miraclePrefab)
    {
        this.miraclePrefab = miraclePrefab;
        iconImage.sprite = miraclePrefab.miracleImage;

        UpdateIconSizes();
    }

    private void UpdateIconSizes()
    {
        iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
    }
}
