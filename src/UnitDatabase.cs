using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Monster spawn entities from the Resources "SpawnEntity" folder, by asset name (the id that
/// spawner data saves).
/// </summary>
public static class UnitDatabase
{
    private static Dictionary<string, AvatarSpawnEntity> spawnEntities;

    public static AvatarSpawnEntity GetSpawnEntity(string id)
    {
        if (spawnEntities == null)
        {
            spawnEntities = new Dictionary<string, AvatarSpawnEntity>();
            foreach (var entity in Resources.LoadAll<AvatarSpawnEntity>("SpawnEntity"))
            {
                spawnEntities.TryAdd(entity.name, entity);
            }
        }

        if (id != null && spawnEntities.TryGetValue(id, out var result))
        {
            return result;
        }
        Debug.LogError($"스폰 엔티티 찾을 수 없음 : {id}");
        return null;
    }
}
