using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Social IDs, role graphs and cut scene graphs loaded by asset name from the Resources folders
/// "SocialID", "Role" and "CutScene". Each folder is loaded on the first lookup; an unknown name
/// gives null.
/// </summary>
public static class SocialIDDatabase
{
    private static Dictionary<string, SocialIDEntity> socialIds;
    private static Dictionary<string, RoleGraph> roles;
    private static Dictionary<string, CutSceneGraph> cutScenes;

    private static Dictionary<string, T> Load<T>(string folder) where T : Object
    {
        var result = new Dictionary<string, T>();
        foreach (var asset in Resources.LoadAll<T>(folder))
        {
            if (!result.TryAdd(asset.name, asset))
            {
                Debug.LogError($"{folder} 이름 중복 : {asset.name}");
            }
        }
        return result;
    }

    public static SocialIDEntity FindByName(string name)
    {
        socialIds ??= Load<SocialIDEntity>("SocialID");
        return name != null && socialIds.TryGetValue(name, out var entity) ? entity : null;
    }

    public static RoleGraph FindRoleByName(string name)
    {
        roles ??= Load<RoleGraph>("Role");
        return name != null && roles.TryGetValue(name, out var graph) ? graph : null;
    }

    public static CutSceneGraph FindCutSceneGraphByName(string name)
    {
        cutScenes ??= Load<CutSceneGraph>("CutScene");
        return name != null && cutScenes.TryGetValue(name, out var graph) ? graph : null;
    }
}
