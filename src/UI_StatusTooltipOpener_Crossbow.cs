/*
 * A crossbow stat row that turns the hooker's bonus values into final numbers using the equipped
 * crossbow's base values, and fills the tooltips for fire speed and reload speed. SetWeapon must
 * run before values are computed; without a crossbow, the plain hooker values are shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_StatusTooltipOpener_Crossbow : UI_StatusTooltipOpener, IWeaponBasedStatus
{
    WeaponSimple_Crossbow crossbow;

    public void SetWeapon(WeaponControllerSimple weaponController)
    {
        // Becomes null when the current weapon is not a crossbow.
        crossbow = weaponController.currentWeapon as WeaponSimple_Crossbow;
    }

    protected override string GetStatValue(out AvatarStatsHooker.EStatValueSign sign)
    {
        string value = base.GetStatValue(out sign);
        if (crossbow == null) return value;

        switch (statHookID)
        {
            case "CROSSBOWAMMO":
                {
                    // Adds the bonus to the base magazine size: a capacity of 6 and a value of "2"
                    // show "8"; a value that does not parse is shown unchanged.
                    int capacity = crossbow.defaultMagazineCapacity;
                    if (int.TryParse(value, out int added))
                    {
                        return (capacity + added).ToString();
                    }
                }
                break;
            case "CROSSBOWRELOADSPEED":
                {
                    return value;
                }
            case "CROSSBOWFIRESPEED":
                {
                    // Fire speed is shots per second: a fire interval of 0.5 and "120%" give a
                    // delay of 0.5 / 1.2 ≈ 0.417, shown as "2.4". If parsing fails, the value is
                    // returned with its "%" removed.
                    float fireTime = crossbow.fireIntervalTimer.time;
                    value = value.Replace("%", "");
                    if (int.TryParse(value, out int added))
                    {
                        float delay = (fireTime / (added / 100f));
                        return (1 / delay).ToString("#.#");
                    }
                }
                break;
            case "CROSSBOWADDITIONALMAGAZINE":
                {
                    // Adds the bonus to the base magazine count.
                    int magazineCount = crossbow.defaultMagazineCount;
                    if (int.TryParse(value, out int added))
                    {
                        return (magazineCount + added).ToString();
                    }
                }
                break;
        }

        return value;
    }

    protected override Loc.KeywordValue[] GetKeywords()
    {
        if (statHookID == "CROSSBOWFIRESPEED")
        {
            return new Loc.KeywordValue[]
            {
                new Loc.KeywordValue("ATTACK_SPEED", hooker.HookStat("ATTACK_SPEED", out var _))
            };
        }
        else if (statHookID == "CROSSBOWRELOADSPEED")
        {
            // Reload time is the base time divided by the ratio: 3 seconds at "120%" gives
            // "2.5(s)". Without a crossbow, or when parsing fails, there are no values.
            string value = hooker.HookStat(statHookID, out var _);
            if (crossbow != null)
            {
                float reloadTime = crossbow.reloadTime;
                value = value.Replace("%", "");
                if (int.TryParse(value, out int ratio))
                {
                    float time = reloadTime / (ratio / 100.0f);
                    return new Loc.KeywordValue[]
                    {
                        new Loc.KeywordValue("TIME", time.ToString("#.#") + "(s)")
                    };
                }
            }

            return null;
        }

        return base.GetKeywords();
    }
}
