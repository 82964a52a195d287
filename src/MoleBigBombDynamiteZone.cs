/*
 * Scatters dynamite projectiles around a set of marker points on the server, one per point in
 * array order, with short random pauses between them. The coroutine handle is kept so
 * CancelDynamite can stop the sequence early.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class MoleBigBombDynamiteZone : NetworkBehaviour
{
    public Transform[] dynamitePoints = new Transform[0];
    public Transform linebombPointBottomLeft;
    public Transform linebombPointTopRight;
    public float dynamitePointError = 2;
    public GameObject dynamitePrefab;
    
    Coroutine dynamiteCoroutine;

    void OnDrawGizmos ()
    {
        Gizmos.color = Color.red;
        // Red wire spheres show the radius each dynamite may land within.
        foreach (var item in dynamitePoints)
        {
            if (item)
                Gizmos.DrawWireSphere(item.position, dynamitePointError);
        }
    }

    [Server]
    public void CreateDynamite (UnitAvatar owner, float damage)
    {
        dynamiteCoroutine = StartCoroutine(DynamiteCoroutine(owner, damage));
    }

    IEnumerator DynamiteCoroutine (UnitAvatar owner, float damage)
    {
        foreach (var item in dynamitePoints)
        {
            // A null entry spawns nothing but still waits before the next point.
            if(item)
                Bullet.Pool.Spawn(dynamitePrefab, item.position + (Vector3)Random.insideUnitCircle * dynamitePointError, false, EDamageFromType.DirectAttack, "BasicAttack", damage, 25, 1, owner, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), 16, item.position, item.position);
            yield return new WaitForSeconds(Random.Range(0.01f, 0.06f));
        }
    }

    public void CancelDynamite ()
    {
        // Only the most recently started sequence is held, and stopping it leaves dynamite that
        // has already spawned alone.
        if(dynamiteCoroutine != null)
            StopCoroutine(dynamiteCoroutine);
    }
}
