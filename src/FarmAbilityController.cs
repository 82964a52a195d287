/*
 * Spawns a player's equipped farm abilities on the server and keeps their tiers in step with their
 * exp. Load rebuilds the exp table from the save data, destroys the abilities spawned before, and
 * then spawns each equipped prefab at the tier its exp reaches. AddExp adds the same exp to every
 * equipped ability, saves the new total, and reapplies an ability only when its tier changes. The
 * spawned and equipInfo lists match by index, so Load must run before AddExp.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The farm abilities a player has equipped: each is spawned on the player at the tier its exp
/// reached, and gains the exp the player gains (saved as "FarmAbility{id}Exp").
/// </summary>
public class FarmAbilityController : NetworkBehaviour
{
    [Serializable]
    public struct EquipInfo
    {
        public int id;
        public int tier;
    }

    /// <summary>
    /// Entry i describes spawned[i]; the list is synced to clients.
    /// </summary>
    public readonly SyncList<EquipInfo> equipInfo = new SyncList<EquipInfo>();

    private readonly Dictionary<int, int> exps = new Dictionary<int, int>();
    private readonly List<FarmAbility> spawned = new List<FarmAbility>();

    [Server]
    public void Load(FarmAbilityExpData[] exp, int[] equippedFarmAbilities)
    {
        exps.Clear();
        if (exp != null)
        {
            // A duplicate id in the save data keeps its last value.
            foreach (var data in exp) exps[data.id] = data.exp;
        }

        foreach (var ability in spawned)
        {
            if (ability) NetworkServer.Destroy(ability.gameObject);
        }
        spawned.Clear();
        equipInfo.Clear();

        if (equippedFarmAbilities == null) return;
        var avatar = GetComponent<UnitAvatar>();
        foreach (int id in equippedFarmAbilities)
        {
            var prefab = FarmAbilityDatabase.FindAbilityPrefab(id);
            // An unknown id is added to neither list, so the two lists stay aligned.
            if (!prefab) continue;
            // With expByTier {10, 30}, an exp of 15 passes only the first threshold and gives tier
            // 1.
            int tier = prefab.GetTier(exps.GetValueOrDefault(id));
            var ability = Instantiate(prefab, transform);
            NetworkServer.Spawn(ability.gameObject, connectionToClient);
            ability.Apply(avatar, tier);
            spawned.Add(ability);
            equipInfo.Add(new EquipInfo { id = id, tier = tier });
        }
    }

    /// <summary>Every equipped ability gains the exp; one whose tier rises applies the new tier.</summary>
    [Server]
    public void AddExp(int exp)
    {
        var avatar = GetComponent<UnitAvatar>();
        for (int i = 0; i < equipInfo.Count; i++)
        {
            var info = equipInfo[i];
            int total = exps.GetValueOrDefault(info.id) + exp;
            exps[info.id] = total;
            if (SaveManager.Current != null) SaveManager.Current.SetInt($"FarmAbility{info.id}Exp", total);

            var ability = spawned[i];
            if (!ability) continue;
            int tier = ability.GetTier(total);
            if (tier == info.tier) continue;
            ability.Apply(avatar, tier);
            // EquipInfo is a struct, so the whole entry is written back, and that write is what
            // syncs the new tier.
            equipInfo[i] = new EquipInfo { id = info.id, tier = tier };
        }
    }
}
