/*
 * Shows the local player's character sheet: name, level, stat rows, stat categories, equipped
 * weapon, miracles and equipped abilities. Connect takes the components from the player object and
 * subscribes to their change events, and Disconnect removes the same handlers. OnOpened fills
 * every section from the stored components, so Connect has to run first. Later stat or move-speed
 * changes call Refresh, which redraws only the stat rows and categories. Equip-list changes
 * rebuild the ability icons, and weapon equips update the weapon icon.
 */
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_StatsPanel : UIBase, IUIPlayerSettable
{
    /// <summary>
    /// Stat rows that are always shown; Connect gives each row the stats hooker, and both OnOpened
    /// and Refresh update every row.
    /// </summary>
    public UI_StatusTooltipOpener[] statElements = new UI_StatusTooltipOpener[0];

    /// <summary>
    /// Each category is turned on only when the hooker reports a category with its categoryName;
    /// otherwise it is hidden.
    /// </summary>
    public UI_StatsCategory[] categories = new UI_StatsCategory[0];
    /// <summary>
    /// A weapon category is shown only while the equipped weapon's type matches its relatedWeapon.
    /// </summary>
    public UI_StatsWeaponCategory[] weaponCategories = new UI_StatsWeaponCategory[0];

    [Header("Character Status")]
    public TextMeshProUGUI characterNameText;

    public TextMeshProUGUI levelText;
    public UI_Tab tab;

    [Header("Miracle")]
    public UI_MiracleButton miracleButtonPrefab;

    public Transform miracleContentsZone;
    /// <summary>
    /// Buttons created in OnOpened; they are destroyed and the list is cleared on the next open and
    /// in OnClosed.
    /// </summary>
    public List<UI_MiracleButton> generatedMiracleButtons = new List<UI_MiracleButton>();

    [Header("Ability")]
    public GameObject ability;

    public UI_AbilityIcon abilityIconPrefab;
    public Transform abilityContentsZone;
    public RectTransform abilityTooltipParent;
    /// <summary>
    /// Icons created by UpdateAbility; each change to the equip list destroys all of them and
    /// creates a new set.
    /// </summary>
    public List<UI_AbilityIcon> generatedAbilityIcons = new List<UI_AbilityIcon>();
    public Sprite emptySlotSprite;
    public Sprite disableSlotSprite;
    public Image[] equipSlotImages = new Image[4];

    [Header("Weapon")]
    public UI_WeaponIcon weaponIcon;

    [Header("EXP")]
    public UI_EXPButton expBar;

    private UnitAvatar playerAvatar;
    private LevelController levelController;
    private MiracleController miracleController;
    private FarmAbilityController abilityController;
    private WeaponControllerSimple weaponController;
    private SkillController skillController;
    private AvatarStatsHooker hooker;

    [Header("Rename")]
    public UI_RenameButton renameButton;

    /// <summary>
    /// OnOpened reads playerAvatar, levelController, hooker and miracleController without null
    /// checks, so this must run on the player object before the panel opens. Only the weapon
    /// controller is checked for presence.
    /// </summary>
    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<UnitAvatar>();
        playerAvatar.customStats.Callback += Refresh;
        playerAvatar.OnMoveSpeedValueChangedClientside += Refresh_MoveSpeed;

        levelController = playerObject.GetComponent<LevelController>();
        expBar.levelController = levelController;

        miracleController = playerObject.GetComponent<MiracleController>();
        abilityController = playerObject.GetComponent<FarmAbilityController>();
        abilityController.equipInfo.Callback += Refresh;

        weaponController = playerObject.GetComponent<WeaponControllerSimple>();
        if (weaponController)
        {
            weaponController.OnWeaponEquippeedClientside += OnWeaponUpdated;
            // Sets the icon from the weapon already equipped, so it is correct before any equip
            // event arrives.
            weaponIcon.SetWeapon(weaponController.currentWeapon);
            weaponIcon.OnSelected += OpenWeaponTooltip;
            weaponIcon.OnDeselected += CloseWeaponTooltip;
        }

        skillController = playerObject.GetComponent<SkillController>();
        hooker = playerObject.GetComponent<AvatarStatsHooker>();
        // SetAvatar also calls UpdateStats, so each row gets a value as soon as the panel
        // connects.
        foreach (UI_StatusTooltipOpener ele in statElements)
            ele.SetAvatar(hooker);

        renameButton.renameCallback += Refresh_Rename;
    }

    private void Refresh_Rename(string name)
    {
        characterNameText.text = name;
    }

    /// <summary>
    /// Dereferences playerAvatar and abilityController, so it must follow a Connect on the same
    /// player object; it removes the handlers Connect added.
    /// </summary>
    public void Disconnect()
    {
        playerAvatar.OnMoveSpeedValueChangedClientside -= Refresh_MoveSpeed;
        playerAvatar.customStats.Callback -= Refresh;
        playerAvatar = null;

        levelController = null;
        expBar.levelController = null;

        skillController = null;

        abilityController.equipInfo.Callback -= Refresh;
        abilityController = null;

        miracleController = null;

        if (weaponController)
        {
            weaponController.OnWeaponEquippeedClientside -= OnWeaponUpdated;
            weaponController = null;
        }

        weaponIcon.OnSelected -= OpenWeaponTooltip;
        weaponIcon.OnDeselected -= CloseWeaponTooltip;


        renameButton.renameCallback -= Refresh_Rename;
    }

    public override void OnOpened()
    {
        base.OnOpened();

        foreach (UI_StatusTooltipOpener ele in statElements)
            ele.UpdateStats();

        // For example, a currentLevel of 5 shows "LV 5".
        levelText.text = $"LV {levelController.currentLevel}";
        characterNameText.text = playerAvatar.Name;

        foreach (UI_StatsCategory category in categories)
        {
            if (hooker.HasCategory(category.categoryName))
            {
                category.gameObject.SetActive(true);
                category.UpdateStats(hooker);
            }
            else
                category.gameObject.SetActive(false);
        }

        // With no weapon controller or no equipped weapon, every weapon category is hidden;
        // otherwise only those whose relatedWeapon matches the weapon's type are shown and filled.
        foreach (UI_StatsWeaponCategory category in weaponCategories)
        {
            if (weaponController && weaponController.currentWeapon &&
                weaponController.currentWeapon.weaponType == category.relatedWeapon)
            {
                category.gameObject.SetActive(true);
                category.UpdateStats(hooker, weaponController);
            }
            else
                category.gameObject.SetActive(false);
        }

        {
            // Unity's Destroy takes effect at the end of the frame, so old buttons are dropped
            // from the list here and one new button is made per miracle.
            foreach (UI_MiracleButton button in generatedMiracleButtons)
            {
                Destroy(button.gameObject);
            }

            generatedMiracleButtons.Clear();

            foreach (Miracle miracle in miracleController.miracles)
            {
                UI_MiracleButton inst = Instantiate(miracleButtonPrefab, miracleContentsZone);
                inst.Initialize(miracle);
                generatedMiracleButtons.Add(inst);
            }
        }

        // The ability section starts hidden on every open.
        ability.SetActive(false);

        // Each open starts on the first tab.
        SelectTab(0);
    }

    public override void OnClosed()
    {
        base.OnClosed();
        {
            foreach (UI_MiracleButton button in generatedMiracleButtons)
            {
                Destroy(button.gameObject);
            }

            generatedMiracleButtons.Clear();
        }
    }

    public void SelectTab(int idx)
    {
        // The tab reports the object to focus, and it becomes the inherited defaultSelectable for
        // controller navigation.
        tab.SelectTab(idx, out GameObject selectable);
        defaultSelectable = selectable;
    }

    /// <summary>
    /// Mirror dictionary callback; the operation, key and value are ignored and the whole stat
    /// display is redrawn.
    /// </summary>
    private void Refresh(SyncIDictionary<string, int>.Operation op, string key, int item)
    {
        Refresh();
    }

    private void Refresh_MoveSpeed(float obj)
    {
        Refresh();
    }

    /// <summary>
    /// Redraws the same stat rows and categories as OnOpened; the level text, name and miracle
    /// buttons are left as they are.
    /// </summary>
    private void Refresh()
    {
        foreach (UI_StatusTooltipOpener ele in statElements)
            ele.UpdateStats();

        foreach (UI_StatsCategory category in categories)
        {
            if (hooker.HasCategory(category.categoryName))
            {
                category.gameObject.SetActive(true);
                category.UpdateStats(hooker);
            }
            else
                category.gameObject.SetActive(false);
        }

        foreach (UI_StatsWeaponCategory category in weaponCategories)
        {
            if (weaponController && weaponController.currentWeapon &&
                weaponController.currentWeapon.weaponType == category.relatedWeapon)
            {
                category.gameObject.SetActive(true);
                category.UpdateStats(hooker, weaponController);
            }
            else
                category.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Mirror list callback for the equip list; any add, remove or set rebuilds every ability icon.
    /// </summary>
    private void Refresh(SyncList<FarmAbilityController.EquipInfo>.Operation op, int itemIndex,
        FarmAbilityController.EquipInfo oldItem,
        FarmAbilityController.EquipInfo newItem)
    {
        UpdateAbility();
    }

    private void UpdateAbility()
    {
        {
            foreach (UI_AbilityIcon icon in generatedAbilityIcons)
            {
                Destroy(icon.gameObject);
            }

            generatedAbilityIcons.Clear();

            // One icon per equip entry in list order; the ability asset is looked up by the
            // entry's id and the entry's tier is passed in.
            for (int i = 0; i < abilityController.equipInfo.Count; i++)
            {
                UI_AbilityIcon inst = Instantiate(abilityIconPrefab, abilityContentsZone);
                FarmAbility data = FarmAbilityDatabase.FindAbilityPrefab(abilityController.equipInfo[i].id);
                inst.Initialize(abilityController, data, abilityController.equipInfo[i].tier);
                inst.tooltipParent = abilityTooltipParent;
                generatedAbilityIcons.Add(inst);
            }
        }
    }

    private void OnWeaponUpdated(WeaponSimple weapon)
    {
        weaponIcon.SetWeapon(weapon);
    }

    /// <summary>
    /// The tooltip is anchored at the weapon icon, offset by half its size, and shows the weapon
    /// the selected icon holds.
    /// </summary>
    private void OpenWeaponTooltip(UI_WeaponIcon target)
    {
        if (target.Weapon && target.Weapon)
            UIManager.Instance.GetElement<UI_WeaponTooltip>().Open(target, weaponIcon.rectTransform,
                weaponIcon.rectTransform.sizeDelta * 0.5f, target.Weapon);
    }

    private void CloseWeaponTooltip(UI_WeaponIcon target)
    {
        // Closing only clears the icon's Showing flag.
        target.Showing = false;
    }
}
