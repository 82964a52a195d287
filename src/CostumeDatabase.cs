/*
 * Loads costume, costume skin and unlock-prefab assets from Resources into static lookup tables,
 * answers queries on them, and tracks in memory which costumes are unlocked. Every public method
 * first checks costumeDictionary and calls Initialize when it is null, so the tables are built on
 * first use and rebuilt after Destroy. Initialize fills costumes before skins because skins are
 * grouped by looking up their related costume. Unlock state lives only in
 * unlockedCostumeDictionary, so a rebuild resets it to the Default-type costumes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CostumeDatabase
{
    // 코스튬의 아이디를 키로 받는 딕셔너리
    private static Dictionary<string, CostumeEntity> costumeDictionary = null;
    /// <summary>
    /// Costumes currently unlocked, keyed by id; seeded with Default-type costumes and changed by
    /// UnlockCostume and LockCostume.
    /// </summary>
    private static Dictionary<string, CostumeEntity> unlockedCostumeDictionary = null;
    /// <summary>
    /// Filled from prefabs under Resources/CostumeUnlock that carry a CostumeUnlockEntity
    /// component; Initialize replaces this list and Destroy sets it to null.
    /// </summary>
    private static List<CostumeUnlockEntity> costumeUnlockEntities = new List<CostumeUnlockEntity>();
    // 코스튬 스킨을 스킨의 아이디를 키로 받는 딕셔너리
    private static Dictionary<string, CostumeSkinEntity> costumeSkinDictionary = null;
    // 코스튬의 아이디를 키로 받는 스킨 엔티티 리스트
    private static Dictionary<string, List<CostumeSkinEntity>> costumeRelatedTable = null;
    public static void Initialize()
    {
        costumeDictionary = new Dictionary<string, CostumeEntity>();
        unlockedCostumeDictionary = new Dictionary<string, CostumeEntity>();
        costumeSkinDictionary = new Dictionary<string, CostumeSkinEntity>();
        costumeUnlockEntities = new List<CostumeUnlockEntity>();
        costumeRelatedTable = new Dictionary<string, List<CostumeSkinEntity>>();
        
        var loadTargets = Resources.LoadAll<CostumeEntity>("Costume");
        var loadSkins = Resources.LoadAll<CostumeSkinEntity>("CostumeSkin");
        var loadUnlocks = Resources.LoadAll<GameObject>("CostumeUnlock");

        foreach (var target in loadTargets)
        {
            // Indexer assignment means a later asset with a repeated id replaces the earlier one
            // instead of throwing.
            costumeDictionary[target.id] = target;
            // 기본 해금으로 선언된 경우 처음부터 해금
            if (target.costumeType == ECostumeUnlockType.Default)
            {
                unlockedCostumeDictionary[target.id] = target;    
            }
        }

        foreach (var go in loadUnlocks)
        {
            var unlock = go.GetComponent<CostumeUnlockEntity>();
            if (unlock == null)
            {
                Debug.LogError($"{go}에 설정된 코스튬 해제 엔티티가 없음");
                continue;
            }
            
            costumeUnlockEntities.Add(unlock);
        }

        foreach (var skinEntity in loadSkins)
        {
            // Skins are stored here even when no costume matches relatedCostumeID; such skins are
            // only left out of costumeRelatedTable.
            costumeSkinDictionary[skinEntity.skinID] = skinEntity;
            // 해당 스킨에 따른 코스튬 엔티티 설정
            if (costumeDictionary.TryGetValue(skinEntity.relatedCostumeID, out var costumeEntity))
            {
                if (!costumeRelatedTable.ContainsKey(costumeEntity.id))
                {
                    costumeRelatedTable[costumeEntity.id] = new List<CostumeSkinEntity>();
                }
                costumeRelatedTable[costumeEntity.id].Add(skinEntity);
            }
        }
    }
    
    
    public static void Destroy()
    {
        costumeDictionary = null;
        unlockedCostumeDictionary = null;
        costumeSkinDictionary = null;
        costumeUnlockEntities = null;
        costumeRelatedTable = null;
    }

    public static bool IsUnlocked(string id)
    {
        if (costumeDictionary == null) Initialize();
        return unlockedCostumeDictionary.ContainsKey(id);
    }

    public static void UnlockCostume(string id)
    {
        if (costumeDictionary == null) Initialize();
        // Unknown ids are ignored, so only loaded costumes can enter the unlocked table.
        if (!costumeDictionary.ContainsKey(id))
        {
            return;
        }
        
        unlockedCostumeDictionary[id] = costumeDictionary[id];
    }

    public static void LockCostume(string id)
    {
        if (costumeDictionary == null) Initialize();
        if (unlockedCostumeDictionary.ContainsKey(id))
        {
            unlockedCostumeDictionary.Remove(id);
        }
    }
    
    public static CostumeEntity FindCostumeByID(string id)
    {
        if (costumeDictionary == null) Initialize();
        if (costumeDictionary.TryGetValue(id, out var result))
        {
            return result;
        }

        return null;
    }
    
    public static IEnumerable<CostumeEntity> GetAll()
    {
        if (costumeDictionary == null) Initialize();
        // Sorts by unlock type, then order, then re-keys by asset name, so two costumes with the
        // same name make ToDictionary throw ArgumentException.
        return costumeDictionary.Values.OrderBy(x => x.costumeType).ThenBy(x => x.order).ToDictionary(x => x.name, x => x).Values;
    }

    public static IEnumerable<CostumeEntity> GetLocked()
    {
        if (costumeDictionary == null) Initialize();
        // Filters on the declared costumeType, not on unlockedCostumeDictionary, so a Locked
        // costume unlocked at run time is still returned.
        return costumeDictionary.Values.Where(x => x.costumeType == ECostumeUnlockType.Locked);
    }

    public static List<CostumeUnlockEntity> GetAllUnlockEntities()
    {
        if (costumeDictionary == null) Initialize();
        // Returns the stored list itself, so a caller that modifies it changes the database.
        return costumeUnlockEntities;
    }

    public static CostumeSkinEntity GetCostumeSkinByID(string id)
    {
        if (costumeDictionary == null) Initialize();
        if (costumeSkinDictionary.TryGetValue(id, out var result))
        {
            return result;
        }

        return null;
    }

    public static List<CostumeSkinEntity> GetAllRelatedSkins(string costumeId)
    {
        if (costumeDictionary == null) Initialize();
        // Returns null, not an empty list, for a costume with no matching skins; otherwise the
        // stored list is returned.
        if (costumeRelatedTable.TryGetValue(costumeId, out var result))
        {
            return result;
        }

        return null;
    }
    
    public static CostumeSkinEntity FindDefaultCostumeSkin(string costumeID)
    {
        if (costumeDictionary == null) Initialize();
        if (costumeRelatedTable.TryGetValue(costumeID, out var result))
        {
            // First throws InvalidOperationException if the costume has skins but none with the
            // Default unlock type; null comes back only when it has no skins at all.
            return result.First(x => x.unlockType == CostumeSkinEntity.ECostumeUnlockType.Default);
        }

        return null;
    }
}
