/*
 * One quick-slot button. The bar feeds it an icon, a cooldown fill, an ammo fill and a low-mana
 * overlay. Dropping a dragged object on it asks the character status panel to bind that object to
 * this slot's buttonIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_SkillQuickSlotElement : MonoBehaviour, IDropHandler
{
    public int buttonIndex;
    public RectTransform numberImage;
    public Image cooldownImage;
    public Image iconImage;
    public Image ammoImage;
    public Image ammoValueImage;
    public Image insufficientManaOverlay;
    public AutoSinScaler clickFeedback;

    public Sprite weapon_Basic;
    public Sprite weapon_Special;
    public Sprite weapon_Reload;

    public void SetWeaponIcon(int weaponButton)
    {
        // Button 0 shows the basic sprite, 1 the special and 2 the reload sprite; any other value
        // keeps the current sprite.
        switch(weaponButton)
        {
            case 0:
                iconImage.sprite = weapon_Basic;
                break;
            case 1:
                iconImage.sprite = weapon_Special;
                break;
            case 2:
                iconImage.sprite = weapon_Reload;
                break;
        }


        // The image takes the sprite's pixel size, and a null sprite collapses it to zero.
        if (iconImage.sprite)
        {
            iconImage.rectTransform.sizeDelta = iconImage.sprite.rect.size;
        }
        else
        {
            iconImage.rectTransform.sizeDelta = new Vector2(0, 0);
        }
    }

    public void SetIcon(Sprite sprite)
    {
        iconImage.sprite = sprite;
        if (iconImage.sprite)
        {
            iconImage.rectTransform.sizeDelta = iconImage.sprite.rect.size;
        }
        else
        {
            iconImage.rectTransform.sizeDelta = new Vector2(0,0);
        }
    }

    public void SetCooldown(float cooldown)
    {
        cooldownImage.fillAmount = cooldown;
    }

    public void SetAmmo(int ammo, int maxAmmo)
    {
        // The ammo bar only appears for a capacity above 1. Its fill is the ammo fraction, so 2 of
        // 4 gives 0.5.
        if(maxAmmo <= 1)
        {
            // activeSelf is checked so SetActive is only called when visibility actually changes.
            if(ammoImage.gameObject.activeSelf)
            {
                ammoImage.gameObject.SetActive(false);
            }
        }
        else
        {
            if (!ammoImage.gameObject.activeSelf)
            {
                ammoImage.gameObject.SetActive(true);
            }
        }

        ammoValueImage.fillAmount = (float)ammo / (float)maxAmmo;
    }

    public void ActivateClickFeedback()
    {
        if(clickFeedback)
            clickFeedback.Activate();
    }

    public void SetInsufficientMana(bool isInsufficient)
    {
        // A slot with no overlay assigned simply skips the mana warning.
        if (insufficientManaOverlay != null)
        {
            insufficientManaOverlay.gameObject.SetActive(isInsufficient);
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("Drop : " + this.name, this);
        // Drops that carry no dragged object are only logged.
        if (eventData.pointerDrag != null)
        {
            Debug.Log("ㄴ Pointer Drag : " + eventData.pointerDrag.name, eventData.pointerDrag);
            UIManager.Instance.GetElement<UI_CharacterStatusPanel>().BindQuickSkill(buttonIndex, eventData.pointerDrag);
        }
    }
}
