/*
 * Shows whatever item occupies one (X, Y) cell of a GridInventory. SetItemReference stores the
 * cell, then UpdateIcon reads the item live and sets the icon, background, sub-icons, level text,
 * disabled material and over-level warning. UpdateIcon also sets the condition flags. Update reads
 * those flags every frame to fade the condition overlay, and Start wires the condition and chain
 * overlays' state machines to the same flags. ChainTiedUp and ChainFree toggle the chain flag.
 * Inventory is null until SetItemReference has run, so UpdateIcon depends on it being called
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;


public class UI_ResultInventoryIcon : UIBase,
                                      IUITooltipOpener
{
    /// <summary>
    /// Filled in OnEnable from the same GameObject if it has not been set.
    /// </summary>
    private UI_BratavexButton button;
    public Image iconImage;
    public Image bgImage;

    public Image warningImage;      // for Charm Merging Level Warning

    public Image[] subIconImages;

    public TextMeshProUGUI levelText;
    public TextMeshProUGUI nameText;

    public Sprite charmBGSprite;
    public Sprite defaultBGSprite;

    /// <summary>
    /// UpdateIcon resets this to false, then sets it when a charm's criteria fail or its displayed
    /// level is negative.
    /// </summary>
    public bool isDisabled = false;

    [Header("Condition Image")]
    public Animator2D_UI conditionImage;

    public AnimationCurve conditionCurve = new AnimationCurve();
    /// <summary>
    /// Alpha starts at 0, so the overlay stays invisible until Update fades it in.
    /// </summary>
    private Color conditionImageColor = new Color(1f, 1f, 1f, 0f);
    /// <summary>
    /// Set true by UpdateIcon for charms that have criteria. Together with
    /// isConditionForceUnlocked, it drives both Update's fade and the conditionImage state machine.
    /// </summary>
    public bool isConditionLockImageActivated = false;
    public bool isConditionForceUnlocked = false;
    /// <summary>
    /// Advances only while the lock pulses and is never reset. Update wraps it with a modulo
    /// instead.
    /// </summary>
    private float conditionImageTimer = 0f;


    [Header("Chain Tied Up Image")]
    public Animator2D_UI chainTiedUpImage;
    public bool isChainTiedUp = false;


    public GridInventory Inventory { get; private set; }
    public sbyte X { get; private set; }
    public sbyte Y { get; private set; }

    public NewItemOwnInstance Item
    {
        get
        {
            // The item is looked up on every access, so it always reflects the cell's current
            // contents. The result is null when no inventory has been set.
            return Inventory?.FindItem(X, Y);
        }
    }

    /// <summary> 아이콘이 Disable되었을 때 참조를 제거하기 위해 사용합니다. </summary>
    public bool Showing { get; set; }
    /// <summary> 마우스 포인터 등을 이용해 Tooltip을 띄운 경우 참조를 저장해둡니다.</summary>
    public UI_BaseTooltip LastTooltip { get; set; }

    /// <summary> 선택, 선택 해제 이벤트 </summary>
    public event Action<UI_ResultInventoryIcon> OnSelected;
    public event Action<UI_ResultInventoryIcon> OnDeselected;



    [Header("Colorblind mode for tablet")]
    [SerializeField]
    private Material disabledMaterial;

  
    #region Unity Events
    private void Start()
    {
        // Both overlays run a four-state loop. IDLE moves to the entry state when the flag turns
        // true, that state moves straight on, the held state waits for the flag to clear, and the
        // exit state returns to IDLE.
        conditionImage.SetTransition(new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "UNLOCK", new FSMTransitionCriteria(() => { return isConditionForceUnlocked; } ), false),
            new FSMTransitionMetadata("UNLOCK", "UNLOCKED", new FSMTransitionCriteria(() => { return true; }), true),
            new FSMTransitionMetadata("UNLOCKED", "LOCK", new FSMTransitionCriteria(() => { return !isConditionForceUnlocked; }), false),
            new FSMTransitionMetadata("LOCK", "IDLE", new FSMTransitionCriteria(()=> { return true; }), true)
        });


        chainTiedUpImage.SetTransition(new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "TIE", new FSMTransitionCriteria(() => { return isChainTiedUp; } ), false),
            new FSMTransitionMetadata("TIE", "TIEDUP", new FSMTransitionCriteria(() => { return true; }), true),
            new FSMTransitionMetadata("TIEDUP", "FREE", new FSMTransitionCriteria(() => { return !isChainTiedUp; }), false),
            new FSMTransitionMetadata("FREE", "IDLE", new FSMTransitionCriteria(()=> { return true; }), true)
        });
    }

    private void Update()
    {
        // The target stays 0, which fades the overlay out, unless the chain is off, the lock is
        // active and the curve has keys. While locked, the curve is sampled at the timer modulo
        // the last key's time to loop the pulse. For example, with a last key at 2 s and a timer
        // of 5.5 s, it samples at 1.5. Once force-unlocked, the target holds at 0.8.
        float targetColorAlpha = 0f;
        if (!isChainTiedUp && isConditionLockImageActivated && conditionCurve.length > 0)
        {
            if (!isConditionForceUnlocked)
            {
                if (conditionCurve.length > 0)
                {
                    conditionImageTimer += Time.deltaTime;
                    targetColorAlpha = conditionCurve.Evaluate(conditionImageTimer % conditionCurve.keys[conditionCurve.length - 1].time);
                }
            }
            else
            {
                targetColorAlpha = 0.8f;
            }
        }

        // Alpha moves at 1.5 per second, or 3.75 when the lock is inactive. Clearing an 0.8
        // overlay therefore takes about 0.21 s instead of 0.53 s.
        float speedMultiplier = 1.5f;
        if (!isConditionLockImageActivated)
        {
            speedMultiplier *= 2.5f;
        }
        conditionImageColor.a = Mathf.MoveTowards(conditionImageColor.a, targetColorAlpha, Time.deltaTime * speedMultiplier);

        conditionImage.image.color = conditionImageColor;
    }
    private void OnEnable()
    {
        if (!button)
        {
            button = GetComponent<UI_BratavexButton>();
        }
    }

    private void OnDisable()
    {
        Showing = false;
    }
    #endregion

    #region IEventSystem Handler Implementation

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected?.Invoke(this);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        // Showing is cleared before the handlers run.
        Showing = false;
        OnDeselected?.Invoke(this);
    }
    #endregion

    public void SetItemReference(GridInventory inventory, sbyte x, sbyte y)
    {
        Inventory = inventory;
        X = x;
        Y = y;

        UpdateIcon();
    }

    public void UpdateIcon()
    {
        NewItemOwnInstance item = Inventory.FindItem(X, Y);

        // These resets apply to both branches below, so a rotation, warning or disabled flag from
        // the previous item does not persist.
        isDisabled = false;
        iconImage.rectTransform.localEulerAngles = new Vector3(0f, 0f, 0f);
        if (warningImage)
        {
            warningImage.gameObject.SetActive(false);
        }

        // For an empty cell, the flags, sprites, texts and background are cleared. The empty
        // sub-icons are sized at half their preferred size.
        if (item == null)
        {
            isConditionLockImageActivated = false;
            isConditionForceUnlocked = false;

            iconImage.material = iconImage.defaultMaterial;
            iconImage.sprite = null;

            iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);

            foreach (var subIcon in subIconImages)
            {
                subIcon.sprite = null;
                subIcon.rectTransform.sizeDelta = new Vector2(subIcon.preferredWidth, subIcon.preferredHeight) * 0.5f;
            }

            if (nameText)
            {
                nameText.text = "";
            }

            bgImage.sprite = defaultBGSprite;

            levelText.text = "";
            levelText.color = Color.white;
        }
        else
        {
            levelText.text = "";
            if (nameText)
            {
                nameText.text = item.Entity.Name;
            }

            iconImage.material = iconImage.defaultMaterial;
            foreach (var subIcon in subIconImages)
            {
                subIcon.sprite = null;
            }

            SetIconSprite(item.Entity.Icon);


            isConditionLockImageActivated = false;
            isConditionForceUnlocked = false;

            // Charms get their own background, and every other type gets the default one.
            bgImage.sprite = item.Entity.type == EItemType.Charm ? charmBGSprite : defaultBGSprite;
            if (item.Entity.type == EItemType.Charm)
            {
                if (item.Charm != null)
                {
                    // A placed charm supplies sub-icons for its actual position.
                    for (int i = 0; i < item.Charm.GetSubIconCount(); ++i)
                    {
                        subIconImages[i].sprite = item.Charm.GetSubIconImage(item.Position, item.Charm, i);
                        subIconImages[i].rectTransform.anchoredPosition = item.Charm.GetSubIconImageOffset(i);
                    }

                    // dummy becomes true when the charm inventory's ignoreCriteriaMatrix holds a
                    // positive value for this cell. It forces the unlocked state below even when
                    // the criteria fail.
                    bool dummy = false;
                    if(item.Charm.Inventory.ignoreCriteriaMatrix.TryGetValue(new ItemPosition(item.XIdx, item.YIdx), out var ignoreCriteria))
                    {
                        dummy = ignoreCriteria > 0;
                    }


                    // Only charms with criteria get the lock overlay. A position that fails the
                    // criteria is marked disabled and greyed.
                    if (item.Charm.criteria != null)
                    {
                        isConditionLockImageActivated = true;
                        isConditionForceUnlocked = item.Charm.criteria.IsActivePosition(item, item.Charm.Inventory, new ItemPosition(item.XIdx, item.YIdx)) || dummy;

                        if (isConditionLockImageActivated && !isConditionForceUnlocked)
                        {
                            isDisabled = true;
                            iconImage.material = disabledMaterial;
                        }
                    }
                    
                    // A disabled effect greys the icon but leaves isDisabled unchanged.
                    if (!item.Charm.IsEffectEnabled)
                    {
                        iconImage.material = disabledMaterial;
                    }

                    // How the level is shown: 0 hides the text. A negative level is red and
                    // disables the icon, and "+#;-#;0" prints -2 as "-2". A positive level prints
                    // with its sign, such as "+3". It is green at maxLevel, yellow with the
                    // warning image above maxLevel, and white below maxLevel.
                    if (item.Charm.DisplayedLevel == 0)
                    {
                        levelText.color = Color.white;
                        levelText.text = "";
                    }
                    else
                    if (item.Charm.DisplayedLevel < 0)
                    {
                        isDisabled = true;
                        iconImage.material = disabledMaterial;
                        levelText.color = Color.red;
                        levelText.text = item.Charm.DisplayedLevel.ToString("+#;-#;0");
                    }
                    else
                    {
                        if (item.Charm.DisplayedLevel == item.Charm.maxLevel)
                        {
                            levelText.color = Color.green;
                        }
                        else
                        if (item.Charm.DisplayedLevel > item.Charm.maxLevel)
                        {
                            if (warningImage)
                            {
                                warningImage.gameObject.SetActive(true);
                            }

                            levelText.color = Color.yellow;
                        }
                        else
                        {
                            levelText.color = Color.white;
                        }
                        levelText.text = item.Charm.DisplayedLevel.ToString("+#;-#");
                    }
                }
                else
                {
                    // A charm with no live Charm instance falls back to the prefab's charm
                    // component for its sub-icons, using a default position.
                    if(item.Entity.resourcePrefab.TryGetComponent(out Charm_Basic charm))
                    {
                        for (int i = 0; i < charm.GetSubIconCount(); ++i)
                        {
                            subIconImages[i].sprite = charm.GetSubIconImage(new ItemPosition(), false, i);
                            subIconImages[i].rectTransform.anchoredPosition = charm.GetSubIconImageOffset(i);
                        }
                    }

                }

            }
            else
            if (item.Entity.type == EItemType.StoneTablet)
            {
                if (item.StoneTablet != null)
                {
                    // Rotation is applied in 90-degree steps, so a rotation of 3 turns the icon
                    // 270 degrees.
                    iconImage.rectTransform.localEulerAngles = new Vector3(0f, 0f, item.StoneTablet.rotation * 90);

                    // A tablet that is not applied is greyed out but not flagged as disabled.
                    if (!item.StoneTablet.IsApplied)
                    {
                        iconImage.material = disabledMaterial;
                    }
                }
                else
                {
                    iconImage.rectTransform.localEulerAngles = new Vector3(0f, 0f, 0f);
                }
            }

            // Every sub-icon is resized to its sprite's preferred size after assignment.
            foreach (var subIcon in subIconImages)
            {
                subIcon.rectTransform.sizeDelta = new Vector2(subIcon.preferredWidth, subIcon.preferredHeight);
            }
        }
    }

    private void SetIconSprite(Sprite iconSprite)
    {
        iconImage.sprite = iconSprite;
        // The icon is sized to the sprite's preferred size after assignment.
        iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
    }

    public void ChainTiedUp()
    {
        isChainTiedUp = true;
    }

    public void ChainFree()
    {
        isChainTiedUp = false;
    }

}
