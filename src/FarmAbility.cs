using Mirror;
using UnityEngine;

/// <summary>
/// A farm ability prefab: Big (main) or Small (sub) abilities grow a tier each time their exp
/// reaches the next <see cref="expByTier"/> value; spawned on the player, an ability applies the
/// status of its tier.
/// </summary>
public class FarmAbility : NetworkBehaviour, ITooltip
{
    public enum Type
    {
        Big = 0,
        Small,
    }

    public int id;
    public Type type = Type.Small;

    [Header("Text")]
    public LocalizedString aName = new LocalizedString("FarmAbility_0000_Name");
    public LocalizedString[] effectByTier = new LocalizedString[0];

    [Header("Graphics")]
    public Sprite icon;
    public Color starColor = Color.white;

    [Header("Tier")]
    /// <summary>Total exp needed to reach tier i + 1 (tier 0 needs none).</summary>
    public int[] expByTier = new int[0];
    /// <summary>The status string ("STATUS/value") each tier applies.</summary>
    public string[] statusByTier = new string[0];

    private StatusInstance appliedStatus;

    public string Name => aName.ToString();
    public string Context => GetEffect(0);

    public string GetEffect(int tier)
    {
        if (effectByTier.Length == 0) return "";
        return KeywordDatabase.Convert(effectByTier[Mathf.Clamp(tier, 0, effectByTier.Length - 1)].ToString(), false, true);
    }

    public int GetTier(int exp)
    {
        int tier = 0;
        while (tier < expByTier.Length && exp >= expByTier[tier]) tier++;
        return tier;
    }

    /// <summary>Applies the status of the tier to the avatar (replacing the one applied before).</summary>
    public void Apply(UnitAvatar avatar, int tier)
    {
        Remove();
        if (!avatar || statusByTier.Length == 0) return;
        var statusString = statusByTier[Mathf.Clamp(tier, 0, statusByTier.Length - 1)];
        if (string.IsNullOrEmpty(statusString)) return;
        appliedStatus = StatusDatabase.CreateStatusEntity(statusString);
        if (appliedStatus == null) return;
        appliedStatus.SetTarget(avatar);
        appliedStatus.ApplyStatus(false);
    }

    public void Remove()
    {
        if (appliedStatus == null) return;
        appliedStatus.RemoveStatus();
        appliedStatus.ClearTarget();
        appliedStatus = null;
    }

    private void OnDestroy()
    {
        Remove();
    }
}
