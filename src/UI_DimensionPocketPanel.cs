using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The dimension pocket, where items are kept over a lost run. Each item takes room by its
/// rarity: 1 for common, one more for each rarity above. Opened at a game over, it shows the items
/// the game over label kept; the player chooses among them up to the pocket's size, and the choice
/// is set as the pocket when the panel closes, for the next run to bring in.
/// </summary>
public class UI_DimensionPocketPanel : UIBase, IUIPlayerSettable
{
    public RectTransform itemIconContentZone;
    public UI_ItemIcon itemIconPrefab;
    public TextMeshProUGUI capacityText;

    private PlayerLocalDataStorage localDataStorage;
    private readonly List<UI_ItemIcon> itemIcons = new List<UI_ItemIcon>();
    private readonly List<ItemMetadata> chosenItems = new List<ItemMetadata>();
    private int capacity;

    public static int GetCapacity(EItemRarity rarity)
    {
        return (int)rarity + 1;
    }

    public void Connect(GameObject playerObject)
    {
        localDataStorage = playerObject.GetComponent<PlayerLocalDataStorage>();
    }

    public void Disconnect()
    {
        localDataStorage = null;
    }

    /// <summary>
    /// An icon for each item the game over label kept; nothing is chosen yet.
    /// </summary>
    public override void OnOpened()
    {
        base.OnOpened();

        foreach (var icon in itemIcons)
        {
            Destroy(icon.gameObject);
        }
        itemIcons.Clear();
        chosenItems.Clear();

        var gameOverLabel = UIManager.Instance.GetElement<UI_GameOverLabel>();
        capacity = gameOverLabel.cachedDimensionPocketStorage;

        foreach (var item in gameOverLabel.cachedDimensionPocketItem)
        {
            var icon = Instantiate(itemIconPrefab, itemIconContentZone);
            icon.SetItem(item, (button, clicked) => Choose(clicked));
            itemIcons.Add(icon);
        }

        UpdateCapacityText();
    }

    public override void OnClosed()
    {
        base.OnClosed();

        if (localDataStorage)
        {
            localDataStorage.SetDimensionPocket(chosenItems);
        }
    }

    /// <summary>
    /// A chosen item is put back; another is chosen only if it fits in the room left.
    /// </summary>
    private void Choose(UI_ItemIcon icon)
    {
        if (chosenItems.Remove(icon.Item))
        {
            icon.SetFavorite(false, false);
        }
        else if (GetUsedCapacity() + GetCapacity(ItemDatabase.FindItemById(icon.Item.entityID).rarity) <= capacity)
        {
            chosenItems.Add(icon.Item);
            icon.SetFavorite(true, false);
        }

        UpdateCapacityText();
    }

    private int GetUsedCapacity()
    {
        int used = 0;
        foreach (var item in chosenItems)
        {
            used += GetCapacity(ItemDatabase.FindItemById(item.entityID).rarity);
        }
        return used;
    }

    private void UpdateCapacityText()
    {
        capacityText.text = $"{GetUsedCapacity()} / {capacity}";
    }
}
