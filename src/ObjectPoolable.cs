using System;
using UnityEngine;

/// <summary>
/// Base of the objects handed out by a pool (SingleObjectPoolingFactory, SpriteFx.Pool ...).
/// Spawning activates the object and calls OnSpawn; Despawn calls OnDespawn and gives the object
/// back to its pool (deactivated), or destroys it when it was not made by a pool.
/// </summary>
public abstract class ObjectPoolable : MonoBehaviour
{
    public bool IsSpawned { get; private set; }

    private Action<ObjectPoolable> returnToPool;

    /// <summary>Called each time the object is taken from its pool, after it is activated.</summary>
    public virtual void OnSpawn()
    {
    }

    /// <summary>Called each time the object goes back to its pool, before it is deactivated.</summary>
    public virtual void OnDespawn()
    {
    }

    /// <summary>Used by the pools: marks the object spawned and remembers where it goes back to.</summary>
    public void MarkSpawned(Action<ObjectPoolable> returnToPool)
    {
        this.returnToPool = returnToPool;
        IsSpawned = true;
        OnSpawn();
    }

    public void Despawn()
    {
        if (!IsSpawned)
        {
            return;
        }
        IsSpawned = false;
        OnDespawn();
        if (returnToPool != null)
        {
            returnToPool(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
