using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button of a tab in a <see cref="UI_Tab"/>: shows whether its tab is the active one.
/// </summary>
public class UI_TabButton : MonoBehaviour
{
    public Image butttonImage;
    public Sprite activatedSprite;
    public Sprite deactivatedSprite;

    /// <summary>
    /// The object controller navigation selects when this tab is chosen (this button by default).
    /// </summary>
    public GameObject selectable;

    public bool IsActivated { get; private set; }

    public GameObject Selectable => selectable ? selectable : gameObject;

    public void SetActivated(bool activated)
    {
        IsActivated = activated;
        UpdateSprite();
    }

    public virtual void UpdateSprite()
    {
        if (butttonImage)
            butttonImage.sprite = IsActivated ? activatedSprite : deactivatedSprite;
    }
}
