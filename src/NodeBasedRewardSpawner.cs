using Mirror;
using UnityEngine;

/// <summary>
/// Marks where a hand-placed floor puts its reward: the prefab the floor's dungeon node gives
/// (<see cref="FloorGenerator.GetFloorNodePrefab"/>), spawned here on the server.
/// </summary>
public class NodeBasedRewardSpawner : MonoBehaviour
{
    public GameObject SpawnedReward { get; private set; }

    public void SpawnReward(FloorGenerator generator, System.Random rng)
    {
        if (!generator) return;
        var prefab = generator.GetFloorNodePrefab(rng.Next());
        if (!prefab) return;

        SpawnedReward = Instantiate(prefab, transform.position, Quaternion.identity);
        foreach (var randomID in SpawnedReward.GetComponents<IRandomID>())
        {
            randomID.SetRandomID(rng.Next());
        }
        NetworkServer.Spawn(SpawnedReward);
    }
}
