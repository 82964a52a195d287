/*
 * Adds one to the custom stat named by debuffStatId while the effect is enabled and removes it on
 * disable, so charms sharing an ID stack their counts on one stat. The keywords add tags for the
 * debuff name and element to the base keywords.
 */
using static Loc;
using System.Collections.Generic;
using UnityEngine;

public class Charm_StatusDebuff : Charm_StatusInstance
{
    public string debuffStatId = "PLANETDEBUFF_FIRE";
    public string debuffName = "Burn";
    public EDamageElementalType elementalType = EDamageElementalType.Fire;

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        var values = new List<KeywordValue>();

        var baseValues = base.BuildKeywords(avatar, level, virtualLevelOffset, showAllLevel, ignoreAvatarStatus);

        // The base result can be null. In that case only the two tags are returned.
        if (baseValues != null)
        {
            values.AddRange(baseValues);
        }

        values.AddRange(new KeywordValue[]
            {
                new KeywordValue("DEBUFF", $"<tag={debuffName}>"),
                new KeywordValue("ELEMENTAL", $"<tag=Elemental_{elementalType}>"),
            });

        return values.ToArray();
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        // Paired with the -1 in OnDisabledEffect. If the two fall out of balance, the stat keeps a
        // leftover count.
        NetworkAvatar.AddCustomStatUnsafe(debuffStatId, 1);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        // Add custom stat back
        NetworkAvatar.AddCustomStatUnsafe(debuffStatId, -1);
    }
}
