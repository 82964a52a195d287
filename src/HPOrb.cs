using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A healing orb (server side): it is drawn to the nearest living player within magnetRange and
/// heals healPercent of that player's MaxHp on contact. All orbs the server made are cleared
/// together when the network objects of a floor are cleaned up.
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

    public float healPercent = 10f;
    public float magnetRange = 3f;
    public float moveSpeed = 6f;

    public override void OnStartServer()
    {
        base.OnStartServer();
        managedInstances.Add(gameObject);
    }

    private void OnDestroy()
    {
        managedInstances.Remove(gameObject);
    }

    private void Update()
    {
        if (!isServer)
        {
            return;
        }

        PlayerAvatar nearest = null;
        float nearestDistance = magnetRange;
        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn.identity && conn.identity.TryGetComponent<PlayerAvatar>(out var player) && !player.IsDead)
            {
                float distance = Vector2.Distance(player.transform.position, transform.position);
                if (distance <= nearestDistance)
                {
                    nearest = player;
                    nearestDistance = distance;
                }
            }
        }

        if (!nearest)
        {
            return;
        }

        if (nearestDistance < 0.5f)
        {
            nearest.Heal(nearest.MaxHp * healPercent / 100f);
            NetworkServer.Destroy(gameObject);
            return;
        }

        transform.position = Vector3.MoveTowards(transform.position, nearest.transform.position, moveSpeed * Time.deltaTime);
    }
}
