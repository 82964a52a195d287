using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static catalogue of the items (Resources folder "Item") and item categories ("ItemCategory"),
/// with the shop price and rarity rules shared by every shop and reward.
/// </summary>
public static class ItemDatabase
{
    public static readonly Color CommonColor = new Color(0.85f, 0.85f, 0.85f);
    public static readonly Color UncommonColor = new Color(0.36f, 0.78f, 0.36f);
    public static readonly Color RareColor = new Color(0.33f, 0.6f, 1f);
    public static readonly Color LegendColor = new Color(1f, 0.62f, 0.18f);

    private static Dictionary<int, ItemEntity> itemDictionary = null;
    private static Dictionary<string, ItemCategoryEntity> categoryDictionary = null;

    public static void Initialize()
    {
        itemDictionary = new Dictionary<int, ItemEntity>();
        categoryDictionary = new Dictionary<string, ItemCategoryEntity>();

        foreach (var item in Resources.LoadAll<ItemEntity>("Item"))
        {
            itemDictionary[item.id] = item;
        }
        foreach (var category in Resources.LoadAll<ItemCategoryEntity>("ItemCategory"))
        {
            categoryDictionary[category.id] = category;
        }
    }

    private static void EnsureLoaded()
    {
        if (itemDictionary == null) Initialize();
    }

    public static ItemEntity FindItemById(int id)
    {
        EnsureLoaded();
        return itemDictionary.TryGetValue(id, out var item) ? item : null;
    }

    public static ItemCategoryEntity FindItemCategory(string id)
    {
        EnsureLoaded();
        return id != null && categoryDictionary.TryGetValue(id, out var category) ? category : null;
    }

    public static List<ItemEntity> GetAll()
    {
        EnsureLoaded();
        return new List<ItemEntity>(itemDictionary.Values);
    }

    public static List<ItemEntity> GetAllCharm()
    {
        return GetAll().FindAll(x => x.type == EItemType.Charm);
    }

    /// <summary>
    /// The items sold in the pocket dimension shop.
    /// </summary>
    public static List<ItemEntity> GetAllPocketDimensionItems()
    {
        return GetAll().FindAll(x => x.activeType == EItemActiveType.PocketDimensionShop);
    }

    /// <summary>
    /// A new instance ID drawn from the given generator, so a seeded run gives the same IDs again.
    /// -1 means "no instance" and is never returned.
    /// </summary>
    public static int GenerateInstanceID(System.Random random)
    {
        int id;
        do
        {
            id = random.Next(int.MinValue, int.MaxValue);
        } while (id == -1);
        return id;
    }

    public static Color GetColorViaItemRarity(EItemRarity rarity)
    {
        switch (rarity)
        {
            case EItemRarity.Uncommon: return UncommonColor;
            case EItemRarity.Rare: return RareColor;
            case EItemRarity.Legend: return LegendColor;
            default: return CommonColor;
        }
    }

    public static LocalizedString GetItemRarityName(EItemRarity rarity)
    {
        return new LocalizedString($"ItemRarity_{rarity}");
    }

    public static LocalizedString GetItemTypeName(EItemType type)
    {
        return new LocalizedString($"ItemType_{type}");
    }

    public static string GetItemTypeString(EItemType type)
    {
        return GetItemTypeName(type).ToString();
    }

    /// <summary>
    /// How many of one item a single cell holds.
    /// </summary>
    public static int MaxStackCount(EItemType type)
    {
        switch (type)
        {
            case EItemType.Potion:
            case EItemType.Food:
            case EItemType.ThrowingWeapon:
            case EItemType.Scroll:
                return 5;
            case EItemType.Misc:
                return 99;
            default:
                return 1;
        }
    }

    /// <summary>
    /// Only what can be used from the hand goes to the quick slots.
    /// </summary>
    public static bool IsAvailableInQuickSlot(EItemType type)
    {
        return type == EItemType.Potion || type == EItemType.Food || type == EItemType.ThrowingWeapon || type == EItemType.Scroll;
    }

    /// <summary>
    /// Price factor when buying from the shop: each point of Negotiation the shop has over the buyer
    /// adds 1%, each point less takes 1% off (between 50% and 200%).
    /// </summary>
    public static float GetNegoRatio(int shopNegotiation, int buyerNegotiation)
    {
        return Mathf.Clamp(1f + (shopNegotiation - buyerNegotiation) * 0.01f, 0.5f, 2f);
    }

    /// <summary>
    /// Share of the price paid when selling to the shop: half the price, moved 1% per point of
    /// Negotiation difference (between 10% and 100%).
    /// </summary>
    public static float GetNegoSellRatio(int shopNegotiation, int sellerNegotiation)
    {
        return Mathf.Clamp(0.5f - (shopNegotiation - sellerNegotiation) * 0.01f, 0.1f, 1f);
    }

    public static int GetItemBuyPrice(ItemEntity entity, int shopNegotiation, int buyerNegotiation)
    {
        if (!entity) return 0;
        return Mathf.Max(1, Mathf.RoundToInt(entity.price * GetNegoRatio(shopNegotiation, buyerNegotiation)));
    }

    public static int GetItemSellPrice(ItemEntity entity, int shopNegotiation, int sellerNegotiation)
    {
        if (!entity) return 0;
        return Mathf.Max(0, Mathf.RoundToInt(entity.price * GetNegoSellRatio(shopNegotiation, sellerNegotiation)));
    }

    public static int GetIdentifyCost(ItemEntity entity)
    {
        return entity ? entity.identifyCost : 0;
    }

    /// <summary>
    /// Draws a rarity: legend with legendChance, else rare with rareChance, else uncommon with
    /// uncommonChance, else common (the chances are taken one after another from one roll in [0, 1)).
    /// </summary>
    public static EItemRarity GetRandomRarity(System.Random random, float uncommonChance, float rareChance, float legendChance)
    {
        double roll = random.NextDouble();
        if (roll < legendChance) return EItemRarity.Legend;
        roll -= legendChance;
        if (roll < rareChance) return EItemRarity.Rare;
        roll -= rareChance;
        if (roll < uncommonChance) return EItemRarity.Uncommon;
        return EItemRarity.Common;
    }

    /// <summary>
    /// Luck (0 = none, 1 = full) moves each tier's weight from its normal value towards its "attack"
    /// value; the weights are then turned into the uncommon, rare (rare and very rare) and legend
    /// (epic) chances for <see cref="GetRandomRarity"/>, common taking the rest.
    /// </summary>
    public static void CalculateLuck(float luck, float common, float uncommon, float rare, float veryRare,
        float veryRare_ATTACK, float epic_ATTACK, float epic, float uncommon_ATTACK, float rare_ATTACK,
        out float calcUncommon, out float calcRare, out float calcLegend)
    {
        float t = Mathf.Clamp01(luck);
        float u = Mathf.Lerp(uncommon, uncommon_ATTACK, t);
        float r = Mathf.Lerp(rare, rare_ATTACK, t) + Mathf.Lerp(veryRare, veryRare_ATTACK, t);
        float e = Mathf.Lerp(epic, epic_ATTACK, t);
        float total = common + u + r + e;
        if (total <= 0f)
        {
            calcUncommon = calcRare = calcLegend = 0f;
            return;
        }
        calcUncommon = u / total;
        calcRare = r / total;
        calcLegend = e / total;
    }
}
