/*
 * Shows whatever item sits in one (X, Y) cell of a GridInventory as a Unity UI slot, and passes
 * pointer, drag, drop and selection events on to subscribers. SetItemReference binds the cell and
 * calls UpdateIcon, which looks the item's entity up in ItemDatabase and sets the icon,
 * background, sub-icons, quantity text and material. After that, Update reads the item again every
 * frame to keep the rotation and disabled material current. It also eases the pop-in scale, the
 * white flash, the condition-lock pulse and the selection highlight, each through its own alpha
 * field. Level text is handled separately by SetLevel and SetMaxLevel through UpdateLevel.
 * Dragging goes through the UI_NewItemPicker elements of UIManager, and OnDisable releases any
 * pick-up that still points at this icon.
 */
#region

using System;
using HeathenEngineering.SteamworksIntegration.API;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#endregion

public class UI_NewInventoryIcon : MonoBehaviour,
    IPointerDownHandler,
    IPointerUpHandler,
    IPointerClickHandler,
    IBeginDragHandler,
    IDragHandler,
    IEndDragHandler,
    IDropHandler,
    ISelectHandler,
    IDeselectHandler,
    IUITooltipOpener
{
    //Cache
    private RectTransform _rectTransform;
    /// <summary>
    /// Casts transform once and caches it; Unity's bool check on the cached reference means a
    /// destroyed reference is fetched again.
    /// </summary>
    public RectTransform rectTransform => _rectTransform ? _rectTransform : _rectTransform = (RectTransform)transform;

    public Image iconImage;
    public Image whiteIconImage;
    public Image[] subIconImages;
    public Image bgImage;
    public Image dualBgImage;
    public Image warningImage;
    public TextMeshProUGUI powerText;
    public TextMeshProUGUI multiplyText;
    public TextMeshProUGUI quantityText;
    public TextMeshProUGUI nameText;
    public bool useNameColor;

    /// <summary>
    /// A value of -1 means no maximum: UpdateLevel then shows a signed level instead of
    /// "current/max" and never uses the over-level or max-level colours.
    /// </summary>
    private int maxLevelValue = -1;

    /// <summary>
    /// Shown as "*N" only when positive.
    /// </summary>
    private int currentMultiplyValue;
    private int currentLevelValue;


    /// <summary>
    /// Quarter turns copied from the stone tablet; the icon's z angle is this times 90 degrees.
    /// </summary>
    public int rotation;

    //Virtual Level
    [Header("Virtual Level")]
    public bool showLevel = true;

    //Rarity BG
    [Header("Rarity BG")]
    public bool useRarityBG;

    public Sprite commonBGSprite;
    public Sprite uncommonBGSprite;
    public Sprite rareBGSprite;
    public Sprite legendBGSprite;

    //Rarity & Charm BG
    [Header("Rarity Charm BG")]
    public Sprite charmBGSprite_Common;

    public Sprite charmBGSprite_Uncommon;
    public Sprite charmBGSprite_Rare;
    public Sprite charmBGSprite_Legend;
    public Sprite charmBGSprite_UncommonDual;
    public Sprite charmBGSprite_RareDual;
    public Sprite charmBGSprite_LegendDual;

    //Type BG
    [Header("Type BG")]
    public Sprite stoneTabletBGSprite;

    public Sprite miscBGSprite;
    public Sprite defaultBGSprite;

    //Virtual Level
    private int virtualLevel;

    //Flashing Icon
    [Header("Flashing Icon")]
    public bool isIconFlashing;

    /// <summary>
    /// Played in a loop by Update, which uses the time of the last key as the loop period.
    /// </summary>
    public AnimationCurve flashCurve = new();
    /// <summary>
    /// CreateFlash sets the RGB and Update eases the alpha; it starts fully transparent, so no
    /// flash shows until one is created.
    /// </summary>
    private Color whiteIconFlashColor = Color.clear;
    private float iconFlashingTimer;

    //Ignore Criteria Visual
    [Header("Ignore Criteria Visual")]
    public RectTransform ignoreCriteriaVisual;

    //Condition Image
    [Header("Condition Image")]
    public Animator2D_UI conditionImage;

    /// <summary>
    /// Both flags are set by UpdateIcon for charms that have criteria; force-unlocked means the
    /// position meets the criteria or is marked in the ignore-criteria matrix.
    /// </summary>
    public bool isConditionLockImageActivated;
    public bool isConditionForceUnlocked;
    public AnimationCurve conditionCurve = new();
    /// <summary>
    /// Alpha starts at 0, so the condition image stays hidden until Update raises it.
    /// </summary>
    private Color conditionImageColor = new(1, 1, 1, 0);
    private float conditionImageTimer;

    //Chain Tied Up Image
    [Header("Chain Tied Up Image")]
    public Animator2D_UI chainTiedUpImage;

    /// <summary>
    /// Drives the chain animator transitions set up in Start, and stops the condition pulse while
    /// true.
    /// </summary>
    public bool isChainTiedUp;

    //Selected Image
    private Color selectedImageColor = new(0.5f, 1f, 0.9f, 0);

    /// <summary>
    /// The highlight colour's alpha is set to 1 by ActivateSeletedImage and fades in Update once
    /// isSelected is false.
    /// </summary>
    [Header("Selected Image")] public Animator2D_UI selectedImage;
    public bool isSelected;

    //Disabled Material
    [Header("Disabled Material")] public bool isDisabledMaterialApplied;
    public Material disabledMaterial;

    //Colorblind mode for stone tablet
    [Header("Colorblind mode for tablet")] 
    public Material tabletMaterial;
    public Material tabletMaterial_Colorblind;

    /// <summary>
    /// UpdateLevel uses the plain colour when the ColorblindMode option is 0 and the _Colorblind
    /// variant otherwise.
    /// </summary>
    public Color maxLevelColor = Color.green;
    public Color maxLevelColor_Colorblind = new Color(0.059f, 0.576f, 1f, 1);
    public Color minusLevelColor = Color.red;
    public Color minusLevelColor_Colorblind = new Color(0.973f, 0.957f, 0.067f, 1);
    public Color overLevelColor = Color.yellow;
    public Color overLevelColor_Colorblind = new Color(0.42f, 0.345f, 0.016f, 1);

    [Header("Mystic Highlight")] public Image mysticHighlightImage;
    public TextMeshProUGUI mysticHighlightText;

    public UI_BratavexButton button;

    //Action
    public event Action OnDragStarted;

    public event Action OnDragEnded;
    public event Action<PointerEventData.InputButton, UI_NewInventoryIcon> OnClick;
    public event Action<UI_NewInventoryIcon> OnSelected;
    public event Action<UI_NewInventoryIcon> OnDeselected;
    public event Action<UI_NewInventoryIcon, PointerEventData> OnDroppedSomething;

    public bool Showing { get; set; }

    public UI_BaseTooltip LastTooltip { get; set; }

    /// <summary>
    /// Inventory, X and Y are set only through SetItemReference.
    /// </summary>
    public GridInventory Inventory { get; private set; }

    public sbyte X { get; private set; }

    public sbyte Y { get; private set; }

    /// <summary>
    /// Looks the item up again on every access, and Update reads it several times per frame; it
    /// returns null when no inventory is bound or the cell is empty.
    /// </summary>
    public NewItemOwnInstance Item
    {
        get
        {
            if (!Inventory)
                return null;
            return Inventory.FindItem(X, Y);
        }
    }

    private void Start()
    {
        // Toggling isConditionForceUnlocked plays UNLOCK into UNLOCKED, and clearing it plays LOCK
        // back to IDLE; the chain animator below follows the same pattern with isChainTiedUp.
        conditionImage.SetTransition(new()
        {
            new("IDLE", "UNLOCK", new(() => isConditionForceUnlocked), false),
            new("UNLOCK", "UNLOCKED", new(() => true), true),
            new("UNLOCKED", "LOCK", new(() => !isConditionForceUnlocked), false),
            new("LOCK", "IDLE", new(() => true), true)
        });
        chainTiedUpImage.SetTransition(new()
        {
            new("IDLE", "TIE", new(() => isChainTiedUp), false),
            new("TIE", "TIEDUP", new(() => true), true),
            new("TIEDUP", "FREE", new(() => !isChainTiedUp), false),
            new("FREE", "IDLE", new(() => true), true)
        });
    }

    private void OnEnable()
    {
        // Falls back to the component on the same object when no button is assigned; the CanSelect
        // veto is added on enable and removed on disable, so only enabled icons take part.
        if (!button)
            button = GetComponent<UI_BratavexButton>();
        button.CanSelect += CanSelect;
    }

    private void OnDisable()
    {
        button.CanSelect -= CanSelect;
        Showing = false;
        isIconFlashing = false;
        whiteIconFlashColor.a = 0;
        // If either picker is still carrying this icon, it is released with PickItemIcon(null,
        // false) so the picker does not keep a disabled icon.
        if (UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentPickedUp == this)
            UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickItemIcon(null, false);
        if (UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentPickedUp == this)
            UIManager.Instance.GetElement<UI_NewItemPicker>().PickItemIcon(null, false);
        if (mysticHighlightImage)
            mysticHighlightImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Snaps the animators that are ready back to their entry state and zeroes the alphas at once,
    /// without waiting for Update's fades.
    /// </summary>
    public void ResetIconAnimation()
    {
        if (conditionImage.IsReady)
            conditionImage.SetEntryState();
        if (chainTiedUpImage.IsReady)
            chainTiedUpImage.SetEntryState();
        whiteIconFlashColor.a = 0;
        whiteIconImage.color = whiteIconFlashColor;
        conditionImageColor.a = 0;
        conditionImage.image.color = conditionImageColor;

        if (selectedImage)
        {
            isSelected = false;
            if (selectedImage.IsReady)
                selectedImage.SetEntryState();
            selectedImageColor.a = 0;
            selectedImage.image.color = selectedImageColor;
        }
    }

    private void Update()
    {
        //Pop up anim
        var scaleValue = iconImage.transform.localScale.x;
        // AddAnimation sets the scale to 2.5, which shrinks at 4.7 per second, so (2.5 - 1) / 4.7
        // gives about 0.32 s back to 1; once it is at or below 1, it is clamped to exactly 1.
        if (scaleValue > 1)
            scaleValue -= Time.deltaTime * 4.7f;
        else scaleValue = 1;
        iconImage.transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);

        //Apply rotation
        if (Item != null)
        {
            // Charm icons are never rotated, and their disabled material follows IsEffectEnabled
            // every frame.
            if (Item.Charm)
            {
                iconImage.rectTransform.localEulerAngles = new Vector3(0, 0, 0);
                ApplyDisabledMaterial(EItemType.Charm, !Item.Charm.IsEffectEnabled);
            }

            if (Item.StoneTablet)
            {
                // For example, a rotation of 3 gives a z angle of 270 degrees.
                rotation = Item.StoneTablet.rotation;
                iconImage.rectTransform.localEulerAngles = new Vector3(0, 0, Item.StoneTablet.rotation * 90);
                ApplyDisabledMaterial(EItemType.StoneTablet, !Item.StoneTablet.IsApplied);
            }
        }
        else
        {
            iconImage.rectTransform.localEulerAngles = new Vector3(0, 0, 0);
        }

        //Animate Flashing Icon
        var whiteIconFlashAlpha = 0f;
        if (isIconFlashing && flashCurve.length > 0)
        {
            iconFlashingTimer += Time.deltaTime;
            // The modulo loops the curve: with the last key at 1.0 and a timer of 2.3, the curve
            // is evaluated at 0.3.
            whiteIconFlashAlpha = flashCurve.Evaluate(iconFlashingTimer % flashCurve.keys[flashCurve.length - 1].time);
        }

        // Eases at 1 alpha per second toward the curve value, or toward 0 when not flashing, so
        // the flash fades rather than jumping.
        whiteIconFlashColor.a = Mathf.MoveTowards(whiteIconFlashColor.a, whiteIconFlashAlpha, Time.deltaTime);
        whiteIconImage.color = whiteIconFlashColor;

        //Animate Condition Image
        var conditionImageAlpha = 0f;

        // Chained icons get no condition pulse; force-unlocked ones hold a steady 0.8 instead of
        // pulsing.
        if (!isChainTiedUp && isConditionLockImageActivated && conditionCurve.length > 0)
        {
            if (!isConditionForceUnlocked)
            {
                if (conditionCurve.length > 0)
                {
                    conditionImageTimer += Time.deltaTime;
                    conditionImageAlpha =
                        conditionCurve.Evaluate(conditionImageTimer % conditionCurve.keys[conditionCurve.length - 1].time);
                }
            }
            else
            {
                conditionImageAlpha = 0.8f;
            }
        }

        // Fades at 1.5 alpha per second, or 3.75 when the lock image is not activated, so a
        // removed condition image clears faster.
        var speed = 1.5f;
        if (!isConditionLockImageActivated)
            speed *= 2.5f;
        conditionImageColor.a = Mathf.MoveTowards(conditionImageColor.a, conditionImageAlpha, Time.deltaTime * speed);
        conditionImage.image.color = conditionImageColor;

        //Selected Image
        if (selectedImage && !isSelected)
        {
            selectedImageColor.a = Mathf.MoveTowards(selectedImageColor.a, 0, Time.deltaTime * 3);
            selectedImage.image.color = selectedImageColor;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Only right clicks raise OnClick here; left clicks reach it through OnButtonClick.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
            OnClick?.Invoke(eventData.button, this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // A left drag on an occupied cell hides the tooltip and picks the icon up, unless the
        // controller picker is already carrying something; OnDragStarted fires for any button,
        // even on an empty cell.
        if (eventData.button == PointerEventData.InputButton.Left)
            if (Item != null)
            {
                Showing = false;

                if (UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentPickedUp == null)
                    UIManager.Instance.GetElement<UI_NewItemPicker>().PickItemIcon(this, true);
            }

        OnDragStarted?.Invoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Clears the picker's pick-up whichever button started the drag.
        UIManager.Instance.GetElement<UI_NewItemPicker>().PickItemIcon(null, true);
        OnDragEnded?.Invoke();
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Subscribers get this icon as the drop target and read what was dropped from eventData.
        OnDroppedSomething?.Invoke(this, eventData);
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected?.Invoke(this);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        // Hides the tooltip when focus leaves the icon.
        Showing = false;
        OnDeselected?.Invoke(this);
    }

    /// <summary>
    /// Binding the cell and calling UpdateIcon happen together, so the visuals always match the
    /// newly bound cell.
    /// </summary>
    public void SetItemReference(GridInventory inventory, sbyte x, sbyte y)
    {
        Inventory = inventory;
        X = x;
        Y = y;
        UpdateIcon();
    }

    public void SetLevel(int level)
    {
        currentLevelValue = level;
        UpdateLevel();
    }

    public void SetMultiplyLevel(int mul)
    {
        currentMultiplyValue = mul;

        // A value of zero or below clears the text.
        if (multiplyText)
            if (currentMultiplyValue > 0)
                multiplyText.text = $"*{currentMultiplyValue}";
            else
                multiplyText.text = "";
    }

    public void SetMaxLevel(int maxLevel)
    {
        maxLevelValue = maxLevel;
        UpdateLevel();
    }

    /// <summary>
    /// Text: hidden when showLevel is false; with no maximum, 3 shows "+3", -2 shows "-2" and 0
    /// shows nothing; with a maximum, it shows "3/5". The colour is set even when the text is
    /// hidden.
    /// </summary>
    private void UpdateLevel()
    {
        //Level color
        if (!showLevel)
        {
            powerText.text = "";
        }
        else if (maxLevelValue < 0)
        {
            if (currentLevelValue == 0)
                powerText.text = "";
            else
                powerText.text = currentLevelValue.ToString("+0;-#");
        }
        else
        {
            powerText.text = currentLevelValue + "/" + maxLevelValue;
        }

        // Checked in order: with a maximum of 5, a level of -1 is red, 6 is yellow, 5 is green and
        // 3 is white; the max-level colour is reachable only when a maximum exists.
        if (currentLevelValue < 0)
        {
            if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
                powerText.color = minusLevelColor;
            else
                powerText.color = minusLevelColor_Colorblind;
        }
        else if (currentLevelValue > maxLevelValue && maxLevelValue >= 0)
        {
            if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
                powerText.color = overLevelColor;
            else
                powerText.color = overLevelColor_Colorblind;
        }
        else if (currentLevelValue == maxLevelValue)
        {
            if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
                powerText.color = maxLevelColor;
            else
                powerText.color = maxLevelColor_Colorblind;
        }
        else
        {
            powerText.color = Color.white;
        }
    }

    public void UpdateIcon()
    {
        if (Inventory == null)
        {
            Debug.LogError("UI_NewInventoryIcon UpdateIcon : Inventory is null");
            return;
        }

        // Reads the cell directly rather than through Item, keeping one lookup for the whole
        // refresh.
        var item = Inventory.FindItem(X, Y);

        if (warningImage)
            warningImage.gameObject.SetActive(false);

        // Rotation is reset before branching, so a cell that no longer holds a tablet loses its
        // old rotation.
        rotation = 0;
        iconImage.rectTransform.localEulerAngles = new Vector3(0, 0, 0);

        if (item != null)
        {
            var entity = ItemDatabase.FindItemById(item.EntityID);
            // Returns after resetting only the warning and the rotation; all other visuals keep
            // their previous state.
            if (entity == null)
            {
                Debug.LogError("UI_NewInventoryIcon UpdateIcon : Entity not found : " + item.EntityID);
                return;
            }

            //Set name color
            if (nameText)
            {
                nameText.text = entity.Name;
                if (useNameColor) nameText.color = ItemDatabase.GetColorViaItemRarity(entity.rarity);
            }

            //Clear sub icon
            foreach (var subIcon in subIconImages) subIcon.sprite = null;

            //Set main icon
            SetIconSprite(entity.Icon);

            //Set dual background
            if (dualBgImage) dualBgImage.enabled = entity.isDual;

            //Set bg
            if (useRarityBG)
            {
                if (entity.type == EItemType.Potion || entity.type == EItemType.Misc)
                {
                    bgImage.enabled = false;
                    bgImage.sprite = null;
                }
                else
                {
                    bgImage.enabled = true;
                    bgImage.sprite = entity.rarity switch
                    {
                        EItemRarity.Uncommon => uncommonBGSprite,
                        EItemRarity.Rare => rareBGSprite,
                        EItemRarity.Legend => legendBGSprite,
                        _ => commonBGSprite
                    };
                }
            }
            else
            {
                // Dual sprites are used only when the rarity matches and the entity is dual;
                // otherwise the standard sprite for that rarity is used.
                var charmBGSprite_Uncommon_Final = entity.rarity == EItemRarity.Uncommon && entity.isDual
                    ? charmBGSprite_UncommonDual
                    : charmBGSprite_Uncommon;

                var charmBGSprite_Rare_Final = entity.rarity == EItemRarity.Rare && entity.isDual
                    ? charmBGSprite_RareDual
                    : charmBGSprite_Rare;

                var charmBGSprite_Legend_Final = entity.rarity == EItemRarity.Legend && entity.isDual
                    ? charmBGSprite_LegendDual
                    : charmBGSprite_Legend;

                // Only charms depend on rarity here; other types use one fixed sprite each.
                bgImage.sprite = entity.type switch
                {
                    EItemType.Charm => entity.rarity switch
                    {
                        EItemRarity.Uncommon => charmBGSprite_Uncommon_Final,
                        EItemRarity.Rare => charmBGSprite_Rare_Final,
                        EItemRarity.Legend => charmBGSprite_Legend_Final,
                        _ => charmBGSprite_Common
                    },
                    EItemType.StoneTablet => stoneTabletBGSprite,
                    EItemType.Misc => miscBGSprite,
                    _ => defaultBGSprite
                };
            }

            //Specification for item type
            isConditionLockImageActivated = false;
            isConditionForceUnlocked = false;

            if (entity.type == EItemType.Charm)
            {
                //Set sub icon for charm
                try
                {
                    if (item.Charm != null)
                    {
                        // A custom icon from the charm replaces the entity icon; when it is null,
                        // the entity's icon is set again.
                        var sp = item.Charm.GetCustomIcon(item.Position, item.Charm);
                        if (sp != null)
                            SetIconSprite(sp);
                        else
                            SetIconSprite(entity.icon);

                        // subIconImages must have at least GetSubIconCount entries; otherwise the
                        // exception is caught below, leaving the charm's state partly set.
                        for (var i = 0; i < item.Charm.GetSubIconCount(); i++)
                        {
                            subIconImages[i].sprite = item.Charm.GetSubIconImage(item.Position, item.Charm, i);
                            subIconImages[i].rectTransform.anchoredPosition =
                                item.Charm.GetSubIconImageOffset(i);
                        }

                        //Charcter or enemy condition
                        var ignoreCriteriaVal = false;
                        // A matrix value above 0 at this cell counts as ignoring the criteria.
                        if (item.Charm.Inventory.ignoreCriteriaMatrix.TryGetValue(
                                new ItemPosition(item.XIdx, item.YIdx), out var ii))
                            ignoreCriteriaVal = ii > 0;

                        if (item.Charm.criteria != null)
                        {
                            isConditionLockImageActivated = true;
                            // The non-short-circuit | always evaluates IsActivePosition; the charm
                            // counts as unlocked if its position is active or ignored.
                            isConditionForceUnlocked =
                                item.Charm.criteria.IsActivePosition(item, item.Charm.Inventory,
                                    new ItemPosition(item.XIdx, item.YIdx)) | ignoreCriteriaVal;
                        }

                        ApplyDisabledMaterial(entity.type, !item.Charm.IsEffectEnabled);
                    }
                    else
                    {
                        // With no charm instance, sub-icons come from the prefab's Charm_Basic,
                        // using a default ItemPosition.
                        var charm = entity.resourcePrefab;
                        if (charm.TryGetComponent(out Charm_Basic c))
                            for (var i = 0; i < c.GetSubIconCount(); i++)
                            {
                                subIconImages[i].sprite = c.GetSubIconImage(new ItemPosition(), false, i);
                                subIconImages[i].rectTransform.anchoredPosition =
                                    c.GetSubIconImageOffset(i);
                            }

                        ApplyDisabledMaterial(entity.type, false);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("UI_NewInventoryIcon UpdateIcon : Error updating charm : " + e.Message + " ///// " + e.StackTrace);
                    Debug.LogException(e);
                }
            }
            else if (entity.type == EItemType.StoneTablet)
            {
                //Set rotation for stone tablet
                try
                {
                    if (item.StoneTablet != null)
                    {
                        rotation = item.StoneTablet.rotation;
                        // The angle is read through the Item property, which looks up the same
                        // cell as the local item.
                        iconImage.rectTransform.localEulerAngles =
                            new Vector3(0, 0, Item.StoneTablet.rotation * 90);

                        ApplyDisabledMaterial(entity.type, !item.StoneTablet.IsApplied);
                    }
                    else
                        ApplyDisabledMaterial(entity.type, false);
                }
                catch (Exception e)
                {
                    Debug.LogError("UI_NewInventoryIcon UpdateIcon : Error updating stone tablet : " + e.Message + " ///// " + e.StackTrace);
                    Debug.LogException(e);
                }
            }
            else
            {
                ApplyDisabledMaterial(entity.type, false);
            }

            //Show quantity
            var maxStack = ItemDatabase.MaxStackCount(entity.type);
            if (maxStack > 1)
            {
                quantityText.gameObject.SetActive(true);
                if (item.Entity.showMaxQuantity)
                    quantityText.text = $"{item.Quantity}/{maxStack}";
                else
                    quantityText.text = $"{item.Quantity}";
            }
            else
            {
                quantityText.gameObject.SetActive(false);
            }

            // Sizes each sub-icon to its sprite's native size after all sprites are assigned.
            foreach (var subIcon in subIconImages)
                subIcon.rectTransform.sizeDelta = new Vector2(subIcon.preferredWidth, subIcon.preferredHeight);
        }
        else
        {
            // Empty cell: the condition flags are cleared, the default material is used, and
            // sub-icons are sized at half their preferred size.
            isConditionLockImageActivated = false;
            isConditionForceUnlocked = false;
            ApplyDisabledMaterial(EItemType.Misc, false);

            iconImage.sprite = null;
            iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
            foreach (var subIcon in subIconImages)
            {
                subIcon.sprite = null;
                subIcon.rectTransform.sizeDelta = new Vector2(subIcon.preferredWidth, subIcon.preferredHeight) * 0.5f;
            }

            // The flash overlay always uses the same sprite as the main icon, here none.
            whiteIconImage.sprite = iconImage.sprite;

            quantityText.gameObject.SetActive(false);

            if (nameText)
            {
                nameText.text = "";
                nameText.color = Color.white;
            }

            // Empty cells use the default background whatever useRarityBG says.
            bgImage.sprite = defaultBGSprite;
            if (dualBgImage) dualBgImage.enabled = false;
        }
    }

    public void ClearVirtualLevel()
    {
        virtualLevel = 0;
    }

    public void AddVirtualLevel(int level)
    {
        virtualLevel += level;
    }


    /// <summary>
    /// Only RGB is replaced, so the flash eases from its current alpha; resetting the timer
    /// restarts the curve from its first key.
    /// </summary>
    public void CreateFlash(Color flashColor)
    {
        isIconFlashing = true;
        iconFlashingTimer = 0;

        whiteIconFlashColor.r = flashColor.r;
        whiteIconFlashColor.g = flashColor.g;
        whiteIconFlashColor.b = flashColor.b;
    }

    public void ClearFlash()
    {
        // Update then fades the flash alpha to 0 at 1 per second.
        isIconFlashing = false;
        iconFlashingTimer = 0;
    }

    public void ChainTiedUp()
    {
        // The chain animator reacts on its next transition check, through the condition set in
        // Start.
        isChainTiedUp = true;
    }

    public void ChainFree()
    {
        isChainTiedUp = false;
    }

    public void ActivateSeletedImage()
    {
        // Shows the highlight at full alpha at once; it stays while isSelected is true.
        if (!selectedImage)
            return;
        isSelected = true;
        selectedImageColor.a = 1;
        selectedImage.image.color = selectedImageColor;
    }

    public void DeactivateSeletedImage(bool immediately = false)
    {
        if (!selectedImage)
            return;

        // With immediately set, the highlight vanishes now; otherwise Update fades it out.
        if (immediately)
        {
            selectedImageColor.a = 0;
            selectedImage.image.color = selectedImageColor;
        }

        isSelected = false;
    }

    public void OnButtonClick()
    {
        // Reports a left click on the same OnClick event that right clicks use in OnPointerClick.
        OnClick?.Invoke(PointerEventData.InputButton.Left, this);
    }

    private bool CanSelect()
    {
        // Blocks selection while UI_NewItemPicker is carrying any item.
        var picker = UIManager.Instance.GetElement<UI_NewItemPicker>();
        if (picker != null && picker.CurrentPickedUp != null) return false;
        return true;
    }

    private void SetIconSprite(Sprite iconSprite)
    {
        iconImage.sprite = iconSprite;
        // Sizes the rect to the sprite's native size, and copies the sprite to the white overlay
        // so the flash has the icon's shape.
        iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
        whiteIconImage.sprite = iconImage.sprite;
    }

    public void SetIgnoreCriteriaVisual(bool ignore)
    {
        ignoreCriteriaVisual.gameObject.SetActive(ignore);
    }

    /// <summary>
    /// Disabled always takes priority; stone tablets otherwise get a material that depends on
    /// colorblind mode, and all other types get the default. Update calls this every frame for
    /// charms and tablets, so a change to the option shows on the next frame.
    /// </summary>
    public void ApplyDisabledMaterial(EItemType type, bool isDisabled)
    {
        isDisabledMaterialApplied = isDisabled;
        if (isDisabled)
            iconImage.material = disabledMaterial;
        else
        {
            if (type == EItemType.StoneTablet)
            {
                if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
                    iconImage.material = tabletMaterial;
                else
                    iconImage.material = tabletMaterial_Colorblind;
            }
            else
            {
                iconImage.material = iconImage.defaultMaterial;
            }
        }
    }

    public void AddAnimation()
    {
        // Update shrinks this back to 1 over about a third of a second.
        iconImage.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
    }

    public void SetMysticHighlight(bool isHighlight, string text)
    {
        // The text is set even when the highlight is being hidden.
        if (mysticHighlightImage)
            mysticHighlightImage.gameObject.SetActive(isHighlight);
        if (mysticHighlightText)
            mysticHighlightText.text = text;
    }
}
