/*
 * Editor-created asset holding one weapon skill's id, localized name and flavour text, rarity,
 * weapon type, cost, cooldown and prefab, which WeaponSkillDatabase indexes when it is enabled.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Weapon Skill", menuName = "Weapon Skill")]
public class WeaponSkillEntity : ScriptableObject
{
    #region DataField
    
    public int id;

    /// <summary>
    /// Unchecked assets are skipped by WeaponSkillDatabase.
    /// </summary>
    public bool enabled = true;

    public string Name => aName.ToString();

    public LocalizedString aName = new LocalizedString("Skill_0000_Name");

    public string Context => aFlavorText.ToString();
    
    public LocalizedString aFlavorText = new LocalizedString("Skill_0000_FlavorText");
    
    public Sprite icon;

    
    public EItemRarity rarity;
    public EWeaponType weaponType;
    public int cost = 1;
    public float cooldownTime = 10f;

    [Header("Resource")]
    public GameObject skillPrefab;
    
    [Header("Cooldown")]
    public ActiveSkillEntity.CooldownType cooldownType;
    
    #endregion

}
