/*
 * Runs on the server. It instantiates one breakable prop at its own position, hands its RandomID
 * to every IRandomID component on the new object, then spawns it on the network. It spawns on
 * server start if active and on each enable. A new prop is made only once the previous one is
 * gone, and stopping the server destroys the current one.
 */
using Mirror;
using UnityEngine;

#pragma warning disable 649

public class BreakablePropSpawner : NetworkBehaviour, IRandomID
{
    [Header("Prefab")]
    public GameObject breakablePropPrefab;

    private GameObject spawned;

    public int RandomID { get; private set; }

    // Methods ===============================================================
    public override void OnStartServer()
    {
        base.OnStartServer();

        if (gameObject.activeSelf)
        {
            Spawn();
        }
    }
    [ServerCallback]
    public void OnEnable()
    {
        if(!NetworkServer.active)
        {
            return;
        }
        Spawn();
    }
    void Spawn()
    {
        if (spawned == null)
        {
            var newObj = Instantiate(breakablePropPrefab, transform.position, Quaternion.identity);
            newObj.SetActive(true);

            foreach (var comp in newObj.GetComponents<IRandomID>())
            {
                comp.SetRandomID(RandomID);
            }

            NetworkServer.Spawn(newObj);
            spawned = newObj;
        }
    }
    public override void OnStopServer()
    {
        base.OnStopServer();

        if (spawned)
        {
            NetworkServer.Destroy(spawned);
            spawned = null;
        }
    }
    public void SetRandomID(int id)
    {
        RandomID = id;
    }
    // =======================================================================
}
