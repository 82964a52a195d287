/*
 * Builds static indexes of the weapon skill assets found under the WeaponSkill resources folder,
 * keyed by id, by rarity and by weapon type, plus a parallel id list. Disabled assets are left out
 * of all of them. Every lookup checks only the id dictionary for null before rebuilding, and
 * Destroy nulls all four collections so the next lookup reloads them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static lookup of weapon skill assets; the first lookup, and the first after Destroy, runs
/// Initialize.
/// </summary>
public static class WeaponSkillDatabase
{
    /// <summary>
    /// Its null state is the only signal the lookups below use for lazy initialisation.
    /// </summary>
    private static Dictionary<int, WeaponSkillEntity> weaponSkillDictionary;
    private static Dictionary<EItemRarity, List<WeaponSkillEntity>> weaponSkillDictionaryByRarity;
    private static Dictionary<EWeaponType, List<WeaponSkillEntity>> weaponSkillDictionaryByWeaponType;

    private static List<int> weaponSkillIDList;

    public static void Initialize()
    {
        weaponSkillDictionary = new Dictionary<int, WeaponSkillEntity>();
        weaponSkillDictionaryByRarity = new Dictionary<EItemRarity, List<WeaponSkillEntity>>();
        weaponSkillDictionaryByWeaponType = new Dictionary<EWeaponType, List<WeaponSkillEntity>>();
        weaponSkillIDList = new List<int>();

        WeaponSkillEntity[] skills = Resources.LoadAll<WeaponSkillEntity>("WeaponSkill");
        foreach (WeaponSkillEntity skill in skills)
        {
            if(!skill.enabled) continue;
            
            weaponSkillIDList.Add(skill.id);
            // Dictionary.Add throws on a repeated id, which stops the loop and leaves later assets
            // unindexed, while the id list already holds the duplicate.
            weaponSkillDictionary.Add(skill.id, skill);

            // Rarity and weapon type buckets are created on first use, so only values with at
            // least one enabled skill get a key.
            if (!weaponSkillDictionaryByRarity.ContainsKey(skill.rarity))
            {
                weaponSkillDictionaryByRarity.Add(skill.rarity, new List<WeaponSkillEntity>());
            }
            weaponSkillDictionaryByRarity[skill.rarity].Add(skill);

            if (!weaponSkillDictionaryByWeaponType.ContainsKey(skill.weaponType))
            {
                weaponSkillDictionaryByWeaponType.Add(skill.weaponType, new List<WeaponSkillEntity>());
            }
            weaponSkillDictionaryByWeaponType[skill.weaponType].Add(skill);
        }
    }
    

    public static void Destroy()
    {
        weaponSkillDictionary = null;
        weaponSkillDictionaryByRarity = null;
        weaponSkillDictionaryByWeaponType = null;
        weaponSkillIDList = null;
    }

    public static WeaponSkillEntity FindSkillById(int id)
    {
        if (weaponSkillDictionary == null) Initialize();
        if (weaponSkillDictionary.ContainsKey(id))
        {
            return weaponSkillDictionary[id];
        }

        // Unknown ids yield null rather than throwing.
        return null;
    }

    public static IEnumerable<WeaponSkillEntity> GetAll(EItemRarity rarity)
    {
        if (weaponSkillDictionary == null) Initialize();
        // Throws KeyNotFoundException when no enabled skill has this rarity, and returns the
        // stored list itself.
        return weaponSkillDictionaryByRarity[rarity];
    }

    public static List<WeaponSkillEntity> GetAll()
    {
        if (weaponSkillDictionary == null) Initialize();
        // Builds a new list on each call, so callers may change it without touching the index.
        return weaponSkillDictionary.Values.ToList<WeaponSkillEntity>();
    }
}
