/*
 * Shows one item category's set-combo progress as an icon, a tier background and a colored
 * "current / next" count. Initialize reads the category from ItemDatabase and asks the combo
 * effect for its threshold table, from which it derives the reached tier and the next threshold.
 * The values passed to Initialize are kept so that a language change can call Initialize again and
 * rebuild the texts. Selecting the element raises OnSelected and opens the synergy tooltip, and
 * deselecting raises OnDeselected and clears Showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
public class UI_SetEffectElement : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    RectTransform _rectTransform;
    public RectTransform rectTransform
    {
        get
        {
            return _rectTransform;
        }
    }

    /// <summary>
    /// Cleared when the element is disabled or deselected.
    /// </summary>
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

    public Sprite[] tierBG = new Sprite[0];
    public RectTransform attach;
    public Image iconImage;
    public Image iconBGImage;
    public TextMeshProUGUI categoryNameText;
    public TextMeshProUGUI currentEffectText;

    /// <summary>
    /// Kept together with avatar, attach, categoryName and comboCount so that ChangeLanguage can
    /// repeat Initialize with the same arguments.
    /// </summary>
    ComboEffectBase comboEffectInstance;
    UnitAvatar avatar;

    string categoryName = "";
    public string CategoryName { get { return categoryName; } }

    public int comboCount = 0;

    public Action<UI_SetEffectElement> OnSelected;
    public Action<UI_SetEffectElement> OnDeselected;

    private void Awake() {
        _rectTransform = GetComponent<RectTransform>();

        // Paired with the removal in OnDestroy so that a destroyed element is not called back on a
        // language change.
        LocalizationManager.Instance.OnLanguageChanged += ChangeLanguage;
    }

    private void OnDestroy() {
        LocalizationManager.Instance.OnLanguageChanged -= ChangeLanguage;
    }

    private void OnDisable()
    {
        Showing = false;
    }

    public void Initialize(string categoryName, UnitAvatar avatar, ComboEffectBase comboEffectInstance, RectTransform attach, int comboCount) {

        this.categoryName = categoryName;
        this.comboCount = comboCount;
        this.comboEffectInstance = comboEffectInstance;
        this.avatar = avatar;
        this.attach = attach;

        // The category icon and name are set whether or not a combo effect is present.
        ItemCategoryEntity ctg = ItemDatabase.FindItemCategory(categoryName);
        iconImage.sprite = ctg.categoryIcon;
        categoryNameText.text = $"{ctg.categoryName}";

        if (comboEffectInstance != null)
        {
            // The keys of this table are the combo counts at which each tier starts.
            SortedDictionary<int, List<string>> effectData = comboEffectInstance.BuildEffectData(avatar, false, false);
            List<int> keys = new List<int>();
            int nextCombo = -1;
            foreach (var each in effectData)
            {
                keys.Add(each.Key);
            }

            keys.Sort();

            // The tier is the number of sorted thresholds at or below comboCount: with keys 2, 4,
            // 6 and comboCount 5 it is 2. The background sprite then uses index comboTier - 1 with
            // clamped access, so tier 1 takes the first sprite.
            int comboTier = 0;
            foreach (int key in keys)
            {
                if (comboCount < key)
                {
                    break;
                }
                comboTier++;
            }

            // refresh background
            iconBGImage.sprite = tierBG.SafeRandomAccess(comboTier - 1, ArrayExtensions.ERandomAccessType.Clamp);

            // Finds the next target: on an exact match it takes the following key, otherwise the
            // first larger key. With keys 2, 4, 6, a count of 3 gives 4 and a count of 4 gives 6.
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == comboCount)
                {
                    nextCombo = keys.SafeRandomAccess(i + 1, ArrayExtensions.ERandomAccessType.Clamp);
                    break;
                }
                else if(keys[i] > comboCount)
                {
                    nextCombo = keys[i];
                    break;
                }
            }

            // Reached when comboCount is above every key (count 7 with keys 2, 4, 6 gives 6) or
            // when there are no keys (gives 0).
            if (nextCombo == -1) {
                if (keys.Count > 0)
                {
                    nextCombo = keys[keys.Count - 1];
                }
                else
                {
                    nextCombo = 0;
                } 
            }

            if (keys.Count > 0)
            {
                // Tiers 0 to 5 each get a TextMeshPro color tag. Any higher tier gets an empty
                // string, so the text shows no color.
                string tierColor = comboTier switch
                {
                    0 => "<color=grey>",
                    1 => "<color=" + BratavexUtility.ToHex(ItemDatabase.CommonColor) + ">",
                    2 => "<color=#99FFBD>",
                    3 => "<color=" + BratavexUtility.ToHex(ItemDatabase.UncommonColor) + ">",
                    4 => "<color=" + BratavexUtility.ToHex(ItemDatabase.RareColor) + ">",
                    5 => "<color=" + BratavexUtility.ToHex(ItemDatabase.LegendColor) + ">",
                    _ => ""
                };

                // The closing tag is added only when an opening tag was written, which keeps the
                // rich text balanced.
                string tierColorEnd = string.IsNullOrEmpty(tierColor) ? "" : "</color>";

                currentEffectText.text = $"{tierColor}{comboCount} / {nextCombo}{tierColorEnd}";
            }
            else
            {
                // With no thresholds, nothing can be reached, so the count is shown in grey
                // against a target of 0.
                currentEffectText.text = $"<color=grey>{comboCount} / 0</color>";
            }
            
        }
        else {
            // A null combo effect shows this fixed text. The tier background and the count are not
            // updated.
            currentEffectText.text = "deprecated combo type";
        }
    }

    public void OnSelect(BaseEventData eventData) {
        // Listeners are told before the tooltip opens, and this happens even when no combo effect
        // is set.
        OnSelected?.Invoke(this);
        ItemCategoryEntity ctg = ItemDatabase.FindItemCategory(this.categoryName);

        if (comboEffectInstance != null) {
            SynergyTooltipData tooltipData = new SynergyTooltipData()
            {
                itemCategory = ctg,
                comboCount = comboCount,
                comboEffectInstance = comboEffectInstance
            };

            // The tooltip is opened with this element as the opener, offset by half the element's
            // size, and is then attached to the attach target.
            UIManager.Instance.GetElement<UI_SynergyTooltip>().Open(this, rectTransform, rectTransform.sizeDelta * 0.5f, tooltipData);
            UIManager.Instance.GetElement<UI_SynergyTooltip>().AttachToUITarget(attach);
        }
    }

    public void OnDeselect(BaseEventData eventData) {
        OnDeselected?.Invoke(this);
        Showing = false;
    }

    /// <summary>
    /// Rebuilding through Initialize fetches the category name again and recomputes the count text.
    /// </summary>
    void ChangeLanguage(string language)
    {
        Initialize(categoryName, avatar, comboEffectInstance, attach, comboCount);
    }
}
