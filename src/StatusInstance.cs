using System.Text;
using UnityEngine;

/// <summary>
/// One stat change, written "ID/value" (for example "MAX_MP/3" or "ATTACK_SPEED/10"), that can be
/// bound to a unit, applied and removed again. MAX_HP, MAX_MP and ATTACK change the unit's base
/// values and DEFENSE the damage reduction stat; every other id is a custom stat named by the id
/// without underscores, so ATTACK_SPEED adds to the ATTACKSPEED stat that ECustomStat.AttackSpeed
/// reads.
/// </summary>
public class StatusInstance
{
    public const string MaxHpID = "MAX_HP";
    public const string MaxMpID = "MAX_MP";
    public const string AttackID = "ATTACK";
    public const string DefenseID = "DEFENSE";

    public string ID { get; }
    public int Value { get; private set; }
    public UnitAvatar Target { get; private set; }
    public bool IsApplied { get; private set; }

    private int appliedValue;
    private bool keepHpRatioOnApply;

    public StatusInstance(string id, int value)
    {
        ID = id.Trim().ToUpperInvariant();
        Value = value;
    }

    /// <summary>
    /// The custom stat key this status writes to, such as ATTACKSPEED for ATTACK_SPEED.
    /// </summary>
    public string CustomStatID => ID.Replace("_", "");

    /// <summary>
    /// While applied, the old value is taken off and the new one put on, so the target always
    /// carries exactly the current value.
    /// </summary>
    public void SetValue(int value)
    {
        if (IsApplied)
        {
            RemoveStatus();
            Value = value;
            ApplyStatus(keepHpRatioOnApply);
        }
        else
        {
            Value = value;
        }
    }

    public void SetTarget(UnitAvatar target)
    {
        if (IsApplied && Target != target)
        {
            RemoveStatus();
        }
        Target = target;
    }

    /// <summary>
    /// Unbinds the target without taking the status off it; callers remove it first.
    /// </summary>
    public void ClearTarget()
    {
        Target = null;
        IsApplied = false;
    }

    /// <summary>
    /// Puts the value on the target once. keepHpRatio is passed to a MAX_HP change, so true keeps
    /// the hp ratio (raising hp with the maximum) and false leaves hp as it is.
    /// </summary>
    public void ApplyStatus(bool keepHpRatio = true)
    {
        if (!Target || IsApplied)
        {
            return;
        }

        IsApplied = true;
        keepHpRatioOnApply = keepHpRatio;
        appliedValue = Value;
        Change(appliedValue, keepHpRatio);
    }

    public void RemoveStatus()
    {
        if (!IsApplied)
        {
            return;
        }

        IsApplied = false;
        if (Target)
        {
            Change(-appliedValue, keepHpRatioOnApply);
        }
        appliedValue = 0;
    }

    private void Change(int amount, bool keepHpRatio)
    {
        switch (ID)
        {
            case MaxHpID:
                Target.AddMaxHp(amount, keepHpRatio);
                break;
            case MaxMpID:
                Target.AddMaxMp(amount);
                break;
            case AttackID:
                Target.Networkattack = Target.attack + amount;
                break;
            case DefenseID:
                // DEFENSE is the damage reduction stat, as the stage and hard mode defence are.
                Target.AddCustomStat(ECustomStat.DamageReduction, amount);
                break;
            default:
                Target.AddCustomStat(CustomStatID, amount);
                break;
        }
    }

    /// <summary>
    /// The "ID/value" string that StatusDatabase.CreateStatusEntity reads back.
    /// </summary>
    public string ToMetadata()
    {
        return $"{ID}/{Value}";
    }

    /// <summary>
    /// The localized name ("#Status_ID") followed by the signed value, e.g. "Max MP +3".
    /// colored paints the value green (or red when negative); keyword wraps the name in a keyword
    /// tag for KeywordDatabase.Convert; percent adds a percent sign (off for the base values);
    /// showValue false leaves only the name.
    /// </summary>
    public string ToString(bool colored, bool keyword = false, bool percent = true, bool showValue = true)
    {
        var builder = new StringBuilder();
        string name = Loc._($"#Status_{ID}");
        builder.Append(keyword ? $"<{ID}>{name}</{ID}>" : name);

        if (showValue)
        {
            bool isBaseValue = ID == MaxHpID || ID == MaxMpID || ID == AttackID;
            string value = (Value >= 0 ? "+" : "") + Value + (percent && !isBaseValue ? "%" : "");
            if (colored)
            {
                value = $"<color=#{(Value >= 0 ? "7CFC00" : "FF4040")}>{value}</color>";
            }
            builder.Append(' ').Append(value);
        }

        return builder.ToString();
    }

    public override string ToString()
    {
        return ToString(false);
    }
}
