using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A healing orb. All orbs the server made are cleared together when the network objects of a
/// floor are cleaned up.
/// </summary>
public class HPOrb : NetworkBehaviour
{
    public static List<GameObject> managedInstances = new List<GameObject>();

    /// <summary>
    /// Destroys every orb the server has made; entries already destroyed are skipped.
    /// </summary>
    public static void ClearExpInstances()
    {
        foreach (var instance in managedInstances)
        {
            if (instance)
            {
                Destroy(instance);
            }
        }
        managedInstances.Clear();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        managedInstances.Add(gameObject);
    }

    private void OnDestroy()
    {
        managedInstances.Remove(gameObject);
    }
}
