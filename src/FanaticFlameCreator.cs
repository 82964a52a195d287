/*
 * A server-driven mover that travels along moveDir and, while alive, tells clients by RPC to spawn
 * a pooled flame at a jittered point near it every createIntervalTimer period. A circle cast
 * against tile and pit layers, run every 0.05 s, ends its life early by filling the life timer.
 * Once the timer expires, the server destroys it over the network. Spawned flames take
 * flameLifeTime, and on the host they also take the owner's hostile faction layers.
 */
using UnityEngine;
using Mirror;

public class FanaticFlameCreator : NetworkBehaviour
{
    public Vector2 moveDir = Vector2.zero;
    public float moveSpeed = 10;
    public Timer lifeTimer = new Timer(2, false);

    public Timer createIntervalTimer = new Timer(0.2f);
    public float errorRadius = 0.25f;
    public float flameLifeTime = 2;

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active) return;

        if (raycastIntervalTimer.Update(Time.deltaTime))
        {
            int wallHits = Physics2D.CircleCastNonAlloc(transform.position, 0.1f, Vector2.zero, hits, float.PositiveInfinity, CombatManager.TileLayerMask | CombatManager.PitLayerMask);

            // A wall or pit contact ends the creator by filling its life timer rather than
            // destroying it directly.
            if (wallHits > 0)
                lifeTimer.Ratio = 1;
        }


        if (lifeTimer.Update(Time.deltaTime))
            NetworkServer.Destroy(gameObject);
        else
            transform.position += (Vector3)moveDir * moveSpeed * Time.deltaTime;

        if (!lifeTimer.Check())
        {
            if (createIntervalTimer.Update(Time.deltaTime))
            {
                Vector3 errorPos = transform.position + (Vector3)Random.insideUnitCircle * errorRadius;
                RpcCreateFlame(errorPos);
            }
        }
    }

    [ClientRpc]
    void RpcCreateFlame(Vector3 pos)
    {
        var flame = FanaticFlame.Pool.Spawn(pos);
        flame.lifeTimer.time = flameLifeTime;

        // owner is dereferenced only when the RPC runs on the server, so a pure client instance
        // never touches it.
        if(isServer)
            flame.SetHostileFactionLayer(owner.GetHostileFactionLayers(EDamageFromType.None));
    }

    public UnitAvatar owner;

    Timer raycastIntervalTimer = new Timer(0.05f);
    /// <summary>
    /// This buffer is shared by all instances, and only the hit count from the cast is read.
    /// </summary>
    static RaycastHit2D[] hits = new RaycastHit2D[10];

    public override bool Weaved() { return true; }
}
