/*
 * Quick-slot bar for the connected player's skills. Connect takes the IntegratedActionController
 * and PlayerAvatar and subscribes RefreshBar to quick-slot updates. RefreshBar decides which slot
 * elements are visible and sets their icons, and Update then refreshes cooldown, ammo and mana
 * warnings for the visible ones on a short timer. A second row of weapon slots is shown only while
 * the weapon input override is on. Update also fades the all-slots group and keeps the selection
 * highlight over the current slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SkillQuickSlotBar : UIBase, IUIPlayerSettable
{
    public UI_SkillQuickSlotElement[] pool = new UI_SkillQuickSlotElement[0];
    public UI_SkillQuickSlotElement[] poolWeapon = new UI_SkillQuickSlotElement[0];
    public RectTransform selectedSlotImage;
    private int currentSlotIdx;
    /// <summary>
    /// Gates the slot refresh in Update; it is built with an interval of 0.03.
    /// </summary>
    Timer updateTimer = new Timer(0.03f);

    IntegratedActionController controller;

    PlayerAvatar playerAvatar;

    /// <summary>
    /// Set through ShowAllSkillSlot. It forces every slot visible in RefreshBar and drives the fade
    /// of allSkillSlotCanvasGroup.
    /// </summary>
    bool showAllSkillSlot = false;
    public CanvasGroup allSkillSlotCanvasGroup;

    void Update()
    {

        // Alpha moves 3 per second toward 1 when all slots are shown and toward 0 otherwise,
        // clamped to that range.
        float value = allSkillSlotCanvasGroup.alpha;
        if (showAllSkillSlot)
        {
            value += Time.deltaTime * 3f;
            if (value > 1f)
                value = 1f;
        }
        else
        {
            value -= Time.deltaTime * 3f;
            if (value < 0f)
                value = 0f;
        }
        allSkillSlotCanvasGroup.alpha = value;

        if (selectedSlotImage.gameObject.activeSelf)
        {
            // When the current slot is hidden, the highlight is moved to (-999, -999) instead of
            // resting on it.
            if (pool[currentSlotIdx].gameObject.activeSelf)
                selectedSlotImage.transform.position = pool[currentSlotIdx].transform.position;
            else
                selectedSlotImage.transform.position = new Vector3(-999, -999);
        }
        
        // The fade and highlight above run every frame. The slot refresh below needs a connected,
        // enabled controller and otherwise ends Update early.
        if(updateTimer.Update(Time.deltaTime))
        {
            //quickSlot쿨타임갱신
            if ((controller == null) || (!controller.isActiveAndEnabled))        // 연결안되었거나, IntegratedActionController 활성화되어있지 않으면 패스
                return;        // 리턴

            {
                // Only indices present in both the controller's slots and the pool are refreshed,
                // and hidden elements are skipped, so RefreshBar's visibility choice limits the
                // work.
                for (int i = 0; i < controller.quickSlots.Length; i++)
                {
                    if (i >= pool.Length)
                        break;

                    if (pool[i].gameObject.activeSelf)
                    {
                        // Precedence per slot is magic, then active skill, then weapon button (not
                        // -1); anything else is an empty slot with a full cooldown fill of 1.
                        if (controller.quickSlots[i].magic != null)
                        {
                            var magic = controller.quickSlots[i].magic;
                            pool[i].SetCooldown(magic.CooldownRatio);
                            pool[i].SetAmmo(magic.currentAmmo, magic.maxAmmo);

                            bool isInsufficient = false;
                            if (magic.ContainedMagic != null)
                            {
                                // Mana is checked against the cost at the magic's current level:
                                // with 10 MP and a cost of 12 the overlay is shown. Without
                                // contained magic it stays off.
                                int cost = magic.GetCost(playerAvatar, magic.CurrentLevelToIdx(), false);
                                isInsufficient = playerAvatar.MP < cost;
                            }
                            pool[i].SetInsufficientMana(isInsufficient);
                        }
                        else if (controller.quickSlots[i].active != null)
                        {
                            IActiveCasting active = controller.quickSlots[i].active;
                            pool[i].SetCooldown(active.GetCooldownRatio());
                            pool[i].SetAmmo(0,0);
                            pool[i].SetInsufficientMana(false);
                        }
                        else if (controller.quickSlots[i].weaponButton != -1)
                        {
                            // Weapon buttons have no cooldown or ammo, so the fill is 0, and a max
                            // ammo of 0 hides the ammo bar.
                            pool[i].SetCooldown(0f);
                            pool[i].SetAmmo(0, 0);
                            pool[i].SetInsufficientMana(false);
                        }
                        else
                        {
                            pool[i].SetCooldown(1f);
                            pool[i].SetAmmo(0, 0);
                            pool[i].SetInsufficientMana(false);
                        }
                    }
                }
            }

            {
                // The weapon row follows the same rules over quickSlotsWeapon and poolWeapon. Its
                // elements are only active while the weapon input override is on.
                for (int i = 0; i < controller.quickSlotsWeapon.Length; i++)
                {
                    if (i >= poolWeapon.Length)
                        break;

                    if (poolWeapon[i].gameObject.activeSelf)
                    {
                        if (controller.quickSlotsWeapon[i].magic != null)
                        {
                            var magic = controller.quickSlotsWeapon[i].magic;
                            poolWeapon[i].SetCooldown(magic.CooldownRatio);
                            poolWeapon[i].SetAmmo(magic.currentAmmo, magic.maxAmmo);
                            
                            bool isInsufficient = false;
                            if (magic.ContainedMagic != null)
                            {
                                int cost = magic.GetCost(playerAvatar, magic.CurrentLevelToIdx(), false);
                                isInsufficient = playerAvatar.MP < cost;
                            }
                            poolWeapon[i].SetInsufficientMana(isInsufficient);
                        }
                        else if (controller.quickSlotsWeapon[i].active != null)
                        {
                            IActiveCasting active = controller.quickSlotsWeapon[i].active;
                            poolWeapon[i].SetCooldown(active.GetCooldownRatio());
                            poolWeapon[i].SetAmmo(0,0);
                            poolWeapon[i].SetInsufficientMana(false);
                        }
                        else if (controller.quickSlotsWeapon[i].weaponButton != -1)
                        {
                            poolWeapon[i].SetCooldown(0f);
                            poolWeapon[i].SetAmmo(0, 0);
                            poolWeapon[i].SetInsufficientMana(false);
                        }
                        else
                        {
                            poolWeapon[i].SetCooldown(1f);
                            poolWeapon[i].SetAmmo(0, 0);
                            poolWeapon[i].SetInsufficientMana(false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// RefreshBar reads controller without a null check, so it relies on Connect having run. The
    /// event subscription rebuilds the bar whenever the quick slots change.
    /// </summary>
    public void Connect(GameObject playerObject)
    {
        controller = playerObject.GetComponent<IntegratedActionController>();

        playerAvatar = playerObject.GetComponent<PlayerAvatar>();

        controller.OnUpdatedQuickSlot += RefreshBar;
    }

    public void Disconnect()
    {
        // Unsubscribing before dropping the reference stops the old controller from calling back
        // into this bar; Disconnect dereferences controller, so Connect must have run first.
        controller.OnUpdatedQuickSlot -= RefreshBar;
        controller = null;
        playerAvatar = null;
    }

    public void SetCastMode(bool value)
    {
        // Update only positions the highlight while it is active.
        selectedSlotImage.gameObject.SetActive(value);
    }

    public void ShowAllSkillSlot(bool value)
    {
        showAllSkillSlot = value;
        // The bar is rebuilt at once because the flag changes how many slots RefreshBar shows.
        RefreshBar(false);
    }

    public void SetCanvasRaycast(bool value)
    {
        CanvasGroup.interactable = value;
        CanvasGroup.blocksRaycasts = value;
    }

    public void SetQuickSlotIdx(int idx)
    {
        // Out-of-range indices are ignored, and the previously selected slot stays current.
        if (idx < 0 || idx >= pool.Length)
            return;
        currentSlotIdx = idx;
    }

    public void Click(int idx)
    {
        // Hidden slots and out-of-range indices give no click feedback.
        if (idx < 0 || idx >= pool.Length || !pool[idx].gameObject.activeSelf)
            return;

        pool[idx].ActivateClickFeedback();
    }

    void RefreshBar(bool isEmpty)
    {
        // Everything is hidden first, so slots beyond the new range do not keep old icons.
        foreach (var e in pool)
            e.gameObject.SetActive(false);

        foreach (var e in poolWeapon)
            e.gameObject.SetActive(false);

        // The SkillSlot option picks the layout and defaults to 0 when no options binding exists;
        // showing all slots overrides it to 1.
        int mode = OptionsBinding.Instance ? OptionsBinding.Instance.Options.GetInt("SkillSlot", 0) : 0;
        {
            int activeRange = 0;
            if (showAllSkillSlot)
            {
                mode = 1;
            }

            // Mode 0 shows slots up to the last non-empty one, gaps included. With magic in slot
            // 0, nothing in 1 and an active skill in 2, activeRange is 3 and slot 1 shows as
            // empty. Any other mode shows every slot.
            if (mode == 0)
            {
                for(int i = 0; i < controller.quickSlots.Length; ++i)
                {
                    if (controller.quickSlots[i].magic != null || controller.quickSlots[i].active != null || controller.quickSlots[i].weaponButton != -1)
                    {
                        activeRange = i + 1;
                    }
                }
            }
            else
            {
                activeRange = controller.quickSlots.Length;
            }

            for (int i = 0; i < activeRange; i++)
            {
                // Controller slots beyond the pool size are not shown.
                if (i >= pool.Length)
                    break;
                
                pool[i].gameObject.SetActive(true);

                Charm_Magic magic = controller.quickSlots[i].magic;
                IActiveCasting active = controller.quickSlots[i].active;
                int weaponButton = controller.quickSlots[i].weaponButton;

                if (magic != null)
                {
                    pool[i].SetIcon(magic.ContainedMagic.icon);
                    pool[i].SetCooldown(magic.CooldownRatio);
                    pool[i].SetAmmo(magic.currentAmmo, magic.maxAmmo);
                }
                else if (active != null)
                {
                    pool[i].SetIcon(active.GetIcon());
                    pool[i].SetCooldown(active.GetCooldownRatio());
                    pool[i].SetAmmo(0,0);
                }
                else if(weaponButton != -1)
                {
                    pool[i].SetWeaponIcon(weaponButton);
                    pool[i].SetCooldown(0f);
                    pool[i].SetAmmo(0, 0);

                }
                else
                {
                    // An empty slot gets no icon, a collapsed image and a full cooldown fill.
                    pool[i].SetIcon(null);
                    pool[i].SetCooldown(1f);
                    pool[i].SetAmmo(0, 0);
                }
            }

            // Unlike the main row, the weapon row is not trimmed to its last used slot; every slot
            // up to the pool size is shown.
            if (weaponInputOverride)
            {
                for (int i = 0; i < controller.quickSlotsWeapon.Length; i++)
                {
                    if (i >= poolWeapon.Length)
                        break;

                    poolWeapon[i].gameObject.SetActive(true);

                    Charm_Magic magic = controller.quickSlotsWeapon[i].magic;
                    IActiveCasting active = controller.quickSlotsWeapon[i].active;
                    int weaponButton = controller.quickSlotsWeapon[i].weaponButton;

                    if (magic != null)
                    {
                        poolWeapon[i].SetIcon(magic.ContainedMagic.icon);
                        poolWeapon[i].SetCooldown(magic.CooldownRatio);
                        poolWeapon[i].SetAmmo(magic.currentAmmo, magic.maxAmmo);
                    }
                    else if (active != null)
                    {
                        poolWeapon[i].SetIcon(active.GetIcon());
                        poolWeapon[i].SetCooldown(active.GetCooldownRatio());
                        poolWeapon[i].SetAmmo(0, 0);
                    }
                    else if (weaponButton != -1)
                    {
                        poolWeapon[i].SetWeaponIcon(weaponButton);
                        poolWeapon[i].SetCooldown(0f);
                        poolWeapon[i].SetAmmo(0, 0);
                    }
                    else
                    {
                        poolWeapon[i].SetIcon(null);
                        poolWeapon[i].SetCooldown(1f);
                        poolWeapon[i].SetAmmo(0, 0);
                    }
                }
            }


        }


    }


    /// <summary>
    /// Toggles the weapon row. The setter rebuilds at once, so the row appears or disappears
    /// without waiting for a quick-slot event.
    /// </summary>
    bool weaponInputOverride = false;
    public void SetWeaponInputOverride(bool value)
    {
        weaponInputOverride = value;
        RefreshBar(false);
    }

}
