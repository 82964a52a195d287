/*
 * Shows a weapon's icon and, when selected, opens the shared weapon tooltip for it, then raises
 * OnSelected. The weapon is given either as a live WeaponSimple or as a WeaponEntity, and each
 * SetWeapon overload clears the other. Selection uses the entity if there is one; for a live
 * weapon it looks the entity up by entityId.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_WeaponIcon : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    /// <summary>
    /// Side passed to the tooltip's keyword viewer: a negative value places it on the left, zero or
    /// positive on the right.
    /// </summary>
    public int useKeywordViewerDir = 1;
    /// <summary>
    /// Fetched on first use and cached after that.
    /// </summary>
    public RectTransform rectTransform
    {
        get
        {
            if(!_rectTransform)
                _rectTransform = GetComponent<RectTransform>();
            
            return _rectTransform;
        }
    }
    private RectTransform _rectTransform;

    public Image weaponIconImage;
    
    public WeaponSimple Weapon => WeaponSimple;
    public WeaponEntity EntityWeapon => WeaponEntity;

    public RectTransform tooltipPosition;

    public bool Showing { get; set; }
    public UI_BaseTooltip LastTooltip { get; set; }

    public event Action<UI_WeaponIcon> OnSelected;
    public event Action<UI_WeaponIcon> OnDeselected;

    public WeaponSimple WeaponSimple { get; private set; }
    public WeaponEntity WeaponEntity { get; private set; }
    
    void OnDisable()
    {
        Showing = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (WeaponEntity != null)
        {
            // When a tooltip anchor is set, the SetKeywordViewerPosition call below overrides the
            // side the tooltip picks inside Open.
            UIManager.Instance.GetElement<UI_WeaponTooltip>().Open(this,rectTransform, new Vector2(15, 14), WeaponEntity);
            if (tooltipPosition != null)
            {
                UIManager.Instance.GetElement<UI_WeaponTooltip>().AttachToUITarget(tooltipPosition);
                UIManager.Instance.GetElement<UI_WeaponTooltip>().SetKeywordViewerPosition(useKeywordViewerDir);
            }
        }
        else if (WeaponSimple != null)
        {
            // A live weapon is shown through its database entity. If the lookup fails, no tooltip
            // opens, but OnSelected still fires.
            var weapEntity = WeaponDatabase.FindWeaponById(WeaponSimple.entityId);
            if (weapEntity != null)
            {
                UIManager.Instance.GetElement<UI_WeaponTooltip>().Open(this,rectTransform, new Vector2(15, 14), weapEntity);
                if (tooltipPosition != null)
                {
                    UIManager.Instance.GetElement<UI_WeaponTooltip>().AttachToUITarget(tooltipPosition);
                    UIManager.Instance.GetElement<UI_WeaponTooltip>().SetKeywordViewerPosition(useKeywordViewerDir);
                }
            }
        }

        OnSelected?.Invoke(this);
    }

    /// <summary>
    /// Only notifies listeners and clears Showing; it does not close the tooltip.
    /// </summary>
    public void OnDeselect(BaseEventData eventData)
    {
        OnDeselected?.Invoke(this);
        Showing = false;
    }

    public void SetWeapon(WeaponSimple weapon)
    {
        this.WeaponSimple = weapon;
        this.WeaponEntity = null;
        
        if (this.WeaponSimple != null)
        {
            var weapEntity = WeaponDatabase.FindWeaponById(this.WeaponSimple.entityId);
            weaponIconImage.sprite = weapEntity.icon;
        }
        else
        {
            weaponIconImage.sprite = null;
        }
        
        // Sizes the image to the sprite's preferred size, so icons keep their native proportions.
        weaponIconImage.rectTransform.sizeDelta = new Vector2(weaponIconImage.preferredWidth, weaponIconImage.preferredHeight);
    }
    
    public void SetWeapon(WeaponEntity weapon)
    {
        this.WeaponEntity = weapon;
        this.WeaponSimple = null;
        
        if (this.WeaponEntity != null)
        {
            weaponIconImage.sprite = this.WeaponEntity.icon;
        }
        else
        {
            weaponIconImage.sprite = null;
        }
        
        weaponIconImage.rectTransform.sizeDelta = new Vector2(weaponIconImage.preferredWidth, weaponIconImage.preferredHeight);
    }
}
