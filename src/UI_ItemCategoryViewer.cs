using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Beside an item tooltip: one block per combo (item category) of the item, with the number of
/// its items the player holds (one more when the item would be added, unless unique pairs make
/// a held item enchant instead) and the combo's effect at that count. The keywords linked in the
/// effects are added to the tooltip's keywords.
/// </summary>
public class UI_ItemCategoryViewer : UIBase
{
    public VerticalLayoutGroup verticalLayoutGroup;
    public TextMeshProUGUI categoryTextPrefab;

    private readonly List<TextMeshProUGUI> categoryTexts = new List<TextMeshProUGUI>();

    public void Initialize(ItemEntity entity, GridInventory inventory, bool expectAddition, bool uniquePair, HashSet<string> openingKeywords)
    {
        Clear();

        if (!entity || !categoryTextPrefab)
            return;

        // With unique pairs on, adding an item already held enchants it and the counts stay.
        bool added = expectAddition && !(uniquePair && inventory && inventory.HasItem(entity, out _, out _, out _));

        foreach (string category in entity.categories)
        {
            ItemCategoryEntity categoryEntity = ItemDatabase.FindItemCategory(category);
            if (!categoryEntity)
                continue;

            int count = inventory ? inventory.currentAppliedSetEffect.GetValueOrDefault(category) : 0;
            if (added)
                count++;

            SynergyTooltipData data = new SynergyTooltipData { itemCategory = categoryEntity, comboCount = count, showDropBonus = false };

            TextMeshProUGUI text = Instantiate(categoryTextPrefab, verticalLayoutGroup ? verticalLayoutGroup.transform : transform);
            text.gameObject.SetActive(true);
            text.text = $"{data.Name} ({count})\n{data.Context}";
            categoryTexts.Add(text);

            if (openingKeywords != null)
            {
                text.ForceMeshUpdate();
                for (int i = 0; i < text.textInfo.linkCount; i++)
                    openingKeywords.Add(text.textInfo.linkInfo[i].GetLinkID());
            }
        }

        gameObject.SetActive(categoryTexts.Count > 0);
    }

    public void Clear()
    {
        foreach (TextMeshProUGUI text in categoryTexts)
        {
            if (text)
                Destroy(text.gameObject);
        }

        categoryTexts.Clear();
        gameObject.SetActive(false);
    }
}
