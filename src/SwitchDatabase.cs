using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named localized texts of the destiny switches and system messages, from the key/value tables in
/// Resources/Switch. Loaded on first use.
/// </summary>
public static class SwitchDatabase
{
    private static Dictionary<string, LocalizationKeyValuePairEntity.Pair> destinyPairs;

    private static void Initialize()
    {
        destinyPairs = new Dictionary<string, LocalizationKeyValuePairEntity.Pair>();
        foreach (var table in Resources.LoadAll<LocalizationKeyValuePairEntity>("Switch"))
        {
            foreach (var pair in table.pairs)
            {
                // The first table naming a key wins.
                if (pair != null && !destinyPairs.ContainsKey(pair.key))
                    destinyPairs.Add(pair.key, pair);
            }
        }
    }

    /// <summary>The text entry of the key, or null when no table has it.</summary>
    public static LocalizationKeyValuePairEntity.Pair GetDestinyPair(string key)
    {
        if (destinyPairs == null) Initialize();
        return key != null && destinyPairs.TryGetValue(key, out var pair) ? pair : null;
    }
}
