/*
 * Loads every GameObject in the folder once and keeps those carrying a FarmAbility, keyed by its
 * id. Both lookups build the dictionary on first use.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static catalogue of the farm ability prefabs (Resources folder "FarmAbility").
/// </summary>
public static class FarmAbilityDatabase
{
    private static Dictionary<int, FarmAbility> abilityDictionary = null;

    public static void Initialize()
    {
        abilityDictionary = new Dictionary<int, FarmAbility>();
        foreach (var go in Resources.LoadAll<GameObject>("FarmAbility"))
        {
            var ability = go.GetComponent<FarmAbility>();
            // A later prefab with the same id overwrites the earlier one.
            if (ability) abilityDictionary[ability.id] = ability;
        }
    }

    public static FarmAbility FindAbilityPrefab(int id)
    {
        if (abilityDictionary == null) Initialize();
        return abilityDictionary.TryGetValue(id, out var ability) ? ability : null;
    }

    public static List<FarmAbility> FindAbilitiesByType(FarmAbility.Type type)
    {
        if (abilityDictionary == null) Initialize();
        var list = new List<FarmAbility>();
        foreach (var ability in abilityDictionary.Values)
        {
            if (ability.type == type) list.Add(ability);
        }
        // Sorting by id gives the list a fixed order, since dictionary order is not guaranteed.
        list.Sort((a, b) => a.id.CompareTo(b.id));
        return list;
    }
}
