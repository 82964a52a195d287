using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the items of an opened chest or safe. AcquireAll moves every item that fits into the actor's
/// inventory and takes it out of the chest; the viewer closes once the chest is empty. A safe's items
/// are taken through the actor's safe commands: a click on an item's icon takes it, AcquireAll all.
/// </summary>
public class UI_InventoryViewer : UIBase
{
    public Image itemIconPrefab;
    public RectTransform itemIconContainer;

    private readonly List<Image> itemIcons = new List<Image>();

    public ItemChest Chest { get; private set; }
    public Safe Safe { get; private set; }
    public UnitAvatar Actor { get; private set; }

    public void Open(ItemChest chest, UnitAvatar actor)
    {
        Chest = chest;
        Actor = actor;
        Open();
        Refresh();
    }

    public void Open(Safe safe, UnitAvatar actor)
    {
        Safe = safe;
        Actor = actor;
        Open();
        Refresh();
    }

    public override void OnClosed()
    {
        base.OnClosed();
        Chest = null;
        Safe = null;
        Actor = null;
    }

    /// <summary>
    /// The items of the chest (or safe), once each (an item may cover several cells).
    /// </summary>
    private List<NewItemOwnInstance> GetChestItems()
    {
        List<NewItemOwnInstance> items = new List<NewItemOwnInstance>();
        GridInventory inventory = Chest ? Chest.inventory : Safe ? Safe.Inventory : null;
        if (!inventory)
            return items;

        foreach (NewItemOwnInstance item in inventory.inventoryMatrix.Values)
        {
            if (item != null && !items.Contains(item))
                items.Add(item);
        }

        return items;
    }

    /// <summary>
    /// Moves the chest's items into the actor's inventory. The inventories change on the server,
    /// so this acts where the actor's inventory is served (the host).
    /// </summary>
    public void AcquireAll()
    {
        if (Safe && Actor)
        {
            Actor.CmdAcquireAllItemFromSafe(Safe);
            Refresh();
            if (GetChestItems().Count == 0)
                Close();
            return;
        }

        if (!Chest || !Actor || !Actor.Inventory || !Actor.Inventory.isServer)
            return;

        using (new GridInventory.Permission(Actor.Inventory))
        {
            foreach (NewItemOwnInstance item in GetChestItems())
            {
                if (Actor.Inventory.AddItem(item.Metadata) == ItemAdditionResult.Success)
                    Chest.RequestDecreaseItem(item.XIdx, item.YIdx, (sbyte)item.Quantity);
            }
        }

        Refresh();

        if (GetChestItems().Count == 0)
            Close();
    }

    /// <summary>
    /// The click on the index-th item's icon: a safe's item is taken into the actor's inventory.
    /// </summary>
    public void Acquire(int index)
    {
        List<NewItemOwnInstance> items = GetChestItems();
        if (!Safe || !Actor || index >= items.Count)
            return;

        Actor.CmdAcquireItemFromSafe(Safe, items[index].XIdx, items[index].YIdx);
        Refresh();
        if (GetChestItems().Count == 0)
            Close();
    }

    private void Refresh()
    {
        List<NewItemOwnInstance> items = GetChestItems();

        while (itemIconPrefab && itemIcons.Count < items.Count)
        {
            Image icon = Instantiate(itemIconPrefab, itemIconContainer ? itemIconContainer : rectTransform);
            int index = itemIcons.Count;
            if (icon.TryGetComponent(out Button button))
                button.onClick.AddListener(() => Acquire(index));
            itemIcons.Add(icon);
        }

        for (int i = 0; i < itemIcons.Count; i++)
        {
            bool used = i < items.Count;
            itemIcons[i].gameObject.SetActive(used);

            if (used)
                itemIcons[i].sprite = items[i].Entity ? items[i].Entity.Icon : null;
        }
    }
}
