using TMPro;
using UnityEngine;

/// <summary>
/// Enhancement choice for a crossbow: also shows the enhanced crossbow's magazine, magazine count,
/// reload time and shots per second.
/// </summary>
public class UI_WeaponEnhancementButton_Crossbow : UI_WeaponEnhancementButton
{
    [Header("Crossbow Info")]
    public GameObject crossbowInfoObject;
    public TextMeshProUGUI crossbowAmmoText;
    public TextMeshProUGUI crossbowMagazineText;
    public TextMeshProUGUI crossbowReloadText;
    public TextMeshProUGUI crossbowFireIntervalText;

    public override void SetWeaponMethod(UI_WeaponEnhancementPanel panel, WeaponSimple currentWeapon, EnhancementMetadata metadata)
    {
        base.SetWeaponMethod(panel, currentWeapon, metadata);

        WeaponSimple_Crossbow crossbow = EnhancedWeaponPrefab as WeaponSimple_Crossbow;
        if (crossbowInfoObject)
            crossbowInfoObject.SetActive(crossbow);
        if (!crossbow)
            return;

        crossbowAmmoText.text = crossbow.defaultMagazineCapacity.ToString();
        crossbowMagazineText.text = crossbow.defaultMagazineCount.ToString();
        crossbowReloadText.text = crossbow.reloadTime.ToString("0.#");
        // Shots per second from the fire interval, e.g. 0.5 s gives "2".
        crossbowFireIntervalText.text = (1f / crossbow.fireIntervalTimer.time).ToString("0.#");
    }
}
