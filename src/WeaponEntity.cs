/*
 * Defines the authored weapon asset: display data, prefabs, and two ways of linking enhanced
 * versions that WeaponDatabase merges into one list per base weapon.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EnhancementMetadata
{
    public WeaponEntity enhanced;
    public bool enabled = true;
}

[CreateAssetMenu(fileName = "New WeaponData", menuName = "Weapon")]
public class WeaponEntity : ScriptableObject, ITooltip
{
    public int id;
    public LocalizedString aName = new LocalizedString("Weapon_0000_Name");

    public string Name => aName.ToString();
    public string Context => "";

    public bool enabled = true;
    public Sprite icon;
    public Sprite bigIcon;

    public WeaponWieldEntity wieldEntity;

    public GameObject mainWeaponPrefab;
    public GameObject subWeaponPrefab;

    [Header("표준 강화")]
    public List<EnhancementMetadata> standardEnhancements = new List<EnhancementMetadata>();
    [Header("추가 비의존성 강화 (기존 무기 아이디 입력 시 해당 무기의 강화 버전으로 이 무기가 선택됨)")]
    public int enhanceFromId = -1;
}
