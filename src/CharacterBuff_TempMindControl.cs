using UnityEngine;

/// <summary>
/// Temporary mind control: for the buff's duration the unit leaves its faction, so it no longer
/// counts its former allies as friends and they no longer spare it. It returns to its faction
/// when the buff ends.
/// </summary>
public class CharacterBuff_TempMindControl : CharacterBuff
{
    public string id = "TEMP_MIND_CONTROL";
    public override string ID => id;

    private string originalFaction;
    private bool factionChanged;

    protected override void ApplyStatusInner()
    {
        base.ApplyStatusInner();

        if (NetworkTarget && !factionChanged)
        {
            originalFaction = NetworkTarget.faction;
            factionChanged = true;
            NetworkTarget.ChangeFaction(string.Empty);
        }
    }

    protected override void RemoveStatusInner()
    {
        base.RemoveStatusInner();

        if (NetworkTarget && factionChanged)
        {
            factionChanged = false;
            NetworkTarget.ChangeFaction(originalFaction);
        }
    }
}
