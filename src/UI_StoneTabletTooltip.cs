/*
 * Builds a stone tablet tooltip. Open takes either an owned item instance or a bare item entity
 * and parses the tablet's condition and effect queries into per-cell dictionaries. It then spawns
 * one slot element per placed criterion and one per effect inside elementsZone, measures them,
 * resizes the zone, and shifts and flips the cells so the layout starts at its top-left corner.
 * Guides are switched on by the effect types found, and the readable criteria become a grouped,
 * localized text block. Connect and Disconnect set the avatar whose inventory size feeds the
 * parser, SetCustomRotation must come before Open to change the shown rotation, and OnClosed
 * clears that override and the extra guides.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class UI_StoneTabletTooltip : UI_BaseTooltip, IUIPlayerSettable
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI typeText;
    public Image iconImage;
    /// <summary>
    /// Shown only when the tablet cannot be rotated; every branch of Open toggles it.
    /// </summary>
    public RectTransform rotateRestriction;

	//Price
	[Header("Price")]
	[SerializeField]
    RectTransform priceWrapper;
    [SerializeField]
    TMP_Text priceText;

    // Criteria
    [Header("Criteria Text")]
    public GameObject criteriaTextWrapper;
    public TextMeshProUGUI positionCriteriaText;

    /// <summary>
    /// Pairs a key with its localized text; Awake copies these pairs into the lookup dictionaries
    /// that Open reads when writing the criteria text.
    /// </summary>
    [System.Serializable]
    public class ReadableCriteriaMatch
    {
        public string key = "";
        public LocalizedString localized = new LocalizedString();
    }
    public ReadableCriteriaMatch[] criteriaLocalizations = new ReadableCriteriaMatch[0];
    /// <summary>
    /// Every criteria string the parser returns must have an entry here, because Open indexes this
    /// dictionary directly and a missing key throws.
    /// </summary>
    Dictionary<string, LocalizedString> criteriaLocalizationDictionary;
    public LocalizedString criteriaHeaderString = new LocalizedString("UI_StoneTabletTooltip_Criteria");
    /// <summary>
    /// Area names without an entry fall back to the raw area string in the tooltip text.
    /// </summary>
    public ReadableCriteriaMatch[] areaLocalizations = new ReadableCriteriaMatch[0];
    Dictionary<string, LocalizedString> areaLocalizationDictionary;

    //Effects
    [Header("Effect Elements")]
    public UnityEngine.UI.LayoutElement elementsLayout;
    public RectTransform elementsZone;
    /// <summary>
    /// Recomputed on every Open as the box around all spawned cells in 13-unit cell coordinates;
    /// its minimum corner becomes the offset that moves the layout to zero.
    /// </summary>
    public Rect elementsBounds;
    public UI_StoneTabletTooltipSlotElement elementPrefab;
    /// <summary>
    /// Holds every cell spawned by the last Open, so the next Open can destroy them.
    /// </summary>
    List<UI_StoneTabletTooltipSlotElement> createdElements = new List<UI_StoneTabletTooltipSlotElement>();
    public Image iconImageInElements;
    /// <summary>
    /// Shows the tablet icon inside the grid on the center cell; it is hidden when a placed
    /// criterion already draws the icon in its own cell.
    /// </summary>
    public Image iconWrapperInElements;

    //Guides
    [Header("Trade Guide")]
    [SerializeField]
    RectTransform buyGuide;
    [SerializeField]
    RectTransform sellGuide;
    [Header("Rotate Guide")]
    public RectTransform rotateGuide;
    /// <summary>
    /// Set only through SetCustomRotation and cleared in OnClosed; while set, Open shows
    /// customRotation in quarter turns instead of the item's own rotation.
    /// </summary>
    bool showCustomRotation;
    int customRotation;

    /// <summary>
    /// Inspector pairing of a guide type with the object that explains it; Awake indexes these by
    /// type in cachedGuides.
    /// </summary>
    [System.Serializable]
    public class GuidePair
    {
        public EGuideType type;
        public RectTransform target;
    }

    [Header("Sephirite Select Guide")]
    [SerializeField]
    RectTransform sephiriteSelectGuide;

    [Header("Engraving Guide")]
    [SerializeField]
    RectTransform engravingGuide;

    [Header("Throw Guide")]
    [SerializeField]
    RectTransform throwGuide;

    [Header("Favor Guide")]
    [SerializeField]
    RectTransform favorGuide;

    /// <summary>
    /// Open records only the Effect_ values; the Criteria_ values can be paired with guides, but
    /// nothing in Open sets them.
    /// </summary>
    public enum EGuideType
    {
        Criteria_Charm,
        Criteria_AnyItem,
        Criteria_Placed,

        Effect_LvUp,
        Effect_LvDown,
        Effect_Disable,
        Effect_IgnoreCriteria,
        Effect_MultiplyConstLevel,
    }

    [Header("Colorblind mode for tablet")]
    public Material tabletMaterial;
    public Material tabletMaterial_Colorblind;

    [Header("Guides")]
    [SerializeField]
    GuidePair[] guidePairs = new GuidePair[0];

    /// <summary>
    /// Filled with Dictionary.Add, so a guide type that appears twice in guidePairs throws in
    /// Awake.
    /// </summary>
    Dictionary<EGuideType, GameObject> cachedGuides = new Dictionary<EGuideType, GameObject>();

    /// <summary>
    /// Fallback grid size used when no avatar is connected; with the default 5 by 5, the parsing
    /// center is cell (2, 2).
    /// </summary>
    public byte gridSizeX = 5;
    public byte gridSizeY = 5;
    UnitAvatar avatar;

    protected override void Awake()
    {
        base.Awake();

        // A later entry with the same key overwrites an earlier one, unlike the guide cache below,
        // which uses Add.
        criteriaLocalizationDictionary = new Dictionary<string, LocalizedString>();
        foreach (var match in criteriaLocalizations)
        {
            criteriaLocalizationDictionary[match.key] = match.localized;
        }
        areaLocalizationDictionary = new Dictionary<string, LocalizedString>();
        foreach (var match in areaLocalizations)
        {
            areaLocalizationDictionary[match.key] = match.localized;
        }

        foreach (var guidePair in guidePairs)
        {
            cachedGuides.Add(guidePair.type, guidePair.target.gameObject);
        }
    }

    public void Connect(GameObject playerObject)
    {
        // Open reads only the inventory's width and height from this avatar.
        avatar = playerObject.GetComponent<UnitAvatar>();
    }

    public void Disconnect()
    {
        avatar = null;
    }

    public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
    {
        // The tooltip object is reused, so cells from the previous Open are destroyed first; the
        // list is cleared at once even though Unity destroys the objects at the end of the frame.
        base.Open(target, attached, offset, data);

        foreach (var element in createdElements)
        {
            Destroy(element.gameObject);
        }
        createdElements.Clear();

        int rotation = customRotation;

        // Trade guides start hidden on each open.
        sellGuide.gameObject.SetActive(false);
        buyGuide.gameObject.SetActive(false);

        ItemEntity item = null;
        var effects = new Dictionary<ItemPosition, StoneTablet.AdditionEffectData>();
        var criteria = new Dictionary<ItemPosition, StoneTablet.AdditionCriteriaData>();
        List<StoneTablet.HumanReadableAddition> readableCriteria = null;

        var gridWidth = this.gridSizeX;
        var gridHeight = this.gridSizeY;
        // Integer halves of the grid size: 5 by 5 gives (2, 2), and 6 by 4 gives (3, 2).
        ItemPosition center = new ItemPosition(Mathf.FloorToInt(gridWidth / 2f), Mathf.FloorToInt(gridHeight / 2f));
        // An owned instance may carry its own StoneTablet with a stored rotation; otherwise the
        // tablet component is read from the entity's resource prefab.
        if (data is NewItemOwnInstance nioi)
        {
            if (nioi.StoneTablet != null)
            {
                var includeConditionCriteriaToMinMaxGrid = nioi.StoneTablet.includeConditionCriteriaToMinMaxGrid;
                if (nioi.StoneTablet.isRotatable)
                { rotateRestriction.gameObject.SetActive(false); }
                else
                { rotateRestriction.gameObject.SetActive(true); }

                // rot counts quarter turns, and the icon spins rot*90 degrees, so rot 3 gives 270.
                // Unless a custom rotation is set, the tablet's stored rotation is shown.
                var rot = showCustomRotation ? rotation : nioi.StoneTablet.rotation;
                iconImage.rectTransform.localEulerAngles = new Vector3(0, 0, rot * 90);
                if (iconImageInElements) iconImageInElements.rectTransform.localEulerAngles = new Vector3(0, 0, rot * 90);

                byte gw = gridWidth;
                byte gh = gridHeight;
                // A connected avatar's inventory size replaces the fallback grid size, so both
                // queries are laid out against the inventory dimensions; the fourth argument is
                // the product of the two.
                if (avatar)
                {
                    gw = avatar.Inventory.Width;
                    gh = avatar.Inventory.Height;
                }
                // The condition query goes first, so a PLACED cell becomes the center the effect
                // query is parsed around.
                foreach (var addition in StoneTablet.ParseQuery(nioi.StoneTablet.conditionQuery, gw, gh, gw * gh, center, rot, out readableCriteria))
                {
                    // Add throws if two criteria resolve to the same cell; the effect loop below
                    // keeps the same rule.
                    criteria.Add(addition.position, new StoneTablet.AdditionCriteriaData(addition));
                    if (addition.value == "PLACED") center = addition.position;
                }
                foreach (var addition in StoneTablet.ParseQuery(nioi.StoneTablet.query, gw, gh, gw * gh, center, rot, out _))
                {
                    effects.Add(addition.position, new StoneTablet.AdditionEffectData(addition));
                }
            }
            else
            {
                var stonetablet = nioi.Entity.resourcePrefab.GetComponent<StoneTablet>();
                // Without a custom rotation, a tablet read from the prefab is shown unrotated, and
                // a non-rotatable tablet is forced to 0 either way.
                var rot = showCustomRotation ? rotation : 0;
                if (!stonetablet.isRotatable) { rot = 0; }
                iconImage.rectTransform.localEulerAngles = new Vector3(0, 0, rot * 90);
                if (iconImageInElements) iconImageInElements.rectTransform.localEulerAngles = new Vector3(0, 0, rot * 90);

                var includeConditionCriteriaToMinMaxGrid = stonetablet.includeConditionCriteriaToMinMaxGrid;
                if (stonetablet.isRotatable)
                { rotateRestriction.gameObject.SetActive(false); }
                else
                { rotateRestriction.gameObject.SetActive(true); }

                byte gw = gridWidth;
                byte gh = gridHeight;
                if (avatar)
                {
                    gw = avatar.Inventory.Width;
                    gh = avatar.Inventory.Height;
                }
                foreach (var addition in StoneTablet.ParseQuery(stonetablet.conditionQuery, gw, gh, gw * gh, center, rot, out readableCriteria))
                {
                    criteria.Add(addition.position, new StoneTablet.AdditionCriteriaData(addition));
                    if (addition.value == "PLACED") center = addition.position;
                }
                foreach (var addition in StoneTablet.ParseQuery(stonetablet.query, gw, gh, gw * gh, center, rot, out _))
                {
                    effects.Add(addition.position, new StoneTablet.AdditionEffectData(addition));
                }
            }

            item = nioi.Entity;
        }
        else if (data is ItemEntity ent)
        {
            // A bare item entity is parsed the same way as the prefab branch above, with the
            // rotation rules of that branch.
            var rot = showCustomRotation ? rotation : 0;
            var stonetablet = ent.resourcePrefab.GetComponent<StoneTablet>();
            if (!stonetablet.isRotatable) { rot = 0; }
            iconImage.rectTransform.localEulerAngles = new Vector3(0, 0, rot * 90);
            if (iconImageInElements) iconImageInElements.rectTransform.localEulerAngles = new Vector3(0, 0, rot * 90);

            var includeConditionCriteriaToMinMaxGrid = stonetablet.includeConditionCriteriaToMinMaxGrid;
            if (stonetablet.isRotatable)
            { rotateRestriction.gameObject.SetActive(false); }
            else
            { rotateRestriction.gameObject.SetActive(true); }

            byte gw = gridWidth;
            byte gh = gridHeight;
            if (avatar)
            {
                gw = avatar.Inventory.Width;
                gh = avatar.Inventory.Height;
            }
            foreach (var addition in StoneTablet.ParseQuery(stonetablet.conditionQuery, gw, gh, gw * gh, center, rot, out readableCriteria))
            {
                criteria.Add(addition.position, new StoneTablet.AdditionCriteriaData(addition));
                if (addition.value == "PLACED") center = addition.position;
            }
            foreach (var addition in StoneTablet.ParseQuery(stonetablet.query, gw, gh, gw * gh, center, rot, out _))
            {
                effects.Add(addition.position, new StoneTablet.AdditionEffectData(addition));
            }

            item = ent;
        }

        // Any other data type stops here, after the old cells were destroyed and the trade guides
        // hidden.
        if (!item) return;

        // Produces the bracketed "[rarity type]" label from the two database names.
        typeText.text = string.Format("[{0} {1}]", ItemDatabase.GetItemRarityName(item.rarity), ItemDatabase.GetItemTypeName(item.type));
        nameText.color = ItemDatabase.GetColorViaItemRarity(item.rarity);
        nameText.text = item.Name;
        iconImage.sprite = item.Icon;
        // Sizes the icon to its sprite's native size; the in-grid icon below is sized the same
        // way.
        iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
        // Any nonzero ColorblindMode option selects the colorblind material; the same check
        // repeats for the in-grid icon.
        int colorblindMode = OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0);
        if (colorblindMode == 0)
        {
            iconImage.material = tabletMaterial;
        }
        else
        {
            iconImage.material = tabletMaterial_Colorblind;
        }

        bool placedMatches = false;
        // Used as a set of guide types: the values are always 1, and only the keys are read later.
        Dictionary<EGuideType, int> counts = new Dictionary<EGuideType, int>();

        foreach (var data_ in criteria.Values)
        {
            var chunk = data_;
            // Only Placed criteria get a cell here; other criteria types produce no element in
            // this loop.
            if (chunk.effectType == StoneTablet.CriteriaType.Placed)
            {
                var elem = Instantiate(elementPrefab,elementsZone.transform);
                elem.Initialize();
                elem.Criteria_Placed(item.Icon);

                // Cells are 13 units apart, so grid cell (3, 1) lands at (39, 13) before
                // normalization.
                elem.rectTransform.anchoredPosition = new Vector2(chunk.position.x*13,chunk.position.y*13);
                createdElements.Add(elem);

                placedMatches = true;
            }
        }

        iconImageInElements.sprite = item.Icon;
        iconImageInElements.rectTransform.sizeDelta = new Vector2(iconImageInElements.preferredWidth, iconImageInElements.preferredHeight);

        if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
        {
            iconImageInElements.material = tabletMaterial;
        }
        else
        {
            iconImageInElements.material = tabletMaterial_Colorblind;
        }

        // The standalone icon is shown only when no placed criterion already draws the item icon.
        if (!placedMatches)
        {
            iconWrapperInElements.gameObject.SetActive(true);
        }
        else
        {
            iconWrapperInElements.gameObject.SetActive(false);
        }

        foreach (var data_ in effects.Values)
        {
            var chunk = data_;

            var elem = Instantiate(elementPrefab, elementsZone.transform);
            elem.Initialize();
            elem.rectTransform.anchoredPosition = new Vector2(chunk.position.x * 13, chunk.position.y * 13);
            createdElements.Add(elem);

            switch (chunk.effectType)
            {
                case StoneTablet.EffectType.IncreaseConstLevel:
                    {
                        // A levelParam of zero counts as a level down for the guide, although
                        // SetLevel shows it in white.
                        if (chunk.levelParam > 0)
                        {
                            counts[EGuideType.Effect_LvUp] = 1;
                        }
                        else
                        {
                            counts[EGuideType.Effect_LvDown] = 1;
                        }
                        elem.SetLevel(chunk.levelParam);
                    }
                    break;

                case StoneTablet.EffectType.Disable:
                    {
                        counts[EGuideType.Effect_Disable] = 1;
                        elem.DisableEffects();
                    }
                    break;

                case StoneTablet.EffectType.IgnoreCriteria:
                    {
                        counts[EGuideType.Effect_IgnoreCriteria] = 1;
                        elem.IgnoreCriteria();
                    }
                    break;

                case StoneTablet.EffectType.MultiplyConstLevel:
                    {
                        counts[EGuideType.Effect_MultiplyConstLevel] = 1;
                        elem.SetMultiplyLevel(chunk.levelParam);
                    }
                    break;
            }
        }

        // The wrapper sits on the center cell, which is the PLACED cell if one was parsed. It is
        // moved last among its siblings so it draws above the effect cells.
        if (iconWrapperInElements)
        {
            iconWrapperInElements.rectTransform.anchoredPosition = new Vector2(center.x * 13, center.y * 13);
            iconWrapperInElements.rectTransform.SetAsLastSibling();
        }

        // Sentinel extremes let the first cell set every edge; each cell adds its 13-unit size to
        // the max edges.
        elementsBounds.xMin = 1000;
        elementsBounds.xMax = -1000;
        elementsBounds.yMin = 1000;
        elementsBounds.yMax = -1000;

        foreach (var elem in createdElements)
        {
            elementsBounds.xMin = Mathf.Min(elementsBounds.xMin, elem.rectTransform.anchoredPosition.x);
            elementsBounds.xMax = Mathf.Max(elementsBounds.xMax, elem.rectTransform.anchoredPosition.x + 13);
            elementsBounds.yMin = Mathf.Min(elementsBounds.yMin, elem.rectTransform.anchoredPosition.y);
            elementsBounds.yMax = Mathf.Max(elementsBounds.yMax, elem.rectTransform.anchoredPosition.y + 13);
        }
        {
            // The icon wrapper counts toward the bounds whether or not it is active.
            elementsBounds.xMin = Mathf.Min(elementsBounds.xMin, iconWrapperInElements.rectTransform.anchoredPosition.x);
            elementsBounds.xMax = Mathf.Max(elementsBounds.xMax, iconWrapperInElements.rectTransform.anchoredPosition.x + 13);
            elementsBounds.yMin = Mathf.Min(elementsBounds.yMin, iconWrapperInElements.rectTransform.anchoredPosition.y);
            elementsBounds.yMax = Mathf.Max(elementsBounds.yMax, iconWrapperInElements.rectTransform.anchoredPosition.y + 13);
        }

        elementsZone.anchoredPosition = new Vector2(0, 0);
        // For example, cells at x 0 and 26 give xMin 0, xMax 39, width 39 and a zone width of 38.
        elementsZone.sizeDelta = new Vector2(elementsBounds.width - 1, elementsBounds.height - 1);
        // Reserves 36 units of height around the grid in the layout.
        elementsLayout.preferredHeight = 36 + elementsZone.sizeDelta.y;

        // Shifts every cell so the bounds' minimum corner sits at zero, then negates y so higher
        // grid rows go down the screen; with yMin 0, a cell at y 13 ends at -13.
        foreach (var elem in createdElements)
        {
            elem.rectTransform.anchoredPosition = new Vector2(
                elem.rectTransform.anchoredPosition.x - elementsBounds.position.x,
                elem.rectTransform.anchoredPosition.y - elementsBounds.position.y);
            elem.rectTransform.anchoredPosition = new Vector2(
                elem.rectTransform.anchoredPosition.x,
                -elem.rectTransform.anchoredPosition.y);
        }

        if (iconWrapperInElements)
        {
            iconWrapperInElements.rectTransform.anchoredPosition = new Vector2(
                iconWrapperInElements.rectTransform.anchoredPosition.x - elementsBounds.position.x,
                iconWrapperInElements.rectTransform.anchoredPosition.y - elementsBounds.position.y);
            iconWrapperInElements.rectTransform.anchoredPosition = new Vector2(
                iconWrapperInElements.rectTransform.anchoredPosition.x,
                -iconWrapperInElements.rectTransform.anchoredPosition.y);
        }

        // All paired guides are reset before turning on the ones whose effect types appeared.
        foreach (var guidePair in guidePairs)
        {
            guidePair.target.gameObject.SetActive(false);
        }

        // Effect guides are shown only when attachedWorldTarget tests false.
        if (!attachedWorldTarget)
        {
            foreach (var count in counts)
            {
                GameObject guide;
                if (cachedGuides.TryGetValue(count.Key, out guide))
                {
                    guide.SetActive(true);
                }
            }
        }

        if (readableCriteria != null && readableCriteria.Count > 0)
        {
            criteriaTextWrapper.gameObject.SetActive(true);

            // Groups area names under each criteria string, so one criterion reached through
            // several areas becomes one group with several lines.
            Dictionary<string /* criteria */, List<string> /*area*/> componentizedReadableCriteria = new Dictionary<string, List<string>>();
            // componentize
            foreach (var eachcriteria in readableCriteria)
            {
                if (!componentizedReadableCriteria.ContainsKey(eachcriteria.criteria))
                {
                    componentizedReadableCriteria[eachcriteria.criteria] = new List<string>();
                }
                componentizedReadableCriteria[eachcriteria.criteria].Add(eachcriteria.areaName);
            }

            positionCriteriaText.text = "";
            // The header is written first, so the empty check below always passes and each group
            // starts on a new line.
            positionCriteriaText.text += string.Format("<sprite=\"Keyword\" name=\"LockItem\"><indent=10>{0}", criteriaHeaderString);
            foreach (var kvp in componentizedReadableCriteria)
            {
                if (!string.IsNullOrEmpty(positionCriteriaText.text))
                {
                    positionCriteriaText.text += "\n";
                }

                int inc = 0;
                foreach (var area in kvp.Value)
                {
                    if (inc++ > 0)
                    {
                        positionCriteriaText.text += "\n";
                    }

                    // Each area line repeats the localized criteria name, followed by the
                    // localized area or the raw area name.
                    positionCriteriaText.text += string.Format("<indent=10>{0} ", criteriaLocalizationDictionary[kvp.Key]);

                    if (areaLocalizationDictionary.ContainsKey(area))
                    {
                        positionCriteriaText.text += string.Format("{0}", areaLocalizationDictionary[area]);
                    }
                    else
                    {
                        positionCriteriaText.text += area;
                    }
                }

                // Closes the indent once per group.
                positionCriteriaText.text += "</indent>";
            }
        }
        else
        {
            criteriaTextWrapper.gameObject.SetActive(false);
        }
    }

    public override void OnClosed()
    {
        base.OnClosed();

        // Hides the guides and the price that the Activate methods and ShowPrice turned on, and
        // drops the custom rotation so the next Open shows the item's own.
        rotateGuide.gameObject.SetActive(false);
        sephiriteSelectGuide.gameObject.SetActive(false);
		priceWrapper.gameObject.SetActive(false);
        engravingGuide.gameObject.SetActive(false);
        throwGuide.gameObject.SetActive(false);
        favorGuide.gameObject.SetActive(false);

        showCustomRotation = false;
        customRotation = 0;
    }

	public void ActivateSephiriteSelectGuide()
	{
		sephiriteSelectGuide.gameObject.SetActive(true);
	}

    public void ActivateEngravingGuide()
    {
        engravingGuide.gameObject.SetActive(true);
    }

    public void ActivateBuyGuide()
    {
    }

    public void ActivateSellGuide()
    {
    }

    /// <summary>
    /// Takes effect only on the next Open, which reads these fields, and lasts until OnClosed.
    /// </summary>
    public void SetCustomRotation(int rotation)
    {
        showCustomRotation = true;
        customRotation = rotation;
    }

    public void ActivateRotateGuide()
    {
        rotateGuide.gameObject.SetActive(true);
    }

    public void ActivateThrowGuide()
    {
        throwGuide.gameObject.SetActive(true);
    }

    public void ActivateFavorGuide()
    {
        favorGuide.gameObject.SetActive(true);
    }

	/// <summary>
	/// The price string is shown exactly as given.
	/// </summary>
	public void ShowPrice(string price)
	{
		priceWrapper.gameObject.SetActive(true);
		priceText.text = price;
	}
}
