/*
 * Loads every ActiveSkillEntity asset under the ActiveSkill resources folder and keeps the enabled
 * ones in three indexes: by id, as an id list for random picks, and as lists by rarity. It also
 * fills fixed per-class tables of casting-circle names, ground-effect names and localized class
 * names. Most lookups treat a null id dictionary as not loaded and call Initialize;
 * GetMagicTypeName checks its own table instead. Destroy clears the skill and effect tables but
 * leaves the class names, so after it only the other lookups reload.
 */
using System.Collections.Generic;
using HeathenEngineering.SteamworksIntegration;
using UnityEngine;

/// <summary>
/// Static catalogue of skill assets loaded from Resources/ActiveSkill. The first lookup runs
/// Initialize.
/// </summary>
public static class ActiveSkillDatabase
{
    /// <summary>
    /// Also serves as the loaded flag for most lookups.
    /// </summary>
    private static Dictionary<int, ActiveSkillEntity> activeSkillDictionary;
    private static List<int> activeSkillIDList;
    /// <summary>
    /// A rarity gets a key only when at least one enabled skill has it.
    /// </summary>
    private static Dictionary<EItemRarity, List<ActiveSkillEntity>> activeSkillDictionaryByRarity;

    private static Dictionary<EMagicClass, string> castingCircleByClass;
    private static Dictionary<EMagicClass, string> castGroundFxByClass;
    private static Dictionary<EMagicClass, LocalizedString> magicTypeNames;
    
    /// <summary>
    /// Rebuilds every table from scratch, so calling it again drops the earlier contents.
    /// </summary>
    public static void Initialize()
    {
        activeSkillDictionary = new Dictionary<int, ActiveSkillEntity>();
        activeSkillIDList = new List<int>();
        castingCircleByClass = new Dictionary<EMagicClass, string>();
        castGroundFxByClass = new Dictionary<EMagicClass, string>();
        activeSkillDictionaryByRarity = new Dictionary<EItemRarity, List<ActiveSkillEntity>>();
        magicTypeNames = new Dictionary<EMagicClass, LocalizedString>();

        var skillList = Resources.LoadAll<ActiveSkillEntity>("ActiveSkill");

        foreach (var skill in skillList)
        {
            // Disabled assets are absent from all three indexes, so they cannot be found by id, by
            // rarity or by random pick.
            if(!skill.enabled)
                continue;
            
            activeSkillIDList.Add(skill.id);
            // Dictionary.Add throws on a repeated id, which stops Initialize before the effect
            // tables are filled. By then the id is already in the list.
            activeSkillDictionary.Add(skill.id, skill);

            if (!activeSkillDictionaryByRarity.ContainsKey(skill.rarity))
            {
                activeSkillDictionaryByRarity.Add(skill.rarity, new List<ActiveSkillEntity>());
            }
            
            activeSkillDictionaryByRarity[skill.rarity].Add(skill);
        }

        #region Casting Circle

        // Each listed class maps to a fixed resource name. A class not listed here makes the
        // lookup indexers throw KeyNotFoundException.
        castingCircleByClass[EMagicClass.Fire] = "CastingCircleFx-Fire";
        castingCircleByClass[EMagicClass.Water] = "CastingCircleFx-Water";
        castingCircleByClass[EMagicClass.Earth] = "CastingCircleFx-Earth";
        castingCircleByClass[EMagicClass.Air] = "CastingCircleFx-Air";
        castingCircleByClass[EMagicClass.Necro] = "CastingCircleFx-Necro";
        castingCircleByClass[EMagicClass.Curse] = "CastingCircleFx-Curse";
        castingCircleByClass[EMagicClass.Unknown] = "CastingCircleFx-Unknown";
        castingCircleByClass[EMagicClass.Lightning] = "CastingCircleFx-Lightning";
        castingCircleByClass[EMagicClass.Ice] = "CastingCircleFx-Ice";
        castingCircleByClass[EMagicClass.Normal] = "CastingCircleFx-Normal";

        castGroundFxByClass[EMagicClass.Fire] = "CastGroundFx-Fire";
        castGroundFxByClass[EMagicClass.Water] = "CastGroundFx-Water";
        castGroundFxByClass[EMagicClass.Earth] = "CastGroundFx-Earth";
        castGroundFxByClass[EMagicClass.Air] = "CastGroundFx-Air";
        castGroundFxByClass[EMagicClass.Necro] = "CastGroundFx-Necro";
        castGroundFxByClass[EMagicClass.Curse] = "CastGroundFx-Curse";
        castGroundFxByClass[EMagicClass.Unknown] = "CastGroundFx-Unknown";
        castGroundFxByClass[EMagicClass.Lightning] = "CastGroundFx-Lightning";
        castGroundFxByClass[EMagicClass.Ice] = "CastGroundFx-Ice";
        castGroundFxByClass[EMagicClass.Normal] = "CastGroundFx-Normal";

        magicTypeNames[EMagicClass.Fire] = new LocalizedString("MagicTypeByClass_Fire");
        magicTypeNames[EMagicClass.Water] = new LocalizedString("MagicTypeByClass_Water");
        magicTypeNames[EMagicClass.Earth] = new LocalizedString("MagicTypeByClass_Earth");
        magicTypeNames[EMagicClass.Air] = new LocalizedString("MagicTypeByClass_Air");
        magicTypeNames[EMagicClass.Necro] = new LocalizedString("MagicTypeByClass_Necro");
        magicTypeNames[EMagicClass.Curse] = new LocalizedString("MagicTypeByClass_Curse");
        magicTypeNames[EMagicClass.Unknown] = new LocalizedString("MagicTypeByClass_Unknown");
        magicTypeNames[EMagicClass.Lightning] = new LocalizedString("MagicTypeByClass_Lightning");
        magicTypeNames[EMagicClass.Ice] = new LocalizedString("MagicTypeByClass_Ice");
        magicTypeNames[EMagicClass.Normal] = new LocalizedString("MagicTypeByClass_Normal");

        #endregion
    }

    public static void Destroy()
    {
        activeSkillDictionary = null;
        activeSkillIDList = null;
        castingCircleByClass = null;
        castGroundFxByClass = null;
        activeSkillDictionaryByRarity = null;
    }

    public static string FindCastingCircleByClass(EMagicClass clss)
    {
        if (activeSkillDictionary == null) Initialize();
        return castingCircleByClass[clss];
    }
    
    public static string FindCastGroundFxByClass(EMagicClass clss)
    {
        if (activeSkillDictionary == null) Initialize();
        return castGroundFxByClass[clss];
    }

    public static LocalizedString GetMagicTypeName(EMagicClass clss)
    {
        // Tests magicTypeNames rather than the id dictionary, since Destroy leaves this table in
        // place.
        if (magicTypeNames == null) Initialize();
        return magicTypeNames[clss];
    }

    public static ActiveSkillEntity FindSkillById(int id)
    {
        if (activeSkillDictionary == null) Initialize();
        // Unknown ids and disabled ids both return null.
        if(activeSkillDictionary.ContainsKey(id))
            return activeSkillDictionary[id];

        return null;
    }

    public static ActiveSkillEntity GetRandomSkill()
    {
        if (activeSkillDictionary == null) Initialize();
        // Chooses from the enabled id list, then resolves the entity by id.
        return FindSkillById(activeSkillIDList.GetRandom());
    }

    public static IEnumerable<ActiveSkillEntity> GetAll(EItemRarity rarity)
    {
        if (activeSkillDictionary == null) Initialize();
        // Throws KeyNotFoundException for a rarity that no enabled skill has. It returns the
        // stored list itself rather than a copy.
        return activeSkillDictionaryByRarity[rarity];
    }
    
    public static List<ActiveSkillEntity> GetAll()
    {
        if (activeSkillDictionary == null) Initialize();
        // Returns a new list, so callers may change it without touching the index.
        return new List<ActiveSkillEntity>(activeSkillDictionary.Values);
    }
}
