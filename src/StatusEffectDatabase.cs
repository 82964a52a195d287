using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Status effects loaded from the Resources "StatusEffect" folder, looked up by id. The first
/// entity loaded with an id wins; a later one with the same id is logged and skipped.
/// </summary>
public static class StatusEffectDatabase
{
    private static Dictionary<string, StatusEffectEntity> entities;

    private static void Load()
    {
        entities = new Dictionary<string, StatusEffectEntity>();
        foreach (var entity in Resources.LoadAll<StatusEffectEntity>("StatusEffect"))
        {
            if (!entities.TryAdd(entity.id, entity))
            {
                Debug.LogError($"상태효과 ID 중복 : {entity.id}");
            }
        }
    }

    public static StatusEffectEntity FindStatusById(string id)
    {
        if (entities == null)
        {
            Load();
        }
        return entities.TryGetValue(id, out var entity) ? entity : null;
    }

    /// <summary>
    /// The StatusEffectModule type named by the entity; an unknown id or class name gives the
    /// plain StatusEffectModule.
    /// </summary>
    public static Type FindStatusClassById(string id)
    {
        var entity = FindStatusById(id);
        if (entity && !string.IsNullOrEmpty(entity.moduleClassName))
        {
            var type = Type.GetType(entity.moduleClassName);
            if (type != null && typeof(StatusEffectModule).IsAssignableFrom(type))
            {
                return type;
            }
        }
        return typeof(StatusEffectModule);
    }
}
