/*
 * Loads the hard mode shard and reward assets from Resources on the first query, then answers
 * lookups from those cached lists, handing out new lists so callers cannot change the cache.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static catalogue of the hard mode shards (Resources folder "HardModeShard") and rewards
/// ("HardModeReward", in stage order).
/// </summary>
public static class HardModeDatebase
{
    private static List<HardModeShardEntity> shards = null;
    private static List<HardModeRewardEntity> rewards = null;

    public static void Initialize()
    {
        shards = new List<HardModeShardEntity>(Resources.LoadAll<HardModeShardEntity>("HardModeShard"));
        rewards = new List<HardModeRewardEntity>(Resources.LoadAll<HardModeRewardEntity>("HardModeReward"));
        // Rewards stay in ascending stage order, and the copies and filtered lists below keep that
        // order.
        rewards.Sort((a, b) => a.stage.CompareTo(b.stage));
    }

    public static List<HardModeShardEntity> GetAll()
    {
        if (shards == null) Initialize();
        return new List<HardModeShardEntity>(shards);
    }

    public static HardModeShardEntity Find(string shardKey)
    {
        if (shards == null) Initialize();
        // Returns null when no shard has the key; if several share a key, the first loaded wins.
        return shards.Find(x => x.shardKey == shardKey);
    }

    public static List<HardModeRewardEntity> FindAllReward()
    {
        if (rewards == null) Initialize();
        return new List<HardModeRewardEntity>(rewards);
    }

    public static List<HardModeRewardEntity> FindRewardUntilStage(int stage)
    {
        if (rewards == null) Initialize();
        // For stage 3, rewards of stages 1 to 3 come back, in stage order.
        return rewards.FindAll(x => x.stage <= stage);
    }
}
