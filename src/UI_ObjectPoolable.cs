using UnityEngine;

/// <summary>
/// UI element that lives in the UI pool (<see cref="UIManager.Pool"/>): Spawn takes a despawned copy
/// or makes a new one under the UI root named by <see cref="GetParent"/>, Despawn hands it back.
/// </summary>
public abstract class UI_ObjectPoolable : UIBase
{
    /// <summary>
    /// True between Spawn and Despawn.
    /// </summary>
    public bool IsSpawned { get; private set; }

    /// <summary>
    /// The UI root this element is placed under when spawned.
    /// </summary>
    public abstract EUIObjectPoolingParent GetParent();

    /// <summary>
    /// Called each time the element is taken from the pool, after it is activated.
    /// </summary>
    public virtual void OnSpawn()
    {
    }

    /// <summary>
    /// Called each time the element goes back to the pool, before it is deactivated.
    /// </summary>
    public virtual void OnDespawn()
    {
    }

    /// <summary>
    /// Used by the pool: marks the element spawned and runs OnSpawn.
    /// </summary>
    public void MarkSpawned()
    {
        IsSpawned = true;
        OnSpawn();
    }

    /// <summary>
    /// Returns the element to the pool. Despawning twice does nothing.
    /// </summary>
    public void Despawn()
    {
        if (!IsSpawned)
            return;

        IsSpawned = false;
        OnDespawn();

        if (UIManager.Instance)
            UIManager.Pool.Return(this);
        else
            Destroy(gameObject);
    }
}
