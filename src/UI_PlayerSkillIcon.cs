/*
 * Shows one skill slot, which can be a magic charm, an active casting, or a weapon button. Each of
 * the three Set methods first calls ResetIcon, so only the source set last is stored; callers
 * compare against it with the IsSame methods. Each Set method picks an icon sprite and a
 * background sprite by type, and sizes the icon to the sprite's pixel rect. Selection is reported
 * through OnSelected. Dragging hands the icon to the item picker and shows every quick-slot target
 * until the drag ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_PlayerSkillIcon : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Looks up the RectTransform on first use and caches it. Unity's overloaded bool check also
    /// treats a destroyed component as missing, so it is fetched again in that case.
    /// </summary>
    public RectTransform rectTransform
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
    private RectTransform _rectTransform;

    public Image bg;
    public Image icon;

    private IActiveCasting active;
    private Charm_Magic magic;
    /// <summary>
    /// -1 means no weapon button; ResetIcon restores it. A magic or active icon therefore answers
    /// IsSameWeapon(-1) with true.
    /// </summary>
    public int weaponButton = -1;
    [Header("Weapon")]
    public Sprite weapon_Basic;
    public Sprite weapon_Special;
    public Sprite weapon_Reload;

    public RectTransform attachUITarget;

    /// <summary>
    /// Cleared in OnDestroy so subscribers are not kept alive by a destroyed icon.
    /// </summary>
    public System.Action<UI_PlayerSkillIcon> OnSelected;

    public Sprite bgSprite_Ability;
    public Sprite bgSprite_Magic;
    public Sprite bgSprite_Charm;
    public Sprite bgSprite_Weapon;

    public IActiveCasting Active
    {
        get
        {
            return active;
        }
    }

    public Charm_Magic Magic
    {
        get
        {
            return magic;
        }
    }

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

    private void OnDestroy()
    {
        OnSelected = null;
    }

    private void OnDisable()
    {
        Showing = false;
    }

    public void SetMagicInfo(Charm_Magic magic)
    {
        ResetIcon();

        this.magic = magic;

        icon.sprite = magic.ContainedMagic.icon;
        // The icon is drawn at the sprite's native size; a 64x48 sprite gives a sizeDelta of (64,
        // 48), and a null sprite collapses the icon to zero.
        if (icon.sprite)
        {
            icon.rectTransform.sizeDelta = new Vector2(icon.sprite.rect.width, icon.sprite.rect.height);
        }
        else
        {
            icon.rectTransform.sizeDelta = new Vector2(0, 0);
        }

        bg.sprite = bgSprite_Magic;
    }

    public void SetActiveInfo(IActiveCasting active)
    {
        ResetIcon();

        this.active = active;

        icon.sprite = active.GetIcon();
        if (icon.sprite)
        {
            icon.rectTransform.sizeDelta = new Vector2(icon.sprite.rect.width, icon.sprite.rect.height);
        }
        else
        {
            icon.rectTransform.sizeDelta = new Vector2(0, 0);
        }

        // Any ActiveType other than Magic, Charm or Weapon falls back to the ability background.
        switch (active.ActiveType)
        {
            case EActiveType.Magic:
                bg.sprite = bgSprite_Magic;
                break;
            case EActiveType.Charm:
                bg.sprite = bgSprite_Charm;
                break;
            case EActiveType.Weapon:
                bg.sprite = bgSprite_Weapon;
                break;
            default:
                bg.sprite = bgSprite_Ability;
                break;
        }
    }

    public void SetWeaponInfo(int weaponButton)
    {
        ResetIcon();

        this.weaponButton = weaponButton;

        // Buttons 0, 1 and 2 map to basic, special and reload. Any other value leaves the sprite
        // null from ResetIcon, so the icon is sized to zero but still gets the weapon background.
        switch (weaponButton)
        {
            case 0:
                icon.sprite = weapon_Basic;
                break;
            case 1:
                icon.sprite = weapon_Special;
                break;
            case 2:
                icon.sprite = weapon_Reload;
                break;
        }
        if (icon.sprite)
        {
            icon.rectTransform.sizeDelta = new Vector2(icon.sprite.rect.width, icon.sprite.rect.height);
        }
        else
        {
            icon.rectTransform.sizeDelta = new Vector2(0, 0);
        }

        bg.sprite = bgSprite_Weapon;
    }

    /// <summary>
    /// Clears every source, so an icon never answers true to two IsSame checks for different kinds
    /// at once.
    /// </summary>
    private void ResetIcon()
    {
        icon.sprite = null;

        active = null;
        magic = null;
        weaponButton = -1;
    }

    public bool IsSameMagic(Charm_Magic magic)
    {
        // The null check stops an empty icon from matching a null argument.
        return this.magic != null && this.magic == magic;
    }

    public bool IsSameActive(IActiveCasting active)
    {
        return this.active != null && this.active == active;
    }

    public bool IsSameWeapon(int weaponButton)
    {
        return this.weaponButton == weaponButton;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected?.Invoke(this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log("Begin Drag : " + name, this);
        // The slots are shown before the picker takes this icon, so the drop targets are visible
        // for the whole drag; OnEndDrag undoes both steps in the same order.
        UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().ShowAllSkillSlot(true);
        UIManager.Instance.GetElement<UI_NewItemPicker>().PickPlayerSkillIcon(this);
    }

    public void OnDrag(PointerEventData eventData)
    {

    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Debug.Log("End Drag : " + name, this);
        UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().ShowAllSkillSlot(false);
        UIManager.Instance.GetElement<UI_NewItemPicker>().PickPlayerSkillIcon(null);
    }
}
