using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled particle effect (e.g. blood on a hit). Like SpriteFx its body child is raised by
/// SetBodyYPos; it returns to its pool when its life time is over.
/// </summary>
public class ParticleFx : ObjectPoolable
{
    /// <summary>Pools of particle effects, one per prefab.</summary>
    public static class Pool
    {
        private static readonly Dictionary<GameObject, SingleObjectPoolingFactory<ParticleFx>> factories =
            new Dictionary<GameObject, SingleObjectPoolingFactory<ParticleFx>>();

        public static ParticleFx Spawn(GameObject prefab, Vector3 position, GameObject owner = null)
        {
            ParticleFx prefabFx = prefab != null ? prefab.GetComponent<ParticleFx>() : null;
            if (prefabFx == null)
            {
                Debug.LogWarning("ParticleFx.Pool.Spawn: prefab has no ParticleFx");
                return null;
            }
            if (!factories.TryGetValue(prefab, out SingleObjectPoolingFactory<ParticleFx> factory))
            {
                factory = new SingleObjectPoolingFactory<ParticleFx>(prefabFx);
                factories.Add(prefab, factory);
            }
            return factory.Spawn(position);
        }

        /// <summary>Spawns the effect prefab kept in Resources under ParticleFx/name.</summary>
        public static ParticleFx Spawn(string name, Vector3 position, GameObject owner = null)
        {
            GameObject prefab = Resources.Load<GameObject>("ParticleFx/" + name);
            if (prefab == null)
            {
                Debug.LogWarning($"ParticleFx.Pool.Spawn: no effect named {name}");
                return null;
            }
            return Spawn(prefab, position, owner);
        }
    }

    public Transform body;
    public float lifeTime = 1f;

    private readonly Timer lifeTimer = new Timer(1f, false);

    public override void OnSpawn()
    {
        lifeTimer.time = lifeTime;
        lifeTimer.SetTimer(0f);
    }

    private void Update()
    {
        if (IsSpawned && lifeTimer.Update(Time.deltaTime))
        {
            Despawn();
        }
    }

    public void SetBodyYPos(float y)
    {
        Transform target = body != null ? body : transform;
        if (target == transform)
        {
            return;
        }
        Vector3 local = target.localPosition;
        local.y = y;
        target.localPosition = local;
    }

    public void SetRotation(Vector3 eulerAngles)
    {
        transform.eulerAngles = eulerAngles;
    }
}
