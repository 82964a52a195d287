using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Effect HUD icons by id, loaded from the Resources "EffectHUD" folder on first use; the first
/// asset with an id wins.
/// </summary>
public static class EffectHUDDatabase
{
    private static Dictionary<string, EffectHUDEntity> huds;

    public static EffectHUDEntity FindHUDById(string id)
    {
        if (huds == null)
        {
            huds = new Dictionary<string, EffectHUDEntity>();
            foreach (EffectHUDEntity entity in Resources.LoadAll<EffectHUDEntity>("EffectHUD"))
            {
                if (!string.IsNullOrEmpty(entity.id) && !huds.ContainsKey(entity.id))
                {
                    huds.Add(entity.id, entity);
                }
            }
        }
        return id != null && huds.TryGetValue(id, out EffectHUDEntity found) ? found : null;
    }
}
