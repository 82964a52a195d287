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
    private readonly Stack<T> pool = new Stack<T>();

    public SingleObjectPoolingFactory(T prefab)
    {
        this.prefab = prefab;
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
                instance = Object.Instantiate(prefab, position, prefab.transform.rotation);
            }
            else
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
        }

        instance.transform.position = position;
        instance.gameObject.SetActive(true);
        instance.MarkSpawned(Return);
        return instance;
    }

    private void Return(ObjectPoolable instance)
    {
        if (instance == null)
        {
            return;
        }
        instance.gameObject.SetActive(false);
        instance.transform.SetParent(null);
        pool.Push((T)instance);
    }
}
