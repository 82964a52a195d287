/*
 * Defines placement rules for charms in a grid inventory, each rule a component with two checks of
 * the same condition. GetCriteria tests the slot where the charm's item currently sits, and
 * IsActivePosition tests a given position for a given item. Most rules read the horizontal
 * neighbors, the eight surrounding cells, or how the cell's storage index relates to
 * CurrentInventoryStorage, which is the number of usable slots and may end partway through the
 * last row. One rule instead reads the avatar's HP and ignores position.
 */
using UnityEngine;

public abstract class CharmActivateCriteria : MonoBehaviour
{
    public LocalizedString criteriaString = new LocalizedString("CharmActivateCriteria_XXXX");

    public override string ToString()
    {
        return criteriaString.ToString();
    }

    /// <summary>
    /// Evaluates the rule at the slot the charm's item occupies now.
    /// </summary>
    public abstract bool GetCriteria(Charm_Basic charm);
    /// <summary>
    /// Evaluates the rule at pos for item, without the item having to be there.
    /// </summary>
    public abstract bool IsActivePosition(NewItemOwnInstance item, GridInventory inventory, ItemPosition pos);
}

public class CharmActivateCriteria_BothSideCharm : CharmActivateCriteria
{
    public override bool GetCriteria(Charm_Basic charm)
    {
        // Neighbor coordinates are built before the bounds test; FindItem is only called once the
        // test below passes.
        ItemPosition left = new ItemPosition((sbyte)(charm.Item.XIdx - 1), charm.Item.YIdx);
        ItemPosition right = new ItemPosition((sbyte)(charm.Item.XIdx + 1), charm.Item.YIdx);

        // Both horizontal neighbors must lie inside the grid. Example: with Width 6, x must be
        // between 1 and 4.
        if (charm.Item.XIdx > 0 && charm.Item.XIdx < charm.Inventory.Width - 1)
        {
            NewItemOwnInstance itemLeft = charm.Inventory.FindItem(left);
            NewItemOwnInstance itemRight = charm.Inventory.FindItem(right);

            if (itemLeft != null && itemRight != null && itemLeft.Entity.type == EItemType.Charm && itemRight.Entity.type == EItemType.Charm)
            {
                return true;
            }
        }

        return false;
    }

    public override bool IsActivePosition(NewItemOwnInstance item, GridInventory inventory, ItemPosition pos)
    {
        ItemPosition left = new ItemPosition((sbyte)(pos.x - 1), pos.y);
        ItemPosition right = new ItemPosition((sbyte)(pos.x + 1), pos.y);

        if (pos.x > 0 && pos.x < inventory.Width - 1)
        {
            NewItemOwnInstance itemLeft = inventory.FindItem(left);
            NewItemOwnInstance itemRight = inventory.FindItem(right);

            if (itemLeft != null && itemRight != null && itemLeft.Entity.type == EItemType.Charm && itemRight.Entity.type == EItemType.Charm)
            {
                return true;
            }
        }

        return false;
    }
}

public class CharmActivateCriteria_BothSidesAreEmpty : CharmActivateCriteria
{
    public override bool GetCriteria(Charm_Basic charm)
    {
        ItemPosition left = new ItemPosition((sbyte)(charm.Item.XIdx - 1), charm.Item.YIdx);
        ItemPosition right = new ItemPosition((sbyte)(charm.Item.XIdx + 1), charm.Item.YIdx);


        // Number of usable cells in a partial last row. Example: storage 22 and Width 6 give 4; a
        // storage that fills every row gives 0.
        int inventoryColumn = charm.Inventory.CurrentInventoryStorage % charm.Inventory.Width;
        if (charm.Item.XIdx > 0 && charm.Item.XIdx < charm.Inventory.Width - 1)
        {
            // The charm passes when every row is full, when it is not on the last row, or when its
            // right neighbor is still a usable cell. Example: column 4 on the last row allows x up
            // to 2.
            if (inventoryColumn == 0 || charm.Item.YIdx < charm.Inventory.Height - 1 || charm.Item.XIdx < inventoryColumn - 1)
            {
                if (charm.Inventory.FindItem(left) == null && charm.Inventory.FindItem(right) == null)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public override bool IsActivePosition(NewItemOwnInstance item, GridInventory inventory, ItemPosition pos)
    {
        ItemPosition left = new ItemPosition((sbyte)(pos.x - 1), pos.y);
        ItemPosition right = new ItemPosition((sbyte)(pos.x + 1), pos.y);

        NewItemOwnInstance leftItem = inventory.FindItem(left);
        NewItemOwnInstance rightItem = inventory.FindItem(right);

        int inventoryColumn = inventory.CurrentInventoryStorage % inventory.Width;
        if (pos.x > 0 && pos.x < inventory.Width - 1)
        {
            if (inventoryColumn == 0 || pos.y < inventory.Height - 1 || pos.x < inventoryColumn - 1)
            {
                // A neighbor held by the same instance counts as empty, and a null item skips the
                // neighbor test.
                if ((leftItem == null || item == null || leftItem.InstanceID == item.InstanceID) && (rightItem == null || item == null || rightItem.InstanceID == item.InstanceID))
                {
                    return true;
                }
            }
        }

        return false;
    }
}

public class CharmActivateCriteria_BottomInInventory : CharmActivateCriteria
{
    public override bool GetCriteria(Charm_Basic charm)
    {
        // Passes for the last six storage indices. Example: storage 24 gives indices 18 to 23.
        if (charm.Inventory.PosToIdx(charm.Item.XIdx, charm.Item.YIdx) >= charm.Inventory.CurrentInventoryStorage - 6)
        {
            return true;
        }

        return false;
    }

    public override bool IsActivePosition(NewItemOwnInstance item, GridInventory inventory, ItemPosition pos)
    {
        if (inventory.PosToIdx(pos.x, pos.y) >= inventory.CurrentInventoryStorage - 6)
        {
            return true;
        }

        return false;
    }
}

public class CharmActivateCriteria_FullHP : CharmActivateCriteria
{
    public override bool GetCriteria(Charm_Basic charm)
    {
        // Reads the avatar's HP instead of the inventory.
        if (charm.NetworkAvatar.hp >= charm.NetworkAvatar.MaxHp)
        {
            return true;
        }
        return false;
    }

    public override bool IsActivePosition(NewItemOwnInstance item, GridInventory inventory, ItemPosition pos)
    {
        // Position never satisfies this rule.
        return false;
    }
}

public class CharmActivateCriteria_Inside : CharmActivateCriteria
{
    public override bool GetCriteria(Charm_Basic charm)
    {
        bool isOutlined = true;
        // Fails on the left or right column or the top row.
        if (charm.Item.XIdx <= 0 || charm.Item.YIdx <= 0 || charm.Item.XIdx >= charm.Inventory.Width - 1)
        {
            isOutlined = false;
        }
        else
        {
            // Also needs index + 7 to be a usable slot. Example: with storage 24, index 16 passes
            // and index 17 fails.
            if (charm.Inventory.PosToIdx(charm.Item.XIdx, charm.Item.YIdx) + 7 > (charm.Inventory.CurrentInventoryStorage - 1))
            {
                return false;
            }
        }

        return isOutlined;
    }
    public override bool IsActivePosition(NewItemOwnInstance it, GridInventory inventory, ItemPosition pos)
    {
        bool isOutlined = true;
        if (pos.x <= 0 || pos.y <= 0 || pos.x >= inventory.Width - 1)
        {
            isOutlined = false;
        }
        else
        {
            if (inventory.PosToIdx(pos.x, pos.y) + 7 > (inventory.CurrentInventoryStorage - 1))
            {
                return false;
            }
        }
        return isOutlined;
    }
}

public class CharmActivateCriteria_Near8MagicBook : CharmActivateCriteria
{
    /// <summary>
    /// The eight surrounding offsets, clockwise from (0, 1).
    /// </summary>
    private static readonly ItemPosition[] dir = new ItemPosition[]
    {
        new ItemPosition( 0,  1),
        new ItemPosition( 1,  1),
        new ItemPosition( 1,  0),
        new ItemPosition( 1, -1),
        new ItemPosition( 0, -1),
        new ItemPosition(-1, -1),
        new ItemPosition(-1,  0),
        new ItemPosition(-1,  1),
    };

    public override bool GetCriteria(Charm_Basic charm)
    {
        for (int i = 0; i < 8; i++)
        {
            var pos = new ItemPosition((sbyte)(charm.Item.XIdx + dir[i].x), (sbyte)(charm.Item.YIdx + dir[i].y));
            var item = charm.Inventory.FindItem(pos);
            // The item's Charm must exist and be a Charm_Magic; any other charm type does not
            // count.
            if (item != null && item.Charm && item.Charm is Charm_Magic)
            {
                return true;
            }
        }

        return false;
    }
    public override bool IsActivePosition(NewItemOwnInstance item, GridInventory inventory, ItemPosition pos)
    {
        for (int i = 0; i < 8; i++)
        {
            var pos2 = new ItemPosition((sbyte)(pos.x + dir[i].x), (sbyte)(pos.y + dir[i].y));
            var item2 = inventory.FindItem(pos2);
            if (item2 != null && item2.Charm && item2.Charm is Charm_Magic)
            {
                return true;
            }
        }

        return false;
    }
}

public class CharmActivateCriteria_NeighborsAreFull : CharmActivateCriteria
{
    private static readonly ItemPosition[] dir = new ItemPosition[]
    {
        new ItemPosition( 0,  1),
        new ItemPosition( 1,  1),
        new ItemPosition( 1,  0),
        new ItemPosition( 1, -1),
        new ItemPosition( 0, -1),
        new ItemPosition(-1, -1),
        new ItemPosition(-1,  0),
        new ItemPosition(-1,  1),
    };

    public override bool GetCriteria(Charm_Basic charm)
    {
        bool fullnessBonus = true;
        for (int i = 0; i < 8; i++)
        {
            var pos = new ItemPosition(charm.Item.XIdx, charm.Item.YIdx) + dir[i];
            // Stops at the first empty neighbor. Cells beyond the grid count as full only if
            // FindItem returns an item for them.
            if (charm.Inventory.FindItem(pos) == null)
            {
                fullnessBonus = false;
                break;
            }
        }

        return fullnessBonus;
    }
    public override bool IsActivePosition(NewItemOwnInstance item, GridInventory inventory, ItemPosition pos)
    {
        bool fullnessBonus = true;
        for (int i = 0; i < 8; i++)
        {
            var pos2 = pos + dir[i];
            if (inventory.FindItem(pos2) == null)
            {
                fullnessBonus = false;
                break;
            }
        }

        return fullnessBonus;
    }
}

public class CharmActivateCriteria_Outlined : CharmActivateCriteria
{
    public override bool GetCriteria(Charm_Basic charm)
    {
        bool isOutlined = false;
        // True on the left or right column or the top row; otherwise the last six storage indices
        // also count.
        if (charm.Item.XIdx <= 0 || charm.Item.YIdx <= 0 || charm.Item.XIdx >= charm.Inventory.Width - 1)
        {
            isOutlined = true;
        }
        else
        {
            if (charm.Inventory.PosToIdx(charm.Item.XIdx, charm.Item.YIdx) >= charm.Inventory.CurrentInventoryStorage - 6)
            {
                return true;
            }
        }

        return isOutlined;
    }
    public override bool IsActivePosition(NewItemOwnInstance it, GridInventory inventory, ItemPosition pos)
    {
        bool isOutlined = false;
        if (pos.x <= 0 || pos.y <= 0 || pos.x >= inventory.Width - 1)
        {
            isOutlined = true;
        }
        else
        {
            if (inventory.PosToIdx(pos.x, pos.y) >= inventory.CurrentInventoryStorage - 6)
            {
                return true;
            }
        }
        return isOutlined;
    }
}

public class CharmActivateCriteria_SideEnd : CharmActivateCriteria
{
    public override bool GetCriteria(Charm_Basic charm)
    {
        // Columns 0 and 5 are fixed numbers and do not depend on the inventory's Width.
        if (charm.Item.XIdx == 0 || charm.Item.XIdx == 5)
        {
            return true;
        }

        return false;
    }

    public override bool IsActivePosition(NewItemOwnInstance item, GridInventory inventory, ItemPosition pos)
    {
        if (pos.x == 0 || pos.x == 5)
        {
            return true;
        }

        return false;
    }
}

public class CharmActivateCriteria_TopInInventory : CharmActivateCriteria
{
    public override bool GetCriteria(Charm_Basic charm)
    {
        // Passes only for the top row.
        if (charm.Item.YIdx == 0)
        {
            return true;
        }

        return false;
    }

    public override bool IsActivePosition(NewItemOwnInstance item, GridInventory inventory, ItemPosition pos)
    {
        if (pos.y == 0)
        {
            return true;
        }

        return false;
    }
}
