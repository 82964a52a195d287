using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of copies of one prefab. Spawn reuses a despawned copy or instantiates a new one;
/// despawned copies are deactivated and kept for the next Spawn. Without a prefab, a new object
/// holding only the component is made.
/// </summary>
public class SingleObjectPoolingFactory<T> where T : ObjectPoolable
{
    private readonly T prefab;
    private readonly Transform parent;
    private readonly Stack<T> pool = new Stack<T>();

    public SingleObjectPoolingFactory(T prefab, Transform parent = null)
    {
        this.prefab = prefab;
        this.parent = parent;
    }

    public T Spawn(Vector3 position)
    {
        T instance = null;
        while (pool.Count > 0 && instance == null)
        {
            // Copies destroyed with their scene are skipped.
            instance = pool.Pop();
        }
        if (instance == null)
        {
            if (prefab != null)
            {
                instance = Object.Instantiate(prefab, position, prefab.transform.rotation, parent);
            }
            else
            {
                GameObject go = new GameObject(typeof(T).Name);
                if (parent != null)
                {
                    go.transform.SetParent(parent, false);
                }
                instance = go.AddComponent<T>();
            }
        }

        instance.transform.position = position;
        instance.gameObject.SetActive(true);
        instance.MarkSpawned(Return);
        return instance;
    }

    public void Despawn(T instance)
    {
        instance.Despawn();
    }

    private void Return(ObjectPoolable instance)
    {
        if (instance == null)
        {
            return;
        }
        instance.gameObject.SetActive(false);
        if (parent != null)
        {
            instance.transform.SetParent(parent, false);
        }
        else
        {
            instance.transform.SetParent(null);
        }
        pool.Push((T)instance);
    }
}
