/*
 * Set with constant-time add, remove and uniform random pick: list holds the items densely for
 * indexing and dict maps each item to its list slot, so both must change together.
 */
using System;
using System.Collections.Generic;

class OptimizedRandomAccessSet<T>
{
    private Dictionary<T, int> dict = new Dictionary<T, int>();
    private List<T> list = new List<T>();

    public int Count
    {
        get { return list.Count; }
    }

    public bool Add(T item)
    {
        if (dict.ContainsKey(item))
        {
            return false;
        }
        list.Add(item);
        dict[item] = list.Count - 1;
        return true;
    }

    public bool Remove(T item)
    {
        if (!dict.TryGetValue(item, out int index))
        {
            return false;
        }

        int lastIndex = list.Count - 1;
        T lastItem = list[lastIndex];

        // Moving the last item into the freed slot keeps list dense; dict.Remove must come after,
        // because when item is itself last both lines touch the same key.
        list[index] = lastItem;
        dict[lastItem] = index;

        list.RemoveAt(lastIndex);
        dict.Remove(item);

        return true;
    }

    public T GetRandomElement(Random random)
    {
        if (list.Count == 0)
        {
            throw new InvalidOperationException("Set is empty.");
        }

        int index = random.Next(list.Count);
        return list[index];
    }

    public T GetElementAt(int index)
    {
        if (index < 0 || index >= list.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range.");
        }

        return list[index];
    }
}
