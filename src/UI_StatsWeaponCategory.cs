/*
 * Prepares the stat rows of one weapon's category: rows that depend on the weapon receive the
 * weapon controller before the hooker, because SetAvatar immediately recomputes the value shown.
 */
using UnityEngine;

public class UI_StatsWeaponCategory : MonoBehaviour
{
    public EWeaponType relatedWeapon;
    public UI_StatusTooltipOpener[] childs = new UI_StatusTooltipOpener[0];

    public void UpdateStats(AvatarStatsHooker hooker, WeaponControllerSimple weaponController)
    {
        foreach (UI_StatusTooltipOpener c in childs)
        {
            if (c is IWeaponBasedStatus wbs)
                wbs.SetWeapon(weaponController);
            c.SetAvatar(hooker);
        }
    }
}
