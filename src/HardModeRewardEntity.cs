using UnityEngine;

public class HardModeRewardEntity : ScriptableObject
{
}
