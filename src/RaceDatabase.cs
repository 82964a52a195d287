/*
 * Caches RaceEntity assets from Resources/Race in a dictionary keyed by id; it is built on the
 * first lookup and built again after Destroy clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class RaceDatabase
{
    private static Dictionary<int, RaceEntity> raceDictionary;
    
    // 인종 데이터 캐싱
    public static void Initialize()
    {
        raceDictionary = new Dictionary<int, RaceEntity>();
        RaceEntity[] races = Resources.LoadAll<RaceEntity>("Race");
        foreach (RaceEntity race in races)
        {
            // Add throws ArgumentException on a repeated id, so each race asset needs its own id.
            raceDictionary.Add(race.id, race);
        }
    }
    
    // 사용이 끝남
    public static void Destroy()
    {
        raceDictionary = null;
    }
    

    // 캐싱된 인종을 반환
    public static IEnumerable<RaceEntity> GetAll()
    {
        if (raceDictionary == null) Initialize();
        return raceDictionary.Values;
    }

    // ID값으로 캐싱된 인종 반환
    public static RaceEntity FindById(int id)
    {
        if (raceDictionary == null) Initialize();
        if (raceDictionary.TryGetValue(id, out RaceEntity raceEntity))
        {
            return raceEntity;
        }

        return null;
    }
}
