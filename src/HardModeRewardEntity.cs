using UnityEngine;

/// <summary>
/// A reward for reaching a hard mode try stage: passive points or a status ("ID/value") kept for good.
/// Received rewards are recorded by <see cref="guid"/>.
/// </summary>
[CreateAssetMenu(fileName = "New HardModeReward", menuName = "HardMode/Reward")]
public class HardModeRewardEntity : ScriptableObject
{
    public string guid = "";
    public int stage = 1;
    public EHardModeRewardType rewardType = EHardModeRewardType.PassivePoint;
    public int rewardPassivePoint = 1;
    public string status = "";
}
