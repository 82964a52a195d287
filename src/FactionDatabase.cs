/*
 * Caches every Faction asset under the Resources folder Faction, keyed by asset name. GetAll and
 * FindFactionByName load the cache on first use, and Destroy drops it so the next call reloads it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class FactionDatabase
{
    private static Dictionary<string, Faction> factions;

    public static void Initialize()
    {
        factions = new Dictionary<string, Faction>();
        var _factions = new List<Faction>(Resources.LoadAll<Faction>("Faction"));
        foreach(var faction in _factions)
        {
            // Dictionary.Add throws if two assets share a name.
            factions.Add(faction.name, faction);
        }
    }

    public static void Destroy()
    {
        factions = null;
    }

    public static IEnumerable<Faction> GetAll()
    {
        if (factions == null) Initialize();
        return factions.Values;
    }

    public static Faction FindFactionByName(string name)
    {
        if (factions == null) Initialize();
        if (factions.ContainsKey(name))
        {
            return factions[name];
        }
        // Unknown names give null.
        return null;
    }
}
