/*
 * Loads every GameObject under Resources/Miracle on the first lookup, or on an explicit
 * Initialize. Objects without a Miracle component are skipped, and a later prefab with the same id
 * replaces an earlier one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static catalogue of the miracle prefabs (Resources folder "Miracle"), by id.
/// </summary>
public static class MiracleDatabase
{
    private static Dictionary<string, Miracle> miracleDictionary = null;

    public static void Initialize()
    {
        miracleDictionary = new Dictionary<string, Miracle>();
        foreach (var go in Resources.LoadAll<GameObject>("Miracle"))
        {
            var miracle = go.GetComponent<Miracle>();
            if (miracle) miracleDictionary[miracle.id] = miracle;
        }
    }

    public static Miracle FindMiracle(string id)
    {
        if (miracleDictionary == null) Initialize();
        return id != null && miracleDictionary.TryGetValue(id, out var miracle) ? miracle : null;
    }

    public static List<Miracle> GetAll()
    {
        if (miracleDictionary == null) Initialize();
        // Returns a new list, so callers such as MiracleSelector2 may filter or remove from it
        // without touching the catalogue.
        return new List<Miracle>(miracleDictionary.Values);
    }
}
