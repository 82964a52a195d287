/*
 * Keeps a player's tree shop purchase counts in a synced dictionary and turns them into avatar
 * effects. Load fills the counts from inscription data and BuyItem adds one purchase through the
 * save; both then call ApplyEffects. ApplyEffects first takes back the statuses and passive points
 * it gave last time, so repeated calls do not stack. GettStartingMoney reads the same bought
 * levels but only sums the money entries, which ApplyEffects skips.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The tree shop purchases of a player and their effect on the avatar: Status nodes apply the first
/// purchasedCount entries of their statusByLevel ("STARTINGMONEY/n" entries add starting money
/// instead), PassivePoint nodes add one passive point per purchase.
/// </summary>
public class TreeShopItemStorage : NetworkBehaviour
{
    public const string StartingMoneyStatus = "STARTINGMONEY";

    public readonly SyncDictionary<int, int> purchases = new SyncDictionary<int, int>();

    private readonly List<StatusInstance> appliedStatuses = new List<StatusInstance>();
    private int appliedPassivePoints = 0;

    private PlayerAvatar Avatar => GetComponent<PlayerAvatar>();

    private static string CountKey(int id) => $"TreeShopItem_{id}_PurchasedCount";

    public void Load(DestinyInscriptionPurchaseData[] inscription)
    {
        // Cleared first so nodes absent from the inscription, or with a zero count, keep no entry.
        purchases.Clear();
        if (inscription != null)
        {
            foreach (var data in inscription)
            {
                if (data.purchasedCount > 0) purchases[data.id] = data.purchasedCount;
            }
        }
        ApplyEffects();
    }

    public bool CanBuyItem(TreeShopItemEntity item)
    {
        // The limit is checked against the count in the save, not against purchases.
        return item && item.isEnabled && SaveManager.Current != null
            && SaveManager.Current.GetInt(CountKey(item.id), 0) < item.maxQuantity;
    }

    /// <summary>Records one more purchase of the node in the save and applies it.</summary>
    public void BuyItem(int id)
    {
        var item = TreeShopItemDatabase.Find(id);
        if (!CanBuyItem(item)) return;
        // The new count is the saved count plus one, and it overwrites the synced value.
        int count = SaveManager.Current.GetInt(CountKey(id), 0) + 1;
        SaveManager.Current.SetInt(CountKey(id), count);
        purchases[id] = count;
        ApplyEffects();
    }

    /// <summary>The money a run starts with: the STARTINGMONEY entries of the bought levels.</summary>
    public int GettStartingMoney()
    {
        int money = 0;
        foreach (var (item, count) in PurchasedItems())
        {
            foreach (var (name, value) in BoughtStatuses(item, count))
            {
                if (name == StartingMoneyStatus) money += value;
            }
        }
        return money;
    }

    private IEnumerable<(TreeShopItemEntity, int)> PurchasedItems()
    {
        foreach (var pair in purchases)
        {
            var item = TreeShopItemDatabase.Find(pair.Key);
            // Counts above the node's limit are capped, e.g. a count of 7 with maxQuantity 5
            // applies 5 levels.
            if (item && pair.Value > 0) yield return (item, Mathf.Min(pair.Value, item.maxQuantity));
        }
    }

    private static IEnumerable<(string, int)> BoughtStatuses(TreeShopItemEntity item, int count)
    {
        if (item.behaviour != TreeShopItemEntity.EBehaviour.Status) yield break;
        // Levels past the end of statusByLevel are ignored even when more were bought.
        for (int i = 0; i < count && i < item.statusByLevel.Length; i++)
        {
            var split = item.statusByLevel[i].Split('/');
            // For example, "STARTINGMONEY/100" yields ("STARTINGMONEY", 100). Entries with no
            // slash, or with a value that is not an integer, yield nothing.
            if (split.Length > 1 && int.TryParse(split[1], out int value)) yield return (split[0], value);
        }
    }

    private void ApplyEffects()
    {
        var avatar = Avatar;
        foreach (var status in appliedStatuses)
        {
            status.RemoveStatus();
            status.ClearTarget();
        }
        appliedStatuses.Clear();
        // Without an avatar, only the old statuses are removed.
        if (!avatar) return;
        // Subtracts last call's points to get the base value. For example, a max of 5 with 2
        // applied gives 3; three PassivePoint purchases then make it 6 at the end.
        avatar.NetworkmaxPassivePoint = avatar.maxPassivePoint - appliedPassivePoints;
        appliedPassivePoints = 0;

        foreach (var (item, count) in PurchasedItems())
        {
            if (item.behaviour == TreeShopItemEntity.EBehaviour.PassivePoint)
            {
                appliedPassivePoints += count;
            }
            foreach (var (name, value) in BoughtStatuses(item, count))
            {
                if (name == StartingMoneyStatus) continue;
                var status = StatusDatabase.CreateStatusEntity(name, value);
                status.SetTarget(avatar);
                status.ApplyStatus(false);
                appliedStatuses.Add(status);
            }
        }
        avatar.NetworkmaxPassivePoint = avatar.maxPassivePoint + appliedPassivePoints;
    }
}
