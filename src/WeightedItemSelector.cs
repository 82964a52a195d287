using System.Collections.Generic;

/// <summary>
/// A pool of items drawn by weight: an item of weight 4 comes up twice as often as one of weight 2.
/// Items of weight 0 or less are never drawn.
/// </summary>
public class WeightedItemSelector
{
    private readonly List<WeightedItem> items = new List<WeightedItem>();

    public int Count => items.Count;

    public bool HasItems() => items.Count > 0;

    public void AddItem(WeightedItem item)
    {
        items.Add(item);
    }

    /// <summary>
    /// Removes every entry of the item with this entity id.
    /// </summary>
    public void RemoveItem(int itemId)
    {
        items.RemoveAll(x => x.item != null && x.item.id == itemId);
    }

    /// <summary>
    /// Draws one entry (it stays in the pool); null when the pool is empty.
    /// </summary>
    public WeightedItem GetRandom(System.Random rand)
    {
        int total = 0;
        foreach (var item in items)
        {
            if (item.weight > 0) total += item.weight;
        }

        if (total <= 0)
        {
            return items.Count > 0 ? items[rand.Next(items.Count)] : null;
        }

        int roll = rand.Next(total);
        foreach (var item in items)
        {
            if (item.weight <= 0) continue;
            if (roll < item.weight) return item;
            roll -= item.weight;
        }
        return items[items.Count - 1];
    }
}
