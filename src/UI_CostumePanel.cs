/*
 * Builds and drives a costume selection panel. On opening it indexes unlock rules by costume,
 * fills a list with one element per visible costume, and wires each element's select, deselect and
 * click events back to the panel. Selecting an element redraws a tooltip showing clear rank,
 * flavor text, starting weapon, stats, starting items and, when dyeing is switched on, a row of
 * skin icons. Clicking an unlocked costume equips it on the connected player and saves it, while
 * skin icons call back into EquipSkin to equip or buy a skin. Connect must run before opening,
 * since OnOpened reads the avatar's current costume.
 */
using FMODUnity;
using Steamworks;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_CostumePanel : UIBase, IUIPlayerSettable
{
    /// <summary>
    /// Skin icons for the costume shown in the tooltip; UpdateData destroys and rebuilds them on
    /// every call and keeps them only when the costume has more than one skin.
    /// </summary>
    public List<UI_CostumeSkinIcon> skinIcons = new List<UI_CostumeSkinIcon>();
    [Header("Skins")]
    public UI_CostumeSkinIcon skinIconPrefab;
    public RectTransform skinContentsZone;
    public StudioEventEmitter purchaseSound;
    public StudioEventEmitter equipSound;
    public LocalizedString notEnoughSapphireText = new LocalizedString("SystemMessage_NotEnoughSapphire");
    public LocalizedString skinPurchaseText = new LocalizedString("UI_CostumePanel_SkinPurchase");
    public LocalizedString skinPurchaseSuccessText = new LocalizedString("SystemMessage_SkinPurchase");
    [Header("Costume Skin Tutorial")]
    public LocalizedString costumeSkinTutorialTitle = new LocalizedString("TutorialMessageBoxTitle_CostumeSkin");
    public RectTransform[] costumeSkinTutorialImagePrefab = new RectTransform[0];
    public RectTransform[] costumeSkinTutorialTextPrefab = new RectTransform[0];
    [Header("List")]
    public RectTransform contentsZone;
    public UI_CostumeListElement costumeListElementPrefab;
    /// <summary>
    /// Elements created in OnOpened; Clear unsubscribes their events and destroys them.
    /// </summary>
    List<UI_CostumeListElement> costumeListElements = new List<UI_CostumeListElement>();
    /// <summary>
    /// Starting item icons of the current tooltip, destroyed and rebuilt on each UpdateData call.
    /// </summary>
    List<UI_ItemIcon> startingItemIcons = new List<UI_ItemIcon>();
    [Header("Tooltip")]
    public Image tooltipBackgroundImage;
    public Sprite normalSprite;
    public Sprite silverSprite;
    public Sprite goldSprite;
    public Sprite platinumSprite;
    public TextMeshProUGUI tooltipNameText;
    public TextMeshProUGUI tooltipFlavortextText;
    public TextMeshProUGUI tooltipEffectText;
    public Image tooltipIconImage;
    public RectTransform tooltipEquippedCursor;
    public GameObject tooltipLocked;
    public TextMeshProUGUI tooltipUnlockConditionText;
    public GameObject hardModeValue;
    public TextMeshProUGUI hardModeValueText;
    [Header("Tooltip : Starting Weapon")]
    public LocalizedString startingWeaponTitle = new LocalizedString("UI_CostumePanel_StartingWeapon");
    public LocalizedString startingWeaponOnly = new LocalizedString("UI_CostumePanel_StartingWeaponOnly");
    [Header("Tooltip : Starting Item")]
    public RectTransform startingItem;
    public RectTransform startingItemContentsZone;
    public UI_ItemIcon startingItemIcon;
    [Header("Costume Tutorial")]
    public LocalizedString popupTitle;
    public RectTransform[] popupImagePrefabs = new RectTransform[0];
    public RectTransform[] popupTextPrefabs = new RectTransform[0];
    [Header("Scroll")]
    public AutoScrollRect tooltipScrollRect;

    /// <summary>
    /// Maps a costume to the unlock entity naming it; when several entities name the same costume,
    /// the last one in the unlockables list wins.
    /// </summary>
    Dictionary<CostumeEntity, CostumeUnlockEntity> costumeUnlockInstances = new Dictionary<CostumeEntity, CostumeUnlockEntity>();

    PlayerAvatar playerAvatar;
    PlayerSpawner playerSpawner;
    PlayerLocalDataStorage playerLocalDataStorage;
    WeaponControllerSimple playerWeaponController;

    public override void OnOpened()
    {
        base.OnOpened();

        // Rebuilt on every open so the unlock condition text follows the current unlockables; null
        // entries and entries without a costume are skipped.
        costumeUnlockInstances.Clear();
        foreach(CostumeUnlockEntity instance in CombatManager.Instance.unlockables)
        {
            if (instance == null) continue;
            if (instance.unlockCostume == null) continue;

            costumeUnlockInstances[instance.unlockCostume] = instance;
        }

        // Removes any elements still present before new ones are instantiated, so the list never
        // holds duplicates.
        Clear();

        foreach(CostumeEntity costume in CostumeDatabase.GetAll())
        {
            // Skip Hidden Costume
            if(costume.costumeType == ECostumeUnlockType.Hidden)
            {
                // Hidden costumes appear in the list only after they have been unlocked.
                if (!CostumeDatabase.IsUnlocked(costume.id)) continue;
            }

            // Skip Dungreed Costume
            if(costume.costumeType == ECostumeUnlockType.Dungreed)
            {
                // Dungreed-type costumes are listed only when the Steam manager exists, Steam is
                // initialized and it reports a subscription to the app id below; any exception
                // from these calls is logged and the costume is left out.
                bool hasDlc = false;

                try
                {
                    if (SingletonObject.Find("SteamManager") && SteamManager.Initialized)
                    {
                        if (SteamApps.BIsSubscribedApp(new AppId_t(753420)))
                        {
                            hasDlc = true;
                        }
                    }
                }
                catch(System.Exception ex)
                {
                    Debug.LogError(ex);
                }

                if (!hasDlc) continue;
            }

            UI_CostumeListElement e = Instantiate<UI_CostumeListElement>(costumeListElementPrefab, contentsZone);
            // The same three handlers are removed in Clear before the element is destroyed.
            e.OnSelected += HandleSelection;
            e.OnDeselected += HandleDeselection;
            e.OnClicked += HandleClick;
            e.Initialize(costume);
            costumeListElements.Add(e);
        }

        // Marks the player's current costume in the list and fills the tooltip for it.
        UpdateCurrentPlayerCostume(playerAvatar.currentCostume, playerAvatar.currentCostumeSkin);

        // The first listed costume becomes the default selection; with an empty list
        // defaultSelectable stays null as set by Clear.
        if (costumeListElements.Count > 0)
            defaultSelectable = costumeListElements[0].gameObject;

        // Invoke finds OpenTutorial by name half a second after opening, so renaming the method
        // silently stops the tutorial.
        Invoke("OpenTutorial", 0.5f);
    }

    /// <summary>
    /// Shows the skin tutorial box and clears its save flag so it is not shown again; called
    /// directly or from the costume tutorial's close callback.
    /// </summary>
    void OpenSkinTutorial()
    {
        {
            UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(
                costumeSkinTutorialTitle.ToString(),
                costumeSkinTutorialImagePrefab,
                costumeSkinTutorialTextPrefab,
                null);

            SaveManager.Current.SetBool("CostumeSkinTutorial", false);
            SaveManager.Save();
        }
    }

    /// <summary>
    /// Picks tutorials from two save flags that default to true: neither pending returns; only skin
    /// pending opens it at once; both pending opens the costume tutorial and queues the skin one
    /// 0.25 seconds after it closes; only costume pending opens it alone. The costume flag is
    /// cleared when its box opens.
    /// </summary>
    void OpenTutorial()
    {
        bool costumeTutorial = SaveManager.Current.GetBool("CostumeTutorial", true);
        // The skin tutorial counts as pending only while the CostumeDyeing switch is on.
        bool skinTutorial = SwitchManager.GetDestinySwitch("CostumeDyeing", false) && SaveManager.Current.GetBool("CostumeSkinTutorial", true);

        if (!costumeTutorial && !skinTutorial) return;

        if(!costumeTutorial)
        {
            OpenSkinTutorial();
            return;
        }

        if (skinTutorial)
        {
            UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(
                popupTitle.ToString(),
                popupImagePrefabs,
                popupTextPrefabs,
                () =>
                {
                    Invoke("OpenSkinTutorial", 0.25f);
                });
        }
        else
        {
            UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(
                popupTitle.ToString(),
                popupImagePrefabs,
                popupTextPrefabs,
                null);
        }

        SaveManager.Current.SetBool("CostumeTutorial", false);
        SaveManager.Save();
    }

    public override void OnClosed()
    {
        base.OnClosed();

        // Destroys the list elements so none remain after the panel closes.
        Clear();
    }

    /// <summary>
    /// Caches the player's avatar, weapon controller, spawner and local data components from the
    /// given object for the equip and refresh methods.
    /// </summary>
    public void Connect(GameObject playerObject)
    {
        this.playerAvatar = playerObject.GetComponent<PlayerAvatar>();
        this.playerWeaponController = playerObject.GetComponent<WeaponControllerSimple>();
        this.playerSpawner = playerObject.GetComponent<PlayerSpawner>();
        this.playerLocalDataStorage = playerObject.GetComponent<PlayerLocalDataStorage>();
    }

    /// <summary>
    /// The equip and refresh paths check the avatar before acting on the player, so after this call
    /// they skip it.
    /// </summary>
    public void Disconnect()
    {
        this.playerAvatar = null;
        this.playerWeaponController = null;
        this.playerSpawner = null;
    }

    void Clear()
    {
        foreach (UI_CostumeListElement element in costumeListElements)
        {
            element.OnSelected -= HandleSelection;
            element.OnDeselected -= HandleDeselection;
            element.OnClicked -= HandleClick;
            Destroy(element.gameObject);
        }
        costumeListElements.Clear();
        defaultSelectable = null;
    }

    /// <summary>
    /// Selecting a list element redraws the tooltip for its costume.
    /// </summary>
    void HandleSelection(UI_CostumeListElement e)
    {
        UpdateData(e.Costume);
    }

    void HandleDeselection(UI_CostumeListElement e)
    {

    }

    /// <summary>
    /// Rebuilds the whole tooltip for one costume, or a blank one when costume is null. Order:
    /// background from clear rank, old item and skin icons destroyed, text and icon by unlock
    /// state, lock overlay and condition, effect lines and starting items, equipped cursor, then
    /// the skin row. Called on selection and from UpdateCurrentPlayerCostume.
    /// </summary>
    void UpdateData(CostumeEntity costume)
    {
        if (costume)
        {
            // Clear rank saved per costume id: 1 gives silver, 2 gold, 3 platinum; 0 or any other
            // value uses the normal sprite.
            int costumeCleared = SaveManager.Current.GetInt("CostumeCleared_" + costume.id, 0);
            switch(costumeCleared)
            {
                case 1:
                    tooltipBackgroundImage.enabled = true;
                    tooltipBackgroundImage.sprite = silverSprite;
                    break;
                case 2:
                    tooltipBackgroundImage.enabled = true;
                    tooltipBackgroundImage.sprite = goldSprite;
                    break;
                case 3:
                    tooltipBackgroundImage.enabled = true;
                    tooltipBackgroundImage.sprite = platinumSprite;
                    break;
                default:
                    tooltipBackgroundImage.sprite = normalSprite;
                    break;
            }
        }
        else
        {
            tooltipBackgroundImage.sprite = normalSprite;
        }

        foreach (UI_ItemIcon item in startingItemIcons)
        {
            if (item)
                Destroy(item.gameObject);
        }
        startingItemIcons.Clear();

        foreach (UI_CostumeSkinIcon icon in skinIcons)
        {
            if (icon)
                Destroy(icon.gameObject);
        }
        skinIcons.Clear();

        startingItem.gameObject.SetActive(false);

        // Unlocked means Default or Dungreed type, recorded unlocked in the database, or the
        // screen fader in test mode; a null costume is never unlocked.
        bool costumeIsUnlocked = costume && (costume.costumeType == ECostumeUnlockType.Default || costume.costumeType == ECostumeUnlockType.Dungreed || CostumeDatabase.IsUnlocked(costume.id) || (ScreenFader.Instance && ScreenFader.Instance.IsTestMode));

        // The name is blanked here and set again only in the skin section for an unlocked costume,
        // so a locked one shows no name.
        tooltipNameText.text = "";

        if (costumeIsUnlocked)
        {
            tooltipFlavortextText.text = costume ? costume.aFlavorText.ToString() : "";
            tooltipIconImage.sprite = costume ? costume.icon : null;

            // A saved hard-mode best above zero shows the badge with that number; zero or no saved
            // value hides it.
            int highestPointHardMode = SaveManager.Current.GetInt("HardModeClearedHighestPoint_Costume_" + costume.id, 0);
            if(highestPointHardMode > 0)
            {
                hardModeValueText.text = highestPointHardMode.ToString();
                hardModeValue.SetActive(true);
            }
            else
            {
                hardModeValue.SetActive(false);
            }
        }
        else
        {
            tooltipFlavortextText.text = "";
            tooltipIconImage.sprite = null;
            hardModeValue.SetActive(false);
        }

        // The lock overlay shows for costumes not recorded as unlocked unless their type is
        // Default or Dungreed; unlike costumeIsUnlocked, test mode does not hide it.
        tooltipLocked.SetActive(!CostumeDatabase.IsUnlocked(costume?.id ?? "") && costume?.costumeType != ECostumeUnlockType.Default && costume?.costumeType != ECostumeUnlockType.Dungreed);
        if(!CostumeDatabase.IsUnlocked(costume?.id ?? ""))
        {
            if(costume?.costumeType != ECostumeUnlockType.Default)
            {
                if(costume?.costumeType != ECostumeUnlockType.Dungreed)
                {
                    // A costume with no matching unlock entity shows a question-mark placeholder
                    // as its condition.
                    if(costumeUnlockInstances.TryGetValue(costume, out CostumeUnlockEntity unlockInstance))
                    {
                        tooltipUnlockConditionText.text = unlockInstance.GetUnlockConditionString();
                    }
                    else
                    {
                        tooltipUnlockConditionText.text = "???";
                    }
                }
            }
        }

        // Resizes the icon to its sprite's preferred size, after the sprite has been assigned
        // above.
        tooltipIconImage.rectTransform.sizeDelta = new Vector2(tooltipIconImage.preferredWidth, tooltipIconImage.preferredHeight);

        // Each effect becomes one line of a dash followed by text in a 10-unit indent tag; TrimEnd
        // drops the final line break before the text is assigned.
        StringBuilder effTextBuilder = new StringBuilder();

        if (costume && costumeIsUnlocked)
        {
            // Starting Weapon
            if (costume.defaultWeapon)
            {
                // The weapon name is wrapped in a yellow color tag and passed to Loc.Convert with
                // the localized title under the WEAPON key.
                effTextBuilder.AppendLine("- <indent=10>" + Loc.Convert(startingWeaponTitle.ToString(), "WEAPON", "<color=yellow>" + costume.defaultWeapon.aName.ToString() + "</color>", true) + "</indent>");
            }

            // Only Starting Weapon
            if (costume.onlyCanUseDefaultWeapon)
            {
                effTextBuilder.AppendLine("- <indent=10><color=red>" + startingWeaponOnly.ToString() + "</color></indent>");
            }

            // Stats
            foreach (string eff in costume.stats)
            {
                // Stat strings the status database cannot turn into an instance are left out of
                // the effect text.
                StatusInstance stat = StatusDatabase.CreateStatusEntity(eff);
                if (stat != null)
                {
                    effTextBuilder.AppendLine("- <indent=10>" + KeywordDatabase.Convert(stat.ToString(false, true, true), true) + "</indent>");
                }
            }

            bool hasStartingItem = false;
            // One icon per starting item, each shown with a count of one; the section stays hidden
            // when the costume lists none.
            foreach(ItemEntity item in costume.startingItems)
            {
                UI_ItemIcon itemIcon = Instantiate<UI_ItemIcon>(startingItemIcon, startingItemContentsZone);
                itemIcon.SetItem(new ItemMetadata(-1, item.id, 1), null);
                startingItemIcons.Add(itemIcon);
                hasStartingItem = true;
            }
            startingItem.gameObject.SetActive(hasStartingItem);
        }
        else
        {
            startingItem.gameObject.SetActive(false);
        }

        tooltipEffectText.text = effTextBuilder.ToString().TrimEnd();

        // The equipped cursor shows only when this costume is the avatar's current one.
        tooltipEquippedCursor.gameObject.SetActive(costume && playerAvatar && playerAvatar.currentCostume == costume.id ? true : false);

        if (tooltipScrollRect != null)
        {
            tooltipScrollRect.StartAutoScroll();
        }

        if (costume)
        {
            if (costumeIsUnlocked)
            {
                // With dyeing on, skin icons replace the large icon. Each icon compares against
                // the saved skin for this costume, or the database default when none is saved; the
                // tooltip name becomes that skin's name, or the costume name when the id matches
                // no skin.
                if (SwitchManager.GetDestinySwitch("CostumeDyeing", false))
                {
                    tooltipIconImage.gameObject.SetActive(false);

                    List<CostumeSkinEntity> skins = CostumeDatabase.GetAllRelatedSkins(costume.id);
                    foreach(CostumeSkinEntity skin in skins)
                    {
                        UI_CostumeSkinIcon skinIcon = Instantiate<UI_CostumeSkinIcon>(skinIconPrefab, skinContentsZone);
                        skinIcon.Initialize(this, costume, skin);

                        string skinId = SaveManager.Current.GetString("PlayerCostume_CurrentSkin_" + costume.id, "");
                        if(string.IsNullOrWhiteSpace(skinId))
                        {
                            CostumeSkinEntity defaultSkin = CostumeDatabase.FindDefaultCostumeSkin(costume.id);
                            if(defaultSkin)
                            {
                                skinId = defaultSkin.skinID;
                            }
                        }

                        if(CostumeDatabase.GetCostumeSkinByID(skinId))
                        {
                            tooltipNameText.text = CostumeDatabase.GetCostumeSkinByID(skinId).aName.ToString();
                        }
                        else
                        {
                            tooltipNameText.text = costume.aName.ToString();
                        }

                        skinIcon.SetEquipped(skinId);

                        skinIcons.Add(skinIcon);
                    }

                    // A costume with exactly one skin gets no skin row: its single icon is
                    // destroyed and the large icon shown again.
                    if(skins.Count == 1)
                    {
                        foreach (UI_CostumeSkinIcon icon in skinIcons)
                        {
                            if (icon)
                                Destroy(icon.gameObject);
                        }
                        skinIcons.Clear();

                        tooltipIconImage.gameObject.SetActive(true);
                    }
                }
                else
                {
                    tooltipIconImage.gameObject.SetActive(true);
                    tooltipNameText.text = costume.aName.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Equips the clicked costume if it passes the same unlock rules as the tooltip, or in test
    /// mode. The skin comes from the save, falling back to the costume's default skin; avatar,
    /// weapon and player data change only with both avatar and local data present, while list
    /// cursors and the saved costume id update regardless.
    /// </summary>
    void HandleClick(UI_CostumeListElement e)
    {
        if (!(e.Costume.costumeType == ECostumeUnlockType.Default || e.Costume.costumeType == ECostumeUnlockType.Dungreed || CostumeDatabase.IsUnlocked(e.Costume.id)))
        {
            if (!ScreenFader.Instance || !ScreenFader.Instance.IsTestMode)
            {
                return;
            }
        }


        string currentSkin = SaveManager.Current.GetString("PlayerCostume_CurrentSkin_" + e.Costume.id, "");

        if (playerAvatar && playerLocalDataStorage)
        {
            if(string.IsNullOrWhiteSpace(currentSkin))
            {
                CostumeSkinEntity defaultCostumeSkin = CostumeDatabase.FindDefaultCostumeSkin(e.Costume.id);
                if(defaultCostumeSkin)
                {
                    currentSkin = defaultCostumeSkin.skinID;
                }
            }

            playerAvatar.EquipCostume(e.Costume.id, currentSkin);

            // A costume with its own starting weapon equips it; otherwise the player's stored
            // default weapon is equipped.
            if (e.Costume.defaultWeapon)
            {
                playerWeaponController.EquipWeapon(false, e.Costume.defaultWeapon.id);
            }
            else
            {
                playerWeaponController.EquipWeapon(false, playerLocalDataStorage.defaultWeapon);
            }

            playerLocalDataStorage.NetworkdefaultCostume = e.Costume.id;
            playerLocalDataStorage.NetworkdefaultCostumeSkin = currentSkin;
        }

        UpdateCurrentPlayerCostume(e.Costume.id, currentSkin);
        SaveManager.Current.SetString("PlayerCostume", e.Costume.id);
        SaveManager.Save();
    }

    /// <summary>
    /// Called by a skin icon when clicked. Default-type or already purchased skins are equipped
    /// and, when the id resolves to a skin, saved as this costume's current skin. Otherwise a
    /// yes/no box offers the skin at its price; on yes with enough sapphire the balance drops and
    /// is saved, the skin is flagged purchased and equipped the same way.
    /// </summary>
    public void EquipSkin(UI_CostumeSkinIcon icon)
    {
        bool purchased = SaveManager.Current.GetBool("SkinPurchased_" + icon.skin.skinID, false);

        if (icon.skin.unlockType == CostumeSkinEntity.ECostumeUnlockType.Default || purchased == true)
        {
            if (playerAvatar)
            {
                playerAvatar.EquipCostume(icon.costume.id, icon.skin.skinID);
                UpdateCurrentPlayerCostume(icon.costume.id, icon.skin.skinID);
                equipSound.Play();

                CostumeSkinEntity costume = CostumeDatabase.GetCostumeSkinByID(icon.skin.skinID);
                if(costume)
                {
                    playerLocalDataStorage.NetworkdefaultCostume = icon.costume.id;
                    playerLocalDataStorage.NetworkdefaultCostumeSkin = icon.skin.skinID;

                    SaveManager.Current.SetString("PlayerCostume_CurrentSkin_" + icon.costume.id, costume.skinID);
                    SaveManager.Save();

                    tooltipNameText.text = costume.aName.ToString();
                }
                else
                {
                    tooltipNameText.text = icon.costume.aName.ToString();
                }
            }
        }
        else
        {
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(
                Loc.Convert(skinPurchaseText.ToString(), "COST", icon.skin.purchasePrice.ToString()),
                () =>
                {
                    int purchasePrice = icon.skin.purchasePrice;
                    // Example: with 120 sapphire and a price of 100 the balance becomes 20 and is
                    // written to the save; with 80 the purchase is refused and nothing changes.
                    if (playerLocalDataStorage.sapphire >= purchasePrice)
                    {
                        playerLocalDataStorage.Networksapphire = playerLocalDataStorage.sapphire - purchasePrice;
                        SaveManager.Current.SetInt("Sapphire", playerLocalDataStorage.sapphire);
                        SaveManager.Current.SetBool("SkinPurchased_" + icon.skin.skinID, true);

                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(skinPurchaseSuccessText.ToString(), 2f);

                        purchaseSound.Play();

                        // Hides the price badge on this icon without rebuilding the skin row.
                        icon.UpdatePurchased(true);

                        if (playerAvatar)
                        {
                            playerAvatar.EquipCostume(icon.costume.id, icon.skin.skinID);
                            UpdateCurrentPlayerCostume(icon.costume.id, icon.skin.skinID);

                            CostumeSkinEntity costume = CostumeDatabase.GetCostumeSkinByID(icon.skin.skinID);
                            if(costume)
                            {
                                playerLocalDataStorage.NetworkdefaultCostume = icon.costume.id;
                                playerLocalDataStorage.NetworkdefaultCostumeSkin = icon.skin.skinID;

                                SaveManager.Current.SetString("PlayerCostume_CurrentSkin_" + icon.costume.id, costume.skinID);
                                SaveManager.Save();

                                tooltipNameText.text = costume.aName.ToString();
                            }
                            else
                            {
                                tooltipNameText.text = icon.costume.aName.ToString();
                            }
                        }

                        SaveManager.Save();
                    }
                    else
                    {
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughSapphireText.ToString(), 2f);
                    }
                },
                null,
                false);
        }
    }

    /// <summary>
    /// Without an avatar nothing happens. Otherwise it moves the equip cursor to the element whose
    /// costume id matches, redraws the tooltip for it, then marks the matching skin icon; after a
    /// match, UpdateData has already rebuilt skinIcons, so the last loop marks icons of the
    /// equipped costume.
    /// </summary>
    void UpdateCurrentPlayerCostume(string costumeName, string skinID)
    {
        if (playerAvatar)
        {
            foreach (UI_CostumeListElement element in costumeListElements)
            {
                bool isEquipped = element.Costume.id == costumeName;
                element.SetEquipCursor(isEquipped);

                if(isEquipped)
                {
                    UpdateData(element.Costume);
                }
            }

            foreach(UI_CostumeSkinIcon item in skinIcons)
            {
                item.SetEquipped(skinID);
            }
        }
    }
}
