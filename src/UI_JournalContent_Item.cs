/*
 * Builds the journal's item tab. Initialize creates one filter button for each EItemCategory
 * value, and only on its first successful call. A button click calls RefreshItems, which destroys
 * the shown entries and fills the contents container with item icons or combo icons for that
 * category. The first entry then becomes the parent panel's default selectable. Entry lists and
 * counts are rebuilt from the item database on every call, while shown entries are destroyed on
 * disable, in Cleanup and before each refresh.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Item tab of the journal: one filter button per item category (charms, stone tablets, other
/// items, combos) with the number of entries in it, and the entries of the chosen category:
/// an icon with its tooltip for each item, or each combo (item category) for combos.
/// </summary>
public class UI_JournalContent_Item : MonoBehaviour
{
    [HideInInspector] public UI_JournalPanel parentPanel;

    [Header("Category Buttons")]
    public RectTransform categoryButtonContainer;
    public UI_JournalPanel_SearchOptionButton categoryButtonPrefab;
    public LocalizedString comboCategoryName = new LocalizedString("UI_JournalPanel_Combo");

    [Header("Contents")]
    public RectTransform contentsContainer;
    public UI_ItemIcon itemIconPrefab;
    public UI_JournalSetEffectIcon comboIconPrefab;
    public RectTransform tooltipAnchor;

    /// <summary>
    /// Filled only by Initialize, keyed by category; RefreshItems and UpdateButtonTexts walk it, so
    /// before Initialize they mark and label nothing.
    /// </summary>
    private readonly Dictionary<EItemCategory, UI_JournalPanel_SearchOptionButton> categoryButtons =
        new Dictionary<EItemCategory, UI_JournalPanel_SearchOptionButton>();

    /// <summary>
    /// Game objects of the entries currently shown; this class instantiates them and Clear destroys
    /// them.
    /// </summary>
    private readonly List<GameObject> entries = new List<GameObject>();

    /// <summary>
    /// Hiding the tab drops its entries, so when it is shown again it stays empty until a category
    /// is refreshed.
    /// </summary>
    private void OnDisable()
    {
        Clear();
    }

    public void Initialize(PlayerSpawner playerSpawner, UI_JournalPanel parentPanel)
    {
        this.parentPanel = parentPanel;

        // Once buttons exist, a later Initialize only updates parentPanel; without this return,
        // Dictionary.Add would throw on the repeated category keys.
        if (categoryButtons.Count > 0 || !categoryButtonPrefab)
            return;

        foreach (EItemCategory category in System.Enum.GetValues(typeof(EItemCategory)))
        {
            UI_JournalPanel_SearchOptionButton button = Instantiate(categoryButtonPrefab, categoryButtonContainer);
            // The click handler refreshes with this button's own category.
            EItemCategory c = category;
            button.Initialize(GetCategoryName(category), category.ToString(), _ => RefreshItems(c), Color.white);
            categoryButtons.Add(category, button);
        }
    }

    public void Cleanup()
    {
        Clear();
    }

    /// <summary>
    /// Shows the entries of the category and marks its button.
    /// </summary>
    public void RefreshItems(EItemCategory category)
    {
        Clear();

        foreach (KeyValuePair<EItemCategory, UI_JournalPanel_SearchOptionButton> pair in categoryButtons)
            pair.Value.SetSelected(pair.Key == category);

        // Combo entries are item category ids gathered from all items, not items themselves.
        if (category == EItemCategory.Combo)
        {
            foreach (string combo in GetCombos())
            {
                if (!comboIconPrefab)
                    break;

                UI_JournalSetEffectIcon icon = Instantiate(comboIconPrefab, contentsContainer);
                icon.Initialize(combo);
                icon.tooltipPosition = tooltipAnchor;
                entries.Add(icon.gameObject);
            }
        }
        else
        {
            foreach (ItemEntity item in GetItems(category))
            {
                if (!itemIconPrefab)
                    break;

                UI_ItemIcon icon = Instantiate(itemIconPrefab, contentsContainer);
                icon.SetItem(new ItemMetadata(-1, item));
                icon.tooltipPosition = tooltipAnchor;
                entries.Add(icon.gameObject);
            }
        }

        // When the category is empty, the panel's previous default selectable is left as it was.
        if (entries.Count > 0 && parentPanel)
            parentPanel.defaultSelectable = entries[0];
    }

    /// <summary>
    /// Writes each category's name and entry count on its button (e.g. "Charm (12)").
    /// </summary>
    public void UpdateButtonTexts()
    {
        foreach (KeyValuePair<EItemCategory, UI_JournalPanel_SearchOptionButton> pair in categoryButtons)
        {
            // Each button triggers a fresh scan of the whole database, and for Combo GetCombos
            // scans it once more.
            int count = pair.Key == EItemCategory.Combo ? GetCombos().Count : GetItems(pair.Key).Count;
            pair.Value.UpdateShowText($"{GetCategoryName(pair.Key)} ({count})");
        }
    }

    private string GetCategoryName(EItemCategory category)
    {
        switch (category)
        {
            case EItemCategory.Charm:
                return ItemDatabase.GetItemTypeName(EItemType.Charm).ToString();
            case EItemCategory.StoneTablet:
                return ItemDatabase.GetItemTypeName(EItemType.StoneTablet).ToString();
            case EItemCategory.Misc:
                return ItemDatabase.GetItemTypeName(EItemType.Misc).ToString();
            // Combo, and any other value outside the three item types, takes the combo name.
            default:
                return comboCategoryName.ToString();
        }
    }

    /// <summary>
    /// Charms and stone tablets by their type; every other type of item counts as misc.
    /// </summary>
    private static List<ItemEntity> GetItems(EItemCategory category)
    {
        List<ItemEntity> items = new List<ItemEntity>();

        foreach (ItemEntity item in ItemDatabase.GetAll())
        {
            if (!item)
                continue;

            // E.g. an item whose type is neither Charm nor StoneTablet is counted under Misc. So
            // the three item categories split the database with no overlap.
            EItemCategory itemCategory = item.type == EItemType.Charm ? EItemCategory.Charm
                : item.type == EItemType.StoneTablet ? EItemCategory.StoneTablet
                : EItemCategory.Misc;

            if (itemCategory == category)
                items.Add(item);
        }

        return items;
    }

    /// <summary>
    /// The item categories (combos) the items belong to, each once.
    /// </summary>
    private static List<string> GetCombos()
    {
        List<string> combos = new List<string>();

        foreach (ItemEntity item in ItemDatabase.GetAll())
        {
            if (!item)
                continue;

            foreach (string category in item.categories)
            {
                // E.g. two items both listing "X" add "X" once. A category string with no
                // ItemCategoryEntity in the database is left out of the list and the count.
                if (!combos.Contains(category) && ItemDatabase.FindItemCategory(category))
                    combos.Add(category);
            }
        }

        return combos;
    }

    private void Clear()
    {
        foreach (GameObject entry in entries)
        {
            // The Unity null check skips entries already destroyed elsewhere.
            if (entry)
                Destroy(entry);
        }

        entries.Clear();
    }
}
