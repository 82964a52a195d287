/*
 * Static lore registry, built lazily from assets under Resources "Lore", plus wrappers around
 * viewed and read flags stored in save data. Initialize indexes lore by key and by category, sorts
 * each category list by order, and indexes categories by key. Each query method calls Initialize
 * when the lore map is null, so after Destroy the next query rebuilds everything. Viewed and read
 * flags live in SaveManager.Current under names built from the key and need no initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LoreDatabase
{
    private static Dictionary<string, LoreEntity> loreDictionary;
    private static Dictionary<string, List<LoreEntity>> loreByCategory;
    private static Dictionary<string, LoreCategoryEntity> loreCategoryDictionary;
    
    public static void Initialize()
    {
        loreDictionary = new Dictionary<string, LoreEntity>();
        loreByCategory = new Dictionary<string, List<LoreEntity>>();
        loreCategoryDictionary = new Dictionary<string, LoreCategoryEntity>();

        // 로어 엔티티 로딩
        var allLore = Resources.LoadAll<LoreEntity>("Lore");
        foreach (var lore in allLore)
        {
            // A lore asset with an empty key appears in neither map.
            if (string.IsNullOrEmpty(lore.key))
                continue;

            // With duplicate keys the later asset replaces the earlier one here, but both remain
            // in their category list.
            loreDictionary[lore.key] = lore;

            // Lore with an empty category is grouped under "Etc".
            string category = "Etc";
            if (!string.IsNullOrEmpty(lore.category))
            {
                category = lore.category;
            }

            if (!loreByCategory.ContainsKey(category))
            {
                loreByCategory[category] = new List<LoreEntity>();
            }
            loreByCategory[category].Add(lore);
        }

        // 카테고리별로 order 기준 정렬
        foreach (var categoryList in loreByCategory.Values)
        {
            // List.Sort is unstable, so entries with the same order value can end up in any
            // relative order.
            categoryList.Sort((a, b) => a.order.CompareTo(b.order));
        }

        // 로어 카테고리 로딩
        var allCategories = Resources.LoadAll<LoreCategoryEntity>("Lore");
        foreach (var category in allCategories)
        {
            if (string.IsNullOrEmpty(category.key))
            {
                Debug.LogError($"{category}에 설정된 key가 없음");
                continue;
            }

            // A duplicate category key keeps the category loaded last.
            loreCategoryDictionary[category.key] = category;
        }
    }
    
    public static void Destroy()
    {
        loreDictionary = null;
        loreByCategory = null;
        loreCategoryDictionary = null;
    }
    
    public static LoreEntity FindLoreByKey(string key)
    {
        // Only loreDictionary is tested because Initialize and Destroy set and clear all three
        // maps together; a null key makes TryGetValue throw.
        if (loreDictionary == null) Initialize();
        // A null key throws here.
        if (loreDictionary.TryGetValue(key, out var lore))
        {
            return lore;
        }
        
        return null;
    }
    
    public static bool IsViewed(string key)
    {
        if (string.IsNullOrEmpty(key)) return false;
        // The flag name is built from the key; for key "x" it is DialogProp_x_Viewed, while read
        // state uses the separate Lore_x_Read.
        return SaveManager.Current.GetBool($"DialogProp_{key}_Viewed", false);
    }

    public static void MarkAsViewed(string key)
    {
        if (string.IsNullOrEmpty(key)) return;
        SaveManager.Current.SetBool($"DialogProp_{key}_Viewed", true);
    }

    public static bool IsRead(string key)
    {
        if (string.IsNullOrEmpty(key)) return false;
        return SaveManager.Current.GetBool($"Lore_{key}_Read", false);
    }

    public static void MarkAsRead(string key)
    {
        if (string.IsNullOrEmpty(key)) return;
        SaveManager.Current.SetBool($"Lore_{key}_Read", true);
    }

    public static IEnumerable<LoreEntity> GetAll()
    {
        if (loreDictionary == null) Initialize();
        // OrderBy is stable, so entries with equal order keep the dictionary's enumeration order;
        // the query is evaluated only when enumerated.
        return loreDictionary.Values.OrderBy(x => x.order);
    }

    public static IEnumerable<LoreEntity> GetLoreByCategory(string category)
    {
        if (loreDictionary == null) Initialize();
        if (loreByCategory.TryGetValue(category, out var list))
        {
            // The stored list is returned as is, already sorted by order; an unknown category
            // gives null rather than an empty sequence.
            return list;
        }
        return null;
    }
    
    public static LoreCategoryEntity GetLoreCategory(string key)
    {
        if (loreDictionary == null) Initialize();
        if (loreCategoryDictionary.TryGetValue(key, out var category))
        {
            return category;
        }
        return null;
    }

    public static LoreCategoryEntity[] GetAllLoreCategories()
    {
        if (loreDictionary == null) Initialize();
        return loreCategoryDictionary.Values.ToArray();
    }

    public static LoreCategoryEntity[] GetAlwaysShowLoreCategories()
    {
        if (loreDictionary == null) Initialize();
        // Only categories with showAlways set are returned, in the dictionary's enumeration order.
        return loreCategoryDictionary.Values.Where(x => x.showAlways).ToArray();
    }
}
