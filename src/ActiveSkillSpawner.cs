using UnityEngine;
using Mirror;

/// <summary>
/// Creates an active skill (a cast magic) from its prefab at the position, spawns it on the
/// network when the server runs and marks it spawned. A despawned skill removes itself later
/// (ActiveSkill.Update).
/// </summary>
public class ActiveSkillSpawner<T> where T : ActiveSkill
{
    public T Spawn(GameObject prefab, Vector3 position)
    {
        if (!prefab)
        {
            Debug.LogWarning($"ActiveSkillSpawner<{typeof(T).Name}>.Spawn: no prefab");
            return null;
        }

        GameObject obj = Object.Instantiate(prefab, position, Quaternion.identity);
        T skill = obj.GetComponent<T>();
        if (!skill)
        {
            Debug.LogWarning($"ActiveSkillSpawner<{typeof(T).Name}>.Spawn: {prefab.name} has no {typeof(T).Name}");
            Object.Destroy(obj);
            return null;
        }

        if (NetworkServer.active)
        {
            NetworkServer.Spawn(obj);
        }

        skill.OnSpawn();
        return skill;
    }
}
