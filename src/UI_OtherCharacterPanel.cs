/*
 * A read-only view of another unit's inventory, weapon and stats. Connect and Disconnect keep
 * track of the local player. Open(UnitAvatar) refuses while that player is in battle or while
 * UIManager holds a control stack; otherwise it stores the target and opens the panel. OnOpened
 * builds one icon per slot in a grid, binds the fixed potion icons, subscribes to item and
 * slot-level updates, and fills in the weapon, stats, level and categories. OnClosed undoes the
 * subscriptions and destroys the grid icons. Selecting an icon opens a tooltip chosen by item
 * type, placed under TooltipsParent.
 */
using Mirror;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_OtherCharacterPanel : UIBase, IUIPlayerSettable
{
    private UnitAvatar otherCharacter;
    private PlayerAvatar authority;

    [Header("Grid")]
    public Vector2 paddingBottomLeft = new Vector2(21, 14);
    public Vector2 paddingTopRight = new Vector2(21, 23);
    public Vector2 spacing = new Vector2(2, 2);
    public Vector2 cellSize = new Vector2(38, 38);

    [Header("Inventory")] 
    public RectTransform inventoryZone;
    public UI_NewInventoryIcon inventoryIconPrefab;
    
    [Header("Inventory Potion Storage")] 
    public RectTransform potionZone;

    /// <summary>
    /// Keyed by slot position. The icons are created anew in each OnOpened and emptied by
    /// ClearInventoryIcons.
    /// </summary>
    Dictionary<ItemPosition, UI_NewInventoryIcon> inventoryIcons = new Dictionary<ItemPosition, UI_NewInventoryIcon>();
    /// <summary>
    /// The potion icons are placed in advance, not instantiated. They are bound with y = 100, which
    /// is how OnItemUpdated tells them apart from grid slots.
    /// </summary>
    public UI_NewInventoryIcon[] potionIcons = new UI_NewInventoryIcon[0];
    
    [Header("Local Tooltips")] 
    public RectTransform tooltipsParent;
    public RectTransform TooltipsParent
    {
        // An assigned override wins. Setting it to null falls back to the serialized
        // tooltipsParent.
        get
        {
            if(currentTooltipsParent) return currentTooltipsParent;
            return tooltipsParent;
        }
        set => currentTooltipsParent = value;
    }

    private RectTransform currentTooltipsParent;
    

    [Header("Weapon")]
    public UI_WeaponIcon weaponIcon;
    
    [Header("Character Status")]
    public UI_StatusTooltipOpener[] statElements = Array.Empty<UI_StatusTooltipOpener>();
    
    public UI_StatsCategory[] categories = Array.Empty<UI_StatsCategory>();
    public UI_StatsWeaponCategory[] weaponCategories = Array.Empty<UI_StatsWeaponCategory>();
    public TextMeshProUGUI characterNameText;
    public TextMeshProUGUI levelText;
    public UI_Tab statTab;

    public void Connect(GameObject playerObject)
    {
        authority = playerObject.GetComponent<PlayerAvatar>();
    }

    public void Disconnect()
    {
        authority = null;
    }
    
    public void Open(UnitAvatar otherCharacter)
    {
        // When refused, the panel stays closed and otherCharacter is not changed. The battle check
        // is skipped when no player is connected.
        if (authority && authority.IsInBattle)
        {
            return;
        }

        if (UIManager.Instance.CurrentControlStack != null)
        {
            return;
        }
        
        this.otherCharacter = otherCharacter;
        Open();
    }

    public override void OnOpened()
    {
        base.OnOpened();
        
        // Icons from any earlier opening are cleared before the early return, so opening with no
        // target leaves the grid empty.
        ClearInventoryIcons();

        if (!otherCharacter)
        {
            return;
        }

        // These subscriptions are removed in OnClosed, which does so only while otherCharacter is
        // still set.
        otherCharacter.Inventory.OnItemUpdatedForClient += OnItemUpdated;
        otherCharacter.Inventory.levelMatrix.Callback += HandleSlotLevelChanged;
        
        GameObject firstObject = null;
        
        for (int i = 0; i < otherCharacter.Inventory.CurrentInventoryStorage; i++)
        {
            var icon = Instantiate(inventoryIconPrefab, inventoryZone);

            var pos = otherCharacter.Inventory.IdxToPos(i);

            inventoryIcons[pos] = icon;
            icon.SetItemReference(otherCharacter.Inventory, pos.x, pos.y);
            icon.UpdateIcon();
            icon.rectTransform.sizeDelta = cellSize;
            // The grid runs rightward and downward from the top-left. With the default values,
            // slot (2,1) gives x = 2*38+21+2*2 = 101 and y = -(1*38+23+1*2) = -63.
            icon.rectTransform.anchoredPosition = new Vector2(pos.x * cellSize.x + paddingBottomLeft.x + spacing.x * pos.x, -(pos.y * cellSize.y + paddingTopRight.y + spacing.y * pos.y));
            icon.OnSelected += OnItemSelected;
            icon.gameObject.SetActive(true);

            // The current level is applied at once through the same handler the sync callback
            // uses. The value passed here is a default, because the handler reads levelMatrix
            // itself.
            HandleSlotLevelChanged(SyncIDictionary<ItemPosition, int>.Operation.OP_SET, pos,
                otherCharacter.Inventory.levelMatrix.GetValueOrDefault(pos, 0));
        }

        // Potion slots are bound as (i, 100). They are re-subscribed on each open and unsubscribed
        // in OnClosed, so the handlers stay balanced.
        for (sbyte i = 0; i < potionIcons.Length; i++)
        {
            potionIcons[i].SetItemReference(otherCharacter.Inventory, i, 100);
            potionIcons[i].OnSelected += OnItemSelected;
        }

        UpdateInventorySize(otherCharacter.Inventory.Width, otherCharacter.Inventory.Height, otherCharacter.Inventory.numberOfPotionStorage);
        
        var weaponController = otherCharacter.GetComponent<WeaponControllerSimple>();
        if (weaponController)
        {
            weaponIcon.SetWeapon(weaponController.currentWeapon);
        }

        var statHook = otherCharacter.GetComponent<AvatarStatsHooker>();
        var levelController = otherCharacter.GetComponent<LevelController>();

        foreach (var statElement in statElements)
        {
            statElement.SetAvatar(statHook);
        }
        
        levelText.text = $"LV {levelController.currentLevel}";
        characterNameText.text = otherCharacter.Name;
        
        // A category is shown only if the stat hook has a category by that name.
        foreach (var category in categories)
        {
            if (statHook.HasCategory(category.categoryName))
            {
                category.gameObject.SetActive(true);
                category.UpdateStats(statHook);
            }
            else
            {
                category.gameObject.SetActive(false);
            }
        }
        
        foreach (var category in weaponCategories)
        {
            // A weapon category is shown only when a weapon is equipped and its type equals the
            // category's relatedWeapon.
            if (weaponController && weaponController.currentWeapon && weaponController.currentWeapon.weaponType == category.relatedWeapon)
            {
                category.gameObject.SetActive(true);
                category.UpdateStats(statHook, weaponController);
            }
            else
            {
                category.gameObject.SetActive(false);
            }
        }
        
        // The stat tab goes back to the first tab on each open.
        statTab.SelectTab(0, out var tabButton);
        
        if (firstObject)
        {
            defaultSelectable = firstObject;
        }
        else
        {
            defaultSelectable = tabButton;
        }
    }
    
    public override void OnClosed()
    {
        base.OnClosed();

        ClearInventoryIcons();

        // The handlers are unsubscribed from the current target, and then the reference is dropped
        // so a later open starts clean.
        if (otherCharacter)
        {
            otherCharacter.Inventory.OnItemUpdatedForClient -= OnItemUpdated;
            otherCharacter.Inventory.levelMatrix.Callback -= HandleSlotLevelChanged;

            otherCharacter = null;
        }

        for (sbyte i = 0; i < potionIcons.Length; i++)
        {
            potionIcons[i].OnSelected -= OnItemSelected;
        }
    }

    void ClearInventoryIcons()
    {
        foreach (var icon in inventoryIcons.Values)
        {
            // Unity's null check skips icons that are already destroyed. The OnSelected handler is
            // removed before destruction.
            if (icon)
            {
                icon.OnSelected -= OnItemSelected;
                Destroy(icon.gameObject);
            }
        }
        
        inventoryIcons.Clear();
    }

    /// <summary>
    /// Activates the first potionStorage potion icons, hides the rest, and sizes the grid zone.
    /// potionStorage must not be larger than potionIcons.Length.
    /// </summary>
    void UpdateInventorySize(int inventoryWidth, int inventoryHeight, int potionStorage)
    {
        foreach (var icon in this.potionIcons)
        {
            icon.gameObject.SetActive(false);
        }
        
        for (int i = 0; i < potionStorage; i++)
        {
            this.potionIcons[i].gameObject.SetActive(true);
        }

        this.potionZone.gameObject.SetActive(potionStorage > 0);
        
        // Spacing is counted between cells only. With the default values and a width of 5, the
        // zone is 21+21+5*38+4*2 = 240 wide, and a height of 3 gives 14+23+3*38+2*2 = 155.
        float width = paddingBottomLeft.x + paddingTopRight.x + inventoryWidth * cellSize.x +
                          spacing.x * (inventoryWidth - 1);
        float height = paddingBottomLeft.y + paddingTopRight.y + inventoryHeight * cellSize.y +
                           spacing.y * (inventoryHeight - 1);
                           
        inventoryZone.sizeDelta = new Vector2(width,height);
        
        if (potionStorage > 0)
        {
            // When the potion row is shown, the grid is moved down by 18.5 units.
            this.inventoryZone.anchoredPosition = new Vector2(0,-18.5f);
        }
        else
        {
            this.inventoryZone.anchoredPosition = new Vector2(0,0);
        }
    }
    
    void OnItemUpdated(NewItemOwnInstance item, ItemPosition pos)
    {
        // A y below 100 is a grid slot. Anything else is potion storage, indexed by x.
        if (pos.y < 100)
        {
            if (inventoryIcons.TryGetValue(pos, out var icon))
            {
                icon.UpdateIcon();
            }
        }
        else
        {
            potionIcons[pos.x].UpdateIcon();
        }
    }

    private void HandleSlotLevelChanged(SyncIDictionary<ItemPosition, int>.Operation op, ItemPosition key, int item)
    {
        // A missing key, for example after a removal, shows level 0. Slots with no grid icon are
        // ignored.
        int level = 0;
        if (otherCharacter.Inventory.levelMatrix.TryGetValue(key, out var realLevel))
        {
            level = realLevel;
        }

        if (inventoryIcons.TryGetValue(key, out var icon))
        {
            icon.SetLevel(level);
        }
    }

    void OnItemSelected(UI_NewInventoryIcon icon)
    {
        // Selecting an empty slot does nothing.
        if (icon.Item != null)
        {
            var entity = icon.Item.Entity;
            
            // Charms and stone tablets have their own tooltips, and the stone tablet also takes
            // the icon's rotation. Every tooltip is anchored at half the icon's size and attached
            // under TooltipsParent.
            if (entity.type == EItemType.Charm)
            {
                UIManager.Instance.GetElement<UI_CharmTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
                UIManager.Instance.GetElement<UI_CharmTooltip>().AttachToUITarget(TooltipsParent);

                return;
            }
            
            if (entity.type == EItemType.StoneTablet)
            {
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().SetCustomRotation(icon.rotation);
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().AttachToUITarget(TooltipsParent);

                return;
            }
            
            UIManager.Instance.GetElement<UI_ItemTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
            UIManager.Instance.GetElement<UI_ItemTooltip>().AttachToUITarget(TooltipsParent);
        }
    }
}
