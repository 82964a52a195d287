using UnityEngine;

/// <summary>
/// Turns the saved hard mode shard levels into the dungeon's hard mode settings. Created on first use.
/// </summary>
public class HardModeManager : MonoBehaviour
{
    private static HardModeManager instance;

    public static HardModeManager Instance
    {
        get
        {
            if (!instance)
            {
                instance = new GameObject(nameof(HardModeManager)).AddComponent<HardModeManager>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    /// <summary>Whether any shard is above level 0 in the current run.</summary>
    public bool IsHardMode { get; private set; }

    private void Awake()
    {
        if (instance && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    private static int GetShardLevel(HardModeShardEntity shard)
    {
        if (SaveManager.Current == null || !shard.isActive) return 0;
        return Mathf.Clamp(SaveManager.Current.GetInt("HardModeShard_" + shard.shardKey + "_Level", 0), 0, shard.shardMaxLevel);
    }

    /// <summary>
    /// Copies each shard's saved level and effect into the dungeon (no run, raceId below 0, turns
    /// hard mode off).
    /// </summary>
    public void ActivateHardModeOnServer(int raceId)
    {
        var dungeon = DungeonManager.Instance;
        IsHardMode = false;
        if (!dungeon) return;
        dungeon.hardModeShardLevels.Clear();
        dungeon.hardModeEnvironment.Clear();
        if (raceId < 0) return;

        foreach (var shard in HardModeDatebase.GetAll())
        {
            int level = GetShardLevel(shard);
            if (level <= 0) continue;
            IsHardMode = true;
            dungeon.hardModeShardLevels[shard.shardKey] = level;
            if (shard.effectPerLevel.Length > 0)
            {
                dungeon.hardModeEnvironment[shard.shardKey] = shard.effectPerLevel[Mathf.Min(level, shard.effectPerLevel.Length) - 1];
            }
        }
    }

    /// <summary>The try stage of the saved shard levels: the steps of every level each shard is at.</summary>
    public int GetTryStage()
    {
        int stage = 0;
        foreach (var shard in HardModeDatebase.GetAll())
        {
            int level = GetShardLevel(shard);
            for (int i = 0; i < level && i < shard.stepIncreasePerLevel.Length; i++)
            {
                stage += shard.stepIncreasePerLevel[i];
            }
        }
        return stage;
    }
}
