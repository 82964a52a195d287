/*
 * Loads every PropEntity under the DungeonProp resources once, on first lookup, into an id map and
 * per-type lists, then serves lookups by id and seeded random picks among the HP, MP and gold
 * reward crates. Initialize fills both dictionaries together, so the lookups check only props
 * before using byType.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The props of the dungeon by id (Resources/DungeonProp), and random picks among the reward
/// crates. Loaded on first use.
/// </summary>
public static class PropDatabase
{
    private static Dictionary<string, PropEntity> props;
    private static Dictionary<PropEntity.PropType, List<PropEntity>> byType;

    public static void Initialize()
    {
        props = new Dictionary<string, PropEntity>();
        byType = new Dictionary<PropEntity.PropType, List<PropEntity>>();
        foreach (var entity in Resources.LoadAll<PropEntity>("DungeonProp"))
        {
            // The first prop with an id wins.
            if (props.ContainsKey(entity.id)) continue;
            props.Add(entity.id, entity);
            // Only props kept by id go into the type lists, so a duplicate id never adds an extra
            // chance to a random pick.
            if (!byType.TryGetValue(entity.type, out var list)) byType[entity.type] = list = new List<PropEntity>();
            list.Add(entity);
        }
    }

    public static PropEntity FindPropById(string id)
    {
        if (props == null) Initialize();
        // A null id returns null before reaching TryGetValue.
        return id != null && props.TryGetValue(id, out var entity) ? entity : null;
    }

    public static PropEntity GetRandomHPBreakable(System.Random random) => GetRandom(PropEntity.PropType.HPBreakable, random);
    public static PropEntity GetRandomMPBreakable(System.Random random) => GetRandom(PropEntity.PropType.MPBreakable, random);
    public static PropEntity GetRandomGoldBreakable(System.Random random) => GetRandom(PropEntity.PropType.GoldBreakable, random);

    private static PropEntity GetRandom(PropEntity.PropType type, System.Random random)
    {
        if (props == null) Initialize();
        // Returns null when no prop of the type was loaded. With three HP crates, random.Next(3)
        // gives 0, 1 or 2, so each crate has one chance in three. The same seed gives the same
        // picks.
        return byType.TryGetValue(type, out var list) && list.Count > 0 ? list[random.Next(list.Count)] : null;
    }
}
