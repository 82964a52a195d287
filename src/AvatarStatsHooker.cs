using UnityEngine;

/// <summary>
/// Reads the unit's stats for the stats panel by hook id ("HP", "MAX_MP", "ATTACK_SPEED",
/// "EVASION_PERCENT"...) as display strings, with the sign that colours them. An id with no rule
/// of its own shows the custom stat of the same name (underscores dropped), e.g. "LUCK" or
/// "CROSSBOWAMMO".
/// </summary>
public class AvatarStatsHooker : MonoBehaviour
{
    public enum EStatValueSign
    {
        Neutral = 0,
        Positive,
        Negative
    }

    private UnitAvatar avatar;

    private void Awake()
    {
        avatar = GetComponent<UnitAvatar>();
    }

    /// <summary>
    /// True while the unit's inventory has an enabled combo effect of that item category.
    /// </summary>
    public bool HasCategory(string categoryName)
    {
        if (!avatar || !avatar.Inventory)
        {
            return false;
        }

        var comboEffect = avatar.Inventory.FindComboEffect(categoryName);
        return comboEffect != null && comboEffect.isEnabled;
    }

    public string HookStat(string id, out EStatValueSign sign)
    {
        sign = EStatValueSign.Neutral;
        if (!avatar)
        {
            return "-";
        }

        switch (id)
        {
            case "HP":
                return $"{Mathf.CeilToInt(avatar.hp)}/{Mathf.CeilToInt(avatar.MaxHp)}";
            case "MAX_HP":
                return Mathf.CeilToInt(avatar.maxHp).ToString();
            case "FINAL_HP":
                return Signed(Mathf.RoundToInt(avatar.finalMaxHp), true, out sign);
            case "MP":
                return $"{avatar.mp}/{avatar.MaxMp}";
            case "MAX_MP":
                return avatar.maxMp.ToString();
            case "RESERVED_MP":
                return avatar.reservedMp.ToString();
            case "FINAL_MP":
                return Signed(avatar.GetCustomStat(ECustomStat.FinalMP), true, out sign);
            case "ATTACK":
                return avatar.attack.ToString();
            case "ATTACK_SPEED":
                return Ratio(avatar.GetBonusAttackSpeed(), out sign);
            case "CROSSBOWFIRESPEED":
            case "CROSSBOWRELOADSPEED":
                return Ratio(avatar.GetCustomStatUnsafe(id), out sign);
            case "DAMAGE_REDUCTION":
            {
                // The same log curve that ApplyDamage uses: a stat of 40 takes about 30.8% off.
                float stat = avatar.GetCustomStat(ECustomStat.DamageReduction);
                float percent = stat > 0 ? Mathf.Min(100f, Mathf.Log(stat / 40 + 1) * 44.5f) : 0;
                return Signed(percent, out sign);
            }
            case "EVASION_PERCENT":
            {
                // The same log curve that ApplyDamage uses, with the stat capped at 10000.
                float stat = Mathf.Min(10000, avatar.GetCustomStat(ECustomStat.Evasion));
                float percent = Mathf.Max(0, 100 * Mathf.Log(stat / 6200 + 1) * 0.8f + avatar.GetCustomStatUnsafe("ABSOLUTEEVASION"));
                return Signed(percent, out sign);
            }
            default:
                return Signed(avatar.GetCustomStat(id.Replace("_", "")), false, out sign);
        }
    }

    private static string Signed(int value, bool percent, out EStatValueSign sign)
    {
        sign = value > 0 ? EStatValueSign.Positive : value < 0 ? EStatValueSign.Negative : EStatValueSign.Neutral;
        return value + (percent ? "%" : "");
    }

    private static string Signed(float percent, out EStatValueSign sign)
    {
        sign = percent > 0 ? EStatValueSign.Positive : EStatValueSign.Neutral;
        return percent.ToString("0.#") + "%";
    }

    /// <summary>
    /// A speed bonus shown as a ratio of the base speed: +25 reads "125%".
    /// </summary>
    private static string Ratio(int bonus, out EStatValueSign sign)
    {
        sign = bonus > 0 ? EStatValueSign.Positive : bonus < 0 ? EStatValueSign.Negative : EStatValueSign.Neutral;
        return (100 + bonus) + "%";
    }
}
