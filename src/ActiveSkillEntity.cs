/*
 * Defines one skill as a data asset: its id, names, rarity, per-level MP costs, magic classes,
 * casting and charging settings, prefab, cooldown and cast-recoil dash values. ActiveSkillDatabase
 * indexes these assets by id and rarity, and the ITooltip members expose the localized name and
 * flavor text.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Bew Active Skill", menuName = "Active Skill")]
public class ActiveSkillEntity : ScriptableObject, ITooltip
{
    public int id;
    /// <summary>
    /// Setting this to false keeps the asset out of ActiveSkillDatabase entirely.
    /// </summary>
    public bool enabled = true;
    public LocalizedString aName = new LocalizedString("Skill_0000_Name");
    public Sprite icon;

    public LocalizedString aFlavorText = new LocalizedString("Skill_0000_FlavorText");

    public EItemRarity rarity;
    /// <summary>
    /// Holds one MP cost per skill level.
    /// </summary>
    public int[] mpCostsByLevel = new[] { 24, 20, 16 };
    public Color magicLabelColor = new Color32(0x99, 0xf2, 0xe4, 0xff);
    
    [Header("Class")]
    public EMagicClass[] magicClasses = new EMagicClass[1];
    public string castingCircleOverride = "";
    public string castGroundOverride = "";
    
    [Header("Casting Type")]
    public ECastingType castingType;
    
    [Header("Charging-only")]
    public GameObject[] chagingFxByTier = new GameObject[0];
    public GameObject[] completeChargeFxByTier = new GameObject[0];
    public float chargingTime = 0.8f;
    public int maxChargingPower = 3;

    [Header("Ammo")]
    public int ammo = 1;
    
    [Header("Resource")]
    public GameObject magicPrefab;
    
    [Header("Tag")]
    public string tags = "";
    
    [Header("Cooldown")]
    public CooldownType cooldownType;
    public float cooldownTime = 10f;

    [Header("Casting Animation")] 
    public bool requireCastingAnimation = true;
    public float castingSpeed = 1f;

    [Header("마법 사용 반동")]
    public EAttackDashCurveType magicDashCurveType;
    public EAttackDashDirectionType magicDashDirectionType;
    public float magicDashTime = 0.3f;
    public float magicDashSpeed = 3f;
    public float magicDashAngle = 180;
    
    public enum CooldownType
    {
        Time,
    }
    
    public string Name => aName.ToString();
    public string Context => aFlavorText.ToString();

    // Get only first magic class.
    public EMagicClass GetMajorClass()
    {
        // An empty class array falls back to Unknown instead of throwing.
        if (magicClasses.Length == 0)
        {
            return EMagicClass.Unknown;
        }

        return magicClasses[0];

    }
    
    public bool HasMagicClass(EMagicClass c)
    {
        // A linear scan, because an asset may list several classes.
        foreach (var m in magicClasses)
        {
            if (c == m)
            {
                return true;
            }
        }

        return false;
    }
}
