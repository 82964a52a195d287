/*
 * Builds and serves a lazily loaded, shared catalogue of weapon assets. Initialize reads every
 * enabled WeaponEntity from the Resources folder, fills a display-name table per weapon type, and
 * merges two enhancement sources into one list per base weapon id. Each getter rebuilds all tables
 * when weaponDictionary is null, so Destroy forces a full reload on the next call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static catalogue of weapon assets. The first lookup, and the first after Destroy, runs
/// Initialize.
/// </summary>
public static class WeaponDatabase
{
    private static Dictionary<int, WeaponEntity> weaponDictionary = null;
    private static Dictionary<EWeaponType, LocalizedString> weaponNameByType = null;
    /// <summary>
    /// Keyed by the id of the weapon being enhanced; a key exists only once an option was added, so
    /// weapons without options miss here.
    /// </summary>
    private static Dictionary<int, List<EnhancementMetadata>> weaponEnhancementDictionary = null;

    public static void Initialize()
    {
        weaponDictionary = new Dictionary<int, WeaponEntity>();
        weaponNameByType = new Dictionary<EWeaponType, LocalizedString>();
        weaponEnhancementDictionary = new Dictionary<int, List<EnhancementMetadata>>();

        var weaponArray = Resources.LoadAll<WeaponEntity>("Weapon");
        foreach (var weapon in weaponArray)
        {
            if (!weapon.enabled) continue;
            // Add throws on a second enabled asset with the same id, so ids must be unique among
            // enabled assets; disabled assets never enter any table.
            weaponDictionary.Add(weapon.id, weapon);
        }

        var weaponTypes = System.Enum.GetValues(typeof(EWeaponType));
        foreach (EWeaponType weaponType in weaponTypes)
        {
            // Every enum member gets an entry, so a lookup misses only for an integer cast to
            // EWeaponType that no member defines.
            weaponNameByType[weaponType] = new LocalizedString($"Weapon_{weaponType.ToString()}");
        }
        
        foreach (var weapon in weaponDictionary.Values)
        {
            if (weapon.standardEnhancements != null && weapon.standardEnhancements.Count > 0)
            {
                foreach (var enhancement in weapon.standardEnhancements)
                {
                    if (!enhancement.enabled) continue;
                    if (enhancement.enhanced == null) continue;
                    
                    if (!weaponEnhancementDictionary.ContainsKey(weapon.id))
                    {
                        weaponEnhancementDictionary[weapon.id] = new List<EnhancementMetadata>();
                    }

                    weaponEnhancementDictionary[weapon.id].Add(enhancement);
                }
            }
        }

        // A weapon that names enhanceFromId registers itself under that id, even if no loaded
        // weapon has it, after that weapon's standard options.
        foreach (var weapon in weaponDictionary.Values)
        {
            if (weapon.enhanceFromId != -1)
            {
                if (!weaponEnhancementDictionary.ContainsKey(weapon.enhanceFromId))
                {
                    weaponEnhancementDictionary[weapon.enhanceFromId] = new List<EnhancementMetadata>();
                }

                weaponEnhancementDictionary[weapon.enhanceFromId].Add(new EnhancementMetadata()
                {
                    enabled = true, enhanced = weapon
                } );
            }
        }
    }
    
    public static void Destroy()
    {
        weaponDictionary = null;
        weaponNameByType = null;
        weaponEnhancementDictionary = null;
    }

    public static string GetWeaponTypeName(EWeaponType type)
    {
        // Only weaponDictionary is tested, so the other tables rely on being set and cleared
        // together with it, as Initialize and Destroy do.
        if (weaponDictionary == null) Initialize();
        if (weaponNameByType.ContainsKey(type))
            return weaponNameByType[type].ToString();
        return "";
    }

    public static List<EnhancementMetadata> GetWeaponEnhancements(int id)
    {
        if (weaponDictionary == null) Initialize();
        if (weaponEnhancementDictionary.ContainsKey(id))
        {
            // Returns the stored list itself, so a caller's changes alter the catalogue until the
            // next Destroy.
            return weaponEnhancementDictionary[id];
        }

        return null;
    }
    
    public static WeaponEntity FindWeaponById(int id)
    {
        if (weaponDictionary == null) Initialize();
        if (weaponDictionary.ContainsKey(id))
            return weaponDictionary[id];
        return null;
    }

    public static List<WeaponEntity> GetAll()
    {
        if (weaponDictionary == null) Initialize();
        // A new list on each call, so callers may change it without touching the catalogue.
        return new List<WeaponEntity>(weaponDictionary.Values);
    }
    
    /// <summary>
    /// 다른 무기의 강화 무기가 아닌 무기만
    /// </summary>
    public static List<WeaponEntity> GetBaseWeapons()
    {
        if (weaponDictionary == null) Initialize();
        var enhancedIds = new HashSet<int>();
        foreach (var w in weaponDictionary.Values)
        {
            if (w.enhanceFromId != -1) enhancedIds.Add(w.id);
            if (w.standardEnhancements == null) continue;
            foreach (var e in w.standardEnhancements)
            {
                if (e.enabled && e.enhanced != null)
                    enhancedIds.Add(e.enhanced.id);
            }
        }

        var list = new List<WeaponEntity>();
        foreach (var w in weaponDictionary.Values)
        {
            bool notAnyonesEnhancement = !enhancedIds.Contains(w.id);
            bool enabled = w.enabled;
            bool hasEnhancementOption = weaponEnhancementDictionary.ContainsKey(w.id);
            if (w.standardEnhancements != null && w.standardEnhancements.Count > 0)
            {
                foreach (var e in w.standardEnhancements)
                {
                    if (e.enabled && e.enhanced != null)
                    {
                        hasEnhancementOption = true;
                        break;
                    }
                }
            }
            // Example: A (id 1) lists B (id 2) as a standard enhancement and C (id 3) has
            // enhanceFromId 1; enhancedIds is {2, 3}, so of these only A is returned, and a weapon
            // with no options is left out too.
            if (notAnyonesEnhancement && enabled && hasEnhancementOption)
                list.Add(w);
        }
        return list;
    }
}
