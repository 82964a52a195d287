using UnityEngine;

public class NodeBasedRewardSpawner : MonoBehaviour
{
}
