using UnityEngine;

public class HardModeShardEntity : ScriptableObject
{
}
