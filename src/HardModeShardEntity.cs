using UnityEngine;

/// <summary>
/// A hard mode shard: the player sets its level (0..shardMaxLevel, saved as
/// "HardModeShard_{shardKey}_Level"); level N puts effectPerLevel[N-1] into the dungeon's hard mode
/// environment under <see cref="shardKey"/> and adds the first N stepIncreasePerLevel to the try stage.
/// </summary>
[CreateAssetMenu(fileName = "New HardModeShard", menuName = "HardMode/Shard")]
public class HardModeShardEntity : ScriptableObject
{
    public string shardKey = "";
    /// <summary>Inactive shards are not shown in the hard mode panel.</summary>
    public bool isActive = true;
    public EHardModeShardType shardType = EHardModeShardType.Demon;
    public LocalizedString aName = new LocalizedString("HardModeShard_0000_Name");
    public LocalizedString aDescription = new LocalizedString("HardModeShard_0000_Description");
    public int shardMaxLevel = 1;
    public int[] effectPerLevel = new int[] { 1 };
    public int[] stepIncreasePerLevel = new int[] { 1 };
}
