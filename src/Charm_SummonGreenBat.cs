using UnityEngine;

/// <summary>
/// Green bat planet. A planet module next to it enhances it: its statuses then apply one level
/// higher (enhancementLevelBonus), until the module lets it go.
/// </summary>
public class Charm_SummonGreenBat : Charm_StatusInstance
{
    [Header("Planet Enhancement")]
    public int enhancementLevelBonus = 1;

    public bool IsEnhanced { get; private set; }

    public void SetEnhancement(bool value)
    {
        if (IsEnhanced == value) return;

        IsEnhanced = value;
        statusLevelBonus = value ? enhancementLevelBonus : 0;
        RefreshStatuses();
    }
}
