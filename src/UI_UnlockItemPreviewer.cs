/*
 * Builds one item icon under itemIconContentZone for each id the item database resolves; unknown
 * ids are skipped. Each Open and each close destroys the previous icons, and the first icon
 * becomes the default selectable.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the items a tree shop node unlocks, one icon an item entity id.
/// </summary>
public class UI_UnlockItemPreviewer : UIBase
{
    public RectTransform itemIconContentZone;
    public UI_ItemIcon itemIconPrefab;

    private readonly List<UI_ItemIcon> itemIcons = new List<UI_ItemIcon>();

    public void Open(List<int> itemIds)
    {
        // Reopening without clearing would stack new icons on the old ones.
        ClearIcons();

        foreach (int id in itemIds)
        {
            ItemEntity entity = ItemDatabase.FindItemById(id);
            if (!entity)
                continue;

            UI_ItemIcon icon = Instantiate(itemIconPrefab, itemIconContentZone);
            icon.SetItem(new ItemMetadata(-1, entity.id, 1), null);
            itemIcons.Add(icon);
        }

        // With no icon made, defaultSelectable keeps whatever value it had before.
        if (itemIcons.Count > 0)
            defaultSelectable = itemIcons[0].gameObject;

        Open();
    }

    public override void OnClosed()
    {
        base.OnClosed();
        ClearIcons();
    }

    private void ClearIcons()
    {
        foreach (UI_ItemIcon icon in itemIcons)
        {
            if (icon)
                Destroy(icon.gameObject);
        }

        itemIcons.Clear();
    }
}
