/*
 * Loads the TreeShopItemEntity assets from Resources into an id-keyed dictionary on the first Find
 * or GetAll.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static catalogue of the tree shop nodes (Resources folder "TreeShopItem").
/// </summary>
public static class TreeShopItemDatabase
{
    private static Dictionary<int, TreeShopItemEntity> itemDictionary = null;

    public static void Initialize()
    {
        itemDictionary = new Dictionary<int, TreeShopItemEntity>();
        foreach (var item in Resources.LoadAll<TreeShopItemEntity>("TreeShopItem"))
        {
            // With a duplicate id, the asset loaded last replaces the earlier one.
            itemDictionary[item.id] = item;
        }
    }

    public static TreeShopItemEntity Find(int id)
    {
        if (itemDictionary == null) Initialize();
        return itemDictionary.TryGetValue(id, out var item) ? item : null;
    }

    public static List<TreeShopItemEntity> GetAll()
    {
        if (itemDictionary == null) Initialize();
        // Each call returns a new list, so callers can change it without touching the catalogue.
        return new List<TreeShopItemEntity>(itemDictionary.Values);
    }
}
